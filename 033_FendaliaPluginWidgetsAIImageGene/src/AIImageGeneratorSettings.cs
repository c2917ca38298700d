using Nop.Core.Configuration;

namespace Fendalia.Plugin.Widgets.AIImageGenerator
{
    /// <summary>
    /// Represents settings for AI Image Generator
    /// </summary>
    public class AIImageGeneratorSettings : ISettings
    {
        /// <summary>
        /// Gets or sets OpenAI API key
        /// </summary>
        public string? ApiKey { get; set; }

        /// <summary>
        /// Gets or sets prompt template for image generation
        /// </summary>
        public string? PromptTemplate { get; set; }

        /// <summary>
        /// Gets or sets enable admin button
        /// </summary>
        public bool EnableAdminButton { get; set; }
        /// <summary>
        /// Model name sent to the image service; when null the caller falls back to "dall-e-3".
        /// </summary>
        public string OpenAIModel { get; set; }
        /// <summary>
        /// Requested size such as "1024x1024"; ignored when the model is "dall-e-3".
        /// </summary>
        public string ImageSize { get; set; }
        
    }
}
