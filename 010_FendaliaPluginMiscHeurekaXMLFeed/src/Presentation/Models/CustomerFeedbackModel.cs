/*
 * Data for the customer feedback consent option: whether it is enabled, and the checkbox meaning
 * and label text.
 */
using Fendalia.Plugin.Misc.HeurekaXMLFeed.Infrastructure;

namespace Fendalia.Plugin.Misc.HeurekaXMLFeed.Presentation.Models;

public class CustomerFeedbackModel
{
    public bool Enabled { get; set; }
    public string ConsentCheckboxMeaning { get; set; }
    public string ConsentCheckboxLabel { get; set; }
}
