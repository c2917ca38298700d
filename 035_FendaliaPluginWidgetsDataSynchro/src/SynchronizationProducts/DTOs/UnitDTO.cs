/*
 * One product unit row: the unit name, fixed quantity and amount per basic unit, keyed by product
 * id. Every field may be null.
 */
using System.Xml.Serialization;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.DTOs
{
    public sealed class UnitDTO
    {
        public string? ProductId { get; set; }
        public string? UnitName { get; set; }
        public decimal? UnitFixedQuantity { get; set; }
        public decimal? AmountPerBasicUnit { get; set; }
    }
}
