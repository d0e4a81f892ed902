using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.Settings;

/// <summary>
/// Watches whatever the control center's settings are, after each time they are
/// read or kept — the stream counterpart of <see cref="GetDesktopSettings"/>.
/// </summary>
public sealed record WatchDesktopSettings : IStreamQuery<DesktopSettings>;
