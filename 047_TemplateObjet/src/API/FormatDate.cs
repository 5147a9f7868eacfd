/*
 * Turns loosely typed date and time strings into DateTime values and supplies calendar helpers for
 * month bounds, week starts, same-weekday dates a year apart, min/max and weekday bitmasks.
 * GetDate and newGetDate share one parsing path: a leading 's' or 'w' reads a week number;
 * otherwise separators are dropped, pieces are zero-padded to even length and the digit count
 * picks the format. GetDate lets errors propagate, while newGetDate returns null. ScriptDate
 * expands the placeholder constants against a base date. Day/month order and separators come from
 * LoadPack.CurrentCulture, while week numbering and the final parse follow the thread's current
 * culture.
 */
namespace TemplateObjet.API
{
    using LoadResources;
    using System;
    using System.Globalization;

    public static class FormatDate
    {
        /// <summary>
        /// Placeholder tokens for ScriptDate, matched case-insensitively: Day and EndDay in the day
        /// slot, Month in the month slot, Year and YearPlus1 in the year slot.
        /// </summary>
        public const string Day = "<Day>";
        public const string EndDay = "<EndDay>";
        public const string Year = "<Year>";
        public const string YearPlus1 = "<YearPlus1>";
        public const string Month = "<Month>";


        /// <summary>
        /// Indique si la chaine peut correspondre à une date
        /// </summary>
        /// <param name="pdate">date instable 28.02 correspond au 28/02/2006</param>
        /// <returns>true si aucune lettre n'est présente</returns>
        public static bool IsPossibleDate(string pdate)
        {
            // Each character is lowercased and compared with "a" under the current culture's
            // ordering; any character sorting at or after it rejects the string, and an empty
            // string returns true.
            string t = pdate;
            for (int i = 0; i < t.Length; i++)
                if (t[i].ToString().ToLower().CompareTo("a") >= 0)
                    return false;

            return true;
        }

