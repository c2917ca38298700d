/*
 * Maps the ProcessedEmail entity to the custom table name from the plugin defaults, and leaves
 * column names unchanged through an empty column map.
 */
using Fendalia.Plugin.Misc.PairingPaymentsCeskaSporitelna.Core.Domain;
using Nop.Data.Mapping;

namespace Fendalia.Plugin.Misc.PairingPaymentsCeskaSporitelna.Infrastructure.Data.Mapping
{
    public sealed class DataObjectNameCompatibility : INameCompatibility
    {
        /// <summary>
        /// Each read of this property builds a new dictionary.
        /// </summary>
        public Dictionary<Type, string> TableNames => new()
        {
            { typeof(ProcessedEmail), PaymentEmailConfirmationDefaults.ProcessedEmailCustomName }
        };

        public Dictionary<(Type, string), string> ColumnName => new();
    }
}
