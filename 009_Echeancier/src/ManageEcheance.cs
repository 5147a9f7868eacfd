/*
 * Represents one installment line of a payment schedule, stored in the ligech table, and moves it
 * between the database and memory. Both readers share the SELECT built by GetBaseQuery:
 * LoadFromNoEcheance fills the current object from a row, while GetEcheancesWithCondition creates
 * one new object per matching row. Writes are not run here: SaveEcheance and DeleteEcheance return
 * Instruction objects for a caller to execute. Each instance keeps its parent schedule, whose
 * number is written as the link column on save.
 */
using System;
using System.Text;
using LienSGBDM;
using RepGestionSQL;
using RepGestionBase.Replication;
using RepCommon;
using TemplateObjet;
using LoadResources;
using System.Collections.Generic;

namespace Echeancier
{
    public class ManageEcheance
    {
        private readonly ManageEcheancier _EcheancierParent;

        /// <summary>
        /// Row key in ligech, set only by the constructor; an empty value marks a line not yet
        /// stored and makes SaveEcheance produce an insert instead of an update.
        /// </summary>
        private readonly string _NoEcheance = "";
        public string NoEcheance { get { return _NoEcheance; } }

        private DateTime _DatePaiement = DateTime.Now;
        public DateTime DatePaiement { get { return _DatePaiement; } set { _DatePaiement = value; } }

        private string _NoTypeReglement;
        public string NoTypeReglement { get { return _NoTypeReglement; } set { _NoTypeReglement = value; } }
        public string LibTypeReglement;

        private decimal _Montant;
        public decimal Montant { get { return _Montant; } set { _Montant = value; } }

        private StatutEcheance _StatutPaiement;
        public StatutEcheance StatutPaiement { get { return _StatutPaiement; } set { _StatutPaiement = value; } }

        private decimal _Pourcentage;
        public decimal Pourcentage { get { return _Pourcentage; } set { _Pourcentage = value; } }

        public bool BModified;

        /// <summary>
        /// Serializes LoadFromNoEcheance calls on the same instance so two loads cannot interleave
        /// their field writes.
        /// </summary>
        private readonly Object _Mutex = new Object();

        public ManageEcheance(ManageEcheancier echeancier, string noEcheance)
        {
            _EcheancierParent = echeancier;
            _NoEcheance = noEcheance;
        }

        /// <summary>
        /// Column aliases (l_...) are the names both readers pass to GetOrdinal, so renaming one
        /// here means renaming it there. The condition is appended verbatim after WHERE, so callers
        /// must escape values themselves; for example "l.no_ligech = 'X'" ends the query with
        /// "WHERE l.no_ligech = 'X'".
        /// </summary>
        public static string GetBaseQuery(string condition)
        {
            StringBuilder query = new StringBuilder();

            query.Append("SELECT l.no_ligech AS l_no_ligech, l.no_regech AS l_no_regech, l.date_ech AS l_date_ech, l.somme AS l_somme, ");
            query.Append("l.flag AS l_flag, l.pourcentage AS l_pourcentage ");
            query.Append("FROM ligech AS l ");
            query.AppendFormat("WHERE {0}", condition);

            return query.ToString();
        }

        public void LoadFromNoEcheance(ProgressTraitment LoadingTraitment, ISqlConnectionsPool SqlPool, string NoEcheance)
        {
            // Null or empty numbers are rejected before any query is built.
            if ((NoEcheance == "") || (NoEcheance == null)) { throw (new ArgumentException(LoadPack.Translate("Aucune échéance n'a été précisée pour le chargement !"))); }

            lock (_Mutex)
            {
                // Doubling single quotes keeps the number inside the SQL literal; for example O'1
                // becomes 'O''1'.
                string condition = string.Format("l.no_ligech = '{0}'", NoEcheance.Replace("'", "''"));

                SQLDirectReader resa_lectureDirecte = new SQLDirectReader(SqlPool, ManageEcheance.GetBaseQuery(condition));
                resa_lectureDirecte.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                {
                    // Each row read overwrites the fields, so if several rows came back the last
                    // one remains; with no row the fields keep their previous values.
                    while (SqlDataResult.DataReader.Read())
                    {
                        // Called before each row is copied, so cancellation is checked once per
                        // row.
                        Reader.CancelCheck();

                        _DatePaiement = SqlDataResult.DataReader.GetDateTime(SqlDataResult.DataReader.GetOrdinal("l_date_ech"));
                        _Montant = SqlDataResult.DataReader.GetDecimal(SqlDataResult.DataReader.GetOrdinal("l_somme"));
                        _NoTypeReglement = SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("l_no_regech"));
                        // The flag column holds the enum's integer value; SaveEcheance writes it
                        // back with the matching int cast.
                        _StatutPaiement = (StatutEcheance)SqlDataResult.DataReader.GetInt32(SqlDataResult.DataReader.GetOrdinal("l_flag"));
                        _Pourcentage = SqlDataResult.DataReader.GetDecimal(SqlDataResult.DataReader.GetOrdinal("l_pourcentage"));
                    }
                };
                resa_lectureDirecte.Execute(LoadingTraitment);
            }
        }

