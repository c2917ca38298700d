/*
 * Maps the seven price-list entity types to custom table names taken from the shared defaults. The
 * data layer then stores them under those names instead of names derived from the class names. No
 * column names are overridden.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Core.Domain;
using Fendalia.Plugin.Widgets.DataSynchronization.Shared.Infrastructure;
using Nop.Data.Mapping;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Infrastructure.Data;

public sealed class DataObjectNameCompatibility : INameCompatibility
{
    /// <summary>
    /// The property is expression-bodied, so a new dictionary is built on every read.
    /// </summary>
    public Dictionary<Type, string> TableNames => new()
    {
        { typeof(PriceLevel), DataSynchronizationDefaults.PriceLevelCustomName},
        { typeof(PriceLevelCustomerMapping), DataSynchronizationDefaults.PriceLevelCustomerMappingCustomName},
        { typeof(PriceLevelPriceListMapping), DataSynchronizationDefaults.PriceLevelListMappingOptionCustomName},
        { typeof(PriceLevelPriceListPriceMapping), DataSynchronizationDefaults.PriceLevelPriceListPriceMappingCustomName},
        { typeof(PriceList), DataSynchronizationDefaults.PriceListCustomName},
        { typeof(PriceListCustomerMapping), DataSynchronizationDefaults.PriceListCustomerMappingCustomName},
        { typeof(PriceListPrice), DataSynchronizationDefaults.PriceListPriceCustomName},
    };

    /// <summary>
    /// Empty, so every column keeps its property name.
    /// </summary>
    public Dictionary<(Type, string), string> ColumnName => new();
}
