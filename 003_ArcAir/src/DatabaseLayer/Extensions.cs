/*
 * Extension methods on SQLiteDataReader read a column by name rather than ordinal; each resolves
 * the ordinal first, and most then test for database null, returning null for nullable results or
 * throwing InvalidOperationException for non-nullable ones.
 */
using System;
using System.Data.SQLite;

namespace ArcAir.DatabaseLayer
{
    public static class Extensions
    {
        public static string GetStringOrNull(this SQLiteDataReader reader, string columnName)
        {
            var _col = reader.GetOrdinal(columnName);
            if (!reader.IsDBNull(_col))
                return reader.GetString(_col);

            return null;
        }

        public static float? GetFloatOrNull(this SQLiteDataReader reader, string columnName)
        {
            var _col = reader.GetOrdinal(columnName);
            if (!reader.IsDBNull(_col))
                return reader.GetFloat(_col);

            return null;
        }

        public static float GetFloat(this SQLiteDataReader reader, string columnName)
        {
            var _col = reader.GetOrdinal(columnName);
            // A null here throws rather than defaulting to zero, so callers must only use this on
            // columns that always hold a value.
            if (reader.IsDBNull(_col))
                throw new InvalidOperationException("Column '" + columnName + "' has null value");

            return reader.GetFloat(_col);
        }

        public static int? GetIntOrNull(this SQLiteDataReader reader, string columnName)
        {
            var _col = reader.GetOrdinal(columnName);
            // The column is read as a float and truncated toward zero by the cast, so a stored 3.7
            // yields 3 and -2.9 yields -2.
            if (!reader.IsDBNull(_col))
                return (int)reader.GetFloat(_col);

            return null;
        }

        public static uint GetUInt(this SQLiteDataReader reader, string columnName)
        {
            var _col = reader.GetOrdinal(columnName);
            if (reader.IsDBNull(_col))
                throw new InvalidOperationException("Column '" + columnName + "' has null value");

            return (uint)reader.GetInt32(_col);
        }

        public static DateTime? GetDatetimeOrNull(this SQLiteDataReader reader, string columnName)
        {
            var _col = reader.GetOrdinal(columnName);
            if (!reader.IsDBNull(_col))
                return reader.GetDateTime(_col);

            return null;
        }

        public static T GetValue<T>(this SQLiteDataReader reader, string columnName)
        {
            var _col = reader.GetOrdinal(columnName);
            // No null check here; the raw value goes through Convert.ChangeType, so the stored
            // type must be convertible to T, e.g. a stored 64-bit integer 5 becomes int 5 for
            // GetValue<int>.
            return (T)Convert.ChangeType(reader.GetValue(_col), typeof(T));
        }
    }
}
