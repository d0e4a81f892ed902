namespace Jalronor.Sdk.Desktop.Records;

/// <summary>
/// The bounds a file of records is read within, so that one bad file cannot make the desktop
/// hold an unbounded amount of memory before a line of it is even decoded. A column is a
/// string, so a single quoted cell spanning what is left of the file is a file held whole.
/// </summary>
/// <param name="Delimiter">
/// The delimiter a CSV's columns are separated by, or <see langword="null"/> where none is given.
/// </param>
/// <param name="MaxRecordLength">
/// The most characters one record's line of a CSV may hold. The default is an order of
/// magnitude beyond anything a timetable holds.
/// </param>
/// <exception cref="ArgumentOutOfRangeException">
/// <paramref name="MaxRecordLength"/> is not a positive length.
/// </exception>
public sealed record RecordFileReading
{
    /// <summary>
    /// The width of a record's line a CSV's reading keeps where none is said: well beyond the
    /// widest line a real timetable has.
    /// </summary>
    public const int DefaultMaxRecordLength = 16 * 1024 * 1024;

    /// <summary>
    /// Applies whenever MaxRecordLength is not set, so Default and a plain new() both allow 16 *
    /// 1024 * 1024 = 16,777,216 characters.
    /// </summary>
    readonly int _maxRecordLength = DefaultMaxRecordLength;
    readonly RecordFileDelimiter? _delimiter;

    /// <summary>
    /// Gets the delimiter a CSV's columns are separated by, or <see langword="null"/> where none is given.
    /// </summary>
    /// <returns>
    /// The delimiter a CSV's columns are separated by, or <see langword="null"/> where none is given.
    /// </returns>
    public RecordFileDelimiter? Delimiter
    {
        get => _delimiter;
        init
        {
            _delimiter = value;
        }
    }

    /// <summary>
    /// Gets the most characters one record's line of a CSV may hold.
    /// </summary>
    /// <returns>
    /// The most characters one record's line of a CSV may hold.
    /// </returns>
    public int MaxRecordLength
    {
        get => _maxRecordLength;
        init
        {
            // Zero or a negative length throws when the record is built, so no reading can exist
            // that allows no line at all.
            ArgumentOutOfRangeException.ThrowIfLessThan(value, 1, nameof(value));

            _maxRecordLength = value;
        }
    }

    /// <summary>
    /// Gets the default value of this type.
    /// </summary>
    /// <returns>
    /// The default value of this type.
    /// </returns>
    public static RecordFileReading Default { get; } = new();
}
