using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Settings;

namespace Jalronor.Sdk.Desktop.Reopening;

/// <summary>
/// KEEPS one project for reopening at the next start. Counted as a feature for the reopening gates.
/// </summary>
/// <remarks>
/// Only the project is kept; the at-start choice stays as it is. FORGET clears it
/// (<see cref="ForgetReopenedProject"/>).
/// </remarks>
/// <param name="Project">The item's restore file — its project, or its tray session file — to keep.</param>
public sealed record KeepReopenedProject(string Project) : ICommand;

/// <summary>
/// FORGETS the remembered project: a closed project purges its link to the next start.
/// Counted as a feature.
/// </summary>
public sealed record ForgetReopenedProject : ICommand;
