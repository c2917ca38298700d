/*
 * JSON body for SwitchCustomer, carrying the target customer's id.
 */
namespace Fendalia.Plugin.Widgets.CustomerOZ.Models
{
    public class SwitchCustomerRequest
    {
        public int CustomerId { get; set; }
    }
}
