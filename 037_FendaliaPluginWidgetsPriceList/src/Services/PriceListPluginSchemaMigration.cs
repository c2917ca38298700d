/*
 * Creates the plugin's five tables with raw T-SQL when the plugin is installed: price lists,
 * per-product prices within a list, links from price lists to customers, price levels, and links
 * from price levels to customers. The migration is forward-only, so nothing here drops the tables
 * again, and the statements run in the order written. Tables refer to each other only through
 * integer id columns. No foreign keys or unique constraints are declared, so the database accepts
 * duplicate mappings and orphaned rows.
 */
using FluentMigrator;
using Fendalia.Plugin.Widgets.PriceList.Domain;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Discounts;
using Nop.Data.Extensions;
using Nop.Data.Migrations;

namespace Fendalia.Plugin.Widgets.PriceList.Services
{
    /// <summary>
    /// The timestamp string sets where this migration falls among the others, and Installation
    /// makes it run when the plugin is installed.
    /// </summary>
    [NopMigration("2021-11-08 12:00:00", "Fendalia.Plugin.Widgets.PriceList base schema", MigrationProcessType.Installation)]
    public class PriceListPluginSchemaMigration : ForwardOnlyMigration
    {
        /// <summary>
        /// Collect the UP migration expressions
        /// </summary>
        public override void Up()
        {
            // Bracketed names and the dbo schema tie these statements to SQL Server. DateCreated
            // is filled with the current UTC time when an insert leaves it out.
            Execute.Sql("CREATE TABLE [dbo].[PriceList](" +
            "[Id] [int] IDENTITY(1,1) NOT NULL," +
            "[Name] [nvarchar] (400) NOT NULL ," +
            "[Code] [nvarchar] (20) NULL," +
            "[SyncId] [nvarchar] (100) NULL," +
            "[SourceId] [nvarchar] (30) NULL," +
            "[DateCreated] [datetime] NOT NULL CONSTRAINT [DF_PriceList_DateCreated]  DEFAULT (getutcdate())," +
            "[DateUpdated] [datetime] NULL," +
            "[IsDefault] [bit] NOT NULL CONSTRAINT [DF_PriceList_IsDefault]  DEFAULT ((0))," +
            " CONSTRAINT [PK_PriceList] PRIMARY KEY CLUSTERED ([Id] ASC) ON [PRIMARY]" +
            ") ON [PRIMARY]");

            // decimal(25,4) holds up to 21 digits before the point and 4 after it, for example
            // 12.3456.
            Execute.Sql("CREATE TABLE [dbo].[PriceListPrice]" +
            "([Id] [int] IDENTITY(1,1) NOT NULL," +
            "[PriceListId] [int] NOT NULL," +
            "[ProductId] [int] NOT NULL," +
            "[Price] [decimal] (25, 4) NOT NULL," +
            "[SourceId] [nvarchar](30) NULL," +
            "[SyncId] [nvarchar](100) NULL," +
            "[DateUpdated] [datetime] NULL," +
            " CONSTRAINT [PK_PriceListPrice] PRIMARY KEY CLUSTERED" +
            " ([Id] ASC ) ON [PRIMARY]) ON [PRIMARY]");

            Execute.Sql("CREATE TABLE [dbo].[PriceListCustomerMapping]([Id] [int] IDENTITY(1,1) NOT NULL," +
            "[PriceListId] [int] NOT NULL," +
            "[CustomerId] [int] NOT NULL," +
            " CONSTRAINT [PK_PriceListCustomerMapping] PRIMARY KEY CLUSTERED" +
            "( [Id] ASC ) ON [PRIMARY]) ON [PRIMARY]");


            Execute.Sql("CREATE TABLE [dbo].[PriceLevel]([Id] [int] IDENTITY(1,1) NOT NULL," +
            "[Name] [nvarchar] (40) NOT NULL ," +
            "[Code] [nvarchar] (20) NULL," +
            "[Price] [decimal] (25, 4) NULL, " +
            " CONSTRAINT [PK_PriceLevel] PRIMARY KEY CLUSTERED ([Id] ASC) ON [PRIMARY]" +
            ") ON [PRIMARY]");

            Execute.Sql("CREATE TABLE [dbo].[PriceLevelCustomer] ([Id] [int] IDENTITY(1,1) NOT NULL,[CustomerId] [int] NOT NULL,[PriceLevelId] [int] NOT NULL," +
            " CONSTRAINT [PK_PriceLevelCustomer] PRIMARY KEY CLUSTERED ([Id] ASC) ON [PRIMARY]" +
            ") ON [PRIMARY]");
        }
    }
}
