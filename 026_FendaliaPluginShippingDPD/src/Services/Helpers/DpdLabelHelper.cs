/*
 * Turns the configured label format into the print-property object for a label request: A6 gets
 * one copy, and any other format is laid out in rows on A4.
 */
using Fendalia.Plugin.Shipping.DPD.Core.Enums;
using Fendalia.Plugin.Shipping.DPD.Infrastructure.Settings;

namespace Fendalia.Plugin.Shipping.DPD.Services.Helpers
{
    public static class DpdLabelHelper
    {
        public const string PageSizeA6 = "A6";
        public const string PageSizeA4 = "A4";

        public static object BuildPrintProperties(DPDSettings settings)
        {
            if (settings.LabelFormat == DpdLabelFormat.A6)
            {
                return new
                {
                    PageSize = PageSizeA6,
                    Copies = 1
                };
            }

            var labelsPerPage = settings.LabelsPerPage <= 0 ? 1 : settings.LabelsPerPage;
            var labelsOffset = settings.LabelsOffset;

            // The start row is capped at the row count, so 4 labels per page with offset 6 gives
            // StartRow 4; a LabelsPerPage of zero or below has already been raised to 1.
            if (labelsOffset > labelsPerPage)
            {
                labelsOffset = labelsPerPage;
            }

            return new
            {
                PageSize = PageSizeA4,
                Rows = labelsPerPage,
                StartRow = (int?)labelsOffset
            };
        }
    }
}