        /// <summary>
        /// Retourne une date reconnue par la machine
        /// </summary>
        /// <param name="pdate">date instable 28.02 correspond au 28/02/2006</param>
        /// <returns></returns>
        public static DateTime GetDate(string pdate)
        {
            string[] DateFormatSplit;
            // Only the first letter of each pattern part is used later, to decide whether a
            // four-digit entry is day-month or month-day.
            DateFormatSplit = LoadPack.CurrentCulture.DateTimeFormat.ShortDatePattern.Split(LoadPack.CurrentCulture.DateTimeFormat.DateSeparator.ToCharArray(), 3);

            // At most three pieces are kept, and a third piece keeps any further separators inside
            // it.
            string[] t = pdate.Trim().Split(new char[] { ',', ' ', '/', '\\', ':', '.', ';' }, 3);
            string sDate = "";
            if (pdate.Length > 1)
                if (pdate.ToLower()[0] == 's' || pdate.ToLower()[0] == 'w')
                {
                    try
                    {
                        Int32 semaine = Convert.ToInt32(pdate.Substring(1)) - 1;
                        int week = 0;
                        DateTime Resultat = DateTime.Now;
                        // The search starts on 25 December of the previous year and moves a day at
                        // a time until the calendar reports week 1 under the current culture's
                        // rule. It then steps back to that week's first day, which can fall in the
                        // previous December.
                        DateTime Date = new DateTime(Resultat.Year - 1, 12, 25);

                        do
                        {
                            Date = Date.AddDays(1);
                            week = System.Globalization.CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(Date, CultureInfo.CurrentCulture.DateTimeFormat.CalendarWeekRule, CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek);
                        }
                        while (week != 1);

                        Date = Date.AddDays(-(((int)Date.DayOfWeek - (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek + 7) % 7));
                        Resultat = Date.AddDays(semaine * 7);

                        return Resultat;
                    }
                    catch
                    {
                        // A non-numeric week such as "sx" makes Convert.ToInt32 throw, and the
                        // exception reaches the caller.
                        throw;
                    }
                }
            for (int i = 0; i < t.Length; i++)
            {
                // Odd-length pieces get a leading zero so each contributes whole pairs: "1.2"
                // becomes "0102" and "28.02" becomes "2802"; the total length selects the case
                // below.
                if (t[i].Length % 2 == 1)
                    t[i] = "0" + t[i];

                sDate += t[i];
            }

            DateTime DateResultat;

            try
            {
                switch (sDate.Length)
                {
                    case 2: // JJ
                        {
                            // Two digits are a day of the current month and year; an out-of-range
                            // day makes the constructor throw.
                            DateTime myDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, Convert.ToByte(sDate));
                            sDate = myDate.ToShortDateString();
                        }
                        break;
                    case 4: // JJMM
                        {
                            int month = 0;
                            int day = 0;

                            // The first pattern part starting with M or D sets the order and ends
                            // the loop, and parts starting with y are skipped. With "dd/MM/yyyy",
                            // "2802" gives day 28, month 2; if no part matches, both stay 0 and
                            // the constructor throws.
                            for (int i = 0; i < DateFormatSplit.Length; i++)
                                if (DateFormatSplit[i].ToUpper()[0] == 'M')
                                {
                                    month = Convert.ToByte(sDate.Substring(0, 2));
                                    day = Convert.ToByte(sDate.Substring(2, 2));
                                    break;
                                }
                                else if (DateFormatSplit[i].ToUpper()[0] == 'D')
                                {
                                    month = Convert.ToByte(sDate.Substring(2, 2));
                                    day = Convert.ToByte(sDate.Substring(0, 2));
                                    break;
                                }

                            DateTime myDate = new DateTime(DateTime.Now.Year, month, day);
                            sDate = myDate.ToShortDateString();
                        }

                        break;
                    case 6: // JJMMAA
                        // Six and eight digits are sliced two, two and the rest, joined with
                        // LoadPack's separator, and left to the culture-aware parse below to read.
                        sDate = sDate.Substring(0, 2) + LoadPack.CurrentCulture.DateTimeFormat.DateSeparator + sDate.Substring(2, 2) + LoadPack.CurrentCulture.DateTimeFormat.DateSeparator + sDate.Substring(4, 2);
                        break;
                    case 8: // JJMMAAAA
                        sDate = sDate.Substring(0, 2) + LoadPack.CurrentCulture.DateTimeFormat.DateSeparator + sDate.Substring(2, 2) + LoadPack.CurrentCulture.DateTimeFormat.DateSeparator + sDate.Substring(4, 4);
                        break;
                }

                // Cases 2 and 4 arrive as short date strings and are re-parsed here; any other
                // length, an empty input included, is passed unchanged, and parse errors
                // propagate.
                DateResultat = Convert.ToDateTime(sDate);
            }
            catch
            {
                throw;
            }
            return DateResultat;
        }

