/*
 * Plain data holder: an enabled flag plus two strings for a consent checkbox.
 */
namespace Fendalia.Plugin.Misc.ZboziCzXMLFeed.Models
{
    public class CustomerFeedbackModel
    {
        public bool Enabled { get; set; }

        public string ConsentCheckboxMeaning { get; set; }

        public string ConsentCheckboxLabel { get; set; }
    }
}
