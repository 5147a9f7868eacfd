using System;
using System.Drawing;
using System.Globalization;
using LoadResources;
using VReport.Constantes;

namespace VReport.Configuration
{
    /// <summary>
    /// An element of a report (grouping level, detail or column): its title and the kind of value
    /// it holds, which decides how a value is shown.
    /// </summary>
    public class VisualElementParameter
    {
        public string Title { get; set; }

        public ElementFieldType Type { get; set; }

        public VisualElementParameter(string Title, ElementFieldType Type)
        {
            this.Title = Title ?? "";
            this.Type = Type;
        }

        /// <summary>
        /// The value as shown to the user, in the user's culture: amounts and ratios with their
        /// decimals, dates by their period, images as nothing. Null gives an empty text.
        /// </summary>
        public FormatedValue Format(object Data)
        {
            CultureInfo c = LoadPack.CurrentCulture;
            if (Data == null || Data is DBNull)
                return new FormatedValue("", StringAlignment.Near);
            switch (Type)
            {
                case ElementFieldType.Money:
                case ElementFieldType.UnitPrice:
                case ElementFieldType.Decimal:
                    return Number(string.Format(c, "{0:n2}", Convert.ToDecimal(Data, c)));
                case ElementFieldType.Multiplic:
                    return Number(string.Format(c, "{0:n4}", Convert.ToDecimal(Data, c)));
                case ElementFieldType.Quantity:
                    return Number(string.Format(c, "{0:#,0.###}", Convert.ToDecimal(Data, c)));
                case ElementFieldType.Percentage:
                    return Number(string.Format(c, "{0:n2} %", Convert.ToDecimal(Data, c) * 100));
                case ElementFieldType.Bool:
                    return new FormatedValue(LoadPack.Translate(Convert.ToBoolean(Data, c) ? "Oui" : "Non"), StringAlignment.Center);
                case ElementFieldType.Image:
                case ElementFieldType.RefPhoto:
                    return new FormatedValue("", StringAlignment.Near);
            }
            if (Data is DateTime)
            {
                DateTime d = (DateTime)Data;
                switch (Type)
                {
                    case ElementFieldType.Date:
                        return new FormatedValue(d.ToString("d", c), StringAlignment.Near);
                    case ElementFieldType.Heure:
                        return new FormatedValue(d.ToString("t", c), StringAlignment.Near);
                    case ElementFieldType.Semaine:
                        return new FormatedValue(LoadPack.StringFormat("S{0:00} {1}", c.Calendar.GetWeekOfYear(d, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday), d.Year), StringAlignment.Near);
                    case ElementFieldType.Quinzaine:
                        return new FormatedValue(LoadPack.StringFormat("Q{0} {1}", d.Day <= 15 ? 1 : 2, d.ToString("MMMM yyyy", c)), StringAlignment.Near);
                    case ElementFieldType.Mois:
                        return new FormatedValue(d.ToString("MMMM yyyy", c), StringAlignment.Near);
                    case ElementFieldType.Trimestre:
                        return new FormatedValue(LoadPack.StringFormat("T{0} {1}", (d.Month + 2) / 3, d.Year), StringAlignment.Near);
                }
            }
            return new FormatedValue(Convert.ToString(Data, c), StringAlignment.Near);
        }

        static FormatedValue Number(string text)
        {
            return new FormatedValue(text, StringAlignment.Far);
        }
    }
}
