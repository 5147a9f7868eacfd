/*
 * Displays a message's attachments as an owner-drawn icon list keyed by attachment name, and lets
 * the user open, save, remove or drag them out. Attachments enter through AddPieceJointe or
 * AddPiecesJointes, which skip duplicate names, keep a running byte total and pick an icon per
 * extension through GetIndexForPJ and _LookOrCreateIndexFor, which load icons into imageList1 on
 * first use. Opening and saving run DownloadAttachment inside a Traitment background job, and the
 * single-file paths then launch the saved file through the shell. Removal is offered only when the
 * control's parent is an IMailCompose. Dragging builds a CustomDataObject that answers the shell's
 * file-group-descriptor request with each file's name, size and write time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Windows.Forms;
using DesignProgress;
using LienSGBDM;
using LoadResources;
using norroZo;
using RepCommon;
using TemplateObjet;
using MelnoBex;

namespace IMailer
{
    /// <summary>
    /// Cette classe gère l'affichage d'une liste de pièces jointes, avec les images au dessus de leurs noms de fichier associés
    /// </summary>
    public class ListePJ : VUserControl, IListePJ
    {
        /// <summary>
        /// Running byte total of the attachments in _PiecesJointes; AddPieceJointe,
        /// vMenuItemRemove_Click and ClearAttachments each update it so it stays equal to the sum
        /// of their Size values.
        /// </summary>
        private long _MessageTotalSize = 0;
        StringFormat _TextFormater;
        /// <summary>
        /// Used both for the image list size and for centring the icon in listView1_DrawItem, and
        /// matches the size set on imageList1 in InitializeComponent.
        /// </summary>
        Size _ImgSize = new Size(48, 52);
        Brush _SelectionBrush = new SolidBrush(Color.FromArgb(110, 0, 0, 230));
        /// <summary>
        /// Set in ListePJ_Load when the parent is an IMailCompose; the Delete key removes items
        /// only when it is true.
        /// </summary>
        bool _IMailCompose = false;

        /// <summary>
        /// Keyed by attachment Name, so the name is the identity of an attachment here: a second
        /// attachment with the same name is never stored.
        /// </summary>
        Dictionary<string, RepGestionBase.Utilitaire.IMessage.MetierMsgAttachement> _PiecesJointes = new Dictionary<string, RepGestionBase.Utilitaire.IMessage.MetierMsgAttachement>();
        /// <summary>
        /// Maps an icon id to its position in imageList1; "defaut" is registered first in the
        /// constructor, so it holds index 0, the value GetIndexForPJ returns for unknown
        /// extensions.
        /// </summary>
        Dictionary<string, int> _IconIndexes = new Dictionary<string, int>();

        #region IListePJ

        /// <summary>
        /// Taille totales des pièces jointes associées à ce message (en octets)
        /// </summary>
        public long MessageTotalSize
        {
            get { return _MessageTotalSize; }
        }

        public List<RepGestionBase.Utilitaire.IMessage.MetierMsgAttachement> GetAttachments()
        {
            // Builds a new list from the values, so callers can add to or remove from it without
            // touching the dictionary; the attachment objects themselves are shared.
            return new List<RepGestionBase.Utilitaire.IMessage.MetierMsgAttachement>(_PiecesJointes.Values);
        }

        public void ClearAttachments()
        {
            // Resets the dictionary, total and items together; the icon cache and the control's
            // Visible state are left as they are.
            _PiecesJointes = new Dictionary<string, RepGestionBase.Utilitaire.IMessage.MetierMsgAttachement>();
            _MessageTotalSize = 0;
            listView1.Items.Clear();
        }

        public void AddPieceJointe(RepGestionBase.Utilitaire.IMessage.MetierMsgAttachement pj)
        {
            // A name already present is ignored silently, leaving the total and the list
            // unchanged.
            if (!_PiecesJointes.ContainsKey(pj.Name))
            {
                _PiecesJointes.Add(pj.Name, pj);
                _MessageTotalSize += pj.Size;
                // The label drops the extension while the icon is chosen from it, for example
                // "rapport.pdf" shows "rapport" with the "pdf" icon.
                AttachmentItem item = new AttachmentItem(System.IO.Path.GetFileNameWithoutExtension(pj.Name), GetIndexForPJ(this, pj.Name), pj);
                listView1.Items.Add(item);
            }
        }

        public void AddPiecesJointes(List<RepGestionBase.Utilitaire.IMessage.MetierMsgAttachement> pjs)
        {
            foreach (RepGestionBase.Utilitaire.IMessage.MetierMsgAttachement pj in pjs)
            {
                AddPieceJointe(pj);
            }
        }
        #endregion

        public ListePJ()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates imageList1; it puts the default icon
            // at index 0 before any other icon is added.
            _LookOrCreateIndexFor("defaut");
            _TextFormater = new StringFormat();
            _TextFormater.Alignment = StringAlignment.Center;
            _TextFormater.LineAlignment = StringAlignment.Center;
            // LineLimit draws only whole lines inside the 16-pixel text box, and longer names are
            // cut with an ellipsis.
            _TextFormater.FormatFlags = StringFormatFlags.LineLimit;
            _TextFormater.Trimming = StringTrimming.EllipsisCharacter;

            this.ContextMenu = vContextMenu1;

            listView1.OwnerDraw = true;
            listView1.DrawItem += listView1_DrawItem;
            // LargeImageList is imageList1, so this sets the same 48 by 52 size the designer code
            // uses.
            listView1.LargeImageList.ImageSize = _ImgSize;
            listView1.ShowItemToolTips = true;
            listView1.MultiSelect = true;

            // The parent is not known yet in the constructor, so the IMailCompose check waits for
            // Load.
            this.Load += ListePJ_Load;
        }

        void ListePJ_Load(object sender, EventArgs e)
        {
            // Outside a compose window the Remove entry is hidden and _IMailCompose stays false,
            // so the Delete key does nothing either.
            if (!(this.Parent is IMailCompose))
            {
                vMenuItemRemove.Visible = false;
            }
            else
            {
                _IMailCompose = true;
            }
        }

        void listView1_DrawItem(object sender, DrawListViewItemEventArgs e)
        {
            // Every item comes from AddPieceJointe, so each one is an AttachmentItem carrying its
            // attachment and icon index.
            AttachmentItem it = e.Item as AttachmentItem;

            // Centres the icon horizontally, 5 pixels below the item top; for bounds X=100 and
            // Width=80 the icon starts at 100 + 40 - 24 = 116.
            Point ImagePos = new Point(e.Bounds.X + (e.Bounds.Width / 2) - (_ImgSize.Width / 2), e.Bounds.Y + 5);

            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            // A disabled list skips the background, leaving only the icon and text drawn.
            if (listView1.Enabled)
                e.DrawBackground();

            e.Graphics.DrawImageUnscaled(this.imageList1.Images[it.ImageIndex], ImagePos);
            // The text box starts just under the icon, is 16 pixels high and is inset by 5 pixels
            // on each side.
            e.Graphics.DrawString(it.Txt, it.Font, new SolidBrush(it.ForeColor), new Rectangle(e.Bounds.X + 5, ImagePos.Y + _ImgSize.Height, e.Bounds.Width - 10, 16), _TextFormater);
            if (e.Item.Selected)
            {
                // The focus rectangle is drawn first and the tinted fill over the whole bounds
                // then covers icon and text alike.
                ControlPaint.DrawFocusRectangle(e.Graphics, e.Bounds, Color.White, Color.Black);
                e.Graphics.FillRectangle(_SelectionBrush, e.Bounds);
            }
        }
        /// <summary>
        /// Static and taking an IListePJ so any implementation shares the same extension-to-icon
        /// mapping; the extension is lower-cased, so ".PDF" and ".pdf" both reach the "pdf" case,
        /// and several extensions share one icon id.
        /// </summary>
        public static int GetIndexForPJ(IListePJ source, string filename)
        {
            switch (System.IO.Path.GetExtension(filename).ToLower())
            {
                case ".html":
                case ".htm":
                case ".php":
                case ".asx":
                    return source._LookOrCreateIndexFor("html");
                case ".jpg":
                case ".jpeg":
                    return source._LookOrCreateIndexFor("jpg");
                case ".mid":
                    return source._LookOrCreateIndexFor("mid");
                case ".mov":
                    return source._LookOrCreateIndexFor("mov");
                case ".mp3":
                case ".mpeg3":
                case ".aac":
                    return source._LookOrCreateIndexFor("mp3");
                case ".mpg":
                case ".mpeg":
                    return source._LookOrCreateIndexFor("mpg");
                case ".ogg":
                    return source._LookOrCreateIndexFor("ogg");
                case ".pdf":
                    return source._LookOrCreateIndexFor("pdf");
                case ".png":
                    return source._LookOrCreateIndexFor("png");
                case ".ppt":
                    return source._LookOrCreateIndexFor("ppt");
                case ".psd":
                    return source._LookOrCreateIndexFor("psd");
                case ".ps":
                    return source._LookOrCreateIndexFor("ps");
                case ".qt":
                    return source._LookOrCreateIndexFor("qt");
                case ".ra":
                case ".rm":
                    return source._LookOrCreateIndexFor("rm");
                case ".rtf":
                    return source._LookOrCreateIndexFor("rtf");
                case ".sdd":
                    return source._LookOrCreateIndexFor("sdd");
                case ".sdw":
                    return source._LookOrCreateIndexFor("sdw");
                case ".sit":
                    return source._LookOrCreateIndexFor("sit");
                case ".sxc":
                    return source._LookOrCreateIndexFor("sxc");
                case ".sxi":
                    return source._LookOrCreateIndexFor("sxi");
                case ".sxw":
                    return source._LookOrCreateIndexFor("sxw");
                case ".tex":
                    return source._LookOrCreateIndexFor("tex");
                case ".gz":
                case ".tar":
                case ".tgz":
                case ".zip":
                    return source._LookOrCreateIndexFor("tgz");
                case ".tif":
                case ".tiff":
                    return source._LookOrCreateIndexFor("tif");
                case ".sql":
                case ".txt":
                case ".text":
                    return source._LookOrCreateIndexFor("txt");
                case ".wav":
                case ".wave":
                    return source._LookOrCreateIndexFor("wav");
                case ".xls":
                    return source._LookOrCreateIndexFor("xls");
                case ".xml":
                case ".xsd":
                    return source._LookOrCreateIndexFor("xml");
                // Unlisted extensions and names with no extension fall back to index 0, the
                // "defaut" icon loaded in the constructor.
                default: return 0;
            }
        }
        /// <summary>
        /// Returns the cached index or appends the icon resource id + "_dist"; the new index is the
        /// image count before the Add, for example a first "pdf" after "defaut" gets 1.
        /// </summary>
        public int _LookOrCreateIndexFor(string id)
        {
            if (!_IconIndexes.ContainsKey(id))
            {
                int index = this.imageList1.Images.Count;
                this.imageList1.Images.Add(LoadPack.GetImage(id + "_dist"));
                _IconIndexes.Add(id, index);
                return index;
            }
            return _IconIndexes[id];
        }

        /// <summary>
        /// Downloads in the background to the path exactly as given, with no renaming on collision,
        /// and opens the file once the job ends without error.
        /// </summary>
        public static void SaveToFile(Form Parent, RepGestionBase.Utilitaire.IMessage.MetierMsgAttachement PJ, string Filename)
        {
            Traitment t = new Traitment(LoadPack.StringFormat("Enregistrement de la pièce jointe «{0}»", PJ.Name));
            t.TraitmentProc += (Source, Stats) => norroZo.IMail.MetierMsg.DownloadAttachment(new ContexteFrontEnd(Source), PJ, Filename);
            // On error nothing is opened here and ExceptionHandled is left as received.
            t.TraitmentComplete += (Traitment Source, Exception Error, ref bool ExceptionHandled) =>
                {
                    if (Error == null)
                        ListePJ.StartFile(Filename);
                };
            t.BeginExecute(Parent);
        }
        public static void SaveToMyDocument(Form Parent, RepGestionBase.Utilitaire.IMessage.MetierMsgAttachement PJ)
        {
            // Joins the user's Personal folder and the sanitised attachment name; TrimEnd keeps
            // the separator from being doubled.
            string destFilename = Environment.GetFolderPath(Environment.SpecialFolder.Personal).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + GetAttachmentFileName(PJ.Name);
            // An existing file of that name is never overwritten: a "(n)" suffix is added instead.
            destFilename = ListePJ.GetValidWritePath(destFilename);

            Traitment t = new Traitment(LoadPack.StringFormat("Enregistrement de la pièce jointe «{0}»", PJ.Name));
            // The lambda captures destFilename, fixed before the job starts.
            t.TraitmentProc += (Source, Stats) => norroZo.IMail.MetierMsg.DownloadAttachment(new ContexteFrontEnd(Source), PJ, destFilename);
            t.TraitmentComplete += (Traitment Source, Exception Error, ref bool ExceptionHandled) =>
            {
                if (Error == null)
                    ListePJ.StartFile(destFilename);
            };
            t.BeginExecute(Parent);
        }

        /// <summary>
        /// Acts only on the first selected item: an attachment with a data source file and no
        /// NoAttachment value is opened from that file, and one with a NoAttachment value is
        /// downloaded to the Personal folder and then opened.
        /// </summary>
        private void listView1_ItemActivate(object sender, EventArgs e)
        {
            if (listView1.SelectedItems.Count > 0)
            {
                AttachmentItem item = listView1.SelectedItems[0] as AttachmentItem;
                if (item.Attachment.NoAttachment == "")
                {
                    if (item.Attachment.AttachmentDataSourceFilename != "")
                    {
                        StartFile(item.Attachment.AttachmentDataSourceFilename);
                    }
                }
                else
                {
                    SaveToMyDocument(this.FindForm(), item.Attachment);
                }
                // Redraws the activated item.
                listView1.RedrawItems(item.Index, item.Index, false);
            }
        }

        private void vMenuItemRemove_Click(object sender, EventArgs e)
        {
            // Items are gathered first because removing them from Items while enumerating
            // SelectedItems would change that collection during the loop.
            List<AttachmentItem> tmp = new List<AttachmentItem>();
            foreach (AttachmentItem item in listView1.SelectedItems)
            {
                tmp.Add(item);
                // The size is subtracted only when the key was really present, so the total stays
                // equal to the dictionary's contents.
                if (_PiecesJointes.Remove(item.Attachment.Name))
                    _MessageTotalSize -= item.Attachment.Size;
            }
            foreach (AttachmentItem item in tmp)
            {
                listView1.Items.Remove(item);
            }
            if (listView1.Items.Count == 0)
            {
                // The whole control is hidden once empty; AddPieceJointe does not show it again.
                this.Visible = false;
            }
        }

        private void listView1_KeyDown(object sender, KeyEventArgs e)
        {
            if (_IMailCompose && e.KeyCode == Keys.Delete)
            {
                // Reuses the menu handler, which does not read its arguments, so passing null is
                // enough.
                vMenuItemRemove_Click(null, null);
            }
        }

        AttachmentItem GetItemForNo(string No)
        {
            AttachmentItem result = null;
            foreach(AttachmentItem att in listView1.Items)
            {
                if (att.Attachment.NoAttachment == No)
                    return att;
            }
            return result;
        }

        /// <summary>
        /// A null name is returned unchanged; every character invalid in a file name becomes '_',
        /// for example "a:b.txt" gives "a_b.txt".
        /// </summary>
        private static string GetAttachmentFileName(string name)
        {
            if (name == null)
                return name;
            char[] invalid = Path.GetInvalidFileNameChars();
            StringBuilder sb = new StringBuilder(name.Length);
            foreach (char c in name)
                sb.Append(Array.IndexOf(invalid, c) >= 0 ? '_' : c);
            return sb.ToString();
        }

        public static void StartFile(string FilePath)
        {
            // The shell opens the path with the application associated with its extension.
            Process.Start(new ProcessStartInfo(FilePath));
        }

        /// <summary>
        /// Tries suffixes until no file exists; for C:\Docs\f.pdf already present it tries
        /// C:\Docs\f(1).pdf, then f(2).pdf, each built from the original path, so suffixes never
        /// stack.
        /// </summary>
        public static string GetValidWritePath(string ChosenPath)
        {
            int PrefixToAdd = 1;
            string result = ChosenPath;
            while (File.Exists(result))
            {
                result = Path.GetDirectoryName(ChosenPath) + @"\" + Path.GetFileNameWithoutExtension(ChosenPath) + "(" + (PrefixToAdd++).ToString() + ")" + Path.GetExtension(ChosenPath);
            }
            return result;
        }

        private void menuItemSaveAs_Click(object sender, EventArgs e)
        {
            // Stays empty when nothing is selected or the dialog is cancelled, and the job below
            // then has nothing to download.
            List<AttachmentItem> itemsToSave = new List<AttachmentItem>();

            if (listView1.SelectedItems.Count > 0)
            {
                // One item gets a SaveFileDialog that asks before overwriting and suggests the raw
                // attachment name; several items get a folder picker, where each file takes its
                // sanitised name and existing files are not renamed.
                if (listView1.SelectedItems.Count == 1)
                {
                    AttachmentItem item = listView1.SelectedItems[0] as AttachmentItem;
                    SaveFileDialog dlg = new SaveFileDialog();
                    dlg.RestoreDirectory = true;
                    dlg.CheckPathExists = true;
                    dlg.OverwritePrompt = true;
                    dlg.Title = LoadPack.Translate("Enregistrer sous...");
                    dlg.FileName = item.Attachment.Name;

                    if (dlg.ShowDialog(this.FindForm()) == DialogResult.OK)
                    {
                        AttachmentItem attachment = listView1.SelectedItems[0] as AttachmentItem;
                        // The path is stored on the item so the background lambda can read it per
                        // file.
                        attachment.ChosenPath = dlg.FileName;
                        itemsToSave.Add(attachment);
                    }
                }
                else
                {
                    FolderBrowserDialog dlg = new FolderBrowserDialog();
                    dlg.RootFolder = Environment.SpecialFolder.Desktop;

                    if (dlg.ShowDialog(this.FindForm()) == DialogResult.OK)
                    {
                        foreach (AttachmentItem a in listView1.SelectedItems)
                        {
                            a.ChosenPath = dlg.SelectedPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + GetAttachmentFileName(a.Attachment.Name);
                            itemsToSave.Add(a);
                        }
                    }
                }
            }

            Traitment traitment = new Traitment(LoadPack.Translate("Enregistrement des pièces jointes."));
            foreach (AttachmentItem a in itemsToSave)
            {
                // One progress step per file, added in the same order as the download loop, so
                // step i matches the i-th file.
                traitment.Stats.AddStep(new ProgressStep(a.Attachment.Name, "", false));
            }

            traitment.TraitmentProc += ((Source, Stats) =>
                {
                    int i = 0;
                    foreach (AttachmentItem a in itemsToSave)
                    {
                        // Switches the progress display to this file's step before its download
                        // starts.
                        Source.Stats.ChangeToStep(i, 1);
                        norroZo.IMail.MetierMsg.DownloadAttachment(new ContexteFrontEnd(Source), a.Attachment, a.ChosenPath);
                        i++;
                        Source.Stats.CurrentNbMade++;
                    }
                });
            // Unlike the single-file save methods, this job opens no file when it completes.
            traitment.BeginExecute(this.FindForm());
        }

        private void listView1_ItemDrag(object sender, ItemDragEventArgs e)
        {
            PrepareDrag();
            
        }

        private void listView1_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
        }

        private void listView1_DragEnter(object sender, DragEventArgs e)
        {
            // Any drag entering the list is reported as a copy.
            e.Effect = DragDropEffects.Copy;
        }

        /// <summary>
        /// Snapshots each selected attachment with its sanitised name, size and the current time as
        /// write time, then registers the formats with null values so they are advertised; the real
        /// data is produced when GetData is asked for them.
        /// </summary>
        void PrepareDrag()
        {
            CustomDataObject data;
            SelectedItem[] SelectedItems = new SelectedItem[listView1.SelectedItems.Count];
            int i = 0;
            foreach (AttachmentItem a in listView1.SelectedItems)
            {
                SelectedItem item = new SelectedItem();
                item.FileName = GetAttachmentFileName(a.Attachment.Name);
                item.WriteTime = DateTime.Now;
                item.FileSize = a.Attachment.Size;
                item.Attachment = a.Attachment;
                SelectedItems[i++] = item;
            }
            data = new CustomDataObject(SelectedItems);
            data.SetData(NativeMethods.CFSTR_FILEDESCRIPTORW, null);
            data.SetData(NativeMethods.CFSTR_FILECONTENTS, null);
            data.SetData(NativeMethods.CFSTR_PERFORMEDDROPEFFECT, null);

            // Runs the drag loop and returns once the drop ends or is cancelled.
            this.DoDragDrop(data, DragDropEffects.All);
        }

        /// <summary>
        /// One dragged file as described to the drop target.
        /// </summary>
        public struct SelectedItem
        {
            public string FileName;
            public DateTime WriteTime;
            public long FileSize;
            public RepGestionBase.Utilitaire.IMessage.MetierMsgAttachement Attachment;
        }

        public class NativeMethods
        {
            #region OLE Drag/Drop définitions

            /// <summary>
            /// Clipboard format names used for virtual file transfer with the shell.
            /// </summary>
            public const string CFSTR_PREFERREDDROPEFFECT = "Preferred DropEffect";
            public const string CFSTR_PERFORMEDDROPEFFECT = "Performed DropEffect";
            public const string CFSTR_FILEDESCRIPTORW = "FileGroupDescriptorW";
            public const string CFSTR_FILECONTENTS = "FileContents";

            /// <summary>
            /// Indicates that the szFileName member contains the file's CLSID.
            /// </summary>
            public const int FD_CLSID = 0x00000001;
            /// <summary>
            /// Indicates that the sizel and pointl members contain the file's size and display position respectively.
            /// </summary>
            public const int FD_SIZEPOINT = 0x00000002;
            /// <summary>
            /// Indicates that the dwFileAttributes member contains a mask of additional file attributes.
            /// </summary>
            public const int FD_ATTRIBUTES = 0x00000004;
            /// <summary>
            /// Indicates that the ftCreationTime member contains the file's creation time.
            /// </summary>
            public const int FD_CREATETIME = 0x00000008;
            /// <summary>
            /// Indicates that the ftLastAccessTime member contains the file's last access time.
            /// </summary>
            public const int FD_ACCESSTIME = 0x00000010;
            /// <summary>
            /// Indicates that the ftLastWriteTime member contains the file's last write time.
            /// </summary>
            public const int FD_WRITESTIME = 0x00000020;
            /// <summary>
            /// Indicates that the nFileSizeHigh and nFileSizeLow members contain the file's size.
            /// </summary>
            public const int FD_FILESIZE = 0x00000040;
            /// <summary>
            /// Indicates that a progress indicator should be shown while data is transferred.
            /// </summary>
            public const int FD_PROGRESSUI = 0x00004000;
            /// <summary>
            /// Indicates that the drop object should be linked to rather than copied.
            /// </summary>
            public const int FD_LINKUI = 0x00008000;

            public const int GMEM_MOVEABLE = 0x0002;
            public const int GMEM_ZEROINIT = 0x0040;
            /// <summary>
            /// GHND combines the moveable and zero-initialised allocation flags.
            /// </summary>
            public const int GHND = GMEM_MOVEABLE | GMEM_ZEROINIT;
            public const int GMEM_DDESHARE = 0x2000;

            /// <summary>
            /// HRESULT passed to ThrowExceptionForHR when a caller asks for a storage medium this
            /// object does not supply.
            /// </summary>
            public const int DV_E_TYMED = unchecked((int)0x80040069);
            #endregion OLE Drag/Drop définitions

            /// <summary>
            /// Allocates the HGLOBAL handed out in the COM GetData path.
            /// </summary>
            [DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
            public static extern IntPtr GlobalAlloc(int uFlags, int dwBytes);
            [DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
            public static extern IntPtr GlobalFree(HandleRef handle);
        }

        /// <summary>
        /// Serves drag data both through the managed GetData override and through an explicit COM
        /// IDataObject.GetData implementation.
        /// </summary>
        class CustomDataObject : DataObject, System.Runtime.InteropServices.ComTypes.IDataObject
        {
            SelectedItem[] m_SelectedItems;
            /// <summary>
            /// Index of the file the drop target asked for in its last FileContents request.
            /// </summary>
            int m_lindex;

            public CustomDataObject(SelectedItem[] selectedItems)
            {
                m_SelectedItems = selectedItems;
            }
            public override object GetData(string format, bool autoConvert)
            {
                // The descriptor is rebuilt on every request and stored with SetData, so the base
                // call below returns it.
                if (String.Compare(format, NativeMethods.CFSTR_FILEDESCRIPTORW, StringComparison.OrdinalIgnoreCase) == 0 && m_SelectedItems != null)
                {
                    //Lors du drop pour signaler le nom et la taille du fichier qui va etre transmis;
                    SetData(NativeMethods.CFSTR_FILEDESCRIPTORW, GetFileDescriptor(m_SelectedItems));
                }
                else if (String.Compare(format, NativeMethods.CFSTR_FILECONTENTS, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    SetData(NativeMethods.CFSTR_FILECONTENTS, GetFileContents(new Traitment(), m_SelectedItems, m_lindex));
                }

                // The base class returns whatever SetData stored for the format.
                return base.GetData(format, autoConvert);
            }

            /// <summary>
            /// Sequential layout follows the Win32 FILEDESCRIPTOR; the file name is a fixed
            /// 260-character buffer, so longer names are cut.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
            struct FILEDESCRIPTOR
            {
                public uint dwFlags;
                public Guid clsid;
                public Size sizel;
                public Point pointl;
                public uint dwFileAttributes;
                public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
                public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
                public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
                public uint nFileSizeHigh;
                public uint nFileSizeLow;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
                public string cFileName;
            }

            /// <summary>
            /// Writes the group descriptor layout: a 4-byte item count, then one marshalled
            /// FILEDESCRIPTOR per item in selection order.
            /// </summary>
            MemoryStream GetFileDescriptor(SelectedItem[] SelectedItems)
            {
                MemoryStream ms = new MemoryStream();
                ms.Write(BitConverter.GetBytes(SelectedItems.Length), 0, 4);

                // The struct is reused across items; every field the flags declare is set again on
                // each pass.
                FILEDESCRIPTOR fd = new FILEDESCRIPTOR();
                foreach (SelectedItem item in SelectedItems)
                {
                    fd.cFileName = item.FileName;
                    // The 64-bit values are split into high and low 32 bits, for example
                    // 5,000,000,000 bytes gives nFileSizeHigh 1 and nFileSizeLow 705,032,704.
                    long time = item.WriteTime.ToFileTimeUtc();
                    fd.ftLastWriteTime.dwHighDateTime = (int)(time >> 32);
                    fd.ftLastWriteTime.dwLowDateTime = (int)(time & uint.MaxValue);
                    fd.nFileSizeHigh = (uint)(item.FileSize >> 32);
                    fd.nFileSizeLow = (uint)(item.FileSize & uint.MaxValue);
                    // Tells the target that the write time and size fields are valid and that a
                    // progress display is wanted.
                    fd.dwFlags = NativeMethods.FD_WRITESTIME | NativeMethods.FD_FILESIZE | NativeMethods.FD_PROGRESSUI;

                    // Marshals the struct into unmanaged memory to obtain its native byte image,
                    // copies it out and frees the block straight away.
                    int size = Marshal.SizeOf(fd);
                    IntPtr fdp = Marshal.AllocHGlobal(size);
                    Marshal.StructureToPtr(fd, fdp, true);
                    byte[] buffer = new byte[size];
                    Marshal.Copy(fdp, buffer, 0, size);
                    Marshal.FreeHGlobal(fdp);

                    ms.Write(buffer, 0, buffer.Length);
                }
                return ms;
            }

            /// <summary>
            /// Storage media this object accepts; a request matching any of them is handled.
            /// </summary>
            static readonly TYMED[] ALLOWED_TYMEDS = { TYMED.TYMED_GDI, TYMED.TYMED_MFPICT, TYMED.TYMED_ENHMF, TYMED.TYMED_HGLOBAL, TYMED.TYMED_ISTREAM };
            [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
            void System.Runtime.InteropServices.ComTypes.IDataObject.GetData(ref FORMATETC formatetc, out STGMEDIUM medium)
            {
                // Records which file a FileContents request is for before the data is produced.
                if (formatetc.cfFormat == (short)DataFormats.GetFormat(NativeMethods.CFSTR_FILECONTENTS).Id)
                {
                    m_lindex = formatetc.lindex;
                }
                medium = new STGMEDIUM();
                if (GetTymedUseable(formatetc.tymed))
                {
                    if ((formatetc.tymed & TYMED.TYMED_HGLOBAL) != 0)
                    {
                        medium.tymed = TYMED.TYMED_HGLOBAL;
                        // A zero-filled one-byte moveable block is handed to GetDataHere to be
                        // filled.
                        medium.unionmember = NativeMethods.GlobalAlloc(NativeMethods.GHND | NativeMethods.GMEM_DDESHARE, 1);
                        if (medium.unionmember == IntPtr.Zero)
                        {
                            throw new OutOfMemoryException();
                        }
                        try
                        {
                            ((System.Runtime.InteropServices.ComTypes.IDataObject)this).GetDataHere(ref formatetc, ref medium);
                        }
                        catch
                        {
                            // Frees the block on failure so the handle is not left allocated, then
                            // rethrows.
                            NativeMethods.GlobalFree(new System.Runtime.InteropServices.HandleRef(medium, medium.unionmember));
                            medium.unionmember = IntPtr.Zero;
                            throw;
                        }
                    }
                    else
                    {
                        // Other accepted media are passed through to GetDataHere as requested.
                        medium.tymed = (TYMED)formatetc.tymed;
                        ((System.Runtime.InteropServices.ComTypes.IDataObject)this).GetDataHere(ref formatetc, ref medium);
                    }
                }
                else
                {
                    // No accepted medium: the HRESULT is raised as an exception, which COM interop
                    // hands back to the caller as that code.
                    Marshal.ThrowExceptionForHR(NativeMethods.DV_E_TYMED);
                }
            }

            /// <summary>
            /// TYMED is a bit mask, so one shared bit with any allowed medium is enough.
            /// </summary>
            static bool GetTymedUseable(TYMED tymed)
            {
                for (int i = 0; i < ALLOWED_TYMEDS.Length; i++)
                {
                    if ((tymed & ALLOWED_TYMEDS[i]) != 0)
                    {
                        return true;
                    }
                }
                return false;
            }

            Stream GetFileContents(ProgressTraitment Traitment, SelectedItem[] SelectedItems, int FileNumber)
            {
                if (SelectedItems != null && FileNumber < SelectedItems.Length)
                {
                    throw new NotImplementedException();
                }
                return null;
            }
        }

        #region Composant généré pas le concepteur

        private System.ComponentModel.IContainer components;
        private ListView listView1;
        private ImageList imageList1;
        private VContextMenu vContextMenu1;
        private VMenuItem menuItemSaveAs;
        private VMenuItem vMenuItemRemove;

        /// <summary>
        /// Disposes the designer container, which owns imageList1.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the list, image list and context menu, and wires activation, drag, key and menu
        /// events to the handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.listView1 = new System.Windows.Forms.ListView();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.vContextMenu1 = new VContextMenu(); ;
            this.menuItemSaveAs = new VMenuItem();
            this.vMenuItemRemove = new VMenuItem();
            this.SuspendLayout();


            this.listView1.AllowDrop = true;
            this.listView1.Dock = DockStyle.Fill;
            this.listView1.HeaderStyle = ColumnHeaderStyle.None;
            this.listView1.LargeImageList = this.imageList1;
            this.listView1.Location = new System.Drawing.Point(0, 0);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(557, 63);
            this.listView1.TabIndex = 0;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.ItemActivate += new System.EventHandler(this.listView1_ItemActivate);
            this.listView1.DragEnter += new System.Windows.Forms.DragEventHandler(this.listView1_DragEnter);
            this.listView1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listView1_KeyDown);
            this.listView1.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.listView1_ItemDrag);
            this.QueryContinueDrag += new System.Windows.Forms.QueryContinueDragEventHandler(this.listView1_QueryContinueDrag);
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imageList1.ImageSize = new System.Drawing.Size(48, 52);
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.vContextMenu1.ColorBar = System.Drawing.SystemColors.Highlight;
            this.vContextMenu1.IconMenu = null;
            this.vContextMenu1.MenuItems.AddRange(new VMenuItem[] { this.menuItemSaveAs, vMenuItemRemove});
            this.menuItemSaveAs.Image = null;
            this.menuItemSaveAs.ImageFromIconPack = null;
            this.menuItemSaveAs.Index = 0;
            this.menuItemSaveAs.OwnerDraw = true;
            this.menuItemSaveAs.Text = "Enregistrer sous...";
            this.menuItemSaveAs.Click += new System.EventHandler(this.menuItemSaveAs_Click);

            this.vMenuItemRemove.Image = null;
            this.vMenuItemRemove.ImageFromIconPack = null;
            this.vMenuItemRemove.Index = 1;
            this.vMenuItemRemove.OwnerDraw = true;
            this.vMenuItemRemove.Text = "Supprimer";
            this.vMenuItemRemove.Click += new System.EventHandler(this.vMenuItemRemove_Click);

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.listView1);
            this.Name = "ListePJ";
            this.Size = new System.Drawing.Size(557, 63);
            this.ResumeLayout(false);
        }
        #endregion
    }

}
