using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalronor.Sdk.Desktop.Projects.Exchange;

/// <summary>
/// Where a product's projects reference things — each project's own
/// certificate and key files — and how a project stands once it has
/// arrived.
/// </summary>
/// <remarks>
/// The base implementation says <em>this product has nothing of this
/// kind</em>.  A derived class overrides only what it means by
/// "its files".
/// </remarks>
public class SavedProjectExchangeRules<TDetails>
    where TDetails : ISavedProjectDetails
{
    /// <summary>The file names a saved project's configuration references.</summary>
    public virtual IReadOnlyList<string> FilesOf(SavedProject<TDetails> project)
    {
        ArgumentNullException.ThrowIfNull(project);
        // There are no referenced files by default; a derived class lists its own.
        return Array.Empty<string>();
    }

    /// <summary>Whether a project's connections travel through the tunnel.</summary>
    public virtual bool Tunneled(SavedProject<TDetails> project)
    {
        ArgumentNullException.ThrowIfNull(project);
        return false;
    }

    /// <summary>
    /// The project marked with what it still lacks once it has arrived.
    /// </summary>
    /// <param name="project">The project as it will save.</param>
    /// <param name="given">Names the incoming file supplies.</param>
    /// <param name="carried">Names that have been restored.</param>
    public virtual SavedProject<TDetails> Arrived(
        SavedProject<TDetails> project,
        IReadOnlyCollection<string> given,
        IReadOnlyCollection<string> carried)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(given);
        ArgumentNullException.ThrowIfNull(carried);

        // Everything the file supplies or the project needs, counted once under ordinal
        // comparison, minus what was restored. Example: given {a, b}, needed {b, c}, carried {a}
        // gives missing {b, c}.
        IEnumerable<string> missing = given
            .Union(project.SecretsNeeded, StringComparer.Ordinal)
            .Where(name => !carried.Contains(name, StringComparer.Ordinal));

        // The sequence is lazy: given and carried are read only when Missing enumerates it.
        return project.Missing(missing);
    }
}
