/*
 * Hosts an internal messaging window: a folder list on the left, a message browse list filtered by
 * the selected folder, and an embedded reader for the selected message. Receipt counts each
 * profile message row per directory, caches the totals in _NbMsgPerBox, then FillListBox redraws
 * the folder entries from that cache. When a folder's message count changes or a folder
 * disappears, UpdateBrowseCondition rebuilds the SQL filter and reloads the message list. Toolbar
 * actions, drag-and-drop and the NEWMSG notice all finish by calling Receipt, so the counts and
 * the list stay in step with the database.
 */
#region Using Directives

using AvForm;
using AvControl;
using AvForm.FormFlottante;
using Browse;
using DesignProgress;
using Listes;
using Listes.DragDroppers;
using LoadResources;
using LienSGBDM;
using NetworkLayer;
using NetworkLayer.Comm;
using Parametre;
using norroZo;
using norroZo.IMail;
using norteRo.Metier.BaseSetup;
using RepCommon;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Templates;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using TemplateRecord;
using MelnoBex;
using WebView;

#endregion

namespace IMailer
{
    /// <summary>
    /// Window that lists the current profile's folders and messages, and lets the user read, move,
    /// delete, restore and subscribe to system notifications.
    /// </summary>
    public class MsgReceiptBox : VForm
    {
        #region Champs prives

        /// <summary>
        /// Each _IndexStyle* field holds the index returned by StyleCase.Add in the constructor;
        /// rows are restyled by writing these indexes into a cell's Apparence.
        /// </summary>
        int _IndexStyleBold;
        int _IndexStyleMarge;
        int _IndexStyleMargePJ;
        int _IndexStyleMargeBold;
        int _IndexStyleMargeBoldPJ;
        int _IndexStylePrioLow;
        int _IndexStylePrioMedium;
        int _IndexStylePrioHigh;

        string LabelNew = LoadPack.Translate("Nouveau message!");
        
        /// <summary>
        /// Per-directory cache filled by Receipt: Item1 is the number of message rows in that
        /// directory for the profile, Item2 the number still unshown. It is replaced whole on each
        /// Receipt, never edited in place.
        /// </summary>
        Dictionary<string, Tuple<int, int>> _NbMsgPerBox = new Dictionary<string, Tuple<int, int>>();
        
        /// <summary>
        /// Read-count column, created once and attached to browseListMsg only while the SENT folder
        /// is selected; a null ListView means it is detached.
        /// </summary>
        private BrowseColumnHeader _colNbLect;

        /// <summary>
        /// Search text last applied to the SQL filter; comparing it with the text box avoids
        /// regenerating the list when nothing changed.
        /// </summary>
        private string _CurrentFilter = "";
        
        /// <summary>
        /// Menu of system notification groups, filled only after the profile load in the
        /// constructor completes.
        /// </summary>
        private VContextMenu _MenuListesSystem;
        
        /// <summary>
        /// Profile loaded with the group-of-profiles plugin; it_Click toggles a group inside it and
        /// saves the whole profile.
        /// </summary>
        private MetierProfil _CurrentProfil = null;

        #endregion

        #region Constructeur

        public MsgReceiptBox()
        {
            // Designer controls must exist before the images, handlers and styles below are
            // attached to them.
            InitializeComponent();

            toolStripButtonNew.Image = LoadPack.Images("new_msg", 32);
            toolStripButtonEmptyTrash.Image = LoadPack.Images("empty_trash", 32);
            toolStripButtonDelete.Image = LoadPack.Images("delete_msg", 32);
            toolStripButtonListeDiffusion.Image = LoadPack.Images("paramVendeur");
            toolStripButtonMove.Image = LoadPack.Images("move_msg", 32);
            vToolStripButtonSystemLists.Image = LoadPack.Images("rss", 32);
            vToolStripButtonSystemLists.ToolTipText = LoadPack.Translate("Abonnements aux notifications système");
            vToolStripButtonSystemLists.ToolTipText += "\r\n" + LoadPack.Translate("Choisissez les notifications système que vous souhaitez recevoir");

            listeBox.SelectedIndexChanged += listeBox_SelectedIndexChanged;

            // NeedReloadBox only redraws the folder list from the cached counts; it does not query
            // the database again.
            ctrlIMailReader.NeedReloadBox += (snd, e) => FillListBox();

            _MenuListesSystem = new VContextMenu();

            // Captured by both handlers: the work handler fills it, and the completion handler
            // turns it into menu items.
            List<PMGroupProfil.GroupeProfilsComposition> groupes = null;
            Traitment traitment = new Traitment(LoadPack.Translate("Chargement des listes de diffusion système"));
            traitment.TraitmentProc += (Source, Stats) =>
            {
                ContexteMetier ctx = new ContexteFrontEnd((ProgressTraitment)Source);

                PMGroupProfil pm = new PMGroupProfilGroupeDeDiffusion();
                List<PluginMetier> plugins = new List<PluginMetier>() { pm };

                // The profile must be loaded with pm in its plugin list so that pm can return the
                // subscription groups afterwards.
                _CurrentProfil = MetierProfil.LoadFromProfil(ctx, SGBDM.Replicateur.CurrentUser.No_Profil, plugins, SGBDM.Replicateur.CurrentLicence, Parametre.Params.Set.FiltreSet(ParamLocation.ccCommande));
                groupes = pm.GetGroupeProfilsCompositions();
            };

            traitment.TraitmentComplete += (Traitment Source, Exception Error, ref bool ExceptionHandled) =>
            {
                // On error or a null list, the menu stays empty and the button shows nothing to
                // choose.
                if (Error == null)
                {
                    if (groupes != null)
                    {
                        foreach (var group in groupes)
                        {
                            // Menu text comes from the TypeInfoSyst member whose name matches
                            // NomGroupe, ignoring case; a group name that is not a member makes
                            // Enum.Parse throw here.
                            VMenuItem it = new VMenuItem(EnumDescription.ReturnDescription(Enum.Parse(typeof(TypeInfoSyst), group.NomGroupe, true)), it_Click);
                            it.Tag = group;
                            it.ActiveChecked = true;
                            // The check mark mirrors the stored Actif flag; clicking later flips
                            // both.
                            if (group.Actif)
                                it.Checked = true;
                            else
                                it.Checked = false;
                            _MenuListesSystem.MenuItems.Add(it);
                        }
                    }
                }
            };
            traitment.BeginExecute(FindForm());

            BStyle styleBold = new BStyle(listeBox);
            styleBold.FixFont = true;
            // Folder entries with unread messages use this bold theme font; its Font is reused
            // below for the bold message rows.
            styleBold.Font = new Font(Parametre.CurrentUser.Params.LocalComportement.Theme.ParamsFontLigne, FontStyle.Bold);
            styleBold.EcritureStyleDefaut = false;
            _IndexStyleBold = listeBox.StyleCase.Add(styleBold);

            // The "vide16" icon keeps a blank slot in the attachment column, so rows with and
            // without an attachment stay aligned.
            BStyle styleMarge = new BStyle(browseListMsg);
            styleMarge.IconPackImg = "vide16";
            _IndexStyleMarge = browseListMsg.StyleCase.Add(styleMarge);

            BStyle styleMargeBold = new BStyle(browseListMsg);
            styleMargeBold.FixFont = true;
            styleMargeBold.Font = new Font(styleBold.Font, FontStyle.Bold);
            styleMargeBold.EcritureStyleDefaut = false;
            styleMargeBold.IconPackImg = "vide16";
            _IndexStyleMargeBold = browseListMsg.StyleCase.Add(styleMargeBold);

            BStyle styleMargeBoldPJ = new BStyle(browseListMsg);
            styleMargeBoldPJ.FixFont = true;
            styleMargeBoldPJ.Font = new Font(styleBold.Font, FontStyle.Bold);
            styleMargeBoldPJ.EcritureStyleDefaut = false;
            styleMargeBoldPJ.IconPackImg = "Attachment16";
            _IndexStyleMargeBoldPJ = browseListMsg.StyleCase.Add(styleMargeBoldPJ);

            BStyle styleMargePJ = new BStyle(browseListMsg);
            styleMargePJ.IconPackImg = "Attachment16";
            _IndexStyleMargePJ = browseListMsg.StyleCase.Add(styleMargePJ);

            // Priority styles map to the SQL CASE in browseColumnHeaderPrio: priority 90 gives '0'
            // (low, MajTotale), 50 gives '1' (medium), 10 gives '2' (high, MajAucun).
            BStyle stylePrioLow = new BStyle();
            stylePrioLow.IconPackImg = "MajTotale";
            stylePrioLow.IconSize = 90;
            stylePrioLow.ImageAlign = ContentAlignment.MiddleCenter;
            _IndexStylePrioLow = browseListMsg.StyleCase.Add(stylePrioLow);

            BStyle stylePrioMedium = new BStyle();
            stylePrioMedium.IconPackImg = "MajPartielle";
            stylePrioMedium.IconSize = 90;
            stylePrioMedium.ImageAlign = ContentAlignment.MiddleCenter;
            _IndexStylePrioMedium = browseListMsg.StyleCase.Add(stylePrioMedium);

            BStyle stylePrioHigh = new BStyle();
            stylePrioHigh.IconPackImg = "MajAucun";
            stylePrioHigh.IconSize = 90;
            stylePrioHigh.ImageAlign = ContentAlignment.MiddleCenter;
            _IndexStylePrioHigh = browseListMsg.StyleCase.Add(stylePrioHigh);

            browseColumnHeaderPrio.InfoToolTip = LoadPack.Translate("?IMG<MajAucun> Haute\n?IMG<MajPartielle> Moyenne\n?IMG<MajTotale> Basse");

            browseListMsg.AppelTraitement += browseListMsg_AppelTraitement;

            // A change made in the reader (such as marking read) re-queries all counts, not just a
            // redraw.
            ctrlIMailReader.OnMsgModification += (o, e) => Receipt();

            _colNbLect = new BrowseColumnHeader();
            // Counts the copies of the same message outside SENT whose shown flag is 1, i.e. how
            // many recipients have opened it.
            _colNbLect.ChampSQL = "(SELECT COUNT (*) FROM imessageprofil AS mp2 WHERE mp2.no_imessage = m.no_imessage AND directory != 'SENT' AND shown = 1)";
            _colNbLect.Text = LoadPack.Translate("Lectures");
            _colNbLect.Width = 58;
            _colNbLect.FormatChamp = ColumnCasing.ccNone;

            // At this point _NbMsgPerBox is empty, so only the default folders appear, all with
            // zero counts; the real counts arrive when Shown triggers Receipt.
            FillListBox();
            Shown += MsgReceiptBox_Shown;
        }

