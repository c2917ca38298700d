/*
 * Holds a delivery contact's name, phone and email. Each field defaults to an empty string, so
 * HasAnyData stays false until at least one field has non-whitespace text.
 */
namespace Fendalia.Nop.Shipping.Presentation.Models;

/// <summary>
/// Kontaktní údaje pro doručení.
/// </summary>
public class ShippingContactModel
{
    public bool HasAnyData => !string.IsNullOrWhiteSpace(FirstName) || !string.IsNullOrWhiteSpace(LastName)
        || !string.IsNullOrWhiteSpace(Phone) || !string.IsNullOrWhiteSpace(Email);

    public string FirstName { get; set; } = "";
    public string LastName { get; set; } = "";
    public string Phone { get; set; } = "";
    public string Email { get; set; } = "";
}
