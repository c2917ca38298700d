/*
 * Carries the prompt text and target category id into the generator popup view.
 */
namespace Fendalia.Plugin.Widgets.AIImageGenerator.Presentation.Models
{
    public class PopupInputModel
    {
        public string? Prompt { get; set; }
        public int CategoryId { get; set; } 
    }
}
