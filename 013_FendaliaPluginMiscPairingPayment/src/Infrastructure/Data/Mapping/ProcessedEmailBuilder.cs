/*
 * MapEntity is empty, so the ProcessedEmail table gets only the columns nopCommerce derives by
 * convention from the entity's properties.
 */
using FluentMigrator.Builders.Create.Table;
using Fendalia.Plugin.Misc.PairingPaymentsCeskaSporitelna.Core.Domain;
using Nop.Data.Mapping.Builders;

namespace Fendalia.Plugin.Misc.PairingPaymentsCeskaSporitelna.Infrastructure.Data.Mapping
{
    public class ProcessedEmailBuilder : NopEntityBuilder<ProcessedEmail>
    {
        public override void MapEntity(CreateTableExpressionBuilder table)
        {
        }
    }
}
