/*
 * Exposes the fixed name used for the customer attribute "IČO".
 */
namespace Fendalia.Nop.Utils.CustomAttributes.Customer
{
    public class CustomerCustomAttributes
    {
        public static string IcoAttributeName => "IČO";
    }
}
