/*
 * Shows a queue of label print jobs in a tool window and runs them, with at most one job running
 * per output port. A new job comes in through AddTypeEditionEtq, which refreshes the list and
 * calls StartPrint. StartPrint starts each waiting job whose port is free. After a job renders,
 * its second SGBDM.Action delegate calls StartPrint again, so the next job on that port follows.
 * Every ten seconds the timer calls CloseForm, which drops finished jobs and destroys the window
 * once nothing is left and no print is open. The job list, the job states and the static
 * FormEdition reference are read and changed under the static mutex.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Globalization;
using System.Linq;
using ImpressionDirect;
using static ImpressionDirect.PlanchesEtiquettes;
using LienSGBDM;
using Listes;
using LoadResources;
using Port;
using RepCommon.Constantes;
using MelnoBex.Templates;
using VReport;
using VReport.Etiquette;
using VReport.Renderer;

namespace CronDesigner.LocalControls;

public class ListEdition : AvForm.VForm
{
    /// <summary>
    /// Static reference to the open job window, read and cleared under mutex by CloseForm.
    /// </summary>
    public static ListEdition FormEdition = null;
    /// <summary>
    /// Jobs in display order. The list control is handed this same list after each change, and
    /// vAnnulation_Click indexes it by the control's selected row.
    /// </summary>
    private List<TypeEditionEtq> list = new List<TypeEditionEtq>();
    private bool impressionOuverte = false;
    /// <summary>
    /// Static, so all instances and the print delegates share one lock over the job list and the
    /// job states.
    /// </summary>
    public static object mutex = new object();

    private System.ComponentModel.IContainer components;
    private bListEtiquette listeAvecBouton1;
    private System.Windows.Forms.Timer timer1;
    private VButtonTemplate vAnnulation;

    public ListEdition()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Queues a job by appending it under the lock and refreshing the control outside it.
    /// StartPrint then launches the job at once if its port is idle.
    /// </summary>
    public void AddTypeEditionEtq(TypeEditionEtq tee)
    {
        lock (mutex)
        {
            list.Add(tee);
            listeAvecBouton1.Liste = list;
        }

        listeAvecBouton1.GeneListeNonThread();
        StartPrint();
    }

    /// <summary>
    /// Called by the timer every ten seconds.
    /// </summary>
    public void CloseForm()
    {
        lock (mutex)
        {
            // A snapshot is iterated, so removing finished jobs (EtatProgression 2) from list
            // cannot disturb the enumeration.
            foreach (var execute in listeAvecBouton1.Liste.ToArray())
            {
                if (execute.EtatProgression == 2) list.Remove(execute);
            }

            listeAvecBouton1.Liste = list;
            // impressionOuverte is true while a preview or direct print is open, so the form stays even when
            // no jobs remain. Clearing FormEdition lets the next print request create a new
            // window.
            if (list.Count == 0 && !impressionOuverte)
            {
                FormEdition = null;
                Kill();
            }
            else
            {
                // Otherwise the display is refreshed and any job whose port became free is
                // started.
                listeAvecBouton1.GeneListeNonThread();
                StartPrint();
            }
        }
    }

    /// <summary>
    /// Keeps one running job per port. The first pass records the ports of jobs already printing
    /// (state 1). The second pass starts each waiting job (state 0) whose port is not in that set
    /// and adds its port. Jobs with no port all share the key "normalwindows", so they run one
    /// after another. Example: jobs A and B wait on port P with nothing running, so A starts and P
    /// is added, and B is skipped until A's completion calls StartPrint again.
    /// </summary>
    public void StartPrint()
    {
        var ports = new HashSet<string>();

        lock (mutex)
        {
            foreach (var listform in listeAvecBouton1.Liste)
            {
                if (listform.EtatProgression == 1)
                {
                    string portname = listform.port != null ? listform.port.ParamToString() : "normalwindows";
                    if (!ports.Contains(portname)) ports.Add(portname);
                }
            }


            foreach (var listform in listeAvecBouton1.Liste)
            {
                if (listform.EtatProgression == 0)
                {
                    string portname = listform.port != null ? listform.port.ParamToString() : "normalwindows";
                    if (!ports.Contains(portname))
                    {
                        Start(listform);
                        ports.Add(portname);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Marks the job as printing and passes two delegates to SGBDM.Action. The first, given a
    /// ContexteFrontEnd, gathers the planches and records the print. The second renders them, marks
    /// the job finished (state 2) and calls StartPrint for the next job.
    /// </summary>
    public void Start(TypeEditionEtq tee)
    {
        // An invisible form (opacity 0) is shown and passed to SGBDM.Action as the job's owner;
        // the second delegate kills it.
        tee.parentForm = new AvForm.VForm();
        tee.parentForm.Opacity = 0;
        tee.parentForm.Show();

        lock (mutex)
        {
            tee.Etat = LoadPack.Translate("Impression en cours...");
            tee.EtatProgression = 1;
        }

        // Finds the list row whose extra cell, just past the last visible column, holds this job,
        // so that line can be redrawn now and again on completion.
        var ligneJob = listeAvecBouton1.Items.Cast<BListViewItem>().FirstOrDefault(x => x.data[listeAvecBouton1.Columns.Count].donnee == tee);
        listeAvecBouton1.OnAppelLigneParLigne(listeAvecBouton1.Liste, tee, ligneJob);

        SGBDM.Action(tee.parentForm, delegate (ContexteFrontEnd c)
        {
            // Keeps the job's progress handle so vAnnulation_Click can cancel it.
            tee.ProgressTraitment = ((RepGestionBase.ContexteMetier)c).ProgressTraitment;
            PlanchesEtiquettes.PlancheResult[] Source = null;
            List<string> list = new List<string>();
            // For a transfer-label job with temporary bon numbers, pallet-label planches are built
            // from those numbers first. They are placed ahead of the job's own planches below.
            if (tee.typeBon == norteRo.Metier.Mouvement.MetierMvt.TypeRealMvt.EtiquetteTransfert && !((tee._tmpNoBons == null) || (tee._tmpNoBons.Length == 0)))
                Source = PlancheGenerator.CreatePlanchesForMvt(c, norteRo.Metier.Mouvement.MetierMvt.TypeRealMvt.EtiquettePalette, tee._tmpNoBons, tee._NoLigneBons, tee._XMLFilter, tee.args, tee.modePrepa);
            // The local list collects the bon numbers to print: _NoBons when present, and
            // _tmpNoBons only for types other than EtiquetteTransfert, since that type already
            // used them for pallet labels above.
            if (tee._NoBons != null)
                list.AddRange(tee._NoBons);
            if ((tee._tmpNoBons != null) && (tee.typeBon != norteRo.Metier.Mouvement.MetierMvt.TypeRealMvt.EtiquetteTransfert))
                list.AddRange(tee._tmpNoBons);
            RepGestionBase.Replication.Instructions instructions = new RepGestionBase.Replication.Instructions();
            // For each number in _NoBons, queues an update adding 1 to the print field of a table
            // chosen by bon type. Transfers, productions and consumptions use entmvt, orders use
            // entcde, and every other type uses mvtmagasin. Nothing is queued when _NoBons is null
            // or the collected list is empty.
            switch (tee.typeBon)
            {
                case norteRo.Metier.Mouvement.MetierMvt.TypeRealMvt.EtiquetteTransfert:
                case norteRo.Metier.Mouvement.MetierMvt.TypeRealMvt.Transfert:
                case norteRo.Metier.Mouvement.MetierMvt.TypeRealMvt.Production:
                case norteRo.Metier.Mouvement.MetierMvt.TypeRealMvt.Consommation:
                    if ((list != null) && (list.Count > 0) && (tee._NoBons != null))
                    {
                        for (int index = 0; index < tee._NoBons.Length; index++)
                        {
                            string value = tee._NoBons[index];
                            instructions.Add(new RepGestionBase.Replication.InsUpdateMagic("entmvt", new RepGestionBase.Replication.Field[1]
                            {
                                new RepGestionBase.Replication.UField("print", 1, "+")
                            }, value));
                        }
                    }
                    break;
                case norteRo.Metier.Mouvement.MetierMvt.TypeRealMvt.Commande:
                    if ((list != null) && (list.Count > 0) && (tee._NoBons != null))
                    {
                        for (int index = 0; index < tee._NoBons.Length; index++)
                        {
                            string value = tee._NoBons[index];
                            instructions.Add(new RepGestionBase.Replication.InsUpdateMagic("entcde", new RepGestionBase.Replication.Field[1]
                            {
                                new RepGestionBase.Replication.UField("print", 1, "+")
                            }, value));
                        }
                    }
                    break;
                default:
                    if ((list != null) && (list.Count > 0) && (tee._NoBons != null))
                    {
                        for (int index = 0; index < tee._NoBons.Length; index++)
                        {
                            string value = tee._NoBons[index];
                            instructions.Add(new RepGestionBase.Replication.InsUpdateMagic("mvtmagasin", new RepGestionBase.Replication.Field[1]
                            {
                                new RepGestionBase.Replication.UField("print", 1, "+")
                            }, value));
                        }
                    }
                    break;
            }
            c.SendToReplicateur(100, instructions, RepPriorities.Normal, JobTypes.PourGestion);
            // Planches are generated only when there is something to select by: bon numbers, an
            // XML filter or line numbers.
            if (list.Count > 0 || tee._XMLFilter != null || tee._NoLigneBons != null)
                tee.pes = PlancheGenerator.CreatePlanchesForMvt(c, tee.typeBon, list.ToArray(), tee._NoLigneBons, tee._XMLFilter, tee.args, tee.modePrepa);
            List<PlanchesEtiquettes.PlancheResult> planches = new List<PlanchesEtiquettes.PlancheResult>();
            if (Source != null) planches.AddRange(Source);
            if (tee.pes != null) planches.AddRange(tee.pes);
            // tee.pes ends up holding the pallet planches followed by the job's planches. An empty
            // result raises an exception with a translated message.
            tee.pes = planches.ToArray();
            if (tee.pes.Length == 0)
                throw new Exception(LoadPack.Translate("Aucune étiquette à imprimer pour cette sélection de bon !"));
            // With EltronBon on and outside preparation mode, each planche is sent to the job's
            // port here, after the port is given this form and the job name. The second delegate
            // then skips rendering, so each planche is printed once.
            if (!tee.modePrepa && ImpressionDirect.ParamIDirect.OptionIDirect.EltronBon)
            {
                PlanchesEtiquettes.PlancheResult[] pes = tee.pes;
                foreach (PlancheResult prf in pes)
                {
                    tee.port.uiControl = this;
                    tee.port.Titre = tee.Name;
                    tee.port.PrintEtiquetteBon(c, prf.MakeEltronArgs(tee.args));
                }
            }
        }, delegate (DesignProgress.Traitment t)
        {
            // In preparation mode nothing is rendered. With EltronBon off, the planche reports are
            // either previewed (Direct false) or printed with BuildAndPrintEti.
            if (!tee.modePrepa && !ImpressionDirect.ParamIDirect.OptionIDirect.EltronBon)
            {
                List<VReport.VReport> list = new List<VReport.VReport>();
                PlanchesEtiquettes.PlancheResult[] pes = tee.pes;
                foreach (PlancheResult prf in pes)
                {
                    list.Add(prf.PlancheEtiquette);
                }
                if (!tee.Direct)
                {
                    impressionOuverte = true;
                    try
                    {
                        LienSGBDM.Impressions.VReporter.BuildAndPreview((AvForm.VForm)AvForm.WindowsManager.Manager.MainWindow, list, LoadPack.CurrentCulture);
                    }
                    finally
                    {
                        impressionOuverte = false;
                    }
                }
                else
                {
                    impressionOuverte = true;
                    // Direct printing runs as a separate action, so impressionOuverte is reset inside it
                    // rather than here.
                    SGBDM.Action(FindForm(), delegate (ContexteFrontEnd c)
                    {
                        try
                        {
                            foreach (VReport.VReport rapport in list)
                            {
                                BuildAndPrintEti(c.ProgressTraitment, rapport, LoadPack.CurrentCulture);
                            }
                        }
                        finally
                        {
                            impressionOuverte = false;
                        }
                    }, null, null, false);
                }
            }
            // Marking the job finished frees its port for the StartPrint call below and lets
            // CloseForm remove it.
            lock (mutex)
            {
                tee.Etat = LoadPack.Translate("Impression terminée !");
                tee.EtatProgression = 2;
            }

            listeAvecBouton1.OnAppelLigneParLigne(listeAvecBouton1.Liste, tee, ligneJob);
            // The hidden owner form is destroyed and the job's reference to it cleared.
            tee.parentForm.Kill();
            tee.parentForm = null;
            StartPrint();
        }, null, false);
    }

    /// <summary>
    /// Builds the report into a printable formatter and prints it on a Windows printer. The printer
    /// starts as whatever the document holds. It is replaced by the first installed printer whose
    /// name contains the label's preferred printer name, and then by NomImprimante when that is not
    /// empty. If the resulting settings are invalid, nothing is printed and no error is raised.
    /// </summary>
    public static void BuildAndPrintEti(TemplateObjet.ProgressTraitment Source, VReport.VReport Report, CultureInfo RenderCulture = null, string NomImprimante = "")
    {
        if (RenderCulture == null)
            RenderCulture = LoadPack.CurrentCulture;
        VReport.Formaters.PrintableFormater formater;
        try
        {
            // A build failure is rethrown with a translated prefix, keeping only the original
            // message text.
            formater = Report.Build(new ContexteFrontEnd(Source), RenderCulture) as VReport.Formaters.PrintableFormater;
        }
        catch (Exception ex)
        {
            throw new Exception(LoadPack.Translate("Erreur lors de la génération de l'aperçu avant impression : ") + ex.Message);
        }
        VReport.Renderer.PrintDocument printDocument = new VReport.Renderer.PrintDocument(formater);
        if (formater is PlancheEtiquettesFormater ef && ef.ResultDataSet.Etiquette != null)
        {
            string pn = ef.ResultDataSet.Etiquette.PreferredPrinterName;
            if ((pn != null) && (pn != ""))
            {
                foreach (string printer in PrinterSettings.InstalledPrinters)
                {
                    // Case-insensitive substring match: a preferred name "lbl" selects an
                    // installed printer named "Office LBL 2", and the first match wins.
                    if (printer.ToLower().Contains(pn.ToLower()))
                    {
                        printDocument.WindowsDocument.PrinterSettings.PrinterName = printer;
                        break;
                    }
                }
            }
            // The paper size is resolved against the chosen printer's settings, so it has to come
            // after the printer name is set. A null result keeps the default page size.
            PaperSize paperSize = ef.ResultDataSet.Etiquette.ResolvePreferredPaperSize(printDocument.WindowsDocument.PrinterSettings);
            if (paperSize != null)
            {
                printDocument.WindowsDocument.DefaultPageSettings.PaperSize = paperSize;
            }
        }

        // The empty default keeps the printer chosen above, while a non-empty name overrides even
        // the preferred printer.
        if (NomImprimante != "")
        {
            printDocument.WindowsDocument.PrinterSettings.PrinterName = NomImprimante;
        }
        if (printDocument.WindowsDocument.PrinterSettings.IsValid)
        {
            printDocument.WindowsDocument.Print();
        }
    }

    /// <summary>
    /// Fires every 10 000 ms, as set in InitializeComponent.
    /// </summary>
    private void timer1_Tick(object sender, EventArgs e)
    {
        CloseForm();
    }

    private void listeAvecBouton1_SelectedIndexChanged(object sender, EventArgs e)
    {
        // The cancel button is usable only while the list control reports a valid selection.
        if (listeAvecBouton1.SelectValide()) vAnnulation.Enabled = true;
        else vAnnulation.Enabled = false;
    }

    /// <summary>
    /// Cancels the selected job's running work if it has a progress handle, then removes it from
    /// the queue. StartPrint then starts whatever its port can take next. The selected index is
    /// used directly as an index into list.
    /// </summary>
    private void vAnnulation_Click(object sender, EventArgs e)
    {
        lock (mutex)
        {
            if (list[listeAvecBouton1.Selected].ProgressTraitment != null)
            {
                list[listeAvecBouton1.Selected].ProgressTraitment.CancelCheck();
            }
            list.RemoveAt(listeAvecBouton1.Selected);
            listeAvecBouton1.Liste = list;
        }
        listeAvecBouton1.GeneListeNonThread();
        StartPrint();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer setup. The timer starts enabled at a 10 000 ms interval and drives CloseForm, and
    /// the cancel button starts disabled until a row is selected.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        listeAvecBouton1 = new bListEtiquette();
        timer1 = new System.Windows.Forms.Timer(components);
        vAnnulation = new VButtonTemplate();
        SuspendLayout();
        // 
        // listeAvecBouton1
        // 
        listeAvecBouton1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
        listeAvecBouton1.BackColor_ligne1 = System.Drawing.Color.FromArgb(220, 232, 255);
        listeAvecBouton1.BackColor_ligne2 = System.Drawing.SystemColors.Window;
        listeAvecBouton1.BClone = null;
        listeAvecBouton1.BCreer = null;
        listeAvecBouton1.BModifier = null;
        listeAvecBouton1.BSelect = null;
        listeAvecBouton1.BSupprimer = null;
        listeAvecBouton1.ColorDisable = System.Drawing.SystemColors.GrayText;
        listeAvecBouton1.ColorFondTotal = System.Drawing.SystemColors.Window;
        listeAvecBouton1.ColorGrille = System.Drawing.Color.LightGray;
        listeAvecBouton1.ColorPreSelectFond = System.Drawing.Color.FromArgb(224, 238, 249);
        listeAvecBouton1.ColorSelectContour = System.Drawing.SystemColors.Highlight;
        listeAvecBouton1.ColorSelectFond = System.Drawing.Color.FromArgb(160, 208, 246);
        listeAvecBouton1.ColorTotal = System.Drawing.SystemColors.WindowText;
        listeAvecBouton1.FenetrePop = false;
        listeAvecBouton1.ForeColor_ligne1 = System.Drawing.SystemColors.WindowText;
        listeAvecBouton1.ForeColor_ligne2 = System.Drawing.SystemColors.WindowText;
        listeAvecBouton1.isRGPD = false;
        listeAvecBouton1.Location = new System.Drawing.Point(12, 12);
        listeAvecBouton1.Metro = false;
        listeAvecBouton1.MultiSelect = true;
        listeAvecBouton1.Name = "listeAvecBouton1";
        listeAvecBouton1.SelectNiveauTree = 0;
        listeAvecBouton1.Size = new System.Drawing.Size(633, 484);
        listeAvecBouton1.TabIndex = 1;
        listeAvecBouton1.TailleHeader = 20;
        listeAvecBouton1.Tailleligne = 18;
        listeAvecBouton1.TailleSupHeader = 20;
        listeAvecBouton1.Text = "listeAvecBouton1";
        vToolTip.SetToolTip(listeAvecBouton1, "");
        listeAvecBouton1.TreeColumn = null;
        listeAvecBouton1.TypeFormSaisie = "";
        listeAvecBouton1.SelectedIndexChanged += new BListView.PSelectedIndexChanged(listeAvecBouton1_SelectedIndexChanged);
        // 
        // timer1
        // 
        timer1.Enabled = true;
        timer1.Interval = 10000;
        timer1.Tick += new EventHandler(timer1_Tick);
        // 
        // vAnnulation
        // 
        vAnnulation.ButtonTemplate = VButtonTemplateType.Annuler;
        vAnnulation.Enabled = false;
        vAnnulation.Location = new System.Drawing.Point(570, 507);
        vAnnulation.Name = "vAnnulation";
        vAnnulation.TabIndex = 2;
        vToolTip.SetToolTip(vAnnulation, "");
        vAnnulation.UseVisualStyleBackColor = true;
        vAnnulation.Click += new EventHandler(vAnnulation_Click);
        // 
        // ListEdition
        // 
        AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        ClientSize = new System.Drawing.Size(657, 541);
        ControlBox = false;
        Controls.Add(vAnnulation);
        Controls.Add(listeAvecBouton1);
        FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "ListEdition";
        ShowIcon = false;
        Text = "Liste d'éditions";
        vToolTip.SetToolTip(this, "");
        ResumeLayout(false);
    }
}
