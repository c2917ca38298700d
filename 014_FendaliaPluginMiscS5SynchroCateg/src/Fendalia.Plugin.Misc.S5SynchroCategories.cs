/*
 * Defines the shared naming value for the category synchronization plugin. The property is
 * expression-bodied, so the name is rebuilt from the shared Fendalia prefix on every read rather
 * than stored.
 */
using Nop.Core;
using Nop.Core.Infrastructure;
using Fendalia.Plugin.Misc.S5SynchroCategories.Services.Helpers;
using Fendalia.Plugin.Misc.S5SynchroCategories.Services;
using Fendalia.Plugin.Misc.S5SynchroCategories;
using Nop.Services.Plugins;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Configuration;
using Nop.Core.Domain.Orders;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Cms;
using Nop.Services.Discounts;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Orders;
using Nop.Services.Stores;
using Nop.Services.Tax;
using Nop.Services.Messages;
using Nop.Services.ScheduleTasks;
using Nop.Services.Logging;
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Framework.Mvc;
using Nop.Web.Framework.Mvc.Routing;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Diagnostics;
using Fendalia.Plugin.Misc.S5SynchroCore.DTOs;
using Nop.Core.Domain.Common;
using Microsoft.Data.SqlClient;
using Fendalia.Nop.Utils;


namespace Fendalia.Plugin.Misc.S5SynchroCategories
{
    /// <summary>
    /// Declares only a static member, so callers read
    /// S5SynchroCategoriesDefaults.CategoryExtenderCustomName directly without creating an
    /// instance.
    /// </summary>
    public class S5SynchroCategoriesDefaults
    {
        /// <summary>
        /// Joins the shared Fendalia data object prefix with "_CategoryExtender", so names built
        /// from this carry the same prefix as other Fendalia data objects.
        /// </summary>
        public static string CategoryExtenderCustomName => $"{FendaliaNopDefaults.FendaliaDataObjectPrefix}_CategoryExtender";
    }
}
