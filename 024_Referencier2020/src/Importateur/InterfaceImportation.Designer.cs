using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using AvControl;
using AvForm;
using AvForm.HotSpot;
using AvTextBox;
using LoadResources;
using MelnoBex;
using piu_Referencier2020.Common;
using piu_Referencier2020.Utilitaire;

namespace Referencier2020.Importateur
{
    /// <summary>
    /// Import d'un fichier fournisseur: the supplier setting (référencier) gives the import
    /// settings; the type of import chooses which of the screen's values apply; "Importer" runs
    /// the import of the file chosen.
    /// </summary>
    public partial class InterfaceImportation
    {
        private OptionImp _OptionImp;
        private int _NombreMarque;
        private string _MarqueSiUnique;
        private string _No_Fournisseur;
        private string nom;

        private TableLayoutPanel vTable;
        private readonly Dictionary<Control, Label> _Libelles = new Dictionary<Control, Label>();
        private AvComboBoxEnum avTypeImport;
        private AvRechFile avReferencier;
        private AvFichier avFichier1;
        private AvRechFile avCollection;
        private AvRechFile avMarque;
        private AvRechFile avSaison;
        private AvMultiMag avMultiMagModele;
        private VCheckBox vCheckMonnaies;
        private AvRechFile avRechMonnaies;
        private AvRechFile avMagasinCde;
        private AvDate avDateCde;
        private VNumericUpDown vCoef_PaCde;
        private AvDate avDateLivPre;
        private AvComboBoxEnum avTypeCde;
        private AvRechFile avMagasinRec;
        private AvDate avDateRec;
        private VNumericUpDown vCoef_PaRec;
        private VNumericUpDown vFraisRec;
        private AvRechFile avMagasinRecCde;
        private AvDate avDateRecCde;
        private VNumericUpDown vCoef_PaRecCde;
        private VNumericUpDown vFraisRecCde;
        private AvDate avDatePrix;
        private AvDate avDateDebS;
        private AvDate avDateFinS;
        private VCheckBox vPromo;
        private VCheckBox vMagasin;
        private VCheckBox vInternet;
        private VTextBox vtextCode;
        private AvRechFile avRechSousFamille;
        private AvRechFile avVendeur;
        private VCheckBox vSansModifStock;
        private AvRechFile avMagasinE;
        private AvRechFile avMagasinR;
        private VNumericUpDown vCoef_PaTra;
        private AvComboBoxEnum avTypeUniversalMvt;
        private AvRechFile avRechFileSite;
        private AvRechFile avMagasinClient;
        private VButton vImporter;

        public InterfaceImportation()
        {
            InitializeComponent();
            avTypeImport.IFilter(TImp.ESP_DropBox, TImp.FICHIER_TEXT, TImp.Max);
            _ControlAffichage();
        }

