/*
 * Turns a nopCommerce CustomerLoginResults value into one of the plugin's fixed failure texts,
 * used by the login endpoint and the authentication filter.
 */
using Fendalia.Plugin.Misc.EshopManager.Infrastructure;
using Nop.Core.Domain.Customers;

namespace Fendalia.Plugin.Misc.EshopManager.Services.Helpers;

/// <summary>
/// Preklari nopí CustomerLoginResults priamo na plugin zaravu.
/// </summary>
public static class LoginErrorMessageHelper
{
    /// <summary>
    /// Vrati UI zaravu odpovídající vysledku prihlasni.
    /// </summary>
    public static string GetLoginErrorMessage(CustomerLoginResults result)
    {
        // Five results have their own text, e.g. LockedOut gives LoginError_LockedOut. Any other
        // value, Successful included, maps to LoginError_Unknown.
        return result switch
        {
            CustomerLoginResults.CustomerNotExist => EshopManagerDefaults.LoginError_CustomerNotExist,
            CustomerLoginResults.Deleted => EshopManagerDefaults.LoginError_Deleted,
            CustomerLoginResults.NotActive => EshopManagerDefaults.LoginError_NotActive,
            CustomerLoginResults.LockedOut => EshopManagerDefaults.LoginError_LockedOut,
            CustomerLoginResults.WrongPassword => EshopManagerDefaults.LoginError_WrongPassword,
            _ => EshopManagerDefaults.LoginError_Unknown
        };
    }
}
