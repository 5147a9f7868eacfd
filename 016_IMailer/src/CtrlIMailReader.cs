using norroZo.IMail;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using AvControl;
using AvForm;
using WebView;
using LienSGBDM;
using DesignProgress;
using RepCommon;
using RepMetier;
using RepGestionBase;
using TemplateObjet;
using MelnoBex;
using System.Text.RegularExpressions;
using PlugIns;
using LoadResources;

namespace IMailer
{
	/// <summary>
	/// Description résumée de CtrlIMailReader.
	/// </summary>
	public class CtrlIMailReader : MelnoBex.VUserControl
	{
		/// <summary>
		/// The message currently shown. It is replaced only when a load completes without error,
		/// and it stays null until the first successful load.
		/// </summary>
		public norroZo.IMail.MetierMsg Email;
        /// <summary>
        /// Raised only after a plugin action ending in delete_after() succeeds and the message
        /// copies have been sent to the trash and saved.
        /// </summary>
        public event EventHandler NeedReloadBox;
        public delegate void OnMsgModificationHandler(object sender, norroZo.IMail.MetierMsg e);
        /// <summary>
        /// A plain delegate field rather than an event. It is invoked after the move window closes,
        /// after delete or restore, and after a load whose MarkReaded call reported a change.
        /// </summary>
        public CtrlIMailReader.OnMsgModificationHandler OnMsgModification;
        /// <summary>
        /// Raised after every successful load, so the message list can refresh its read or unread
        /// icons.
        /// </summary>
        public EventHandler OnMsgLoaded;
        /// <summary>
        /// Folder of the displayed message. It drives UpdateInterface and is passed as the source
        /// folder to MoveTo and MoveMsgTo.
        /// </summary>
        string _Directory = "";
        /// <summary>
        /// Arguments of the last LoadIMail call, kept so Reload can repeat it. Both are empty
        /// strings until the first load.
        /// </summary>
        string _LoadedNoMail = "";
        string _LoadedCurrentDir = "";

		public CtrlIMailReader()
		{
			InitializeComponent();
			// Hides the header and attachment groups at construction, and with them the action
			// buttons, until a message is loaded.
			NoMessage();
            vRetractGroupBoutonDelete.ImageFromIconPack = "delete_msg";
            vRetractGroupBoutonMove.ImageFromIconPack = "move_msg";
		}

        void CtrlIMailReader_Load(object sender, EventArgs e)
        {
            // The Print button is wired in InitializeComponent; the other buttons are wired here,
            // when the control loads.
            vRetractGroupBoutonDelete.Click += new EventHandler(vRetractGroupBoutonDelete_Click);
            vRetractGroupBoutonResend.Click += new EventHandler(vRetractGroupBoutonResend_Click);
            vRetractGroupBoutonReplyAll.Click += new EventHandler(vRetractGroupBoutonReplyAll_Click);
            vRetractGroupBoutonReply.Click += new EventHandler(vRetractGroupBoutonReply_Click);
            vRetractGroupBoutonMove.Click += new EventHandler(vRetractGroupBoutonMove_Click);
        }
        private void UpdateInterface()
        {
            // In the trash, the delete button becomes a restore button, matching
            // vRetractGroupBoutonDelete_Click, which moves trashed messages back to the inbox.
            if (_Directory == MetierMsg.DirectoryTRASH)
            {
                vRetractGroupBoutonDelete.Text = LoadResources.LoadPack.Translate("Restaurer");
                vRetractGroupBoutonDelete.ImageFromIconPack = "Restauration";
            }
            else
            {
                vRetractGroupBoutonDelete.Text = LoadResources.LoadPack.Translate("Supprimer");
                vRetractGroupBoutonDelete.ImageFromIconPack = "delete_msg";
            }

            // Moving is disabled for messages in the sent or trash folders.
            if (_Directory == MetierMsg.DirectorySENT || _Directory == MetierMsg.DirectoryTRASH)
            {
                vRetractGroupBoutonMove.Enabled = false;
            }
            else
            {
                vRetractGroupBoutonMove.Enabled = true;
            }
           
           
        }

