using System;
using System.Reflection;

namespace RepMetier
{
    /// <summary>
    /// Textes des erreurs de ListCheckData, one a line: "number : text".
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ErreurAttribut : Attribute
    {
        public readonly string Description;

        public ErreurAttribut(string Description)
        {
            this.Description = Description;
        }

        /// <summary>
        /// Texte d'une erreur de l'objet : "class : number : text", the text taken from the
        /// ErreurAttribut of its ListCheckData; "class : number : " when it has none for it.
        /// </summary>
        public static string Return(CMetier Metier, int Error)
        {
            string texte = "";
            MethodInfo method = Metier.GetType().GetMethod("ListCheckData");
            var attribut = method == null ? null : (ErreurAttribut)GetCustomAttribute(method, typeof(ErreurAttribut), true);
            if (attribut != null)
            {
                foreach (string line in attribut.Description.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int sep = line.IndexOf(':');
                    int number;
                    if (sep > 0 && int.TryParse(line.Substring(0, sep).Trim(), out number) && number == Error)
                    {
                        texte = line.Substring(sep + 1).Trim();
                        break;
                    }
                }
            }
            return string.Format("{0} : {1} : {2}", Metier.GetType().Name, Error, texte);
        }
    }
}
