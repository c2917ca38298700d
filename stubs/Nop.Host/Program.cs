// The shop stand-in: an MVC app that joins every part as the shop host joins its plugins.
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Unicode;
using Microsoft.Extensions.WebEncoders;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;
using Nop.Host.Infrastructure;
using Nop.Web.Framework.Mvc.Routing;

var builder = WebApplication.CreateBuilder(args);
// As the host, the services live in an Autofac container (parts resolve its ILifetimeScope).
builder.Host.UseServiceProviderFactory(new Autofac.Extensions.DependencyInjection.AutofacServiceProviderFactory());
var parts = PartLoader.Load(builder.Configuration);
PartLoader.LayOut(parts, builder.Environment.ContentRootPath);
var pluginFiles = new PluginsFileProvider(parts);

// The parts' models were written without nullable annotations: a non-nullable property is not
// implicitly required.
var mvc = builder.Services.AddControllersWithViews(options => options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true)
    .AddRazorRuntimeCompilation(options => options.FileProviders.Add(pluginFiles));
foreach (var part in parts)
    mvc.PartManager.ApplicationParts.Add(new AssemblyPart(part.Assembly));

builder.Services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme)
    .AddCookie(options =>
    {
        options.LoginPath = "/login";
        options.LogoutPath = "/logout";
        // A signed-in visitor refused an action gets 403 Forbidden.
        options.Events.OnRedirectToAccessDenied = context =>
        {
            context.Response.StatusCode = StatusCodes.Status403Forbidden;
            return Task.CompletedTask;
        };
    });
// The session that parts keep per-visitor values in (HttpContext.Session).
builder.Services.AddDistributedMemoryCache();
builder.Services.AddSession();
builder.Services.Configure<WebEncoderOptions>(options => options.TextEncoderSettings = new TextEncoderSettings(UnicodeRanges.All));
builder.Services.AddHostServices();
// The tests switch the task runner off (ScheduleTasks:Run) and run tasks with Run now.
if (builder.Configuration.GetValue("ScheduleTasks:Run", true))
    builder.Services.AddHostedService<ScheduleTaskRunner>();
// The program's configuration sections that parts read (AppSettings), as the host binds them.
var appSettings = new AppSettings(new IConfig[] { builder.Configuration.GetSection(nameof(AzureBlobConfig)).Get<AzureBlobConfig>() ?? new AzureBlobConfig() });
Singleton<AppSettings>.Instance = appSettings;
builder.Services.AddSingleton(appSettings);
// The external file storage plug-in (stubs/FileStorage) is on when a folder is configured.
if (builder.Configuration["FileStorage:Folder"] is { Length: > 0 } fileStorageFolder)
    FileStorage.FolderFileStorage.Register(fileStorageFolder);
else
    FileStorage.FolderFileStorage.Unregister();
builder.Services.AddSingleton(parts);
builder.Services.AddSingleton<INopFileProvider, NopFileProvider>();
OutgoingAddressHandler.AddOutgoingAddresses(builder.Services, builder.Configuration);
var startups = builder.Services.AddParts(parts, builder.Configuration);

var app = builder.Build();
EngineContext.Create(app.Services);

app.UseStaticFiles();
app.UseStaticFiles(new StaticFileOptions { FileProvider = pluginFiles });
app.UseRouting();
app.UseAuthentication();
app.UseAuthorization();
app.UseSession();
// As the host does, a request runs in the culture of the visitor's working language.
app.Use(async (context, next) =>
{
    var language = await context.RequestServices.GetRequiredService<IWorkContext>().GetWorkingLanguageAsync();
    if (!string.IsNullOrEmpty(language?.LanguageCulture))
        CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = new CultureInfo(language.LanguageCulture);
    await next();
});
// The admin area's route comes first, so a part that maps its own catch-all route leaves admin links intact.
app.MapControllerRoute("areas", "{area:exists}/{controller=Home}/{action=Index}/{id?}");
foreach (var startup in startups)
    startup.Configure(app);

foreach (var routeProvider in parts.TypesOf().Where(t => typeof(IRouteProvider).IsAssignableFrom(t))
             .Select(t => (IRouteProvider)Activator.CreateInstance(t)!).OrderByDescending(r => r.Priority))
    routeProvider.RegisterRoutes(app);
app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");
// A product (or other entity) page is found by its search-engine-friendly name.
app.MapControllerRoute("slug", "{SeName}", new { controller = "Catalog", action = "Slug" });

await Installer.InstallAsync(app.Services, Path.Combine(app.Environment.ContentRootPath, "App_Data", "seed.json"));
app.Run();

public partial class Program
{
}
