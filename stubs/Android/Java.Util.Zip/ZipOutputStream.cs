// Stand-in for Java.Util.Zip.ZipOutputStream: writes a zip file entry by entry onto another stream, with System.IO.Compression.
using System.IO.Compression;

namespace Java.Util.Zip;

/// <summary>
/// Each entry is a ZipArchive entry stream that stays open until the next PutNextEntry, CloseEntry
/// or Finish.
/// </summary>
public class ZipOutputStream : Stream
{
    private readonly Stream _output;
    private ZipArchive _archive;
    private Stream _entry;
    private bool _closed;

    public ZipOutputStream(Stream output)
    {
        ArgumentNullException.ThrowIfNull(output);

        _output = output;
        _archive = new ZipArchive(output, ZipArchiveMode.Create, leaveOpen: true);
    }

    public override bool CanRead => false;

    public override bool CanSeek => false;

    public override bool CanWrite => _archive != null;

    public override long Length => throw new NotSupportedException();

    public override long Position
    {
        get => throw new NotSupportedException();
        set => throw new NotSupportedException();
    }

    public void PutNextEntry(ZipEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);

        if (_archive == null)
        {
            throw new IOException("The zip has been finished.");
        }

        CloseEntry();

        // Only the entry's name is used, and a repeated name adds a second entry, where Java's
        // putNextEntry throws a duplicate-entry ZipException.
        _entry = _archive.CreateEntry(entry.Name).Open();
    }

    public void CloseEntry()
    {
        _entry?.Dispose();
        _entry = null;
    }

    public void Write(byte[] buffer)
    {
        ArgumentNullException.ThrowIfNull(buffer);

        Write(buffer, 0, buffer.Length);
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        if (_entry == null)
        {
            throw new IOException("There is no current zip entry.");
        }

        _entry.Write(buffer, offset, count);
    }

    public void Finish()
    {
        if (_archive == null)
        {
            return;
        }

        CloseEntry();
        _archive.Dispose();
        _archive = null;
    }

    public override void Flush()
    {
        _entry?.Flush();
    }

    public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();

    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

    public override void SetLength(long value) => throw new NotSupportedException();

    protected override void Dispose(bool disposing)
    {
        if (disposing && !_closed)
        {
            _closed = true;
            Finish();
            _output.Dispose();
        }

        base.Dispose(disposing);
    }
}
