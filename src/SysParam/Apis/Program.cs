/*
 * Runs a web API whose host is built with the generic host's default settings and configured by
 * Startup. ConfigureServices registers controllers, API versioning, a SQLite-backed
 * DictionaryDbContext, a header-based authentication scheme and the category repository and
 * parameter service. Configure then creates the database if it is missing and builds the request
 * pipeline, which needs routing, authentication and authorization in that order before endpoints
 * are mapped.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Authentication;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using GALREVAN.Dictionary.Business;
using Stubs;

namespace GALREVAN.Dictionary.Host.SysParam.Apis
{
    public class Program
    {
        public static void Main(string[] args)
        {
            CreateHostBuilder(args).Build().Run();
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Microsoft.Extensions.Hosting.Host.CreateDefaultBuilder(args)
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    webBuilder.UseStartup<Startup>();
                });
    }

    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddControllers();
            services.AddApiVersioning();
            // The connection string is read from the configuration entry named "Dictionary".
            // AddDbContext registers the context as scoped, so each request gets its own instance.
            services.AddDbContext<DictionaryDbContext>(options => options.UseSqlite(Configuration.GetConnectionString("Dictionary")));
            // The stand-in in stubs/ signs requests in, in place of the sign-in service.
            services.AddAuthentication(HeaderAuthenticationHandler.SchemeName)
                .AddScheme<AuthenticationSchemeOptions, HeaderAuthenticationHandler>(HeaderAuthenticationHandler.SchemeName, null);
            // Both registrations are scoped, so within one request the repository and the service
            // share that request's DbContext.
            services.AddScoped<ISysParamCategoryRepository, SysParamCategoryRepository>();
            services.AddScoped<ISysParamService, SysParamService>();
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env, DictionaryDbContext context)
        {
            // EnsureCreated builds the database and schema only when they don't exist and applies
            // no migrations. It runs once at startup, before any request is served.
            context.Database.EnsureCreated();

            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }

            // Routing must come first so that authentication and authorization can see which
            // endpoint was selected, and authentication must run before authorization so a user
            // exists to check.
            app.UseRouting();
            app.UseAuthentication();
            app.UseAuthorization();

            app.UseEndpoints(endpoints =>
            {
                // The root path answers with plain text apart from the versioned controller
                // routes.
                endpoints.MapGet("/", async context =>
                {
                    await context.Response.WriteAsync("Hello World!");
                });
                endpoints.MapControllers();
            });
        }
    }
}
