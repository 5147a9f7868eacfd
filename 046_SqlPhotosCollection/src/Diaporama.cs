using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using LienSGBDM;
using LoadResources;
using norroZo.Utilitaire;
using RepCommon;
using RepCommon.Constantes;

namespace SqlPhotosCollection
{
    /// <summary>
    /// What the user may do with the photos of a slideshow.
    /// </summary>
    public enum DiaporamaModifiableState
    {
        /// <summary>Shown only</summary>
        NonModifiable,
        /// <summary>Photos may be added (menu or files dropped), removed and reordered</summary>
        Modifiable,
    }

    public delegate void StdDiaporamaEvent(Diaporama Source);

    /// <summary>
    /// Diaporama : shows the photos of a photo sequence (sequencephoto) one after another, every
    /// SlideTime milliseconds, each scaled to fit. When Modifiable, its menu adds, removes and
    /// reorders the photos (OrdrePhoto) and files dropped on it are added; each change is saved
    /// through the front end's database link, a new sequence (NoDiaporama 0) being created under
    /// TitleDiaporamaByDefault, and DiaporamaBinded then tells the host the sequence number.
    /// A click on the photo shows it full screen (PhotoZoomForm).
    /// </summary>
    public class Diaporama : MelnoBex.VUserControl
    {
        private readonly PictureBox _Image;
        private readonly Timer _Timer;
        private readonly ContextMenuStrip _Menu;
        private readonly ToolStripMenuItem _Ajouter, _Supprimer, _Ordre;
        private MetierSequencePhoto _Sequence;
        private List<MetierSequencePhoto.Photo> _Photos = new List<MetierSequencePhoto.Photo>();
        private int _Index;
        private long _NoDiaporama;

        /// <summary>
        /// Raised once a change has been saved, NoDiaporama giving the sequence.
        /// </summary>
        public event StdDiaporamaEvent DiaporamaBinded;

        public Diaporama()
        {
            _Image = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.CenterImage };
            _Image.Click += (s, e) => Zoom();
            _Timer = new Timer { Interval = 2000 };
            _Timer.Tick += (s, e) => Suivante();
            _Menu = new ContextMenuStrip();
            _Ajouter = new ToolStripMenuItem(LoadPack.Translate("Ajouter des photos..."), null, (s, e) => Ajouter());
            _Supprimer = new ToolStripMenuItem(LoadPack.Translate("Supprimer la photo"), null, (s, e) => Supprimer());
            _Ordre = new ToolStripMenuItem(LoadPack.Translate("Changer l'ordre des photos..."), null, (s, e) => ChangerOrdre());
            _Menu.Items.AddRange(new ToolStripItem[] { _Ajouter, _Supprimer, _Ordre });
            _Menu.Opening += (s, e) =>
            {
                bool modifiable = Modifiable == DiaporamaModifiableState.Modifiable;
                _Ajouter.Enabled = modifiable;
                _Supprimer.Enabled = _Ordre.Enabled = modifiable && _Photos.Count > 0;
            };
            _Image.ContextMenuStrip = _Menu;
            Controls.Add(_Image);
            Resize += (s, e) => Afficher();
        }

        [DefaultValue(DiaporamaModifiableState.NonModifiable)]
        public DiaporamaModifiableState Modifiable { get; set; }

        /// <summary>
        /// Largest side of a photo added, in pixels; 0 for the profile's setting.
        /// </summary>
        [DefaultValue(0)]
        public int PhotosSizeMax { get; set; }

        /// <summary>
        /// Priority of the replication of the saved changes.
        /// </summary>
        public RepPriorities RepPriorities { get; set; } = RepPriorities.SEQUENCEPHOTO;

        /// <summary>
        /// Time each photo stays, in milliseconds.
        /// </summary>
        [DefaultValue(2000)]
        public int SlideTime
        {
            get { return _Timer.Interval; }
            set { _Timer.Interval = value; }
        }

        /// <summary>
        /// Name given to a sequence this control creates.
        /// </summary>
        [DefaultValue("")]
        public string TitleDiaporamaByDefault { get; set; } = "";

        /// <summary>
        /// Photos shown, in their order.
        /// </summary>
        [Browsable(false)]
        public List<MetierSequencePhoto.Photo> Photos
        {
            get { return new List<MetierSequencePhoto.Photo>(_Photos); }
        }

        /// <summary>
        /// Number of the sequence shown; 0 for none (nothing shown, a new one is created on the
        /// first photo added). Setting it reads the sequence in the background.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public long NoDiaporama
        {
            get { return _NoDiaporama; }
            set
            {
                _NoDiaporama = value;
                if (value == 0 || Parametre.Params.DesignMode)
                {
                    Montrer(null);
                    return;
                }
                MetierSequencePhoto lue = null;
                SGBDM.Action(FindForm(), c =>
                {
                    lue = MetierSequencePhoto.LoadFromSequencePhoto(c, value);
                    // The service moves the data of a photo saved to its files: such a photo is
                    // read from its media API, as the service's own pages show it.
                    foreach (MetierSequencePhoto.Photo photo in lue.GetPhotos())
                        if (photo.Image == null)
                            photo.InjectImage(LirePhoto(c, photo.No_Photo, lue.PhotoSize));
                }, t =>
                {
                    if (_NoDiaporama == value)
                        Montrer(lue);
                });
            }
        }

