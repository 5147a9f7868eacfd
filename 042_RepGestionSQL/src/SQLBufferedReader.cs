/*
 * Copies a whole DbDataReader into memory when built: column names, types, type names and every
 * row's values. It then answers the DbDataReader API from that copy. Read moves _Current over the
 * stored rows, and every typed getter goes through Value, which refuses a position before the
 * first row or after the last. Only the current result set is kept: NextResult is always false and
 * Close does nothing, so the source reader is still the caller's to close.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;

namespace RepGestionSQL
{
    /// <summary>
    /// Lignes d'une requête lues d'avance : the connection is free again while they are walked,
    /// so the one who reads them can write on it. Numbers read as another numeric type convert,
    /// as the provider's reader does.
    /// </summary>
    internal class SQLBufferedReader : DbDataReader
    {
        private readonly string[] _Names;
        private readonly Type[] _Types;
        private readonly string[] _TypeNames;
        private readonly List<object[]> _Rows = new List<object[]>();
        /// <summary>
        /// It starts at -1 before the first Read, as a fresh reader does, and it stops at the row
        /// count once the rows are used up.
        /// </summary>
        private int _Current = -1;

        private SQLBufferedReader(DbDataReader Reader)
        {
            int n = Reader.FieldCount;
            _Names = new string[n];
            _Types = new Type[n];
            _TypeNames = new string[n];
            for (int i = 0; i < n; i++)
            {
                _Names[i] = Reader.GetName(i);
                _Types[i] = Reader.GetFieldType(i);
                _TypeNames[i] = Reader.GetDataTypeName(i);
            }
            // This drains the source reader to its end; later result sets are not read.
            while (Reader.Read())
            {
                var values = new object[n];
                // Values are stored as the provider gave them, so SQL NULL stays DBNull.
                Reader.GetValues(values);
                _Rows.Add(values);
            }
        }

        /// <summary>
        /// Lit toutes les lignes du lecteur.
        /// </summary>
        public static SQLBufferedReader Load(DbDataReader Reader)
        {
            return new SQLBufferedReader(Reader);
        }

        private object Value(int ordinal)
        {
            // Reading before the first Read or after Read has returned false throws here.
            if (_Current < 0 || _Current >= _Rows.Count)
                throw new InvalidOperationException("Aucune ligne courante");
            return _Rows[_Current][ordinal];
        }

        public override object GetValue(int ordinal) => Value(ordinal);
        public override object this[int ordinal] => Value(ordinal);
        public override object this[string name] => Value(GetOrdinal(name));
        public override bool IsDBNull(int ordinal) => Value(ordinal) is DBNull;
        /// <summary>
        /// Convert accepts other numeric types, so a stored long 5 read with GetInt32 gives 5. A
        /// value out of range throws OverflowException, and DBNull throws InvalidCastException.
        /// </summary>
        public override bool GetBoolean(int ordinal) => Convert.ToBoolean(Value(ordinal), CultureInfo.InvariantCulture);
        public override byte GetByte(int ordinal) => Convert.ToByte(Value(ordinal), CultureInfo.InvariantCulture);
        public override char GetChar(int ordinal) => Convert.ToChar(Value(ordinal), CultureInfo.InvariantCulture);
        public override DateTime GetDateTime(int ordinal) => Convert.ToDateTime(Value(ordinal), CultureInfo.InvariantCulture);
        public override decimal GetDecimal(int ordinal) => Convert.ToDecimal(Value(ordinal), CultureInfo.InvariantCulture);
        public override double GetDouble(int ordinal) => Convert.ToDouble(Value(ordinal), CultureInfo.InvariantCulture);
        public override float GetFloat(int ordinal) => Convert.ToSingle(Value(ordinal), CultureInfo.InvariantCulture);
        public override short GetInt16(int ordinal) => Convert.ToInt16(Value(ordinal), CultureInfo.InvariantCulture);
        public override int GetInt32(int ordinal) => Convert.ToInt32(Value(ordinal), CultureInfo.InvariantCulture);
        public override long GetInt64(int ordinal) => Convert.ToInt64(Value(ordinal), CultureInfo.InvariantCulture);
        /// <summary>
        /// String and Guid are cast, not converted, so a value stored as any other type throws
        /// InvalidCastException.
        /// </summary>
        public override string GetString(int ordinal) => (string)Value(ordinal);
        public override Guid GetGuid(int ordinal) => (Guid)Value(ordinal);

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            var bytes = (byte[])Value(ordinal);
            // A null buffer asks for the size and gets the full length back.
            if (buffer == null)
                return bytes.Length;
            // The copy is limited to length and to what is left after dataOffset, and is never
            // negative: 10 bytes read from offset 8 with length 5 copy 2.
            int n = (int)Math.Max(0, Math.Min(length, bytes.Length - dataOffset));
            Array.Copy(bytes, dataOffset, buffer, bufferOffset, n);
            return n;
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            string text = GetString(ordinal);
            if (buffer == null)
                return text.Length;
            int n = (int)Math.Max(0, Math.Min(length, text.Length - dataOffset));
            // Chars follow the same limits as GetBytes, over the string value.
            text.CopyTo((int)dataOffset, buffer, bufferOffset, n);
            return n;
        }

        public override int GetValues(object[] values)
        {
            object[] row = _Rows[_Current];
            // Only as many values are copied as both the array and the row can hold, and that
            // count is returned.
            int n = Math.Min(values.Length, row.Length);
            Array.Copy(row, values, n);
            return n;
        }

        public override string GetName(int ordinal) => _Names[ordinal];
        public override Type GetFieldType(int ordinal) => _Types[ordinal];
        public override string GetDataTypeName(int ordinal) => _TypeNames[ordinal];

        public override int GetOrdinal(string name)
        {
            // An exact match comes first, so columns "Id" and "ID" each find themselves; the
            // case-insensitive pass is used only when no exact match exists.
            for (int i = 0; i < _Names.Length; i++)
                if (_Names[i] == name)
                    return i;
            for (int i = 0; i < _Names.Length; i++)
                if (string.Equals(_Names[i], name, StringComparison.OrdinalIgnoreCase))
                    return i;
            // An unknown name throws IndexOutOfRangeException, as DbDataReader.GetOrdinal does.
            throw new IndexOutOfRangeException(name);
        }

        public override bool Read()
        {
            // The position stops at the row count, so calling Read again after the end stays
            // false. With 2 rows it goes -1→0 (true), 0→1 (true), 1→2 (false), then stays at 2.
            if (_Current < _Rows.Count)
                _Current++;
            return _Current < _Rows.Count;
        }

        public override int Depth => 0;
        public override int FieldCount => _Names.Length;
        /// <summary>
        /// This depends only on the row count, not on the current position.
        /// </summary>
        public override bool HasRows => _Rows.Count > 0;
        /// <summary>
        /// The copy never reports itself closed, because Close changes nothing.
        /// </summary>
        public override bool IsClosed => false;
        /// <summary>
        /// -1 is the value readers report for a SELECT.
        /// </summary>
        public override int RecordsAffected => -1;
        public override bool NextResult() => false;
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);
        public override DataTable GetSchemaTable() => null;
        public override void Close() { }
    }
}
