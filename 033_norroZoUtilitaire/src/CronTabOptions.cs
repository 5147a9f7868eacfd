using System;

namespace norroZo.Utilitaire
{
    /// <summary>
    /// Options d'une tâche automatisée (colonne crontab.options). Bit 1 was the old "report to
    /// the profile's user", replaced by send_report_to in 4.05; 128 is set on SearchUpdate rows
    /// by the 3.04 upgrade.
    /// </summary>
    [Flags]
    public enum CronTabOptions
    {
        None = 0,
        ENABLED = 2,
        SENTINELLE_ENABLED = 4,
        /// <summary>
        /// Les sessions sont prévenues du début et de la fin de la tâche (MSGCRON, MSGCRONEND).
        /// </summary>
        FLAG_MESSAGE = 8,
        Seek = 16,
        /// <summary>
        /// La date de prochaine exécution déjà fixée est gardée après l'exécution.
        /// </summary>
        CRON_NO_FORCE_CHANGED = 32,
        CRON_DONT_STORE_RESULT_AFTER_UNEXPECTED_SSERVER_CRASH = 128,
    }
}
