/*
 * Extension methods read typed values from an IDataRecord by column index and turn database nulls
 * into a fallback or null instead of throwing. The non-nullable readers return a fixed value: an
 * empty string, 0, Guid.Empty, a 1900 date or false. The nullable readers return null, and a few
 * of them also treat empty or unparsable text as null. HasColumn makes name-based reads possible,
 * such as GetExistingGuidOrNull, which returns null when the column is absent.
 */
using System.Data;

namespace Fendalia.Nop.Utils.Extensions
{
    public static class DataRecordExtensions
    {
        /// <summary>
        /// Scans every column name in order with an invariant, case-insensitive comparison, so "Id"
        /// matches a column "ID". A record with no fields gives false.
        /// </summary>
        public static bool HasColumn(this IDataRecord dr, string columnName)
        {
            for (int i = 0; i < dr.FieldCount; i++)
            {
                if (dr.GetName(i).Equals(columnName, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }
            return false;
        }

        public static string SafeGetString(this IDataRecord reader, int colIndex)
        {
            if (!reader.IsDBNull(colIndex))
                return reader.GetString(colIndex);
            return string.Empty;
        }

        /// <summary>
        /// Reads the value as text, so any provider type whose string form is a GUID works. DBNull,
        /// empty text and text that fails Guid.TryParse, such as "abc", all give null.
        /// </summary>
        public static Guid? SafeGetNullableGuid(this IDataRecord reader, int colIndex)
        {
            if (reader.IsDBNull(colIndex))
                return null;

            if (string.IsNullOrEmpty(reader.GetValue(colIndex).ToString()))
                return null;


            if (Guid.TryParse(reader.GetValue(colIndex).ToString(), out var result))
                return result;

            return null;
        }
        /// <summary>
        /// Unlike the nullable variant, non-empty text that is not a GUID reaches Guid.Parse, which
        /// throws FormatException. Null or empty text gives Guid.Empty.
        /// </summary>
        public static Guid SafeGetGuid(this IDataRecord reader, int colIndex)
        {
            if (!reader.IsDBNull(colIndex) && !string.IsNullOrEmpty(reader.GetValue(colIndex).ToString()))
                return Guid.Parse(reader.GetValue(colIndex).ToString()!);
            return Guid.Empty;
        }

        public static DateTime? SafeGetNullableDateTime(this IDataRecord reader, int colIndex)
        {
            if (!reader.IsDBNull(colIndex))
                return reader.GetDateTime(colIndex);
            return null;
        }

        /// <summary>
        /// A database null returns the fixed fallback built below, so a stored value equal to that
        /// fallback cannot be told apart from null.
        /// </summary>
        public static DateTime SafeGetDateTime(this IDataRecord reader, int colIndex)
        {
            if (!reader.IsDBNull(colIndex))
                return reader.GetDateTime(colIndex);
            return new DateTime(1900, 1, 1);

        }

        public static short? SafeGetNullableInt16(this IDataRecord reader, int colIndex)
        {
            if (!reader.IsDBNull(colIndex))
                return reader.GetInt16(colIndex);
            return null;
        }

        public static Int16 SafeGetInt16(this IDataRecord reader, int colIndex)
        {
            if (!reader.IsDBNull(colIndex))
                return reader.GetInt16(colIndex);
            return 0;
        }

        /// <summary>
        /// A database null gives 0. Exact numeric types are read directly, floating types go
        /// through double, integer types are converted from the boxed value, and character types
        /// are parsed with the current culture.
        /// </summary>
        public static decimal SafeGetDecimal(this IDataRecord reader, int colIndex)
        {
            if (reader.IsDBNull(colIndex))
                return 0;
            // Matching uses the provider's type name lowercased, so "DECIMAL" and "decimal" take
            // the same branch.
            var dataType = reader.GetDataTypeName(colIndex).ToLower();
            if (dataType.Equals("decimal") || dataType.Equals("numeric"))
                return reader.GetDecimal(colIndex);
            else if (dataType.Equals("double") || dataType.Equals("real") || dataType.Equals("float"))
                return Convert.ToDecimal(reader.GetDouble(colIndex));
            else if (dataType.Equals("int") || dataType.Equals("bigint") || dataType.Equals("smallint") || dataType.Equals("tinyint"))
                return Convert.ToDecimal(reader.GetValue(colIndex));
            else if (dataType.Equals("varchar") || dataType.Equals("nvarchar") || dataType.Equals("char") || dataType.Equals("text"))
            {
                // If the text does not parse, control leaves this branch and reaches the exception
                // below, so "12x" in a varchar column throws the unsupported-type message.
                if (decimal.TryParse(reader.GetString(colIndex), out var ret))
                    return ret;
            }
            // Any other type name, for example "money" or "bit", ends here.
            throw new Exception("Trying to read decimal from unsupported DB type (" + dataType + ").");
        }

        public static int? SafeGetNullableInt32(this IDataRecord reader, int colIndex)
        {
            if (!reader.IsDBNull(colIndex))
                return reader.GetInt32(colIndex);
            return null;
        }

        public static int SafeGetInt32(this IDataRecord reader, int colIndex)
        {
            if (!reader.IsDBNull(colIndex))
                return reader.GetInt32(colIndex);
            return 0;
        }

        public static long SafeGetInt64(this IDataRecord reader, int colIndex)
        {
            if (!reader.IsDBNull(colIndex))
                return reader.GetInt64(colIndex);
            return 0;
        }

        /// <summary>
        /// bool.TryParse accepts only "true" or "false" in any case, so a numeric 1 or the text
        /// "yes" gives null rather than true.
        /// </summary>
        public static Boolean? SafeNullableBoolean(this IDataRecord reader, int colIndex)
        {
            if (reader.IsDBNull(colIndex) || string.IsNullOrEmpty(reader.GetValue(colIndex).ToString()))
                return null;

            if (bool.TryParse(reader.GetValue(colIndex).ToString(), out var result))
                return result;

            return null;

        }

        /// <summary>
        /// Convert.ToBoolean accepts bool values, numbers (non-zero is true) and the strings "True"
        /// and "False". Other strings throw FormatException, while a database null gives false.
        /// </summary>
        public static Boolean SafeGetBoolean(this IDataRecord reader, int colIndex)
        {
            bool ret = false;
            if (!reader.IsDBNull(colIndex))
                ret = Convert.ToBoolean(reader.GetValue(colIndex));

            return ret;
        }

        /// <summary>
        /// Returns null when the column is missing or holds a database null. GetOrdinal is called
        /// only after HasColumn confirms the name, and GetGuid needs the column to be a real GUID
        /// type.
        /// </summary>
        public static Guid? GetExistingGuidOrNull(this IDataRecord reader, string colName)
        {
            var colIdx = -1;
            if(reader.HasColumn(colName))
            {
                colIdx = reader.GetOrdinal(colName);
            }

            if (colIdx >= 0 && !reader.IsDBNull(colIdx))
                return reader.GetGuid(colIdx);

            return null;
        }

        /// <summary>
        /// The cast expects the provider to return byte[] for the column. Any other type throws
        /// InvalidCastException.
        /// </summary>
        public static byte[]? SafeGetByteArray(this IDataRecord reader, int colIndex)
        {
            if (!reader.IsDBNull(colIndex))
                return (byte[])reader.GetValue(colIndex);
            return null;
        }
    }
}
