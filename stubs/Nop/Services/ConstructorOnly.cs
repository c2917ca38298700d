// Stand-in for host services that the parts name in constructors only (through the host's
// message token provider); none of their members is called.
namespace Nop.Services.Attributes
{
    /// <summary>
    /// This interface and the service interfaces and classes below declare no members, unlike the
    /// host's. Code can receive them but can call nothing on them.
    /// </summary>
    public interface IAttributeFormatter<TAttribute, TAttributeValue>
        where TAttribute : Nop.Core.BaseEntity where TAttributeValue : Nop.Core.BaseEntity
    {
    }

    public partial class AttributeFormatter<TAttribute, TAttributeValue> : IAttributeFormatter<TAttribute, TAttributeValue>
        where TAttribute : Nop.Core.BaseEntity where TAttributeValue : Nop.Core.BaseEntity
    {
    }

    public interface IAttributeParser<TAttribute, TAttributeValue>
        where TAttribute : Nop.Core.BaseEntity where TAttributeValue : Nop.Core.BaseEntity
    {
        string AddAttribute(string attributesXml, TAttribute attribute, string value);
    }

    /// <summary>
    /// Attribute values as the host stores them:
    /// &lt;Attributes&gt;&lt;{Type} ID="1"&gt;&lt;{Type}Value&gt;&lt;Value&gt;...&lt;/Value&gt;&lt;/{Type}Value&gt;&lt;/{Type}&gt;&lt;/Attributes&gt;.
    /// </summary>
    public partial class AttributeParser<TAttribute, TAttributeValue> : IAttributeParser<TAttribute, TAttributeValue>
        where TAttribute : Nop.Core.BaseEntity where TAttributeValue : Nop.Core.BaseEntity
    {
        public virtual string AddAttribute(string attributesXml, TAttribute attribute, string value)
        {
            var root = string.IsNullOrEmpty(attributesXml) ? new System.Xml.Linq.XElement("Attributes") : System.Xml.Linq.XElement.Parse(attributesXml);
            var name = typeof(TAttribute).Name;
            var element = root.Elements(name).FirstOrDefault(e => (string?)e.Attribute("ID") == attribute.Id.ToString());
            if (element == null)
                root.Add(element = new System.Xml.Linq.XElement(name, new System.Xml.Linq.XAttribute("ID", attribute.Id)));
            element.Add(new System.Xml.Linq.XElement(name + "Value", new System.Xml.Linq.XElement("Value", value)));
            return root.ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
        }
    }
}

namespace Nop.Services.Discounts
{
    public interface IDiscountService
    {
    }

    public partial class DiscountService : IDiscountService
    {
    }
}

namespace Nop.Services.Blogs
{
    public interface IBlogService
    {
    }

    public partial class BlogService : IBlogService
    {
    }
}

namespace Nop.Services.News
{
    public interface INewsService
    {
    }

    public partial class NewsService : INewsService
    {
    }
}

namespace Nop.Services.Helpers
{
    public interface IDateTimeHelper
    {
    }

    public partial class DateTimeHelper : IDateTimeHelper
    {
    }
}

namespace Nop.Services.Html
{
    public interface IHtmlFormatter
    {
    }

    public partial class HtmlFormatter : IHtmlFormatter
    {
    }
}

namespace Nop.Services.Orders
{
    public interface IGiftCardService
    {
    }

    public partial class GiftCardService : IGiftCardService
    {
    }
}
