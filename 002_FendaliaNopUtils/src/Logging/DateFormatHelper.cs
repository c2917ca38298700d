/*
 * Holds two timestamp formats: a compact log format and an SQL-style format with milliseconds.
 */
namespace Fendalia.Nop.Utils.Logging
{
    public static class DateFormatHelper
    {
        public static string GetFormat => "yyyyMMdd-HH:mm:ss";
        public static string GetSQLFormat => "yyyy-MM-dd HH:mm:ss.fff";
    }
}
