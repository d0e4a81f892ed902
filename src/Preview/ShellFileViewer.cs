using System.Diagnostics;
using Jalronor.Sdk.Desktop.Files;

namespace Jalronor.Sdk.Desktop.Preview;

/// <summary>
/// The file viewer of a <strong>preview</strong>: the operating system itself shows the file in its folder (<c>open -R</c> on macOS, the explorer's selection on Windows, and the folder opened through the shell elsewhere). The path has to reach a file that is there: an error is thrown otherwise.
/// </summary>
public sealed class ShellFileViewer : IFileViewer
{
    /// <inheritdoc cref="IFileViewer.Manager"/>
    public FileManager Manager { get; } =
        OperatingSystem.IsMacOS() ? FileManager.Finder :
        OperatingSystem.IsWindows() ? FileManager.Explorer :
        FileManager.Nautilus;

    /// <summary>Shows the file of <paramref name="path"/> in its folder through the operating system of the platform.</summary>
    public Task RevealAsync(string path, CancellationToken cancellationToken)
    {
        // The check throws before any work is queued, so a blank path fails synchronously at the
        // call.
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        return Task.Run(async () =>
        {
            // Checked inside the queued work, so a file removed after the call but before the work
            // runs still throws.
            ThrowIfNotThere(path, cancellationToken);
            if (OperatingSystem.IsMacOS())
            {
                // Run as a command so that a non-zero exit of open throws with its error text.
                await RunAsync("open", ["-R", path], cancellationToken).ConfigureAwait(false);
            }
            else if (OperatingSystem.IsWindows())
            {
                // As a whole command line, because the selection expects its own quoting of the path, not the quoting of the argument lists.
                using var selected = Process.Start(new ProcessStartInfo("explorer.exe", "/select,\"" + path + "\""));
            }
            else
            {
                // Other platforms cannot select the file, so its folder is opened instead; a path
                // with no directory part is opened itself.
                Launch(Path.GetDirectoryName(path) is { Length: > 0 } folder ? folder : path);
            }
        }, cancellationToken);
    }

    /// <summary>Opens the file of <paramref name="path"/> with its application through the operating system of the platform.</summary>
    public Task OpenAsync(string path, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        return Task.Run(async () =>
        {
            ThrowIfNotThere(path, cancellationToken);
            if (OperatingSystem.IsMacOS())
            {
                await RunAsync("open", [path], cancellationToken).ConfigureAwait(false);
            }
            else
            {
                // On Windows and elsewhere the file goes straight to the shell's default
                // application.
                Launch(path);
            }
        }, cancellationToken);
    }

    /// <summary>Throws when the file is not there.</summary>
    private static void ThrowIfNotThere(string path, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (!File.Exists(path))
        {
            throw new FileNotFoundException("The file is no longer where it was saved.", path);
        }
    }

    /// <summary>Hands a target to the operating system's shell to open. Returns once it has started; an error is thrown when it cannot start at all.</summary>
    private static void Launch(string target)
    {
        try
        {
            var start = new ProcessStartInfo(target) { UseShellExecute = true };
            using var process = Process.Start(start);
        }
        catch (System.ComponentModel.Win32Exception error)
        {
            // A Win32Exception, for example when no application handles the target, is turned into
            // an InvalidOperationException carrying the same message.
            throw new InvalidOperationException(error.Message, error);
        }
    }

    /// <summary>Runs a command with literal arguments and no shell, returning when it exits with no error, and throwing with its message on the error stream when it fails.</summary>
    private static async Task RunAsync(string command, IReadOnlyList<string> arguments, CancellationToken cancellationToken)
    {
        // No shell is used, so each argument reaches the command as one literal, spaces and quotes
        // included.
        var start = new ProcessStartInfo(command) { RedirectStandardError = true };
        foreach (var argument in arguments)
        {
            start.ArgumentList.Add(argument);
        }

        using var process = Process.Start(start)
            ?? throw new InvalidOperationException("The shell did not start " + command + ".");
        // The error stream is read to its end before waiting for exit, so a command filling that
        // pipe cannot block while it waits.
        var error = await process.StandardError.ReadToEndAsync(cancellationToken).ConfigureAwait(false);
        await process.WaitForExitAsync(cancellationToken).ConfigureAwait(false);
        if (process.ExitCode != 0)
        {
            // Only the exit code decides failure; text on the error stream with exit code 0 is
            // ignored.
            throw new InvalidOperationException(error.Trim());
        }
    }
}
