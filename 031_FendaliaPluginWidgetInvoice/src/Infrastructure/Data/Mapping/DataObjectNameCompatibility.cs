/*
 * Tells nopCommerce's data layer to name the invoice and invoice item tables from InvoiceDefaults.
 * Because ColumnName is an empty dictionary, every column keeps its default name.
 */
using Fendalia.Plugin.Widget.Invoice.Core.Domain;
using Nop.Data.Mapping;
using System;
using System.Collections.Generic;

namespace Fendalia.Plugin.Widget.Invoice.Infrastructure.Data.Mapping
{
    public sealed class DataObjectNameCompatibility : INameCompatibility
    {
        public Dictionary<Type, string> TableNames => new()
        {
            { typeof(InvoiceEntity), InvoiceDefaults.InvoiceCustomName },
            { typeof(InvoiceItemEntity), InvoiceDefaults.InvoiceItemCustomName }
        };

        public Dictionary<(Type, string), string> ColumnName => new();
    }
}
