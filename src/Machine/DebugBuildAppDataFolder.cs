using System.Security.Cryptography;
using System.Text;
using Jalronor.Sdk.Desktop.Storage;

namespace Jalronor.Sdk.Desktop.Machine;

/// <summary>
/// The folder of the data of a <strong>debug build</strong>: a folder of its own beside the one of the application, so that the data of such a build never takes hold of the data of the released application on the same machine.
///
/// The folder is its own per folder of build: two builds standing in two folders keep two folders of data.
/// </summary>
public sealed class DebugBuildAppDataFolder : IAppDataFolder
{
    /// <summary>Initializes a new instance of the <see cref="DebugBuildAppDataFolder"/> class: the folder named by the application identifier and the folder of the build, created when it is not there yet.</summary>
    public DebugBuildAppDataFolder(string appsFolder, string applicationId, string buildFolder)
    {
        // Created on construction, so Path always names a folder present at that moment; an
        // existing folder is reused as it stands.
        Path = Directory.CreateDirectory(PathOf(appsFolder, applicationId, buildFolder)).FullName;
    }

    /// <summary>Where the data of a debug build is kept: under the folder named by the application identifier and the debug suffix, in the folder of the apps of the machine.</summary>
    /// <param name="appsFolder">The folder of the apps of the machine.</param>
    /// <param name="applicationId">The identifier of the application.</param>
    /// <param name="buildFolder">The folder of the build.</param>
    public static string PathOf(string appsFolder, string applicationId, string buildFolder)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(appsFolder);
        // The identifier becomes a single path segment, so it is checked not to span folders
        // before the path is built.
        ApplicationSupportFolder.ThrowIfNotTheNameOfASingleFolder(applicationId);
        ArgumentException.ThrowIfNullOrWhiteSpace(buildFolder);
        // "App" built in "/src/app/bin" becomes "<apps>/App-debug/<16 hex chars>".
        return System.IO.Path.Combine(appsFolder, applicationId + "-debug", KeyOf(buildFolder));
    }

    /// <inheritdoc cref="IAppDataFolder.Path" />
    public string Path { get; }

    /// <summary>The name of the folder of a build: a hash over the full path of the folder, so that names stay valid folder names wherever the build stands.</summary>
    private static string KeyOf(string buildFolder)
    {
        // The full path with no trailing separator makes "bin" and "/src/app/bin/" yield the same
        // key.
        var full = System.IO.Path.TrimEndingDirectorySeparator(System.IO.Path.GetFullPath(buildFolder));
        // The first 16 hex characters, 64 bits of the hash, keep the name short and made only of
        // 0-9 and a-f.
        return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(full)))[..16];
    }
}
