using System.Net;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Services.Common;

namespace Fendalia.Tests;

/// <summary>
/// The program (stubs/Nop.Host) started in-process with every part joined, as after its first start.
/// </summary>
public class Shop : WebApplicationFactory<Program>
{
    public const string AdminEmail = "admin@fendalia.local";
    public const string AdminPassword = "admin";
    public const string CustomerEmail = "jan.novak@example.cz";
    public const string CustomerPassword = "novak123";

    private readonly (string Key, string Value)[] _settings;

    // Many shops run side by side; file providers poll instead of taking one of the few inotify instances each.
    static Shop() => Environment.SetEnvironmentVariable("DOTNET_USE_POLLING_FILE_WATCHER", "true");

    /// <param name="settings">Configuration values the program starts with (e.g. "FileStorage:Folder")</param>
    public Shop(params (string Key, string Value)[] settings)
    {
        _settings = settings;
    }

    protected override void ConfigureWebHost(Microsoft.AspNetCore.Hosting.IWebHostBuilder builder)
    {
        // The program's outgoing-address map points at the outside stand-ins on the tests' port
        // (as settings, since the program reads the map while it registers its services).
        var appsettings = new ConfigurationBuilder().AddJsonFile(Path.Combine(SolutionDirectory, "stubs", "Nop.Host", "appsettings.json")).Build();
        foreach (var entry in appsettings.GetSection("OutgoingHosts").GetChildren())
            builder.UseSetting(entry.Path, entry.Value!.Replace("http://127.0.0.1:5100", OutsideServers.Address));
        builder.UseSetting("ScheduleTasks:Run", "false");
        foreach (var (key, value) in _settings)
            builder.UseSetting(key, value);
    }

    public Browser Browse() => new(CreateClient());

    /// <summary>
    /// The folder that holds Fendalia.sln.
    /// </summary>
    public static string SolutionDirectory { get; } = FindSolutionDirectory();

    private static string FindSolutionDirectory()
    {
        var directory = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(directory!.FullName, "Fendalia.sln")))
            directory = directory.Parent;
        return directory.FullName;
    }

    /// <summary>
    /// The id of the scheduled task whose type name ends with the given class name.
    /// </summary>
    public async Task<string> TaskIdAsync(string className)
    {
        var id = 0;
        await WithServicesAsync(services =>
        {
            id = services.GetRequiredService<IRepository<global::Nop.Core.Domain.ScheduleTasks.ScheduleTask>>().Table
                .Single(t => t.Type.Split(',')[0].EndsWith("." + className)).Id;
            return Task.CompletedTask;
        });
        return id.ToString();
    }

    public async Task<Browser> SignInAsync(string email, string password)
    {
        var browser = Browse();
        var response = await browser.PostFormAsync("/login", new() { ["Email"] = email, ["Password"] = password });
        Assert.Equal("/", response.RequestMessage!.RequestUri!.AbsolutePath);
        return browser;
    }

    /// <summary>
    /// Adds a second store, so settings can differ per store, and sets the administrator's
    /// store scope to the first store (the one the tests' requests reach).
    /// </summary>
    public Task UseStoreScopeOfFirstStoreAsync() => WithServicesAsync(async services =>
    {
        await services.GetRequiredService<IRepository<Store>>().InsertAsync(new Store { Name = "Second", Url = "http://second.local/", DefaultLanguageId = 1, DisplayOrder = 2 });
        var admin = await services.GetRequiredService<IRepository<Customer>>().GetByIdAsync(1);
        await services.GetRequiredService<IGenericAttributeService>().SaveAttributeAsync(admin, "AdminAreaStoreScopeConfiguration", 1);
    });

    /// <summary>
    /// Runs a step against the shop's own services, in a scope of its own.
    /// </summary>
    public async Task WithServicesAsync(Func<IServiceProvider, Task> step)
    {
        using var scope = Services.CreateScope();
        await step(scope.ServiceProvider);
    }
}

/// <summary>
/// A visitor with cookies, following redirects.
/// </summary>
public class Browser(HttpClient client)
{
    public async Task<HttpResponseMessage> GetAsync(string url) => await client.GetAsync(url);

    /// <summary>
    /// Adds the product shown at the page to the wishlist (2) or the cart (1), as its button does.
    /// </summary>
    public async Task AddToCartAsync(string productPage, int productId, int shoppingCartTypeId)
    {
        var response = await PostFormAsync(productPage, new(), $"/addproducttocart/details/{productId}/{shoppingCartTypeId}");
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
    }

    public async Task<string> GetPageAsync(string url)
    {
        var response = await client.GetAsync(url);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await response.Content.ReadAsStringAsync();
    }

    public async Task<System.Text.Json.JsonElement> PostAsync(string url, HttpContent content)
    {
        var response = await client.PostAsync(url, content);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await response.Content.ReadFromJsonAsync<System.Text.Json.JsonElement>();
    }

    public async Task<System.Text.Json.JsonElement> PostJsonAsync(string url, object body)
    {
        var response = await client.PostAsJsonAsync(url, body);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await response.Content.ReadFromJsonAsync<System.Text.Json.JsonElement>();
    }

    /// <summary>
    /// Fills in the form of the page at formUrl (taking its antiforgery token) and posts it to
    /// postUrl, which is formUrl unless given.
    /// </summary>
    public async Task<HttpResponseMessage> PostFormAsync(string formUrl, Dictionary<string, string> fields, string? postUrl = null)
    {
        var page = await GetPageAsync(formUrl);
        var token = Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        fields["__RequestVerificationToken"] = token;
        return await client.PostAsync(postUrl ?? formUrl, new FormUrlEncodedContent(fields));
    }
}
