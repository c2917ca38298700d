// Stand-in for the shop host's page resources: scripts and styles that code adds while a page
// renders (PageRenderingEvent), written out by the layout.
using System.Text;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Nop.Web.Framework.UI
{
    public enum ResourceLocation
    {
        Head,
        Footer
    }

    public partial interface INopHtmlHelper
    {
        void AppendScriptParts(ResourceLocation location, string src, string debugSrc = "", bool excludeFromBundle = false, bool isAsync = false);
        void AppendInlineScriptParts(ResourceLocation location, string script);
        void AddCssFileParts(string src, string debugSrc = "", bool excludeFromBundle = false);
        void AppendCssFileParts(string src, string debugSrc = "", bool excludeFromBundle = false);
        string GetRouteName(bool handleDefaultRoutes = false);
        IHtmlContent GenerateScripts(ResourceLocation location);
        IHtmlContent GenerateInlineScripts(ResourceLocation location);
        IHtmlContent GenerateCssFiles();
    }

    public partial class NopHtmlHelper : INopHtmlHelper
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly Dictionary<ResourceLocation, List<string>> _scripts = new();
        private readonly Dictionary<ResourceLocation, List<string>> _inlineScripts = new();
        private readonly List<string> _cssFiles = new();

        public NopHtmlHelper(IHttpContextAccessor httpContextAccessor)
        {
            _httpContextAccessor = httpContextAccessor;
        }

        private static void Add(Dictionary<ResourceLocation, List<string>> parts, ResourceLocation location, string part, bool append)
        {
            if (!parts.TryGetValue(location, out var list))
                parts[location] = list = new List<string>();
            if (string.IsNullOrEmpty(part) || list.Contains(part))
                return;
            if (append)
                list.Add(part);
            else
                list.Insert(0, part);
        }

        /// <summary>
        /// Only src is used here. debugSrc, excludeFromBundle and isAsync are ignored, so every
        /// script becomes a plain script tag with no async attribute and no bundling, whereas
        /// nopCommerce's helper writes async for isAsync scripts and can bundle them.
        /// </summary>
        public virtual void AppendScriptParts(ResourceLocation location, string src, string debugSrc = "", bool excludeFromBundle = false, bool isAsync = false) =>
            Add(_scripts, location, src, true);

        public virtual void AppendInlineScriptParts(ResourceLocation location, string script) =>
            Add(_inlineScripts, location, script, true);

        public virtual void AddCssFileParts(string src, string debugSrc = "", bool excludeFromBundle = false)
        {
            if (!string.IsNullOrEmpty(src) && !_cssFiles.Contains(src))
                _cssFiles.Insert(0, src);
        }

        public virtual void AppendCssFileParts(string src, string debugSrc = "", bool excludeFromBundle = false)
        {
            if (!string.IsNullOrEmpty(src) && !_cssFiles.Contains(src))
                _cssFiles.Add(src);
        }

        /// <summary>
        /// The name of the route that the current request came by.
        /// </summary>
        public virtual string GetRouteName(bool handleDefaultRoutes = false)
        {
            var endpoint = _httpContextAccessor.HttpContext?.GetEndpoint();
            return endpoint?.Metadata.GetMetadata<IRouteNameMetadata>()?.RouteName
                ?? endpoint?.Metadata.GetMetadata<RouteNameMetadata>()?.RouteName
                ?? string.Empty;
        }

        public virtual IHtmlContent GenerateScripts(ResourceLocation location)
        {
            var html = new StringBuilder();
            foreach (var src in _scripts.GetValueOrDefault(location) ?? new List<string>())
                html.AppendLine($"<script src=\"{HtmlEncoder.Default.Encode(src)}\"></script>");
            return new HtmlString(html.ToString());
        }

        public virtual IHtmlContent GenerateInlineScripts(ResourceLocation location) =>
            new HtmlString(string.Join(Environment.NewLine, _inlineScripts.GetValueOrDefault(location) ?? new List<string>()));

        public virtual IHtmlContent GenerateCssFiles()
        {
            var html = new StringBuilder();
            foreach (var src in _cssFiles)
                html.AppendLine($"<link href=\"{HtmlEncoder.Default.Encode(src)}\" rel=\"stylesheet\" type=\"text/css\" />");
            return new HtmlString(html.ToString());
        }
    }
}

namespace Nop.Web.Framework.Events
{
    /// <summary>
    /// Published by the layout before a public page renders, so consumers can add resources.
    /// </summary>
    public partial class PageRenderingEvent
    {
        public PageRenderingEvent(UI.INopHtmlHelper helper)
        {
            Helper = helper;
        }

        public UI.INopHtmlHelper Helper { get; }
    }
}
