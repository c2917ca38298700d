/*
 * Maps ProductAttachmentEntity to the custom table name from ProductAttachmentDefaults. No columns
 * are renamed, and each property read builds a new dictionary.
 */
using Fendalia.Plugin.Widgets.ProductAttachments.Domain;
using Nop.Data.Mapping;
using System;
using System.Collections.Generic;

namespace Fendalia.Plugin.Widgets.ProductAttachments.Data
{
    public sealed class DataObjectNameCompatibility : INameCompatibility
    {
        public Dictionary<Type, string> TableNames => new()
        {
            { typeof(ProductAttachmentEntity), ProductAttachmentDefaults.ProductAttachmentEntityCustomName },
        };

        public Dictionary<(Type, string), string> ColumnName => new();
    }
}