        void vRetractGroupBoutonMove_Click(object sender, EventArgs e)
        {
            MoveMsgTo moveWindow = new MoveMsgTo(Email);
            moveWindow.CurrentFolder = _Directory;
            moveWindow.PrepareBox(LoadResources.LoadPack.Translate("Boîte de réception"));

            moveWindow.ShowOwned(this.FindForm());
            moveWindow.FormClosing += moveWindow_FormClosing;
        }

        void moveWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Runs whenever the move window closes, whether or not a move took place, so listeners
            // refresh with the same Email instance.
            if (OnMsgModification != null)
            {
                OnMsgModification(this, Email);
            }
        }
        void vRetractGroupBoutonReply_Click(object sender, EventArgs e)
        {
            NewMessage(false, false);
        }

        void vRetractGroupBoutonReplyAll_Click(object sender, EventArgs e)
        {
            NewMessage(true, false);
        }

        void vRetractGroupBoutonResend_Click(object sender, EventArgs e)
        {
            NewMessage(false, true);
        }

        void vRetractGroupBoutonDelete_Click(object sender, EventArgs e)
        {
            // The direction is chosen from the message's own current folder for the current user's
            // profile, not from _Directory. A message in the trash goes to the inbox; any other
            // goes to the trash. _Directory is still passed as the source folder.
            Traitment myTrait = new Traitment(LoadResources.LoadPack.Translate("Déplacement du(des) message(s)"));
            myTrait.TraitmentProc += delegate(DesignProgress.Traitment Source, ProgressStats Stats)
            {
                ContexteFrontEnd MC = new ContexteFrontEnd(Source);
                if (Email.GetCurrentDirectory(LienSGBDM.SGBDM.Replicateur.CurrentUser.No_Profil) == MetierMsg.DirectoryTRASH)
                {
                    Email.MoveTo(MC, MetierMsg.DirectoryINBOX, _Directory);
                }
                else
                {
                    Email.MoveTo(MC,MetierMsg.DirectoryTRASH,_Directory);
                }
                
            };
            // The completion handler does not check Error, so OnMsgModification fires even when
            // the move failed.
            myTrait.TraitmentComplete += delegate(DesignProgress.Traitment Source, Exception Error, ref bool ExceptionHandled)
            {
                if (OnMsgModification != null)
                {
                    OnMsgModification(this, Email);
                }
            };
            myTrait.BeginExecute(this.FindForm());
        }


        private void buttonPrint_Click(object sender, EventArgs e)
        {
            webBrowser1.Print();
        }

        /// <summary>
        /// Clears the labels and attachments and hides both groups. Email and the stored load
        /// arguments are left unchanged.
        /// </summary>
        public void NoMessage()
        {
            vRetractGroup21.Title = LoadResources.LoadPack.Translate("Pas de message sélectionné");
            vLabelDateMsg.Text = "";

            webBrowser1.Refresh();
            vLabelDestinataire.Text = "";
            vLabelExp.Text = "";
            this.Text = ""; 
            listPJ.ClearAttachments();
            vRetractGroup21.Visible = false;
            vRetractGroupPJ.Visible = false;
            
        }

