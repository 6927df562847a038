/*
 * Abstract base that ties a stream source to the ArchiveFile returned by Owner. Subclasses supply
 * read and write streams, wrappers for given streams, and Reset.
 */
using System.IO;

internal abstract class StreamProvider : StreamBase
{
    private ArchiveFile archive;
    public abstract Stream OpenRead();
    public abstract Stream OpenWrite();
    public abstract Stream WrapReadStream(Stream stream);
    public abstract Stream WrapWriteStream(Stream stream);
    public abstract void Reset();
    protected StreamProvider(ArchiveFile archive)
    {
        this.archive = archive;
    }
    public ArchiveFile Owner()
    {
        return this.archive;
    }
}
