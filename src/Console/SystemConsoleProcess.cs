namespace Jalronor.Sdk.Desktop.Console;

/// <summary>The process itself: its standard output and its exit.</summary>
public sealed class SystemConsoleProcess : IConsoleProcess
{
    /// <inheritdoc />
    public void WriteLine(string line) => global::System.Console.WriteLine(line);

    /// <inheritdoc />
    public void Exit(int exitCode) => Environment.Exit(exitCode);
}