        /// <summary>
        /// The flags map the buttons: (false,false) is reply, (true,false) is reply to all, and
        /// (false,true) is resend.
        /// </summary>
        private void NewMessage(bool AnswerAll, bool Reexpedition)
        {
            IMailCompose newMail = new IMailCompose(Email, AnswerAll, Reexpedition);
            newMail.Show(this.FindForm());
        }
        /// <summary>
        /// Repeats the last LoadIMail call. Before any load, it passes two empty strings.
        /// </summary>
        public void Reload()
        {
            LoadIMail(_LoadedNoMail, _LoadedCurrentDir);
        }
        public void LoadIMail(string NoMail, string CurrentDir)
        {
            
            // These are stored before the background work starts, so Reload retries this same
            // request even when the load fails.
            _LoadedNoMail = NoMail;
            _LoadedCurrentDir = CurrentDir;
            // loadingMail and exIcon are captured locals shared by the worker delegate and the
            // completion delegate. Because Email is assigned only on success, a failed load leaves
            // the previous message's data in place.
            MetierMsg loadingMail = null;
            Traitment traitement = new Traitment();
            string exIcon = "";

            _Directory = CurrentDir;
            traitement.ContextData = NoMail;
            traitement.Title = LoadResources.LoadPack.Translate("Chargement du message");
            traitement.TraitmentProc += delegate(DesignProgress.Traitment Source, ProgressStats Stats)
            {
                ContexteFrontEnd MC = new ContexteFrontEnd(Source);
                loadingMail = new MetierMsg();
                loadingMail.Load(MC, NoMail); 
                // MarkReaded's result goes back through ContextReturnData as a one-element object
                // array. The completion reads it at index 0 to decide whether the list must be
                // told that the read state changed.
                bool HaveToReload = loadingMail.MarkReaded(MC);
                                
                exIcon = MetierMsg.LoadProfilIcon(MC, loadingMail.SenderName);
                // The value "-1" means no icon. It is turned into an empty string so the
                // completion clears the picture box.
                if (exIcon == "-1") exIcon = "";
                
                Source.ContextReturnData = new object[] { HaveToReload };
            };
            traitement.TraitmentComplete += delegate(DesignProgress.Traitment Source, Exception Error, ref bool ExceptionHandled)
            {
                if (Error == null)
                {
                    Email = loadingMail;

                    this.vRetractGroup21.Title = LoadResources.LoadPack.Translate("Sujet :") + " " + Email.Subject;
                    // Shown in local time as the long date, " à ", then the short time, followed
                    // by two trailing spaces.
                    vLabelDateMsg.Text = Email.DateSent.ToLocalTime().ToLongDateString() + " à " + Email.DateSent.ToLocalTime().ToShortTimeString() + "  ";

                    // An early return here leaves the subject and date already updated, but skips
                    // the body, the attachments, UpdateInterface and both notifications.
                    if (webBrowser1.IsDisposed == true) return; //Si l'utilisateur a fermé la fenêtre alors que l'on chargeait le message. Il arrive que l'on ait une erreur sans cette ligne
                    // The body is passed through TransformPluginsLinks before display. A null body
                    // shows an empty page.
                    webBrowser1.NavigateHTML(TransformPluginsLinks((Email != null && Email.HTMLMessageBody!=null) ? Email.HTMLMessageBody : ""));
                    // Adds a space after each separator, so "a;b" is shown as "a; b".
                    vLabelDestinataire.Text = Email.GetOriginalToName().Replace(";", "; ");
                    vLabelExp.Text = Email.SenderName;

                    if (exIcon == "")
                        vPictureBoxFrom.Image = null;
                    else
                    {
                        // The base64 icon is decoded to fit the 48x48 picture box.
                        SizeF OutSize = new SizeF(vPictureBoxFrom.Size.Width, vPictureBoxFrom.Size.Height);
                        vPictureBoxFrom.Image = RepCommon.StringSQL.ImgFromBase64(exIcon, ref OutSize);
                    }
                    this.Text = Email.Subject;
                    // Cleared before refilling so the previous message's attachments never remain.
                    // The attachment group is shown only when HavePJ is true.
                    listPJ.ClearAttachments();
                    if (Email.HavePJ)
                    {
                        listPJ.AddPiecesJointes(Email.Attachments);
                        vRetractGroupPJ.Visible = true;
                    }
                    else vRetractGroupPJ.Visible = false;
                    vRetractGroup21.Visible = true;
                    // Runs after _Directory was set at the start of LoadIMail, so the buttons
                    // match the folder just loaded.
                    UpdateInterface();

                    // update message list icons (read/unread)
                    if (OnMsgLoaded != null)
                        OnMsgLoaded(this, EventArgs.Empty);
                    // Raised only when MarkReaded reported that the read state changed.
                    if (OnMsgModification != null && (bool)((object[])Source.ContextReturnDatas)[0] == true)
                        OnMsgModification(this, loadingMail);
                }
            };
            traitement.BeginExecute(this.FindForm());
        }

       

        private void toolStripButtonPrint_Click(object sender, EventArgs e)
        {
            webBrowser1.ShowPrintUI();            
        }

