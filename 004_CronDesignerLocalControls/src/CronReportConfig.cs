/*
 * A user control that gathers the options of a report task: a filter text, PDF and CSV choices,
 * and a SendWorkControl for delivery. Value builds a CronReportOptions from these only when the
 * delivery passes CheckData, and returns null otherwise. Its setter spreads an options object back
 * over the controls. The tables the filter applies to come only from ChangeFilterQuery and are
 * carried unchanged into Value, and PostData fills the delivery part from a profile.
 */
using System.ComponentModel;
using System.Windows.Forms;
using LoadResources;
using MelnoBex;
using NetworkLayer.Utilitaires;
using RepGestionBase.Utilitaire.TacheCron;

namespace CronDesigner.LocalControls
{
    /// <summary>
    /// Options of a report task: the filter of its rows, its file formats and its delivery
    /// (a SendWorkControl). Value is null while the delivery is refused by its checks.
    /// </summary>
    public class CronReportConfig : VUserControl
    {
        readonly SendWorkControl _SendWork = new SendWorkControl { Dock = DockStyle.Top };
        readonly GroupBox _Formats = new GroupBox { Dock = DockStyle.Top, Height = 48 };
        readonly CheckBox _PDF = new CheckBox { Text = "PDF", Checked = true, Left = 8, Top = 18, AutoSize = true };
        readonly CheckBox _CSV = new CheckBox { Text = "CSV", Left = 80, Top = 18, AutoSize = true };
        readonly GroupBox _FilterBox = new GroupBox { Dock = DockStyle.Top, Height = 48 };
        readonly TextBox _Filter = new TextBox { Dock = DockStyle.Fill };
        /// <summary>
        /// Never null: ChangeFilterQuery turns null into "".
        /// </summary>
        string _FilterQuery = "";

        public CronReportConfig()
        {
            _Formats.Text = LoadPack.Translate("Formats");
            _Formats.Controls.Add(_PDF);
            _Formats.Controls.Add(_CSV);
            _FilterBox.Text = LoadPack.Translate("Filtre");
            _FilterBox.Controls.Add(_Filter);
            // Controls docked Top are laid out from the last one added, so the filter box ends up
            // at the top, the formats below it and the delivery part last.
            Controls.Add(_SendWork);
            Controls.Add(_Formats);
            Controls.Add(_FilterBox);
        }

        /// <summary>
        /// Tables the filter applies to.
        /// </summary>
        public void ChangeFilterQuery(string FilterQuery)
        {
            _FilterQuery = FilterQuery ?? "";
        }

        /// <summary>
        /// Fills the sender's address and the recipients from the profile.
        /// </summary>
        public void PostData(string NoProfil)
        {
            _SendWork.LoadProfil(NoProfil);
        }

        [DefaultValue("")]
        public string Filename
        {
            get { return _SendWork.Filename; }
            set { _SendWork.Filename = value ?? ""; }
        }

        [DefaultValue(true)]
        public bool ReportFilterActived
        {
            // Only hides the box; the filter text still goes into Value.
            get { return _FilterBox.Visible; }
            set { _FilterBox.Visible = value; }
        }

        [DefaultValue(true)]
        public bool ReportFormatage
        {
            get { return _Formats.Visible; }
            set { _Formats.Visible = value; }
        }

        /// <summary>
        /// False: the file is named by the task.
        /// </summary>
        [DefaultValue(true)]
        public bool SaisieFilename
        {
            // Inverse of the delivery control's AutoName: true means the user types the file name.
            get { return !_SendWork.AutoName; }
            set { _SendWork.AutoName = !value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CronReportOptions Value
        {
            get
            {
                // A failed check gives null, so callers must test for it before using the options.
                if (!_SendWork.CheckData())
                    return null;
                var options = new CronReportOptions();
                options.FilterQuery = _FilterQuery;
                options.Filter = _Filter.Text;
                options.PDF = _PDF.Checked;
                options.CSV = _CSV.Checked;
                options.Method = _SendWork.SelectedMethod;
                switch (options.Method)
                {
                    case SendWorkMethods.Local:
                        // A local delivery becomes a file URL carrying the chosen path.
                        options.URL = new VNWURL { Protocol = "file", Path = _SendWork.FilePath };
                        break;
                    case SendWorkMethods.IntermMessage:
                        // Internal messages need no path, only the imsg protocol.
                        options.URL = new VNWURL { Protocol = "imsg" };
                        break;
                    default:
                        options.URL = _SendWork.URLAddress;
                        break;
                }
                // With an automatic name the options carry "" as the file name, leaving the name
                // to the task.
                options.Filename = _SendWork.AutoName ? "" : _SendWork.Filename;
                options.Email = _SendWork.EMail;
                options.Subject = _SendWork.Subject;
                options.Destinataires = _SendWork.Destinataires;
                options.Compression = _SendWork.Compression;
                return options;
            }
            set
            {
                // A null value resets the controls to a new CronReportOptions; the filter tables
                // set by ChangeFilterQuery are left as they are.
                CronReportOptions options = value ?? new CronReportOptions();
                _Filter.Text = options.Filter;
                _PDF.Checked = options.PDF;
                _CSV.Checked = options.CSV;
                // The delivery control gets the method through the URL and its protocol; a missing
                // URL is passed as an empty VNWURL.
                _SendWork.SetProtocol(options.URL ?? new VNWURL(), options.Filename, options.Email, options.Subject, options.Destinataires);
                _SendWork.Compression = options.Compression;
            }
        }
    }
}
