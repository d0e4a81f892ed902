using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.Settings;

/// <summary>
/// Reads the path of the settings file that was set aside — <c>null</c> when
/// there is none, or its notice has been dismissed.
/// </summary>
public sealed record GetSetAsideSettings : IQuery<string?>;

/// <summary>
/// Dismisses the notice of a set-aside settings file, and raises
/// <see cref="DesktopSettingsSetAside.Changed"/> when there was one.
/// </summary>
public sealed record DismissSetAsideSettings : ICommand;

/// <summary>
/// Serves both the query and the dismissal over the one DesktopSettingsSetAside.
/// </summary>
internal sealed class SetAsideSettingsHandler(DesktopSettingsSetAside setAside)
  : IQueryHandler<GetSetAsideSettings, string?>, ICommandHandler<DismissSetAsideSettings>
{
  public Task<string?> HandleAsync(GetSetAsideSettings query, CancellationToken cancellationToken)
  {
    ArgumentNullException.ThrowIfNull(query);
    // Nothing here awaits, so cancellation is honoured only if it was requested before the call. A
    // cancelled dismissal leaves the notice in place.
    cancellationToken.ThrowIfCancellationRequested();

    return Task.FromResult(setAside.Path);
  }

  public Task HandleAsync(DismissSetAsideSettings command, CancellationToken cancellationToken)
  {
    ArgumentNullException.ThrowIfNull(command);
    cancellationToken.ThrowIfCancellationRequested();

    setAside.Dismiss();
    return Task.CompletedTask;
  }
}
