using FluentMigrator.Builders.Create.Table;
using Nop.Core.Domain.Catalog;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;
using System.Data;
using Fendalia.Plugin.Widgets.ProductAttachments.Core.Domain;

namespace Fendalia.Plugin.Widgets.ProductAttachments.Infrastructure.Data.Mappings;

/// <summary>
/// Билдер для маппинга сущности ProductAttachmentEntity в таблицу базы данных
/// Определяет внешние ключи и связи с другими таблицами
/// </summary>
public class ProductAttachmentBuilder : NopEntityBuilder<ProductAttachmentEntity> {
	/// <summary>
	/// Выполняет маппинг сущности в таблицу базы данных
	/// Определяет внешний ключ для связи с таблицей Product с каскадным удалением
	/// </summary>
	/// <param name="table">Выражение создания таблицы для настройки</param>
	public override void MapEntity(CreateTableExpressionBuilder table) {
		// Cascade deletes a product's attachment rows together with the product, which leaves any
		// externally stored objects in place.
		table.WithColumn(nameof(ProductAttachmentEntity.ProductID)).AsInt32().ForeignKey<Product>(onDelete: Rule.Cascade).OnDeleteOrUpdate(Rule.Cascade);
	}
}
