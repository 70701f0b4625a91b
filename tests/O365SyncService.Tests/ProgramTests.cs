/*
 * Exercises Program's start, its --version flag, the CORS policy and the scheduled checks against
 * local HTTP servers from StandInServers and a systemctl script placed first on PATH. The static
 * field runs RecordRestarts once, so every restart command that any test causes is appended to one
 * file, and each test compares only the lines added since it began. StartServers points
 * Program.config's licence and update URLs at the running servers before a check reads them. The
 * tests share Program's static fields and run one at a time.
 */
using System.Diagnostics;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using O365Service.Services;
using TCX.Configuration;

namespace O365SyncService.Tests;

/// <summary>Program's start, --version and scheduled checks, with the stand-in servers.</summary>
public class ProgramTests
{
    /// <summary>Where a systemctl placed first on PATH records the restart commands that it is given.</summary>
    private static readonly string restarts = RecordRestarts();

    private static string RecordRestarts()
    {
        // A new temporary folder per test run, holding the script and the file it writes.
        string folder = Directory.CreateTempSubdirectory().FullName;
        string systemctl = Path.Combine(folder, "systemctl");
        // The script appends its arguments as one line, e.g. "restart o365-service".
        File.WriteAllText(systemctl, $"#!/bin/sh\necho \"$@\" >> {folder}/restarts\n");
        // Without the execute bit a PATH lookup would not run the script.
        File.SetUnixFileMode(systemctl, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        // Prepending with ":" makes this folder searched before the real systemctl for the rest of
        // the process.
        Environment.SetEnvironmentVariable("PATH", folder + ":" + Environment.GetEnvironmentVariable("PATH"));
        return Path.Combine(folder, "restarts");
    }

    /// <summary>
    /// Empty until the first restart has been recorded.
    /// </summary>
    private static string[] Restarts() => File.Exists(restarts) ? File.ReadAllLines(restarts) : [];

    private static async Task<WebApplication> StartServers(string latest)
    {
        // Port 0 lets the system pick a free port, and Urls then reports the single bound address.
        var servers = StandInServers.Build(["--urls", "http://127.0.0.1:0", "--latest", latest, "--Logging:LogLevel:Default", "Warning"]);
        await servers.StartAsync();
        Program.config["LicenseServerUrl"] = servers.Urls.Single() + "/license";
        Program.config["UpdateServerUrl"] = servers.Urls.Single() + "/update";
        return servers;
    }

    [Fact]
    public async Task StartReadsTheIniAndWaitsForThePbxFeedThere()
    {
        // Binding to port 0 and stopping gives a free port number for the feed to listen on.
        var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        string binPath = Directory.CreateTempSubdirectory().FullName + "/";
        // The ini file gives the feed's address, port and credentials, and Program finds it
        // through LinuxDefaultBinPath.
        File.WriteAllText(binPath + "3CXPhoneSystem.ini", $"[ConfService]\nconfNIC=127.0.0.1\nConfPort={port}\nconfUser=u\nconfPass=p\n");
        Program.config["LinuxDefaultBinPath"] = binPath;

        // Runs on the thread pool because it waits for the feed, which this test connects to
        // below.
        var start = Task.Run(Program.PhoneSystemInstance);
        using var feed = new TcpClient();
        // Retries every 100 ms until the listener is up.
        while (!feed.Connected)
        {
            try { await feed.ConnectAsync("127.0.0.1", port); }
            catch (SocketException) { await Task.Delay(100); }
        }
        // Disposing the writer flushes the single configuration line and closes the stream.
        using (var writer = new StreamWriter(feed.GetStream()))
            await writer.WriteLineAsync(Pbx.Config.Replace("pbx.example.com", "start.example.com"));

        // The returned root must be the same static PhoneSystem.Root, within ten seconds.
        Assert.Same(PhoneSystem.Root, await start.WaitAsync(TimeSpan.FromSeconds(10)));
        // Polls at most 100 times, 100 ms apart, about ten seconds, until the changed public IP
        // shows.
        for (int i = 0; i < 100 && PhoneSystem.Root.GetParameterByName("PBXPUBLICIP").Value != "start.example.com"; i++)
            await Task.Delay(100);
        Assert.Equal("start.example.com", PhoneSystem.Root.GetParameterByName("PBXPUBLICIP").Value);
    }

    [Fact]
    public void CrossOriginCallsAreAllowedOnlyFromTheConfiguredOrigins()
    {
        // Set only while ConfigureServices runs and cleared at once, so no other test sees this
        // origin.
        Environment.SetEnvironmentVariable("AllowedOrigins__0", "https://client.example");
        var services = new ServiceCollection();
        new Startup(new ConfigurationBuilder().Build()).ConfigureServices(services);
        Environment.SetEnvironmentVariable("AllowedOrigins__0", null);
        var policy = services.BuildServiceProvider().GetRequiredService<IOptions<CorsOptions>>().Value.GetPolicy("ApiCorsPolicy");

        Assert.True(policy.IsOriginAllowed("https://client.example"));
        Assert.False(policy.IsOriginAllowed("https://elsewhere.example"));
    }

    [Fact]
    public void VersionPrintsTheFileVersionAndEnds()
    {
        // Runs a separate process because --version ends the process it runs in.
        var startInfo = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        startInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "O365SyncService.dll"));
        startInfo.ArgumentList.Add("--version");
        using var process = Process.Start(startInfo);
        string output = process.StandardOutput.ReadToEnd();