        /// <summary>
        /// The photo of this number, at this size, from the media API of the service the front
        /// end is linked to (Medias.FetchPhoto).
        /// </summary>
        private static Image LirePhoto(ContexteFrontEnd Contexte, long NoPhoto, PhotoSize Taille)
        {
            var copie = new MemoryStream();
            using (var reponse = Contexte.WebAPI.Get(Contexte.ProgressTraitment, string.Format("Medias.FetchPhoto?noPhoto={0}&photoSize={1}", NoPhoto, Taille)))
            using (Stream flux = reponse.GetResponseStream())
                flux.CopyTo(copie);
            copie.Position = 0;
            return Image.FromStream(copie);
        }

        /// <summary>
        /// Shows a sequence, already read (null: none), from its first photo.
        /// </summary>
        public void Montrer(MetierSequencePhoto Sequence)
        {
            _Sequence = Sequence;
            if (Sequence != null)
            {
                Sequence.PhotosSizeMax = PhotosSizeMax;
                Sequence.SetRepPriorities(RepPriorities);
            }
            _Photos = Sequence != null ? Sequence.GetPhotos() : new List<MetierSequencePhoto.Photo>();
            _Index = 0;
            Afficher();
            _Timer.Enabled = _Photos.Count > 1 && !Parametre.Params.DesignMode;
        }

        private void Suivante()
        {
            if (_Photos.Count == 0)
                return;
            _Index = (_Index + 1) % _Photos.Count;
            Afficher();
        }

        private void Afficher()
        {
            Image avant = _Image.Image;
            _Image.Image = _Index < _Photos.Count && _Photos[_Index].Image != null && _Image.Width > 0 && _Image.Height > 0
                ? GetScaledImg(_Photos[_Index].Image, _Image.Width, _Image.Height)
                : null;
            avant?.Dispose();
        }

        private void Zoom()
        {
            if (_Index >= _Photos.Count || _Photos[_Index].Image == null)
                return;
            using (var zoom = new PhotoZoomForm(_Photos[_Index].Image))
                zoom.ShowDialog(FindForm());
        }

        private void Ajouter()
        {
            using (var dialog = new OpenFileDialog { Multiselect = true, Filter = LoadPack.Translate("Images") + "|*.jpg;*.jpeg;*.png;*.bmp;*.gif" })
            {
                if (dialog.ShowDialog(FindForm()) == DialogResult.OK)
                    AjouterFichiers(dialog.FileNames);
            }
        }

        /// <summary>
        /// Adds image files at the end of the sequence (a new one if none is shown), then saves.
        /// </summary>
        public void AjouterFichiers(string[] Fichiers)
        {
            if (_Sequence == null)
            {
                _Sequence = new MetierSequencePhoto(Parametre.CurrentUser.Params) { PhotosSizeMax = PhotosSizeMax };
                _Sequence.SetRepPriorities(RepPriorities);
                _Sequence.SetSequencePhotoNom(TitleDiaporamaByDefault);
            }
            foreach (string fichier in Fichiers)
                _Sequence.AddPhoto(fichier);
            Sauver();
        }

        private void Supprimer()
        {
            if (_Index >= _Photos.Count)
                return;
            _Sequence.DeletePhoto(_Photos[_Index].MagicRef);
            Sauver();
        }

        /// <summary>
        /// Lets the user reorder the photos (OrdrePhoto); the order chosen is saved.
        /// </summary>
        public void ChangerOrdre()
        {
            using (var ordre = new OrdrePhoto(_Photos))
            {
                if (ordre.ShowDialog(FindForm()) == DialogResult.OK)
                    Ordonner(ordre.Photos);
            }
        }

        /// <summary>
        /// Gives the photos of the sequence the order of the list, then saves.
        /// </summary>
        public void Ordonner(List<MetierSequencePhoto.Photo> Ordre)
        {
            for (int i = 0; i < Ordre.Count; i++)
                _Sequence.SetSequencePhotoPhotoPosition(Ordre[i].MagicRef, i, false);
            Sauver();
        }

        private void Sauver()
        {
            MetierSequencePhoto sequence = _Sequence;
            _Photos = sequence.GetPhotos();
            _Index = Math.Min(_Index, Math.Max(0, _Photos.Count - 1));
            Afficher();
            SGBDM.Action(FindForm(), c => sequence.Sauvegarde(c, true), t =>
            {
                _NoDiaporama = sequence.GetSequencePhotoNoSequencePhoto();
                Montrer(sequence);
                DiaporamaBinded?.Invoke(this);
            });
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);
            if (Modifiable == DiaporamaModifiableState.Modifiable && e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effect = DragDropEffects.Copy;
        }

        protected override void OnDragDrop(DragEventArgs e)
        {
            base.OnDragDrop(e);
            var fichiers = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (Modifiable == DiaporamaModifiableState.Modifiable && fichiers != null)
                AjouterFichiers(Array.FindAll(fichiers, File.Exists));
        }

        /// <summary>
        /// A copy of the image scaled to fit Largeur x Hauteur, its proportions kept: 400x300 in
        /// 200x200 gives 200x150. A null image or an empty box gives null.
        /// </summary>
        public static Image GetScaledImg(Image Img, int Largeur, int Hauteur)
        {
            if (Img == null || Largeur <= 0 || Hauteur <= 0)
                return null;
            double echelle = Math.Min((double)Largeur / Img.Width, (double)Hauteur / Img.Height);
            int w = Math.Max(1, (int)(Img.Width * echelle));
            int h = Math.Max(1, (int)(Img.Height * echelle));
            var copie = new Bitmap(w, h);
            using (Graphics g = Graphics.FromImage(copie))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(Img, 0, 0, w, h);
            }
            return copie;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _Timer.Dispose();
                _Menu.Dispose();
                _Image.Image?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
