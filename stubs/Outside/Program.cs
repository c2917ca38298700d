// The outside servers the parts call, each replaced by a small working stand-in (one file per
// server, each saying at its top what it replaces), served together on 127.0.0.1.
namespace Outside;

/// <summary>
/// The replacement of one outside server: maps its endpoints into the app.
/// </summary>
public interface IOutsideServer
{
    void Map(WebApplication app);
}

public static class Program
{
    public static void Main(string[] args) => Create(args).Run();

    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        // Plain http on 5100; https on 5101 (Packeta's SOAP client needs it) once
        // stubs/Outside/https/setup.sh has made and trusted the certificate.
        builder.WebHost.ConfigureKestrel(kestrel =>
        {
            kestrel.Listen(System.Net.IPAddress.Loopback, HttpPort);
            if (File.Exists(HttpsCertificate) && File.Exists(HttpsKey))
                kestrel.Listen(System.Net.IPAddress.Loopback, HttpsPort, listen =>
                    listen.UseHttps(System.Security.Cryptography.X509Certificates.X509Certificate2.CreateFromPemFile(HttpsCertificate, HttpsKey)));
        });
        // Browsers call some of them from the shop's pages.
        builder.Services.AddCors(options => options.AddDefaultPolicy(policy => policy.AllowAnyOrigin().AllowAnyHeader().AllowAnyMethod()));
        var app = builder.Build();
        app.UseCors();
        foreach (var server in typeof(Program).Assembly.GetTypes()
                     .Where(t => t is { IsClass: true, IsAbstract: false } && typeof(IOutsideServer).IsAssignableFrom(t))
                     .Select(t => (IOutsideServer)Activator.CreateInstance(t)!))
            server.Map(app);
        return app;
    }

    /// <summary>
    /// The ports, 5100 and 5101 unless FENDALIA_OUTSIDE_HTTP_PORT / _HTTPS_PORT say otherwise.
    /// </summary>
    public static int HttpPort => int.TryParse(Environment.GetEnvironmentVariable("FENDALIA_OUTSIDE_HTTP_PORT"), out var port) ? port : 5100;

    public static int HttpsPort => int.TryParse(Environment.GetEnvironmentVariable("FENDALIA_OUTSIDE_HTTPS_PORT"), out var port) ? port : 5101;

    public const string HttpsCertificate = "/etc/fendalia-outside/outside.crt";
    public const string HttpsKey = "/etc/fendalia-outside/outside.key";

    /// <summary>
    /// A data file of a stand-in, from the Data folder.
    /// </summary>
    public static string DataFile(string name) => Path.Combine(AppContext.BaseDirectory, "Data", name);
}
