/*
 * Unit tests of machine services constructed directly, without a composed app. xUnit makes a new
 * instance for each test and disposes it afterward, so each test gets its own temporary folder for
 * files, identity and logs. The tests cover file refusals, numbered save names, loopback port
 * refusals, reading AWS profiles, settings validation that reports every bad field together, PEM
 * certificate authorities, the fallback machine id and the log writer.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Jalronor.Sdk.Desktop.Connections.Tls;
using Jalronor.Sdk.Desktop.Credentials;
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Desktop.Logs;
using Jalronor.Sdk.Desktop.Machine;
using Jalronor.Sdk.Desktop.Network;
using Jalronor.Sdk.Desktop.Preview;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;

namespace Jalronor.Sdk.Desktop.Tests;

public sealed class MachineTests : IDisposable
{
    readonly TemporaryAppDataFolder _folder = new("machine-tests");

    public void Dispose() => _folder.Dispose();

    /// <summary>
    /// Writes text to a file in the test folder and returns the file's path.
    /// </summary>
    string Write(string name, string text)
    {
        var path = Path.Combine(_folder.Path, name);
        File.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public async Task Machine_files_refuse_a_missing_file_and_a_folder()
    {
        var files = new SystemMachineFiles();

        Assert.Equal(MachineFileRefusal.NotFound, (await files.ReadBytesAsync(Path.Combine(_folder.Path, "none"), default)).Refusal);
        var folderInfo = await files.InfoAsync(_folder.Path, default);
        // Asking for info on a folder gives NotFound, with the error code shown in the next
        // assertion.
        Assert.Equal(MachineFileRefusal.NotFound, folderInfo.Refusal);
        Assert.Equal("machine-file.not-found", folderInfo.Outcome.Error!.Code);
        // Reading a folder's bytes gives a different refusal, Unavailable.
        Assert.Equal(MachineFileRefusal.Unavailable, (await files.ReadBytesAsync(_folder.Path, default)).Refusal);
        Assert.Equal(5, (await files.InfoAsync(Write("five", "12345"), default)).Content!.Length);
    }

    [Fact]
    public async Task Saving_to_a_picked_file_numbers_a_taken_name_refuses_a_path_and_leaves_no_staging_file()
    {
        var dialogs = new PreviewFileDialogs(new ConfigurationBuilder().Build(), _folder);
        Func<Stream, CancellationToken, Task> hello = (stream, token) => stream.WriteAsync("hello"u8.ToArray(), token).AsTask();

        var first = await dialogs.SaveAsync("report.csv", hello, default);
        var second = await dialogs.SaveAsync("report.csv", hello, default);
        // The second save of the same name gets " (2)" before the extension.
        Assert.Equal("report (2).csv", Path.GetFileName(second));
        Assert.Equal("hello", File.ReadAllText(first!));

        await Assert.ThrowsAsync<ArgumentException>(() => dialogs.SaveAsync("a/b.csv", hello, default));
        // An exception thrown by the write callback reaches the caller.
        await Assert.ThrowsAsync<IOException>(() => dialogs.SaveAsync("broken.csv", (_, _) => throw new IOException("no"), default));
        // Only the two saved files remain, so the failed save left no partial or staging file
        // behind.
        Assert.Equal(["report (2).csv", "report.csv"], Directory.GetFiles(Path.GetDirectoryName(first)!).Select(Path.GetFileName).Order());
    }

    [Fact]
    public async Task A_loopback_port_in_use_is_refused()
    {
        var listeners = new TcpLoopbackListeners();
        await using var listener = listeners.Listen(0).Listener!;

        var again = listeners.Listen(listener.Port);

        Assert.Equal(LoopbackRefusal.InUse, again.Refusal);
        Assert.Equal("loopback.in-use", again.Outcome.Error!.Code);
        // A port above 65535, such as 70000, throws instead of returning a refusal.
        Assert.Throws<ArgumentOutOfRangeException>(() => listeners.Listen(70000));
    }

    [Fact]
    public async Task Aws_profiles_come_from_both_files_once_each_in_order()
    {
        var credentials = Write("credentials", "[default]\nkey=1\n[dev]\n");
        // "[profilex]" has no space after "profile", so it is not a profile. "[default]" repeats a
        // credentials profile and is listed once. The order is the credentials file first, then
        // the config file.
        var config = Write("config", "[profile prod]\n[profilex]\n[sso-session s]\n[default]\n");
        var environment = new Dictionary<string, string?> { ["AWS_SHARED_CREDENTIALS_FILE"] = credentials, ["AWS_CONFIG_FILE"] = config };

        // Of resolves the file paths through the lookup function, here the dictionary above
        // instead of the real environment.
        var names = await new AwsProfileNames(AwsConfigurationFiles.Of(name => environment.GetValueOrDefault(name))).ListAsync(default);

        Assert.Equal(["default", "dev", "prod"], names);
        // A folder holding neither file gives an empty list.
        Assert.Empty(await new AwsProfileNames(AwsConfigurationFiles.In(Path.Combine(_folder.Path, "none"))).ListAsync(default));
    }

    [Fact]
    public void Settings_refuse_every_field_written_wrong_at_once()
    {
        // Both bad fields are reported in one call: the missing access key id and the invalid
        // region.
        Assert.False(AwsCredentialSettings.TryCreate(AwsCredentialSource.AccessKey, null, " ", "moon-1", out _, out var aws));
        Assert.Equal([(AwsCredentialField.AccessKeyId, AwsCredentialRefusalReason.AccessKeyIdRequired), (AwsCredentialField.Region, AwsCredentialRefusalReason.RegionInvalid)],
            aws.Select(r => (r.Field, r.Reason)));
        // The region is given with spaces around it and is still accepted.
        Assert.True(AwsCredentialSettings.TryCreate(AwsCredentialSource.Profile, "dev", null, " us-gov-west-1 ", out var settings, out _));
        Assert.Equal("dev", settings.Profile);

        // A keytab given without a principal is refused.
        Assert.False(KerberosSettings.TryCreate(null, "HTTP", null, "/k.keytab", null, false, out _, out var kerberos));
        Assert.Equal(KerberosRefusalReason.PrincipalRequiredForKeytab, Assert.Single(kerberos).Reason);
        // A principal that contains a space is refused.
        Assert.False(KerberosSettings.TryCreate(null, "HTTP", "a b@R", null, null, false, out _, out kerberos));
        Assert.Equal(KerberosRefusalReason.PrincipalInvalid, Assert.Single(kerberos).Reason);

        // A whitespace-only CA file and a PEM client identity with no certificate file give two
        // refusals, in this order.
        Assert.False(ConnectionTls.TryCreate([" "], true, ClientIdentityKind.Pem, null, null, null, false, out _, out var tls));
        Assert.Equal([TlsRefusalReason.CaFileRequired, TlsRefusalReason.CertificateFileRequired], tls.Select(r => r.Reason));
    }

    [Fact]
    public async Task Tls_material_reads_each_certificate_of_a_pem_run_and_refuses_what_holds_none()
    {
        string Pem(string name)
        {
            using var key = RSA.Create(2048);
            using var certificate = new CertificateRequest($"CN={name}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
            return certificate.ExportCertificatePem();
        }
        // Two PEM certificates joined into one file.
        var run = Write("ca.pem", Pem("One CA") + "\n" + Pem("Two CA"));
        var material = new TlsMaterial(new SystemMachineFiles());

        var read = await material.LoadAuthoritiesAsync([run], default);
        Assert.Equal(["CN=One CA", "CN=Two CA"], read.Content!.Select(a => a.Subject));
        Assert.Equal(run, read.Content![1].File);
        // The certificate is self-signed, so its issuer matches its subject.
        Assert.Equal("CN=Two CA", read.Content[1].Issuer);

        // One file with no certificate in it refuses the whole load, even though the other file is
        // valid.
        var none = await material.LoadAuthoritiesAsync([run, Write("empty.pem", "nothing")], default);
        Assert.Equal(TlsRefusalReason.CaFileHoldsNoCertificate, none.Refusal!.Reason);
        Assert.False(none.Outcome.IsSuccess);
        // A missing file is reported as unreadable.
        Assert.Equal(TlsRefusalReason.CaFileUnreadable, (await material.LoadAuthoritiesAsync([_folder.Path + "/none.pem"], default)).Refusal!.Reason);
    }

    sealed class NoHardware : IHardwareIdentifier
    {
        /// <summary>
        /// Reporting no hardware id makes the identity fall back to an id it keeps itself.
        /// </summary>
        public string? Read() => null;
    }

    [Fact]
    public async Task A_machine_with_no_hardware_id_keeps_one_id_across_instances()
    {
        var first = await new HardwareMachineIdentity(new NoHardware(), _folder, NullLogger<HardwareMachineIdentity>.Instance).MachineAsync(default);
        var second = await new HardwareMachineIdentity(new NoHardware(), _folder, NullLogger<HardwareMachineIdentity>.Instance).MachineAsync(default);

        // The test expects a fallback id of 22 characters.
        Assert.Equal(22, first.Length);
        Assert.Equal(first, second);
        // The id is kept in a file at RelativePath under the folder, which is how the second
        // instance reads back the same one.
        Assert.True(File.Exists(Path.Combine(_folder.Path, HardwareMachineIdentity.RelativePath)));
    }

    [Fact]
    public async Task The_log_writer_writes_an_entry_to_its_file()
    {
        var writer = new DesktopLogWriter(_folder, TimeProvider.System, null, TaskScheduler.Default);

        // An entry written with atOnce false is buffered until a flush or until the writer is
        // disposed.
        writer.Write("kept for later\n", atOnce: false);
        await writer.FlushAsync(default);
        writer.Write("lost at the end?\n", atOnce: false);
        // Disposing without a flush still puts the pending second entry in the file, as the
        // assertion expects.
        writer.Dispose();

        Assert.Equal(["kept for later", "lost at the end?"], File.ReadAllLines(writer.FullPath));
    }
}
