using System;
using System.Xml.Serialization;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Article d'un modèle-critère, d'un magasin et d'une taille : the row is found by these three
    /// columns, or inserted with a new number when there is none.
    /// </summary>
    [Serializable]
    public class InstArticle : InstInsToUpdate
    {
        public InstArticle()
        {
        }

        public InstArticle(string no_critmod, string no_magasin, string no_libtaille)
            : base("article", new[] { "no_critmod", "no_magasin", "no_libtaille" },
                new Field("no_critmod", no_critmod), new Field("no_magasin", no_magasin), new Field("no_libtaille", no_libtaille))
        {
        }
    }
}
