using System;
using System.Globalization;

namespace TemplateObjet
{
    /// <summary>
    /// Layout values that one window keeps for the user (splitter positions, collapsed groups...),
    /// stored under the window's save name in the user's comfort settings. A value is written as
    /// invariant text and read back in the type of the default value given.
    /// </summary>
    public class UserConfort
    {
        /// <summary>
        /// The user's comfort settings; null keeps nothing, every read gives its default.
        /// </summary>
        public UtilisateurParam Params { get; private set; }

        /// <summary>
        /// Save name of the window the values belong to.
        /// </summary>
        public string Owner { get; private set; }

        public UserConfort(UtilisateurParam Params, string Owner)
        {
            this.Params = Params;
            this.Owner = Owner ?? "";
        }

        /// <summary>
        /// The value kept under the key, in the type of DefaultValue; DefaultValue when none is
        /// kept or when the kept text does not read as that type. A number kept with decimals is
        /// given back as a double even when DefaultValue is a whole number.
        /// </summary>
        public object LoadParam(string Key, object DefaultValue)
        {
            if (Params == null)
                return DefaultValue;
            string text = Params.GetParam(Owner, Key, null);
            if (text == null || DefaultValue == null)
                return text ?? DefaultValue;
            try
            {
                Type type = DefaultValue.GetType();
                if (type.IsEnum)
                    return Enum.Parse(type, text);
                return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                double number;
                if ((DefaultValue is int || DefaultValue is long) && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                    return number;
                return DefaultValue;
            }
        }

        public void SauvParam(string Key, object Value)
        {
            if (Params != null)
                Params.SetParam(Owner, Key, Convert.ToString(Value, CultureInfo.InvariantCulture));
        }
    }
}