        #endregion

        #region Methodes privees

        /// <summary>
        /// Toggles one notification subscription. The group is flipped and the whole profile saved
        /// inside the work handler, while the check mark flips at once, without waiting for the
        /// save to finish. Menu items only exist after _CurrentProfil has been loaded, so it is set
        /// when this runs.
        /// </summary>
        private void it_Click(object sender, EventArgs e)
        {
            VMenuItem it = (VMenuItem)sender;
            Traitment t = new Traitment(LoadPack.Translate("Enregistrement de l'abonnement"));
            t.TraitmentProc += (Source, Stats) =>
            {
                ContexteMetier ctx = new ContexteFrontEnd((ProgressTraitment)Source);
                PMGroupProfil.GroupeProfilsComposition groupe = (PMGroupProfil.GroupeProfilsComposition)it.Tag;
                groupe.Actif = !groupe.Actif;
                _CurrentProfil.Sauvegarde(ctx, false);
            };
            t.BeginExecute(FindForm());
            it.Checked = !it.Checked;
        }

        /// <summary>
        /// Restyles each loaded row: custom value 0 equal to zero marks an unread row, shown bold;
        /// custom value 1 non-zero selects the attachment icon for column 1. Columns from 2 onward
        /// get the plain or bold margin style; column 0, the priority icon, is left to
        /// browseListMsg_ApresConstructionListe.
        /// </summary>
        private void browseListMsg_AppelTraitement(Traitment Source, TemplateObjet.ProgressStats Stats, ref Listes.BListViewItem IndexDeSelection, Listes.BListViewItemCollection Items)
        {
            foreach (BListViewItem li in Items)
            {
                if ((int)browseListMsg.GetCustomData(li, 0) == 0)
                {
                    if (Convert.ToInt32(browseListMsg.GetCustomData(li, 1)) == 0)
                        li.data[1].Apparence = _IndexStyleMargeBold;
                    else
                        li.data[1].Apparence = _IndexStyleMargeBoldPJ;
                    // Starts at 2 because column 1 has just received its icon style and column 0
                    // keeps its priority style.
                    for (int i = 2; i < li.data.Length; i++)
                        li.data[i].Apparence = _IndexStyleMargeBold;
                }
                else
                {
                    if (Convert.ToInt32(browseListMsg.GetCustomData(li, 1)) == 0)
                        li.data[1].Apparence = _IndexStyleMarge;
                    else
                        li.data[1].Apparence = _IndexStyleMargePJ;
                    for (int i = 2; i < li.data.Length; i++)
                        li.data[i].Apparence = _IndexStyleMarge;
                }
            }
        }

        /// <summary>
        /// Counts are loaded on Shown rather than in the constructor, so the first query runs once
        /// the window is visible.
        /// </summary>
        void MsgReceiptBox_Shown(object sender, EventArgs e)
        {
            Receipt();
        }

        /// <summary>
        /// Synchronises the folder list with Boxes without clearing it, so existing rows keep their
        /// position. Each row's key is data[1].donnee and its display text is data[0]. Example:
        /// Boxes holds INBOX with (5, 3); the INBOX row becomes its category text plus " (3)" with
        /// icon 0, while a folder with 0 unread gets no suffix and icon 1.
        /// </summary>
        void _CheckBoxes(Dictionary<string, Tuple<int, int>> Boxes)
        {
            Dictionary<string, int> msgs = new Dictionary<string, int>();

            foreach (var box in Boxes)
            {
                // Only the unread count (Item2) is shown in the folder list; the total (Item1) is
                // ignored here.
                msgs.Add(box.Key, box.Value.Item2);
            }

            // Every default box is added with 0 if the query returned none of its rows, so default
            // folders are shown even when empty.
            foreach (MetierMsg.DefaultBoxes dbox in Enum.GetValues(typeof(MetierMsg.DefaultBoxes)))
            {
                if (!msgs.ContainsKey(EnumDescription.ReturnDescription(dbox)))
                    msgs.Add(EnumDescription.ReturnDescription(dbox), 0);
            }

            List<BListViewItem> itemsToDelete = new List<BListViewItem>();
            // Existing rows whose key is still present are rebuilt in place and taken out of msgs;
            // whatever remains in msgs afterwards is a new folder.
            foreach (BListViewItem item in listeBox.Items)
            {
                string srzV = item.data[1].donnee as string;

                int tIcones = 1;
                if (msgs.ContainsKey(srzV))
                {
                    int nb = msgs[srzV];
                    string tNb = "";
                    if (nb > 0)
                    {
                        tIcones = 0;
                        tNb = " (" + nb.ToString() + ")";
                    }

                    MetierMsg.DefaultBoxes dbox;
                    // Keys that parse as a DefaultBoxes name, ignoring case, show the enum's
                    // category text; any other key, a user folder, shows its raw name.
                    if (Enum.TryParse<MetierMsg.DefaultBoxes>(srzV, true, out dbox))
                        item.data = new BListViewModule[] { new BListViewModule(EnumDescription.ReturnCategory(dbox) + tNb, tIcones) , new BListViewModule(srzV)};
                    else
                        item.data = new BListViewModule[] { new BListViewModule(srzV + tNb, tIcones), new BListViewModule(srzV) };
                    msgs.Remove(srzV);
                }
                else
                    itemsToDelete.Add(item);
            }

            // Folders not yet on screen are appended with the same text and icon rules as above.
            foreach (var add in msgs)
            {
                string detailItem = "";
                int tIcones = 1;
                if (add.Value > 0)
                {
                    tIcones = 0;
                    detailItem = " (" + add.Value.ToString() + ")";
                }
                MetierMsg.DefaultBoxes dbox;
                if (Enum.TryParse<MetierMsg.DefaultBoxes>(add.Key, true, out dbox))
                    listeBox.Items.Add(new BListViewItem(new BListViewModule[] { new BListViewModule(EnumDescription.ReturnCategory(dbox) + detailItem, tIcones), new BListViewModule(add.Key) }));
                else
                    listeBox.Items.Add(new BListViewItem(new BListViewModule[] { new BListViewModule(add.Key + detailItem, tIcones), new BListViewModule(add.Key) }));
            }

            foreach (var item in itemsToDelete)
                listeBox.Items.Remove(item);
        }

        /// <summary>
        /// Redraws the folder list from the cached counts inside BeginUpdate/EndUpdate so the rows
        /// are repainted once; the finally ensures EndUpdate runs even if _CheckBoxes throws.
        /// </summary>
        void FillListBox()
        {
            lock (listeBox)
            {
                listeBox.BeginUpdate();
                try
                {
                    _CheckBoxes(_NbMsgPerBox);
                }
                finally
                {
                    listeBox.EndUpdate();
                }

                // With no selection and at least one folder, the first row is selected so that a
                // folder is always active.
                if (listeBox.Selected < 0 && listeBox.Items.Count > 0)
                    listeBox.Selected = 0;
            }
        }

