// Stand-in for the shop host's table mapping and migration contracts. The data stand-in keeps
// entities in memory, so migrations compile and are not run; names resolve as the host does.
using System.Data;
using FluentMigrator;
using FluentMigrator.Builders.Create;
using FluentMigrator.Builders.Create.Table;
using Nop.Core;

namespace Nop.Data.Mapping
{
    /// <summary>
    /// Table and column names that differ from the entity's type and property names.
    /// </summary>
    public partial interface INameCompatibility
    {
        Dictionary<Type, string> TableNames { get; }
        Dictionary<(Type, string), string> ColumnName { get; }
    }

    public static partial class NameCompatibilityManager
    {
        private static readonly Lazy<List<INameCompatibility>> Compatibilities = new(() =>
            AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                .SelectMany(a => { try { return a.GetTypes(); } catch { return Type.EmptyTypes; } })
                .Where(t => t is { IsClass: true, IsAbstract: false } && typeof(INameCompatibility).IsAssignableFrom(t))
                .Select(t => (INameCompatibility)Activator.CreateInstance(t)!).ToList());

        public static string GetTableName(Type type) =>
            Compatibilities.Value.Select(c => c.TableNames.GetValueOrDefault(type)).FirstOrDefault(name => name != null) ?? type.Name;
    }
}

namespace Nop.Data.Mapping.Builders
{
    public abstract partial class NopEntityBuilder<TEntity> where TEntity : BaseEntity
    {
        public abstract void MapEntity(CreateTableExpressionBuilder table);
    }
}

namespace Nop.Data.Migrations
{
    public enum MigrationProcessType
    {
        NoMatter,
        Installation,
        Update
    }

    public partial class NopMigrationAttribute : MigrationAttribute
    {
        public NopMigrationAttribute(string dateTime, string description, MigrationProcessType targetMigrationProcess = MigrationProcessType.NoMatter)
            : base(DateTime.Parse(dateTime, System.Globalization.CultureInfo.InvariantCulture).Ticks, description)
        {
        }
    }
}

namespace Nop.Data.Extensions
{
    using FluentMigrator.Builders.Create.Table;
    using Nop.Data.Mapping;

    public static partial class FluentMigratorExtensions
    {
        /// <summary>
        /// Starts the table of an entity, named as the host names it, with its Id column.
        /// </summary>
        public static ICreateTableWithColumnSyntax TableFor<TEntity>(this ICreateExpressionRoot expressionRoot) where TEntity : BaseEntity
        {
            var table = expressionRoot.Table(NameCompatibilityManager.GetTableName(typeof(TEntity)));
            table.WithColumn(nameof(BaseEntity.Id)).AsInt32().PrimaryKey().Identity();
            return table;
        }

        public static ICreateTableColumnOptionOrForeignKeyCascadeOrWithColumnSyntax ForeignKey<TPrimary>(this ICreateTableColumnOptionOrWithColumnSyntax column,
            string? primaryTableName = null, string? primaryColumnName = null, Rule onDelete = Rule.Cascade) where TPrimary : BaseEntity
        {
            return column.ForeignKey(primaryTableName ?? NameCompatibilityManager.GetTableName(typeof(TPrimary)), primaryColumnName ?? nameof(BaseEntity.Id))
                .OnDelete(onDelete);
        }
    }
}
