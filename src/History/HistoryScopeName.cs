using System;
using System.Linq;

namespace Jalronor.Sdk.Desktop.History;

// The rule a scope name and a history's name follow.
internal static class HistoryScopeName {
  // The mark that names the files of a scope set aside as unreadable: a history and a scope
  // may not carry it in their names at all.
  const string SetAsideMark = ".invalid-";

  public static string Canonical(string? name, string parameter) {
    ArgumentNullException.ThrowIfNull(name, parameter);
    if (name.Length == 0 || name[0] == '.' || !name.All(character => char.IsAsciiLetterOrDigit(character) || character is '-' or '.' or '_'))
      throw new ArgumentException($"'{name}' is no name of a history nor of a scope: it must be made of letters, digits, '-', '_' and '.', and not start with '.'.", parameter);
    // Checked ignoring case, since the name is lowercased before use.
    if (name.Contains(SetAsideMark, StringComparison.OrdinalIgnoreCase))
      throw new ArgumentException($"'{name}' is no name of a history nor of a scope: it holds '{SetAsideMark}', which names the files of a scope set aside as unreadable.", parameter);
    // Names differing only in case give the same result: "Logs" and "logs" both become "logs".
    return name.ToLowerInvariant();
  }
}
