using System;
using System.Collections.Generic;
using Nop.Data.Mapping;

namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationPriceLists.Data;

/// <summary>
/// Represents the data words mapping
/// </summary>
public sealed class DataObjectNameCompatibility : INameCompatibility
{
    /// <summary>
    /// Gets a collection of table name mappings.
    /// </summary>
    public Dictionary<Type, string> TableNames => new()
    {
        { typeof(Core.Domain.PriceLevel), DataSynchronizationDefaults.PriceLevelCustomName },
        { typeof(Core.Domain.PriceLevelCustomerMapping), DataSynchronizationDefaults.PriceLevelCustomerMappingCustomName },
        { typeof(Core.Domain.PriceLevelPriceListMapping), DataSynchronizationDefaults.PriceLevelListMappingOptionCustomName },
        { typeof(Core.Domain.PriceLevelPriceListPriceMapping), DataSynchronizationDefaults.PriceLevelPriceListPriceMappingCustomName },
        { typeof(Core.Domain.PriceList), DataSynchronizationDefaults.PriceListCustomName },
        { typeof(Core.Domain.PriceListCustomerMapping), DataSynchronizationDefaults.PriceListCustomerMappingCustomName },
        { typeof(Core.Domain.PriceListPrice), DataSynchronizationDefaults.PriceListPriceCustomName }
    };

    /// <summary>
    /// Gets a collection of column name mappings.
    /// </summary>
    public Dictionary<(Type, string), string> ColumnName => [];
}
