using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Threading;
using LoadResources;

namespace DesignProgress
{
    /// <summary>
    /// classe permettant l'affichage d'un ecran d'attente dans un controle lors d'une tache de lecture / ecriture
    /// </summary>
    public class GraphicWaiter
    {
        #region variables

        private int _loadingImgMaxFrame;
        private Image _loadingImg;
        private int _loadingImgFrame;
        private System.Windows.Forms.Timer _animTimer;
        private bool _waiting;
        private string _Error;
        private string _txt = "";
        private Color _backColor = Color.White;
        private bool _ShowProgress = true;
        Control _parentCtrl;
        readonly Thread _UIThread;
        private bool _Affiche;
        
        #endregion

        #region propriétées
        public bool Waiting { get { return _waiting; } }
        public string Text { get { return _txt; } set { _txt = value; } }
        public Color BackColor { get { return _backColor; } set { _backColor = value; } }
        public bool ShowProgress { get { return _ShowProgress; } set { _ShowProgress = value; } }
        
        #endregion

        #region evenements
        public event EventHandler EvAffichageProgress;

        #endregion

        /// <summary>
        /// Constructeur _ les graphiques seront dessinés dans le control passé en paramètre </summary>
        /// <param name="ControlParent">controle dans lequel doit être affiché chaque image de progression </param>
        public GraphicWaiter(Control ControlParent)
        {
            // The thread that builds the object is taken as the UI thread. Calls from any other
            // thread are posted to the control with BeginInvoke, so the control must already have
            // its handle created.
            _UIThread = Thread.CurrentThread;
            _parentCtrl = ControlParent;
        }

        /// <summary>
        /// démarre l'affichage graphique d'attente
        /// </summary>
        public void StartWait()
        {
            _Error = null;
            if (Thread.CurrentThread != _UIThread)
            {
                // The call is asynchronous, so Waiting can still be false when StartWait returns
                // on a worker thread.
                _parentCtrl.BeginInvoke(new ThreadStart(_BeginWait));
            }
            else
            {
                _BeginWait();
            }
        }

        /// <summary>
        /// arrête l'affichage et redonne la main
        /// </summary>
        public void StopWait()
        {
            if (Thread.CurrentThread != _UIThread)
            {
                _parentCtrl.BeginInvoke(new ThreadStart(_StopWait));
            }
            else
            {
                _StopWait();
            }
        }

        /// <summary>
        /// permet d'afficher une erreur dans le controle d'affichage
        /// </summary>
        /// <param name="ErrorTxt">messaqge à afficher</param>
        public void DisplayError(string ErrorTxt)
        {
            // An empty string clears the error. A null value also clears it, because Paint only
            // checks for null.
            if (ErrorTxt == "")
            {
                _Error = null; //Pour enlever le message d'erreur et revenir a l'affichage normal
            }
            else
            {
                _Error = ErrorTxt;
            }
            if (Thread.CurrentThread != _UIThread)
            {
                _parentCtrl.BeginInvoke(new ThreadStart(_parentCtrl.Invalidate));
            }
            else
            {
                _parentCtrl.Invalidate();
            }
        }