        /// <summary>
        /// Retourne une date reconnue par la machine sans erreur
        /// </summary>
        /// <param name="pdate">date instable 28.02 correspond au 28/02/2006</param>
        /// <returns></returns>
        public static DateTime? newGetDate(string pdate)
        {
            // Follows GetDate step by step, but no exception escapes: a failed week number falls
            // through to the digit parsing, and any failure there returns null.
            string[] DateFormatSplit;
            DateFormatSplit = LoadPack.CurrentCulture.DateTimeFormat.ShortDatePattern.Split(LoadPack.CurrentCulture.DateTimeFormat.DateSeparator.ToCharArray(), 3);


            string[] t = pdate.Trim().Split(new char[] { ',', ' ', '/', '\\', ':', '.', ';' }, 3);
            string sDate = "";
            if (pdate.Length > 1)
                if (pdate.ToLower()[0] == 's' || pdate.ToLower()[0] == 'w')
                {
                    try
                    {
                        Int32 semaine = Convert.ToInt32(pdate.Substring(1)) - 1;
                        int week = 0;
                        DateTime Resultat = DateTime.Now;
                        DateTime Date = new DateTime(Resultat.Year - 1, 12, 25);

                        do
                        {
                            Date = Date.AddDays(1);
                            week = System.Globalization.CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(Date, CultureInfo.CurrentCulture.DateTimeFormat.CalendarWeekRule, CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek);
                        }
                        while (week != 1);

                        Date = Date.AddDays(-(((int)Date.DayOfWeek - (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek + 7) % 7));
                        Resultat = Date.AddDays(semaine * 7);

                        return Resultat;
                    }
                    catch
                    { }
                }
            // After a failed week branch the text is parsed as digits: "sx" is one two-character
            // piece, so case 2 runs, Convert.ToByte throws and null is returned.
            for (int i = 0; i < t.Length; i++)
            {
                if (t[i].Length % 2 == 1)
                    t[i] = "0" + t[i];

                sDate += t[i];
            }

            try
            {
                switch (sDate.Length)
                {
                    case 2: // JJ
                        {
                            DateTime myDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, Convert.ToByte(sDate));
                            sDate = myDate.ToShortDateString();
                        }
                        break;
                    case 4: // JJMM
                        {
                            int month = 0;
                            int day = 0;

                            for (int i = 0; i < DateFormatSplit.Length; i++)
                                if (DateFormatSplit[i].ToUpper()[0] == 'M')
                                {
                                    month = Convert.ToByte(sDate.Substring(0, 2));
                                    day = Convert.ToByte(sDate.Substring(2, 2));
                                    break;
                                }
                                else if (DateFormatSplit[i].ToUpper()[0] == 'D')
                                {
                                    month = Convert.ToByte(sDate.Substring(2, 2));
                                    day = Convert.ToByte(sDate.Substring(0, 2));
                                    break;
                                }

                            DateTime myDate = new DateTime(DateTime.Now.Year, month, day);
                            sDate = myDate.ToShortDateString();
                        }

                        break;
                    case 6: // JJMMAA
                        sDate = sDate.Substring(0, 2) + LoadPack.CurrentCulture.DateTimeFormat.DateSeparator + sDate.Substring(2, 2) + LoadPack.CurrentCulture.DateTimeFormat.DateSeparator + sDate.Substring(4, 2);
                        break;
                    case 8: // JJMMAAAA
                        sDate = sDate.Substring(0, 2) + LoadPack.CurrentCulture.DateTimeFormat.DateSeparator + sDate.Substring(2, 2) + LoadPack.CurrentCulture.DateTimeFormat.DateSeparator + sDate.Substring(4, 4);
                        break;
                }

                return Convert.ToDateTime(sDate);
            }
            catch
            {

            }
            return null;
        }

