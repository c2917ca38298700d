/*
 * Holds the filled-in prompt, the product id and the provider name that the description button's
 * view receives.
 */
namespace Fendalia.Plugin.Widgets.AIDescriptionGenerator.Presentation.Models
{
    public class PopupInputModel
    {
        public string Prompt { get; set; }
        public int ProductId { get; set; }
        public string Provider { get; set; }
    }
}
