using Jalronor.Sdk.Domain;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>
/// The <see cref="Error"/>s put against a failed attempt at organising a saved project, the <c>Subjects</c> naming
/// the field that was refused.
/// </summary>
public static class SavedProjectErrors
{
    /// <summary>The <c>Subject</c> put on each of the name's <c>Error</c>s.</summary>
    public const string NameField = "name";

    /// <summary>The <c>Subject</c> put on each of the folder's <c>Error</c>s.</summary>
    public const string FolderField = "folder";

    /// <summary>Carried by <see cref="NameRequired"/>, allowing a user to check the message against the code.</summary>
    public const string NameRequiredCode = "desktop.projects.name_required";

    /// <summary>Carried by <see cref="NameTooLong"/>, allowing a user to check the message against the code.</summary>
    public const string NameTooLongCode = "desktop.projects.name_too_long";

    /// <summary>Carried by <see cref="FolderRequired"/>, allowing a user to check the message against the code.</summary>
    public const string FolderRequiredCode = "desktop.projects.folder_required";

    /// <summary>Carried by <see cref="FolderTooLong"/>, allowing a user to check the message against the code.</summary>
    public const string FolderTooLongCode = "desktop.projects.folder_too_long";

    /// <summary>Carried by <see cref="FolderHasSlash"/>, allowing a user to check the message against the code.</summary>
    public const string FolderHasSlashCode = "desktop.projects.folder_has_slash";

    /// <summary>Carried by <see cref="FolderTaken"/>, allowing a user to check the message against the code.</summary>
    public const string FolderTakenCode = "desktop.projects.folder_taken";

    /// <summary>Against <c>Name</c> - the one carrying "The name of a project is required."</summary>
    public static Error NameRequired() => Name(NameRequiredCode, "The name of a project is required.");

    /// <summary>Against <c>Name</c> - the one carrying the cap <see cref="SavedProjectName.MaximumLength"/>.</summary>
    public static Error NameTooLong() => Name(NameTooLongCode,
        $"The name of a project has at most {SavedProjectName.MaximumLength} characters.");

    /// <summary>Against <c>Folder</c> - the one carrying "The name of a folder is required."</summary>
    public static Error FolderRequired() => Folder(FolderRequiredCode, "The name of a folder is required.");

    /// <summary>Against <c>Folder</c> - the one carrying the cap of 60 characters.</summary>
    public static Error FolderTooLong() => Folder(FolderTooLongCode,
        $"The name of a folder has at most {ProjectFolderName.MaximumLength} characters.");

    /// <summary>Against <c>Folder</c> - the one carrying "The name of a folder holds no '/'.".</summary>
    public static Error FolderHasSlash() => Folder(FolderHasSlashCode, "The name of a folder holds no '/'.");

    /// <summary>Against <c>Folder</c> - the one another folder already has, case-insensitively.</summary>
    public static Error FolderTaken() => Folder(FolderTakenCode, "Another folder already has this name.");

    /// <summary>
    /// Every name error carries NameField as its only subject, so each of them is put against the
    /// same field. Each call builds a new Error, and the message is fixed English text rather than
    /// one read from resources, unlike the names of copies.
    /// </summary>
    private static Error Name(string code, string message) =>
        new() { Code = code, Message = message, Subjects = [NameField] };

    /// <summary>
    /// Every folder error carries FolderField as its only subject. The 60 in FolderTooLong is
    /// written here as a literal rather than read from a constant. A folder cap changed anywhere
    /// else leaves this message as it is, so the two have to be changed together by hand.
    /// </summary>
    private static Error Folder(string code, string message) =>
        new() { Code = code, Message = message, Subjects = [FolderField] };
}
