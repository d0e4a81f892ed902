using Jalronor.Sdk.Application.Commands;

namespace Jalronor.Sdk.Desktop.Settings;

/// <summary>
/// Chooses the culture the application uses.
/// </summary>
public sealed record ChooseCulture(string Culture) : ICommand;
