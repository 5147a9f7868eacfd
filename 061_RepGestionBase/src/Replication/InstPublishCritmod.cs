using System;
using System.Linq;
using System.Xml.Serialization;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Publication d'un modèle-critère sur un site (si_critmod, found by no_critmod and
    /// no_si_site, inserted when missing), with its model's row on that site (si_modele of the
    /// critmod's no_modele), inserted when the model has none there, published as the fields
    /// say. The number given to that si_modele row is kept in the instruction, so that the
    /// operation writes the same row on the other replicators.
    /// </summary>
    [Serializable]
    public class InstPublishCritmod : InstInsToUpdate
    {
        /// <summary>
        /// Numéro de la ligne si_modele insérée, once given
        /// </summary>
        [XmlAttribute("sm")]
        public string NoSiModele;

        public InstPublishCritmod()
        {
        }

        public InstPublishCritmod(string Table, params Field[] Fields)
            : base(Table, new[] { "no_critmod", "no_si_site" }, Fields)
        {
        }

        internal override int Execute(OperationExecution Execution)
        {
            int rows = base.Execute(Execution);
            Field critmod = Fields.FirstOrDefault(f => string.Equals(f.Champ, "no_critmod", StringComparison.OrdinalIgnoreCase));
            Field site = Fields.FirstOrDefault(f => string.Equals(f.Champ, "no_si_site", StringComparison.OrdinalIgnoreCase));
            if (critmod == null || site == null)
                return rows;
            string noSite = Execution.ValueOf(site, false);
            var modele = new SqlText("SELECT no_modele::text FROM critmod WHERE no_critmod = ");
            modele.Append(modele.Value(Execution.ValueOf(critmod, false)));
            string noModele = (string)Execution.Scalar(modele);
            if (noModele == null)
                return rows;

            var exists = new SqlText("SELECT 1 FROM si_modele WHERE no_modele = ");
            exists.Append(exists.Value(noModele)).Append(" AND no_si_site = ").Append(exists.Value(noSite));
            if (Execution.Scalar(exists) != null)
                return rows;
            if (string.IsNullOrEmpty(NoSiModele))
            {
                NoSiModele = Execution.NewId("si_modele");
                Execution.OnUndo(() => NoSiModele = null);
            }
            Field published = Fields.FirstOrDefault(f => string.Equals(f.Champ, "published", StringComparison.OrdinalIgnoreCase));
            var insert = new SqlText();
            insert.Append("INSERT INTO si_modele (no_si_modele, no_si_site, no_modele" + (published != null ? ", published" : "") + ") VALUES (")
                .Append(insert.Value(NoSiModele)).Append(", ").Append(insert.Value(noSite)).Append(", ").Append(insert.Value(noModele));
            if (published != null)
                insert.Append(", ").Append(insert.Value(Execution.ValueOf(published, false)));
            insert.Append(")");
            Execution.Execute(insert);
            Execution.Returns.AddMagic(0, "si_modele", "no_si_modele", NoSiModele);
            return rows + 1;
        }

        public override string ToString()
        {
            return "PUBLISH " + Table;
        }
    }
}
