// Replaces the Czech public business register's REST lookup of one company by IČO
// (GET .../ekonomicke-subjekty/{ico}): answers from Data/ares-companies.json in the register's
// JSON shape, 404 for an unknown IČO. The shop reaches it through its OutgoingHosts map.
using System.Text.Json.Nodes;

namespace Outside;

public class AresRegister : IOutsideServer
{
    public void Map(WebApplication app)
    {
        app.MapGet("/ares/ekonomicke-subjekty-v-be/rest/ekonomicke-subjekty/{ico}", (string ico) =>
        {
            var companies = JsonNode.Parse(File.ReadAllText(Program.DataFile("ares-companies.json")))!.AsArray();
            var company = companies.FirstOrDefault(c => (string?)c!["ico"] == ico);
            return company == null
                ? Results.Json(new { kod = "NENALEZENO", popis = $"Ekonomický subjekt {ico} nebyl nalezen." }, statusCode: 404)
                : Results.Content(company.ToJsonString(), "application/json");
        });
    }
}
