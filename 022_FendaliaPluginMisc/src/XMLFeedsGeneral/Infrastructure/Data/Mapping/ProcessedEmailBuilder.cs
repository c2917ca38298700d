using FluentMigrator.Builders.Create.Table;
using Fendalia.Plugin.Misc.XMLFeedsGeneral.Core.Domain;
using Nop.Data.Extensions;
using Nop.Data.Mapping.Builders;

namespace Fendalia.Plugin.Misc.XMLFeedsGeneral.Infrastructure.Data.Mapping;

/// <summary>
/// Represents a feed entity builder
/// </summary>
public class ProcessedEmailBuilder : NopEntityBuilder<XMLFeed>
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
