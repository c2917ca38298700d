/*
 * Holds one configured job: where its code is found, when it may run, and the outcome of its last
 * run. ScheduledTaskTask loads the DLL named by TaskProvider from the Plugins folder named by
 * TaskName. It builds the type name as AssemblyName plus "." plus ClassName, and passes
 * EndPointMethod as the string argument.
 */
using Nop.Core;

namespace Fendalia.Plugin.Misc.SynchroScheduledTask.Domain
{
    public class SynchronizationTask : BaseEntity
    {

        public string TaskDisplayName { get; set; }
        public string TaskName { get; set; }
        public string TaskProvider { get; set; }

        public string AssemblyName { get; set; }

        public string ClassName { get; set; }

        public string Period { get; set; }

        public DateTime StartTime { get; set; }

        public int Frequency { get; set; }

        public bool IsMondayEnabled { get; set; }

        /// <summary>
        /// Display text for IsMondayEnabled, either "Yes" or "No".
        /// </summary>
        public string IsMondaytext
        {
            get =>
                IsMondayEnabled ? "Yes" : "No";
        }
        public bool IsTuesdayEnabled { get; set; }
        public bool IsWednesdayEnabled { get; set; }
        public bool IsThursdayEnabled { get; set; }
        public bool IsFridayEnabled { get; set; }
        public bool IsSaturdayEnabled { get; set; }
        public bool IsSundayEnabled { get; set; }
        public string TaskData { get; set; }
        public bool TaskEnabled { get; set; }

        public string TaskType { get; set; }

        /// <summary>
        /// Set to true while a run of this row is in progress and cleared when it ends.
        /// LastRunResult first holds a start stamp, then the run's result text.
        /// </summary>
        public bool IsRunning { get; set; }
        public string LastRunResult { get; set; } = null!;

        /// <summary>
        /// Only the time-of-day parts are compared with the current time; the date part is ignored.
        /// </summary>
        public DateTime StartBefore { get; set; }
        public DateTime StartAfter { get; set; }

        public string EndPointMethod { get; set; }


    }
}
