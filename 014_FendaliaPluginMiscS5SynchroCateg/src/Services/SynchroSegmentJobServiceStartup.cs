/*
 * Wires the category synchronization into the host at startup. It registers the job service and
 * the three segment processors as scoped, so all of them come from one instance per request or
 * scope. It also installs a status-code handler that gives unmatched API routes a JSON 404 body
 * instead of an empty one.
 */
using Nop.Core.Infrastructure;
using Nop.Data.Extensions;
using Fendalia.Plugin.Misc.S5SynchroCategories.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using System;
using Nop.Services.Catalog;
using Fendalia.Plugin.Misc.S5SynchroCategories.DTOs;
using Fendalia.Plugin.Misc.S5SynchroCategories.Services.Helpers;

namespace Fendalia.Plugin.Misc.S5SynchroCategories.Services
{
    public class SynchroSegmentJobServiceStartup : INopStartup
    {
        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            services.AddScoped<ISynchroSegmentJobService, SynchroSegmentJobService>();
            services.AddScoped<SegmentDeleteProcessor>();
            services.AddScoped<SegmentUpdateProcessor>();
            services.AddScoped<SegmentInsertProcessor>();
        }

        public void Configure(IApplicationBuilder application)
        {
            application.UseStatusCodePages(async context =>
            {
                var response = context.HttpContext.Response;

                // StartsWithSegments matches "/api" and "/api/categories" but not "/apis". Other
                // paths and other status codes get no body from this handler.
                if (context.HttpContext.Request.Path.StartsWithSegments("/api") && response.StatusCode == 404)
                {
                    response.ContentType = "application/json";
                    await response.WriteAsync("{\"success\": false, \"message\": \"Error 404: API endpoint not found.\"}");
                }
            });
        }

        /// <summary>
        /// Sets where this startup runs relative to other INopStartup classes; lower values run
        /// earlier.
        /// </summary>
        public int Order => 300;
    }
}
