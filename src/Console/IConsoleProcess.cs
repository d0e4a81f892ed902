namespace Jalronor.Sdk.Desktop.Console;

/// <summary>What the process of a console app offers: a line to the person, and its end.</summary>
public interface IConsoleProcess
{
    /// <summary>Writes a line for the person.</summary>
    void WriteLine(string line);

    /// <summary>Ends the process with <paramref name="exitCode"/>.</summary>
    void Exit(int exitCode);
}
