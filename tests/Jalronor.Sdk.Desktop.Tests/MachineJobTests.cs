/*
 * End-to-end tests of machine jobs sent through the dispatcher of a composed app, on the preview
 * host or the console host. They cover picking and saving files, revealing and opening files with
 * the system opener, printing links, the log file, AWS profile names, certificate authorities,
 * machine identity, loopback listeners and the single connection lifecycle. Tests that change
 * process-wide environment variables save the old values and restore them in finally, because
 * every test in the process shares them. Work that completes outside the dispatcher's await, such
 * as the opener process or buffered log writes, is waited on by polling or by an explicit flush.
 */
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Jalronor.Sdk.Desktop.Connections;
using Jalronor.Sdk.Desktop.Connections.Tls;
using Jalronor.Sdk.Desktop.Credentials;
using Jalronor.Sdk.Desktop.DependencyInjection;
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Desktop.Links;
using Jalronor.Sdk.Desktop.Logs;
using Jalronor.Sdk.Desktop.Machine;
using Jalronor.Sdk.Desktop.Network;
using Jalronor.Sdk.Desktop.Preview;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Desktop.Tests;

public sealed class MachineJobTests
{
    /// <summary>
    /// Composes the preview machine with in-memory configuration that gives the path the preview
    /// open dialog returns. The optional compose delegate lets a test add or replace services.
    /// </summary>
    static ComposedApp OnPreview(string? openFile = null, Action<IServiceCollection>? compose = null) => new(services =>
    {
        services.AddSingleton<IConfiguration>(new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { [PreviewFileDialogs.OpenFileKey] = openFile }).Build());
        services.AddDesktopPreviewMachine("machine-jobs");
        compose?.Invoke(services);
    });

    [Fact]
    public async Task A_file_is_picked_saved_described_and_read()
    {
        await using var app = OnPreview(openFile: "/etc/hosts");
        var d = app.Dispatcher;

        // The preview open dialog returns the configured path.
        Assert.Equal("/etc/hosts", await d.QueryAsync(new PickFileToOpen([FileKind.Any])));
        await Assert.ThrowsAsync<ArgumentNullException>(() => d.QueryAsync(new PickFileToOpen(null!)));
        // The suggested name "report" gets the kind's ".csv" extension, becoming "report.csv".
        var saved = await d.SendAsync(new SaveToPickedFile { SuggestedName = "report", Kind = new FileKind("CSV", ".csv"), Write = (s, t) => s.WriteAsync("a,b\n"u8.ToArray(), t).AsTask() });
        Assert.Equal((PickedFileSavedOutcome.Saved, "report.csv"), (saved.Outcome, Path.GetFileName(saved.Path)));
        // A name containing a slash comes back as a Refused outcome. The preview dialog itself
        // throws for such a name.
        Assert.Equal(PickedFileSavedOutcome.Refused, (await d.SendAsync(new SaveToPickedFile { SuggestedName = "a/b", Kind = FileKind.Any, Write = (_, _) => Task.CompletedTask })).Outcome);

        // The saved content "a,b\n" is four bytes.
        Assert.Equal(4, (await d.QueryAsync(new GetMachineFileInfo(saved.Path!))).Content!.Length);
        // The data path is a folder, and the file-info query reports it as NotFound.
        Assert.Equal(MachineFileRefusal.NotFound, (await d.QueryAsync(new GetMachineFileInfo(app.DataPath))).Refusal);
        Assert.Equal("a,b\n"u8.ToArray(), (await d.QueryAsync(new ReadMachineFile(saved.Path!))).Content);
        Assert.Equal(MachineFileRefusal.NotFound, (await d.QueryAsync(new ReadMachineFile(saved.Path + ".none"))).Refusal);
    }

    [Fact]
    public async Task A_file_is_revealed_and_opened_by_the_system_s_opener()
    {
        using var bin = new TemporaryAppDataFolder("xdg-open");
        var asked = Path.Combine(bin.Path, "asked.txt");
        var opener = Path.Combine(bin.Path, "xdg-open");
        File.WriteAllText(opener, $"#!/bin/sh\necho \"$@\" >> '{asked}'\n");
        // The script needs the user execute bit to be run.
        File.SetUnixFileMode(opener, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        var path = Environment.GetEnvironmentVariable("PATH");
        // Prepending the folder makes this script win the PATH lookup.
        Environment.SetEnvironmentVariable("PATH", bin.Path + ":" + path);
        try
        {
            await using var app = OnPreview();
            var file = Path.Combine(app.DataPath, "notes.txt");
            File.WriteAllText(file, "hi");

            await app.Dispatcher.SendAsync(new RevealFileInSystem(file));
            await app.Dispatcher.SendAsync(new OpenFileInSystem(file));
            // The opener runs as a separate process, so the test polls for up to about five
            // seconds until both calls have written their lines.
            for (var waited = 0; (!File.Exists(asked) || File.ReadAllLines(asked).Length < 2) && waited < 500; waited++) await Task.Delay(10);

            // Reveal passes the containing folder and open passes the file itself. The lines are
            // sorted because the two processes may finish in either order.
            Assert.Equal([app.DataPath, file], File.ReadAllLines(asked).Order());
            Assert.Equal(FileManager.Nautilus, await app.Dispatcher.QueryAsync(new GetFileManager()));
            // Opening a file that does not exist throws FileNotFoundException instead of starting
            // the opener.
            await Assert.ThrowsAsync<FileNotFoundException>(() => app.Dispatcher.SendAsync(new OpenFileInSystem(file + ".none")));
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
        }
    }

    [Fact]
    public async Task A_link_is_printed_on_the_console_for_the_person_to_open()
    {
        var process = new RecordingConsoleProcess();
        await using var app = ComposedApp.OnConsole(_ => { }, process);

        // The console host opens nothing itself. It prints an "Open" line for the person to
        // follow.
        await app.Dispatcher.SendAsync(new OpenExternalLink(new Uri("https://example.invalid/docs")));

        Assert.Equal(["Open https://example.invalid/docs"], process.Lines);
        await Assert.ThrowsAsync<ArgumentNullException>(() => app.Dispatcher.SendAsync(new OpenExternalLink(null!)));
    }

    [Fact]
    public async Task The_log_file_is_named_and_holds_what_was_logged()
    {
        await using var app = ComposedApp.OnConsole(_ => { });

        var log = await app.Dispatcher.QueryAsync(new GetDesktopLogFile());
        // The Information entry is kept and the Debug entry is not, so the log file's minimum
        // level is above Debug.
        app.Get<ILogger<MachineJobTests>>().LogInformation("hello {Number}", 1);
        app.Get<ILogger<MachineJobTests>>().LogDebug("not kept");
        // Log writes are buffered, so pending writes are flushed before the file is read.
        await app.Get<IDesktopPendingWrites>().FlushAsync(default);

        Assert.Equal(Path.Combine(app.DataPath, "logs", "app.log"), log.Path);
        Assert.Contains("hello 1", File.ReadAllText(log.Path));
        Assert.DoesNotContain("not kept", File.ReadAllText(log.Path));
        await Assert.ThrowsAsync<ArgumentNullException>(() => app.Dispatcher.QueryAsync<DesktopLogFile>(null!));
    }

    [Fact]
    public async Task Aws_profiles_are_listed_from_the_files_the_environment_names()
    {
        using var folder = new TemporaryAppDataFolder("aws-jobs");
        // Profiles in the credentials file are plain section names. In the config file they carry
        // the "profile " prefix, and sso-session sections are not profiles.
        File.WriteAllText(Path.Combine(folder.Path, "credentials"), "[default]\n[dev]\n");
        File.WriteAllText(Path.Combine(folder.Path, "config"), "[profile prod]\n[sso-session s]\n");
        string?[] names = ["AWS_SHARED_CREDENTIALS_FILE", "AWS_CONFIG_FILE"];
        var before = names.Select(name => Environment.GetEnvironmentVariable(name!)).ToArray();
        try
        {
            Environment.SetEnvironmentVariable("AWS_SHARED_CREDENTIALS_FILE", Path.Combine(folder.Path, "credentials"));
            Environment.SetEnvironmentVariable("AWS_CONFIG_FILE", Path.Combine(folder.Path, "config"));
            // The app is built after the variables are set, so it reads the files they name.
            await using var app = ComposedApp.OnConsole(_ => { });
            Assert.Equal(["default", "dev", "prod"], await app.Dispatcher.QueryAsync(new ListAwsProfiles()));

            // A config file that does not exist only drops its profiles. The credentials profiles
            // are still listed.
            Environment.SetEnvironmentVariable("AWS_CONFIG_FILE", Path.Combine(folder.Path, "none"));
            await using var missing = ComposedApp.OnConsole(_ => { });
            Assert.Equal(["default", "dev"], await missing.Dispatcher.QueryAsync(new ListAwsProfiles()));
        }
        finally
        {
            Environment.SetEnvironmentVariable("AWS_SHARED_CREDENTIALS_FILE", before[0]);
            Environment.SetEnvironmentVariable("AWS_CONFIG_FILE", before[1]);
        }
    }

    [Fact]
    public async Task Trusted_certificate_authorities_are_read_from_their_files()
    {
        // The console app does not provide TLS material on its own, so it is added here.
        await using var app = ComposedApp.OnConsole(services => services.AddDesktopTlsMaterial());
        using var key = RSA.Create(2048);
        // The certificate is self-signed and valid from a day before now to a day after.
        using var certificate = new CertificateRequest("CN=Job CA", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        var file = Path.Combine(app.DataPath, "ca.pem");
        File.WriteAllText(file, certificate.ExportCertificatePem());

        var read = await app.Dispatcher.QueryAsync(new ReadTrustedCertificateAuthorities([file]));

        // Each authority carries its subject and the file it was read from.
        Assert.Equal(("CN=Job CA", file), (Assert.Single(read.Content!).Subject, read.Content![0].File));
        await Assert.ThrowsAsync<ArgumentNullException>(() => app.Dispatcher.QueryAsync(new ReadTrustedCertificateAuthorities(null!)));
    }

    [Fact]
    public async Task The_machine_is_named_by_its_kept_id_or_a_fixed_one()
    {
        using var folder = new TemporaryAppDataFolder("identity-jobs");
        // Each call builds and disposes a new app over the same folder, so equal results show the
        // id survives across app instances.
        async Task<string> HardwareAsync()
        {
            await using var app = new ComposedApp(services => services.AddSingleton<IAppDataFolder>(folder).AddHardwareMachineIdentity());
            return await app.Get<IMachineIdentity>().MachineAsync(default);
        }

        Assert.Equal(await HardwareAsync(), await HardwareAsync());
        await using var fixedOne = new ComposedApp(services => services.AddFixedMachineIdentity("m-1"));
        Assert.Equal("m-1", await fixedOne.Get<IMachineIdentity>().MachineAsync(default));
        // A whitespace-only fixed id is rejected when it is registered.
        Assert.Throws<ArgumentException>(() => new ServiceCollection().AddFixedMachineIdentity(" "));
    }

    [Fact]
    public async Task A_loopback_port_is_listened_on_and_accepts_a_connection()
    {
        await using var app = ComposedApp.OnConsole(_ => { });
        var listeners = app.Get<ILoopbackListeners>();
        // Port 0 lets the system choose a free port, and Port reports the one that was bound.
        await using var listener = listeners.Listen(0).Listener!;

        using var client = new TcpClient();
        await client.ConnectAsync("127.0.0.1", listener.Port);
        await using var accepted = await listener.AcceptAsync(default);
        await client.GetStream().WriteAsync("x"u8.ToArray());

        Assert.Equal((byte)'x', (byte)accepted.ReadByte());
        // A second listen on a port already in use returns an InUse refusal instead of throwing.
        Assert.Equal(LoopbackRefusal.InUse, listeners.Listen(listener.Port).Refusal);
    }

    public sealed record Target(string Host) : IConnectionTarget;

    /// <summary>
    /// Records whether it was disposed, so the tests can see when the lifecycle closes a
    /// connection.
    /// </summary>
    public sealed class Connection(string host) : IAsyncDisposable
    {
        public string Host { get; } = host;
        public bool Closed { get; private set; }
        public ValueTask DisposeAsync() { Closed = true; return ValueTask.CompletedTask; }
    }

    public sealed class Connector : IConnector<Target, Connection>
    {
        /// <summary>
        /// An empty host throws, which the test uses to simulate a failed open.
        /// </summary>
        public Task<Connection> ConnectAsync(ConnectionRequest<Target> request, CancellationToken cancellationToken) =>
            request.Target.Host.Length == 0 ? throw new ArgumentException("No host.") : Task.FromResult(new Connection(request.Target.Host));
    }

    [Fact]
    public async Task The_one_connection_of_the_app_is_opened_replaced_and_closed()
    {
        // The app is not declared with "await using", because the test disposes it itself to check
        // that the open connection gets closed.
        var app = new ComposedApp(services => services.AddDesktopConnections<Target, Connection, Connector>());
        var lifecycle = app.Get<ConnectionLifecycle<Target, Connection>>();
        ConnectionRequest<Target> To(string host) => new() { Target = new(host), Secrets = new Dictionary<string, string>() };

        var first = await lifecycle.OpenAsync(To("a.local"), default);
        // Opening a second connection closes the first.
        var second = await lifecycle.OpenAsync(To("b.local"), default);
        Assert.True(first.Closed);
        Assert.Same(second, lifecycle.Open);
        await Assert.ThrowsAsync<ArgumentException>(() => lifecycle.OpenAsync(To(""), default));
        // After a failed open, no connection is left open.
        Assert.Null(lifecycle.Open);

        var third = await lifecycle.OpenAsync(To("c.local"), default);
        // Disposing the app closes the connection that is still open.
        await app.DisposeAsync();
        Assert.True(third.Closed);
    }
}
