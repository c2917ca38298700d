/*
 * Holds the name prefix "FENDALIA" used for the plugin's data objects.
 */
using Nop.Core;

namespace Fendalia.Nop.Utils
{
    public class FendaliaNopDefaults
    {
        public static string FendaliaDataObjectPrefix => "FENDALIA";
    }
}
