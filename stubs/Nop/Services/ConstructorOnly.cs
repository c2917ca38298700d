// Stand-in for host services that the parts name in constructors only (through the host's
// message token provider); none of their members is called.
namespace Nop.Services.Attributes
{
    public interface IAttributeFormatter<TAttribute, TAttributeValue>
        where TAttribute : Nop.Core.BaseEntity where TAttributeValue : Nop.Core.BaseEntity
    {
    }

    public partial class AttributeFormatter<TAttribute, TAttributeValue> : IAttributeFormatter<TAttribute, TAttributeValue>
        where TAttribute : Nop.Core.BaseEntity where TAttributeValue : Nop.Core.BaseEntity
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
