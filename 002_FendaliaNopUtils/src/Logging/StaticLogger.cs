/*
 * Holds two file loggers. StaticLogger is process-wide: its folder comes from
 * ConfigureStaticLoggerForNetStandard or, through GetFolder, from the LogFolder app setting. It
 * appends each entry as one tab-separated line to log.txt in that folder. StaticLoggerHelper is an
 * instance logger that writes to a dated file and reuses the Log buffer from Logger. Both catch
 * and drop errors from the file write.
 */
using System.Configuration;
using System.Text;

namespace Fendalia.Nop.Utils.Logging
{
    public static class StaticLogger
    {
        static string? _folder;
        static string? _logFilePath;

        public static void ConfigureStaticLoggerForNetStandard(string folder)
        {
            _folder = folder;
            SetLogPath();
        }

        /// <summary>
        /// Returns the full path of log.txt, not the folder. It also sets that path, so calling it
        /// once enables writing when Configure was not used.
        /// </summary>
        public static string GetFolder()
        {
            if (string.IsNullOrEmpty(_folder))
            {
#pragma warning disable
                _folder = ConfigurationManager.AppSettings["LogFolder"];
#pragma warning restore
            }
            SetLogPath();
            return _logFilePath ?? "";
        }

        private static void SetLogPath()
        {
            // Path.Combine throws ArgumentNullException while no folder is known, and the
            // exception propagates out of Configure or GetFolder.
            _logFilePath = Path.Combine(_folder, "log.txt");
        }
        private static void AppendLine(LoggLevel loggLevel, string header, params string[] parms)
        {
            var now = DateTime.Now.ToString(DateFormatHelper.GetFormat);
            var sb = new StringBuilder($"{now} : \t{loggLevel}: \t{header}");
            foreach (var item in parms)
            {
                sb.Append($"\t {item}");
            }

            try
            {
                // Until a path is set, the empty string is used, so the write fails and the catch
                // drops the entry. Entries logged before configuration are therefore lost.
                File.AppendAllLines(_logFilePath ?? "", new[] { sb.ToString() });
            }
            catch { }
        }

        public static void LogError(string message)
        {
            AppendLine(LoggLevel.Error, "Message", message);
        }
        public static void LogInfo(string message)
        {
            AppendLine(LoggLevel.Info, "Message", message);
        }
        public static void LogSuccess(string message)
        {
            AppendLine(LoggLevel.Success, "Message", message);
        }
        public static void LogError(string keyValue, params string[] message)
        {
            AppendLine(LoggLevel.Error, keyValue, message);
        }
        public static void LogSuccess(string keyValue, params string[] message)
        {
            AppendLine(LoggLevel.Success, keyValue, message);
        }

        public static void LogInfo(string keyValue, params string[] message)
        {
            AppendLine(LoggLevel.Info, keyValue, message);
        }
    }

    public class StaticLoggerHelper : Logger
    {
        string? _Path;
        bool isFirst;

        public StaticLoggerHelper(string folder, string fileName)
        {
            InitializeLogger(folder, fileName);
        }

        public StaticLoggerHelper(string fileName = "LogFile") : this(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log"), fileName)
        { }

        private void InitializeLogger(string folder, string fileName)
        {
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            // The date prefix gives one file per calendar day for each fileName, and entries from
            // the same day share it.
            _Path = Path.Combine(folder, $@"{DateTime.Now.ToString("yyyy_MM_dd")}-{fileName}.txt");

            // Only when the file already exists, a Start separator is queued in Log and isFirst is
            // set, so that the first entry is appended behind it.
            if (File.Exists(_Path))
            {
                Log.Append("\r\n ------------------------------------------Start------------------------------------------ \r\n ");
                isFirst = true;
            }
        }

        public override void AppendLine(LoggLevel loggLevel, string header, params string[] parms)
        {
            var now = DateTime.Now.ToString(DateFormatHelper.GetFormat);
            // With an existing file, the first call writes the separator and its entry together.
            // Every later call replaces Log with a fresh builder, so each write holds only its own
            // entry.
            Log = isFirst ? Log.Append($"{now} : \t{loggLevel}: \t{header}") : new StringBuilder($"{now} : \t{loggLevel}: \t{header}");
            isFirst = false;
            foreach (var item in parms)
                Log.Append($"\t {item}");

            try
            {
                File.AppendAllLines(_Path, new[] { Log.ToString() });
            }
            catch { }
        }
    }


}
