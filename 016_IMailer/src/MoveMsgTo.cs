using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AvForm;
using DesignProgress;
using LienSGBDM;
using LoadResources;
using MelnoBex;
using norroZo.IMail;
using TemplateObjet;

namespace IMailer
{
    /// <summary>
    /// Fenêtre de déplacement de messages : the folders PrepareBox gave (the default folders by
    /// their names, the user's own by theirs) or a new folder name; OK moves the user's copies of
    /// the message (or messages) from CurrentFolder to the folder chosen.
    /// </summary>
    public class MoveMsgTo : VForm
    {
        private readonly MetierMsg _Message;
        private readonly List<string> _NoMessages;
        private readonly ListBox _Boxes = new ListBox { Dock = DockStyle.Fill };
        private readonly VTextBox _Nouveau = new VTextBox { Dock = DockStyle.Bottom };
        private readonly VButton _OK = new VButton { Dock = DockStyle.Bottom };
        private readonly List<string> _Directories = new List<string>();

        public MoveMsgTo(MetierMsg Message)
            : this()
        {
            _Message = Message;
        }

        public MoveMsgTo(List<string> NoMessages)
            : this()
        {
            _NoMessages = NoMessages;
        }

        private MoveMsgTo()
        {
            Text = LoadPack.Translate("Déplacer vers");
            SauvePos = false;
            _Nouveau.TextInterieur = LoadPack.Translate("Nouveau dossier");
            _OK.Text = LoadPack.Translate("Déplacer");
            _OK.Click += (s, e) => Deplacer();
            _Boxes.DoubleClick += (s, e) => Deplacer();
            Controls.Add(_Boxes);
            Controls.Add(_Nouveau);
            Controls.Add(_OK);
            Size = new System.Drawing.Size(250, 300);
        }

        /// <summary>
        /// Folder the messages are in; it is not offered.
        /// </summary>
        public string CurrentFolder { get; set; } = "";

        /// <summary>
        /// Offers a folder: a default one by its name ("Boîte de réception", ...) or the user's own.
        /// </summary>
        public void PrepareBox(string Box)
        {
            string directory = Box;
            foreach (MetierMsg.DefaultBoxes box in Enum.GetValues(typeof(MetierMsg.DefaultBoxes)))
                if (Box == EnumDescription.ReturnCategory(box))
                    directory = EnumDescription.ReturnDescription(box);
            if (directory == CurrentFolder || _Directories.Contains(directory))
                return;
            _Directories.Add(directory);
            _Boxes.Items.Add(Box);
        }

        /// <summary>
        /// Folder chosen: the new name typed, else the one selected; "" for none.
        /// </summary>
        public string Destination
        {
            get
            {
                if (_Nouveau.Text.Trim() != "")
                    return _Nouveau.Text.Trim();
                return _Boxes.SelectedIndex < 0 ? "" : _Directories[_Boxes.SelectedIndex];
            }
        }

        public void Deplacer()
        {
            string destination = Destination;
            if (destination == "" || destination == CurrentFolder)
                return;
            Traitment traitment = new Traitment(LoadPack.Translate("Déplacement du(des) message(s)"));
            traitment.TraitmentProc += (Source, Stats) =>
            {
                using ContexteFrontEnd ctx = new ContexteFrontEnd((ProgressTraitment)Source);
                if (_Message != null)
                    _Message.MoveTo(ctx, destination, CurrentFolder);
                else
                    MetierMsg.MultiMove(ctx, CurrentFolder, destination, _NoMessages);
            };
            traitment.TraitmentComplete += (Traitment Source, Exception Error, ref bool ExceptionHandled) =>
            {
                if (Error == null)
                {
                    DialogResult = DialogResult.OK;
                    Close();
                }
            };
            traitment.BeginExecute(this);
        }
    }
}
