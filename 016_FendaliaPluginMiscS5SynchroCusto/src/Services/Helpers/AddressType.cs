/*
 * Address kinds with explicit numeric values: Billing 0, Delivery 1.
 */
namespace Fendalia.Plugin.Misc.S5SynchroCustomer.Services.Helpers;

public enum AddressType
{
    Billing = 0,
    Delivery = 1
}
