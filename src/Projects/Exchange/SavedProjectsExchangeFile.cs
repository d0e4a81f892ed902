using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using Jalronor.Sdk.Domain.Identifiers;

namespace Jalronor.Sdk.Desktop.Projects.Exchange;

/// <summary>
/// The file the saved projects of a product are exchanged in: written by an export, read by an import of the
/// same product. It carries no id and no colour; a file of another product is refused.
/// </summary>
/// <typeparam name="TDetails">What the app keeps on record about each project.</typeparam>
public sealed class SavedProjectsExchangeFile<TDetails> : IConnectionImporter<TDetails>
    where TDetails : ISavedProjectDetails
{
    /// <summary>The version of the file this writes.</summary>
    public const int Version = 1;

    private readonly string _productName;
    private readonly JsonTypeInfo<TDetails> _details;

    /// <summary>The exchange file of a product.</summary>
    /// <param name="product">The key of the format, the product of the tool.</param>
    /// <param name="productName">The name of the format as the dialogs name it.</param>
    /// <param name="details">How the details of a project are written.</param>
    public SavedProjectsExchangeFile(string product, string productName, JsonTypeInfo<TDetails> details)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(product);
        ArgumentException.ThrowIfNullOrWhiteSpace(productName);
        ArgumentNullException.ThrowIfNull(details);
        Format = product;
        _productName = productName;
        _details = details;
    }

    /// <inheritdoc />
    public string Format { get; }

    /// <summary>The name the save dialog offers.</summary>
    public string SuggestedName => _productName + " connections.json";

    /// <inheritdoc />
    public bool Recognizes(string text)
    {
        ArgumentNullException.ThrowIfNull(text);
        try
        {
            using var document = JsonDocument.Parse(text);
            return document.RootElement.ValueKind == JsonValueKind.Object
                && document.RootElement.TryGetProperty("product", out var product) && product.ValueKind == JsonValueKind.String
                && document.RootElement.TryGetProperty("connections", out _);
        }
        catch (JsonException)
        {
            return false;
        }
    }

    /// <inheritdoc />
    /// <exception cref="FormatException">The text is not an exchange file, or a connection in it has no name or no details.</exception>
    public ConnectionsImport<TDetails> Read(string text)
    {
        ExchangeEnvelope envelope;
        try
        {
            envelope = JsonSerializer.Deserialize(text, SavedProjectsExchangeJsonContext.Default.ExchangeEnvelope)
                ?? throw new FormatException("The file holds no connections.");
        }
        catch (JsonException unreadable)
        {
            throw new FormatException("The file is not an exchange file of saved projects.", unreadable);
        }

        if (!string.Equals(envelope.Product, Format, StringComparison.Ordinal))
        {
            return ConnectionsImport<TDetails>.Refused(new ImportRefusal { Code = ImportRefusal.OtherProduct, Subject = envelope.Product });
        }

        return ConnectionsImport<TDetails>.Read([.. (envelope.Connections ?? []).Select(ConnectionOf)]);
    }

    /// <summary>Writes <paramref name="connections"/> to <paramref name="stream"/>, with the secrets each carries.</summary>
    public Task WriteAsync(Stream stream, IReadOnlyList<ExchangedConnection<TDetails>> connections, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(stream);
        ArgumentNullException.ThrowIfNull(connections);
        return JsonSerializer.SerializeAsync(stream, new ExchangeEnvelope
        {
            Product = Format,
            ProductName = _productName,
            Version = Version,
            Connections = [.. connections.Select(connection => new ExchangeRecord
            {
                Name = connection.Project.Name.Value,
                Folder = connection.Project.Folder?.Value,
                Favorite = connection.Project.Favorite,
                CreatedAt = connection.Project.CreatedAt,
                MissingSecrets = connection.SecretsGiven,
                Secrets = connection.SecretsCarried.Count > 0 ? connection.SecretsCarried : null,
                Details = JsonSerializer.SerializeToElement(connection.Project.Details, _details),
            })],
        }, SavedProjectsExchangeJsonContext.Default.ExchangeEnvelope, cancellationToken);
    }

    private ExchangedConnection<TDetails> ConnectionOf(ExchangeRecord record)
    {
        if (!SavedProjectName.TryParse(record.Name, out var name, out _))
        {
            throw new FormatException("A connection of the file has no name.");
        }

        ProjectFolderName? folder = null;
        if (!string.IsNullOrWhiteSpace(record.Folder) && !ProjectFolderName.TryParse(record.Folder, out folder, out _))
        {
            throw new FormatException("A connection of the file is in a folder that cannot be one.");
        }

        TDetails details;
        try
        {
            details = record.Details.Deserialize(_details) ?? throw new FormatException("A connection of the file has no details.");
        }
        catch (JsonException unreadable)
        {
            throw new FormatException("A connection of the file has details that cannot be read.", unreadable);
        }

        return new ExchangedConnection<TDetails>
        {
            Project = new SavedProject<TDetails>
            {
                Id = Identifier.New<SavedProjectId>(),
                Name = name,
                Folder = folder,
                Favorite = record.Favorite,
                CreatedAt = record.CreatedAt,
                Details = details,
            },
            SecretsGiven = record.MissingSecrets ?? [],
            SecretsCarried = record.Secrets ?? new Dictionary<string, string>(StringComparer.Ordinal),
        };
    }
}
