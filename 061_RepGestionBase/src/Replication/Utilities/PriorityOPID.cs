using System;
using RepCommon.Constantes;

namespace RepGestionBase.Replication.Utilities
{
    /// <summary>
    /// Numéro d'opération avec sa priorité, tel que les réplicateurs se l'échangent
    /// ("priority-opid").
    /// </summary>
    public struct PriorityOPID
    {
        public static readonly PriorityOPID Empty = new PriorityOPID();

        public RepPriorities Priority;
        public ulong OpId;

        public PriorityOPID(RepPriorities Priority, ulong OpId)
        {
            this.Priority = Priority;
            this.OpId = OpId;
        }

        /// <summary>
        /// Lit la forme écrite par ToString.
        /// </summary>
        public PriorityOPID(string Text)
        {
            string[] parts = Text.Split('-');
            if (parts.Length < 2)
                throw new ArgumentException(LoadResources.LoadPack.Translate("Paramètre inattendu !"), "Text");
            Priority = (RepPriorities)Convert.ToInt32(parts[0]);
            OpId = Convert.ToUInt64(parts[1]);
        }

        /// <summary>
        /// Forme lisible : la priorité, puis le numéro comme OpIdUtils.Format l'écrit
        /// </summary>
        public string HumanFormat()
        {
            return PriorityName(Priority) + " " + OpIdUtils.Format(OpId);
        }

        /// <summary>
        /// Nom de la file d'une priorité (the enum has several names for each value)
        /// </summary>
        private static string PriorityName(RepPriorities Priority)
        {
            switch (Priority)
            {
                case RepPriorities.Highest:
                    return "Highest";
                case RepPriorities.High:
                    return "High";
                case RepPriorities.Normal:
                    return "Normal";
                case RepPriorities.Low:
                    return "Low";
                case RepPriorities.Logs:
                    return "Logs";
                default:
                    return ((int)Priority).ToString();
            }
        }

        public override string ToString()
        {
            return (int)Priority + "-" + OpId;
        }
    }
}
