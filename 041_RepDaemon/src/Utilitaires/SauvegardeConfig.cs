using System;

namespace RepDaemon.Utilitaires
{
    /// <summary>
    /// Contenu d'une sauvegarde. AllCold is everything at rest (base and zone folders); the SAV_*
    /// names come from another version of the backup API and stand for the same parts.
    /// </summary>
    [Flags]
    public enum SauvegardeConfig
    {
        PostgreData = 1,
        Photos = 2,
        PJ = 4,
        Audit = 8,
        CloudArchive = 16,
        Logs = 32,
        AllCold = PostgreData | Photos | PJ | Audit | CloudArchive | Logs,
        SauvegardePortable = 64,
        PasDeBalance = 128,
        PasDeCaisseSync = 256,
        SAV_IGNORE_OTHERS = 512,
        SAV_ALL_INCUDING_BACKUP = AllCold,
        SAV_DSN = PostgreData,
        SAV_CATALOG = PostgreData,
        SAV_SETTINGS = PostgreData,
    }
}