        #endregion

        #region Surcharge des evenements

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Registered on load and removed on close with the same method, so the notice handler
            // never outlives the window.
            SGBDM.Replicateur.InterceptNotice("NEWMSG", NewMsgAlerter);
        }

        protected override void OnClosed(EventArgs e)
        {
            SGBDM.Replicateur.StopInterceptNotice("NEWMSG", NewMsgAlerter);

            base.OnClosed(e);
        }

        /// <summary>
        /// Any NEWMSG notice triggers a full count refresh; the notice text itself is not read.
        /// </summary>
        private bool NewMsgAlerter(VNWClient Client, string NoticeHead, string NoticeMsg)
        {
            Receipt();
            return false;
        }

        #endregion

        #region Rapatrie les nouveaux messages

        /// <summary>
        /// Applies the selected folder and the search text to browseListMsg and reloads it.
        /// Example: folder INBOX and search "Bob" give a WHERE of the profile, directory 'INBOX'
        /// and "AND (m.subject ILIKE '%bob%' OR m.fromname ILIKE '%bob%' OR m.message ILIKE
        /// '%bob%')".
        /// </summary>
        private void UpdateBrowseCondition()
        {
            string filtrebox = "";

            // With no valid folder selection filtrebox stays empty, so the filter matches
            // directory '' only.
            if (listeBox.SelectValide())
                filtrebox = StringSQL.AddSlash((string)listeBox.Items[listeBox.Selected].data[1].donnee);

            // SENT shows recipients instead of sender, TRASH shows both, and every other folder
            // shows the sender only.
            if (filtrebox == MetierMsg.DirectorySENT)
            {
                browseColumnHeaderExpediteur.NonVisible = true;
                browseColumnHeaderDestinataires.NonVisible = false;
            }
            else if (filtrebox == MetierMsg.DirectoryTRASH)
            {
                browseColumnHeaderExpediteur.NonVisible = false;
                browseColumnHeaderDestinataires.NonVisible = false;
            }
            else
            {
                browseColumnHeaderExpediteur.NonVisible = false;
                browseColumnHeaderDestinataires.NonVisible = true;
            }

            string tfiltre = "";
            // The text is lowercased and escaped with AddSlash before being placed in the three
            // ILIKE clauses; an empty filter adds no clause.
            if (_CurrentFilter != "")
                tfiltre = string.Format(" AND (m.subject ILIKE '%{0}%' OR m.fromname ILIKE '%{0}%' OR m.message ILIKE '%{0}%') ", StringSQL.AddSlash(_CurrentFilter.ToLower()));

            browseListMsg.SqlAddWhere = string.Format("mp.no_profil = '{0}' AND mp.directory = '{1}'", StringSQL.AddSlash(SGBDM.Replicateur.CurrentUser.No_Profil), filtrebox) + tfiltre;
            browseListMsg.GeneListe();
        }

        /// <summary>
        /// Re-reads per-folder counts for the current profile. One row per message copy returns its
        /// directory and 1 when shown is 0. Example rows INBOX unread, INBOX read and TRASH unread
        /// give INBOX (2, 1), TRASH (1, 1) and a badge total of 1. Nothing runs when no user or an
        /// empty profile number is set.
        /// </summary>
        public void Receipt()
        {
            // Built in a fresh dictionary and swapped in only on completion, so _NbMsgPerBox stays
            // unchanged while the query runs.
            Dictionary<string, Tuple<int, int>> nbMsgPerBox = new Dictionary<string, Tuple<int, int>>();
            KeyValuePair<string, int> last = new KeyValuePair<string, int>("", 0);

            string no_profil = "";
            if (SGBDM.Replicateur.CurrentUser != null)
                no_profil = SGBDM.Replicateur.CurrentUser.No_Profil;

            if (no_profil != "")
            {
                int totalMsg = 0;
                Traitment traitment = new Traitment(LoadPack.Translate("Réception des messages..."));
                traitment.TraitmentProc += (Source, Stats) =>
                {
                    SQLDirectReader sqlReader = new SQLDirectReader(SGBDM.ListeConnexions, string.Format("SELECT mp.directory, CASE WHEN mp.shown = 0 THEN 1 ELSE 0 END AS nb FROM imessageprofil as mp WHERE mp.no_profil = '{0}' ORDER BY date_modified DESC", StringSQL.AddSlash(no_profil)));
                    sqlReader.DatasTraitment += (Reader, SqlDataResult) =>
                    {
                        while (SqlDataResult.DataReader.Read())
                        {
                            string dir = SqlDataResult.DataReader.GetString(0);
                            int nbc = SqlDataResult.DataReader.GetInt32(1);

                            if (nbMsgPerBox.ContainsKey(dir))
                            {
                                Tuple<int, int> tNb = nbMsgPerBox[dir];
                                nbMsgPerBox[dir] = new Tuple<int, int>(tNb.Item1 + 1, tNb.Item2 + nbc);
                            }
                            else
                                nbMsgPerBox.Add(dir, new Tuple<int, int>(1, nbc));
                            // Unread messages in the trash are left out of the total sent to the
                            // plugin badge.
                            if (dir != MetierMsg.DirectoryTRASH)
                                totalMsg += nbc;

                            if (last.Value == 0)
                                last = new KeyValuePair<string, int>(dir, nbc);
                        }
                    };

                    sqlReader.Execute((ProgressTraitment)Source);
                };
                traitment.TraitmentComplete += (Traitment Source, Exception Error, ref bool ExceptionHandled) =>
                {
                    // rupt becomes true when a previously known folder has vanished or its total
                    // (Item1) changed; only then is the message list regenerated. Folders that are
                    // new, or changes to unread counts alone, do not set it, and an empty previous
                    // cache never does.
                    bool rupt = false;
                    foreach (var item in _NbMsgPerBox)
                    {
                        Tuple<int, int> itTuple;
                        if (!nbMsgPerBox.TryGetValue(item.Key, out itTuple))
                        {
                            rupt = true;
                            break;
                        }
                        if (item.Value.Item1.CompareTo(itTuple.Item1) != 0)
                        {
                            rupt = true;
                            break;
                        }
                    }

                    _NbMsgPerBox = nbMsgPerBox;

                    if (PluginEntry != null)
                    {
                        PlugIns.PluginEntry.CustomInfosEventArgs args = new PlugIns.PluginEntry.CustomInfosEventArgs();
                        args.TextInfos = totalMsg.ToString();
                        // A total of zero is posted as empty text rather than "0".
                        if (args.TextInfos == "0")
                            args.TextInfos = "";
                        PluginEntry.PostCustomInfos(args);
                    }

                    // The folder list is redrawn before the message list is regenerated, so
                    // UpdateBrowseCondition reads the selection from the updated rows.
                    FillListBox();

                    if (rupt)
                        UpdateBrowseCondition();
                };
                traitment.BeginExecute(this);
            }
        }

        #endregion

        #region Evenements formulaire

        private void vButtonNew_Click(object sender, EventArgs e)
        {
            IMailCompose ic = new IMailCompose();
            ic.ShowOwned(this);
        }

        /// <summary>
        /// Adapts the toolbar to the new folder and reloads the messages. In TRASH the delete
        /// button becomes Restore and Move is disabled; in SENT Move is disabled and the read-count
        /// column is attached.
        /// </summary>
        void listeBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            string folderCurent = (string)listeBox.Items[listeBox.Selected].data[1].donnee;
            if (folderCurent == MetierMsg.DirectoryTRASH)
            {
                toolStripButtonDelete.Text = LoadPack.Translate("Restaurer");
                toolStripButtonDelete.Image = LoadPack.Images("Restauration");
            }
            else
            {
                toolStripButtonDelete.Text = LoadPack.Translate("Supprimer");
                toolStripButtonDelete.Image = LoadPack.Images("delete_msg", 32);
            }
            if (folderCurent == MetierMsg.DirectorySENT)
            {
                toolStripButtonMove.Enabled = false;
            }
            else if (folderCurent == MetierMsg.DirectoryTRASH)
            {
                toolStripButtonMove.Enabled = false;
                toolStripButtonDelete.Enabled = true;
            }
            else
            {
                toolStripButtonDelete.Enabled = true;
                toolStripButtonMove.Enabled = true;
            }

