/*
 * Drives the shop's EshopManager JSON API end to end on an in-process host built by Shop, and each
 * test starts from a new shop so seeded ids and data are predictable. Api builds a client with
 * credentials. GetAsync and PostAsync send a request to an action under /EshopManager/ and pass
 * the response to AnswerAsync, which checks the status before reading the JSON body. Message,
 * Items, ById and Names reduce that JSON to strings and dictionaries, so each assertion compares
 * one value. Answers are matched by their literal texts.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Catalog;
using Nop.Data;

namespace Fendalia.Tests;

/// <summary>
/// 008: the EshopManager JSON API under /EshopManager: ping and login, the credential filter, and
/// customers, roles, products and categories with their role ACL. The ERP lock is looked up
/// through the host's data provider, which has no such tables here, so nothing is locked.
/// </summary>
public class EshopManagerTests
{
    /// <summary>
    /// A JSON client of the API, with the given credentials in the X-EM headers (none when login is null).
    /// </summary>
    private static HttpClient Api(Shop shop, string? login = Shop.AdminEmail, string? password = Shop.AdminPassword)
    {
        // Each call builds a new client, so headers set for one step never reach another.
        var client = shop.CreateClient();
        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        // With a null login neither X-EM header is sent, which is how the tests reach the
        // missing-credentials answer.
        if (login != null)
        {
            client.DefaultRequestHeaders.Add("X-EM-Login", login);
            client.DefaultRequestHeaders.Add("X-EM-Password", password);
        }
        return client;
    }

    private static async Task<JsonElement> AnswerAsync(HttpResponseMessage response, HttpStatusCode status)
    {
        // The status is checked first, so a wrong status fails here with both codes shown rather
        // than later in parsing or in a message comparison. The body is read as JSON for error
        // statuses too, so every refusal asserted here must still answer with a JSON object.
        Assert.Equal(status, response.StatusCode);
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    /// <summary>
    /// The action is appended as given, and the tests call some actions in lower case
    /// (getallproducts) and others in Pascal case, so both spellings must route. The default
    /// expected status is OK, and failed updates such as an unknown id or a blank name are expected
    /// with that status too.
    /// </summary>
    private static async Task<JsonElement> GetAsync(HttpClient api, string action, HttpStatusCode status = HttpStatusCode.OK) =>
        await AnswerAsync(await api.GetAsync("/EshopManager/" + action), status);

    private static async Task<JsonElement> PostAsync(HttpClient api, string action, object body, HttpStatusCode status = HttpStatusCode.OK) =>
        await AnswerAsync(await api.PostAsJsonAsync("/EshopManager/" + action, body), status);

    /// <summary>
    /// Joins isSuccess and message into one string, e.g. "True Updated." or "False SKUName is
    /// empty.", so one equality checks both the flag and the text.
    /// </summary>
    private static string Message(JsonElement result) => $"{result.GetProperty("isSuccess").GetBoolean()} {result.GetProperty("message").GetString()}";

    /// <summary>
    /// The message of each item of a bulk answer, by the id under the given name.
    /// </summary>
    private static Dictionary<int, string> Items(JsonElement answer, string id) =>
        answer.GetProperty("items").EnumerateArray().ToDictionary(i => i.GetProperty(id).GetInt32(), Message);

    /// <summary>
    /// Single throws when no element or more than one carries the id, so a missing or duplicated
    /// entry fails here.
    /// </summary>
    private static JsonElement ById(JsonElement list, string id, int value) =>
        list.EnumerateArray().Single(e => e.GetProperty(id).GetInt32() == value);

    /// <summary>
    /// Keeps the answer's order, so a comparison such as Administrators,Guests,Registered also pins
    /// the order the server returns.
    /// </summary>
    private static string Names(JsonElement list) => string.Join(",", list.EnumerateArray().Select(e => e.GetProperty("name").GetString()));

    [Fact]
    public async Task Ping_answers_and_login_tells_missing_wrong_and_good_credentials_apart()
    {
        await using var shop = new Shop();
        // No credentials: ping and login must answer without them.
        var api = Api(shop, null);
        Assert.Equal("True EshopManager API je dostupné.", Message(await GetAsync(api, "ping")));
        // Only the login is sent, so the missing password gives 400; a wrong password and an
        // unknown user both give 401 and are told apart only by their messages.
        Assert.Equal("False Login a heslo musí být vyplněné.", Message(await PostAsync(api, "login", new { login = Shop.AdminEmail }, HttpStatusCode.BadRequest)));
        Assert.Equal("False Nesprávné heslo.", Message(await PostAsync(api, "login", new { login = Shop.AdminEmail, password = "admin " }, HttpStatusCode.Unauthorized)));
        Assert.Equal("False Uživatel neexistuje.", Message(await PostAsync(api, "login", new { login = "nikdo@example.cz", password = "x" }, HttpStatusCode.Unauthorized)));
        // Spaces around the login are accepted, while a password ending in a space was refused
        // above.
        Assert.Equal("True Přihlášení bylo úspěšné.", Message(await PostAsync(api, "login", new { login = " " + Shop.AdminEmail + " ", password = Shop.AdminPassword })));
    }

    [Fact]
    public async Task The_other_calls_take_any_customers_basic_or_header_credentials_and_refuse_missing_or_wrong_ones()
    {
        await using var shop = new Shop();
        // Calls other than ping and login go through the same credential check, with the same
        // messages and statuses as login.
        Assert.Equal("False Login a heslo musí být vyplněné.", Message(await GetAsync(Api(shop, null), "GetAllRoles", HttpStatusCode.BadRequest)));
        Assert.Equal("False Nesprávné heslo.", Message(await GetAsync(Api(shop, Shop.AdminEmail, "wrong"), "GetAllRoles", HttpStatusCode.Unauthorized)));

        var basic = Api(shop, null);
        // The scheme is written in lower case and the credentials are the ordinary customer's, so
        // any case of the scheme works and no administrator is needed. The three roles are the
        // seeded ones.
        basic.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("basic", Convert.ToBase64String(Encoding.UTF8.GetBytes($"{Shop.CustomerEmail}:{Shop.CustomerPassword}")));
        Assert.Equal(3, (await GetAsync(basic, "GetAllRoles")).GetArrayLength());
        // A basic header that can't be read gives way to the X-EM headers.
        var headers = Api(shop);
        headers.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", "not base64!");
        // The X-EM headers here carry the administrator, so the answer proves the fallback rather
        // than an anonymous pass.
        Assert.Equal(3, (await GetAsync(headers, "GetAllRoles")).GetArrayLength());
    }

    [Fact]
    public async Task Customers_are_listed_with_their_roles_and_updated_with_an_untrimmed_password()
    {
        await using var shop = new Shop();
        var api = Api(shop);
        var customers = await GetAsync(api, "GetAllUsers");
        // Order() makes the check independent of the order customers are listed in.
        Assert.Equal(new[] { 1, 2, 3, 4 }, customers.EnumerateArray().Select(c => c.GetProperty("userID").GetInt32()).Order());
        var novak = ById(customers, "userID", 2);
        // Customer 2 is the one signing in with Shop.CustomerEmail below.
        Assert.Equal(("jnovak", "Registered", true), (novak.GetProperty("username").GetString(), Names(novak.GetProperty("roles")), novak.GetProperty("isEditable").GetBoolean()));

        // The username is read back as "novak" without its spaces, while the password is kept with
        // them: " nové heslo " then signs in.
        Assert.Equal("True Customer byl úspěšně upraven.", Message(await PostAsync(api, "UpdateUser", new { id = 2, username = " novak ", isActive = true, password = " nové heslo " })));
        var login = Api(shop, null);
        Assert.Equal("True Přihlášení bylo úspěšné.", Message(await PostAsync(login, "login", new { login = Shop.CustomerEmail, password = " nové heslo " })));
        Assert.Equal("novak", ById(await GetAsync(api, "GetAllUsers"), "userID", 2).GetProperty("username").GetString());

        // No password is sent; deactivating alone turns the next login into a 401 with its own
        // message.
        Assert.Equal("True Customer byl úspěšně upraven.", Message(await PostAsync(api, "UpdateUser", new { id = 2, username = "novak", isActive = false })));
        Assert.Equal("False Účet není aktivní.", Message(await PostAsync(login, "login", new { login = Shop.CustomerEmail, password = " nové heslo " }, HttpStatusCode.Unauthorized)));
        // An unknown id is no HTTP error: the default OK status comes back with isSuccess false.
        Assert.Equal("False Customer Id=99 nebyl nalezen.", Message(await PostAsync(api, "UpdateUser", new { id = 99 })));
    }

    [Fact]
    public async Task Roles_are_created_assigned_removed_and_deleted_but_system_roles_stay()
    {
        await using var shop = new Shop();
        var api = Api(shop);
        var roles = await GetAsync(api, "GetAllRoles");
        Assert.Equal("Administrators,Guests,Registered", Names(roles));
        // None of the three seeded roles may be deleted.
        Assert.All(roles.EnumerateArray(), r => Assert.False(r.GetProperty("isDeletable").GetBoolean()));

        // The name's spaces are trimmed; the new role gets id 4, after the three seeded ones, and
        // that id is used below.
        var created = await PostAsync(api, "CreateRole", new { name = " Velkoobchod ", systemName = "Wholesale", active = true });
        Assert.Equal(("True Role created.", 4, "Velkoobchod"), (Message(created), created.GetProperty("id").GetInt32(), created.GetProperty("name").GetString()));
        // The duplicate check ignores case (velkoobchod matches Velkoobchod) and answers 400.
        Assert.Equal("False Role with that name already exists.", Message(await PostAsync(api, "CreateRole", new { name = "velkoobchod", systemName = "Other" }, HttpStatusCode.BadRequest)));

        // Customer 77 gets its own failed item while 2 and 3 succeed; role 99 doesn't exist and
        // fails no item, so unknown target ids are skipped.
        var assigned = Items(await PostAsync(api, "AssignRolesToCustomers", new { customerIds = new[] { 2, 3, 77 }, targetIds = new[] { 4, 99 } }), "customerId");
        Assert.Equal(new Dictionary<int, string> { [77] = "False Customer not found.", [2] = "True Roles added.", [3] = "True Roles added." }, assigned);
        // Assigning a role that is already held still succeeds, with a message that nothing was
        // added.
        Assert.Equal("True No new roles to add (already assigned).", Items(await PostAsync(api, "AssignRolesToCustomers", new { customerIds = new[] { 2 }, targetIds = new[] { 4 } }), "customerId")[2]);
        Assert.Equal("Registered,Velkoobchod", Names(ById(await GetAsync(api, "GetAllUsers"), "userID", 2).GetProperty("roles")));
        Assert.Equal("True Roles removed.", Items(await PostAsync(api, "RemoveRolesFromCustomers", new { customerIds = new[] { 3 }, targetIds = new[] { 4 } }), "customerId")[3]);

        // Role 1 is refused in its own item without stopping role 4. "Removed from customers: 1"
        // counts customer 2 only, because role 4 was taken from customer 3 just before.
        var deleted = Items(await PostAsync(api, "DeleteRoles", new { roleIds = new[] { 1, 4 } }), "roleId");
        Assert.Equal("False Role 'Administrators' is protected and cannot be deleted.", deleted[1]);
        Assert.Equal("True Deleted. Removed from customers: 1, removed ACL records: 0.", deleted[4]);
        Assert.Equal("Registered", Names(ById(await GetAsync(api, "GetAllUsers"), "userID", 2).GetProperty("roles")));
    }

    [Fact]
    public async Task Products_are_listed_and_renamed_and_take_categories_and_roles()
    {
        await using var shop = new Shop();
        var api = Api(shop);
        var sticks = ById(await GetAsync(api, "getallproducts"), "id", 2);
        Assert.Equal(("Trekové hole", "HOL-2", "Outdoor"), (sticks.GetProperty("skuName").GetString(), sticks.GetProperty("skuNumber").GetString(), Names(sticks.GetProperty("categories"))));

        Assert.Equal("True Updated.", Message(await PostAsync(api, "UpdateProduct", new { id = 2, skuName = " Trekové hole Pro ", skuNumber = " HOL-3 " })));
        Assert.Equal("True No changes.", Message(await PostAsync(api, "UpdateProduct", new { id = 2, skuName = "Trekové hole Pro", skuNumber = "HOL-3" })));
        Assert.Equal("False SKUName is empty.", Message(await PostAsync(api, "UpdateProduct", new { id = 2, skuName = " " })));

        // Category 99 doesn't exist and is skipped without failing the item.
        Assert.Equal("True Categories added.", Items(await PostAsync(api, "AssignProductsToCategories", new { productIds = new[] { 2 }, targetIds = new[] { 3, 99 } }), "productId")[2]);
        // Removing category 1, Outdoor, leaves product 2 only in category 3, as read back below.
        Assert.Equal("True Categories removed.", Items(await PostAsync(api, "RemoveCategoriesFromProducts", new { productIds = new[] { 2 }, targetIds = new[] { 1 } }), "productId")[2]);
        // Role 2 is Registered, as the read-back shows; product 50 doesn't exist.
        var acl = Items(await PostAsync(api, "AssignProductsToRoles", new { productIds = new[] { 2, 50 }, targetIds = new[] { 2 } }), "productId");
        Assert.Equal(new Dictionary<int, string> { [50] = "False Product not found.", [2] = "True Roles added." }, acl);
        // Limited to registered customers: a guest finds it neither by its page nor by search.
        var guest = shop.Browse();
        Assert.Equal(HttpStatusCode.NotFound, (await guest.GetAsync("/trekove-hole")).StatusCode);
        Assert.DoesNotContain("/trekove-hole", await guest.GetPageAsync("/search?q=hole"));
        sticks = ById(await GetAsync(api, "getallproducts"), "id", 2);
        Assert.Equal(("Trekové hole Pro", "HOL-3", "Svítilny", "Registered"),
            (sticks.GetProperty("skuName").GetString(), sticks.GetProperty("skuNumber").GetString(), Names(sticks.GetProperty("categories")), Names(sticks.GetProperty("roles"))));

        // Removing the only role empties the product's ACL, and guests see it again.
        Assert.Equal("True Roles removed.", Items(await PostAsync(api, "RemoveRolesFromProducts", new { productIds = new[] { 2 }, targetIds = new[] { 2 } }), "productId")[2]);
        Assert.Equal(0, ById(await GetAsync(api, "getallproducts"), "id", 2).GetProperty("roles").GetArrayLength());
        Assert.Equal(HttpStatusCode.OK, (await guest.GetAsync("/trekove-hole")).StatusCode);
        Assert.Contains("/trekove-hole", await guest.GetPageAsync("/search?q=hole"));
    }

    [Fact]
    public async Task Categories_hidden_ones_included_are_listed_created_renamed_and_deleted_unless_they_have_children()
    {
        await using var shop = new Shop();
        // Category 3 is unpublished straight through the repository before any API call, so the
        // list below shows that hidden categories are included.
        await shop.WithServicesAsync(async services =>
        {
            var repository = services.GetRequiredService<IRepository<Category>>();
            var lamps = await repository.GetByIdAsync(3);
            lamps.Published = false;
            await repository.UpdateAsync(lamps);
        });
        var api = Api(shop);
        var categories = await GetAsync(api, "getallcategories");
        Assert.Equal("Outdoor,Svítilny,Batohy", Names(categories));
        Assert.Equal("Outdoor", ById(categories, "id", 2).GetProperty("parentCategoryName").GetString());

        // The new category becomes id 4, the id refused a rename below.
        Assert.Equal("True Category created under 'Outdoor'.", Message(await PostAsync(api, "createcategory", new { name = " Stany ", parentCategoryId = 1 })));
        // The name clash ignores case and comes back with the OK status like the other failed
        // updates here.
        Assert.Equal("False Category with that name already exists under parent 'Outdoor'.", Message(await PostAsync(api, "createcategory", new { name = "stany", parentCategoryId = 1 })));
        Assert.Equal("False Parent category not found.", Message(await PostAsync(api, "createcategory", new { name = "Stany", parentCategoryId = 77 })));
        Assert.Equal("True Category updated.", Message(await PostAsync(api, "updatecategory", new { id = 3, name = "Čelovky" })));
        // Id 4 is the new Stany; Batohy, id 2, shares its parent Outdoor, so the rename is
        // refused.
        Assert.Equal("False Category with that name already exists under the same parent.", Message(await PostAsync(api, "updatecategory", new { id = 4, name = "Batohy" })));

        // Limiting category 2 to Administrators hides its page from a guest until the role is
        // removed.
        Assert.Equal("True Roles added.", Items(await PostAsync(api, "AssignRolesToCategories", new { categoryIds = new[] { 2 }, targetIds = new[] { 1 } }), "categoryId")[2]);
        Assert.Equal("Administrators", Names(ById(await GetAsync(api, "getallcategories"), "id", 2).GetProperty("roles")));
        var guest = shop.Browse();
        Assert.Equal(HttpStatusCode.NotFound, (await guest.GetAsync("/batohy")).StatusCode);
        Assert.Equal("True Roles removed.", Items(await PostAsync(api, "RemoveRolesFromCategories", new { categoryIds = new[] { 2 }, targetIds = new[] { 1 } }), "categoryId")[2]);
        Assert.Equal(HttpStatusCode.OK, (await guest.GetAsync("/batohy")).StatusCode);

        // Category 1 still has children (Batohy and Stany) and is refused; category 3 goes with
        // its one product mapping.
        var deleted = Items(await PostAsync(api, "deletecategories", new { categoryIds = new[] { 1, 3 } }), "categoryId");
        Assert.Equal("False Category has child categories and cannot be deleted (non-cascade).", deleted[1]);
        Assert.Equal("True Deleted. Removed product-category mappings: 1.", deleted[3]);
        // The renamed category 3 is gone and the new category is listed last.
        Assert.Equal("Outdoor,Batohy,Stany", Names(await GetAsync(api, "getallcategories")));
    }
}
