/*
 * Wraps a provider's data reader so that row-processing code can read any column as text or as a
 * flag. GetString and GetBoolean convert the raw value that GetValue gives. Every other member is
 * handed straight to the wrapped reader: the indexers, moving between rows and result sets, and
 * closing.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Globalization;
using RepCommon;

namespace RepGestionSQL
{
    /// <summary>
    /// Lecteur de lignes remis aux traitements. It reads as the provider's reader does, except
    /// that GetString gives null for a NULL and the text of any other value (numbers in
    /// invariant form, dates as FormatSQLDateTime writes them), and GetBoolean also reads a
    /// number (0 is false).
    /// </summary>
    public class SQLDataReader : DbDataReader
    {
        /// <summary>
        /// The only state: the wrapper holds no row of its own, and each call reads the row the
        /// wrapped reader is currently on.
        /// </summary>
        private readonly DbDataReader _Reader;

        /// <summary>
        /// Internal, so only this assembly wraps readers; Reader is not checked, so a null one
        /// fails at the first call.
        /// </summary>
        internal SQLDataReader(DbDataReader Reader)
        {
            _Reader = Reader;
        }

        public override string GetString(int ordinal)
        {
            // The raw value is read first so that the choice below is made on its runtime type,
            // not on the column's declared type.
            object value = _Reader.GetValue(ordinal);
            switch (value)
            {
                case DBNull _:
                    return null;
                case string text:
                    return text;
                // Dates go through FormatSQLDateTime, so they come back in the SQL layer's own
                // text form rather than the current culture's.
                case DateTime date:
                    return StringSQL.FormatSQLDateTime(date);
                default:
                    // All other types, numbers included, are written with the invariant culture: a
                    // decimal 1.5 gives "1.5" even when the thread culture writes "1,5".
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        public override bool GetBoolean(int ordinal)
        {
            // Convert.ToBoolean accepts a bool, any number (non-zero is true) and the text "True"
            // or "False" in any case; other text, such as "1", throws FormatException.
            return Convert.ToBoolean(_Reader.GetValue(ordinal), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The indexers and GetValue give the provider's raw value, so a NULL stays DBNull.Value
        /// here, unlike in GetString.
        /// </summary>
        public override object this[int ordinal] => _Reader[ordinal];
        public override object this[string name] => _Reader[name];
        public override int Depth => _Reader.Depth;
        public override int FieldCount => _Reader.FieldCount;
        public override bool HasRows => _Reader.HasRows;
        public override bool IsClosed => _Reader.IsClosed;
        public override int RecordsAffected => _Reader.RecordsAffected;
        public override byte GetByte(int ordinal) => _Reader.GetByte(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => _Reader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override char GetChar(int ordinal) => _Reader.GetChar(ordinal);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => _Reader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override string GetDataTypeName(int ordinal) => _Reader.GetDataTypeName(ordinal);
        public override DateTime GetDateTime(int ordinal) => _Reader.GetDateTime(ordinal);
        public override decimal GetDecimal(int ordinal) => _Reader.GetDecimal(ordinal);
        public override double GetDouble(int ordinal) => _Reader.GetDouble(ordinal);
        public override IEnumerator GetEnumerator() => _Reader.GetEnumerator();
        public override Type GetFieldType(int ordinal) => _Reader.GetFieldType(ordinal);
        public override float GetFloat(int ordinal) => _Reader.GetFloat(ordinal);
        public override Guid GetGuid(int ordinal) => _Reader.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => _Reader.GetInt16(ordinal);
        public override int GetInt32(int ordinal) => _Reader.GetInt32(ordinal);
        public override long GetInt64(int ordinal) => _Reader.GetInt64(ordinal);
        public override string GetName(int ordinal) => _Reader.GetName(ordinal);
        public override int GetOrdinal(string name) => _Reader.GetOrdinal(name);
        public override object GetValue(int ordinal) => _Reader.GetValue(ordinal);
        public override int GetValues(object[] values) => _Reader.GetValues(values);
        public override bool IsDBNull(int ordinal) => _Reader.IsDBNull(ordinal);
        public override bool NextResult() => _Reader.NextResult();
        public override bool Read() => _Reader.Read();
        public override DataTable GetSchemaTable() => _Reader.GetSchemaTable();
        /// <summary>
        /// DbDataReader's Dispose goes through Close, so disposing this wrapper also closes the
        /// wrapped reader.
        /// </summary>
        public override void Close() => _Reader.Close();
    }
}
