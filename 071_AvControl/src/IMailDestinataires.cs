/*
 * Keeps recipient user names as ";"-separated text in one multiline TextBox, and every read or
 * rewrite of that text goes through Names. SetDestinatairesList stores the text and then rewrites
 * it in normalised form. AddDestinataireWithNo looks up one user name by profile number with a
 * scalar query and appends it if it is not already listed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using LienSGBDM;
using MelnoBex;
using RepGestionSQL;
using TemplateObjet;

namespace AvControl
{
    /// <summary>
    /// Recipients of an internal message: user names (profil.utilisateur) separated by ";".
    /// </summary>
    public class IMailDestinataires : VUserControl
    {
        readonly TextBox _Destinataires = new TextBox { Dock = DockStyle.Fill, Multiline = true };
        Form _Parent;

        public IMailDestinataires()
        {
            Controls.Add(_Destinataires);
        }

        /// <summary>
        /// Binds the list to its window; ReadOnly forbids editing it.
        /// </summary>
        public void Init(Form Parent, object Groupes, bool ReadOnly)
        {
            _Parent = Parent;
            _Destinataires.ReadOnly = ReadOnly;
        }

        /// <summary>
        /// Splits on ";", trims each entry and drops empty or already seen ones, keeping first
        /// occurrences in order: " a; b;;a " gives a, b. Matching is case-sensitive.
        /// </summary>
        private List<string> Names()
        {
            var names = new List<string>();
            foreach (string name in _Destinataires.Text.Split(';'))
                if (name.Trim() != "" && !names.Contains(name.Trim()))
                    names.Add(name.Trim());
            return names;
        }

        public string GetDestinatairesList()
        {
            return string.Join(";", Names());
        }

        public void SetDestinatairesList(string Destinataires)
        {
            _Destinataires.Text = Destinataires ?? "";
            // Re-reads the raw text through Names, so "x;;y; x" is stored as "x;y".
            _Destinataires.Text = GetDestinatairesList();
        }

        /// <summary>
        /// Adds the user of a profile number, read from the database.
        /// </summary>
        public void AddDestinataireWithNo(string NoProfil)
        {
            long no;
            // Does nothing without a connection list or when NoProfil is not an integer, so only
            // the parsed long is put into the query text.
            if (SGBDM.ListeConnexions == null || !long.TryParse(NoProfil, out no))
                return;
            object name = null;
            new SQLDirectReader(SGBDM.ListeConnexions, new SQLQuery(0, TypeQuery.EasyScalar, "SELECT utilisateur FROM profil WHERE no_profil = " + no))
                .OnData((reader, result) => name = result.ScalarResult)
                .Execute(new ProgressTraitment());
            // No user is added when the reader left name null.
            if (name == null)
                return;
            List<string> names = Names();
            if (!names.Contains(name.ToString()))
                names.Add(name.ToString());
            _Destinataires.Text = string.Join(";", names);
        }
    }
}
