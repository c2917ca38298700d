// Stand-in for the shop host's delivery dates.
using Nop.Core.Domain.Shipping;
using Nop.Data;

namespace Nop.Services.Shipping.Date;

public interface IDateRangeService
{
    Task<IList<DeliveryDate>> GetAllDeliveryDatesAsync();
}

public partial class DateRangeService : IDateRangeService
{
    private readonly IRepository<DeliveryDate> _deliveryDateRepository;

    public DateRangeService(IRepository<DeliveryDate> deliveryDateRepository)
    {
        _deliveryDateRepository = deliveryDateRepository;
    }

    public virtual async Task<IList<DeliveryDate>> GetAllDeliveryDatesAsync() =>
        await _deliveryDateRepository.GetAllAsync(query => query.OrderBy(date => date.DisplayOrder).ThenBy(date => date.Id));
}
