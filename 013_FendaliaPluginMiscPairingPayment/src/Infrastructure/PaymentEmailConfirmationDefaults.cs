using Fendalia.Nop.Utils;
using System.Reflection;

namespace Fendalia.Plugin.Misc.PairingPaymentsCeskaSporitelna.Infrastructure
{
    public class PaymentEmailConfirmationDefaults
    {
        public const string PluginPath = "/Plugins/Fendalia.Plugin.Misc.PairingPaymentsCeskaSporitelna/";

        /// <summary>
        /// Built from the shared Fendalia prefix so the name sits beside other objects that use it.
        /// </summary>
        public static string ProcessedEmailCustomName => FendaliaNopDefaults.FendaliaDataObjectPrefix + "_ProcessedEmail";
        /// <summary>
        /// Taken from the running assembly name, so renaming the assembly changes it.
        /// </summary>
        public static string PluginSystemName => Assembly.GetExecutingAssembly().GetName().Name;

        /// <summary>
        /// Must match the full name of PaymentEmailConfirmationTask; install looks the task up by
        /// this string.
        /// </summary>
        public static string ScheduledTaskType => "Fendalia.Plugin.Misc.PairingPaymentsCeskaSporitelna.Infrastructure.Tasks.PaymentEmailConfirmationTask";

        /// <summary>
        /// Used to find, update and delete the mismatch template; changing it orphans the stored
        /// one.
        /// </summary>
        public const string TemplateSystemName = "EmailPayment.OrderPaymentMismatchNotification";
    }
}
