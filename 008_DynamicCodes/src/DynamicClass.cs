/*
 * Compiles source text at run time into an in-memory assembly, creates objects from it, and builds
 * formula evaluators on top of that. A formula string is rewritten and spliced into a source
 * template read from an embedded resource. The result is compiled through GetClassFrom and
 * GetAssembly, and the new instance is returned as a DynamicMathFormula. Each compilation takes a
 * fresh number from a static counter, so every generated class gets its own name.
 * CacheDynamicMathFormula keeps one compiled evaluator per formula text in a static dictionary
 * shared by all callers.
 */
using System;
using System.CodeDom.Compiler;
using System.Reflection;
using System.IO;

namespace DynamicCodes
{

    /// <summary>
    /// Permet la construction d'une classe dynamique à partir de son code source en ligne
    /// </summary>
    public class DynamicClass
    {
        /// <summary>
        /// Obtenir un objet <see cref="Assembly"/> à partir d'un code source en ligne avec un dialecte 
        /// donné.
        /// </summary>
        /// <param name="Code">Code source</param>
        /// <param name="Provider">Dialecte de CodeDom. Utiliser csharp si vide.</param>
        /// <returns>Assembly correspondant. A passer à CreateInstance ou utiliser GetClassFrom.</returns>
        public static Assembly GetAssembly(string Code, string Provider)
        {
            // Only the empty string falls back to C#; any other value is passed as a CodeDom
            // language name.
            if (Provider == "") Provider = "csharp";
            CompilerParameters CPara = new CompilerParameters();
            CPara.GenerateExecutable = false;
            // The assembly is loaded into the current process rather than written out as a file,
            // so it is reached through CompiledAssembly.
            CPara.GenerateInMemory = true;
            CPara.CompilerOptions = "/optimize";
            // TemplateObjet and DynamicCodes are both built into this assembly.
            CPara.ReferencedAssemblies.Add(Assembly.GetExecutingAssembly().Location);
            CompilerResults Res = CodeDomProvider.CreateProvider(Provider).CompileAssemblyFromSource(CPara, Code);
            if (Res.Errors.HasErrors)
            {
                string s = "";
                // The collection also holds warnings, so once any real error exists the message
                // lists warnings too.
                foreach (var errs in Res.Errors)
                {
                    // Each entry appends text shaped like "L3, CS1002, '; expected;", built from
                    // the line, error number and error text.
                    s+="L"+((CompilerError) errs).Line+", "+((CompilerError) errs).ErrorNumber+", '"+((CompilerError) errs).ErrorText+";";
                }
                // The flattened text becomes the exception message, and the full results travel
                // with the exception.
                throw new DynamicClassErrorException(Res, s);
            }

            return Res.CompiledAssembly;
        }

        /// <summary>
        /// Classe exception contenant les erreurs de compilation détaillées
        /// </summary>
        public class DynamicClassErrorException : Exception
        {
            /// <summary>
            /// Résultat de la compilation du code dynamique
            /// </summary>
            public readonly CompilerResults CompileResults;
            /// <summary>
            /// Because the constructor is internal, only this assembly can raise the exception.
            /// </summary>
            internal DynamicClassErrorException(CompilerResults CompileResults, string Txt)
                : base(Txt)
            {
                // Keeping the raw results lets callers inspect each CompilerError beyond the
                // flattened message.
                this.CompileResults = CompileResults;
            }
        }


        /// <summary>
        /// Instancier dynamiquement une classe d'un jeu de code source
        /// </summary>
        /// <param name="Class">Classe du jeu de code</param>
        /// <param name="Code">Code complet du langage</param>
        /// <param name="Provider">Langage (c# par défaut ou si vide)</param>
        /// <returns>Objet instancié, normalement dérivé de IDynamicObject. Peut être NULL si la classe n'est pas trouvée.</returns>
        public static object GetClassFrom(string Class, string Code, string Provider)
        {
            Assembly A = GetAssembly(Code, Provider);
            // CreateInstance calls the public parameterless constructor and returns null when no
            // type has that full name.
            if (A != null) return A.CreateInstance(Class);
            return null;
        }
    }

    /// <summary>
    /// Classe dynamique permettant d'évaluer une chaine contenant une equation
    /// </summary>
    public abstract class DynamicMathFormula
    {
        /// <summary>
        /// Formule initiale
        /// </summary>
        public string Formula = "";

        /// <summary>
        /// Evaluer la formule
        /// </summary>
        /// <param name="Caller">Objet appelant</param>
        /// <param name="args">Argument à passer à la formule. Si la formule est un appel de méthode, utiliser @0, @1 ... pour chaque argument</param>
        /// <returns>Valeur calculée. Peut être décimal, chaîne de caractères</returns>
        public abstract object Evaluate(IDynamicCaller Caller, params object[] args);

        /// <summary>
        /// Représentation sous forme de chaîne de caractères de la formule
        /// </summary>
        /// <returns>Formule initiale</returns>
        public override string ToString()
        {
            // This returns the formula as the caller wrote it, not the rewritten text that was
            // compiled.
            return Formula;
        }

        /// <summary>
        /// Obtenir la date système en format de fichier
        /// </summary>
        /// <returns>Nombre correspondant à la date</returns>
        protected long Date()
        {
            var D = DateTime.Now;
            // The local time is converted to UTC and then expressed as 100-nanosecond ticks since
            // 1601, the Windows file time scale.
            return (D.ToUniversalTime().ToFileTimeUtc());
        }

