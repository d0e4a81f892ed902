using Jalronor.Sdk.Application.Commands;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>
/// Replaces a saved project as a whole by the given one (its name, folder, favourite flag, colour and details),
/// keyed on its id.
/// </summary>
public sealed record ReplaceSavedProject<TDetails>(SavedProject<TDetails> Project) : ICommand<ProjectOrganizeAnswer>
    where TDetails : ISavedProjectDetails;
