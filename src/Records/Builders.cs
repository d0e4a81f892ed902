/*
 * Empties a StringBuilder for reuse, but returns a new one once its capacity exceeds 8000
 * characters, so callers must use the returned builder.
 */
using System.Text;

namespace Jalronor.Sdk.Desktop.Records;

internal static class Builders
{
    private const int OneBlock = 8000;

    public static StringBuilder Emptied(StringBuilder builder)
    {
        if (builder.Capacity > OneBlock)
        {
            return new StringBuilder();
        }

        return builder.Clear();
    }
}
