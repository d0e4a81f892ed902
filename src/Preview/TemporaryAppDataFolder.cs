using Jalronor.Sdk.Desktop.Storage;

namespace Jalronor.Sdk.Desktop.Preview;

/// <summary>
/// The folder of the data of a <strong>preview</strong>: a folder of one lifetime under the temporary path of the system, removed when disposed, so that a preview leaves nothing behind and never touches the folder of the real app.
/// </summary>
public sealed class TemporaryAppDataFolder : IAppDataFolder, IDisposable, IAsyncDisposable
{
    /// <summary>Initializes a new instance of the <see cref="TemporaryAppDataFolder"/> class, in a folder under the temporary path of the system.</summary>
    /// <param name="appName">The name of the app, not blank.</param>
    public TemporaryAppDataFolder(string appName) : this(appName, "preview")
    {
    }

    /// <summary>Initializes a new instance of the <see cref="TemporaryAppDataFolder"/> class, the folder named by the app and the host it runs on.</summary>
    internal TemporaryAppDataFolder(string appName, string host)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(appName);
        ArgumentException.ThrowIfNullOrWhiteSpace(host);
        // A fresh GUID per instance keeps two previews of the same app and host apart, e.g.
        // "/tmp/MyApp-preview/3f2a…/".
        Path = Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), appName + "-" + host, Guid.NewGuid().ToString("N"))).FullName;
    }

    /// <inheritdoc cref="IAppDataFolder.Path"/>
    public string Path { get; }

    /// <summary>Removes the folder of the lifetime.</summary>
    public void Dispose()
    {
        // Checking first lets Dispose run twice, or after the folder was removed, without
        // throwing.
        if (Directory.Exists(Path))
        {
            // Recursive, so everything the preview wrote, downloads and kept ids included, goes
            // with the folder.
            Directory.Delete(Path, true);
        }
    }

    /// <summary>Removes the folder of the lifetime, on the thread pool.</summary>
    /// <returns>The removal.</returns>
    public ValueTask DisposeAsync() => new(Task.Run(Dispose));
}
