using System;
using System.Collections.Generic;
using RepGestionBase;
using RepMetier;

namespace piu_Ventes.CdeClient
{
    /// <summary>
    /// Commande client du site (table si_entcdecli): an order, a reservation or a quote, numbered
    /// within its kind and year (code_ent), with its state, saved through the replication.
    /// </summary>
    public class MetierCdeClient : CMetier
    {
        /// <summary>
        /// Genre de la commande (si_entcdecli.typecommande): 0, the column's default, is an
        /// order; the reservations came with the column (Reservation_2_00).
        /// </summary>
        public enum EnumTypeCdeClient
        {
            Commande = 0,
            Reservation = 1,
            Devis = 2,
        }

        /// <summary>
        /// Etat de la commande (si_entcdecli.etat)
        /// </summary>
        public enum EnumEtatCdeClient
        {
            EnCours = 0,
            Close = 1,
            Annule = 2,
        }

        private TClassTable _EntCdeCli;

        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _EntCdeCli = new TClassTable(Parent, new TRefTable("si_entcdecli") { TypeRW = TypeRW.Read }, ContexteCMetier);
            return new[] { _EntCdeCli };
        }

        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            return new List<int>();
        }

        /// <summary>
        /// La commande de ce numéro ; an unknown number leaves the object in creation
        /// (IsCreation).
        /// </summary>
        public static MetierCdeClient LoadFromCdeClient(ContexteMetier Contexte, long No_SiEntCdeCli)
        {
            var commande = new MetierCdeClient();
            commande.Load(Contexte, No_SiEntCdeCli);
            return commande;
        }

        /// <summary>
        /// Code de la commande, unique within its kind and year: "2024-15".
        /// </summary>
        public string CodeCdeFormated
        {
            get { return DateCde.Year + "-" + Convert.ToInt64(_EntCdeCli["code_ent"] ?? 0L); }
        }

        public DateTime DateCde
        {
            get { return (DateTime?)_EntCdeCli["date_cde"] ?? DateTime.MinValue; }
        }

        public EnumEtatCdeClient Etat
        {
            get { return (EnumEtatCdeClient)Convert.ToInt32(_EntCdeCli["etat"] ?? 0); }
        }

        /// <summary>
        /// Annule la commande, today (date_annulation); Sauvegarde writes it.
        /// </summary>
        public void Annulation()
        {
            _EntCdeCli["etat"] = (int)EnumEtatCdeClient.Annule;
            _EntCdeCli["date_annulation"] = DateTime.Today;
        }
    }
}
