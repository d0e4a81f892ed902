using System;

namespace Jalronor.Sdk.Desktop.Projects.Exchange;

/// <summary>Reads connections kept in one of the other forms they could have been kept in.</summary>
/// <typeparam name="TDetails">The kind of connection this platform keeps in the browser.</typeparam>
public interface IConnectionImporter<TDetails>
  where TDetails : ISavedProjectDetails
{
  /// <summary>The name of the form this importer reads.</summary>
  string Format { get; }

  /// <summary>Whether this importer answers for <paramref name="text"/>.</summary>
  bool Recognizes(string text);

  /// <summary>Says what <paramref name="text"/> holds.</summary>
  /// <exception cref="FormatException">The text is not one of this importer's form.</exception>
  ConnectionsImport<TDetails> Read(string text);

  /// <summary>
  /// Reads <paramref name="text"/> when this importer recognizes it; otherwise gives nothing and says so.
  /// </summary>
  bool TryRead(string text, out ConnectionsImport<TDetails>? import)
  {
    // Only a text that Recognizes rejects gives false. Once the text is recognized, any
    // FormatException from Read reaches the caller rather than becoming false.
    if (!Recognizes(text))
    {
      import = null;
      return false;
    }

    import = Read(text);
    return true;
  }
}