        // Allows 30 seconds for the child to print and exit.
        Assert.True(process.WaitForExit(30000));
        Assert.Contains($"File version : {LicenseService.GetFileVersion()}", output);
    }

    [Fact]
    public async Task ExpiryChecksStopTheServiceOnALicenceRefusalAndRestartItOnAnUnverifiedCertificate()
    {
        await using var servers = await StartServers("1.0.0.0");
        using var host = Host.CreateDefaultBuilder().Build();
        await host.StartAsync();
        // Program stops this host, whose ApplicationStopping the test watches.
        Program.host = host;
        using var key = RSA.Create(2048);
        // A self-signed certificate valid from yesterday to tomorrow, which the test name calls
        // unverified.
        Program.ServerCert = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        // Cleared before each check that is expected to issue a restart.
        Program.isServiceRestarting = false;
        int restartsBefore = Restarts().Length;

        await Program.ExpiryChecks();

        // Waits up to five seconds for the host to begin stopping.
        Assert.True(host.Services.GetRequiredService<IHostApplicationLifetime>().ApplicationStopping.WaitHandle.WaitOne(5000));
        Assert.Equal(["restart o365-service"], Restarts().Skip(restartsBefore));
    }

    [Fact]
    public async Task UnreachableLicenceServerIsARefusal()
    {
        // The servers are disposed at once, so the licence URL points at a port that no longer
        // answers.
        await using (var servers = await StartServers("1.0.0.0")) { }

        var licence = await LicenseService.LicenseCheck();

        Assert.False(licence.result);
        Assert.NotEmpty(licence.message);
    }

    [Theory]
    [InlineData("99.0.0.0", true)]
    [InlineData(null, false)]
    public async Task UpdateCheckFindsOnlyANewerVersion(string latest, bool success)
    {
        // With null, the servers report this build's own version, so no newer version exists.
        await using var servers = await StartServers(latest ?? LicenseService.GetFileVersion());

        Assert.Equal(success, (await UpdateService.UpdateCheck()).success);
    }

    [Fact]
    public async Task PortCheckRestartsTheServiceWhenPort443DoesNotAnswer()
    {
        // Cleared so that this check's restart is recorded.
        Program.isServiceRestarting = false;
        int restartsBefore = Restarts().Length;

        await Program.HealthyPortCheck();

        Assert.Equal(["restart o365-service"], Restarts().Skip(restartsBefore));
    }
}
