using Jalronor.Sdk.Application.Commands;

namespace Jalronor.Sdk.Desktop.Lifetime;

/// <summary>Asks the desktop chrome to relaunch the SDK executable, then close.</summary>
public sealed record RequestDesktopRelaunch : ICommand<bool>;
