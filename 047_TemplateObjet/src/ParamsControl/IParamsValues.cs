using System;
using System.Drawing;
using System.Globalization;

namespace TemplateObjet.ParamsControl
{
    /// <summary>
    /// The parameter values in force for a session: a profile in a store, with its licence and
    /// its limits. Values are read by parameter key; a key with no value gives the type's empty
    /// value.
    /// </summary>
    public interface IParamsValues
    {
        /// <summary>
        /// True while the values are being edited and not yet saved.
        /// </summary>
        bool Drafting { get; set; }

        bool GetBool(string Params_Key);
        Color GetColor(string Params_Key);
        DateTime GetDateTime(string Params_Key);
        decimal GetDecimal(string Params_Key);
        Font GetFont(string Params_Key);
        int GetInt32(string Params_Key);
        long GetInt64(string Params_Key);
        string GetString(string Params_Key);
        object GetValue(string Params_Key);
        T Get<T>(string Params_Key);

        void SetValue(string Params_Key, object Params_Value);

        /// <summary>
        /// Writes the changed values through the given context.
        /// </summary>
        void Sauvegarde(IContexteMetier IContexteMetier);

        IOLicence.IOLicence Licence { get; }
        string No_Magasin { get; set; }
        string No_Profil { get; set; }

        /// <summary>
        /// Filter that restricts what the profile sees, as XML; empty for none.
        /// </summary>
        string XmlFilter { get; }

        string Username { get; }

        /// <summary>
        /// Date after which the profile may no longer connect.
        /// </summary>
        DateTime ValidityDate { get; }

        /// <summary>
        /// Date before which documents may no longer be changed.
        /// </summary>
        DateTime LimitDate { get; }

        /// <summary>
        /// Same limit for the accounting period.
        /// </summary>
        DateTime LimitDateExercice { get; }

        /// <summary>
        /// Culture in which texts, numbers and dates are shown to the profile.
        /// </summary>
        CultureInfo ProfilCulture { get; }

        LocalComportement LocalComportement { get; }

        SystemCaches.CacheBase SystemCache { get; }

        /// <summary>
        /// Kind of seat the session works as; null when none applies.
        /// </summary>
        IOLicence.TokenKind? ProfilToken { get; }
    }
}
