using Jalronor.Sdk.Application.Commands;

namespace Jalronor.Sdk.Desktop.Updates;

/// <summary>
/// Starts asking whether there is an update to offer, without waiting for the answer or for the offer itself to
/// change.
/// </summary>
public sealed record StartDesktopUpdateChecks : ICommand;
