/*
 * Exposes the fixed name used for the address attribute "IČO".
 */
namespace Fendalia.Nop.Utils.CustomAttributes.Address
{
    public class AddressCustomAttributes
    {
        public static string IcoAttributeName => "IČO";
    }
}
