/*
 * Gives nopCommerce's data layer a custom table name for each of the plugin's seven entity types,
 * read from PriceListDefaults, and sets no custom column names.
 */
using System;
using System.Collections.Generic;
using Fendalia.Plugin.Widgets.PriceList.Domain;
using Nop.Data.Mapping;

namespace Fendalia.Plugin.Widgets.PriceList.Data;

public sealed class DataObjectNameCompatibility : INameCompatibility
{
    /// <summary>
    /// Expression-bodied, so a fresh dictionary is built on every read; a new entity needs its own
    /// entry here to get a custom table name.
    /// </summary>
    public Dictionary<Type, string> TableNames => new()
    {
        // ENTITIES
        { typeof(PriceLevel), PriceListDefaults.PriceLevelCustomName },
        { typeof(PriceLevelCustomerMapping), PriceListDefaults.PriceLevelCustomerMappingCustomName },
        { typeof(PriceLevelPriceListMapping), PriceListDefaults.PriceLevelListMappingOptionCustomName },
        { typeof(PriceLevelPriceListPriceMapping), PriceListDefaults.PriceLevelPriceListPriceMappingCustomName },
        { typeof(Domain.PriceList), PriceListDefaults.PriceListCustomName },
        { typeof(PriceListCustomerMapping), PriceListDefaults.PriceListCustomerMappingCustomName },
        { typeof(PriceListPrice), PriceListDefaults.PriceListPriceCustomName },
    };

    public Dictionary<(Type, string), string> ColumnName => new();
}
