using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Settings;

namespace Jalronor.Sdk.Desktop.Reopening;

/// <summary>
/// Reads the at-start project to restore — once per process. The answer is null when reopening
/// is off, nothing is remembered, the take already happened, or the concern is not registered.
/// </summary>
public sealed record TakeProjectToReopen : IQuery<string?>;
