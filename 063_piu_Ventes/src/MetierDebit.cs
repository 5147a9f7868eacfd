using System.Collections.Generic;
using RepGestionBase;
using RepGestionBase.Replication;
using RepMetier;

namespace piu_Ventes
{
    /// <summary>
    /// Vente (table ligvte) with its article lines (detvte) and its payments (modreg), saved
    /// through the replication.
    /// </summary>
    public partial class MetierDebit : CMetier
    {
        /// <summary>
        /// Ventes traitées à chaque appel de CalculTLRKey
        /// </summary>
        private const int TailleLot = 1000;

        private readonly bool _DetVtes;
        private readonly bool _ModRegs;
        private TClassTable _LigVte;

        /// <param name="DetVtes">the article lines are read</param>
        /// <param name="ModRegs">the payments are read</param>
        private MetierDebit(IEnumerable<PluginMetier> PluginMetiers, bool DetVtes, bool ModRegs) : base(PluginMetiers, false)
        {
            _DetVtes = DetVtes;
            _ModRegs = ModRegs;
            NewMetier();
        }

        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _LigVte = new TClassTable(Parent, new Ref_LigVte(_DetVtes, _ModRegs), ContexteCMetier);
            return new[] { _LigVte };
        }

        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            return new List<int>();
        }

        /// <summary>
        /// La vente de ce numéro, with its article lines and its payments when asked.
        /// </summary>
        public static MetierDebit LoadLigVte(ContexteMetier Contexte, long No_LigVte, bool DetVtes, bool ModRegs)
        {
            var debit = new MetierDebit(null, DetVtes, ModRegs);
            debit.Load(Contexte, No_LigVte);
            return debit;
        }

        /// <summary>
        /// Vente d'annulation de celle-ci : a new sale repeating its article lines and payments
        /// with opposite quantities and amounts (detvte.qt_vte and pvt, modreg.rg), marked
        /// cancelled, pointing at this one (no_ligvteann) and holding the reason (infovte). Saving
        /// it also marks this sale cancelled, in the same transaction.
        /// </summary>
        public MetierDebit Annulation(ContexteMetier Contexte, string Motif, IEnumerable<PluginMetier> PluginMetiers)
        {
            long noLigVte = (long)_LigVte["no_ligvte"];
            var annulation = new MetierDebit(PluginMetiers, true, true);
            annulation.Load(Contexte, noLigVte);
            annulation.CloneNew();
            annulation._LigVte["no_ligvteann"] = noLigVte;
            annulation._LigVte["annulation"] = true;
            annulation._LigVte["infovte"] = Motif;
            foreach (TClassTable detail in annulation._LigVte.GetTables("detvte"))
            {
                Oppose(detail, "qt_vte");
                Oppose(detail, "pvt");
            }
            foreach (TClassTable reglement in annulation._LigVte.GetTables("modreg"))
            {
                Oppose(reglement, "rg");
            }
            annulation.EvApresSauvegardeAvantCommit += (sender, e) =>
                annulation.SauvegardeParBlock(0, new Instructions { new InsUpdateMagic("ligvte", new NumField("annulation", "true"), noLigVte) });
            return annulation;
        }

        private static void Oppose(TClassTable Ligne, string Champ)
        {
            object value = Ligne[Champ];
            if (value is decimal)
                Ligne[Champ] = -(decimal)value;
            else if (value is int)
                Ligne[Champ] = -(int)value;
            else if (value is long)
                Ligne[Champ] = -(long)value;
            else if (value is short)
                Ligne[Champ] = (short)-(short)value;
        }

        public void SetNomLogiciel(string NomLogiciel)
        {
            _LigVte["nomlogiciel"] = NomLogiciel;
        }

        /// <summary>
        /// Sur le TLR : gives the next sales that have no keytlr yet the following numbers (in
        /// the order of their numbers), at most 1000, through the replication. Returns how many
        /// got one: call again until it gives 0.
        /// </summary>
        public static int CalculTLRKey(ContexteMetier Contexte)
        {
            List<long> numeros = Contexte.SqlList<long>("SELECT no_ligvte FROM ligvte WHERE keytlr IS NULL ORDER BY no_ligvte LIMIT {0}", TailleLot);
            if (numeros.Count == 0)
            {
                return 0;
            }
            long key = Contexte.SqlGet<long>("SELECT COALESCE(MAX(keytlr), 0) FROM ligvte");
            var instructions = new Instructions();
            foreach (long no in numeros)
            {
                instructions.Add(new InsUpdateMagic("ligvte", new NumField("keytlr", (++key).ToString()), no));
            }
            Contexte.SendToReplicateur(instructions, RepCommon.Constantes.RepPriorities.daemon, RepCommon.Constantes.JobTypes.RDM);
            return numeros.Count;
        }

        class Ref_LigVte : TRefTable
        {
            public Ref_LigVte(bool DetVtes, bool ModRegs) : base("ligvte")
            {
                TypeRW = TypeRW.Read;
                EvConstruction += (sender, e) =>
                {
                    new TClassTables(e.Parent, new TRefTable("detvte") { TypeRW = DetVtes ? TypeRW.Read : TypeRW.None });
                    new TClassTables(e.Parent, new TRefTable("modreg") { TypeRW = ModRegs ? TypeRW.Read : TypeRW.None });
                };
            }
        }
    }
}
