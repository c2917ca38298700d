/*
 * Carries one order between the API controller and the sync service; inbound copies are checked by
 * the annotations during model binding.
 */
using System.ComponentModel.DataAnnotations;
using static Fendalia.Plugin.Misc.S5SynchroCore.Enums.SynchroCoreEnums;

namespace Fendalia.Plugin.Misc.S5SynchroOrder.DTOs
{
    /// <summary>
    /// NopCommerce Sipariş DTO'su (External API Contract)
    /// </summary>
    public class OrderDTO
    {
        /// <summary>
        /// The type is nullable, but Required rejects a null or empty value in posted data.
        /// </summary>
        [Required(ErrorMessage = "CompanyKeyId is required.")]
        [StringLength(30)]
        public string? CompanyKeyId { get; set; }

        [Required(ErrorMessage = "OrderCode is required.")]
        [StringLength(255)]
        public string OrderCode { get; set; }

        /// <summary>
        /// Omitting the field yields Unknown; an explicit null is still accepted.
        /// </summary>
        public OrderStatusType? OrderStatus { get; set; } = OrderStatusType.Unknown;

        public string? OrderStatusExplanation { get; set; }
    }

    /// <summary>
    /// The underlying values follow declaration order: Unknown 0, Success 1, Error 2.
    /// </summary>
    public enum OrderStatusType
    {
        Unknown,
        Success,
        Error
    }
}
