/*
 * Integration tests that start the whole program on a temporary SQLite file and drive the category
 * and parameter endpoints over HTTP, reading the data member out of each answer's envelope. All
 * tests in the class share one factory and therefore one database, so each test that writes
 * records signs in as a fresh application Guid instead of clearing tables. Helpers build signed-in
 * clients from request headers, create records and pull keys out of a page.
 */
using GALREVAN.Dictionary.Host.SysParam.Apis;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Xunit;

namespace Dictionary.Tests
{
    /// <summary>
    /// Runs the real program on a temporary SQLite file.
    /// </summary>
    public class ServiceFactory : WebApplicationFactory<Program>
    {
        /// <summary>
        /// A new Guid in the file name gives each factory its own database, so a run does not start
        /// on an earlier run's data.
        /// </summary>
        private readonly string _database = Path.Combine(Path.GetTempPath(), $"dictionary-{Guid.NewGuid()}.db");

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            // Adds an in-memory connection string under ConnectionStrings:Dictionary, pointing the
            // host at the temporary file.
            builder.ConfigureAppConfiguration(config => config.AddInMemoryCollection(new Dictionary<string, string>
            {
                ["ConnectionStrings:Dictionary"] = $"Data Source={_database}"
            }));
        }
    }

    /// <summary>
    /// IClassFixture makes xUnit build one ServiceFactory for the class and hand it to every test
    /// instance.
    /// </summary>
    public class ServiceTests : IClassFixture<ServiceFactory>
    {
        private readonly ServiceFactory _factory;

        public ServiceTests(ServiceFactory factory)
        {
            _factory = factory;
        }

        private const string Categories = "/v1.0/sys-param-categories";

        /// <summary>
        /// A client signed in through the stand-in as a user of the given application.
        /// </summary>
        private HttpClient Client(Guid applicationId)
        {
            var client = _factory.CreateClient();
            // Each client gets a new user Guid. HeaderAuthenticationHandler turns these two
            // headers into the UserId and ApplicationId claims that ExecuteFunction parses.
            client.DefaultRequestHeaders.Add("X-User-Id", Guid.NewGuid().ToString());
            client.DefaultRequestHeaders.Add("X-Application-Id", applicationId.ToString());
            return client;
        }

        private static async Task<JsonNode> Body(HttpResponseMessage response)
            => JsonNode.Parse(await response.Content.ReadAsStringAsync());

        /// <summary>
        /// Awaits the request, then takes the data member of the envelope. It is null when the
        /// action answered null, as a lookup of a missing record does.
        /// </summary>
        private static async Task<JsonNode> Data(Task<HttpResponseMessage> response)
            => (await Body(await response))["data"];

        /// <summary>
        /// Posts only key and value and returns the new id as a string, ready to drop into routes.
        /// </summary>
        private static async Task<string> CreateCategory(HttpClient client, string key, string value = "v")
            => (string)(await Data(client.PostAsJsonAsync(Categories, new { key, value })))["id"];

        private const string Params = "/v1.0/sys-params";

        /// <summary>
        /// Parameters name their category by key; calls that give none use general.
        /// </summary>
        private static Task<JsonNode> CreateParam(HttpClient client, string key, string value = "v", string categoryKey = "general")
            => Data(client.PostAsJsonAsync(Params, new { key, value, categoryKey }));

        /// <summary>
        /// Keeps the server's order, so asserting on the array checks sorting as well.
        /// </summary>
        private static string[] Keys(JsonNode page) => page["content"].AsArray().Select(x => (string)x["key"]).ToArray();

        [Fact]
        public async Task RootAnswersTheGreeting()
        {
            // Uses a client without headers, so this route must answer without sign-in.
            Assert.Equal("Hello World!", await _factory.CreateClient().GetStringAsync("/"));
        }

        [Fact]
        public async Task CategoriesNeedASignedInUser()
        {
            // With no headers, the handler answers NoResult, and the Authorize attribute on
            // ApiControllerBase turns the anonymous request into 401.
            var response = await _factory.CreateClient().GetAsync("/v1.0/sys-param-categories");
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        }

        [Fact]
        public async Task ListCategoriesFiltersSortsAndPages()
        {
            var client = Client(Guid.NewGuid());
            await CreateCategory(client, "banana");
            await CreateCategory(client, "mango");
            await CreateCategory(client, "kiwi", "tangy");
            await CreateCategory(client, "pear");
            await CreateCategory(client, "orange");
            // The filter matches "an" in Key or Value: banana, mango and orange by key, kiwi by
            // its value tangy, and not pear, which gives 4. Sorted by -Key they run orange, mango,
            // kiwi, banana. Page 2 of size 2 skips (2 - 1) * 2 = 2 and takes kiwi and banana, and
            // TotalPages is (4 + 2 - 1) / 2 = 2.
            var page = await Data(client.GetAsync($"{Categories}?page=2&size=2&sort=-Key&filter={{\"fullTextSearch\":\"an\"}}"));
            Assert.Equal(new[] { "kiwi", "banana" }, Keys(page));
            Assert.Equal(4, (int)page["totalRecords"]);
            Assert.Equal(2, (int)page["totalPages"]);
        }

        [Fact]
        public async Task GetCategoryById()
        {
            var client = Client(Guid.NewGuid());
            var id = await CreateCategory(client, "colors");
            Assert.Equal("colors", (string)(await Data(client.GetAsync($"{Categories}/{id}")))["key"]);
        }

        [Fact]
        public async Task CreateCategoryInTheCallersApplication()
        {
            var applicationId = Guid.NewGuid();
            // The body names another application, but SaveAsync overwrites ApplicationId with the
            // one it is handed, so the caller's application is expected to win. The empty Id
            // becomes a new Guid.
            var category = await Data(Client(applicationId).PostAsJsonAsync(Categories, new { key = "k", value = "v", applicationId = Guid.NewGuid() }));
            Assert.Equal(applicationId, (Guid)category["applicationId"]);
            Assert.NotEqual(Guid.Empty, (Guid)category["id"]);
        }

        [Fact]
        public async Task UpdateCategoryKeepsWhatTheBodyLeavesOut()
        {
            var client = Client(Guid.NewGuid());
            var id = await CreateCategory(client, "sizes");
            // The body sends only value, and the key set at creation is expected to survive the
            // update.
            var category = await Data(client.PutAsJsonAsync($"{Categories}/{id}", new { value = "changed" }));
            Assert.Equal("sizes", (string)category["key"]);
            Assert.Equal("changed", (string)category["value"]);

            // An id the application does not hold is expected to fail with 400 and the
            // CategoryNotFound text. ExecuteFunction copies that message from an ArgumentException
            // into the Response.
            var unknown = await client.PutAsJsonAsync($"{Categories}/{Guid.NewGuid()}", new { value = "changed" });
            Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
            Assert.Equal("CategoryNotFound", (string)(await Body(unknown))["message"]);

            // A 51-character key is expected to be refused with 400.
            var tooLong = await client.PutAsJsonAsync($"{Categories}/{id}", new { key = new string('k', 51) });
            Assert.Equal(HttpStatusCode.BadRequest, tooLong.StatusCode);
        }

        [Fact]
        public async Task DeletedCategoryNeitherListsNorReads()
        {
            var client = Client(Guid.NewGuid());
            var id = await CreateCategory(client, "gone");
            // DeleteManyAsync returns the entities it marked, so the answer shows isDeleted as
            // true.
            Assert.True((bool)(await Data(client.DeleteAsync($"{Categories}/{id}")))["isDeleted"]);
            // Records drops marked rows, so FindAsync yields null and the envelope's data is null.
            Assert.Null(await Data(client.GetAsync($"{Categories}/{id}")));
            Assert.Empty(Keys(await Data(client.GetAsync(Categories))));
        }

        [Fact]
        public async Task DeleteManyCategoriesSkipsUnknownIds()
        {
            var client = Client(Guid.NewGuid());
            // Two saved ids and one that was never saved.
            var ids = new[] { await CreateCategory(client, "a"), await CreateCategory(client, "b"), Guid.NewGuid().ToString() };
            // DeleteManyAsync selects only the ids it finds in the application, so the unknown one
            // drops out and 2 come back.
            Assert.Equal(2, (await Data(client.PostAsJsonAsync($"{Categories}/delete/many", ids))).AsArray().Count);
            Assert.Empty(Keys(await Data(client.GetAsync(Categories))));
        }

        [Fact]
        public async Task ApplicationDoesNotSeeAnotherApplicationsCategories()
        {
            var id = await CreateCategory(Client(Guid.NewGuid()), "private");
            var other = Client(Guid.NewGuid());
            // Query filters on the caller's application, so the other application lists nothing,
            // reads null and deletes nothing.
            Assert.Empty(Keys(await Data(other.GetAsync(Categories))));
            Assert.Null(await Data(other.GetAsync($"{Categories}/{id}")));
            Assert.Empty((await Data(other.PostAsJsonAsync($"{Categories}/delete/many", new[] { id }))).AsArray());
        }

        [Fact]
        public async Task ListParamsSortsAndPages()
        {
            var client = Client(Guid.NewGuid());
            await CreateParam(client, "a");
            await CreateParam(client, "b");
            await CreateParam(client, "c");
            // Sorted descending, the three keys run c, b, a. Page 1 of size 2 keeps c and b, while
            // totalRecords counts all 3.
            var page = await Data(client.GetAsync($"{Params}?page=1&size=2&sort=-Key"));
            Assert.Equal(new[] { "c", "b" }, Keys(page));
            Assert.Equal(3, (int)page["totalRecords"]);
        }

        [Fact]
        public async Task UiSettingsListOnlyThatCategoryWithoutSigningIn()
        {
            var applicationId = Guid.NewGuid();
            // Two separate clients of the same application, each signed in as its own user.
            await CreateParam(Client(applicationId), "theme", categoryKey: "ui-settings");
            await CreateParam(Client(applicationId), "smtp", categoryKey: "mail");
            // The client has no headers. The application comes from the applicationId query value,
            // which ExecuteFunction parses into the Guid? it passes on.
            var page = await Data(_factory.CreateClient().GetAsync($"/v1.0/ui-settings-params?applicationId={applicationId}"));
            Assert.Equal(new[] { "theme" }, Keys(page));
        }

        [Fact]
        public async Task ParamsByCategoryAddTheParentApplicationsWhenAsked()
        {
            var parentId = Guid.NewGuid();
            var client = Client(Guid.NewGuid());
            await CreateParam(client, "own", categoryKey: "shared");
            await CreateParam(client, "other", categoryKey: "elsewhere");
            await CreateParam(Client(parentId), "inherited", categoryKey: "shared");
            // Without parentAppId, only the caller's own shared parameter shows; the one in
            // elsewhere fails the category check.
            Assert.Equal(new[] { "own" }, Keys(await Data(client.GetAsync($"{Params}/shared/params"))));
            // With the parent named, the parent's row joins, and the default sort by Key ascending
            // puts inherited before own.
            Assert.Equal(new[] { "inherited", "own" }, Keys(await Data(client.GetAsync($"{Params}/shared/params?parentAppId={parentId}"))));
        }

        [Theory]
        [InlineData("{0}")]
        [InlineData("by-key/{1}")]
        [InlineData("by-value/{2}")]
        public async Task GetParamByIdKeyOrValue(string route)
        {
            var client = Client(Guid.NewGuid());
            // A decoy is saved first with a different key and value, so matching on the wrong
            // field would not give the wanted id.
            await CreateParam(client, "decoy", "other");
            var id = (string)(await CreateParam(client, "wanted", "found"))["id"];
            // string.Format fills {0}, {1} and {2} with the id, key and value. A route ignores the
            // arguments it has no placeholder for.
            var param = await Data(client.GetAsync($"{Params}/{string.Format(route, id, "wanted", "found")}"));
            Assert.Equal(id, (string)param["id"]);
        }

        [Fact]
        public async Task CreateParamsShareTheCategoryOfTheirKey()
        {
            var client = Client(Guid.NewGuid());
            var first = await CreateParam(client, "a", categoryKey: "new-category");
            var second = await CreateParam(client, "b", categoryKey: "new-category");
            // Both parameters are expected to point at one category. The listing below must hold
            // exactly that one, with the key also as its value.
            Assert.Equal((string)first["categoryId"], (string)second["categoryId"]);
            var category = (await Data(client.GetAsync(Categories)))["content"].AsArray().Single();
            Assert.Equal((string)first["categoryId"], (string)category["id"]);
            Assert.Equal("new-category", (string)category["value"]);
        }

        [Fact]
        public async Task UpdateParam()
        {
            var client = Client(Guid.NewGuid());
            var id = (string)(await CreateParam(client, "k", "old"))["id"];
            // The PUT answers the saved record, and the follow-up GET shows the change was stored.
            Assert.Equal("new", (string)(await Data(client.PutAsJsonAsync($"{Params}/{id}", new { key = "k", value = "new" })))["value"]);
            Assert.Equal("new", (string)(await Data(client.GetAsync($"{Params}/{id}")))["value"]);

            // SysParamNotFound is the text SysParamService passes to its base class.
            var unknown = await client.PutAsJsonAsync($"{Params}/{Guid.NewGuid()}", new { key = "k" });
            Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
            Assert.Equal("SysParamNotFound", (string)(await Body(unknown))["message"]);
        }

        [Fact]
        public async Task DeleteParamAnswersItsIdAndKey()
        {
            var client = Client(Guid.NewGuid());
            var id = (string)(await CreateParam(client, "gone"))["id"];
            // The answer is expected to carry the id and, as its name, the parameter's key.
            var deleted = await Data(client.DeleteAsync($"{Params}/{id}"));
            Assert.Equal(id, (string)deleted["id"]);
            Assert.Equal("gone", (string)deleted["name"]);
            Assert.Null(await Data(client.GetAsync($"{Params}/{id}")));
        }

        [Fact]
        public async Task DeleteManyParamsAnswersTheIdsDeleted()
        {
            var client = Client(Guid.NewGuid());
            var id = (string)(await CreateParam(client, "a"))["id"];
            // One saved id and one unknown. Only the saved one is expected back, as a plain list
            // of ids.
            var deleted = await Data(client.PostAsJsonAsync($"{Params}/delete/many", new[] { id, Guid.NewGuid().ToString() }));
            Assert.Equal(new[] { id }, deleted.AsArray().Select(x => (string)x));
            Assert.Empty(Keys(await Data(client.GetAsync(Params))));
        }
    }
}
