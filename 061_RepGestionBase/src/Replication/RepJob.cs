using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using NetworkLayer.Comm;
using RepCommon;
using RepCommon.Constantes;
using RepGestionBase.Replication.Utilities;
using TemplateObjet;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Opération de réplication sous la forme où elle est rangée (column instruction of the
    /// operations table) and sent to other replicators: its number, priority, sort, flags, the
    /// stores it concerns and its instructions (RInsts, their XML).
    /// </summary>
    [Serializable]
    [XmlRoot("RepJob")]
    public class RepJob : SerializableXml<RepJob>
    {
        /// <summary>
        /// D'où vient l'opération qu'on applique
        /// </summary>
        public enum OperationWay
        {
            /// <summary>
            /// Faite ici : she gets a number of this replicator
            /// </summary>
            Local = 0,
            AUTOMATIC = Local,
            /// <summary>
            /// Faite ici pour un poste de travail (transaction d'un client)
            /// </summary>
            DaemonInterposer = 1,
            /// <summary>
            /// Reçue d'un autre réplicateur qui l'a poussée ici
            /// </summary>
            Received = 2,
            /// <summary>
            /// Rapatriée d'un autre réplicateur
            /// </summary>
            Distance = 3,
            /// <summary>
            /// Relue d'un fichier d'opérations
            /// </summary>
            In = 4,
        }

        /// <summary>
        /// Names that other versions of the callers give to operation flags.
        /// </summary>
        public static class JobFlag
        {
            public const OperationFlag Canceled = OperationFlag.Canceled;
        }

        /// <summary>
        /// Names that other versions of the callers give to operation flags.
        /// </summary>
        public static class OptionRepJob
        {
            public const OperationFlag PUSH_IN_DELAYED = OperationFlag.DifferedOperations;
        }

        private string _RInsts;
        private Instructions _Instructions;

        /// <summary>
        /// Numéro de l'opération : a count shifted by ConstId.BITSSHIFT plus the NUR of the
        /// replicator that made it; 0 until it is recorded.
        /// </summary>
        [XmlAttribute]
        public ulong Id;

        /// <summary>
        /// Ordre d'arrivée dans la base d'où l'opération a été lue
        /// </summary>
        [XmlAttribute, DefaultValue(0UL)]
        public ulong OA;

        [XmlIgnore]
        public RepPriorities Priority = RepPriorities.Normal;

        [XmlIgnore]
        public OperationFlag F;

        [XmlIgnore]
        public JobTypes JobType = JobTypes.Default;

        /// <summary>
        /// NUR du réplicateur qui a fait l'opération
        /// </summary>
        [XmlAttribute]
        public long NUR;

        /// <summary>
        /// Date (UTC) de l'opération
        /// </summary>
        [XmlAttribute]
        public DateTime UT = DateTime.UtcNow;

        /// <summary>
        /// Transaction d'un poste de travail dans laquelle l'opération attend ; empty for none
        /// </summary>
        [XmlAttribute, DefaultValue("")]
        public string NomDeTransation = "";

        /// <summary>
        /// Chiffrement voulu pour l'envoi de l'opération
        /// </summary>
        [XmlIgnore]
        public VNWCrypting RS;

        /// <summary>
        /// Magasins concernés ; null or empty for all
        /// </summary>
        [XmlArray("Magasins"), XmlArrayItem("m")]
        public string[] Magasins;

        [XmlAttribute("P")]
        public int PriorityValue
        {
            get { return (int)Priority; }
            set { Priority = (RepPriorities)value; }
        }

        [XmlAttribute("Flags"), DefaultValue(0)]
        public int FlagsValue
        {
            get { return (int)F; }
            set { F = (OperationFlag)value; }
        }

        [XmlAttribute("T")]
        public int JobTypeValue
        {
            get { return (int)JobType; }
            set { JobType = (JobTypes)value; }
        }

        [XmlAttribute("RS"), DefaultValue(0)]
        public int RSValue
        {
            get { return (int)RS; }
            set { RS = (VNWCrypting)value; }
        }

        /// <summary>
        /// XML des instructions ; empty when they were purged
        /// </summary>
        [XmlElement("RInsts")]
        public string RInsts
        {
            get { return _Instructions != null ? _Instructions.ToXml() : _RInsts ?? ""; }
            set
            {
                _RInsts = value;
                _Instructions = null;
            }
        }

        [XmlIgnore]
        public Instructions Instructions
        {
            get
            {
                if (_Instructions == null)
                    _Instructions = string.IsNullOrEmpty(_RInsts) ? new Instructions() : Replication.Instructions.LoadFromXml(_RInsts);
                return _Instructions;
            }
            set { _Instructions = value; }
        }

        /// <summary>
        /// Taille des instructions, en caractères
        /// </summary>
        [XmlIgnore]
        public int InstructionSize
        {
            get { return RInsts.Length; }
        }

        public RepJob()
        {
        }

        public RepJob(Instruction Instruction)
        {
            Instructions.Add(Instruction);
        }

        public RepJob(IEnumerable<Instruction> Instructions)
        {
            this.Instructions.Add(Instructions);
        }

        /// <summary>
        /// Opération lue d'une ligne de la table operations (SELECT *): the stored XML, with the
        /// number, order, priority, sort and flags of the row.
        /// </summary>
        public RepJob(DbDataReader Row)
        {
            int column = Row.GetOrdinal("instruction");
            string xml = Row.IsDBNull(column) ? "" : Row.GetValue(column).ToString();
            if (xml != "")
            {
                RepJob stored = LoadFromXMLWithError(xml);
                NUR = stored.NUR;
                UT = stored.UT;
                NomDeTransation = stored.NomDeTransation;
                RS = stored.RS;
                Magasins = stored.Magasins;
                _RInsts = stored.RInsts;
            }
            Id = unchecked((ulong)Convert.ToInt64(Row.GetValue(Row.GetOrdinal("op_id"))));
            object oa = Row.GetValue(Row.GetOrdinal("oa"));
            OA = oa is DBNull ? 0 : unchecked((ulong)Convert.ToInt64(oa));
            Priority = (RepPriorities)Convert.ToInt32(Row.GetValue(Row.GetOrdinal("priority")));
            JobType = (JobTypes)Convert.ToInt32(Row.GetValue(Row.GetOrdinal("typeop")));
            F = (OperationFlag)Convert.ToInt32(Row.GetValue(Row.GetOrdinal("flag")));
        }

        /// <summary>
        /// Lit l'opération de ce numéro dans la table operations ; null when there is none.
        /// </summary>
        public static RepJob LoadFromBase(ProgressTraitment tt, DbConnection SqlConnection, ulong OperationId)
        {
            tt?.CancelCheck();
            var sql = new SqlText("SELECT op_id, oa, priority, typeop, flag, instruction FROM operations WHERE op_id = ");
            sql.Append(sql.Typed(OperationId));
            using (DbCommand command = sql.CreateCommand(SqlConnection))
            using (DbDataReader reader = command.ExecuteReader())
            {
                if (reader.Read())
                    return new RepJob(reader);
            }
            return null;
        }

        /// <summary>
        /// Range l'opération pour être exécutée plus tard (flag DifferedOperations), sans l'appliquer.
        /// </summary>
        public void StoreForLater(ProgressTraitment tt, RepEnvironment Environment, DbConnection SqlConnection)
        {
            F |= OperationFlag.DifferedOperations;
            Store(tt, Environment, SqlConnection, null);
        }

        /// <summary>
        /// Range l'opération en erreur (flag OF_ERROR, with the error text), pour être repassée.
        /// </summary>
        public void StoreError(ProgressTraitment tt, RepEnvironment Environment, DbConnection SqlConnection, Exception Error)
        {
            F |= OperationFlag.OF_ERROR;
            Store(tt, Environment, SqlConnection, Error == null ? "" : Error.ToString());
        }

        private void Store(ProgressTraitment tt, RepEnvironment Environment, DbConnection SqlConnection, string Error)
        {
            using (ConnectionTransaction transaction = ConnectionTransaction.Begin(SqlConnection))
            {
                var execution = new OperationExecution(tt, SqlConnection, Environment == null ? 0 : Environment.NUR, null);
                try
                {
                    Record(execution, Error);
                    transaction.Commit();
                }
                catch
                {
                    transaction.Rollback();
                    execution.Undo();
                    throw;
                }
            }
        }

        /// <summary>
        /// Enregistre l'opération dans la table operations, or updates its row: its number is given
        /// first when it has none.
        /// </summary>
        internal void Record(OperationExecution Execution, string Error)
        {
            if (Id == 0)
            {
                Id = ulong.Parse(Execution.NewId("operations"));
                NUR = Execution.NUR;
                Execution.OnUndo(() => Id = 0);
            }
            string xml = ToXml();
            var sql = new SqlText("INSERT INTO operations (op_id, priority, typeop, opsize, instruction, erreur, flag, p_nur, no_magasins) VALUES (");
            sql.Append(sql.Typed(Id)).Append(", ")
                .Append(sql.Typed((int)Priority)).Append(", ")
                .Append(sql.Typed((int)JobType)).Append(", ")
                .Append(sql.Typed(xml.Length)).Append(", ")
                .Append(sql.Typed(xml)).Append(", ")
                .Append(sql.Typed((object)Error ?? DBNull.Value)).Append(", ")
                .Append(sql.Typed((int)F)).Append(", ")
                .Append(sql.Typed((long)(Id & (ulong)ConstId.IDNUMMASK))).Append(", ")
                .Append(MagasinsArray(sql))
                .Append(") ON CONFLICT (op_id) DO UPDATE SET priority = EXCLUDED.priority, typeop = EXCLUDED.typeop, opsize = EXCLUDED.opsize, instruction = EXCLUDED.instruction, erreur = EXCLUDED.erreur, flag = EXCLUDED.flag, no_magasins = EXCLUDED.no_magasins RETURNING oa");
            object oa = Execution.Scalar(sql);
            ulong oldOA = OA;
            OA = oa == null ? 0 : unchecked((ulong)Convert.ToInt64(oa));
            Execution.OnUndo(() => OA = oldOA);
        }

        private string MagasinsArray(SqlText Sql)
        {
            long[] magasins = Magasins == null ? new long[0] : Magasins.Where(m => !string.IsNullOrEmpty(m)).Select(m => Convert.ToInt64(m)).ToArray();
            if (magasins.Length == 0)
                return "NULL";
            return Sql.Typed(magasins);
        }

        /// <summary>
        /// Écrit l'opération en XML indenté, pour être lue par quelqu'un.
        /// </summary>
        public void SaveToHumanXmlStream(TextWriter Writer)
        {
            var serializer = new XmlSerializer(typeof(RepJob));
            using (var writer = XmlWriter.Create(Writer, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true, CloseOutput = false }))
                serializer.Serialize(writer, this);
        }

        public override string ToString()
        {
            return Id == 0 ? "nouvelle opération" : "opération " + OpIdUtils.Format(Id);
        }
    }
}
