/*
 * Shows a report in a print-preview form that wraps a VPreviewControl and drives it from a bottom
 * toolbar of page, zoom, print, export and option buttons. The constructor hooks the form's XML
 * save and read events so the control's options are stored in the current user's parameters under
 * NomDeSauveGarde. CreatePreviewBox builds the window and hands the formater to the control. It
 * then adds a label and a numeric box for each of the formater's preview actions in a top panel,
 * and opens the window through the window manager. Page state comes back from the control through
 * its ChangeCurrentPage and AfterRefresh events, which keep the page number box and its "/ N"
 * label in step.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using System.ComponentModel;
using AvForm;
using VReport.Formaters;
using VReport.Formaters.Layout;

using MelnoBex;
using LienSGBDM.Impressions;
using VReport.Gestion.Impression;

namespace LienSGBDM.Impressions
{
	public class VPreviewWindow : VForm
	{
    private System.ComponentModel.IContainer components;

		private VPreviewControl vPreviewControl1;
    private VNumericUpDown vNumericUpDownNoPage;
    private VButton vButtonPageEnd;
    private VButton vButtonPageNext;
    private VButton vButtonPageBack;
    private MelnoBex.Templates.VButtonTemplate vButtonTemplate1;
    private VButton vButtonImpr;
    private VLabel vLabelNoPage;
    private VButton vButtonPageStart;
    private VPanel vPanelBordure;
    private VPanel vPanel1;
    private VCheckBox vCheckBoxTGN;
    private VButton vButtonExport;
    private VButton vButtonOpt;
    private VButton vButtonOut;
    private VButton vButtonIn;
    private VPanel vPanelSpecPrev;
    private VButton vPreDirect;

    #region Sauvegardes
    public VPreviewWindow()
		{
			InitializeComponent();

      // Before the form's settings are written, the control's current options are serialized into
      // the user's parameters under the key "Options".
      this.AvantSauvegardXml += new EventHandler((sender, e) =>
      {
        Parametre.CurrentUser.ConfortParams.SetParam(NomDeSauveGarde, "Options", vPreviewControl1.Options.ToXml());
      });

      this.ApresLectureXml += new EventHandler((sender, e) =>
      {
        // Options are reloaded after reading, with a freshly serialized default set as the
        // fallback when nothing is stored. A null load result is replaced by defaults just below,
        // so the control never keeps null options.
        vPreviewControl1.Options = TemplateObjet.SerializableXml<VPreviewControl.SaveableOptions>.LoadFromXML(Parametre.CurrentUser.ConfortParams.GetParam(NomDeSauveGarde, "Options", new VPreviewControl.SaveableOptions().ToXml()));

        if (vPreviewControl1.Options == null)
          vPreviewControl1.Options = new VPreviewControl.SaveableOptions();

      });
      // The panel stays hidden until MaterializePreviewActions finds actions to show.
      vPanelSpecPrev.Visible = false;
      
    }
    #endregion Sauvegardes

    #region Actions de prévisualisation
    /// <summary>
    /// Lays out controls from left to right, each with a rising tab index: a label with the action
    /// name, then an input control. LocX advances by the label width, then by the control width
    /// plus a gap of 3. For example, a label 40 wide starting at 3 puts the numeric box at 43 and
    /// the next label at 96. A null formater hides the panel, and any action type other than
    /// Numeric throws NotSupportedException.
    /// </summary>
    public void MaterializePreviewActions(VReportFormater Formater)
    {
      vPanelSpecPrev.SuspendLayout();
      try
      {
        if (Formater != null)
        {

          int TabIndex = 0;
          int LocX = 3;
          foreach (ReportFormaterPreviewAction Action in Formater.PreviewActions)
          {
            Control NewControl = null;
            VLabel lbl = new VLabel();
            lbl.Text = Action.Name;
            lbl.AutoSize = true;
            lbl.TabIndex = TabIndex++;

            lbl.Location = new Point(LocX, 9);
            vPanelSpecPrev.Controls.Add(lbl);
            LocX += lbl.Width;

            if (Action.Action == ReportFormaterPreviewAction.TypeAction.Numeric)
            {
              NewControl = new VNumericUpDown();
              NewControl.Width = 50;
              NewControl.Location = new Point(LocX, 5);
              NewControl.Tag = Action;
              ((VNumericUpDown) NewControl).ValueChanged += new EventHandler((sender, e) =>
              {
                VNumericUpDown numeric = (VNumericUpDown) NewControl;
                ReportFormaterPreviewAction RefAction = (ReportFormaterPreviewAction) NewControl.Tag;

                // The action value is written and the preview invalidated only when the value
                // really differs, so ValueChanged followed by Validated for the same value redraws
                // once.
                if ((int) RefAction.GetValue() != numeric.ValueInt)
                {
                  RefAction.SetValue(numeric.ValueInt);
                  vPreviewControl1.InvalidatePreview();
                }

              });
              
              // Validated repeats the same check when focus leaves the box.
              NewControl.Validated+=new EventHandler((sender, e) =>
              {
                VNumericUpDown numeric = (VNumericUpDown) NewControl;
                ReportFormaterPreviewAction RefAction = (ReportFormaterPreviewAction) NewControl.Tag;

                if ((int) RefAction.GetValue() != numeric.ValueInt)
                {
                  RefAction.SetValue(numeric.ValueInt);
                  vPreviewControl1.InvalidatePreview();
                }
              });
              ((VNumericUpDown) NewControl).ValueInt = (int) Action.GetValue();
            }
            else
              throw new NotSupportedException(LoadResources.LoadPack.StringFormat("Type «{0}» non supporté dans les actions de prévisualisation !", Action.Action.ToString()));

            // TestMethod, when present, decides whether the control is enabled; without one the
            // control is enabled.
            if (Action.TestMethod != null)
            {
              if (Action.TestMethod())
                NewControl.Enabled = true;
              else
                NewControl.Enabled = false;
            }
            else
              NewControl.Enabled = true;

            NewControl.TabIndex = TabIndex++;
            vPanelSpecPrev.Controls.Add(NewControl);

            vToolTip.SetToolTip(NewControl, Action.Name);
            LocX += NewControl.Width + 3;
          }
          // Controls.Count includes the labels, so a single action is enough to show the panel.
          if (vPanelSpecPrev.Controls.Count > 0)
            vPanelSpecPrev.Visible = true;
          else
            vPanelSpecPrev.Visible = false;
        }
        else
          vPanelSpecPrev.Visible = false;
      }
      finally
      {
        // Runs in finally so layout resumes even when an unsupported action type throws.
        vPanelSpecPrev.ResumeLayout();
      }
    }
    #endregion Actions de prévisualisation

    #region Création
    /// <summary>
    /// The window title is the formater's name in the current culture. When the formater is not a
    /// PrintableFormater, the cast yields null and the action panel stays hidden.
    /// </summary>
    public static VPreviewWindow CreatePreviewBox(IPrintableFormater Formater)
		{
			VPreviewWindow VPB = new VPreviewWindow();

			VPB.Text = Formater.GetName(LoadResources.LoadPack.CurrentCulture);

      VPB.vPreviewControl1.Formater = Formater;
      VPB.MaterializePreviewActions(Formater as PrintableFormater);

			WindowsManager.Manager.Open(null, VPB);

			return VPB;
		}
    #endregion Création

    #region Evenements des boutons
    private void vButtonTemplate1_Click(object sender, System.EventArgs e)
    {
      this.Close();
    }

    private void vButtonImpr_Click(object sender, System.EventArgs e)
    {
      vPreviewControl1.AskPrint();
    }

    private void vNumericUpDownNoPage_ValueChanged(object sender, System.EventArgs e)
    {
      // The box shows 1-based numbers while the control uses 0-based pages, hence the minus 1.
      vPreviewControl1.SetToPage(vNumericUpDownNoPage.ValueInt - 1);
    }

    private void vButtonPageStart_Click(object sender, System.EventArgs e)
    {
      vPreviewControl1.SetToPage(0);
    }

    private void vButtonPageBack_Click(object sender, System.EventArgs e)
    {
      vPreviewControl1.SetToPage(vPreviewControl1.CurrentPage - 1);
    }

    private void vButtonPageNext_Click(object sender, System.EventArgs e)
    {
      vPreviewControl1.SetToPage(vPreviewControl1.CurrentPage + 1);
    }

    private void vButtonPageEnd_Click(object sender, System.EventArgs e)
    {
      // In the 0-based numbering the last page is LengthPage - 1.
      vPreviewControl1.SetToPage(vPreviewControl1.LengthPage - 1);
    }

    private void vPreviewControl1_AfterRefresh(object sender, System.EventArgs e)
    {
      // UpdatePage is queued with BeginInvoke, so it runs later on the form's UI thread rather
      // than inside the refresh event.
      this.BeginInvoke(new System.Threading.ThreadStart(UpdatePage));
    }

    /// <summary>
    /// Sets the label to "/ N" and caps the box at N. If the shown number is beyond a shorter
    /// document, for example 12 after a refresh to 5 pages, it goes back to 1.
    /// </summary>
    private void UpdatePage()
    {
      int maxPage = vPreviewControl1.LengthPage;
      vLabelNoPage.Text = "/ " + maxPage.ToString();
      vNumericUpDownNoPage.Maximum = maxPage;

      if (vNumericUpDownNoPage.ValueInt > maxPage)
        vNumericUpDownNoPage.ValueInt = 1;
    }

    private void vPreviewControl1_ChangeCurrentPage(object sender, System.EventArgs e)
    {
      // Adding 1 converts back to 1-based numbering. Setting ValueInt can fire ValueChanged, which
      // calls SetToPage with the same page.
      vNumericUpDownNoPage.ValueInt = vPreviewControl1.CurrentPage + 1;
    }

    private void vCheckBoxTGN_CheckedChanged(object sender, System.EventArgs e)
    {
      vPreviewControl1.PreGeneratePages = ((VCheckBox) sender).Checked;
    }

    private void vButtonExport_Click(object sender, System.EventArgs e)
    {
      // The PDF item is always offered, while CSV is offered only when the control reports
      // support. An empty file name from ChooseFileExport means nothing is exported.
      System.Collections.Generic.List<VMenuItem> items = new System.Collections.Generic.List<VMenuItem>();
      VMenuItem vMenu = new VMenuItem(LoadResources.LoadPack.Translate("Fichier PDF"));
      vMenu.Click += new EventHandler((s2, e2)=>
      {
        string file = vPreviewControl1.ChooseFileExport("pdf", LoadResources.LoadPack.Translate("Fichier Portable d'Adobe"));
        if (file != "")
          vPreviewControl1.ExportToPDF(file);
      });
      items.Add(vMenu);

      if (vPreviewControl1.SupportCSVExportation())
      {
        vMenu = new VMenuItem(LoadResources.LoadPack.Translate("Fichier CSV"));
        vMenu.Click += new EventHandler((s2, e2)=>
        {
          string file = vPreviewControl1.ChooseFileExport("csv", LoadResources.LoadPack.Translate("Fichier CSV"));
          if (file != "")
            vPreviewControl1.ExportToCSV(file);
        });
        items.Add(vMenu);
      }

      if (items.Count > 0)
      {
        VContextMenu vContextMenu1 = new VContextMenu();
        vContextMenu1.MenuItems.AddRange(items.ToArray());
        // The menu opens just under the button's bottom-left corner.
        vContextMenu1.Show(vButtonExport, new Point(0, vButtonExport.Height));
      }
    }

    private void vButtonOpt_Click(object sender, System.EventArgs e)
    {
      vPreviewControl1.ShowMenuOptions(vButtonOpt, new Point(0,0));
    }

    private void vButtonIn_Click(object sender, System.EventArgs e)
    {
      vPreviewControl1.ZoomIn();
    }

    private void vButtonOut_Click(object sender, System.EventArgs e)
    {
      vPreviewControl1.ZoomOut();
    }

    /// <summary>
    /// Keypad plus and minus zoom from anywhere in the form and are reported as handled; other keys
    /// go to the base processing.
    /// </summary>
    protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, System.Windows.Forms.Keys keyData)
    {
      switch (keyData)
      {
        case Keys.Add:
          vPreviewControl1.ZoomIn();
          return true;
        case Keys.Subtract:
          vPreviewControl1.ZoomOut();
          return true;
      }
      return base.ProcessCmdKey(ref msg, keyData);
    }

		#endregion Evenements des boutons

    private void vPreDirect_Click(object sender, EventArgs e)
    {
      this.vPreviewControl1.AskPrintDirect();
    }

    protected override void Dispose(bool disposing)
    {
      // The designer container is disposed only on an explicit dispose, never from the finalizer
      // path.
      if (disposing)
      {
        if (components != null)
			  {
				  components.Dispose();
			  }
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Options start as a default SaveableOptions until the saved ones are read. The toolbar docks
    /// at the bottom, the action panel at the top, and the preview fills the rest. The page box's
    /// range starts at 1 to 10000 until UpdatePage sets its maximum.
    /// </summary>
    private void InitializeComponent()
    {
      VPreviewControl.SaveableOptions saveableOptions1 = new VPreviewControl.SaveableOptions();
      this.vNumericUpDownNoPage = new MelnoBex.VNumericUpDown();
      this.vButtonPageEnd = new MelnoBex.VButton();
      this.vButtonPageNext = new MelnoBex.VButton();
      this.vButtonPageBack = new MelnoBex.VButton();
      this.vButtonTemplate1 = new MelnoBex.Templates.VButtonTemplate();
      this.vButtonImpr = new MelnoBex.VButton();
      this.vLabelNoPage = new MelnoBex.VLabel();
      this.vButtonPageStart = new MelnoBex.VButton();
      this.vPanelBordure = new MelnoBex.VPanel();
      this.vPanel1 = new MelnoBex.VPanel();
      this.vButtonOut = new MelnoBex.VButton();
      this.vButtonIn = new MelnoBex.VButton();
      this.vButtonOpt = new MelnoBex.VButton();
      this.vButtonExport = new MelnoBex.VButton();
      this.vCheckBoxTGN = new MelnoBex.VCheckBox();
      this.vPanelSpecPrev = new MelnoBex.VPanel();
      this.vPreviewControl1 = new VPreviewControl();
      this.vPreDirect = new MelnoBex.VButton();
      this.vPanelBordure.SuspendLayout();
      this.vPanel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // vToolTip
      // 
      this.vToolTip.AutoPopDelay = 4800;
      // 
      // vNumericUpDownNoPage
      // 
      this.vNumericUpDownNoPage.Anchor = ((AnchorStyles) ((AnchorStyles.Bottom | AnchorStyles.Left)));
      this.vNumericUpDownNoPage.BackColor = SystemColors.Window;
      this.vNumericUpDownNoPage.ForeColor = SystemColors.WindowText;
      this.vNumericUpDownNoPage.Location = new Point(239, 5);
      this.vNumericUpDownNoPage.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
      this.vNumericUpDownNoPage.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
      this.vNumericUpDownNoPage.Name = "vNumericUpDownNoPage";
      this.vNumericUpDownNoPage.Size = new Size(62, 23);
      this.vNumericUpDownNoPage.TabIndex = 18;
      this.vNumericUpDownNoPage.TextAlign = HorizontalAlignment.Center;
      this.vToolTip.SetToolTip(this.vNumericUpDownNoPage, "");
      this.vNumericUpDownNoPage.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
      this.vNumericUpDownNoPage.ValueChanged += new EventHandler(this.vNumericUpDownNoPage_ValueChanged);
      // 
      // vButtonPageEnd
      // 
      this.vButtonPageEnd.Anchor = ((AnchorStyles) ((AnchorStyles.Bottom | AnchorStyles.Left)));
      this.vButtonPageEnd.IconSize = 32;
      this.vButtonPageEnd.ImageFromIconPack = "sqlpc_fast";
      this.vButtonPageEnd.Location = new Point(406, 5);
      this.vButtonPageEnd.MultiLineLabel = true;
      this.vButtonPageEnd.Name = "vButtonPageEnd";
      this.vButtonPageEnd.Size = new Size(32, 23);
      this.vButtonPageEnd.TabIndex = 17;
      this.vToolTip.SetToolTip(this.vButtonPageEnd, "");
      this.vButtonPageEnd.UseVisualStyleBackColor = true;
      this.vButtonPageEnd.Click += new EventHandler(this.vButtonPageEnd_Click);
      // 
      // vButtonPageNext
      // 
      this.vButtonPageNext.Anchor = ((AnchorStyles) ((AnchorStyles.Bottom | AnchorStyles.Left)));
      this.vButtonPageNext.IconSize = 32;
      this.vButtonPageNext.ImageFromIconPack = "sqlpc_play";
      this.vButtonPageNext.Location = new Point(368, 5);
      this.vButtonPageNext.MultiLineLabel = true;
      this.vButtonPageNext.Name = "vButtonPageNext";
      this.vButtonPageNext.Size = new Size(32, 23);
      this.vButtonPageNext.TabIndex = 16;
      this.vToolTip.SetToolTip(this.vButtonPageNext, "");
      this.vButtonPageNext.UseVisualStyleBackColor = true;
      this.vButtonPageNext.Click += new EventHandler(this.vButtonPageNext_Click);
      // 
      // vButtonPageBack
      // 
      this.vButtonPageBack.Anchor = ((AnchorStyles) ((AnchorStyles.Bottom | AnchorStyles.Left)));
      this.vButtonPageBack.IconSize = 32;
      this.vButtonPageBack.ImageFromIconPack = "sqlpc_back";
      this.vButtonPageBack.Location = new Point(201, 5);
      this.vButtonPageBack.MultiLineLabel = true;
      this.vButtonPageBack.Name = "vButtonPageBack";
      this.vButtonPageBack.Size = new Size(32, 23);
      this.vButtonPageBack.TabIndex = 15;
      this.vToolTip.SetToolTip(this.vButtonPageBack, "");
      this.vButtonPageBack.UseVisualStyleBackColor = true;
      this.vButtonPageBack.Click += new EventHandler(this.vButtonPageBack_Click);
      // 
      // vButtonTemplate1
      // 
      this.vButtonTemplate1.ButtonTemplate = MelnoBex.Templates.VButtonTemplateType.Fermer;
      this.vButtonTemplate1.Location = new Point(1066, 5);
      this.vButtonTemplate1.Name = "vButtonTemplate1";
      this.vButtonTemplate1.TabIndex = 12;
      this.vToolTip.SetToolTip(this.vButtonTemplate1, "Ferme la fenêtre");
      this.vButtonTemplate1.UseVisualStyleBackColor = true;
      this.vButtonTemplate1.Click += new EventHandler(this.vButtonTemplate1_Click);
      // 
      // vButtonImpr
      // 
      this.vButtonImpr.Anchor = ((AnchorStyles) ((AnchorStyles.Bottom | AnchorStyles.Right)));
      this.vButtonImpr.IconSize = 32;
      this.vButtonImpr.ImageAlign = ContentAlignment.MiddleLeft;
      this.vButtonImpr.ImageFromIconPack = "imprimer";
      this.vButtonImpr.Location = new Point(985, 5);
      this.vButtonImpr.MultiLineLabel = true;
      this.vButtonImpr.Name = "vButtonImpr";
      this.vButtonImpr.Size = new Size(75, 23);
      this.vButtonImpr.TabIndex = 13;
      this.vButtonImpr.Text = "&Imprimer";
      this.vToolTip.SetToolTip(this.vButtonImpr, "");
      this.vButtonImpr.UseVisualStyleBackColor = true;
      this.vButtonImpr.Click += new EventHandler(this.vButtonImpr_Click);
      // 
      // vLabelNoPage
      // 
      this.vLabelNoPage.Anchor = ((AnchorStyles) ((AnchorStyles.Bottom | AnchorStyles.Left)));
      this.vLabelNoPage.BackColor = SystemColors.Control;
      this.vLabelNoPage.ForeColor = SystemColors.WindowText;
      this.vLabelNoPage.Location = new Point(307, 8);
      this.vLabelNoPage.Name = "vLabelNoPage";
      this.vLabelNoPage.Size = new Size(55, 16);
      this.vLabelNoPage.TabIndex = 19;
      this.vLabelNoPage.Text = "/ 1";
      this.vLabelNoPage.TextAlign = ContentAlignment.MiddleCenter;
      this.vToolTip.SetToolTip(this.vLabelNoPage, "");
      // 
      // vButtonPageStart
      // 
      this.vButtonPageStart.Anchor = ((AnchorStyles) ((AnchorStyles.Bottom | AnchorStyles.Left)));
      this.vButtonPageStart.IconSize = 32;
      this.vButtonPageStart.ImageFromIconPack = "sqlpc_slow";
      this.vButtonPageStart.Location = new Point(163, 5);
      this.vButtonPageStart.MultiLineLabel = true;
      this.vButtonPageStart.Name = "vButtonPageStart";
      this.vButtonPageStart.Size = new Size(32, 23);
      this.vButtonPageStart.TabIndex = 14;
      this.vToolTip.SetToolTip(this.vButtonPageStart, "");
      this.vButtonPageStart.UseVisualStyleBackColor = true;
      this.vButtonPageStart.Click += new EventHandler(this.vButtonPageStart_Click);
      // 
      // vPanelBordure
      // 
      this.vPanelBordure.BackColor = SystemColors.Control;
      this.vPanelBordure.BorderStyle = BorderStyle.Fixed3D;
      this.vPanelBordure.Controls.Add(this.vPreviewControl1);
      this.vPanelBordure.Dock = DockStyle.Fill;
      this.vPanelBordure.Location = new Point(2, 40);
      this.vPanelBordure.Name = "vPanelBordure";
      this.vPanelBordure.Size = new Size(1145, 344);
      this.vPanelBordure.TabIndex = 20;
      this.vToolTip.SetToolTip(this.vPanelBordure, "");
      // 
      // vPanel1
      // 
      this.vPanel1.BackColor = SystemColors.Control;
      this.vPanel1.Controls.Add(this.vPreDirect);
      this.vPanel1.Controls.Add(this.vButtonOut);
      this.vPanel1.Controls.Add(this.vButtonIn);
      this.vPanel1.Controls.Add(this.vButtonOpt);
      this.vPanel1.Controls.Add(this.vButtonExport);
      this.vPanel1.Controls.Add(this.vCheckBoxTGN);
      this.vPanel1.Controls.Add(this.vButtonTemplate1);
      this.vPanel1.Controls.Add(this.vButtonImpr);
      this.vPanel1.Controls.Add(this.vLabelNoPage);
      this.vPanel1.Controls.Add(this.vNumericUpDownNoPage);
      this.vPanel1.Controls.Add(this.vButtonPageEnd);
      this.vPanel1.Controls.Add(this.vButtonPageBack);
      this.vPanel1.Controls.Add(this.vButtonPageNext);
      this.vPanel1.Controls.Add(this.vButtonPageStart);
      this.vPanel1.Dock = DockStyle.Bottom;
      this.vPanel1.Location = new Point(2, 384);
      this.vPanel1.Name = "vPanel1";
      this.vPanel1.Size = new Size(1145, 34);
      this.vPanel1.TabIndex = 21;
      this.vToolTip.SetToolTip(this.vPanel1, "");
      // 
      // vButtonOut
      // 
      this.vButtonOut.Anchor = ((AnchorStyles) ((AnchorStyles.Bottom | AnchorStyles.Left)));
      this.vButtonOut.IconSize = 32;
      this.vButtonOut.ImageFromIconPack = "sqlpc_zoom_out";
      this.vButtonOut.Location = new Point(79, 5);
      this.vButtonOut.MultiLineLabel = true;
      this.vButtonOut.Name = "vButtonOut";
      this.vButtonOut.Size = new Size(32, 23);
      this.vButtonOut.TabIndex = 24;
      this.vToolTip.SetToolTip(this.vButtonOut, "");
      this.vButtonOut.UseVisualStyleBackColor = true;
      this.vButtonOut.Click += new EventHandler(this.vButtonOut_Click);
      // 
      // vButtonIn
      // 
      this.vButtonIn.Anchor = ((AnchorStyles) ((AnchorStyles.Bottom | AnchorStyles.Left)));
      this.vButtonIn.IconSize = 32;
      this.vButtonIn.ImageFromIconPack = "sqlpc_zoom_in";
      this.vButtonIn.Location = new Point(113, 5);
      this.vButtonIn.MultiLineLabel = true;
      this.vButtonIn.Name = "vButtonIn";
      this.vButtonIn.Size = new Size(32, 23);
      this.vButtonIn.TabIndex = 23;
      this.vToolTip.SetToolTip(this.vButtonIn, "");
      this.vButtonIn.UseVisualStyleBackColor = true;
      this.vButtonIn.Click += new EventHandler(this.vButtonIn_Click);
      // 
      // vButtonOpt
      // 
      this.vButtonOpt.Anchor = ((AnchorStyles) ((AnchorStyles.Bottom | AnchorStyles.Left)));
      this.vButtonOpt.IconSize = 32;
      this.vButtonOpt.ImageFromIconPack = null;
      this.vButtonOpt.Location = new Point(7, 5);
      this.vButtonOpt.MultiLineLabel = true;
      this.vButtonOpt.Name = "vButtonOpt";
      this.vButtonOpt.Size = new Size(66, 23);
      this.vButtonOpt.TabIndex = 22;
      this.vButtonOpt.Text = "&Options";
      this.vToolTip.SetToolTip(this.vButtonOpt, "");
      this.vButtonOpt.UseVisualStyleBackColor = true;
      this.vButtonOpt.Click += new EventHandler(this.vButtonOpt_Click);
      // 
      // vButtonExport
      // 
      this.vButtonExport.Anchor = ((AnchorStyles) ((AnchorStyles.Bottom | AnchorStyles.Right)));
      this.vButtonExport.IconSize = 32;
      this.vButtonExport.ImageAlign = ContentAlignment.MiddleLeft;
      this.vButtonExport.ImageFromIconPack = "pdf";
      this.vButtonExport.Location = new Point(786, 5);
      this.vButtonExport.MultiLineLabel = true;
      this.vButtonExport.Name = "vButtonExport";
      this.vButtonExport.Size = new Size(61, 23);
      this.vButtonExport.TabIndex = 21;
      this.vButtonExport.Text = "Export.";
      this.vToolTip.SetToolTip(this.vButtonExport, "Exporter au format PDF ou CSV");
      this.vButtonExport.UseVisualStyleBackColor = true;
      this.vButtonExport.Click += new EventHandler(this.vButtonExport_Click);
      // 
      // vCheckBoxTGN
      // 
      this.vCheckBoxTGN.Anchor = ((AnchorStyles) ((AnchorStyles.Bottom | AnchorStyles.Right)));
      this.vCheckBoxTGN.BackColor = SystemColors.Control;
      this.vCheckBoxTGN.ImageFromIconPack = null;
      this.vCheckBoxTGN.Location = new Point(690, 9);
      this.vCheckBoxTGN.Name = "vCheckBoxTGN";
      this.vCheckBoxTGN.Size = new Size(90, 17);
      this.vCheckBoxTGN.TabIndex = 20;
      this.vCheckBoxTGN.Text = "Prégénérer";
      this.vToolTip.SetToolTip(this.vCheckBoxTGN, "Générer toutes les pages de l\'édition pour une meilleure consultation");
      this.vCheckBoxTGN.UseVisualStyleBackColor = true;
      this.vCheckBoxTGN.CheckedChanged += new EventHandler(this.vCheckBoxTGN_CheckedChanged);
      // 
      // vPanelSpecPrev
      // 
      this.vPanelSpecPrev.BackColor = SystemColors.Control;
      this.vPanelSpecPrev.Dock = DockStyle.Top;
      this.vPanelSpecPrev.Location = new Point(2, 2);
      this.vPanelSpecPrev.Name = "vPanelSpecPrev";
      this.vPanelSpecPrev.Padding = new Padding(7);
      this.vPanelSpecPrev.Size = new Size(1145, 38);
      this.vPanelSpecPrev.TabIndex = 22;
      this.vToolTip.SetToolTip(this.vPanelSpecPrev, "");
      this.vPanelSpecPrev.Visible = false;
      // 
      // vPreviewControl1
      // 
      this.vPreviewControl1.BackColor = SystemColors.Control;
      this.vPreviewControl1.Dock = DockStyle.Fill;
      this.vPreviewControl1.Formater = null;
      this.vPreviewControl1.Location = new Point(0, 0);
      this.vPreviewControl1.Name = "vPreviewControl1";
      this.vPreviewControl1.Options = saveableOptions1;
      this.vPreviewControl1.PageBorder = true;
      this.vPreviewControl1.PreGeneratePages = false;
      this.vPreviewControl1.Size = new Size(1141, 340);
      this.vPreviewControl1.TabIndex = 0;
      this.vToolTip.SetToolTip(this.vPreviewControl1, "");
      this.vPreviewControl1.ChangeCurrentPage += new EventHandler(this.vPreviewControl1_ChangeCurrentPage);
      this.vPreviewControl1.AfterRefresh += new EventHandler(this.vPreviewControl1_AfterRefresh);
      // 
      // vPreDirect
      // 
      this.vPreDirect.Anchor = ((AnchorStyles) ((AnchorStyles.Bottom | AnchorStyles.Right)));
      this.vPreDirect.IconSize = 32;
      this.vPreDirect.ImageAlign = ContentAlignment.MiddleLeft;
      this.vPreDirect.ImageFromIconPack = "imprimer";
      this.vPreDirect.Location = new Point(853, 5);
      this.vPreDirect.MultiLineLabel = true;
      this.vPreDirect.Name = "vPreDirect";
      this.vPreDirect.Size = new Size(126, 23);
      this.vPreDirect.TabIndex = 25;
      this.vPreDirect.Text = "Impression &directe";
      this.vToolTip.SetToolTip(this.vPreDirect, "");
      this.vPreDirect.UseVisualStyleBackColor = true;
      this.vPreDirect.Click += new EventHandler(this.vPreDirect_Click);
      // 
      // VPreviewWindow
      // 
      this.AutoScaleMode = AutoScaleMode.None;
      this.ClientSize = new Size(1149, 420);
      this.Controls.Add(this.vPanelBordure);
      this.Controls.Add(this.vPanel1);
      this.Controls.Add(this.vPanelSpecPrev);
      this.MinimumSize = new Size(780, 332);
      this.Name = "VPreviewWindow";
      this.NomDeSauveGarde = "PreviewWindow";
      this.Text = "Fenêtre de prévisualisation";
      this.vToolTip.SetToolTip(this, "");
      this.vPanelBordure.ResumeLayout(false);
      this.vPanel1.ResumeLayout(false);
      this.ResumeLayout(false);

    }

	}
}
