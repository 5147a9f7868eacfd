using System;
using Browse;
using LoadResources;
using Templates;

namespace Echeancier
{
    /// <summary>
    /// Window of the supplier payment schedules (entech), opened from the Stock menu entry of the
    /// plug-in: a schedule created or modified opens the entry screen SaisieEcheancier, given its
    /// number ("" for a new one) and this list, which it reads again once saved.
    /// </summary>
    public class ListeEcheanciers : ManagingWindow
    {
        public ListeEcheanciers()
        {
            Text = LoadPack.Translate("Echéanciers fournisseur");
            Intro = LoadPack.Translate("Gérer ici les échéanciers de paiement des fournisseurs.");
            Rights = IOLicence.CSTRights.STOCK_ENTREES_ECHEANCIERS;
            browse.SqlAddTable = "entech AS ech LEFT JOIN fournisseur AS f ON (f.no_fournisseur = ech.no_fournisseur)";
            browse.SqlChampDeReference = "ech.no_entech";
            browse.SqlAddWhere = "ech.quarantaine = 0";
            browse.Columns.AddRange(new[]
            {
                new BrowseColumnHeader { Text = LoadPack.Translate("Fournisseur"), ChampSQL = "f.nom", Width = 140 },
                new BrowseColumnHeader { Text = LoadPack.Translate("Facture"), ChampSQL = "ech.facture", Width = 100 },
                new BrowseColumnHeader { Text = LoadPack.Translate("Date"), ChampSQL = "ech.date_facture", Width = 80 },
                new BrowseColumnHeader { Text = LoadPack.Translate("Montant"), ChampSQL = "ech.montant", Width = 80 },
            });
            browse.TypeFormSaisie = "Echeancier.SaisieEcheancier, Echeancier";
            browse.EventCreation += (s, e) => e.BrowseContext = new object[] { "", browse };
            browse.EventModification += (s, e) => e.BrowseContext = new object[] { Convert.ToString(e.ChampDeReference), browse };
        }
    }
}
