using Jalronor.Sdk.Application.Commands;

namespace Jalronor.Sdk.Desktop.Lifetime;

/// <summary>Asks the desktop chrome to close its main window.</summary>
public sealed record RequestDesktopClose : ICommand<bool>;
