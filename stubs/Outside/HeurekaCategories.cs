// Replaces Heureka.cz's category tree export (GET /direct/xml-export/shops/heureka-sekce.xml on
// www.heureka.cz), which part 010 reads for its category pickers: serves Data/heureka-sekce.xml, a
// small tree in the export's shape (HEUREKA > CATEGORY with CATEGORY_ID, CATEGORY_NAME, nested
// CATEGORY and, on the categories an offer may name, CATEGORY_FULLNAME). The shop reaches it
// through its OutgoingHosts map, under /heureka.
namespace Outside;

public class HeurekaCategories : IOutsideServer
{
    public void Map(WebApplication app) =>
        app.MapGet("/heureka/direct/xml-export/shops/heureka-sekce.xml", () =>
            Results.File(Program.DataFile("heureka-sekce.xml"), "application/xml; charset=utf-8"));
}
