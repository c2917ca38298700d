/*
 * Registers the attachment entity under a custom table name for the nopCommerce data layer, and
 * leaves every column name at its default.
 */
using Nop.Data.Mapping;
using System;
using System.Collections.Generic;
using Fendalia.Plugin.Widgets.ProductAttachments.Core.Domain;

namespace Fendalia.Plugin.Widgets.ProductAttachments.Infrastructure.Data.Mappings;

/// <summary>
/// Сущность сопоставления таблиц БД и объектов плагина.
/// </summary>
public sealed class DataObjectNameCompatibility : INameCompatibility {
    /// <summary>
    /// Each read builds a fresh dictionary whose single entry sends the entity to the plugin's
    /// table name.
    /// </summary>
    public Dictionary<Type, string> TableNames => new Dictionary<Type, string> { { typeof(ProductAttachmentEntity), ProductAttachmentDefaults.ProductAttachmentEntityCustomName } };
    
    public Dictionary<(Type, string), string> ColumnName => new Dictionary<(Type, string), string>();
}
