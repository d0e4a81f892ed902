namespace Jalronor.Sdk.Desktop.Machine;

/// <summary>
/// The start of work on a given scheduler, off the caller that asks for it.
/// </summary>
internal static class OffTheCaller
{
    /// <summary>Starts a work that returns a task, off the caller, unwrapping the task it returns.</summary>
    public static Task<T> RunAsync<T>(TaskScheduler scheduler, Func<Task<T>> work, CancellationToken cancellationToken) =>
        Task.Factory.StartNew(work, cancellationToken, TaskCreationOptions.DenyChildAttach, scheduler).Unwrap();

    /// <summary>Starts a work that returns nothing, off the caller.</summary>
    public static Task RunAsync(TaskScheduler scheduler, Action work, CancellationToken cancellationToken) =>
        Task.Factory.StartNew(work, cancellationToken, TaskCreationOptions.DenyChildAttach, scheduler);
}
