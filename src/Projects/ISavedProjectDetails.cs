namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>What the app keeps on record about each saved project; the app implements it on its details type.</summary>
public interface ISavedProjectDetails
{
    /// <summary>The names of the secrets the details rely on to connect.</summary>
    IReadOnlyList<string> SecretsNeeded { get; }

    /// <summary>The names of the secrets the details name, in their order.</summary>
    IReadOnlyList<string> SecretNames { get; }

    /// <summary>What makes the project distinguishable, for the person choosing among several.</summary>
    string Summary { get; }
}
