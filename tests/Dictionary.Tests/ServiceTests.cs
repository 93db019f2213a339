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
        private readonly string _database = Path.Combine(Path.GetTempPath(), $"dictionary-{Guid.NewGuid()}.db");

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            builder.ConfigureAppConfiguration(config => config.AddInMemoryCollection(new Dictionary<string, string>
            {
                ["ConnectionStrings:Dictionary"] = $"Data Source={_database}"
            }));
        }
    }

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
            client.DefaultRequestHeaders.Add("X-User-Id", Guid.NewGuid().ToString());
            client.DefaultRequestHeaders.Add("X-Application-Id", applicationId.ToString());
            return client;
        }

        private static async Task<JsonNode> Body(HttpResponseMessage response)
            => JsonNode.Parse(await response.Content.ReadAsStringAsync());

        private static async Task<JsonNode> Data(Task<HttpResponseMessage> response)
            => (await Body(await response))["data"];

        private static async Task<string> CreateCategory(HttpClient client, string key, string value = "v")
            => (string)(await Data(client.PostAsJsonAsync(Categories, new { key, value })))["id"];

        private static string[] Keys(JsonNode page) => page["content"].AsArray().Select(x => (string)x["key"]).ToArray();

        [Fact]
        public async Task RootAnswersTheGreeting()
        {
            Assert.Equal("Hello World!", await _factory.CreateClient().GetStringAsync("/"));
        }

        [Fact]
        public async Task CategoriesNeedASignedInUser()
        {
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
            var category = await Data(Client(applicationId).PostAsJsonAsync(Categories, new { key = "k", value = "v", applicationId = Guid.NewGuid() }));
            Assert.Equal(applicationId, (Guid)category["applicationId"]);
            Assert.NotEqual(Guid.Empty, (Guid)category["id"]);
        }

        [Fact]
        public async Task UpdateCategoryKeepsWhatTheBodyLeavesOut()
        {
            var client = Client(Guid.NewGuid());
            var id = await CreateCategory(client, "sizes");
            var category = await Data(client.PutAsJsonAsync($"{Categories}/{id}", new { value = "changed" }));
            Assert.Equal("sizes", (string)category["key"]);
            Assert.Equal("changed", (string)category["value"]);

            var unknown = await client.PutAsJsonAsync($"{Categories}/{Guid.NewGuid()}", new { value = "changed" });
            Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
            Assert.Equal("CategoryNotFound", (string)(await Body(unknown))["message"]);

            var tooLong = await client.PutAsJsonAsync($"{Categories}/{id}", new { key = new string('k', 51) });
            Assert.Equal(HttpStatusCode.BadRequest, tooLong.StatusCode);
        }

        [Fact]
        public async Task DeletedCategoryNeitherListsNorReads()
        {
            var client = Client(Guid.NewGuid());
            var id = await CreateCategory(client, "gone");
            Assert.True((bool)(await Data(client.DeleteAsync($"{Categories}/{id}")))["isDeleted"]);
            Assert.Null(await Data(client.GetAsync($"{Categories}/{id}")));
            Assert.Empty(Keys(await Data(client.GetAsync(Categories))));
        }

        [Fact]
        public async Task DeleteManyCategoriesSkipsUnknownIds()
        {
            var client = Client(Guid.NewGuid());
            var ids = new[] { await CreateCategory(client, "a"), await CreateCategory(client, "b"), Guid.NewGuid().ToString() };
            Assert.Equal(2, (await Data(client.PostAsJsonAsync($"{Categories}/delete/many", ids))).AsArray().Count);
            Assert.Empty(Keys(await Data(client.GetAsync(Categories))));
        }

        [Fact]
        public async Task ApplicationDoesNotSeeAnotherApplicationsCategories()
        {
            var id = await CreateCategory(Client(Guid.NewGuid()), "private");
            var other = Client(Guid.NewGuid());
            Assert.Empty(Keys(await Data(other.GetAsync(Categories))));
            Assert.Null(await Data(other.GetAsync($"{Categories}/{id}")));
            Assert.Empty((await Data(other.PostAsJsonAsync($"{Categories}/delete/many", new[] { id }))).AsArray());
        }
    }
}
