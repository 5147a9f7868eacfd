/*
 * Holds the current user's parameter source for the whole process, starting with
 * DefaultParamsValues, which answers every lookup with a fixed value and ignores writes. The
 * static constructor fills Params first, then hooks the gift-voucher default rounding request to
 * read from Params, then tries to build ConfortParams for the local user. AppliquerParams and
 * SauveParams only raise their events, so subscribers do the actual loading and saving.
 */
using System;

namespace Parametre
{
    public static class CurrentUser
    {
        /// <summary>
        /// Gestions des paramètres de l'utilisateur courant (valeur par default c'est DefaultParamsValues)
        /// </summary>
        public static TemplateObjet.ParamsControl.IParamsValues Params;

        /// <summary>
        /// Stays null when the static constructor's try block throws, because the catch swallows
        /// the exception; callers must check for null.
        /// </summary>
        public static TemplateObjet.UtilisateurParam ConfortParams;

        public static event EventHandler EventLoad = null;
        public static event EventHandler EventSauv = null;

        public static void AppliquerParams()
        {
            if (EventLoad != null) // événement géré (théoriquement)
            {
                // The sender is a fresh object, so handlers cannot rely on the sender identifying
                // CurrentUser.
                EventLoad(new object(), EventArgs.Empty); // on génère l'événement sinon
            }
        }

        public static void SauveParams()
        {
            if (EventSauv != null) // événement géré (théoriquement)
            {
                EventSauv(new object(), EventArgs.Empty); // on génère l'événement sinon
            }
        }

        static CurrentUser()
        {
            // Set before the event subscription so the rounding handler never reads a null Params.
            Params = new DefaultParamsValues();
            ConfortParams = null;
            try
            {
                TemplateObjet.ParamsControl.TypeParametre.OptionsBonCadeaux.GetDefaultArrondiEvent += OptionsBonCadeaux_GetDefaultArrondiEvent;

                // Same string as Params.UserLocal; if this constructor throws, ConfortParams keeps
                // the null set just above.
                ConfortParams = new TemplateObjet.UtilisateurParam("localuser-none");
            }
            catch
            {
            }
        }

        private static void OptionsBonCadeaux_GetDefaultArrondiEvent(ref TemplateObjet.ParamsControl.TypeParametre.Arrondi DefaultArrondi)
        {
            // Reads CurrentUser.Params at each call, so assigning another IParamsValues to Params
            // changes the default rounding returned from then on.
            DefaultArrondi = CurrentUser.Params.LocalComportement.Arrondi;            
        }
    }

    /// <summary>
    /// Fallback implementation in which typed getters return the type's empty or minimal value:
    /// false, Color.Empty, DateTime.MinValue, zero, null or "". Setters and Sauvegarde discard
    /// their input.
    /// </summary>
    public class DefaultParamsValues : TemplateObjet.ParamsControl.IParamsValues
    {
        public DefaultParamsValues()
        { 
            // Built here with this instance as owner, so LocalComportement is set for the object's
            // whole life.
            _LocalComportement = new TemplateObjet.ParamsControl.LocalComportement(this); 
            SystemCache = new TemplateObjet.SystemCaches.CacheBase();
        }

        public System.Globalization.CultureInfo ProfilCulture
        {
            // Not stored; each read returns whatever culture LoadPack holds at that moment.
            get { return LoadResources.LoadPack.CurrentCulture; }
        }

        #region IParamsValues Membres

        public bool Drafting { get { return false; } set { } }

        public bool GetBool(string Params_Key)
        {
            return false;
        }

        public System.Drawing.Color GetColor(string Params_Key)
        {
            return System.Drawing.Color.Empty;
        }

        public DateTime GetDateTime(string Params_Key)
        {
            return DateTime.MinValue;
        }

        public decimal GetDecimal(string Params_Key)
        {
            return decimal.Zero;
        }

        public System.Drawing.Font GetFont(string Params_Key)
        {
            return null;
        }

        public int GetInt32(string Params_Key)
        {
            return 0;
        }

        public long GetInt64(string Params_Key)
        {
            return 0;
        }

        public string GetString(string Params_Key)
        {
            return "";
        }

        public object GetValue(string Params_Key)
        {
            return null;
        }
        public T Get<T>(string Params_Key)
        {
            return default(T);
        }

        public IOLicence.IOLicence Licence
        {
            get
            {
                return null;
            }
        }

        public string No_Magasin
        {
            get
            {
                return "";
            }
            set
            {
            }
        }

        public string No_Profil
        {
            get
            {
                // Fixed value; the setter below discards assignments, so it never changes.
                return "16384";
            }
            set
            {
            }
        }

        public string XmlFilter
        {
            get
            {
                return "";
            }
        }

        public string Username
        {
            get
            {
                return "";
            }
        }

        public DateTime ValidityDate
        {
            get
            {
                return DateTime.MaxValue;
            }
        }

        public void SetValue(string Params_Key, object Params_Value)
        {
        }

        public void Sauvegarde(TemplateObjet.ParamsControl.IContexteMetier IContexteMetier)
        {
        }

        #endregion

        public string FormatDecimal(decimal valeur)
        {
            // Builds the format string from TailleDecimal. For example, with TailleDecimal 2 the
            // format is "{0:n2}", so 1234.5 gives "1,234.50" under an en-US current culture.
            return String.Format("{0:n" + LocalComportement.TailleDecimal.ToString() + "}", valeur);
        }

        public string getGuid(string guid)
        {
            return "";
        }

        public void addGuid(string guid, string option)
        {
        }

        private TemplateObjet.ParamsControl.LocalComportement _LocalComportement;
        public TemplateObjet.ParamsControl.LocalComportement LocalComportement { get { return _LocalComportement; } }

        #region IParamsValues Membres

        /// <summary>
        /// Starts at DateTime.MaxValue and has no setter, so it stays there.
        /// </summary>
        private DateTime _LimitDate = DateTime.MaxValue;
        public DateTime LimitDate
        {
            get
            {
                return _LimitDate;
            }
        }

        #endregion

        #region IParamsValues Membres

        public DateTime LimitDateExercice
        {
            get { return _LimitDateExercice; }
        }
        /// <summary>
        /// Same as _LimitDate: fixed at DateTime.MaxValue for this class.
        /// </summary>
        private DateTime _LimitDateExercice = DateTime.MaxValue;

        #endregion

        #region IParamsValues Membres


        public TemplateObjet.SystemCaches.CacheBase SystemCache { get; }

        /// <summary>
        /// default of a nullable type, so this is always null.
        /// </summary>
        public IOLicence.TokenKind? ProfilToken { get => default; }
        #endregion
    }
}
