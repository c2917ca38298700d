/*
 * Holds the POP3 mailbox connection details, a logging address, a subject filter and the SSL
 * switch. The setting service stores each property as a separate setting that can differ per
 * store.
 */
using Nop.Core.Configuration;

namespace Fendalia.Plugin.Misc.PairingPaymentsCeskaSporitelna.Infrastructure.Settings
{
    public class PaymentEmailConfirmationSettings : ISettings
    {
        public string Pop3EmailServer { get; set; }
        public int Pop3Port { get; set; }
        public string Pop3Username { get; set; }
        public string Pop3Password { get; set; }

        public string LoggingEmail { get; set; }

        public string SubjectFilter { get; set; }

        public bool UseSSL { get; set; }
    }
}
