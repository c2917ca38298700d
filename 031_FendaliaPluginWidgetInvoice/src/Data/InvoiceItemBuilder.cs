using FluentMigrator.Builders.Create.Table;
using Fendalia.Plugin.Widget.Invoice.Domain;
using Nop.Data.Mapping.Builders;

namespace Fendalia.Plugin.Widget.Invoice.Data;

/// <summary>
/// Represents an invoice item entity builder
/// </summary>
public class InvoiceItemBuilder : NopEntityBuilder<InvoiceItemEntity>
{
    #region Methods

    /// <summary>
    /// Apply entity configuration
    /// </summary>
    /// <param name="table">Create table expression builder</param>
    public override void MapEntity(CreateTableExpressionBuilder table)
    {
    }

    #endregion
}
