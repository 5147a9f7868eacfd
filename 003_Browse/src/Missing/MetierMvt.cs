using System;
using System.Globalization;
using LoadResources;
using RepCommon;
using TemplateObjet.ParamsControl;

namespace norteRo.Metier.Mouvement
{
    public partial class MetierMvt
    {
        /// <summary>
        /// Procédure de formatage du genre d'un mouvement, from { mvtmagasin.soustype } (typeent
        /// &lt;&lt; 16 plus the low part): the kind, then the low part, a consumption's as a
        /// SousTypeRealMvt, any other's as a TypeRealMvt; (0xC0 &lt;&lt; 16) + 1 gives
        /// "Consommation - Avoir". No value gives "".
        /// </summary>
        public static string PSousType(IParamsValues UserParams, IDonneeTransform DonneeTransform, params object[] Reader)
        {
            if (Reader == null || Reader.Length == 0 || Reader[0] == null || Reader[0] is DBNull)
                return "";
            int soustype = Convert.ToInt32(Reader[0], CultureInfo.InvariantCulture);
            var type = (TypeRealMvt)(soustype >> 16);
            int bas = soustype & 0xFFFF;
            string texte = LoadPack.Translate(type.ToString());
            if (bas != 0)
                texte += " - " + LoadPack.Translate(type == TypeRealMvt.Consommation ? ((SousTypeRealMvt)bas).ToString() : ((TypeRealMvt)bas).ToString());
            return texte;
        }
    }
}
