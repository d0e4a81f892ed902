using System.Collections.Generic;

using Jalronor.Sdk.Domain;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>
/// A processing project the user saved to pick up later, kept by the desktop's shell under an optional folder,
/// a favourite flag and a colour.
///
/// A saved project remembers what its processing needs, <typeparamref name="TDetails"/>, together with the names of
/// the credentials it relies on that are still missing.
/// </summary>
public sealed class SavedProject<TDetails> : AggregateRoot<SavedProjectId>
    where TDetails : ISavedProjectDetails
{
    /// <summary>What to call it; never blank and at most 100 characters, which <see cref="SavedProjectName"/> upholds.</summary>
    public required SavedProjectName Name { get; init; }

    /// <summary>The folder holding it, <see langword="null"/> when it is in none.</summary>
    public ProjectFolderName? Folder { get; init; }

    /// <summary>Whether the user marked it favourite.</summary>
    public bool Favorite { get; init; }

    /// <summary>When it was first saved.</summary>
    public DateTimeOffset? CreatedAt { get; init; }

    /// <summary>The project itself, as it was saved.</summary>
    public required TDetails Details { get; init; }

    /// <summary>The names of the credentials <see cref="Details"/> rely on.</summary>
    public IReadOnlyList<string> SecretsNeeded => Details.SecretsNeeded;

    /// <summary>The names of the credentials that are still missing, empty when there are none.</summary>
    public IReadOnlyList<string> MissingSecrets { get; init; } = Array.Empty<string>();

    /// <summary>Lets a project be told at a glance by its <see cref="SavedProjectName"/>.</summary>
    public string Initials => Name.Initials;

    /// <summary>The colour the user picked for its tile, <see langword="null"/> when there is none and the one derived from the id is used.</summary>
    public IdentityColor? ChosenColor { get; init; }

    /// <summary>The colour is the chosen <see cref="ChosenColor"/> - or the one derived from the <c>Id</c> - so the same
    /// project is each time in the same colour for its user.</summary>
    public IdentityColor Color => ChosenColor ?? IdentityColorChoice.Of(Id.Value);

    /// <summary>Saves <paramref name="details"/> as a new project <paramref name="createdAt"/>.</summary>
    public static SavedProject<TDetails> Create(SavedProjectId id, SavedProjectName name, TDetails details,
        DateTimeOffset createdAt)
    {
        // Create leaves Folder null, Favorite false, ChosenColor null and MissingSecrets empty.
        ArgumentNullException.ThrowIfNull(name);
        ArgumentNullException.ThrowIfNull(details);
        return new SavedProject<TDetails>()
        {
            Id = id,
            Name = name,
            Details = details,
            CreatedAt = createdAt,
        };
    }

    /// <summary>Called "<paramref name="name"/>".</summary>
    public SavedProject<TDetails> Renamed(SavedProjectName name)
    {
        // This check is needed because Copy reads a null name as "keep the current one", so a null
        // here would pass silently.
        ArgumentNullException.ThrowIfNull(name);
        return Copy(name: name);
    }

    /// <summary>Moved to <paramref name="folder"/>, in no folder if there is none.</summary>
    public SavedProject<TDetails> MovedTo(ProjectFolderName? folder) =>
        Copy(moving: true, folder: folder);

    /// <summary>Marked <paramref name="favorite"/>.</summary>
    public SavedProject<TDetails> MarkedFavorite(bool favorite) => Copy(favorite: favorite);

    /// <summary>Its colour is to be <paramref name="color"/>, the one derived from its <c>Id</c> if there is none.</summary>
    public SavedProject<TDetails> Recolored(IdentityColor? color)
    {
        // A number cast to IdentityColor outside its defined values is refused. A null passes and
        // clears the choice, so Color falls back to the one derived from the id.
        if (color is { } chosen && !Enum.IsDefined(chosen))
            throw new ArgumentOutOfRangeException(nameof(color), color, "The colour is none of the nine of IdentityColor.");
        // recoloring is set so that a null color replaces the chosen one; without it Copy would
        // keep the old colour.
        return Copy(recoloring: true, color: color);
    }

    /// <summary>Saved <paramref name="createdAt"/>.</summary>
    public SavedProject<TDetails> CreatedOn(DateTimeOffset createdAt) => new()
    {
        Id = Id,
        Name = Name,
        Folder = Folder,
        Favorite = Favorite,
        ChosenColor = ChosenColor,
        CreatedAt = createdAt,
        Details = Details,
        MissingSecrets = MissingSecrets,
    };

    /// <summary>The same project with <paramref name="details"/> in place of its <c>Details</c>.</summary>
    public SavedProject<TDetails> WithDetails(TDetails details)
    {
        // Details is required, so a null is refused here before it reaches the initializer.
        ArgumentNullException.ThrowIfNull(details);
        return new SavedProject<TDetails>()
        {
            Id = Id,
            Name = Name,
            Folder = Folder,
            Favorite = Favorite,
            ChosenColor = ChosenColor,
            CreatedAt = CreatedAt,
            Details = details,
            MissingSecrets = MissingSecrets,
        };
    }

    /// <summary>Told <paramref name="missing"/>.</summary>
    public SavedProject<TDetails> Missing(IEnumerable<string> missing)
    {
        // Names that differ only by case stay apart: ["Key", "key", "Key"] becomes ["Key", "key"].
        // The list is built here, so later changes to the source sequence do not reach it.
        ArgumentNullException.ThrowIfNull(missing);
        return Copy(missing: [.. missing.Distinct(StringComparer.Ordinal)]);
    }

    /// <summary>
    /// A new copy of it under <paramref name="id"/>, <paramref name="name"/> and <paramref name="createdAt"/>,
    /// then unfavorited; everything else as it is.
    /// </summary>
    public SavedProject<TDetails> CopiedAs(SavedProjectId id, SavedProjectName name, DateTimeOffset createdAt)
    {
        // ChosenColor is kept as it is. When it is null, the copy's Color derives from the new id
        // and so may differ from the original's.
        ArgumentNullException.ThrowIfNull(name);
        return new SavedProject<TDetails>()
        {
            Id = id,
            Name = name,
            Folder = Folder,
            Favorite = false,
            ChosenColor = ChosenColor,
            CreatedAt = createdAt,
            Details = Details,
            MissingSecrets = MissingSecrets,
        };
    }

    /// <summary>Records that the project goes away.</summary>
    public void Remove(DateTimeOffset occurredOn) => AddDomainEvent(new SavedProjectRemoved(Id, occurredOn));

    /// <summary>
    /// The same project but for what is given: the copy used by all the wither methods.
    /// </summary>
    private SavedProject<TDetails> Copy(SavedProjectName? name = null, bool moving = false, ProjectFolderName? folder = null,
        bool? favorite = null, IReadOnlyList<string>? missing = null, bool recoloring = false, IdentityColor? color = null) => new()
    {
        Id = Id,
        Name = name ?? Name,
        Folder = moving ? folder : Folder,
        Favorite = favorite ?? Favorite,
        ChosenColor = recoloring ? color : ChosenColor,
        CreatedAt = CreatedAt,
        Details = Details,
        MissingSecrets = missing ?? MissingSecrets,
    };
}
