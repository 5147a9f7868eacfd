namespace ImpressionDirect.ParamIDirect
{
    /// <summary>
    /// Réglages de l'impression directe des étiquettes sur l'imprimante thermique : whether it is
    /// used instead of the sheet printing (EltronBon), the barcode kept for the labels, the
    /// offsets of each label layout in dots (0 takes the general EltronX/EltronY) and the wait
    /// after each label group or RFID copy in milliseconds (0 takes EltronDelay).
    /// </summary>
    public static class OptionIDirect
    {
        /// <summary>
        /// Les étiquettes des bons partent sur l'imprimante thermique
        /// </summary>
        public static bool EltronBon = false;

        /// <summary>
        /// Seuls les codes de type 1 (gencods) sont imprimés, beginning with EltronBonGencod when
        /// it is not empty.
        /// </summary>
        public static bool EltronBonActif = false;
        public static string EltronBonGencod = "";

        public static int EltronX = 0;
        public static int EltronY = 0;
        public static int EltronX1 = 0;
        public static int EltronY1 = 0;
        public static int EltronX5 = 0;
        public static int EltronY5 = 0;
        public static int EltronX7 = 0;
        public static int EltronY7 = 0;

        public static int EltronDelay = 0;
        public static int EltronDelay1 = 0;
        public static int EltronDelay5 = 0;
        public static int EltronDelay7 = 0;
        public static int EltronDelayo1 = 0;
        public static int EltronDelayo2 = 0;
        public static int EltronDelayo3 = 0;
    }
}