        private void InitializeComponent()
        {
            vTable = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true };
            vTable.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 200F));
            vTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            avTypeImport = Ligne("Type d'importation", new AvComboBoxEnum { Enumeration = typeof(TImp).FullName });
            avReferencier = Ligne("Référencier", new AvRechFile { TableToUse = AvRechFile.table.ParamReferencier });
            avFichier1 = Ligne("Fichier", new AvFichier());
            avCollection = Ligne("Collection", new AvRechFile { TableToUse = AvRechFile.table.COLLECTION });
            avMarque = Ligne("Marque", new AvRechFile { TableToUse = AvRechFile.table.MARQUE });
            avSaison = Ligne("Saison", new AvRechFile { TableToUse = AvRechFile.table.Saison });
            avMultiMagModele = Ligne("Magasins", new AvMultiMag { Height = 80 });
            avMagasinCde = Ligne("Magasin de la commande", new AvRechFile { TableToUse = AvRechFile.table.magasin });
            avDateCde = Ligne("Date de la commande", new AvDate());
            avDateLivPre = Ligne("Livraison prévue", new AvDate());
            avTypeCde = Ligne("Type de commande", new AvComboBoxEnum { Enumeration = typeof(RepCommon.TypeCde).FullName });
            vCoef_PaCde = Ligne("Coefficient des prix d'achat", Coefficient());
            avMagasinRec = Ligne("Magasin de la réception", new AvRechFile { TableToUse = AvRechFile.table.magasin });
            avDateRec = Ligne("Date", new AvDate());
            vCoef_PaRec = Ligne("Coefficient des prix d'achat", Coefficient());
            vFraisRec = Ligne("Frais", new VNumericUpDown { DecimalPlaces = 2, Maximum = 1000000 });
            avMagasinRecCde = Ligne("Magasin de la réception", new AvRechFile { TableToUse = AvRechFile.table.magasin });
            avDateRecCde = Ligne("Date de la réception", new AvDate());
            vCoef_PaRecCde = Ligne("Coefficient des prix d'achat", Coefficient());
            vFraisRecCde = Ligne("Frais", new VNumericUpDown { DecimalPlaces = 2, Maximum = 1000000 });
            avDatePrix = Ligne("Date des prix", new AvDate());
            avDateDebS = Ligne("Début des soldes", new AvDate());
            avDateFinS = Ligne("Fin des soldes", new AvDate());
            vPromo = Ligne("", new VCheckBox { Text = "Promotion" });
            vMagasin = Ligne("", new VCheckBox { Text = "En magasin", Checked = true });
            vInternet = Ligne("", new VCheckBox { Text = "Sur internet" });
            vtextCode = Ligne("Code", new VTextBox());
            avRechSousFamille = Ligne("Sous-famille", new AvRechFile { TableToUse = AvRechFile.table.RFS });
            avVendeur = Ligne("Vendeur", new AvRechFile());
            vSansModifStock = Ligne("", new VCheckBox { Text = "Sans modifier le stock" });
            avMagasinE = Ligne("Magasin émetteur", new AvRechFile { TableToUse = AvRechFile.table.magasin });
            avMagasinR = Ligne("Magasin récepteur", new AvRechFile { TableToUse = AvRechFile.table.magasin });
            vCoef_PaTra = Ligne("Coefficient des prix d'achat", Coefficient());
            avTypeUniversalMvt = Ligne("Type de transfert", new AvComboBoxEnum { Enumeration = typeof(norteRo.Metier.Mouvement.MetierMvt.TypeUniversalMvt).FullName });
            avRechFileSite = Ligne("Site", new AvRechFile { TableToUse = AvRechFile.table.Website });
            avMagasinClient = Ligne("Magasin des clients", new AvRechFile { TableToUse = AvRechFile.table.magasin });
            vCheckMonnaies = Ligne("", new VCheckBox { Text = "Prix dans une autre monnaie" });
            avRechMonnaies = Ligne("Monnaie", new AvRechFile());
            vImporter = Ligne("", new VButton { Text = "&Importer" });

            avTypeImport.SelectedIndexChanged += (sender, e) => _ControlAffichage();
            vCheckMonnaies.CheckedChanged += (sender, e) => _ControlAffichage();
            avReferencier.DataValidated += avReferencier_DataValidated;
            vImporter.Click += (sender, e) => _Importation((TImp)avTypeImport.SelectedItem);
            Controls.Add(vTable);
            ClientSize = new System.Drawing.Size(560, 480);
            Name = "InterfaceImportation";
            Text = "Importation de fichiers fournisseur";
        }

        private static VNumericUpDown Coefficient()
        {
            return new VNumericUpDown { DecimalPlaces = 4, Maximum = 1000, Value = 1 };
        }

        private T Ligne<T>(string Libelle, T Control) where T : Control
        {
            var label = new VLabel { Text = Libelle, AutoSize = true, Anchor = AnchorStyles.Left };
            Control.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            vTable.Controls.Add(label, 0, vTable.RowCount);
            vTable.Controls.Add(Control, 1, vTable.RowCount);
            vTable.RowCount++;
            _Libelles[Control] = label;
            return Control;
        }

        /// <summary>
        /// Shows the values that the chosen type of import uses, and hides the others.
        /// </summary>
        private void _ControlAffichage()
        {
            TImp type = avTypeImport.SelectedItem == null ? TImp.MODELE : (TImp)avTypeImport.SelectedItem;
            bool cde = type == TImp.COMMANDE || type == TImp.COMMANDE_TWO;
            bool prix = type == TImp.MODELE || cde || type == TImp.RECEPTION_FR || type == TImp.RECCDE || type == TImp.PRIX || type == TImp.SOLDE || type == TImp.VENTE;
            var visibles = new Dictionary<Control, bool>
            {
                { avCollection, type == TImp.MODELE || cde || type == TImp.RECEPTION_FR || type == TImp.RECCDE || type == TImp.PRIX || type == TImp.TRANSFERT },
                { avMarque, type == TImp.MODELE || cde || type == TImp.RECEPTION_FR || type == TImp.RECCDE || type == TImp.PRIX || type == TImp.SOLDE || type == TImp.TRANSFERT || type == TImp.DISPO || type == TImp.DESCRIPTION },
                { avSaison, type == TImp.MODELE },
                { avMultiMagModele, type == TImp.MODELE || type == TImp.PRIX || type == TImp.SOLDE },
                { avMagasinCde, cde }, { avDateCde, cde }, { avDateLivPre, cde }, { avTypeCde, cde }, { vCoef_PaCde, cde },
                { avMagasinRec, type == TImp.RECEPTION_FR }, { avDateRec, type == TImp.RECEPTION_FR || type == TImp.TRANSFERT }, { vCoef_PaRec, type == TImp.RECEPTION_FR }, { vFraisRec, type == TImp.RECEPTION_FR },
                { avMagasinRecCde, type == TImp.RECCDE }, { avDateRecCde, type == TImp.RECCDE }, { vCoef_PaRecCde, type == TImp.RECCDE }, { vFraisRecCde, type == TImp.RECCDE },
                { avDatePrix, type == TImp.PRIX },
                { avDateDebS, type == TImp.SOLDE }, { avDateFinS, type == TImp.SOLDE }, { vPromo, type == TImp.SOLDE }, { vMagasin, type == TImp.SOLDE }, { vInternet, type == TImp.SOLDE }, { vtextCode, type == TImp.SOLDE },
                { avRechSousFamille, type == TImp.VENTE }, { avVendeur, type == TImp.VENTE }, { vSansModifStock, type == TImp.VENTE },
                { avMagasinE, type == TImp.TRANSFERT }, { avMagasinR, type == TImp.TRANSFERT }, { vCoef_PaTra, type == TImp.TRANSFERT }, { avTypeUniversalMvt, type == TImp.TRANSFERT },
                { avRechFileSite, type == TImp.DESCRIPTION },
                { avMagasinClient, type == TImp.CLIENT },
                { vCheckMonnaies, prix }, { avRechMonnaies, prix && vCheckMonnaies.Checked },
            };
            foreach (var visible in visibles)
                _Libelles[visible.Key].Visible = visible.Key.Visible = visible.Value;
            vImporter.Enabled = _OptionImp != null;
        }

        /// <summary>
        /// True, with the field marked, when the import cannot start: no supplier setting loaded,
        /// no file or a file that is not there, or a store the type needs not chosen.
        /// </summary>
        private bool _Verification(TImp TImp)
        {
            if (!avReferencier.CheckMustExist() || _OptionImp == null)
                return true;
            if (avFichier1.Fichier == "" || !File.Exists(avFichier1.Fichier))
            {
                new VCtrlHotSpot(avFichier1, LoadPack.Translate("Saisie incorrecte"), LoadPack.Translate("Ce fichier n'existe pas"), VCtrlHotSpotMode.Bulle);
                return true;
            }
            switch (TImp)
            {
                case TImp.COMMANDE:
                case TImp.COMMANDE_TWO:
                    return !avMagasinCde.CheckMustExist();
                case TImp.RECEPTION_FR:
                    return !avMagasinRec.CheckMustExist();
                case TImp.RECCDE:
                    return !avMagasinRecCde.CheckMustExist();
                case TImp.TRANSFERT:
                    return !avMagasinE.CheckMustExist() | !avMagasinR.CheckMustExist();
            }
            return false;
        }
    }
}