        /// <summary>
        /// permet de forcer l'affichage en fonction du controle d'affichage et de l'image de fond passé en paramètre
        /// </summary>
        ///<param name="g">graphics sur lequel seront dessinés la ou les images de progression </param>
        ///<param name="BackColor">couleur de fond</param>
        /// <returns>retourne false si aucune image de progression est affichée, true sinon</returns>
        public bool Paint(Graphics g, Color BackColor)
        {
            //Si il y a une erreur c'est elle qu'il faut afficher_ traitement prioritaire
            if (_Error != null)
            {
                g.Clear(BackColor);//on efface tout
                Size ParentSize = _parentCtrl.ClientRectangle.Size;
                SizeF textSize = new Size(0, 0);
                StringFormat S = new StringFormat();
                S.Alignment = StringAlignment.Center;
                S.LineAlignment = StringAlignment.Center;
                S.Trimming = StringTrimming.Character;
                // The size of the waiting text is measured here, but the error text drawn below is
                // centred over the whole client area, independently of that size.
                textSize = g.MeasureString(_txt, _parentCtrl.Font, _parentCtrl.ClientRectangle.Width, S);
                if (_ShowProgress) 
                {
                    textSize.Height += 4;
                }
                g.DrawString(_Error, _parentCtrl.Font, Brushes.DarkGray, new RectangleF(0f, 0f, _parentCtrl.ClientRectangle.Width, _parentCtrl.ClientRectangle.Height), S);
                return true;
            }
            else if (_waiting && _Affiche) //Si l'ecran d'attente est lancé, on l'affiche_ avec le texte du graphicwaiter
            {
                string textToDisplay = _txt; //On recupere le texte du graphicwaiter
                // With a transparent waiter colour, the background is kept, so the image is drawn
                // over the existing content. Otherwise the background is cleared with the colour
                // given as a parameter, not with the BackColor property.
                if (_backColor != Color.Transparent)
                {
                    g.Clear(BackColor);//on efface tout
                }
                Size ParentSize = _parentCtrl.ClientRectangle.Size;
                SizeF textSize = new Size(0, 0);
                StringFormat S = new StringFormat();
                S.Alignment = StringAlignment.Center;
                S.LineAlignment = StringAlignment.Center;
                S.Trimming = StringTrimming.Character;
                if (textToDisplay != "")
                {
                    textSize = g.MeasureString(textToDisplay, _parentCtrl.Font, _parentCtrl.ClientRectangle.Width, S);
                    if (_ShowProgress)
                    {
                        textSize.Height += 4;
                    }
                }
                // The image and the text block are centred together as one unit. With a 400x300
                // client, a 32x32 image and 20 px of text (16 measured + 4), the image goes at
                // (184, 124) before the text height is added below.
                PointF _loadingImgPoint = new PointF((ParentSize.Width - _loadingImg.Width) / 2, (ParentSize.Height - _loadingImg.Height - textSize.Height) / 2F);
                if (textToDisplay != "")
                {
                    if(_ShowProgress ) // l'image est affichée , on affiche le texte au dessus de l'image
                        g.DrawString(textToDisplay, _parentCtrl.Font, Brushes.Black, new RectangleF(0f, 0f, _parentCtrl.ClientRectangle.Width, _parentCtrl.ClientRectangle.Height - _loadingImg.Height), S);
                    else // l'image n'est pas affichée : le texte est au centre
                        g.DrawString(textToDisplay, _parentCtrl.Font, Brushes.Black, new RectangleF(0f, 0f, _parentCtrl.ClientRectangle.Width, _parentCtrl.ClientRectangle.Height), S);
                }
                if (_ShowProgress)
                {
                    // Moves the image down below the text so the text, which is drawn in the area
                    // above the image height, does not overlap it.
                    _loadingImgPoint.Y += textSize.Height;
                    g.DrawImage(_loadingImg, _loadingImgPoint);
                }
                                
                return true;
            }
            return false;
        }

        void _BeginWait()
        {
            // Repeated starts are ignored while a wait is running, so the frame counter and the
            // timer are not restarted.
            if (_waiting)
            {
                return;
            }
            // The image, the frame count and the timer are created once, on the first start, and
            // reused for every later wait.
            if (_loadingImg == null)
            {
                _loadingImg = LoadPack.Images("working");
                _loadingImgMaxFrame = _loadingImg.GetFrameCount(FrameDimension.Time);
                _loadingImgFrame = 0;
                _animTimer = new System.Windows.Forms.Timer();
                _animTimer.Interval = 500;
                _animTimer.Tick += new EventHandler(_animTimer_Tick);
            }
            else
            {
                // Puts back the initial delay, because the previous wait left the interval at 50
                // ms.
                _animTimer.Interval = 500;
            }
            _waiting = true;
            _animTimer.Start();
        }

        void _StopWait()
        {
            // A stop without a running wait does nothing, and it does not repaint.
            if (!_waiting)
            {
                return;
            }
            _animTimer.Stop();
            _waiting = false;
            _Affiche = false;
            _parentCtrl.Invalidate();
        }

        private void _animTimer_Tick(object sender, EventArgs e)
        {
            // Advances the animated image one frame per tick and wraps to 0 after the last one, so
            // a 12-frame image cycles through frames 0 to 11.
            _loadingImg.SelectActiveFrame(FrameDimension.Time, _loadingImgFrame++);
            if (_loadingImgFrame >= _loadingImgMaxFrame)
            {
                _loadingImgFrame = 0;
            }
            // Raised only on the first tick of each wait, because _Affiche is reset only by
            // _StopWait.
            if (!_Affiche && EvAffichageProgress != null)
                EvAffichageProgress(this, EventArgs.Empty);
            _Affiche = true;
            _parentCtrl.Invalidate();
            // The first tick comes 500 ms after the start, and every later tick comes 50 ms apart.
            // So a task that ends within half a second never shows the waiting screen at all,
            // because _Affiche stays false and Paint draws nothing.
            _animTimer.Interval = 50;
        }
    }
}
