/*
 * A user control that shows the progress of a multi-step job. It draws a list of step labels with
 * icons, a three-slice pie chart (done, the rest of the current step, still to do), a percentage
 * label and a cancel button. A 50 ms render timer blinks the current step's icon, pulses the
 * middle slice when the current step is not quantifiable, and calls UpdateUI(false) to poll the
 * shared ProgressStats. UpdateUI rebuilds the step list through WindowOrganize only when the step
 * index changes or a refresh is forced. Access to the stats object is serialized by
 * ProgressStatsExclusion and by locking the stats object itself.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LoadResources;
using System.Drawing.PieChart;
using TemplateObjet;

namespace DesignProgress
{
	/// <summary>
	/// Description résumée de VProgressControl.
	/// </summary>
	public class VProgressControl : MelnoBex.VUserControl
	{
		/// <summary>
		/// Raised from Cancel with this control as argument; the button's disabled state keeps it
		/// from being raised more than once.
		/// </summary>
		public event VProgressBoxStdEventHandler CancelAsked;
		#region Variables provenant du concepteur
		private System.ComponentModel.IContainer components;
        private MelnoBex.VPictureBox CurrentWorkingOn;
        private MelnoBex.VLabel vLabel1;
        private MelnoBex.VPanel vPanelOperation;

        #endregion
        private MelnoBex.VPanel vPanelImg;
        private MelnoBex.VPanel vPanelWorking;
        private MelnoBex.VLabel vLabel4;
        private MelnoBex.VPanel vPanel1;
        private MelnoBex.VGroupBox vGroupBox1;
        /// <summary>
        /// Replaced only through the ProgressStats setter, and read under ProgressStatsExclusion.
        /// </summary>
        private TemplateObjet.ProgressStats _ProgressStats = new ProgressStats();
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Description("Fixe les étapes de la progression")]
        [Category("Progression")]
        [Browsable(true)]
        [DefaultValue(false)]
        public TemplateObjet.ProgressStats ProgressStats
        {
            get { return _ProgressStats; }
            set
            {
                // The timer and UpdateUI dereference this object on every tick, so null is
                // refused.
                if (value == null) throw new ArgumentNullException();
                lock (ProgressStatsExclusion)
                {
                    _ProgressStats = value;
                }
                // The next UpdateUI now compares against -1 rather than the values cached from the
                // previous stats object.
                oldstep = -1;
                oldperc = -1;
                // Queues a forced UpdateUI on the control's thread, so the setter can be called
                // from another thread; nothing is queued while hidden.
                if (this.Visible)
                    this.BeginInvoke(new UpdateUIDelegate(UpdateUI), new object[] { true });
            }
        }
        /// <summary>
        /// Built in code rather than by the designer, and parented to vPanelImg in InitPieChart.
        /// </summary>
        private PieChartControl m_panelDrawing = new PieChartControl();

        /// <summary>
        /// Slice sizes in percent, in the order done, rest of current step, still to do; UpdateUI
        /// makes them sum to 100.
        /// </summary>
        private decimal[] _pievalues = new decimal[3];


        /// <summary>
        /// Slice colours in the same order; entry 1 is overwritten by the pulse animation, so
        /// _OriginalPieColor1 keeps its unanimated value.
        /// </summary>
        private Color[] piecolors = new Color[3];
        private Color _OriginalPieColor1;
        /// <summary>
        /// Last PrecisePercentMade and step index drawn; -1 means nothing has been drawn yet.
        /// </summary>
        private int oldperc = -1;
        private int oldstep = -1;
        /// <summary>
        /// The icon toggles when this passes 3, so every fourth tick, which is every 200 ms at the
        /// 50 ms interval.
        /// </summary>
        private int TickBlinking = 0;
        /// <summary>
        /// Brightness offset for the current-step slice; starting at 0 with a step of 5, it climbs
        /// to 90, flips direction, falls to -90, flips again, and so on.
        /// </summary>
        private int NoQuantifierAnimKey = 0;
        private int NoQuantifierAnimKeyWay = 5;
        /// <summary>
        /// Guards replacement of _ProgressStats and the reads in AddStep, UpdateUI and
        /// WindowOrganize.
        /// </summary>
        private readonly object ProgressStatsExclusion = new object();
        [Description("Affiche/Cache les informations de progression")]
        [Category("Apparence")]
        [Browsable(true)]
        public bool PanelProgression
        {
            get { return vPanelWorking.Visible; }
            set { vPanelWorking.Visible = value; }
        }
        [Description("Affiche/Cache le panneau d'attente")]
        [Category("Apparence")]
        [Browsable(true)]
        public bool PanelAttente
        {
            get { return vPanelOperation.Visible; }
            set { vPanelOperation.Visible = value; }
        }

        [Description("Fixe le topic de progression")]
        [Category("Progression")]
        [Browsable(true)]
        [DefaultValue(false)]
        public string ProcessTitle
        {
            get { return vLabel1.Text; }
            set { vLabel1.Text=value;this.Invalidate(); }
        }

        private MelnoBex.VSeparator vSeparator1;
        private MelnoBex.VSeparator vSeparator2;
        [Description("Obtient ou définit la couleur des traitements restant à faire")]
        [Category("Dégradé")]
        [Browsable(true)]
        [DefaultValue(false)]
        public Color ColorToDo
        {
            get { return piecolors[2]; }
            // Each colour setter forces UpdateUI, which also rebuilds the step list.
            set { piecolors[2] = value; UpdateUI(true); }
        }
        [Description("Obtient ou définit la couleur de dessin de la partie du processus qui est achevée")]
        [Category("Dégradé")]
        [Browsable(true)]
        [DefaultValue(false)]
        public Color ColorDone
        {
            get { return piecolors[0]; }
            set { piecolors[0] = value; UpdateUI(true); }
        }
        [Description("Obtient ou définit la couleur de dessin de la partie du processus qui est à achevé pour l'étape en cours")]
        [Category("Dégradé")]
        [Browsable(true)]
        [DefaultValue(false)]
        public Color ColorToDoThisStep
        {
            get { return _OriginalPieColor1; }
            // Both the animation base and the displayed slice are updated, so the pulse restarts
            // from the new colour.
            set { _OriginalPieColor1 = value; piecolors[1] = _OriginalPieColor1; UpdateUI(true); }
        }

        private MelnoBex.VPanel panelInfos;
        private MelnoBex.VButton MyCancelButton;
        private MelnoBex.VTimer vTimerRender;

        
		#region Construction / Destruction
        public VProgressControl()
        {
            // Requis pour la prise en charge du Concepteur Windows.Forms
            InitializeComponent();

            InitPieChart();
        }
        /// <summary>
        /// Arrête le timer de rendu
        /// </summary>
        public void EndOperation()
        {
            // Stops blinking, animation and polling of the stats; nothing in this control turns
            // the timer back on.
            vTimerRender.Enabled = false;
        }
		#endregion

        public bool CancelInProgress
        {
            // The disabled cancel button is the only record that cancellation was asked.
            get { return !this.MyCancelButton.Enabled; }
        }
        public int AddStep(TemplateObjet.ProgressStep Step)
        {
            int r = -1;
            lock (ProgressStatsExclusion)
            {
                // Adding under the lock keeps a step from appearing while UpdateUI or
                // WindowOrganize is reading the list.
                r = _ProgressStats.AddStep(Step);
            }
            return r;
        }
        private void ProgressBox_Load(object sender, System.EventArgs e)
        {
            WindowOrganize();
        }
        #region Couleur
        /// <summary>
        /// Adds perc to each channel and caps at 255; for example IndianRed (205,92,92) with perc
        /// 60 becomes (255,152,152). The result is always opaque.
        /// </summary>
        private System.Drawing.Color BrightColor(System.Drawing.Color color, int perc)
        {
            int r, g, b;

            r = color.R + perc;
            b = color.B + perc;
            g = color.G + perc;

            if (r > 255) r = 255;
            if (b > 255) b = 255;
            if (g > 255) g = 255;

            return Color.FromArgb(r, g, b);

        }
        #endregion

        /// <summary>
        /// Signature used to queue UpdateUI through BeginInvoke.
        /// </summary>
        private delegate void UpdateUIDelegate(bool bForce);
        #region Evenements
        /// <summary>
        /// Any exception thrown during a tick is caught and dropped.
        /// </summary>
        private void vTimerClignotement_Tick(object sender, EventArgs e)
        {
            try
            {
                TickBlinking++;
                if (TickBlinking > 3)
                {
                    TickBlinking = 0;
                    if (CurrentWorkingOn != null)
                        CurrentWorkingOn.Visible = !CurrentWorkingOn.Visible;

                }
                // The pulse runs only when a step is current and is not quantifiable. At key 90
                // the middle slice is pushed out by 0.1 + 90/500 = 0.28.
                if (this._ProgressStats.CurrentStepIndex > -1 && this._ProgressStats[this._ProgressStats.CurrentStepIndex].Quantifiable == false)
                {
                    NoQuantifierAnimKey += NoQuantifierAnimKeyWay;
                    if (NoQuantifierAnimKey > 89 || NoQuantifierAnimKey < -89)
                        NoQuantifierAnimKeyWay *= -1;
                    this.piecolors[1] = BrightColor(this._OriginalPieColor1, NoQuantifierAnimKey);
                    this.m_panelDrawing.Colors = piecolors;
                    this.m_panelDrawing.SliceRelativeDisplacements = new float[3] { 0.1f, 0.1f + Math.Abs(NoQuantifierAnimKey) / 500.0f, 0.1f };
                    this.m_panelDrawing.Refresh();
                }
                // Polls every tick; UpdateUI returns early when nothing changed.
                UpdateUI(false);
            }
            catch { }
        }

        /// <summary>
        /// Keeps the chart at a 3:2 width-to-height ratio, centred vertically; a 150x200 client
        /// area gives height 100 at Y offset 50.
        /// </summary>
        private void vPanelImg_SizeChanged(object sender, EventArgs e)
        {
            m_panelDrawing.SuspendLayout();
            Rectangle rc = vPanelImg.ClientRectangle;

            rc.Height = (int)(vPanelImg.ClientRectangle.Width / 1.5f);
            rc.Y = rc.Y + (vPanelImg.ClientRectangle.Height - rc.Height) / 2;


            m_panelDrawing.Bounds = rc;
            m_panelDrawing.ResumeLayout(true);
        }
        private void MyCancelButton_Click(object sender, System.EventArgs e)
        {
            Cancel();
        }
        /// <summary>
        /// Public so the host window can cancel. Calls after the first do nothing, because the
        /// button is already disabled.
        /// </summary>
        public void Cancel()
        {
            if (this.MyCancelButton.Enabled)
            {
                this.MyCancelButton.Enabled = false;
                this.MyCancelButton.Text = LoadPack.Translate("Annulation...");
                if (CancelAsked != null) CancelAsked(this);
            }
        }

        #endregion

        /// <summary>
        /// Init le PieChart que j'ai mis pour rigoler
        /// </summary>
        private void InitPieChart()
        {
            // Layout stays suspended while the chart's properties are set one by one.
            m_panelDrawing.SuspendLayout();
            m_panelDrawing.Bounds = vPanelImg.ClientRectangle;
            m_panelDrawing.EdgeColorType = EdgeColorType.DarkerThanSurface;
            m_panelDrawing.ShadowStyle = ShadowStyle.GradualShadow;
            m_panelDrawing.EdgeLineWidth = 1;
            m_panelDrawing.FitChart = true;
            m_panelDrawing.InitialAngle = -15;
            m_panelDrawing.SliceRelativeHeight = 0.1f;
            m_panelDrawing.LeftMargin = 10;
            m_panelDrawing.RightMargin = 10;
            m_panelDrawing.TopMargin = 10;
            m_panelDrawing.BottomMargin = 10;
            // Only the parent is fixed here; vPanelImg_SizeChanged later reshapes the bounds.
            m_panelDrawing.Parent = vPanelImg;

            // Slices carry no text, only tooltips.
            m_panelDrawing.Texts = new string[] { "", "", "" };
            m_panelDrawing.ToolTips = new string[] { LoadPack.Translate("Fait"), LoadPack.Translate("En cours..."), LoadPack.Translate("Reste à faire") };


            _OriginalPieColor1 = System.Drawing.Color.IndianRed;
            piecolors[0] = Color.LimeGreen;
            piecolors[1] = _OriginalPieColor1;
            piecolors[2] = Color.Gold;

            m_panelDrawing.Colors = piecolors;
            m_panelDrawing.SliceRelativeDisplacements = new float[] { 0.1f, 0.1f, 0.1f };
            // This forced update already runs WindowOrganize from the constructor, before Load.
            UpdateUI(true);
            m_panelDrawing.ResumeLayout();
        }
        /// <summary>
        /// Met les contrôles en forme
        /// </summary>
        void WindowOrganize()
        {
            // Clears and recreates every step label and icon from scratch. It is also reached from
            // UpdateUI while that lock is already held, which C# locks allow on the same thread.
            lock (this.ProgressStatsExclusion)
            {
                this.panelInfos.SuspendLayout();
                try
                {
                    int xmarge = 8;
                    int ymarge = 8;
                    int imagewidth = 24;
                    int imageheight = 16;

                    panelInfos.Controls.Clear();

                    // Undoes the pulse so the slice starts each rebuild at its base colour and
                    // displacement.
                    piecolors[1] = _OriginalPieColor1;
                    m_panelDrawing.Colors = piecolors;
                    m_panelDrawing.SliceRelativeDisplacements = new float[] { 0.1f, 0.1f, 0.1f };


                    int curtop = ymarge;
                    // The old icon has already been removed from the panel; dropping the reference
                    // stops the timer from blinking it.
                    if (CurrentWorkingOn != null)
                    {
                        CurrentWorkingOn.Visible = false;
                        CurrentWorkingOn = null;
                    }
                    // The stats object is also locked directly, as UpdateUI does.
                    lock (_ProgressStats)
                    {
                        for (int i = 0; i < _ProgressStats.NbSteps; i++) // Parcourt les labels
                        {
                            MelnoBex.VPictureBox image = new MelnoBex.VPictureBox();
                            image.SizeMode = PictureBoxSizeMode.CenterImage;
                            image.Width = imagewidth;
                            image.Top = curtop;
                            image.Left = xmarge;

                            MelnoBex.VLabel plabel = new MelnoBex.VLabel();
                            plabel.Name = "myNewStepLabel" + i.ToString();
                            plabel.Text = this._ProgressStats[i].Title;
                            // Steps are numbered only when there is more than one, e.g. "2.
                            // Title".
                            if (this._ProgressStats.NbSteps > 1)
                                plabel.Text = (i + 1) + ". " + plabel.Text;

                            // The label fills the panel width to the right of the 24 px icon
                            // column.
                            plabel.Width = this.panelInfos.Width - xmarge * 2 - imagewidth;
                            plabel.Left = xmarge + imagewidth;
                            plabel.Top = curtop;
                            plabel.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
                            plabel.TextAlign = ContentAlignment.MiddleLeft;

                            // Three cases by position relative to CurrentStepIndex: the current
                            // step is bold red with the WorkingOn icon and an optional
                            // description, later steps are bold with no icon, and earlier steps
                            // get the Coche icon. With CurrentStepIndex -1, every step falls into
                            // the later case.
                            if (i == this._ProgressStats.CurrentStepIndex)
                            {
                                plabel.Font = new Font(plabel.Font, FontStyle.Bold);
                                plabel.ForeColor = Color.IndianRed;
                                plabel.ColorFix = true;
                                using (var g = this.CreateGraphics())
                                {
                                    // Height is the text measured wrapped to the label width, with
                                    // a 16 px minimum so the icon fits.
                                    plabel.Height = (int)g.MeasureString(plabel.Text, plabel.Font, plabel.Width).Height;
                                    if (plabel.Height < imageheight)
                                        plabel.Height = imageheight;

                                    image.Height = plabel.Height;
                                    if (image.Height < imageheight)
                                        image.Height = imageheight;

                                    image.ImageFromIconPack = "WorkingOn";
                                    // Only the current step's icon is kept, for blinking.
                                    CurrentWorkingOn = image;

                                }
                                // Only one margin is used here; when there is a description, its
                                // own height plus two margins is added below.
                                curtop += plabel.Height + ymarge;

                                this.panelInfos.Controls.Add(plabel);
                                // The description is indented 24 px further. It auto-sizes in
                                // height, and MaximumSize caps its width (a height of 0 means no
                                // limit).
                                if (_ProgressStats[i].Description != "")
                                {
                                    int xdescoffset = 24;
                                    MelnoBex.VLabel pdesclabel = new MelnoBex.VLabel();
                                    pdesclabel.ForeColor = Color.IndianRed;
                                    pdesclabel.ColorFix = true;
                                    pdesclabel.Name = "myNewStepDescLabel" + i.ToString();
                                    pdesclabel.Width = this.panelInfos.Width - xmarge * 2 - imagewidth - xdescoffset;
                                    pdesclabel.MaximumSize = new Size(pdesclabel.Width, 0);
                                    
                                    pdesclabel.AutoSize = true;
                                    pdesclabel.Left = xmarge + imagewidth + xdescoffset;
                                    pdesclabel.Top = curtop;
                                    pdesclabel.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
                                    pdesclabel.TextAlign = ContentAlignment.TopLeft;
                                    pdesclabel.Text = _ProgressStats[i].Description;
                                    this.panelInfos.Controls.Add(pdesclabel);

                                    // The auto-sized height decides where the next step starts.
                                    curtop += pdesclabel.DisplayRectangle.Height + 2 * ymarge;
                                }

                            }
                            else if (i > this._ProgressStats.CurrentStepIndex)
                            {
                                plabel.Font = new Font(plabel.Font, FontStyle.Bold);
                                image.ImageFromIconPack = "";

                                using (var g = this.CreateGraphics())
                                {
                                    plabel.Height = (int)g.MeasureString(plabel.Text, plabel.Font, plabel.Width).Height;
                                }

                                if (plabel.Height < imageheight)
                                    plabel.Height = imageheight;

                                image.Height = plabel.Height;
                                if (image.Height < imageheight)
                                    image.Height = imageheight;


                                curtop += plabel.Height + 2 * ymarge;
                                this.panelInfos.Controls.Add(plabel);

                            }
                            else
                            {
                                image.ImageFromIconPack = "Coche";
                                using (var g = this.CreateGraphics())
                                {
                                    plabel.Height = (int)g.MeasureString(plabel.Text, plabel.Font, plabel.Width).Height;
                                }
                                if (plabel.Height < imageheight)
                                    plabel.Height = imageheight;

                                image.Height = plabel.Height;
                                if (image.Height < imageheight)
                                    image.Height = imageheight;

                                curtop += plabel.Height + 2 * ymarge;
                                this.panelInfos.Controls.Add(plabel);

                            }
                            // An empty icon name marks a later step, which gets no picture box.
                            if (image.ImageFromIconPack != "")
                                panelInfos.Controls.Add(image);
                        }
                    }
                }
                finally
                {
                    // In finally, so layout resumes even if building the list throws.
                    this.panelInfos.ResumeLayout(true);
                }
            }
        }
        /// <summary>
        /// Met à jour l'IU
        /// </summary>
        private void UpdateUI(bool bForce)
        {
            // Converts the stats into slice sizes and the percentage text, and rebuilds the list
            // when the step changes.
            lock (this.ProgressStatsExclusion)
            {
                // A NeedInvalidate set on the stats forces one full refresh and is then cleared.
                bForce |= this._ProgressStats.NeedInvalidate;
                this._ProgressStats.NeedInvalidate = false;

                int percreal;
                decimal percrealdec = 0;
                int curindex;
                decimal newpercstepdone = 0;

                lock (this._ProgressStats)
                {
                    // With no force, an unchanged percentage returns before the step index is
                    // checked, so a step change alone waits until the percentage moves.
                    if (!bForce && this._ProgressStats.PrecisePercentMade == oldperc)
                    {
                        return;
                    }

                    oldperc = this._ProgressStats.PrecisePercentMade;

                    // Divided by 100 to give a percent with two decimals, e.g. 4250 becomes 42.50.
                    percrealdec = oldperc / 100M;
                    percreal = this._ProgressStats.PercentMade;
                    curindex = this._ProgressStats.CurrentStepIndex;

                    if (this._ProgressStats.NbSteps > 1)
                        newpercstepdone = (decimal)((curindex + 1) * 100 / this._ProgressStats.NbSteps) - percrealdec;
                }

                // The list is rebuilt on force or on a new step index.
                if (bForce || curindex != oldstep)
                {
                    WindowOrganize();
                    oldstep = curindex;
                }
                _pievalues[0] = percrealdec;
                _pievalues[1] = newpercstepdone;
                // The remainder closes the pie; in the example above, 100 - 7.50 - 42.50 = 50.
                _pievalues[2] = 100 - newpercstepdone - percrealdec;
                m_panelDrawing.Values = _pievalues;

                // The percentage turns red above 95.
                if (percreal > 95)
                    vLabel4.ForeColor = Color.IndianRed;
                else
                    vLabel4.ForeColor = SystemColors.Highlight;
                vLabel4.Text = percreal + "%";
                m_panelDrawing.Invalidate();
            }
            // Repaints synchronously, after the lock is released.
            this.Refresh();
        }
        #region Code généré par le Concepteur de composants
        /// <summary>
        /// Libérer les ressources utilisées.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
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
        /// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
        /// le contenu de cette méthode avec l'éditeur de code.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VProgressControl));
            this.vLabel1 = new MelnoBex.VLabel();
            this.vTimerRender = new MelnoBex.VTimer();
            this.vPanelOperation = new MelnoBex.VPanel();
            this.vSeparator2 = new MelnoBex.VSeparator();
            this.vSeparator1 = new MelnoBex.VSeparator();
            this.MyCancelButton = new MelnoBex.VButton();
            this.panelInfos = new MelnoBex.VPanel();
            this.vPanelImg = new MelnoBex.VPanel();
            this.vGroupBox1 = new MelnoBex.VGroupBox();
            this.vLabel4 = new MelnoBex.VLabel();
            this.vPanelWorking = new MelnoBex.VPanel();
            this.vPanel1 = new MelnoBex.VPanel();
            this.vPanelOperation.SuspendLayout();
            this.vGroupBox1.SuspendLayout();
            this.vPanelWorking.SuspendLayout();
            this.vPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // vLabel1
            // 
            resources.ApplyResources(this.vLabel1, "vLabel1");
            this.vLabel1.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel1.ColorFix = true;
            this.vLabel1.ForeColor = System.Drawing.SystemColors.ActiveCaption;
            this.vLabel1.Name = "vLabel1";
            // 
            // vTimerRender
            // 
            this.vTimerRender.Enabled = true;
            this.vTimerRender.Interval = 50;
            this.vTimerRender.Tick += new System.EventHandler(this.vTimerClignotement_Tick);
            // 
            // vPanelOperation
            // 
            this.vPanelOperation.BackColor = System.Drawing.SystemColors.Control;
            this.vPanelOperation.Controls.Add(this.vSeparator2);
            this.vPanelOperation.Controls.Add(this.vSeparator1);
            this.vPanelOperation.Controls.Add(this.MyCancelButton);
            this.vPanelOperation.Controls.Add(this.panelInfos);
            this.vPanelOperation.Controls.Add(this.vLabel1);
            resources.ApplyResources(this.vPanelOperation, "vPanelOperation");
            this.vPanelOperation.Name = "vPanelOperation";
            // 
            // vSeparator2
            // 
            resources.ApplyResources(this.vSeparator2, "vSeparator2");
            this.vSeparator2.BackColor = System.Drawing.SystemColors.Control;
            this.vSeparator2.ColorEnd = System.Drawing.SystemColors.Control;
            this.vSeparator2.ColorStart = System.Drawing.SystemColors.Control;
            this.vSeparator2.Name = "vSeparator2";
            // 
            // vSeparator1
            // 
            resources.ApplyResources(this.vSeparator1, "vSeparator1");
            this.vSeparator1.BackColor = System.Drawing.SystemColors.Control;
            this.vSeparator1.ColorEnd = System.Drawing.SystemColors.Control;
            this.vSeparator1.ColorStart = System.Drawing.SystemColors.Control;
            this.vSeparator1.Name = "vSeparator1";
            // 
            // MyCancelButton
            // 
            resources.ApplyResources(this.MyCancelButton, "MyCancelButton");
            this.MyCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.MyCancelButton.IconSize = 32;
            this.MyCancelButton.ImageFromIconPack = null;
            this.MyCancelButton.MultiLineLabel = true;
            this.MyCancelButton.Name = "MyCancelButton";
            this.MyCancelButton.Click += new System.EventHandler(this.MyCancelButton_Click);
            // 
            // panelInfos
            // 
            resources.ApplyResources(this.panelInfos, "panelInfos");
            this.panelInfos.BackColor = System.Drawing.SystemColors.Control;
            this.panelInfos.Name = "panelInfos";
            // 
            // vPanelImg
            // 
            this.vPanelImg.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.vPanelImg, "vPanelImg");
            this.vPanelImg.Name = "vPanelImg";
            this.vPanelImg.SizeChanged += new System.EventHandler(this.vPanelImg_SizeChanged);
            // 
            // vGroupBox1
            // 
            resources.ApplyResources(this.vGroupBox1, "vGroupBox1");
            this.vGroupBox1.BackColor = System.Drawing.SystemColors.Control;
            this.vGroupBox1.Controls.Add(this.vLabel4);
            this.vGroupBox1.Name = "vGroupBox1";
            this.vGroupBox1.TabStop = false;
            // 
            // vLabel4
            // 
            resources.ApplyResources(this.vLabel4, "vLabel4");
            this.vLabel4.BackColor = System.Drawing.SystemColors.Control;
            this.vLabel4.ColorFix = true;
            this.vLabel4.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.vLabel4.Name = "vLabel4";
            // 
            // vPanelWorking
            // 
            this.vPanelWorking.BackColor = System.Drawing.SystemColors.Control;
            this.vPanelWorking.Controls.Add(this.vGroupBox1);
            resources.ApplyResources(this.vPanelWorking, "vPanelWorking");
            this.vPanelWorking.Name = "vPanelWorking";
            // 
            // vPanel1
            // 
            this.vPanel1.BackColor = System.Drawing.SystemColors.Control;
            this.vPanel1.Controls.Add(this.vPanelImg);
            this.vPanel1.Controls.Add(this.vPanelWorking);
            resources.ApplyResources(this.vPanel1, "vPanel1");
            this.vPanel1.Name = "vPanel1";
            // 
            // VProgressControl
            // 
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.vPanel1);
            this.Controls.Add(this.vPanelOperation);
            this.Name = "VProgressControl";
            resources.ApplyResources(this, "$this");
            this.Load += new System.EventHandler(this.ProgressBox_Load);
            this.vPanelOperation.ResumeLayout(false);
            this.vGroupBox1.ResumeLayout(false);
            this.vPanelWorking.ResumeLayout(false);
            this.vPanel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
