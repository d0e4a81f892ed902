namespace Jalronor.Sdk.Desktop.Connections;

/// <summary>How the backend identifies the process to connect to; the app implements it.</summary>
public interface IConnectionTarget;
