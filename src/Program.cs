/*
 * Starts the service by resolving the server certificate, waiting for a phone system connection,
 * reading PBX parameters, fetching the public IP and configuring a daily rolling Serilog file log.
 * It then builds the web host and routes the phone system's Inserted, Updated and Deleted events
 * into the CallChecker singleton. Static fields hold state that the scheduled checks share.
 * isServiceRestarting stops the hourly certificate check and the per-minute port check from each
 * starting a restart while one is already under way.
 */
using Coravel;
using IniParser;
using O365Service.Helpers;
using O365Service.Hubs;
using O365SyncService;
using O365SyncService.Functions;
using O365SyncService.Helpers;
using O365SyncService.Tools;
using Serilog;
using Serilog.Exceptions;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using TCX.Configuration;


public class LogHelper
{

    /// <summary>
    /// The caller-info attributes make the compiler fill in the calling file path and line. Only
    /// the file name is printed, for example "Program.cs (42): text".
    /// </summary>
    public static void Log(string message, [System.Runtime.CompilerServices.CallerFilePath] string file = null, [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
    {

        Console.WriteLine("{0} ({1}): {2}", System.IO.Path.GetFileName(file), line, message);
    }
}
namespace O365SyncService
{
    using global::O365SyncService.Functions;
    using Microsoft.AspNetCore.Server.Kestrel.Core;
    using Microsoft.AspNetCore.Server.Kestrel.Https;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.DependencyInjection;

    public static class Program
    {
        public static PhoneSystem _phoneSystem = null;
        public static string PBXFQDN = null;
        public static string PBXPICKUPNUMBER = null;
        public static bool isServiceRestarting = false;

        public static CallChecker callCheck;
        public static CallCheckHelperMethods callCheckHelperMethods;

        public static string externalIpAddress;
        /// <summary>
        /// Built when the type is first used, so it is ready before Main starts. A missing
        /// config.json is tolerated, and indexer reads then return null.
        /// </summary>
        public static IConfiguration config = new ConfigurationBuilder()
        .AddJsonFile($"config.json", optional: true, reloadOnChange: true)
        .Build();
        public static IHost host;
        public static X509Certificate2 ServerCert;

        public static async Task Main(string[] args)
        {
            try
            {

            

                var version = O365Service.Services.LicenseService.GetFileVersion();
                Console.WriteLine($"Sürüm : {version}");

            if (Environment.UserInteractive)
            {
                // Joining the arguments with no separator matches a single "--version" argument.
                // Kill ends the process at once, skipping the host and logger setup.
                if (String.Join("", args) == "--version")
                {


                    Assembly assembly = Assembly.GetExecutingAssembly();
                    var fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(assembly.Location);
                    Console.WriteLine($"File version : {fileVersionInfo.FileVersion}");
                    System.Diagnostics.Process.GetCurrentProcess().Kill();


                }


            }

            // Must be set before the host is built, because the Kestrel HTTPS defaults in
            // CreateHostBuilder read this static field.
            ServerCert = CertHelper.GetCertificate();

            // Blocks until a connected phone system root is available; see PhoneSystemInstance.
            _phoneSystem = await PhoneSystemInstance();

            PBXFQDN = _phoneSystem.GetParameterByName("PBXPUBLICIP").Value;
            PBXPICKUPNUMBER = _phoneSystem.GetParameterByName("PICKUP").Value;


       
            using (var httpClient = new HttpClient())
            {
                // The response body is stored as-is. A failed request throws into the outer catch,
                // and Main then returns without starting the host.
                externalIpAddress = await httpClient.GetStringAsync(config["PublicIpUrl"]);

                Console.WriteLine("Your External IP is  " + externalIpAddress);

            }

              // Files roll daily and the last 31 are kept. 1073741824 bytes is 1024³, a 1 GiB cap
              // per file.
              Log.Logger = new LoggerConfiguration()

                    .Enrich.FromLogContext()
                    .Enrich
                    .WithMachineName()
                    .Enrich
                    .WithExceptionDetails()
                    .WriteTo
                    .File("logs/log.txt",
                            outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}", rollingInterval: RollingInterval.Day, retainedFileCountLimit: 31, fileSizeLimitBytes: 1073741824)

                    .CreateLogger();




            host = CreateHostBuilder(args).Build();
            callCheck = host.Services.GetRequiredService<CallChecker>();
            callCheckHelperMethods = host.Services.GetRequiredService<CallCheckHelperMethods>();

            // Runs before the event handlers are attached, so it handles calls that already exist
            // before change events start arriving.
            callCheckHelperMethods.CheckCallsBeforeCallCheck();

            // These are the same singletons that Startup's scheduler resolves from this container,
            // so events and the per-second Check share one CallChecker state.
            _phoneSystem.Inserted += callCheck.PhoneSystemInserted;
            _phoneSystem.Updated += callCheck.PhoneSystemUpdated;
            _phoneSystem.Deleted += callCheck.PhoneSystemDeleted;


                // Runs until the host shuts down; any exception escaping setup or the run ends up
                // in the catch below.
                await host.RunAsync();

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                Serilog.Log.Error(ex.ToString());
            }

        }



        /// <summary>
        /// Sets the flag first, so checks that fire while systemctl is restarting the unit do not
        /// start another restart.
        /// </summary>
        private static void RestartApplication(string msg)
        {
            isServiceRestarting = true;
            Serilog.Log.Information(msg);
            string command = "systemctl restart o365-service";
            O365SyncService.Helpers.ShellHelper.Bash(command);

        }
        /// <summary>
        /// Runs hourly from the scheduler. It awaits the license and update checks, then restarts
        /// once if X509Certificate2.Verify fails chain validation. When the license result is
        /// false, it stops the host.
        /// </summary>
        public static async Task ExpiryChecks()
        {

            Console.WriteLine("Expiry check başladı");

            //LICENCE CHECK
            var licenseStatus = await O365Service.Services.LicenseService.LicenseCheck();


            //UPDATE CHECK
            var status = await O365Service.Services.UpdateService.UpdateCheck();




            if (!ServerCert.Verify())
            {
                if (!isServiceRestarting)
                {
                    isServiceRestarting = true;
                    Serilog.Log.Fatal("Service restarting. Certificate is expired!");

                    RestartApplication("Service is restarted due to cert expired");
                }


            }
            Console.WriteLine($"Certificate check : Time is {DateTime.Now} - Cert is valid ? : {ServerCert.Verify()} -  Expiry Datetime : {ServerCert.GetExpirationDateString()}");

            if (!licenseStatus.result)
            {
                Log.Error(licenseStatus.message);
                host.StopAsync();
            }


            // A false success is treated as "no update needed", and the message is only printed.
            if (!status.success)
            {
                Console.WriteLine($"Update is not necessary");
                Console.WriteLine(status.message + " " + status.success);
            }




        }

        /// <summary>
        /// Runs every minute. The probe is synchronous, so this method finishes before its Task is
        /// returned.
        /// </summary>
        public static async Task HealthyPortCheck()
        {
            var result = PortHealthyChecker.IsPortOpen();

            Console.WriteLine("Starting port check process...");
            if (result)
            {
                Console.WriteLine("Port status : Healthy");
            }
            else
            {
                Console.WriteLine("Port status : unHealthy");

                Console.WriteLine("Service is restarting...");
                if (!isServiceRestarting)
                {
                    isServiceRestarting = true;
                    Serilog.Log.Fatal("Service is restarting. Port 443 is not responding!");
                    RestartApplication("Service is restarted due to unhealthy port status");
                }

            }

        }


    
        /// <summary>
        /// Default logging providers are removed here; Startup adds Serilog back. UseSystemd and
        /// UseWindowsService each take effect only when running under that service manager.
        /// </summary>
        public static IHostBuilder CreateHostBuilder(string[] args) =>
        Host.CreateDefaultBuilder(args)
        .ConfigureLogging(config => config.ClearProviders())
        .UseSystemd()
        .UseWindowsService()
            .ConfigureWebHostDefaults(webBuilder =>
            {
                webBuilder.UseStartup<Startup>();

                webBuilder.ConfigureKestrel(options =>
                    {
                        options.ConfigureHttpsDefaults(adapterOptions =>
                        {

                            adapterOptions.ServerCertificate = ServerCert;

                        });
                        // Listens on port 443 on every interface, and UseHttps takes the
                        // certificate set in ConfigureHttpsDefaults.
                        options.ListenAnyIP(443, listenOptions =>
                        {
                            listenOptions.UseHttps();

                        });
                    });
            });

       




        /// <summary>
        /// Despite the Task return type, it runs synchronously on the calling thread and retries
        /// every second until PhoneSystem.Root reports Connected. Connection settings come from the
        /// ConfService section of an ini file under the OS-specific bin path taken from
        /// config.json.
        /// </summary>
        public static Task<PhoneSystem> PhoneSystemInstance()
        {


            while (_phoneSystem == null)
            {
                try
                {
                    var data = new FileIniDataParser();
                    IniParser.Model.IniData phoneSystemData = null;

                    if (O365SyncService.Tools.OperatingSystem.IsWindows())
                    {
                        phoneSystemData = data.ReadFile($"{config["WindowsDefaultBinPath"]}3CXPhoneSystem.ini");
                    }
                    else if (O365SyncService.Tools.OperatingSystem.IsLinux())
                    {
                    phoneSystemData = data.ReadFile($"{config["LinuxDefaultBinPath"]}3CXPhoneSystem.ini");

                    }


                    // Seeded from the tick count, this gives a numeric application name that
                    // differs between starts.
                    Random rnd = new Random(Environment.TickCount);

                    PhoneSystem.ApplicationName = rnd.Next().ToString();
                    PhoneSystem.CfgServerHost = phoneSystemData["ConfService"]["confNIC"];
                    PhoneSystem.CfgServerPort = int.Parse(phoneSystemData["ConfService"]["ConfPort"]);
                    PhoneSystem.CfgServerUser = phoneSystemData["ConfService"]["confUser"];
                    PhoneSystem.CfgServerPassword = phoneSystemData["ConfService"]["confPass"];



                    if (PhoneSystem.Root != null && PhoneSystem.Root.Connected)
                    {
                        Console.WriteLine("PhoneSystem is connected!!");

                        return Task.FromResult(PhoneSystem.Root);

                    }
                    else
                    {

                        Thread.Sleep(1000);
                    }

                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex.ToString());

                }
            }
            return Task.FromResult(PhoneSystem.Root);











        }






    }
}
