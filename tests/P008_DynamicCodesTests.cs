/*
 * Checks the runtime-compiled code of DynamicCodes. A numeric formula and a text formula read
 * their values through an IDynamicCaller indexer, and the cached form returns the same instance
 * for the same text. A class whose source compiles with only a warning is still built.
 */
using System.Collections.Generic;
using DynamicCodes;
using Xunit;

namespace RepDaemon.Tests
{
    public class P008_DynamicCodesTests
    {
        class Caller : IDynamicCaller
        {
            public Dictionary<string, object> Values = new Dictionary<string, object>();
            /// <summary>
            /// A name never put in Values throws KeyNotFoundException from the dictionary.
            /// </summary>
            public object this[string Name] => Values[Name];
        }

        [Fact]
        public void DynamicMathFormulaCompilesAndEvaluates()
        {
            var caller = new Caller();
            caller.Values["prix"] = 12.5m;
            caller.Values["nb"] = 0m;
            caller.Values["nom"] = "Pull";

            var formula = DynamicMathFormula.CreateDynamicMathFormula("nombre[\"prix\"] * 2 + SDIV(nombre[\"prix\"], nombre[\"nb\"])");
            // 12.5 * 2 = 25, so the SDIV term with nb = 0 is expected to add 0 rather than fail.
            Assert.Equal(25m, formula.Evaluate(caller));
            Assert.Equal("nombre[\"prix\"] * 2 + SDIV(nombre[\"prix\"], nombre[\"nb\"])", formula.ToString());

            var text = DynamicMathFormula.CacheDynamicMathFormula("texte[\"nom\"] + \" \" + args[0]");
            Assert.Equal("Pull 3", text.Evaluate(caller, 3));
            // The cache returns the very same object for identical formula text.
            Assert.Same(text, DynamicMathFormula.CacheDynamicMathFormula("texte[\"nom\"] + \" \" + args[0]"));
        }

        [Fact]
        public void ACodeThatCompilesWithAWarningGivesItsClass()
        {
            // The local variable that is never read only raises a warning.
            object instance = DynamicClass.GetClassFrom("Avertie", "public class Avertie { public int Deux() { int inutile = 1; return 2; } }", "");
            Assert.Equal(2, instance.GetType().GetMethod("Deux").Invoke(instance, null));
        }
    }
}
