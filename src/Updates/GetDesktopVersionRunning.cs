using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.Updates;

/// <summary>
/// Requests the version of the application that is running.
/// </summary>
public sealed record GetDesktopVersionRunning : IQuery<string>;
