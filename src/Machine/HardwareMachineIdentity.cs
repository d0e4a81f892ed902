using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using Jalronor.Sdk.Desktop.Storage;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Desktop.Machine;

/// <summary>
/// The identity of the machine of a <strong>desktop</strong> host: the identifier the hardware of the machine says, hashed, so that the identifier itself never leaves the machine; on a machine whose hardware says none, a random id kept in the folder of data of the app.
/// </summary>
/// <remarks>The value is kept after the first read; the first read is taken one caller at a time.</remarks>
public sealed partial class HardwareMachineIdentity : IMachineIdentity
{
    /// <summary>The length of the identity, 128 bits, 16 bytes, written as 22 characters.</summary>
    private const int IdBytes = 16;

    /// <summary>Where the id of a machine the hardware says no identifier of is kept, relative to the folder of the data of the app.</summary>
    public static readonly string RelativePath = Path.Combine("license", "machine");

    private readonly IHardwareIdentifier _hardware;
    private readonly IAppDataFolder _folder;
    private readonly ILogger<HardwareMachineIdentity> _log;

    /// <summary>The identity of the machine, <c>null</c> until the first read.</summary>
    private string? _machine;

    /// <summary>
    /// One permit: only one caller at a time may read the hardware or touch the kept file.
    /// </summary>
    private readonly SemaphoreSlim _turn = new(1, 1);

    /// <summary>Initializes a new instance of the <see cref="HardwareMachineIdentity"/> class.</summary>
    /// <param name="hardware">The reader of the identifier of the hardware of the machine.</param>
    /// <param name="folder">The folder of the data of the app, holding the id of a machine whose hardware names none.</param>
    /// <param name="log">Where the use of the kept id is noted.</param>
    public HardwareMachineIdentity(IHardwareIdentifier hardware, IAppDataFolder folder, ILogger<HardwareMachineIdentity> log)
    {
        ArgumentNullException.ThrowIfNull(hardware);
        ArgumentNullException.ThrowIfNull(folder);
        ArgumentNullException.ThrowIfNull(log);
        _hardware = hardware;
        _folder = folder;
        _log = log;
    }

    /// <summary>The file of the id of a machine named by none, inside the folder of the data of the app.</summary>
    private string ThePath => Path.Combine(_folder.Path, RelativePath);

    /// <inheritdoc cref="IMachineIdentity.MachineAsync"/>
    public async Task<string> MachineAsync(CancellationToken cancellationToken)
    {
        // A plain read of the field first, so calls after the first return without taking the
        // semaphore.
        var given = _machine;
        if (given is not null)
        {
            return given;
        }

        // ForceYielding moves the rest of the work off the caller's thread before the hardware
        // read and file access begin.
        await Task.CompletedTask.ConfigureAwait(ConfigureAwaitOptions.ForceYielding);
        await _turn.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // _machine is checked again inside the lock, since a caller that waited may find it
            // set by the one before. The hardware hash wins; the kept or drawn id is used only
            // when the hardware gives none.
            return _machine ??= HashOf(ReadHardware()) ?? await KeptOrDrawnAsync(cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            // Released in finally so that a cancelled or failed read does not block later callers.
            _turn.Release();
        }
    }

    /// <summary>The identity of an identifier the machine names, hashed, so the identity cannot point out the hardware of the machine: the first 16 bytes of the hash, written.</summary>
    private static string? HashOf(string? identifier) => string.IsNullOrWhiteSpace(identifier) ? null : Written(SHA256.HashData(Encoding.UTF8.GetBytes("jalronor.machine:" + identifier.Trim())));

    /// <summary>The base 64 URL form of the first 128 bits of a source: no padding, 22 characters.</summary>
    private static string Written(ReadOnlySpan<byte> bytes) => Base64Url.EncodeToString(bytes[..IdBytes]);

    /// <summary>Whether a content holds an identity at all: 22 characters of base 64 URL, decoding to 16 bytes that encode back to the very characters, so that an empty or foreign file is rejected rather than mistaken for a machine.</summary>
    private static bool IsAnId(string content)
    {
        // 22 characters of unpadded base 64 URL decode to exactly 16 bytes; any other length is
        // rejected here.
        if (content.Length != 22 || !Base64Url.IsValid(content.AsSpan(), out var decodedLength) || decodedLength != IdBytes)
        {
            return false;
        }

        var bytes = new byte[IdBytes];
        // Encoding back and comparing rejects strings whose last character carries extra bits that
        // are not zero, so each id has only one written form.
        return Base64Url.DecodeFromChars(content.AsSpan(), bytes) == IdBytes
            && string.Equals(Base64Url.EncodeToString(bytes), content, StringComparison.Ordinal);
    }

    /// <summary>The identifier the hardware says: none, which is an answer rather than an exception, when the read fails.</summary>
    private string? ReadHardware()
    {
        try
        {
            // A throwing reader counts as no identifier, so the kept or drawn id takes over
            // instead of the call failing.
            return _hardware.Read();
        }
        catch (Exception error) when (error is not OutOfMemoryException)
        {
            return null;
        }
    }

    /// <summary>The id kept beside the data of the app, drawn and written when it is not there yet, so that every later run speaks of the very same machine.</summary>
    private async Task<string> KeptOrDrawnAsync(CancellationToken cancellationToken)
    {
        if (await KeptAsync(cancellationToken).ConfigureAwait(false) is { } kept)
        {
            // Logged at Warning both when a kept id is reused and when one is drawn, since either
            // way the hardware named none.
            Drawn(_log, ThePath);
            return kept;
        }

        // 16 random bytes written as 22 characters, the same shape as a hashed hardware identity.
        var drawn = Written(RandomNumberGenerator.GetBytes(IdBytes));
        try
        {
            // The license folder may not exist yet, so it is created before the write.
            Directory.CreateDirectory(Path.GetDirectoryName(ThePath)!);
            // A failed write leaves no file, so the next run draws a different id.
            await File.WriteAllTextAsync(ThePath, drawn, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            // The drawn id still names the machine for this run.
        }

        Drawn(_log, ThePath);
        return drawn;
    }

    /// <summary>The id kept, when it is there and an identity at all: a corrupt or foreign file is rejected, and another drawn.</summary>
    private async Task<string?> KeptAsync(CancellationToken cancellationToken)
    {
        try
        {
            var content = await File.ReadAllTextAsync(ThePath, cancellationToken).ConfigureAwait(false);
            // A file that is there but not an id gives null, and the caller draws a new id that
            // overwrites it.
            return IsAnId(content) ? content : null;
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            // A missing file throws FileNotFoundException, an IOException, so a first run lands
            // here and draws.
            return null;
        }
    }

    /// <summary>Notes that the machine is named by the id kept beside the data of the app.</summary>
    [LoggerMessage(EventId = 1, Level = LogLevel.Warning, Message = "The hardware of the machine says no identifier; the machine is named by the id kept at {Path}, which deleting the folder of data of the app replaces.")]
    private static partial void Drawn(ILogger log, string path);
}