            if (folderCurent == MetierMsg.DirectorySENT)
            {
                // Checking ListView before adding or removing keeps the read-count column from
                // being added twice or removed when absent.
                if (_colNbLect.ListView == null)
                {
                    browseListMsg.Columns.Add(_colNbLect);
                    _colNbLect.ListView = browseListMsg;
                    browseListMsg.RefreshColumns();
                }
            }
            else
            {
                if (_colNbLect.ListView != null)
                {
                    browseListMsg.Columns.Remove(_colNbLect);
                    _colNbLect.ListView = null;
                    browseListMsg.RefreshColumns();
                }
            }

            UpdateBrowseCondition();
        }

        /// <summary>
        /// Restyles a row as read by dropping the bold style; column 1 keeps the attachment icon
        /// when the selected row's custom value 1 is non-zero. Only the display changes here.
        /// </summary>
        void _MarkListViewItemAsReaded(BListViewItem Item)
        {
            bool tchangeStyle = false;
            for (int i = 2; i < Item.data.Length; i++)
                Item.data[i].Apparence = _IndexStyleMarge;
            tchangeStyle = false;
            if (Convert.ToInt32(browseListMsg.GetCustomData(browseListMsg.SelectedItem, 1)) != 0)
                tchangeStyle = true;
            if (tchangeStyle)
                Item.data[1].Apparence = _IndexStyleMargePJ;
            else
                Item.data[1].Apparence = _IndexStyleMarge;
        }

        /// <summary>
        /// Loads the selected message into the embedded reader with its folder, then restyles that
        /// row as read; with no valid selection the reader is cleared.
        /// </summary>
        void browseListMsg_SelectedIndexChanged(object sender, EventArgs e)
        {
            string folderCurent = "";
            if (browseListMsg.SelectValide())
            {
                folderCurent = (string)listeBox.Items[listeBox.Selected].data[1].donnee;

                ctrlIMailReader.LoadIMail(browseListMsg.GetChampDeReference(browseListMsg.SelectedItem).ToString(), folderCurent);

                // Marque comme lu
                _MarkListViewItemAsReaded(browseListMsg.SelectedItem);
            }
            else
            {
                ctrlIMailReader.NoMessage();
            }

            browseListMsg.Focus();
        }

        /// <summary>
        /// Fires after the timer's interval (1000 ms in the designer) and stops itself, so each
        /// start gives a single tick; the comparison prevents a second reload if Leave already
        /// applied the same text.
        /// </summary>
        private void fillSearchTimer_Tick(object sender, EventArgs e)
        {
            fillSearchTimer.Stop();
            if (_CurrentFilter != vTextBoxSearch.Text)
            {
                _CurrentFilter = vTextBoxSearch.Text;
                UpdateBrowseCondition();
            }
        }

        /// <summary>
        /// Each keystroke starts the timer rather than reloading at once, so typing does not
        /// trigger a query per character.
        /// </summary>
        private void vTextBoxSearch_TextChanged(object sender, EventArgs e)
        {
            fillSearchTimer.Start();
        }

        /// <summary>
        /// Leaving the box applies pending text immediately instead of waiting for the timer.
        /// </summary>
        private void vTextBoxSearch_Leave(object sender, EventArgs e)
        {
            if (_CurrentFilter != vTextBoxSearch.Text)
            {
                _CurrentFilter = vTextBoxSearch.Text;
                UpdateBrowseCondition();
            }
        }

        /// <summary>
        /// Delete button handler, also used by the Delete key outside the trash. In the trash it
        /// moves the selected messages back to INBOX (restore); elsewhere it moves them to TRASH.
        /// The selection and folder are copied before the work starts, and counts are refreshed
        /// only when the move succeeds.
        /// </summary>
        private void vToolStrip_Click(object sender, EventArgs e)
        {
            if (browseListMsg.SelectValide())
            {
                Traitment traitment = new Traitment(LoadPack.Translate("Déplacement du(des) message(s)"));
                // A copy of the multi-selection, taken now, so later changes to the list selection
                // cannot affect the messages being moved.
                List<BListViewItem> selectItems = new List<BListViewItem>(browseListMsg.GetMultiSelect());
                string currentFolder = (string)listeBox.Items[listeBox.Selected].data[1].donnee;
                bool test = listeBox.SelectValide() && currentFolder == MetierMsg.DirectoryTRASH;
                traitment.TraitmentProc += (Source, Stats) =>
                {
                    ContexteFrontEnd ctx = new ContexteFrontEnd((ProgressTraitment)Source);
                    List<string> argsMsg = new List<string>();
                    foreach (BListViewItem item in selectItems)
                    {
                        argsMsg.Add(Convert.ToString(browseListMsg.GetChampDeReference(item)));
                    }
                    if (test)
                        MetierMsg.MultiMove(ctx, currentFolder, MetierMsg.DirectoryINBOX, argsMsg);
                    else
                        MetierMsg.MultiMove(ctx, currentFolder, MetierMsg.DirectoryTRASH, argsMsg);
                };
                traitment.TraitmentComplete += (Traitment Source, Exception Error, ref bool ExceptionHandled) =>
                {
                    if (Error == null)
                        Receipt();
                };
                traitment.BeginExecute(this);
            }
        }

        /// <summary>
        /// Permanently empties the trash after a Yes/No confirmation; counts are refreshed whether
        /// or not the operation failed.
        /// </summary>
        private void toolStripButtonEmptyTrash_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(LoadPack.Translate("Vous êtes sur le point d'effacer irrémédiablement les messages qui se trouvent dans votre corbeille. Confirmez-vous votre intention ?"), LoadPack.Translate("Attention!"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                Traitment traitment = new Traitment(LoadPack.Translate("Nettoyage de la corbeille"));
                traitment.TraitmentProc += (Source, Stats) =>
                {
                    MetierMsg.EmptyTrash(new ContexteFrontEnd((ProgressTraitment)Source), SGBDM.Replicateur.CurrentUser.No_Profil);
                };
                traitment.TraitmentComplete += (Traitment Source, Exception Error, ref bool ExceptionHandled) =>
                {
                    Receipt();
                };
                traitment.BeginExecute(this);
            }
        }

        private void toolStripButtonNew_Click(object sender, EventArgs e)
        {
            IMailCompose ic = new IMailCompose();
            ic.Show(this);
        }

        /// <summary>
        /// Opens the move dialog for the selected messages. Targets are offered in a fixed order:
        /// inbox first, then every user folder known from _NbMsgPerBox, then sent and trash. A user
        /// folder with no message rows is absent from the cache and is therefore not offered.
        /// </summary>
        private void toolStripButtonMove_Click(object sender, EventArgs e)
        {
            if (browseListMsg.SelectValide())
            {
                List<string> args = new List<string>();
                foreach (BListViewItem item in browseListMsg.GetMultiSelect())
                {
                    args.Add(Convert.ToString(browseListMsg.GetChampDeReference(item)));
                }
                MoveMsgTo mmt = new MoveMsgTo(args);
                mmt.CurrentFolder = (string)listeBox.Items[listeBox.Selected].data[1].donnee;
                mmt.PrepareBox(LoadPack.Translate("Boîte de réception"));
                foreach (var item in _NbMsgPerBox.Keys)
                {
                    if (item != MetierMsg.DirectoryINBOX && item != MetierMsg.DirectorySENT && item != MetierMsg.DirectoryTRASH && item != MetierMsg.DirectoryANNOUNCE)
                        mmt.PrepareBox(item);
                }

                mmt.PrepareBox(LoadPack.Translate("Eléments envoyés"));
                mmt.PrepareBox(LoadPack.Translate("Corbeille"));
                // Counts are refreshed when the dialog reactivates its parent, the point at which
                // the move has been done or cancelled.
                mmt.ApresParentReactive += (sender2, e2) =>
                {
                    Receipt();
                };
                mmt.ShowOwned(this);
            }
        }

        /// <summary>
        /// Handles messages dragged from browseListMsg onto a folder row. Each message is loaded,
        /// marked read, given the target folder key from data[1] as its directory, replacing its
        /// current one for this profile, and saved; a drop without items or without a target row
        /// does nothing.
        /// </summary>
        private void listDragDropper_ListDragDropDone(ListDragDropper2 SourceMsg, ListDragDropper2.ListDragDropDoneEventArgs Args)
        {
            if (Args.DroppedItems != null && Args.DroppedOnItem != null)
            {
                Traitment traitment = new Traitment(LoadPack.Translate("Déplacement du/des message(s)"));
                traitment.TraitmentProc += (Source, Stats) =>
                {
                    foreach (BListViewItem item in Args.DroppedItems)
                    {
                        ContexteMetier ctx = new ContexteFrontEnd((ProgressTraitment)Source);
                        MetierMsg msg = new MetierMsg();
                        string no_profil = SGBDM.Replicateur.CurrentUser.No_Profil;
                        msg.Load(ctx, browseListMsg.GetChampDeReference(item).ToString());
                        msg.MarkReaded(ctx);
                        msg.SetDirectory((string)Args.DroppedOnItem.data[1].donnee, msg.GetCurrentDirectory(no_profil), no_profil);

                        msg.Sauvegarde(ctx, false);
                    }
                };
                traitment.TraitmentComplete += (Traitment Source, Exception Error, ref bool ExceptionHandled) =>
                {
                    Receipt();
                };
                traitment.BeginExecute(this);
            }
        }

        private void toolStripButtonListeDiffusion_Click(object sender, EventArgs e)
        {
            GestionListesDiffusion glDiff = new GestionListesDiffusion();
            glDiff.ShowOwned(this);
        }

        /// <summary>
        /// The Delete key deletes permanently inside the trash and otherwise behaves like the
        /// delete button, moving to the trash.
        /// </summary>
        private void browseListMsg_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                if (listeBox.SelectValide() && (string)listeBox.Items[listeBox.Selected].data[1].donnee == MetierMsg.DirectoryTRASH)
                {
                    Traitment traitment = new Traitment(LoadPack.Translate("Déplacement du(des) message(s)"));
                    List<BListViewItem> selectItems = new List<BListViewItem>(browseListMsg.GetMultiSelect());
                    traitment.TraitmentProc += (Source, Stats) =>
                    {
                        ContexteFrontEnd ctx = new ContexteFrontEnd((ProgressTraitment)Source);
                        List<string> argsMsg = new List<string>();
                        foreach (BListViewItem item in selectItems)
                        {
                            // Permanent deletion uses the hidden mp.no_imessageprofil column, the
                            // per-profile row id, rather than the message reference used
                            // elsewhere.
                            argsMsg.Add(Convert.ToString(item.data[browseColumnHeaderNoIMessageProfil.Index].donnee));
                        }
                        MetierMsg.DeleteFromTrash(ctx, SGBDM.Replicateur.CurrentUser.No_Profil, argsMsg);
                    };
                    traitment.TraitmentComplete += (Traitment Source, Exception Error, ref bool ExceptionHandled) =>
                    {
                        Receipt();
                    };
                    traitment.BeginExecute(this);
                }
                else
                    vToolStrip_Click(sender, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Chooses the priority icon from the first value of the priority cell; '-1', for any
        /// priority other than 90, 50 or 10, matches no case and keeps the default style.
        /// </summary>
        private void browseListMsg_ApresConstructionListe(object sender, EventBrowseArgs e)
        {
            foreach (BListViewItem li in e.Items)
            {
                switch (((object[])li.data[browseColumnHeaderPrio.Index].donnee)[0].ToString())
                {
                    case "0":
                        li.data[browseColumnHeaderPrio.Index].Apparence = _IndexStylePrioLow;
                        break;
                    case "1":
                        li.data[browseColumnHeaderPrio.Index].Apparence = _IndexStylePrioMedium;
                        break;
                    case "2":
                        li.data[browseColumnHeaderPrio.Index].Apparence = _IndexStylePrioHigh;
                        break;
                }
            }
        }

        /// <summary>
        /// Opens the selected message in a separate reader window bound to the current folder,
        /// using this window's icon.
        /// </summary>
        private void browseListMsg_DoubleClick(object sender, EventArgs e)
        {
            if (browseListMsg.SelectValide())
            {
                string folderCurent = (string)listeBox.Items[listeBox.Selected].data[1].donnee;

                IMailReader frm = new IMailReader(browseListMsg.GetChampDeReference(browseListMsg.Selected).ToString(), folderCurent);
                frm.Icon = Icon;
                frm.Show(FindForm());
            }
        }

        /// <summary>
        /// Shows the subscription menu just below the button by offsetting its top-left corner by
        /// the button's height.
        /// </summary>
        private void vToolStripButtonSystemLists_Click(object sender, EventArgs e)
        {
            Point p = new Point(vToolStripButtonSystemLists.Bounds.Location.X, vToolStripButtonSystemLists.Bounds.Location.Y);
            p.Y += vToolStripButtonSystemLists.Bounds.Height;
            _MenuListesSystem.Show(FindForm(), p);
        }
        #endregion

        #region Code généré par le Concepteur Windows Form

        /// <summary>
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MsgReceiptBox));
            this.bColumnHeader1 = new Listes.BColumnHeader();
            this.listeBox = new Listes.BListView();
            this.bStyle1 = new Listes.BStyle();
            this.vSplitContainerListMsg = new MelnoBex.VSplitContainer();
            this.vTextBoxSearch = new MelnoBex.VTextBox();
            this.browseListMsg = new Browse.Browse();
            this.browseColumnHeaderPrio = new Browse.BrowseColumnHeader();
            this.browseColumnHeaderSujet = new Browse.BrowseColumnHeader();
            this.browseColumnHeaderExpediteur = new Browse.BrowseColumnHeader();
            this.browseColumnHeaderDestinataires = new Browse.BrowseColumnHeader();
            this.browseColumnHeaderDateSent = new Browse.BrowseColumnHeader();
            this.browseColumnHeaderNoIMessageProfil = new Browse.BrowseColumnHeader();
            this.vLabelSearch = new MelnoBex.VLabel();
            this.ctrlIMailReader = new IMailer.CtrlIMailReader();
            this.vSplitContainerBoxList = new MelnoBex.VSplitContainer();
            this.vPanel2 = new MelnoBex.VPanel();
            this.vLabel1 = new MelnoBex.VLabel();
            this.vContextMenu1 = new MelnoBex.VContextMenu();
            this.vMenuItemRemoveCompleted = new MelnoBex.VMenuItem();
            this.fillSearchTimer = new System.Windows.Forms.Timer(this.components);
            this.vToolStrip = new MelnoBex.VToolStrip();
            this.toolStripButtonNew = new MelnoBex.VToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonMove = new MelnoBex.VToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonDelete = new MelnoBex.VToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonEmptyTrash = new MelnoBex.VToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonListeDiffusion = new MelnoBex.VToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.vToolStripButtonSystemLists = new MelnoBex.VToolStripButton();
            this.listDragDropper = new Listes.DragDroppers.ListDragDropper2();
            ((System.ComponentModel.ISupportInitialize)(this.vSplitContainerListMsg)).BeginInit();
            this.vSplitContainerListMsg.Panel1.SuspendLayout();
            this.vSplitContainerListMsg.Panel2.SuspendLayout();
            this.vSplitContainerListMsg.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.vSplitContainerBoxList)).BeginInit();
            this.vSplitContainerBoxList.Panel1.SuspendLayout();
            this.vSplitContainerBoxList.Panel2.SuspendLayout();
            this.vSplitContainerBoxList.SuspendLayout();
            this.vPanel2.SuspendLayout();
            this.vToolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // bColumnHeader1
            // 
            this.bColumnHeader1.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bColumnHeader1.ColForeColor = System.Drawing.Color.Black;
            this.bColumnHeader1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bColumnHeader1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bColumnHeader1.IconPackImg = null;
            this.bColumnHeader1.ListView = this.listeBox;
            this.bColumnHeader1.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bColumnHeader1.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bColumnHeader1.Text = "Vos dossiers";
            this.bColumnHeader1.Width = 163;
            // 
            // listeBox
            // 
            this.listeBox.BackColor_ligne1 = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(232)))), ((int)(((byte)(255)))));
            this.listeBox.BackColor_ligne2 = System.Drawing.SystemColors.Window;
            this.listeBox.ColorDisable = System.Drawing.SystemColors.GrayText;
            this.listeBox.ColorFondTotal = System.Drawing.SystemColors.Window;
            this.listeBox.ColorGrille = System.Drawing.Color.LightGray;
            this.listeBox.ColorPreSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(238)))), ((int)(((byte)(249)))));
            this.listeBox.ColorSelectContour = System.Drawing.SystemColors.Highlight;
            this.listeBox.ColorSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(160)))), ((int)(((byte)(208)))), ((int)(((byte)(246)))));
            this.listeBox.ColorTotal = System.Drawing.SystemColors.WindowText;
            this.listeBox.ColumnMove = false;
            this.listeBox.Columns.AddRange(new Listes.BColumnHeader[] {
            this.bColumnHeader1});
            this.listeBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listeBox.FenetrePop = false;
            this.listeBox.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
            this.listeBox.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
            this.listeBox.HeaderVisible = false;
            this.listeBox.Location = new System.Drawing.Point(0, 26);
            this.listeBox.Metro = false;
            this.listeBox.Name = "listeBox";
            this.listeBox.Size = new System.Drawing.Size(172, 464);
            this.listeBox.TabIndex = 4;
            this.listeBox.TailleHeader = 20;
            this.listeBox.Tailleligne = 18;
            this.listeBox.TailleSupHeader = 20;
            this.vToolTip.SetToolTip(this.listeBox, "");
            this.listeBox.TreeColumn = null;
            // 
            // bStyle1
            // 
            this.bStyle1.BackColor = System.Drawing.Color.White;
            this.bStyle1.CadreColor = System.Drawing.Color.Black;
            this.bStyle1.EcritureStyleDefaut = false;
            this.bStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bStyle1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.bStyle1.IconPackImg = null;
            this.bStyle1.IconSize = 32;
            this.bStyle1.SelectBackColor = System.Drawing.SystemColors.Highlight;
            this.bStyle1.SelectFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.bStyle1.SelectForeColor = System.Drawing.SystemColors.ControlText;
            // 
            // vSplitContainerListMsg
            // 
            this.vSplitContainerListMsg.BackColor = System.Drawing.SystemColors.Control;
            this.vSplitContainerListMsg.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vSplitContainerListMsg.Location = new System.Drawing.Point(0, 0);
            this.vSplitContainerListMsg.Name = "vSplitContainerListMsg";
            this.vSplitContainerListMsg.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // vSplitContainerListMsg.Panel1
            // 
            this.vSplitContainerListMsg.Panel1.BackColor = System.Drawing.SystemColors.Control;
            this.vSplitContainerListMsg.Panel1.Controls.Add(this.vTextBoxSearch);
            this.vSplitContainerListMsg.Panel1.Controls.Add(this.browseListMsg);
            this.vSplitContainerListMsg.Panel1.Controls.Add(this.vLabelSearch);
            this.vToolTip.SetToolTip(this.vSplitContainerListMsg.Panel1, "");
            // 
            // vSplitContainerListMsg.Panel2
            // 
            this.vSplitContainerListMsg.Panel2.BackColor = System.Drawing.SystemColors.Control;
            this.vSplitContainerListMsg.Panel2.Controls.Add(this.ctrlIMailReader);
            this.vToolTip.SetToolTip(this.vSplitContainerListMsg.Panel2, "");
            this.vSplitContainerListMsg.Size = new System.Drawing.Size(675, 490);
            this.vSplitContainerListMsg.SplitterDistance = 214;
            this.vSplitContainerListMsg.TabIndex = 6;
            this.vSplitContainerListMsg.TabStop = false;
            this.vToolTip.SetToolTip(this.vSplitContainerListMsg, "");
            // 
            // vTextBoxSearch
            // 
            this.vTextBoxSearch.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.vTextBoxSearch.ForceColor = false;
            this.vTextBoxSearch.Location = new System.Drawing.Point(69, 6);
            this.vTextBoxSearch.Name = "vTextBoxSearch";
            this.vTextBoxSearch.Size = new System.Drawing.Size(603, 20);
            this.vTextBoxSearch.SupportTransparency = false;
            this.vTextBoxSearch.TabIndex = 2;
            this.vTextBoxSearch.TextInterieur = "";
            this.vToolTip.SetToolTip(this.vTextBoxSearch, "");
            this.vTextBoxSearch.TextChanged += new System.EventHandler(this.vTextBoxSearch_TextChanged);
            this.vTextBoxSearch.Leave += new System.EventHandler(this.vTextBoxSearch_Leave);
            // 
            // browseListMsg
            // 
            this.browseListMsg.ActiveLecture = false;
            this.browseListMsg.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.browseListMsg.BackColor_ligne1 = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(232)))), ((int)(((byte)(255)))));
            this.browseListMsg.BackColor_ligne2 = System.Drawing.SystemColors.Window;
            this.browseListMsg.BClone = null;
            this.browseListMsg.BCreer = null;
            this.browseListMsg.BLien = null;
            this.browseListMsg.BModifier = null;
            this.browseListMsg.BSelect = null;
            this.browseListMsg.BSupprimer = null;
            this.browseListMsg.ChaineMessage = "";
            this.browseListMsg.ChaineMessageMulti = "";
            this.browseListMsg.ColorDisable = System.Drawing.SystemColors.GrayText;
            this.browseListMsg.ColorFondTotal = System.Drawing.SystemColors.Window;
            this.browseListMsg.ColorGrille = System.Drawing.Color.LightGray;
            this.browseListMsg.ColorPreSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(238)))), ((int)(((byte)(249)))));
            this.browseListMsg.ColorSelectContour = System.Drawing.SystemColors.Highlight;
            this.browseListMsg.ColorSelectFond = System.Drawing.Color.FromArgb(((int)(((byte)(160)))), ((int)(((byte)(208)))), ((int)(((byte)(246)))));
            this.browseListMsg.ColorTotal = System.Drawing.SystemColors.WindowText;
            this.browseListMsg.Columns.AddRange(new Listes.BColumnHeader[] {
            this.browseColumnHeaderPrio,
            this.browseColumnHeaderSujet,
            this.browseColumnHeaderExpediteur,
            this.browseColumnHeaderDestinataires,
            this.browseColumnHeaderDateSent,
            this.browseColumnHeaderNoIMessageProfil});
            this.browseListMsg.FenetrePop = false;
            this.browseListMsg.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
            this.browseListMsg.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
            this.browseListMsg.GuidBrowse = "{FB69E495-2064-48B1-A2EF-793179E1EF09}";
            this.browseListMsg.LinkedTabForms = null;
            this.browseListMsg.Location = new System.Drawing.Point(3, 32);
            this.browseListMsg.Metro = false;
            this.browseListMsg.MultiSelect = true;
            this.browseListMsg.Name = "browseListMsg";
            this.browseListMsg.SelectNiveauTree = 0;
            this.browseListMsg.Size = new System.Drawing.Size(669, 179);
            this.browseListMsg.SqlAddColSelect = "mp.shown, m.havepj";
            this.browseListMsg.SqlAddTable = "imessageprofil AS mp LEFT JOIN imessage AS m ON (m.no_imessage = mp.no_imessage) L" +
                "EFT JOIN profil AS d ON (d.no_profil = mp.no_profil)";
            this.browseListMsg.SqlAddWhere = "false";
            this.browseListMsg.SqlChampDeReference = "m.no_imessage";
            this.browseListMsg.SQLLien = "";
            this.browseListMsg.SupportLocalization = false;
            this.browseListMsg.TabIndex = 1;
            this.browseListMsg.TailleHeader = 20;
            this.browseListMsg.Tailleligne = 18;
            this.browseListMsg.TailleSupHeader = 20;
            this.vToolTip.SetToolTip(this.browseListMsg, "");
            this.browseListMsg.TreeColumn = null;
            this.browseListMsg.TypeFormSaisie = "";
            this.browseListMsg.ApresConstructionListe += new Listes.EventBrowse(this.browseListMsg_ApresConstructionListe);
            this.browseListMsg.SelectedIndexChanged += new Listes.BListView.PSelectedIndexChanged(this.browseListMsg_SelectedIndexChanged);
            this.browseListMsg.DoubleClick += new System.EventHandler(this.browseListMsg_DoubleClick);
            this.browseListMsg.KeyDown += new System.Windows.Forms.KeyEventHandler(this.browseListMsg_KeyDown);
            // 
            // browseColumnHeaderPrio
            // 
            this.browseColumnHeaderPrio.AutoGt = true;
            this.browseColumnHeaderPrio.ChampSQL = "(CASE WHEN m.priority = 90 THEN \'0\' WHEN m.priority = 50 THEN \'1\' WHEN m.priority" +
    " = 10 THEN \'2\' ELSE \'-1\' END), \'\'";
            this.browseColumnHeaderPrio.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeaderPrio.ColForeColor = System.Drawing.Color.Black;
            this.browseColumnHeaderPrio.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeaderPrio.ForeColor = System.Drawing.SystemColors.ControlText;
            this.browseColumnHeaderPrio.FormatChamp = RepCommon.ColumnCasing.ccPicto;
            this.browseColumnHeaderPrio.IconPackImg = null;
            this.browseColumnHeaderPrio.ListView = this.browseListMsg;
            this.browseColumnHeaderPrio.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.browseColumnHeaderPrio.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeaderPrio.Text = "Priorité";
            this.browseColumnHeaderPrio.Width = 18;
            // 
            // browseColumnHeaderSujet
            // 
            this.browseColumnHeaderSujet.AutoGt = true;
            this.browseColumnHeaderSujet.ChampSQL = "m.subject";
            this.browseColumnHeaderSujet.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeaderSujet.ColForeColor = System.Drawing.Color.Black;
            this.browseColumnHeaderSujet.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeaderSujet.ForeColor = System.Drawing.SystemColors.ControlText;
            this.browseColumnHeaderSujet.FormatChamp = RepCommon.ColumnCasing.ccNone;
            this.browseColumnHeaderSujet.IconPackImg = null;
            this.browseColumnHeaderSujet.ListView = this.browseListMsg;
            this.browseColumnHeaderSujet.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.browseColumnHeaderSujet.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeaderSujet.Text = "Sujet";
            this.browseColumnHeaderSujet.Width = 300;
            // 
            // browseColumnHeaderExpediteur
            // 
            this.browseColumnHeaderExpediteur.AutoGt = true;
            this.browseColumnHeaderExpediteur.ChampSQL = "m.fromname";
            this.browseColumnHeaderExpediteur.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeaderExpediteur.ColForeColor = System.Drawing.Color.Black;
            this.browseColumnHeaderExpediteur.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeaderExpediteur.ForeColor = System.Drawing.SystemColors.ControlText;
            this.browseColumnHeaderExpediteur.FormatChamp = RepCommon.ColumnCasing.ccNone;
            this.browseColumnHeaderExpediteur.IconPackImg = null;
            this.browseColumnHeaderExpediteur.ListView = this.browseListMsg;
            this.browseColumnHeaderExpediteur.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.browseColumnHeaderExpediteur.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeaderExpediteur.Text = "Expéditeur";
            this.browseColumnHeaderExpediteur.Width = 160;
            // 
            // browseColumnHeaderDestinataires
            // 
            this.browseColumnHeaderDestinataires.AutoGt = true;
            this.browseColumnHeaderDestinataires.ChampSQL = "m.toname";
            this.browseColumnHeaderDestinataires.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeaderDestinataires.ColForeColor = System.Drawing.Color.Black;
            this.browseColumnHeaderDestinataires.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeaderDestinataires.ForeColor = System.Drawing.SystemColors.ControlText;
            this.browseColumnHeaderDestinataires.FormatChamp = RepCommon.ColumnCasing.ccNone;
            this.browseColumnHeaderDestinataires.IconPackImg = null;
            this.browseColumnHeaderDestinataires.ListView = this.browseListMsg;
            this.browseColumnHeaderDestinataires.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.browseColumnHeaderDestinataires.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeaderDestinataires.Text = "Destinataires";
            this.browseColumnHeaderDestinataires.Width = 380;
            // 
            // browseColumnHeaderDateSent
            // 
            this.browseColumnHeaderDateSent.AutoGt = true;
            this.browseColumnHeaderDateSent.ChampSQL = "m.dateposted";
            this.browseColumnHeaderDateSent.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeaderDateSent.ColForeColor = System.Drawing.Color.Black;
            this.browseColumnHeaderDateSent.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeaderDateSent.ForeColor = System.Drawing.SystemColors.ControlText;
            this.browseColumnHeaderDateSent.FormatChamp = RepCommon.ColumnCasing.ccDateTimeLongWithoutSecond;
            this.browseColumnHeaderDateSent.IconPackImg = null;
            this.browseColumnHeaderDateSent.ImageIndex = 1;
            this.browseColumnHeaderDateSent.ListView = this.browseListMsg;
            this.browseColumnHeaderDateSent.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.browseColumnHeaderDateSent.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeaderDateSent.Text = "Date";
            this.browseColumnHeaderDateSent.Width = 120;
            // 
            // browseColumnHeaderNoIMessageProfil
            // 
            this.browseColumnHeaderNoIMessageProfil.AutoGt = true;
            this.browseColumnHeaderNoIMessageProfil.ChampSQL = "mp.no_imessageprofil";
            this.browseColumnHeaderNoIMessageProfil.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeaderNoIMessageProfil.ColForeColor = System.Drawing.Color.Black;
            this.browseColumnHeaderNoIMessageProfil.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeaderNoIMessageProfil.ForeColor = System.Drawing.SystemColors.ControlText;
            this.browseColumnHeaderNoIMessageProfil.IconPackImg = null;
            this.browseColumnHeaderNoIMessageProfil.ListView = this.browseListMsg;
            this.browseColumnHeaderNoIMessageProfil.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.browseColumnHeaderNoIMessageProfil.NonVisible = true;
            this.browseColumnHeaderNoIMessageProfil.SFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.browseColumnHeaderNoIMessageProfil.Width = 0;
            // 
            // vLabelSearch
            // 
            this.vLabelSearch.AutoSize = true;
            this.vLabelSearch.BackColor = System.Drawing.SystemColors.Control;
            this.vLabelSearch.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabelSearch.Location = new System.Drawing.Point(13, 9);
            this.vLabelSearch.Name = "vLabelSearch";
            this.vLabelSearch.Size = new System.Drawing.Size(50, 13);
            this.vLabelSearch.TabIndex = 0;
            this.vLabelSearch.Text = "Chercher";
            this.vToolTip.SetToolTip(this.vLabelSearch, "");
            // 
            // ctrlIMailReader
            // 
            this.ctrlIMailReader.BackColor = System.Drawing.SystemColors.Control;
            this.ctrlIMailReader.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ctrlIMailReader.Location = new System.Drawing.Point(0, 0);
            this.ctrlIMailReader.MinimumSize = new System.Drawing.Size(335, 221);
            this.ctrlIMailReader.Name = "ctrlIMailReader";
            this.ctrlIMailReader.Size = new System.Drawing.Size(675, 272);
            this.ctrlIMailReader.TabIndex = 0;
            this.vToolTip.SetToolTip(this.ctrlIMailReader, "");
            // 
            // vSplitContainerBoxList
            // 
            this.vSplitContainerBoxList.BackColor = System.Drawing.SystemColors.Control;
            this.vSplitContainerBoxList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vSplitContainerBoxList.Location = new System.Drawing.Point(2, 48);
            this.vSplitContainerBoxList.Name = "vSplitContainerBoxList";
            // 
            // vSplitContainerBoxList.Panel1
            // 
            this.vSplitContainerBoxList.Panel1.BackColor = System.Drawing.SystemColors.Control;
            this.vSplitContainerBoxList.Panel1.Controls.Add(this.listeBox);
            this.vSplitContainerBoxList.Panel1.Controls.Add(this.vPanel2);
            this.vToolTip.SetToolTip(this.vSplitContainerBoxList.Panel1, "");
            this.vSplitContainerBoxList.Panel1MinSize = 160;
            // 
            // vSplitContainerBoxList.Panel2
            // 
            this.vSplitContainerBoxList.Panel2.BackColor = System.Drawing.SystemColors.Control;
            this.vSplitContainerBoxList.Panel2.Controls.Add(this.vSplitContainerListMsg);
            this.vToolTip.SetToolTip(this.vSplitContainerBoxList.Panel2, "");
            this.vSplitContainerBoxList.Size = new System.Drawing.Size(851, 490);
            this.vSplitContainerBoxList.SplitterDistance = 172;
            this.vSplitContainerBoxList.TabIndex = 7;
            this.vSplitContainerBoxList.TabStop = false;
            this.vToolTip.SetToolTip(this.vSplitContainerBoxList, "");
            // 
            // vPanel2
            // 
            this.vPanel2.BackColor = System.Drawing.SystemColors.Control;
            this.vPanel2.Controls.Add(this.vLabel1);
            this.vPanel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.vPanel2.Location = new System.Drawing.Point(0, 0);
            this.vPanel2.Name = "vPanel2";
            this.vPanel2.Size = new System.Drawing.Size(172, 26);
            this.vPanel2.TabIndex = 12;
            this.vToolTip.SetToolTip(this.vPanel2, "");
            // 
            // vLabel1
            // 
            this.vLabel1.AutoSize = true;
            this.vLabel1.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel1.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel1.Location = new System.Drawing.Point(9, 7);
            this.vLabel1.Name = "vLabel1";
            this.vLabel1.Size = new System.Drawing.Size(72, 13);
            this.vLabel1.TabIndex = 5;
            this.vLabel1.Text = "Vos dossiers :";
            this.vToolTip.SetToolTip(this.vLabel1, "");
            // 
            // vContextMenu1
            // 
            this.vContextMenu1.ColorBar = System.Drawing.SystemColors.Highlight;
            this.vContextMenu1.IconMenu = null;
            this.vContextMenu1.MenuItems.AddRange(new MelnoBex.VMenuItem[] {
            this.vMenuItemRemoveCompleted});
            // 
            // vMenuItemRemoveCompleted
            // 
            this.vMenuItemRemoveCompleted.Image = null;
            this.vMenuItemRemoveCompleted.ImageFromIconPack = null;
            this.vMenuItemRemoveCompleted.Index = 0;
            this.vMenuItemRemoveCompleted.OwnerDraw = true;
            this.vMenuItemRemoveCompleted.Text = "Retirer les téléchargements terminés";
            // 
            // fillSearchTimer
            // 
            this.fillSearchTimer.Interval = 1000;
            this.fillSearchTimer.Tick += new System.EventHandler(this.fillSearchTimer_Tick);
            // 
            // vToolStrip
            // 
            this.vToolStrip.BackColor = System.Drawing.SystemColors.Control;
            this.vToolStrip.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.vToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonNew,
            this.toolStripSeparator1,
            this.toolStripButtonMove,
            this.toolStripSeparator3,
            this.toolStripButtonDelete,
            this.toolStripSeparator2,
            this.toolStripButtonEmptyTrash,
            this.toolStripSeparator4,
            this.toolStripButtonListeDiffusion,
            this.toolStripSeparator5,
            this.vToolStripButtonSystemLists});
            this.vToolStrip.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            this.vToolStrip.Location = new System.Drawing.Point(2, 2);
            this.vToolStrip.Name = "vToolStrip";
            this.vToolStrip.Size = new System.Drawing.Size(851, 46);
            this.vToolStrip.TabIndex = 8;
            this.vToolStrip.Text = "Contrôle des messages";
            this.vToolTip.SetToolTip(this.vToolStrip, "");
            // 
            // toolStripButtonNew
            // 
            this.toolStripButtonNew.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonNew.Image")));
            this.toolStripButtonNew.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonNew.Name = "toolStripButtonNew";
            this.toolStripButtonNew.Size = new System.Drawing.Size(108, 43);
            this.toolStripButtonNew.Text = "Nouveau message";
            this.toolStripButtonNew.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.toolStripButtonNew.Click += new System.EventHandler(this.toolStripButtonNew_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 46);
            // 
            // toolStripButtonMove
            // 
            this.toolStripButtonMove.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonMove.Image")));
            this.toolStripButtonMove.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonMove.Name = "toolStripButtonMove";
            this.toolStripButtonMove.Size = new System.Drawing.Size(57, 43);
            this.toolStripButtonMove.Text = "Déplacer";
            this.toolStripButtonMove.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.toolStripButtonMove.ToolTipText = "Déplacer le message";
            this.toolStripButtonMove.Click += new System.EventHandler(this.toolStripButtonMove_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 46);
            // 
            // toolStripButtonDelete
            // 
            this.toolStripButtonDelete.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonDelete.Image")));
            this.toolStripButtonDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonDelete.Name = "toolStripButtonDelete";
            this.toolStripButtonDelete.Size = new System.Drawing.Size(66, 43);
            this.toolStripButtonDelete.Text = "Supprimer";
            this.toolStripButtonDelete.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.toolStripButtonDelete.Click += new System.EventHandler(this.vToolStrip_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 46);
            // 
            // toolStripButtonEmptyTrash
            // 
            this.toolStripButtonEmptyTrash.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonEmptyTrash.Image")));
            this.toolStripButtonEmptyTrash.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonEmptyTrash.Name = "toolStripButtonEmptyTrash";
            this.toolStripButtonEmptyTrash.Size = new System.Drawing.Size(98, 43);
            this.toolStripButtonEmptyTrash.Text = "Vider la corbeille";
            this.toolStripButtonEmptyTrash.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.toolStripButtonEmptyTrash.Click += new System.EventHandler(this.toolStripButtonEmptyTrash_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 46);
            // 
            // toolStripButtonListeDiffusion
            // 
            this.toolStripButtonListeDiffusion.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonListeDiffusion.Image")));
            this.toolStripButtonListeDiffusion.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonListeDiffusion.Name = "toolStripButtonListeDiffusion";
            this.toolStripButtonListeDiffusion.Size = new System.Drawing.Size(106, 43);
            this.toolStripButtonListeDiffusion.Text = "Listes de diffusion";
            this.toolStripButtonListeDiffusion.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.toolStripButtonListeDiffusion.Click += new System.EventHandler(this.toolStripButtonListeDiffusion_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 46);
            // 
            // vToolStripButtonSystemLists
            // 
            this.vToolStripButtonSystemLists.Image = ((System.Drawing.Image)(resources.GetObject("vToolStripButtonSystemLists.Image")));
            this.vToolStripButtonSystemLists.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.vToolStripButtonSystemLists.Name = "vToolStripButtonSystemLists";
            this.vToolStripButtonSystemLists.Size = new System.Drawing.Size(83, 43);
            this.vToolStripButtonSystemLists.Text = "Infos système";
            this.vToolStripButtonSystemLists.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.vToolStripButtonSystemLists.Click += new System.EventHandler(this.vToolStripButtonSystemLists_Click);
            // 
            // listDragDropper
            // 
            this.listDragDropper.ListFrom = this.browseListMsg;
            this.listDragDropper.ListTo = this.listeBox;
            this.listDragDropper.ListDragDropDone += new Listes.DragDroppers.ListDragDropper2.ListDragDropDoneEventHandler(this.listDragDropper_ListDragDropDone);
            // 
            // MsgReceiptBox
            // 
            this.AuthorizePlugin = false;
            this.ClientSize = new System.Drawing.Size(855, 540);
            this.Controls.Add(this.vSplitContainerBoxList);
            this.Controls.Add(this.vToolStrip);
            this.MinimumSize = new System.Drawing.Size(800, 400);
            this.Name = "MsgReceiptBox";
            this.Text = "Messagerie Interne";
            this.vToolTip.SetToolTip(this, "");
            this.vSplitContainerListMsg.Panel1.ResumeLayout(false);
            this.vSplitContainerListMsg.Panel1.PerformLayout();
            this.vSplitContainerListMsg.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.vSplitContainerListMsg)).EndInit();
            this.vSplitContainerListMsg.ResumeLayout(false);
            this.vSplitContainerBoxList.Panel1.ResumeLayout(false);
            this.vSplitContainerBoxList.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.vSplitContainerBoxList)).EndInit();
            this.vSplitContainerBoxList.ResumeLayout(false);
            this.vPanel2.ResumeLayout(false);
            this.vPanel2.PerformLayout();
            this.vToolStrip.ResumeLayout(false);
            this.vToolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.ComponentModel.IContainer components;
        private Listes.BStyle bStyle1;
        /// <summary>
        /// Folder list; each row holds the display text in data[0] and the directory key in
        /// data[1], which every handler reads to know the current folder.
        /// </summary>
        private Listes.BListView listeBox;
        private Listes.BColumnHeader bColumnHeader1;
        private MelnoBex.VSplitContainer vSplitContainerListMsg;
        private MelnoBex.VSplitContainer vSplitContainerBoxList;
        private MelnoBex.VLabel vLabelSearch;
        /// <summary>
        /// Message list; its designer WHERE is "false", so it shows nothing until
        /// UpdateBrowseCondition sets a folder filter.
        /// </summary>
        private Browse.Browse browseListMsg;
        private MelnoBex.VTextBox vTextBoxSearch;
        /// <summary>
        /// Embedded reader; its NeedReloadBox and OnMsgModification events feed back into
        /// FillListBox and Receipt.
        /// </summary>
        private CtrlIMailReader ctrlIMailReader;
        private BrowseColumnHeader browseColumnHeaderExpediteur;
        private BrowseColumnHeader browseColumnHeaderSujet;
        private BrowseColumnHeader browseColumnHeaderDateSent;
        private MelnoBex.VLabel vLabel1;
        /// <summary>
        /// Delay timer for the search box, ticking once per start and stopped in its own Tick
        /// handler.
        /// </summary>
        private System.Windows.Forms.Timer fillSearchTimer;
        private MelnoBex.VToolStrip vToolStrip;
        private MelnoBex.VToolStripButton toolStripButtonNew;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private MelnoBex.VToolStripButton toolStripButtonEmptyTrash;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private MelnoBex.VToolStripButton toolStripButtonMove;
        /// <summary>
        /// Drag source is browseListMsg and drop target is listeBox, which leads to
        /// listDragDropper_ListDragDropDone.
        /// </summary>
        private ListDragDropper2 listDragDropper;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private MelnoBex.VToolStripButton toolStripButtonListeDiffusion;
        private BrowseColumnHeader browseColumnHeaderPrio;
        private MelnoBex.VPanel vPanel2;
        private MelnoBex.VContextMenu vContextMenu1;
        private MelnoBex.VMenuItem vMenuItemRemoveCompleted;
        /// <summary>
        /// Hidden column carrying mp.no_imessageprofil, read by the Delete key handler for
        /// permanent deletion from the trash.
        /// </summary>
        private BrowseColumnHeader browseColumnHeaderNoIMessageProfil;
        private MelnoBex.VToolStripButton toolStripButtonDelete;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private MelnoBex.VToolStripButton vToolStripButtonSystemLists;
        private BrowseColumnHeader browseColumnHeaderDestinataires;
    }
}
