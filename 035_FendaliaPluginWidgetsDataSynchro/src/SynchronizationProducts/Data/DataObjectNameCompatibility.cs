/*
 * Tells nopCommerce's data layer to use the plugin's prefixed table names for ProductExtender and
 * ProductAttributeValueUnitBaseAmount.
 */
using Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Domain;
using Nop.Data.Mapping;
using System;
using System.Collections.Generic;


namespace Fendalia.Plugin.Widgets.DataSynchronization.SynchronizationProducts.Data
{
    public sealed class DataObjectNameCompatibility : INameCompatibility
    {
        /// <summary>
        /// A new dictionary is built on each read.
        /// </summary>
        public Dictionary<Type, string> TableNames => new Dictionary<Type, string>
        {
            { typeof(ProductExtender), DataSynchronizationDefaults.ProductExtenderCustomName },
            { typeof(ProductAttributeValueUnitBaseAmount), DataSynchronizationDefaults.ProductAttributeValueUnitBaseAmountCustomName },
        };

        /// <summary>
        /// Left empty, so every column keeps its default name, taken from the property.
        /// </summary>
        public Dictionary<(Type type, string propertyName), string> ColumnName => new Dictionary<(Type type, string propertyName), string>
        {
        };
    }
}
