/*
 * Maps columns and expressions of crontab onto fields by their AutoSql expressions. Numbers are
 * cast to VARCHAR in SQL, so the keys arrive as strings.
 */
using System;
using RepGestionSQL.AutoSql;

namespace norroZo.Utilitaire
{
    /// <summary>
    /// Ligne de la table crontab, lue par AutoSqlQuery (alias of crontab written {crontab}).
    /// </summary>
    public class CronTaskDefinition
    {
        [AutoSql("{crontab}.no_crontab::VARCHAR")]
        public string No;

        [AutoSql("{crontab}.libelle")]
        public string Libelle;

        [AutoSql("{crontab}.no_profil::VARCHAR")]
        public string NoProfil;

        [AutoSql("{crontab}.no_rep_replicateur::VARCHAR")]
        public string NoReplicateur;

        [AutoSql("{crontab}.send_report_to")]
        public string SendReportTo;

        /// <summary>
        /// Joins the six schedule columns with single spaces, in the order minutes, hours, day of
        /// month, month, year, day of week. Because of how || handles NULL, one null column makes
        /// the whole Plan null.
        /// </summary>
        [AutoSql("{crontab}.minutes || ' ' || {crontab}.heures || ' ' || {crontab}.jom || ' ' || {crontab}.mois || ' ' || {crontab}.annee || ' ' || {crontab}.jos")]
        public string Plan;

        [AutoSql("{crontab}.operation")]
        public string Operation;

        [AutoSql("{crontab}.args")]
        public string Args;

        /// <summary>
        /// The only numeric field besides NextExecution; it is read as an int rather than text.
        /// </summary>
        [AutoSql("{crontab}.options")]
        public int Options;

        /// <summary>
        /// Nullable, so a task with no next run reads as null.
        /// </summary>
        [AutoSql("{crontab}.nextexecution")]
        public DateTime? NextExecution;
    }
}
