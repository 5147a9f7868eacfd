using System;
using System.Windows.Forms;
using AvSaisie.Lieur;
using Browse;
using Filters;
using LoadResources;
using Templates;

namespace FicheStock
{
    /// <summary>
    /// Fiche stock mère, as the model picker (SelectionUniversel.AvSelectCritere) opens it: the
    /// models' criteria (critmod) of the selection it is given in ParamPlug { TypeParam, filter
    /// component, control }, read as the picker reads them. In model-selection
    /// mode, Select closes it with DialogResult OK and the criterion chosen in NoCritModSelected;
    /// closed otherwise, its DialogResult is Cancel.
    /// </summary>
    public class FSMere : ManagingWindow, IFormLierFiche
    {
        private const string Tables = "FROM modele AS m LEFT JOIN critmod AS c ON (c.no_modele = m.no_modele) LEFT JOIN niveau1 AS n1 ON (n1.no_niveau1 = c.no_niveau1)";

        private string _NoCritModSelected = "";

        public FSMere()
        {
            Text = LoadPack.Translate("Fiche stock");
            browse.SqlAddTable = Tables.Substring("FROM ".Length);
            browse.SqlChampDeReference = "c.no_critmod";
            browse.Columns.AddRange(new[]
            {
                new BrowseColumnHeader { Text = LoadPack.Translate("Modèle"), ChampSQL = "m.code_modele", Width = 100 },
                new BrowseColumnHeader { Text = LoadPack.Translate("Libellé"), ChampSQL = "m.libelle", Width = 180 },
                new BrowseColumnHeader { Text = LoadPack.Translate("Niveau 1"), ChampSQL = "n1.libelle", Width = 100 },
            });
            vButtonCreate.Visible = vButtonModify.Visible = vButtonDelete.Visible = vButtonSelect.Visible = false;
            OnSelect += (s, e) =>
            {
                _NoCritModSelected = Convert.ToString(e.ChampDeReference);
                DialogResult = DialogResult.OK;
            };
        }

        public void ActiveSelectModele()
        {
            vButtonSelect.Visible = true;
        }

        public string NoCritModSelected
        {
            get { return _NoCritModSelected; }
        }

        protected override void OnLoad(EventArgs e)
        {
            string condition = "";
            FilterComponent filtre = ParamPlug != null && ParamPlug.Length > 1 ? ParamPlug[1] as FilterComponent : null;
            if (filtre != null)
            {
                filtre.FilterQuery(Tables);
                condition = filtre.SQLFilter;
            }
            // As the picker reads its models: the filter, else the non-quarantined ones.
            browse.SqlAddWhere = (condition != "" ? condition : "c.quarantaine = 0 AND m.quarantaine = 0") + " AND c.no_critmod IS NOT NULL";
            base.OnLoad(e);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (DialogResult != DialogResult.OK)
                DialogResult = DialogResult.Cancel;
            base.OnFormClosing(e);
        }
    }
}
