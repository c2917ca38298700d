using System;
using System.Collections.Generic;
using Fendalia.Plugin.Misc.S5SynchroCustomer.Domain;
using Nop.Data.Mapping;

namespace Fendalia.Plugin.Misc.S5SynchroCustomer.Data;

/// <summary>
/// Represents a compatibility TableNames primary key naming helper
/// </summary>
public sealed class DataObjectNameCompatibility : INameCompatibility
{
    /// <summary>
    /// Gets a collection of table names where keys are types and values are names
    /// </summary>
    public Dictionary<Type, string> TableNames => new()
    {
        { typeof(CustomerExtender), S5SynchroCustomerDefaults.CustomerExtenderCustomName },
        { typeof(CustomerOzMapping), S5SynchroCustomerDefaults.CustomerOzMappingCustomName },
    };
    /// <summary>
    /// Gets a collection of column names where keys are tuples of type and property name and values are column names
    /// </summary>
    public Dictionary<(Type type, string propertyName), string> ColumnName => new();
}
