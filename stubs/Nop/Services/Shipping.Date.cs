// Stand-in for the shop host's delivery dates.
using Nop.Core.Domain.Shipping;
using Nop.Data;

namespace Nop.Services.Shipping.Date;

public interface IDateRangeService
{
    Task<DeliveryDate> GetDeliveryDateByIdAsync(int deliveryDateId);
}

public partial class DateRangeService : IDateRangeService
{
    private readonly IRepository<DeliveryDate> _deliveryDateRepository;

    public DateRangeService(IRepository<DeliveryDate> deliveryDateRepository)
    {
        _deliveryDateRepository = deliveryDateRepository;
    }

    public virtual Task<DeliveryDate> GetDeliveryDateByIdAsync(int deliveryDateId) => _deliveryDateRepository.GetByIdAsync(deliveryDateId);
}
