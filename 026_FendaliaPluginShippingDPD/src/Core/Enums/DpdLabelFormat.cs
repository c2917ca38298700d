namespace Fendalia.Plugin.Shipping.DPD.Core.Enums;

/// <summary>
/// Defines the paper format of DPD labels.
/// </summary>
public enum DpdLabelFormat
{
    /// <summary>
    /// A4 paper format.
    /// </summary>
    A4 = 0,

    /// <summary>
    /// A6 paper format.
    /// </summary>
    A6 = 1
}
