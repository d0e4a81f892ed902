using System.Text;

namespace Jalronor.Sdk.Desktop.Records;

/// <summary>
/// The text of a file being read, in chunks and forwards only, that knows the character it is
/// about to take before it takes one, and so can stop inside a quoted cell for the character
/// that closes it.
/// </summary>
internal sealed class RecordFileText : IDisposable
{
    /// <summary>
    /// This is both the reader's buffer size and the most characters one fill asks for. The buffer
    /// starts at this size and never shrinks.
    /// </summary>
    const int Chunk = 4 * 1024;

    readonly StreamReader _reader;

    char[] _buffer = new char[Chunk];
    int _position;
    int _length;
    bool _ended;
    char _previous;

    /// <summary>
    /// Gets the line the next character taken is on, counted from the first as 1.
    /// </summary>
    /// <returns>
    /// The line the next character taken is on, counted from the first as 1.
    /// </returns>
    public int Line { get; private set; } = 1;

    /// <summary>
    /// Initializes a new instance of this type.
    /// </summary>
    /// <param name="content">
    /// The stream the text is read from.
    /// </param>
    public RecordFileText(Stream content) =>
        _reader = new StreamReader(content, Encoding.UTF8, detectEncodingFromByteOrderMarks: true, Chunk, leaveOpen: true);

    /// <summary>
    /// Gets the characters already read ahead of the one the next read takes. They end where the
    /// read chunk ends rather than where a field or a record does.
    /// </summary>
    /// <returns>
    /// The characters already read ahead of the one the next read takes.
    /// </returns>
    public ReadOnlySpan<char> Ahead => _buffer.AsSpan(_position, _length - _position);

    /// <summary>
    /// Takes the character the next of the file is, or <c>-1</c> where it is ended.
    /// </summary>
    /// <param name="cancellationToken">
    /// A token to cancel the reading with.
    /// </param>
    /// <returns>
    /// The character the next of the file is, or <c>-1</c> where it is ended.
    /// </returns>
    public ValueTask<int> ReadAsync(CancellationToken cancellationToken) =>
        _position < _length ? ValueTask.FromResult<int>(Take()) : ReadAfterFillingAsync(cancellationToken);

    /// <summary>
    /// Only reached once every read-ahead character is taken. The path above completes
    /// synchronously without touching the stream.
    /// </summary>
    async ValueTask<int> ReadAfterFillingAsync(CancellationToken cancellationToken)
    {
        return await FillAsync(Chunk, cancellationToken) ? Take() : -1;
    }

    /// <summary>
    /// Gets the character the next read would take, without taking it, or <c>-1</c>
    /// where it is ended.
    /// </summary>
    /// <param name="cancellationToken">
    /// A token to cancel the peeking with.
    /// </param>
    /// <returns>
    /// The character the next read would take, or <c>-1</c> where it is ended.
    /// </returns>
    public async ValueTask<int> PeekAsync(CancellationToken cancellationToken)
    {
        // A peek leaves _position alone and never calls Take, so Line and _previous stay as they
        // were.
        if (_position == _length && !(await FillAsync(Chunk, cancellationToken)))
        {
            return -1;
        }

        return _buffer[_position];
    }

    /// <summary>
    /// Reads on until at least <paramref name="count"/> characters are ahead of the one the next
    /// read takes, or the file ends, so that <see cref="Ahead"/> covers them.
    /// </summary>
    /// <param name="count">
    /// The number of characters to hold ahead of the one the next takes.
    /// </param>
    /// <param name="cancellationToken">
    /// A token to cancel the reading with.
    /// </param>
    /// <returns>
    /// A task that completes once the characters are held or the file is ended.
    /// </returns>
    public async ValueTask ReadAheadAsync(int count, CancellationToken cancellationToken)
    {
        // Each fill adds at most Chunk characters. For example, a count of 10,000 from an empty
        // buffer takes at least three fills: 4,096, then 8,192, then 12,288.
        while (_length - _position < count && await FillAsync(count, cancellationToken))
        {
        }
    }

    async ValueTask<bool> FillAsync(int wanted, CancellationToken cancellationToken)
    {
        // Checked before the ended test, so a cancelled token throws even at the end of the file.
        cancellationToken.ThrowIfCancellationRequested();

        // Once a read has returned nothing, the reader is never asked again.
        if (_ended)
        {
            return false;
        }

        var held = _length - _position;

        // Grows to whichever is larger, the count wanted or the unread characters plus a chunk.
        // For example, 1,000 unread in a 4,096 buffer grows it to 5,096. Characters already taken
        // are never copied across.
        if (Math.Max(wanted, held + Chunk) > _buffer.Length)
        {
            var larger = new char[Math.Max(wanted, held + Chunk)];

            Array.Copy(_buffer, _position, larger, 0, held);
            _buffer = larger;
        }
        else if (_position > 0)
        {
            // The unread characters move to the front, so the free room is all at the end.
            Array.Copy(_buffer, _position, _buffer, 0, held);
        }

        _position = 0;
        _length = held;

        // After the step above, at least Chunk characters of room are free past _length, so each
        // fill asks for a full chunk.
        var count = await _reader.ReadAsync(_buffer.AsMemory(_length, Math.Min(Chunk, _buffer.Length - _length)), cancellationToken);

        // A read of zero characters is how StreamReader signals the end of the stream.
        if (count == 0)
        {
            _ended = true;
            return false;
        }

        _length += count;
        return true;
    }

    // A '\n' right after a '\r' belongs to the same line break, so it does not count a line twice.
    char Take()
    {
        var character = _buffer[_position++];

        if (character == '\r' || (character == '\n' && _previous != '\r'))
        {
            Line++;
        }

        // Every character is remembered, so only an immediately preceding '\r' swallows a '\n'.
        // The initial '\0' lets a leading '\n' count as a line.
        _previous = character;

        return character;
    }

    /// <inheritdoc/>
    public void Dispose() => _reader.Dispose();
}