        private static string TransformPluginsLinks(string Message)
        {
            string Out = Message;
            Regex r = new Regex(@"<polaris(\s*)href=[""](.*)[""](.*)>(.*)</polaris>", RegexOptions.IgnoreCase);
            foreach (Match MatchedElement in r.Matches(Message))
            {
                if (MatchedElement.Groups.Count == 5)
                {
                    string PluginName = MatchedElement.Groups[2].Value;
                    string Description = MatchedElement.Groups[4].Value;
                    Out = Out.Replace(MatchedElement.Value,
                        "<a href=\"http://local/plugins/" + PluginName +
                        "\" title='Cliquez sur ce lien pour ouvrir la fenêtre'>" + Description + "</a>");
                }

            }
            Out = Out.Replace("=\"action", "=\"http://local/action");

            return Out;
        }
        /// <summary>
        /// Only paths starting with /plugins/ are handled. Each plugin's entries are scanned twice,
        /// both times keeping only entries that can be launched directly, pass the licence and
        /// rights checks, and whose name does not end in "-". The first entry that matches is
        /// launched, and the method returns true.
        /// </summary>
        private static bool LaunchPlugin(string PluginName)
        {
            if (PluginName.StartsWith("/plugins/"))
            {
                //pour la dernière version
                string PluginNameWithoutAmp = PluginName.Replace("/plugins/", "");
                foreach (Plugin Element in PluginManager.DefaultManager)
                {
                    foreach (PluginEntry subelement in Element.PluginEntries)
                    {
                        if (subelement.IsDirectLaunchable() && ((PluginEntry)subelement).ControlLicence(LienSGBDM.SGBDM.Replicateur.CurrentLicence)
                         && ((PluginEntry)subelement).ControlRights(LienSGBDM.SGBDM.Replicateur.CurrentRights) && !subelement.Name.EndsWith("-"))
                        {
                            string Name = "";
                            // The first pass compares only the part after the last '|'. For
                            // example, "Outils|&Agenda" gives "&Agenda", then "Agenda" once '&' is
                            // removed, which matches /plugins/Agenda.
                            int LastPipeIndex = subelement.Name.LastIndexOf('|');
                            if (LastPipeIndex > -1)
                                Name = subelement.Name.Substring(LastPipeIndex + 1);
                            else
                                Name = subelement.Name;
                            Name = Name.Replace("&", "");
                            if (Name == PluginNameWithoutAmp)
                            {
                                //Launch
                                ((PluginEntry)subelement).Launch();
                                return true;
                            }

                        }
                    }
                    //Pour la version fin 2010
                    foreach (PluginEntry subelement in Element.PluginEntries)
                    {
                        if (subelement.IsDirectLaunchable() &&
                            ((PluginEntry)subelement).ControlLicence(LienSGBDM.SGBDM.Replicateur.CurrentLicence) &&
                            ((PluginEntry)subelement).ControlRights(LienSGBDM.SGBDM.Replicateur.CurrentRights) &&
                            !subelement.Name.EndsWith("-"))
                        {

                            // The second pass compares the whole entry name with '&' removed.
                            string Name = subelement.Name;
                            Name = Name.Replace("&", "");
                            if (Name == PluginNameWithoutAmp)
                            {
                                ((PluginEntry)subelement).Launch();

                                return true;
                            }
                        }
                    }

                }

            }
            // Returning false lets the caller try to open the link externally.
            return false;
        }

        
        private void webBrowser1_NavigationStarting(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationStartingEventArgs e)
        {
            // Navigation goes ahead normally only for about:blank or URIs containing "data" or
            // "about" anywhere. Every other navigation is handled here and then cancelled.
            Uri aUri = new Uri(e.Uri);
            if (aUri.AbsoluteUri != "about:blank" &&
                e.Uri.IndexOf("data") == -1 && e.Uri.IndexOf("about") == -1)
            {
                if (aUri.LocalPath.StartsWith("/action="))
                {
                    string PluginAction = aUri.LocalPath.TrimStart('/');
                    if (PluginAction.StartsWith("action=confirm_reservation") || PluginAction.StartsWith("action=annul_reservation"))
                    {
                        // Substring(7) drops "action=". So "action=confirm_reservation|42" becomes
                        // ["confirm_reservation","42"], which is rewritten to
                        // "action=plugin(iCatalog)do(confirm_reservation|42)". At least two
                        // '|'-separated parts are needed, or Params[1] throws.
                        string[] Params = PluginAction.Substring(7).Split('|');
                        PluginAction = "action=plugin(iCatalog)do(" + Params[0] + "|" + Params[1] + ")";
                    }
                    // The plugin name comes from inside plugin(...), and the arguments run up to
                    // the first ')' after do( and are then split on '|'.
                    Match actionMatch = new Regex(@"action=plugin\((?<plugin>[a-zA-Z0-9+-_]+)\)do\((?<args>[^)]*)\)", RegexOptions.Compiled).Match(PluginAction);
                    if (actionMatch.Success)
                    {
                        string pluginName = actionMatch.Groups["plugin"].Value;
                        string[] pluginParameters = actionMatch.Groups["args"].Value.Split('|');
                        Dictionary<string, Plugin> UpToDatePlugins = PluginManager.DefaultManager.GetPluginsRefList();
                        // Plugin names not found in the current list are silently ignored.
                        if (UpToDatePlugins.ContainsKey(pluginName))
                        {
                            Plugin plugin = UpToDatePlugins[pluginName];
                            plugin.MsgActionProcess(this.FindForm(), pluginParameters, delegate(Plugin.MsgActionEndCallbackArgs result)
                            {
                                // A trailing "delete_after()" outside the do(...) arguments asks
                                // for the message to be trashed, but only after the plugin reports
                                // success. The trashing and saving run on a new background
                                // Traitment, then NeedReloadBox is raised.
                                if(PluginAction.EndsWith("delete_after()")&& result.Success)
                                {
                                    Traitment traitement = new Traitment();
                                    traitement.OnDo(delegate(Traitment src, ProgressStats stats)
                                    {
                                        Email.AllCopiesToTrash();
                                        Email.Sauvegarde(new ContexteFrontEnd(src), true);
                                    }
                                    ).OnEnd(delegate(Traitment Source, Exception Error, ref bool ExceptionHandled)
                                    {
                                        if (Error == null && NeedReloadBox != null)
                                            NeedReloadBox(this, EventArgs.Empty);
                                    }).BeginExecute(this.FindForm());
                                }
                            });
                        }
                    }
                }
                else
                {
                    // Other links are first tried as plugins. If none launches, http, https and
                    // mailto links are passed to Process.Start, and any other scheme is dropped.
                    if (LaunchPlugin(aUri.LocalPath) == false)
                    {
                        if (aUri.Scheme == Uri.UriSchemeHttp || aUri.Scheme == Uri.UriSchemeHttps || aUri.Scheme == Uri.UriSchemeMailto)
                            Process.Start(aUri.ToString());
                    }
                }
                // Always cancelled, so the message page stays in the control whatever the link
                // did.
                e.Cancel = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Code généré par le Concepteur de composants

        /// <summary> 
        /// Variable nécessaire au concepteur.
        /// </summary>
        private System.ComponentModel.IContainer components;

		/// <summary>
		/// NavigationStarting of this browser is hooked in InitializeComponent to
		/// webBrowser1_NavigationStarting.
		/// </summary>
		private WebView.WebUser webBrowser1;
		private MelnoBex.VPanel vPanel2;
		private MelnoBex.VRetractGroup2 vRetractGroup21;
		private MelnoBex.VLabel vLabelDestinataire;
		private MelnoBex.VLabel vLabelExp;
		private MelnoBex.VLabel vLabel2;
		private MelnoBex.VLabel vLabel1;
		private MelnoBex.VLabel vLabelDateMsg;
		private ListePJ listPJ;
		private System.Windows.Forms.ImageList imageListPJ;
        private MelnoBex.VRetractGroup2 vRetractGroupPJ;
        MelnoBex.VPictureBox vPictureBoxFrom;
        
        /// <summary>
        /// These six buttons sit in the header group vRetractGroup21, so they are hidden whenever
        /// NoMessage hides that group.
        /// </summary>
        private VRetractGroupBouton vRetractGroupBoutonPrint;
        private VRetractGroupBouton vRetractGroupBoutonDelete;
        private VRetractGroupBouton vRetractGroupBoutonResend;
        private VRetractGroupBouton vRetractGroupBoutonReplyAll;
        private VRetractGroupBouton vRetractGroupBoutonReply;
        private VRetractGroupBouton vRetractGroupBoutonMove;
		/// <summary> 
		/// Méthode requise pour la prise en charge du concepteur - ne modifiez pas 
		/// le contenu de cette méthode avec l'éditeur de code.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.webBrowser1 = new WebView.WebUser();
            this.vPanel2 = new MelnoBex.VPanel();
            this.vRetractGroupPJ = new MelnoBex.VRetractGroup2();
            this.listPJ = new IMailer.ListePJ();
            this.vRetractGroup21 = new MelnoBex.VRetractGroup2();
            this.vRetractGroupBoutonPrint = new MelnoBex.VRetractGroupBouton();
            this.vRetractGroupBoutonDelete = new MelnoBex.VRetractGroupBouton();
            this.vRetractGroupBoutonMove = new MelnoBex.VRetractGroupBouton();
            this.vRetractGroupBoutonResend = new MelnoBex.VRetractGroupBouton();
            this.vRetractGroupBoutonReplyAll = new MelnoBex.VRetractGroupBouton();
            this.vRetractGroupBoutonReply = new MelnoBex.VRetractGroupBouton();
            this.vPictureBoxFrom = new MelnoBex.VPictureBox();
            this.vLabelDateMsg = new MelnoBex.VLabel();
            this.vLabelDestinataire = new MelnoBex.VLabel();
            this.vLabelExp = new MelnoBex.VLabel();
            this.vLabel2 = new MelnoBex.VLabel();
            this.vLabel1 = new MelnoBex.VLabel();
            this.imageListPJ = new System.Windows.Forms.ImageList(this.components);
            this.vPanel2.SuspendLayout();
            this.vRetractGroupPJ.vPanelContainer.SuspendLayout();
            this.vRetractGroupPJ.SuspendLayout();
            this.vRetractGroup21.vPanelContainer.SuspendLayout();
            this.vRetractGroup21.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.vPictureBoxFrom)).BeginInit();
            this.SuspendLayout();
            // 
            // webBrowser1
            // 
            this.webBrowser1.Chemin = null;
            this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser1.Location = new System.Drawing.Point(0, 85);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.NameApp = null;
            this.webBrowser1.Size = new System.Drawing.Size(796, 130);
            this.webBrowser1.TabIndex = 1;
            this.webBrowser1.NavigationStarting += new System.EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2NavigationStartingEventArgs>(this.webBrowser1_NavigationStarting);
            // 
            // vPanel2
            // 
            this.vPanel2.BackColor = System.Drawing.SystemColors.Control;
            this.vPanel2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.vPanel2.Controls.Add(this.webBrowser1);
            this.vPanel2.Controls.Add(this.vRetractGroupPJ);
            this.vPanel2.Controls.Add(this.vRetractGroup21);
            this.vPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vPanel2.Location = new System.Drawing.Point(0, 0);
            this.vPanel2.Name = "vPanel2";
            this.vPanel2.Size = new System.Drawing.Size(800, 321);
            this.vPanel2.TabIndex = 2;
            // 
            // vRetractGroupPJ
            // 
            this.vRetractGroupPJ.AutoValidate = System.Windows.Forms.AutoValidate.EnablePreventFocusChange;
            this.vRetractGroupPJ.BackColor = System.Drawing.SystemColors.Control;
            this.vRetractGroupPJ.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.vRetractGroupPJ.Location = new System.Drawing.Point(0, 215);
            this.vRetractGroupPJ.MinimumSize = new System.Drawing.Size(1, 1);
            this.vRetractGroupPJ.Name = "vRetractGroupPJ";
            this.vRetractGroupPJ.NePasSauvegarder = true;
            this.vRetractGroupPJ.Size = new System.Drawing.Size(796, 102);
            this.vRetractGroupPJ.TabIndex = 2;
            this.vRetractGroupPJ.Title = "Pièces jointes";
            // 
            // vRetractGroupPJ.vPanelContainer
            // 
            this.vRetractGroupPJ.vPanelContainer.BackColor = System.Drawing.SystemColors.Control;
            this.vRetractGroupPJ.vPanelContainer.Controls.Add(this.listPJ);
            this.vRetractGroupPJ.vPanelContainer.Location = new System.Drawing.Point(18, 21);
            this.vRetractGroupPJ.vPanelContainer.Name = "_vPanelContainer";
            this.vRetractGroupPJ.vPanelContainer.Size = new System.Drawing.Size(778, 81);
            this.vRetractGroupPJ.vPanelContainer.TabIndex = 2;
            // 
            // listPJ
            // 
            this.listPJ.BackColor = System.Drawing.SystemColors.Control;
            this.listPJ.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listPJ.Location = new System.Drawing.Point(0, 0);
            this.listPJ.Name = "listPJ";
            this.listPJ.Size = new System.Drawing.Size(778, 81);
            this.listPJ.TabIndex = 0;
            // 
            // vRetractGroup21
            // 
            this.vRetractGroup21.AutoValidate = System.Windows.Forms.AutoValidate.EnablePreventFocusChange;
            this.vRetractGroup21.BackColor = System.Drawing.SystemColors.Control;
            this.vRetractGroup21.Buttons.AddRange(new MelnoBex.VRetractGroupBouton[] {
            this.vRetractGroupBoutonPrint,
            this.vRetractGroupBoutonDelete,
            this.vRetractGroupBoutonMove,
            this.vRetractGroupBoutonResend,
            this.vRetractGroupBoutonReplyAll,
            this.vRetractGroupBoutonReply});
            this.vRetractGroup21.Dock = System.Windows.Forms.DockStyle.Top;
            this.vRetractGroup21.Location = new System.Drawing.Point(0, 0);
            this.vRetractGroup21.MinimumSize = new System.Drawing.Size(780, 1);
            this.vRetractGroup21.Name = "vRetractGroup21";
            this.vRetractGroup21.Size = new System.Drawing.Size(796, 85);
            this.vRetractGroup21.TabIndex = 0;
            this.vRetractGroup21.Title = "";
            // 
            // vRetractGroup21.vPanelContainer
            // 
            this.vRetractGroup21.vPanelContainer.BackColor = System.Drawing.SystemColors.Control;
            this.vRetractGroup21.vPanelContainer.Controls.Add(this.vPictureBoxFrom);
            this.vRetractGroup21.vPanelContainer.Controls.Add(this.vLabelDateMsg);
            this.vRetractGroup21.vPanelContainer.Controls.Add(this.vLabelDestinataire);
            this.vRetractGroup21.vPanelContainer.Controls.Add(this.vLabelExp);
            this.vRetractGroup21.vPanelContainer.Controls.Add(this.vLabel2);
            this.vRetractGroup21.vPanelContainer.Controls.Add(this.vLabel1);
            this.vRetractGroup21.vPanelContainer.Location = new System.Drawing.Point(18, 31);
            this.vRetractGroup21.vPanelContainer.Name = "_vPanelContainer";
            this.vRetractGroup21.vPanelContainer.Size = new System.Drawing.Size(778, 54);
            this.vRetractGroup21.vPanelContainer.TabIndex = 2;
            // 
            // vRetractGroupBoutonPrint
            // 
            this.vRetractGroupBoutonPrint.Enabled = true;
            this.vRetractGroupBoutonPrint.ImageFromIconPack = "imprimer";
            this.vRetractGroupBoutonPrint.Text = "Imprimer";
            this.vRetractGroupBoutonPrint.Click += new System.EventHandler(this.toolStripButtonPrint_Click);
            // 
            // vRetractGroupBoutonDelete
            // 
            this.vRetractGroupBoutonDelete.Enabled = true;
            this.vRetractGroupBoutonDelete.ImageFromIconPack = "Supprimer";
            this.vRetractGroupBoutonDelete.Text = "Supprimer";
            // 
            // vRetractGroupBoutonMove
            // 
            this.vRetractGroupBoutonMove.Enabled = true;
            this.vRetractGroupBoutonMove.ImageFromIconPack = "WorkingOn";
            this.vRetractGroupBoutonMove.Text = "Déplacer";
            // 
            // vRetractGroupBoutonResend
            // 
            this.vRetractGroupBoutonResend.Enabled = true;
            this.vRetractGroupBoutonResend.ImageFromIconPack = "FlecheDown";
            this.vRetractGroupBoutonResend.Text = "Réexpédier";
            // 
            // vRetractGroupBoutonReplyAll
            // 
            this.vRetractGroupBoutonReplyAll.Enabled = true;
            this.vRetractGroupBoutonReplyAll.ImageFromIconPack = "FlecheDown";
            this.vRetractGroupBoutonReplyAll.Text = "Répondre à tous";
            // 
            // vRetractGroupBoutonReply
            // 
            this.vRetractGroupBoutonReply.Enabled = true;
            this.vRetractGroupBoutonReply.ImageFromIconPack = "FlecheDown";
            this.vRetractGroupBoutonReply.Text = "Répondre";
            // 
            // vPictureBoxFrom
            // 
            this.vPictureBoxFrom.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.vPictureBoxFrom.BackColor = System.Drawing.SystemColors.Control;
            this.vPictureBoxFrom.ImageFromIconPack = null;
            this.vPictureBoxFrom.Location = new System.Drawing.Point(726, 5);
            this.vPictureBoxFrom.Name = "vPictureBoxFrom";
            this.vPictureBoxFrom.Size = new System.Drawing.Size(48, 48);
            this.vPictureBoxFrom.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.vPictureBoxFrom.TabIndex = 5;
            this.vPictureBoxFrom.TabStop = false;
            // 
            // vLabelDateMsg
            // 
            this.vLabelDateMsg.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.vLabelDateMsg.BackColor = System.Drawing.SystemColors.Control;
            this.vLabelDateMsg.ColorFix = true;
            this.vLabelDateMsg.ForeColor = System.Drawing.SystemColors.Highlight;
            this.vLabelDateMsg.ImageAlign = System.Drawing.ContentAlignment.TopLeft;
            this.vLabelDateMsg.Location = new System.Drawing.Point(441, 9);
            this.vLabelDateMsg.Name = "vLabelDateMsg";
            this.vLabelDateMsg.Size = new System.Drawing.Size(279, 13);
            this.vLabelDateMsg.TabIndex = 0;
            this.vLabelDateMsg.Text = "-";
            this.vLabelDateMsg.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // vLabelDestinataire
            // 
            this.vLabelDestinataire.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.vLabelDestinataire.AutoEllipsis = true;
            this.vLabelDestinataire.BackColor = System.Drawing.SystemColors.Control;
            this.vLabelDestinataire.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabelDestinataire.Location = new System.Drawing.Point(55, 29);
            this.vLabelDestinataire.Name = "vLabelDestinataire";
            this.vLabelDestinataire.Size = new System.Drawing.Size(665, 17);
            this.vLabelDestinataire.TabIndex = 4;
            this.vLabelDestinataire.Text = "-";
            // 
            // vLabelExp
            // 
            this.vLabelExp.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.vLabelExp.BackColor = System.Drawing.SystemColors.Control;
            this.vLabelExp.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabelExp.Location = new System.Drawing.Point(55, 9);
            this.vLabelExp.Name = "vLabelExp";
            this.vLabelExp.Size = new System.Drawing.Size(380, 13);
            this.vLabelExp.TabIndex = 2;
            this.vLabelExp.Text = "-";
            // 
            // vLabel2
            // 
            this.vLabel2.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vLabel2.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel2.Location = new System.Drawing.Point(12, 29);
            this.vLabel2.Name = "vLabel2";
            this.vLabel2.Size = new System.Drawing.Size(50, 17);
            this.vLabel2.TabIndex = 3;
            this.vLabel2.Text = "A : ";
            // 
            // vLabel1
            // 
            this.vLabel1.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vLabel1.ForeColor = System.Drawing.SystemColors.WindowText;
            this.vLabel1.Location = new System.Drawing.Point(12, 9);
            this.vLabel1.Name = "vLabel1";
            this.vLabel1.Size = new System.Drawing.Size(37, 17);
            this.vLabel1.TabIndex = 1;
            this.vLabel1.Text = "De : ";
            // 
            // imageListPJ
            // 
            this.imageListPJ.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imageListPJ.ImageSize = new System.Drawing.Size(24, 24);
            this.imageListPJ.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // CtrlIMailReader
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.vPanel2);
            this.MinimumSize = new System.Drawing.Size(800, 231);
            this.Name = "CtrlIMailReader";
            this.Size = new System.Drawing.Size(800, 321);
            this.Load += new System.EventHandler(this.CtrlIMailReader_Load);
            this.vPanel2.ResumeLayout(false);
            this.vRetractGroupPJ.vPanelContainer.ResumeLayout(false);
            this.vRetractGroupPJ.ResumeLayout(false);
            this.vRetractGroupPJ.PerformLayout();
            this.vRetractGroup21.vPanelContainer.ResumeLayout(false);
            this.vRetractGroup21.ResumeLayout(false);
            this.vRetractGroup21.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.vPictureBoxFrom)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

    }
}
