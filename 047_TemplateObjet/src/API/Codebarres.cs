/*
 * Turns a barcode into its Ean13.FormatEan encoding, or returns an empty string when the code is
 * null or "-", or the type is null, DBNull, empty or "-".
 */
namespace TemplateObjet.API
{
    using System;
    using TemplateObjet.API;

    public class Codebarres
    {
        public static string Format(string CodeBarre, object TypeCB)
        {
            if (CodeBarre == null || CodeBarre == "-")
                return "";
            if (TypeCB is DBNull || TypeCB == null)
                return "";
            if (TypeCB is string && ((string)TypeCB == "-" || (string)TypeCB == ""))
                return "";
            return Ean13.FormatEan(CodeBarre);
        }
    }
}