        /// <summary>
        /// Retourne une heure reconnue par la machine
        /// </summary>
        /// <param name="ptime">time en mode instable</param>
        /// <returns>time de resultat</returns>
        public static DateTime GetTime(string ptime)
        {
            string[] DateFormatSplit;
            DateFormatSplit = LoadPack.CurrentCulture.DateTimeFormat.ShortDatePattern.Split(LoadPack.CurrentCulture.DateTimeFormat.DateSeparator.ToCharArray(), 3);

            // The input is not trimmed, but an empty piece from a leading space adds nothing, so "
            // 9" still reads as 09:00:00.
            string[] t = ptime.Split(new char[] { ',', ' ', '/', '\\', ':', '.', ';' }, 3);
            string sTime = "";
            int i;

            for (i = 0; i < t.Length; i++)
            {
                // Pieces are zero-padded as in GetDate: "9:5" becomes "0905", read as 09:05:00
                // today.
                if (t[i].Length % 2 == 1)
                    t[i] = "0" + t[i];

                sTime += t[i];
            }

            DateTime Result;

            try
            {
                switch (sTime.Length)
                {
                    case 2: // HH
                        Result = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, Convert.ToByte(sTime), 0, 0);
                        break;
                    case 4: // HHMM
                        Result = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, Convert.ToByte(sTime.Substring(0, 2)), Convert.ToByte(sTime.Substring(2, 2)), 0);
                        break;
                    case 6: // HHMMSS
                        Result = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, Convert.ToByte(sTime.Substring(0, 2)), Convert.ToByte(sTime.Substring(2, 2)), Convert.ToByte(sTime.Substring(4, 2)));
                        break;
                    // Any other length, such as an empty string, returns the current date and
                    // time; out-of-range hours, minutes or seconds throw from the constructor
                    // instead.
                    default:
                        Result = DateTime.Now;
                        break;
                }
            }
            catch
            {
                throw;
            }
            return Result;
        }

        /// <summary>
        /// Calcule l'age à partir de la date du jour
        /// </summary>
        /// <param name="Jour"></param>
        /// <param name="Mois"></param>
        /// <param name="Annee"></param>
        /// <returns></returns>
        public static int CalculAge(int Jour, int Mois, int Annee)
        {
            // Counts full years, taking one off when the birth month is still ahead, or it is the
            // birth month and the day is still ahead. A result of 999 or more, as with a year of
            // 0, returns 0.
            int Result = DateTime.Now.Year - Annee;
            if (DateTime.Now.Month < Mois)
                Result -= 1;
            else if (DateTime.Now.Month == Mois)
                if (DateTime.Now.Day < Jour)
                    Result -= 1;
            if (Result >= 999)
                Result = 0;
            return Result;
        }

        /// <summary>
        /// Traduit un script pour les dates en date
        /// </summary>
        /// <param name="Script">script du jour piur le mois dans l'année</param>
        /// <returns>date obtenu</returns>
        public static DateTime ScriptDate(string Script)
        {
            return ScriptDate(DateTime.Now, Script);
        }

        /// <summary>
        /// Traduit un script pour les dates en date
        /// </summary>
        /// <param name="Script">script du jour piur le mois dans l'année</param>
        /// <param name="Date">date basse</param>
        /// <returns>date obtenu</returns>
        public static DateTime ScriptDate(DateTime Date, string Script)
        {
            try
            {
                // One part is a month, two are month and year, three are day, month and year; a
                // missing day becomes EndDay and a missing year Year, so "2/<YearPlus1>" is the
                // last day of February next year. Other counts or any conversion failure give
                // DateTime.MinValue.
                string[] s = Script.Split(new char[] { '/', '-', ';', ':' });

                switch (s.Length)
                {
                    case 1:
                        Script = EndDay + "/" + Script + "/" + Year;
                        goto case 3;
                    case 2:
                        Script = EndDay + "/" + s[0] + "/" + s[1];
                        goto case 3;
                    case 3:
                        // Re-splitting is needed because s still holds the original parts; the
                        // tokens contain no separator, so the rebuilt script always splits into
                        // three.
                        s = Script.Split(new char[] { '/', '-', ';', ':' });
                        if (s[1].ToLower() == Month.ToLower())
                            s[1] = Date.Month.ToString();
                        // Month and year are resolved before the day because EndDay needs both for
                        // DateTime.DaysInMonth.
                        if (s[2].ToLower() == Year.ToLower())
                            s[2] = Date.Year.ToString();
                        else if (s[2].ToLower() == YearPlus1.ToLower())
                            s[2] = (Date.Year + 1).ToString();
                        if (s[0].ToLower() == Day.ToLower())
                            s[0] = Date.Day.ToString();
                        else if (s[0].ToLower() == EndDay.ToLower())
                            s[0] = DateTime.DaysInMonth(Convert.ToInt32(s[2]), Convert.ToInt32(s[1])).ToString();

                        // ToFourDigitYear expands a two-digit year through the calendar's
                        // two-digit-year window, while four-digit years pass through; an invalid
                        // day or month ends at DateTime.MinValue.
                        return new DateTime(CultureInfo.CurrentCulture.Calendar.ToFourDigitYear(Convert.ToInt32(s[2])), Convert.ToInt32(s[1]), Convert.ToInt32(s[0]));
                }
            }
            catch { }

            return DateTime.MinValue;
        }

        /// <summary>
        /// retourne le premier jour du mois
        /// </summary>
        /// <param name="Date">date pour de qu'on pourait vouloire le premier jour du mois</param>
        /// <returns>Date résultat</returns>
        public static DateTime PremierJourDuMois(DateTime Date)
        {
            return new DateTime(Date.Year, Date.Month, 1);
        }

        /// <summary>
        /// retourne le dernier jour du mois
        /// </summary>
        /// <param name="Date">date pour de qu'on pourait vouloire le dernier jour du mois</param>
        /// <returns>Date résultat</returns>
        public static DateTime DernierJourDuMois(DateTime Date)
        {
            // First of the month, one month ahead, one day back: this gives 28, 29, 30 or 31 as
            // the month requires.
            DateTime Result = new DateTime(Date.Year, Date.Month, 1);
            Result = Result.AddMonths(1);
            Result = Result.AddDays(-1);
            return Result;
        }


        /// <summary>
        /// Debut de la semaine à partir de sa date
        /// </summary>
        /// <param name="Date">Date dans la semaine desirée</param>
        /// <returns>date de debut de semaine</returns>
        public static DateTime DebutSemaine(DateTime Date, int premierJour)
        {
            // premierJour uses DayOfWeek numbering, 0 for Sunday to 6. A weekday before it means
            // the start lies in the previous calendar week: with Monday (1), a Sunday (0) goes
            // back 6 days and a Wednesday (3) back 2.
            if ((int)Date.DayOfWeek < premierJour)
                return Date.AddDays(-((int)Date.DayOfWeek) + premierJour - 7);
            else
                return Date.AddDays(-((int)Date.DayOfWeek) + premierJour);
        }

        /// <summary>
        /// Fin de la semaine à partir de sa date
        /// </summary>
        /// <param name="Date">Date dans la semaine desirée</param>
        /// <returns>date de fin de semaine</returns>
        public static DateTime FinSemaine(DateTime Date, int premierJour)
        {
            // Returns the start of the next week, seven days after DebutSemaine, rather than the
            // last day of the current week.
            return DebutSemaine(Date, premierJour).AddDays(7);
        }

        /// <summary>
        /// Retourne la date du même jour N-1
        /// </summary>
        /// <param name="Date">date N</param>
        /// <returns>date N-1</returns>
        public static DateTime MemeJourAnn_1(DateTime Date)
        {
            // AddYears(-1) lands 365 or 366 days back, one or two weekdays earlier, and the loop
            // moves forward to the same weekday, so the result is always 364 days before Date.
            DateTime Date_1 = Date.AddYears(-1);

            do
            {
                Date_1 = Date_1.AddDays(1);
            }
            while (Date_1.DayOfWeek != Date.DayOfWeek);

            return Date_1;
        }

        /// <summary>
        /// Retourne la premiere date après Date tombant le même jour de la semaine que DateRef
        /// </summary>
        /// <param name="Date">date de départ</param>
        /// <param name="DateRef">date donnant le jour de la semaine</param>
        /// <returns>date obtenue</returns>
        public static DateTime MemeJour(DateTime Date, DateTime DateRef)
        {
            // The search starts the day after Date, so the result is 1 to 7 days later, and a full
            // week later when Date already has DateRef's weekday.
            DateTime DateR = Date;

            do
            {
                DateR = DateR.AddDays(1);
            }
            while (DateR.DayOfWeek != DateRef.DayOfWeek);

            return DateR;
        }

        /// <summary>
        /// Retourne la date du même jour N+1
        /// </summary>
        /// <param name="Date">date N</param>
        /// <returns>date N+1</returns>
        public static DateTime MemeJourAnnP1(DateTime Date)
        {
            // One year forward is 365 or 366 days, and stepping back to the same weekday always
            // ends 364 days after Date.
            DateTime Date_P1 = Date.AddYears(1);

            do
            {
                Date_P1 = Date_P1.AddDays(-1);
            }
            while (Date_P1.DayOfWeek != Date.DayOfWeek);

            return Date_P1;
        }

        /// <summary>
        /// Trouve la plus petite Date
        /// </summary>
        /// <param name="Dates">La serie de date</param>
        /// <returns>la plus petite date</returns>
        public static DateTime Min(params DateTime[] Dates)
        {
            // Starting from MaxValue means an empty list returns DateTime.MaxValue; Max likewise
            // returns MinValue for no dates.
            DateTime Minm = DateTime.MaxValue;

            foreach (DateTime d in Dates)
                if (d < Minm)
                    Minm = d;
            return Minm;
        }

        /// <summary>
        /// Trouve la plus grande Date
        /// </summary>
        /// <param name="Dates">La serie de date</param>
        /// <returns>la plus grande date</returns>
        public static DateTime Max(params DateTime[] Dates)
        {
            DateTime Maxm = DateTime.MinValue;

            foreach (DateTime d in Dates)
                if (d > Maxm)
                    Maxm = d;
            return Maxm;
        }

        /// <summary>
        /// indique si un jour x d'un mois a une certaine base
        /// </summary>
        /// <param name="Jours">base</param>
        /// <param name="Date">date à verifier</param>
        /// <returns>true jour valide</returns>
        public static bool RetourJourOk(int Jours, DateTime Date)
        {
            bool Result = false;

            // Each JourBase flag sits at bit (int)DayOfWeek. For example, Lundi | Vendredi = 2 |
            // 32 = 34 accepts a Friday, since 34 & 32 is not 0, and rejects a Sunday.
            switch (Date.DayOfWeek)
            {
                case DayOfWeek.Sunday:
                    if ((Jours & (int)JourBase.Dimanche) != 0)
                        Result = true;
                    break;
                case DayOfWeek.Monday:
                    if ((Jours & (int)JourBase.Lundi) != 0)
                        Result = true;
                    break;
                case DayOfWeek.Tuesday:
                    if ((Jours & (int)JourBase.Mardi) != 0)
                        Result = true;
                    break;
                case DayOfWeek.Wednesday:
                    if ((Jours & (int)JourBase.Mercredi) != 0)
                        Result = true;
                    break;
                case DayOfWeek.Thursday:
                    if ((Jours & (int)JourBase.Jeudi) != 0)
                        Result = true;
                    break;
                case DayOfWeek.Friday:
                    if ((Jours & (int)JourBase.Vendredi) != 0)
                        Result = true;
                    break;
                case DayOfWeek.Saturday:
                    if ((Jours & (int)JourBase.Samedi) != 0)
                        Result = true;
                    break;
            }

            return Result;
        }

        /// <summary>
        /// Associe l'extension pour fermer le temps unix en date
        /// permet d'obtenir de faire date.ToUnixTime()
        /// </summary>
        /// <param name="Date">Date</param>
        /// <returns>Temps UNIX de la date</returns>
        public static long ToUnixTime(this DateTime Date)
        {
            // The subtraction does no time-zone conversion, so a local Date yields seconds counted
            // on local time; the cast truncates fractions toward zero, and earlier dates give
            // negative values.
            return (long)(Date - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        /// <summary>
        /// Bit n stands for DayOfWeek value n, so flags combine with | into the weekday set tested
        /// by RetourJourOk.
        /// </summary>
        [Flags]
        public enum JourBase
        {
            Dimanche = (1 << 0),
            Lundi = (1 << 1),
            Mardi = (1 << 2),
            Mercredi = (1 << 3),
            Jeudi = (1 << 4),
            Vendredi = (1 << 5),
            Samedi = (1 << 6)
        }
    }
}
