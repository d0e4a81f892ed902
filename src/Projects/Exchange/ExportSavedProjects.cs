using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Files;

namespace Jalronor.Sdk.Desktop.Projects.Exchange;

/// <summary>Takes the chosen projects out to a file.</summary>
public sealed record ExportSavedProjects<TDetails>(
  IReadOnlyList<Guid> Ids,
  bool CarrySecrets)
  : ICommand<ExportSavedProjectsAnswer>
  where TDetails : ISavedProjectDetails;
/// <summary>
/// What <see cref="ExportSavedProjects{TDetails}"/> came to. Whether the file was written at all is
/// what <see cref="IsSaved"/> says.
/// </summary>
public sealed record ExportSavedProjectsAnswer
{
  /// <summary>Written to the dialog's answer, when it named one; otherwise nothing was written.</summary>
  public string? Path { get; init; }

  /// <summary>How many of the chosen projects went into the file.</summary>
  public int Count { get; init; }

  /// <summary>Whether a file was written at all.</summary>
  public bool IsSaved => Path is not null;

  /// <summary>The sent form, named and counted, for the summary the browser gives the one it kept.</summary>
  public static ExportSavedProjectsAnswer Saved(string path, int count)
  {
    // Path must be non-blank here, because IsSaved only tests for null; a blank path would
    // otherwise read as a written file.
    ArgumentException.ThrowIfNullOrWhiteSpace(path);

    return new ExportSavedProjectsAnswer { Path = path, Count = count };
  }

  /// <summary>The quiet outcome of the dialog being dismissed as it appeared.</summary>
  public static ExportSavedProjectsAnswer NotSaved() => new();
}

/// <summary>
/// Takes out the chosen projects, as a file asked for where they are saved to.
/// </summary>
/// <remarks>
/// Each secret a project's details name is looked up by that name. A secret that is not there is simply
/// not carried, and is named among those still needed. The project itself is always carried.
/// </remarks>
internal sealed class ExportSavedProjectsHandler<TDetails> : ICommandHandler<ExportSavedProjects<TDetails>, ExportSavedProjectsAnswer>
  where TDetails : ISavedProjectDetails
{
  /// <summary>Reads the chosen projects.</summary>
  private readonly ISavedProjectsStore<TDetails> _projects;

  /// <summary>Reads the password of each one out of the store.</summary>
  private readonly SavedProjectSecrets _secrets;

  /// <summary>Writes the document.</summary>
  private readonly SavedProjectsExchangeFile<TDetails> _file;

  /// <summary>Where the chosen document is saved to.</summary>
  private readonly IFileDialogs _dialogs;

  public ExportSavedProjectsHandler(
    ISavedProjectsStore<TDetails> projects,
    SavedProjectSecrets secrets,
    SavedProjectsExchangeFile<TDetails> file,
    IFileDialogs dialogs)
  {
    ArgumentNullException.ThrowIfNull(projects);
    ArgumentNullException.ThrowIfNull(secrets);
    ArgumentNullException.ThrowIfNull(file);
    ArgumentNullException.ThrowIfNull(dialogs);

    _projects = projects;
    _secrets = secrets;
    _file = file;
    _dialogs = dialogs;
  }

  /// <inheritdoc />
  public async Task<ExportSavedProjectsAnswer> HandleAsync(
    ExportSavedProjects<TDetails> command,
    CancellationToken cancellationToken)
  {
    ArgumentNullException.ThrowIfNull(command);
    ArgumentNullException.ThrowIfNull(command.Ids);

    var store = await _projects.ReadAsync(cancellationToken).ConfigureAwait(false);

    var chosen = new List<ExchangedConnection<TDetails>>();

    // Projects come out in store order, not in Ids order. An id listed twice still yields one
    // project, and an unknown id yields none.
    foreach (var project in store.Projects.Where(project => command.Ids.Contains(project.Id.Value)))
      chosen.Add(await ExchangedAsync(project, command.CarrySecrets, cancellationToken)
        .ConfigureAwait(false));

    // When nothing matched, the dialog is never shown.
    if (chosen.Count == 0)
      return ExportSavedProjectsAnswer.NotSaved();

    // The content goes to the dialog as a callback, so nothing is written here. A null path is
    // reported as not saved.
    var path = await _dialogs.SaveAsync(
      _file.SuggestedName,
      (stream, token) => _file.WriteAsync(stream, chosen, token),
      cancellationToken).ConfigureAwait(false);

    return path is null
      ? ExportSavedProjectsAnswer.NotSaved()
      : ExportSavedProjectsAnswer.Saved(path, chosen.Count);
  }

  /// <summary>
  /// What one project's form carries of its secrets: each name of its own detail's and each the header
  /// names missing — the union of the two lists, what there is to send and what is known to be missing
  /// — ordered the way the details name them, and each's value wherever the store was keeping one, or
  /// carrying none where <paramref name="carry"/> is off.
  /// </summary>
  /// <returns>
  /// The project, what the form would name as neeeding what is still there, and what it carries of its
  /// password: the names the protocol declares and the value that was found for each.
  /// </returns>
  private async Task<ExchangedConnection<TDetails>> ExchangedAsync(
    SavedProject<TDetails> project,
    bool carry,
    CancellationToken cancellationToken)
  {
    // Keys are ordinal, so names that differ only in case are separate secrets.
    var kept = new Dictionary<string, string>(StringComparer.Ordinal);

    // Distinct means a name listed twice is read from the store only once. A name with no stored
    // value stays out of kept.
    foreach (var name in project.Details.SecretNames.Distinct(StringComparer.Ordinal))
    {
      var secret = await _secrets.ReadAsync(project.Id, name, cancellationToken).ConfigureAwait(false);

      if (secret is not null)
        kept[name] = secret;
    }

    var order = project.Details.SecretNames.ToList();

    // Whatever the form is to say is needed, and does not already carry its password: what went out
    // needing it, whatever is known to need it and never brought over here, and every name the
    // details give, stored or not.
    var asked = project.SecretsNeeded
      .Union(project.MissingSecrets, StringComparer.Ordinal)
      .Union(order, StringComparer.Ordinal)
      .Select((name, at) =>
      {
        // Names the details list take their first index, and the rest follow in union order. With
        // order [a, b] and union [x, b, a], x gets 2+0=2, so the result is a, b, x. No two names
        // share a position.
        var index = order.IndexOf(name);
        return (name, position: index >= 0 ? index : order.Count + at);
      })
      .OrderBy(secret => secret.position)
      .Select(secret => secret.name);

    return new ExchangedConnection<TDetails>
    {
      Project = project,
      SecretsGiven = new ReadOnlyCollection<string>([.. asked.Where(name => !carry || !kept.ContainsKey(name))]),
      SecretsCarried = carry
        ? kept
        : new Dictionary<string, string>(StringComparer.Ordinal),
    };
  }
}
