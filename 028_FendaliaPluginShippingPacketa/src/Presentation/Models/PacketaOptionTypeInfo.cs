/*
 * Mutable model that carries two boolean flags, both false by default.
 */
namespace Fendalia.Plugin.Shipping.Packeta.Presentation.Models
{
    public class PacketaOptionTypeInfo
    {
        public bool Pickup { get; set; }
        public bool RequireDropoffCapability { get; set; }
    }
}