        /// <summary>
        /// Incremented on every compilation so that each generated class name is distinct.
        /// </summary>
        private static int NbFormula = 0;
        /// <summary>
        /// Maps original formula text to its compiled evaluator; the shown code only ever adds
        /// entries.
        /// </summary>
        protected static System.Collections.Generic.Dictionary<string, DynamicMathFormula> Cache = new System.Collections.Generic.Dictionary<string, DynamicMathFormula>();

        /// <summary>
        /// Retourner le code correspondant à une valeur entre une borne min et max
        /// </summary>
        /// <param name="valeur">Valeur à tester</param>
        /// <param name="min">Valeur minimale (inclus)</param>
        /// <param name="max">Valeur maximale (inclus)</param>
        /// <param name="retour">Valeur à retourner si entre les bornes</param>
        /// <returns>0 si hors bornes sinon valeur de retour</returns>
        protected int Between(int valeur, int min, int max, int retour)
        {
            if (valeur < min || valeur > max) return 0;
            return retour;
        }

        /// <summary>
        /// Retourner le code correspondant à une valeur entre une borne min et max
        /// </summary>
        /// <param name="valeur">Valeur à tester</param>
        /// <param name="min">Valeur minimale (inclus)</param>
        /// <param name="max">Valeur maximale (inclus)</param>
        /// <param name="retour">Valeur à retourner si entre les bornes</param>
        /// <returns>0 si hors bornes sinon valeur de retour</returns>
        protected double Between(double valeur, double min, double max, double retour)
        {
            // The negated comparisons also send NaN to 0. For example, Between(5.0, 1.0, 10.0,
            // 3.0) gives 3, while Between(11.0, 1.0, 10.0, 3.0) gives 0.
            if (!(valeur >= min) || !(valeur <= max)) return 0;
            return retour;
        }

        /// <summary>
        /// Retourner le code correspondant à une valeur entre une borne min et max
        /// </summary>
        /// <param name="valeur">Valeur à tester</param>
        /// <param name="min">Valeur minimale (inclus)</param>
        /// <param name="max">Valeur maximale (inclus)</param>
        /// <param name="retour">Valeur à retourner si entre les bornes</param>
        /// <returns>0 si hors bornes sinon valeur de retour</returns>
        protected decimal Between(decimal valeur, decimal min, decimal max, decimal retour)
        {
            if (valeur < min || valeur > max) return 0;
            return retour;
        }

        protected decimal SDIV(decimal dividende, decimal diviseur)
        {
            // A zero divisor yields 0 instead of DivideByZeroException; a quotient too large for
            // decimal can still overflow.
            if (diviseur == 0) return 0;
            return dividende / diviseur;
        }

        /// <summary>
        /// Créer un objet de calcul à partir d'une formule
        /// </summary>
        /// <param name="Formula">Equation à interpréter. Utilisez var[] pour les variables, nombre[] pour les nombres décimaux, entier[] pour les entiers et texte[] pour les textes. Les var[] doivent être des variables memres Double de la classe s'il s'agit de nombre ou de l'interface IDynamicCaller.</param>
        /// <returns>Objet de calcul</returns>
        public static DynamicMathFormula CacheDynamicMathFormula(string Formula)
        {
            // Lookup uses the exact text, so formulas that differ only in spacing are compiled
            // separately.
            if (Cache.ContainsKey(Formula)) return Cache[Formula];
            var R = CreateDynamicMathFormula(Formula);
            Cache.Add(R.Formula, R);
            return R;
        }

        /// <summary>
        /// Créer un objet de calcul à partir d'une formule
        /// </summary>
        /// <param name="Formula">Equation à interpréter. Utilisez var[] pour les variables, nombre[] pour les nombres décimaux, entier[] pour les entiers et texte[] pour les textes. Les var[] doivent être des variables memres Double de la classe s'il s'agit de nombre ou de l'interface IDynamicCaller.</param>
        /// <returns>Objet de calcul</returns>
        public static DynamicMathFormula CreateDynamicMathFormula(string Formula)
        {
            // Post-increment hands out the current value: the first formula gets 0 and becomes the
            // class DynamicCodes.Formule0.
            int NumFormula = NbFormula++;
            //Traitement des nombres pour un convertion implicite en décimaux
            string XFormula = Formula.Replace("nombre[", "(decimal) var[").Replace("entier[", "var[").Replace("texte[", "(string) var[");

            string Code = "";
            var Stream = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("DynamicCodes.Ressources.Formule.cs"));

            try
            {
                // Every occurrence of "__0__" receives the formula number and every occurrence of
                // "__1__" receives the rewritten formula.
                Code = Stream.ReadToEnd().Replace("__0__", NumFormula.ToString()).Replace("__1__", XFormula);
            }
            finally
            {
                // Closing in finally releases the resource stream even when reading fails.
                Stream.Close();
            }
            // The class name must match the one the template builds from "__0__". The `as` cast
            // gives null if the compiled type does not derive from DynamicMathFormula.
            var R = DynamicClass.GetClassFrom("DynamicCodes.Formule" + NumFormula.ToString(), Code, "") as DynamicMathFormula;
            // This stores the original text, so the cache key and ToString both use what the
            // caller passed.
            R.Formula = Formula;
            return R;
        }
    }
}
