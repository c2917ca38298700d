namespace Fendalia.Plugin.Shipping.DPD.Api.DTO;

    /// <summary>
    /// Represents a result of the label generation request to DPD.
    /// </summary>
    public class PrintLabelResult
    {
        /// <summary>
        /// Whether the label was successfully generated.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Whether the system should fallback to default Nop packaging slip.
        /// </summary>
        public bool FallbackToDefaultPackagingSlip { get; set; }

        /// <summary>
        /// PDF label content (if successful).
        /// </summary>
        public byte[] LabelBytes { get; set; }
    }
