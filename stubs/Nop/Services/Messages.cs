// Stand-in for the shop host's page notifications, kept in TempData until a page shows them.
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Nop.Services.Messages;

public enum NotifyType
{
    Success,
    Error,
    Warning
}

public class NotifyData
{
    public NotifyType Type { get; set; }
    public string Message { get; set; }
    public bool Encode { get; set; } = true;
}

public interface INotificationService
{
    void SuccessNotification(string message, bool encode = true);
}

public partial class NotificationService : INotificationService
{
    public const string TempDataKey = "nop.notifications";

    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly ITempDataDictionaryFactory _tempDataDictionaryFactory;

    public NotificationService(IHttpContextAccessor httpContextAccessor, ITempDataDictionaryFactory tempDataDictionaryFactory)
    {
        _httpContextAccessor = httpContextAccessor;
        _tempDataDictionaryFactory = tempDataDictionaryFactory;
    }

    protected virtual void PrepareTempData(NotifyType type, string message, bool encode = true)
    {
        var context = _httpContextAccessor.HttpContext;
        if (context == null)
            return;
        var tempData = _tempDataDictionaryFactory.GetTempData(context);
        var messages = tempData.TryGetValue(TempDataKey, out var stored) && stored is string json
            ? JsonSerializer.Deserialize<List<NotifyData>>(json)!
            : new List<NotifyData>();
        messages.Add(new NotifyData { Type = type, Message = message, Encode = encode });
        tempData[TempDataKey] = JsonSerializer.Serialize(messages);
    }

    public virtual void SuccessNotification(string message, bool encode = true) => PrepareTempData(NotifyType.Success, message, encode);
}
