namespace Jalronor.Sdk.Desktop.Storage;

/// <summary>The folder the app keeps its data in.</summary>
public interface IAppDataFolder
{
    /// <summary>The full path of the folder.</summary>
    string Path { get; }
}
