using GALREVAN.Dictionary.Host.SysParam.Apis;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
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
    }
}
