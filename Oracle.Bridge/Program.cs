/*
 * Builds and runs the web host in either console mode or Windows service mode. Service mode is
 * used unless a debugger is attached or "--console" is passed. In service mode, appsettings.json
 * is read from the executable's folder, the host listens on the URLs configured there, and the
 * content root moves to that folder, since the current directory need not be the program folder.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Serilog;

namespace Oracle.Bridge
{
    [ExcludeFromCodeCoverage]
    public class Program
    {
        public static void Main(string[] args)
        {
            CreateHostBuilder(args).Build().Run();
        }

        public static IHostBuilder CreateHostBuilder(string[] args)
        {
            // For example, running with "--console" and no debugger gives isService false, so the
            // current directory is the base path and no configured URLs are applied.
            var isService = !(Debugger.IsAttached || args.Contains("--console"));
            string basePath = Directory.GetCurrentDirectory();
            IHostBuilder hostBuilder;

            if (isService)
            {
                var pathToExe = Process.GetCurrentProcess().MainModule?.FileName;
                basePath = Path.GetDirectoryName(pathToExe);
            }

            var config = new ConfigurationBuilder()
                .SetBasePath(basePath)
                .AddJsonFile("appsettings.json", true, true)
                .Build();

            hostBuilder = Host.CreateDefaultBuilder(args)
                .UseSerilog()
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    webBuilder.UseStartup<Startup>();

                    if (isService)
                    {
                        var urls = config.GetSection("WebHostSettings:Urls").Get<List<string>>();
                        // The URLs are read only in service mode; if the section is missing, the
                        // host's default URLs apply.
                        if (urls != null)
                            webBuilder.UseUrls(urls.ToArray());
                    }

                });

            if (isService)
            {
                hostBuilder.UseWindowsService()
                    .UseContentRoot(basePath);
            }

            return hostBuilder;
        }
    }
}
