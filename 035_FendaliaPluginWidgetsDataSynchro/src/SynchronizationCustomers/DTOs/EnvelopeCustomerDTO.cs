/*
 * Bundles customers with extra shipping addresses for one sync run; the constructor creates both
 * lists empty, so neither starts out null.
 */
namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationCustomers.DTOs
{
    public sealed class EnvelopeCustomerDTO
    {
        public List<CustomerDTO> Customers { get; set; }
        public List<AddressDTO> ShippingAddresses { get; set; }
        public EnvelopeCustomerDTO()
        {
            Customers = new List<CustomerDTO>();
            ShippingAddresses = new List<AddressDTO>();
        }
    }
}
