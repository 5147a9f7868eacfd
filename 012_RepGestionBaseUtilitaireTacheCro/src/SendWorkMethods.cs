using System;

namespace RepGestionBase.Utilitaire.TacheCron
{
    /// <summary>
    /// Moyens d'envoi du résultat d'une tâche ; the dialogs of several versions name the same
    /// means differently, hence the aliases.
    /// </summary>
    [Flags]
    public enum SendWorkMethods
    {
        None = 0,
        Local = 1,
        Fichier = Local,
        File = Local,
        SendFile = Local,
        FlatFile = Local,
        FTP = 2,
        Ftp = FTP,
        SendURL = FTP,
        WebServer = FTP,
        Email = 4,
        eMail = Email,
        SendEmail = Email,
        Envoi = Email,
        IntermMessage = 8,
        Cloud = 16,
    }
}
