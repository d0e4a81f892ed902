using System.Globalization;
using System.Resources;
using Jalronor.Sdk.Domain;

namespace Jalronor.Sdk.Desktop.Projects.Exchange;

/// <summary>
/// Works out where connections arriving from elsewhere belong, and under what name.
/// </summary>
public static class ConnectionArrivals
{
    #region Fields

    private static readonly ResourceManager Texts = new(
        $"Jalronor.Sdk.Desktop.Resources.Projects.Exchange.{nameof(ConnectionArrivals)}",
        typeof(ConnectionArrivals).Assembly);

    #endregion

    // Patterns:
    // - the name is worked out HERE, off the screen — the page decides whether the import
    //   proceeds, not what it is called.
    // - parsing over throwing: a SavedProjectName comes from its own TryParse.

    #region Methods

    /// <summary>
    /// The connections an import places, each as it will be kept.
    /// </summary>
    /// <remarks>
    /// Through <see cref="Placed"/>, so the placement the page shows before anything is
    /// saved and what an import keeps are the same answer.
    /// </remarks>
    public static IReadOnlyList<SavedProject<TDetails>> Of<TDetails>(
        IReadOnlyList<SavedProject<TDetails>> saved,
        IEnumerable<(SavedProject<TDetails> Project, SavedProjectId Id)> arriving,
        CultureInfo culture) where TDetails : ISavedProjectDetails
    {
        var queue = new List<SavedProject<TDetails>>();

        // Copied into a fresh list, so the caller gets only the projects, not what each name
        // collided with.
        queue.AddRange(Placed(saved, arriving, culture).Select(placed => placed.Project));

        return queue.AsReadOnly();
    }

    /// <summary>
    /// Each connection arriving from elsewhere as it will be kept, together with what, if
    /// anything, already had its name.
    /// </summary>
    /// <param name="saved"> The queue as it already stands. </param>
    /// <param name="arriving"> Each candidate and the id it is kept under — the id is taken
    /// here rather than made here, so a repeated call hands a connection the same id. </param>
    /// <remarks>
    /// A connection whose name nothing kept and no earlier arrival has KEEPS it.  One whose
    /// name is taken gets the first numbered copy of it that is free.  A folder that names
    /// the same folder as a kept connection's is written the kept one's way.
    /// </remarks>
    public static IReadOnlyList<(SavedProject<TDetails> Project, ImportNameTaken Taken)> Placed<TDetails>(
        IReadOnlyList<SavedProject<TDetails>> saved,
        IEnumerable<(SavedProject<TDetails> Project, SavedProjectId Id)> arriving,
        CultureInfo culture) where TDetails : ISavedProjectDetails
    {
        ArgumentNullException.ThrowIfNull(saved);
        ArgumentNullException.ThrowIfNull(arriving);
        ArgumentNullException.ThrowIfNull(culture);

        // Kept names come first, in their order, and arrivals are appended after them. So an index
        // below saved.Count always means a kept connection.
        var taken = saved.Select(project => project.Name).ToList();
        var placed = new List<(SavedProject<TDetails>, ImportNameTaken)>();

        foreach (var (candidate, id) in arriving)
        {
            var whichTaken = TakenBy(candidate.Name, taken, saved.Count);
            var name = whichTaken is ImportNameTaken.None ? candidate.Name :
                       Untaken(candidate.Name, taken, culture);

            // The chosen name is recorded whether or not it was renamed. That way a second arrival
            // with the same name in one file collides with the first: two arrivals named "Home"
            // keep "Home" and get its copy numbered 2.
            taken.Add(name);

            // A candidate with no folder stays without one. Only kept folders are compared, never
            // earlier arrivals', and the first match wins.
            var folder = candidate.Folder is { } named
                             ? saved.Select(kept => kept.Folder).FirstOrDefault(
                                   kept => kept is not null && kept.IsTheSameAs(named)) ?? named
                             : null;

            // Id comes from the caller, and Name and Folder may be replaced. whichTaken still
            // records what the original name ran into.
            placed.Add((new SavedProject<TDetails>
            {
                Id = id,
                Name = name,
                Folder = folder,
                Favorite = candidate.Favorite,
                CreatedAt = candidate.CreatedAt,
                Details = candidate.Details,
                MissingSecrets = candidate.MissingSecrets,
            }, whichTaken));
        }

        return placed;
    }

    /// <summary>
    /// Whether a name is already taken, and whether by a kept connection or by one that
    /// arrived earlier in the same file.
    /// </summary>
    private static ImportNameTaken TakenBy(
        SavedProjectName name, List<SavedProjectName> taken, int savedCount) =>
        taken.FindIndex(other => other.IsTheSameAs(name)) is var index and >= 0 ?
            index < savedCount ? ImportNameTaken.Saved : ImportNameTaken.InFile :
            ImportNameTaken.None;

    /// <summary>
    /// The first numbered copy of a name, counting from two, that nothing taken has.
    /// </summary>
    private static SavedProjectName Untaken(
        SavedProjectName name, List<SavedProjectName> taken, CultureInfo culture)
    {
        // Counting starts at two, so the first copy reads as the second of its name.
        var number = 2;

        while (true)
        {
            var candidate = Numbered(name.Value, number, culture);

            if (!taken.Any(other => other.IsTheSameAs(candidate)))
            {
                return candidate;
            }

            number++;
        }
    }

    /// <summary>
    /// The numbered copy's name — the original, with the part that says which copy it
    /// is, cut to make room for it if the original is at its limit.
    /// </summary>
    /// <remarks>
    /// Measured the way the page's own culture writes it rather than by subtracting a
    /// fixed count, so a name at the limit stays within a hundred characters.
    /// </remarks>
    private static SavedProjectName Numbered(string original, int number, CultureInfo culture)
    {
        var pattern = Texts.GetString("ConnectionArrival_Numbered", culture)!;
        // Formatting with an empty stem measures what the number adds in this culture. If that is
        // 4 characters, the stem may have 96. At number 10 the overhead grows by one.
        var overhead = string.Format(culture, pattern, string.Empty, number).Length;
        var limit = SavedProjectName.MaximumLength - overhead;
        // The original is cut only when it would push the numbered name past the limit.
        var stem = original.Length <= limit ? original : SavedProjectCopyName.Cut(original, limit);

        SavedProjectName.TryParse(string.Format(culture, pattern, stem, number), out var name, out _);

        return name;
    }

    #endregion
}
