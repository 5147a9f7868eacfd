using System;
using System.Data.Common;

namespace TemplateObjet.API
{
    /// <summary>
    /// Lecture d'une colonne par son nom, as the reader reads it by position (so a SQLDataReader
    /// still gives numbers as text and NULL as null).
    /// </summary>
    public static class DataReaderExtensions
    {
        public static string GetString(this DbDataReader reader, string name)
        {
            return reader.GetString(reader.GetOrdinal(name));
        }

        public static int GetInt32(this DbDataReader reader, string name)
        {
            return reader.GetInt32(reader.GetOrdinal(name));
        }

        public static long GetInt64(this DbDataReader reader, string name)
        {
            return reader.GetInt64(reader.GetOrdinal(name));
        }

        public static DateTime GetDateTime(this DbDataReader reader, string name)
        {
            return reader.GetDateTime(reader.GetOrdinal(name));
        }

        public static object GetValue(this DbDataReader reader, string name)
        {
            return reader.GetValue(reader.GetOrdinal(name));
        }
    }
}
