using System.Diagnostics.CodeAnalysis;
using Jalronor.Sdk.Domain;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>
/// The name of a <see cref="SavedProjectFolder{TDetails}"/> on the client's projects list, as a project is <see cref="MoveSavedProjectToFolder{TDetails}.Folder">moved</see> into it.
/// </summary>
/// <remarks>Names are compared case-insensitively with <see cref="IsTheSameAs"/>.</remarks>
public sealed record ProjectFolderName
{
	/// <summary>What a folder on the client's projects list is called at most.</summary>
	public const int MaximumLength = 60;

	/// <summary>Creates the name with <paramref name="value"/>, which has to have been <see cref="TryParse">parsed</see> first.</summary>
	private ProjectFolderName(string value)
	{
		// Only TryParse calls this, so every name is trimmed, non-empty, at most 60 characters and
		// slash-free.
		Value = value;
	}

	/// <summary>The text of the name.</summary>
	public string Value { get; }

	/// <summary>Creates the name <paramref name="text"/> gives.</summary>
	/// <remarks>
	/// <para>The text is <see cref="string.Trim()">trimmed</see> of white space at its ends, so <c>Documents</c> and <c>   Documents  </c> are one name.</para>
	/// <para>A name may not be empty, may not have more than <see cref="MaximumLength"/> characters, and may not have a <c>/</c>; text that breaks any of those is refused with an <see cref="Error"/>.</para>
	/// </remarks>
	public static bool TryParse(string? text, [NotNullWhen(true)] out ProjectFolderName? name, [NotNullWhen(false)] out Error? error)
	{
		// Trimmed before measuring: "  Art  " counts 3 characters; null becomes empty and is
		// refused as required.
		var value = text?.Trim() ?? string.Empty;

		// Checks run in order and only the first failure is reported: a 61-character name with a
		// slash is refused as too long.
		error = value.Length switch
		{
			0 => SavedProjectErrors.FolderRequired(),
			> MaximumLength => SavedProjectErrors.FolderTooLong(),
			_ when value.Contains('/', StringComparison.Ordinal) => SavedProjectErrors.FolderHasSlash(),
			_ => null,
		};

		name = error is null ? new ProjectFolderName(value) : null;

		return name is not null;
	}

	/// <summary>Whether <paramref name="other"/> is this name, case-insensitively.</summary>
	public bool IsTheSameAs(ProjectFolderName other)
	{
		ArgumentNullException.ThrowIfNull(other);

		// Record equality compares Value with case, so callers comparing names case-insensitively
		// must use this method.
		return Value.Equals(other.Value, StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>The text of the name.</summary>
	public override string ToString() => Value;
}
