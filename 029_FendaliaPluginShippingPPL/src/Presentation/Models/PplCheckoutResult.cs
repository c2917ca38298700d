/*
 * Reports a checkout step's outcome; Fail stores an error message, Ok leaves Error null.
 */
namespace Fendalia.Plugin.Shipping.PPL.Presentation.Models;

public sealed class PplCheckoutResult
{
    public bool Success { get; init; }
    public string? Error { get; init; }

    public static PplCheckoutResult Ok() => new() { Success = true };
    public static PplCheckoutResult Fail(string error) => new() { Success = false, Error = error };
}
