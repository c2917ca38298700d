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
        { typeof(Domain.PriceLevel), DataSynchronizationDefaults.PriceLevelCustomName },
        { typeof(Domain.PriceLevelCustomerMapping), DataSynchronizationDefaults.PriceLevelCustomerMappingCustomName },
        { typeof(Domain.PriceLevelPriceListMapping), DataSynchronizationDefaults.PriceLevelListMappingOptionCustomName },
        { typeof(Domain.PriceLevelPriceListPriceMapping), DataSynchronizationDefaults.PriceLevelPriceListPriceMappingCustomName },
        { typeof(Domain.PriceList), DataSynchronizationDefaults.PriceListCustomName },
        { typeof(Domain.PriceListCustomerMapping), DataSynchronizationDefaults.PriceListCustomerMappingCustomName },
        { typeof(Domain.PriceListPrice), DataSynchronizationDefaults.PriceListPriceCustomName }
    };

    /// <summary>
    /// Gets a collection of column name mappings.
    /// </summary>
    public Dictionary<(Type, string), string> ColumnName => [];
}
