/*
 * Sets up dependency injection and the HTTP request pipeline for the web host. The constructor
 * replaces the global Serilog logger. ConfigureServices binds AppSettings and registers singletons
 * for data access, the registry, EFT clients and licensing, along with the monitoring service, the
 * license update service when enabled, and an AutoMapper mapper. Configure fixes the middleware
 * order.
 */
using System.Diagnostics.CodeAnalysis;
using AutoMapper;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Oracle.Bridge.Data;
using Oracle.Bridge.Model;
using Serilog;
using Oracle.Bridge.Util;
using Oracle.Bridge.Services;

namespace Oracle.Bridge
{
    [ExcludeFromCodeCoverage]
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
            // ReadFrom.Configuration is applied after the coded defaults, so entries in the
            // Serilog configuration section can override these minimum levels.
            Log.Logger = new LoggerConfiguration()
                .Enrich.FromLogContext()
                .MinimumLevel.Debug()
                .MinimumLevel.Override("Microsoft", Serilog.Events.LogEventLevel.Warning)
                .MinimumLevel.Override("Microsoft.AspNetCore", Serilog.Events.LogEventLevel.Warning)
                .ReadFrom.Configuration(Configuration)
                .CreateLogger();
        }

        public IConfiguration Configuration { get; }

        public void ConfigureServices(IServiceCollection services)
        {
            services.AddControllersWithViews();

            #region Service Config

            services.Configure<AppSettings>(Configuration.GetSection("AppSettings"));
            // The section is bound twice: once as IOptions<AppSettings> for injected services, and
            // once here as a plain object so registration choices can be made during startup.
            AppSettings appSettings = Configuration.GetSection("AppSettings").Get<AppSettings>() ?? new AppSettings();

            services.AddSingleton(Configuration);

            // Enable logging
            services.AddLogging();

            // Monitors the bridge store DB for pending transactions
            services.AddHostedService<MonitoringService>();

            // Manages DB connections for the bridge store
            services.AddSingleton<IDbFactory, DbFactory>();

            // Allows reading/writing windows registry settings
            services.AddSingleton<IRegistryWrapper, WindowsRegistry>();

            // Allows creating new client instances for communicating with EFTClient
            services.AddSingleton<IEFTClientIPAsyncFactory, EFTClientIPAsyncFactory>();

            // Allows checking and updating certificates/licenses
            services.AddSingleton<ILicenseService, LicenseService>();
            // If the AppSettings section is missing, the class defaults apply; when the flag is
            // false, no background renewal runs.
            if (appSettings.UpdateLicensePreExpiry)
            {
                services.AddHostedService<LicenseUpdateService>();
            }

            services.AddSingleton<IBridgeDataStore, BridgeDataStoreSQLite>();

            services.AddSingleton<IOracleRepository, OracleRepository>();

            // This second AddLogging adds console, debug and Serilog providers. SetMinimumLevel
            // applies to the whole logging builder, not just the debug provider.
            services.AddLogging
                (loggingBuilder =>
                    {
                        loggingBuilder.AddConsole();
                        loggingBuilder.AddDebug().SetMinimumLevel(LogLevel.Debug);
                        loggingBuilder.AddSerilog();
                    }
                );

            // Requests and responses map in both directions, and responses also map to stored
            // responses. The one mapper built here is shared as a singleton.
            var mapperConfig = new MapperConfiguration(cfg =>
               {
                   cfg.CreateMap<TransactionRequest, TransactionResponse>();
                   cfg.CreateMap<TransactionResponse, TransactionRequest>();
                   cfg.CreateMap<TransactionResponse, StoredTransactionResponse>();
               });

            services.AddSingleton(mapperConfig.CreateMapper());

            #endregion
        }

        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }
            else
            {
                // Outside development, unhandled exceptions re-execute the /Home/Error route, and
                // HSTS headers are sent.
                app.UseExceptionHandler("/Home/Error");
                app.UseHsts();
            }

            // required to specify our new url path
            app.UsePathBase("/Customers.Oracle.Bridge");

            app.UseStaticFiles();

            // Registered before the endpoints, so it logs the requests that they handle.
            app.UseSerilogRequestLogging();

            app.UseRouting();

            app.UseAuthorization();

            app.UseEndpoints(endpoints =>
            {
                // For example, a request to /Customers.Oracle.Bridge with nothing after it reaches
                // Home's Index action, and id may be omitted.
                endpoints.MapControllerRoute(
                    name: "default",
                    pattern: "{controller=Home}/{action=Index}/{id?}");
            });
        }
    }
}