        /// <summary>
        /// Reads through the global SGBDM.ListeConnexions rather than a supplied pool, and every
        /// returned line gets the same parent. The condition reaches the SQL unchanged.
        /// </summary>
        public static List<ManageEcheance> GetEcheancesWithCondition(ProgressTraitment Source, ManageEcheancier EchancierParent, string Condition)
        {
            StringBuilder query = new StringBuilder();

            query.Append(ManageEcheance.GetBaseQuery(Condition));

            List<ManageEcheance> res = new List<ManageEcheance>();
            SQLDirectReader resa_lectureDirecte = new SQLDirectReader(SGBDM.ListeConnexions, query.ToString());
            resa_lectureDirecte.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
            {
                while (SqlDataResult.DataReader.Read())
                {
                    Reader.CancelCheck();

                    ManageEcheance echeance = new ManageEcheance(EchancierParent, SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("l_no_ligech")));
                    echeance.DatePaiement = SqlDataResult.DataReader.GetDateTime(SqlDataResult.DataReader.GetOrdinal("l_date_ech"));
                    echeance.Montant = SqlDataResult.DataReader.GetDecimal(SqlDataResult.DataReader.GetOrdinal("l_somme"));
                    echeance.NoTypeReglement = SqlDataResult.DataReader.GetString(SqlDataResult.DataReader.GetOrdinal("l_no_regech"));
                    echeance.StatutPaiement = (StatutEcheance)SqlDataResult.DataReader.GetInt32(SqlDataResult.DataReader.GetOrdinal("l_flag"));
                    echeance.Pourcentage = SqlDataResult.DataReader.GetDecimal(SqlDataResult.DataReader.GetOrdinal("l_pourcentage"));

                    res.Add(echeance);
                }
            };
            resa_lectureDirecte.Execute(Source);

            // Empty when no row matches.
            return res;
        }

        /// <summary>
        /// Any etatQuarantaine other than "0", null included, blocks the line instead of deleting
        /// it: "0" gives Supprimer, "1" gives Bloquer.
        /// </summary>
        public static Instruction DeleteEcheance(string noEcheance, string etatQuarantaine)
        {
            TypeQuarantaine typeQuarantaine = TypeQuarantaine.Supprimer;

            if (etatQuarantaine != "0") { typeQuarantaine = TypeQuarantaine.Bloquer; }

            return (new InstructionQuarantaine("ligech", noEcheance, typeQuarantaine));
        }

        /// <summary>
        /// Builds the write without running it; the five data fields and the parent link are always
        /// sent, whatever BModified holds.
        /// </summary>
        public Instruction SaveEcheance()
        {
            List<Field> champs = new List<Field>();

            champs.AddRange(new Field[]
                { 
                     new Field("date_ech", _DatePaiement)
                    ,new Field("no_regech", _NoTypeReglement)
                    ,new Field("somme", _Montant)
                    ,new Field("flag", (int)_StatutPaiement)
                    ,new Field("pourcentage", _Pourcentage)
                }
            );

            // The link to the parent schedule: empty for a new schedule: the insert of the schedule fills it with its number.
            champs.Add(new Field("no_entech", _EcheancierParent.NoEcheancier));


            // An empty key means the row does not exist yet, so it is inserted; otherwise the
            // existing row with that key is updated.
            if (_NoEcheance == "")
            {
                return (new InstructionInsert("ligech", champs.ToArray()));

            }
            else
            {
                return (new InstructionUpdate("ligech", champs.ToArray(), _NoEcheance));
            }
        }

    }
}
