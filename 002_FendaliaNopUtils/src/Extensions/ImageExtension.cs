namespace Fendalia.Nop.Utils.Extensions
{
    public static class ImageExtension
    {
        /// <summary>
        /// Converts a file extension to its corresponding MIME type.
        /// </summary>
        /// <param name="extension">File extension (e.g., ".jpg" or "jpg").</param>
        /// <returns>MIME type as string (e.g., "image/jpeg").</returns>
        /// <exception cref="ArgumentException">Thrown when extension is null or empty.</exception>
        /// <exception cref="NotSupportedException">Thrown when extension is unsupported.</exception>
        public static string GetMimeTypeFromExtension(string extension)
        {
            // Only the listed image types are known; anything else throws NotSupportedException.
            if (string.IsNullOrWhiteSpace(extension))
                throw new ArgumentException("Extension cannot be null or empty", nameof(extension));

            // Veškerá přípona se očistí a převede na malá písmena
            string ext = extension.TrimStart('.').ToLowerInvariant();

            var mimeType = new Dictionary<string, string>
            {
                { "jpg", "image/jpeg" },
                { "jpeg", "image/jpeg" },
                { "png", "image/png" },
                { "gif", "image/gif" },
                { "bmp", "image/bmp" },
                { "svg", "image/svg+xml" },
                { "webp", "image/webp" },
                { "tiff", "image/tiff" },
                { "ico", "image/x-icon" }
            };

            if (mimeType.TryGetValue(ext, out var type))
                return type;

            throw new NotSupportedException("Unsupported file extension: " + extension);
        }

    }
}
