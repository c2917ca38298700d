/*
 * Form model for the configuration page. Each setting has an _OverrideForStore flag, which the
 * controller fills when a single store is in scope and reads to decide whether to save or delete
 * the store-specific value. ActiveStoreScopeConfiguration carries the scope id, with 0 meaning all
 * stores.
 */
using Nop.Web.Framework.Models;

namespace Fendalia.Plugin.Misc.PairingPaymentsCeskaSporitelna.Presentation.Models
{
    public record ConfigurationModel : BaseNopModel
    {
        public int ActiveStoreScopeConfiguration { get; set; }

        public string Pop3EmailServer { get; set; }
        public bool Pop3EmailServer_OverrideForStore { get; set; }

        public int Pop3Port { get; set; }
        public bool Pop3Port_OverrideForStore { get; set; }

        public string Pop3Username { get; set; }
        public bool Pop3Username_OverrideForStore { get; set; }

        public string Pop3Password { get; set; }
        public bool Pop3Password_OverrideForStore { get; set; }

        public string LoggingEmail { get; set; }
        public bool LoggingEmail_OverrideForStore { get; set; }

        public string SubjectFilter { get; set; }
        public bool SubjectFilter_OverrideForStore { get; set; }

        public bool UseSSL { get; set; }
        public bool UseSSL_OverrideForStore { get; set; }
    }
}
