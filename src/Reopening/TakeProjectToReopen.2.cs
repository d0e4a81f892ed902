using Jalronor.Sdk.Application;
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.Reopening;

/// <summary>
/// A query whose result is a string naming the project to reopen.
/// </summary>
public sealed record TakeProjectToReopen : IQuery<string>;
