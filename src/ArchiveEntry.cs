using System;

/// <summary>
/// Represents a file or directory entry in an archive.
/// </summary>
internal sealed class ArchiveEntry: ICloneable {
    /// <summary>
    /// Type flag values written to the header. IsDirectory also treats a name ending in '/' as a
    /// directory, whatever the flag says.
    /// </summary>
    private const byte TypeFlagFile = 48;
    private const byte TypeFlagDirectory = 53;

    /// <summary>
    /// Non-null only after InitializeFromFileSystem has run on this instance. While it is set,
    /// IsDirectory and GetChildEntries ask the disk instead of the header.
    /// </summary>
    private string sourcePath;
    private EntryHeader header;

    private ArchiveEntry() {
        // default constructor
        this.header = new EntryHeader();
    }

    /// <summary>
    /// Constructs a new instance from the specified header block.
    /// </summary>
    /// <param name="headerBuffer">Header block.</param>
    public ArchiveEntry(byte[] headerBuffer) {
        this.header = new EntryHeader();
        this.header.ParseBuffer(headerBuffer);
    }

    /// <summary>
    /// Constructs a new instance from the specified header block.
    /// </summary>
    /// <param name="headerBlock">Header block.</param>
    public ArchiveEntry(EntryHeader headerBlock) {
        if (headerBlock == null) {
            throw new ArgumentNullException( "headerBlock");
        }

        // The caller's header object is not kept; the entry holds the object returned by its
        // Clone.
        this.header = (EntryHeader)headerBlock.Clone();
    }

    /// <summary>
    /// Returns a deep copy of this instance.
    /// </summary>
    /// <returns>A clone of this instance.</returns>
    public object Clone() {
        var entry = new ArchiveEntry();
        entry.sourcePath = this.sourcePath;
        entry.header = (EntryHeader)this.header.Clone();
        entry.SetName( this.GetName());

        return entry;
    }


    #region Factory methods

    /// <summary>
    /// Constructs a new instance for the given entry name.
    /// </summary>
    /// <param name="entryName">Name to give to the new entry.</param>
    /// <returns>A new entry with a header filled in from the name.</returns>
    public static ArchiveEntry FromArchiveName( string entryName) {
        // The source path stays null, so this entry is described by its header alone.
        var entry = new ArchiveEntry();
        InitializeArchiveEntry( entry.header, entryName);
        return entry;
    }

    /// <summary>
    /// Constructs a new instance and initializes its fields from the file or directory at the given path.
    /// </summary>
    /// <param name="path">Path of the file or directory to take the fields from.</param>
    /// <returns>A new entry with a header filled in from the file system.</returns>
    public static ArchiveEntry FromFileSystemPath( string path) {
        var entry = new ArchiveEntry();
        entry.InitializeFromFileSystem( entry.header, path);
        return entry;
    }

    #endregion

    /// <summary>
    /// Determines whether the specified object is an entry with the same name.
    /// </summary>
    public override bool Equals( object other) {
        var entry = other as ArchiveEntry;
        if (entry != null) {
            // Equality and the hash code use only the name, compared ordinally and
            // case-sensitively. Entries that differ in size, owner or time still count as equal.
            return this.GetName().Equals( entry.GetName());
        }

        return false;
    }

    /// <summary>
    /// Returns a unique hash code for this entry, based on its name.
    /// </summary>
    public override int GetHashCode() {
        return this.GetName().GetHashCode();
    }

    /// <summary>
    /// Determines if the provided entry's name starts with this entry's name.
    /// </summary>
    /// <param name="potentialDescendent">Any entry that might be contained in this entry.</param>
    /// <returns>true if the provided entry is a descendent; false otherwise.</returns>
    public bool IsAncestorOf( ArchiveEntry potentialDescendent) {
        if (potentialDescendent == null) {
            throw new ArgumentNullException("potentialDescendent");
        }

        // An entry counts as its own ancestor, since every name starts with itself.
        return potentialDescendent.GetName().StartsWith( this.GetName());
    }

    /// <summary>
    /// Gets this entry's header.
    /// </summary>
    public EntryHeader GetHeader() {
        return this.header;
    }

    /// <summary>
    /// Gets and sets the name of this entry.
    /// </summary>
    public string GetName() {
        return this.header.Name;
    }

    /// <summary>
    /// Gets and sets the name of this entry.
    /// </summary>
    public void SetName( string name) {
        this.header.Name = name;
    }

    /// <summary>
    /// Gets and sets the user id of this entry.
    /// </summary>
    public int GetUid() {
        return this.header.UserId;
    }

    /// <summary>
    /// Gets and sets the user id of this entry.
    /// </summary>
    public void SetUid( int uid) {
        this.header.UserId = uid;
    }

    /// <summary>
    /// Gets and sets the group id of this entry.
    /// </summary>
    public int GetGid() {
        return this.header.GroupId;
    }

    /// <summary>
    /// Gets and sets the group id of this entry.
    /// </summary>
    public void SetGid( int gid) {
        this.header.GroupId = gid;
    }

    /// <summary>
    /// Gets and sets the user name of this entry.
    /// </summary>
    public string GetUserName() {
        return this.header.UserName;
    }

    /// <summary>
    /// Gets and sets the user name of this entry.
    /// </summary>
    public void SetUserName( string userName) {
        this.header.UserName = userName;
    }

    /// <summary>
    /// Gets and sets the group name of this entry.
    /// </summary>
    public string GetGroupName() {
        return this.header.GroupName;
    }

    /// <summary>
    /// Gets and sets the group name of this entry.
    /// </summary>
    public void SetGroupName( string groupName) {
        this.header.GroupName = groupName;
    }

    /// <summary>
    /// Sets the user id and group id of this entry.
    /// </summary>
    /// <param name="uid">The uid to set.</param>
    /// <param name="gid">The gid to set.</param>
    public void SetOwner( int uid, int gid) {
        this.SetUid( uid);
        this.SetGid( gid);
    }

    /// <summary>
    /// Sets the user name and group name of this entry.
    /// </summary>
    public void SetOwner( string userName, string groupName) {
        this.SetUserName( userName);
        this.SetGroupName( groupName);
    }

    /// <summary>
    /// Gets and sets the modification time for the entry.
    /// </summary>
    public DateTime GetModified() {
        return this.header.ModTime;
    }

    /// <summary>
    /// Gets and sets the modification time for the entry.
    /// </summary>
    public void SetModified( DateTime modified) {
        this.header.ModTime = modified;
    }

    /// <summary>
    /// Gets the file system path this entry was created from, or null.
    /// </summary>
    public string GetSourcePath() {
        return this.sourcePath;
    }

    /// <summary>
    /// Gets and sets the size of this entry.
    /// </summary>
    public long GetSize() {
        return this.header.Size;
    }

    /// <summary>
    /// Gets and sets the size of this entry.
    /// </summary>
    public void SetSize( long size) {
        this.header.Size = size;
    }

    /// <summary>
    /// Determines whether this entry represents a directory.
    /// </summary>
    /// <returns>
    /// true if the entry is a directory; false otherwise.
    /// </returns>
    public bool IsDirectory() {
        if (this.sourcePath == null) {
            // Without a source path the header decides: the directory type flag, or a name ending
            // in '/'.
            return this.header != null && ( this.header.TypeFlag == TypeFlagDirectory || GetName().EndsWith( "/") );
        } else {
            // With a source path the disk is asked on every call, so the answer follows the
            // current state of that path, not the header.
            return System.IO.Directory.Exists( this.sourcePath);
        }
    }

    /// <summary>
    /// Fill in a header with information from a file or directory path.
    /// </summary>
    public void InitializeFromFileSystem( EntryHeader header, string entryName) {
        if( header == null) {
            throw new ArgumentNullException( "header");
        }

        if( entryName == null) {
            throw new ArgumentNullException( "entryName");
        }

        // Recorded on this instance even though the header comes in as a parameter. From here on,
        // IsDirectory and GetChildEntries use the disk.
        this.sourcePath = entryName;

        var name = entryName;

        // The name is made relative to the current directory when the path lies inside it. For
        // example, current directory C:\work and path C:\work\bin\a.dll give \bin\a.dll, then
        // bin/a.dll after the next two steps; C:\work2\a.dll is left whole.
        if( name.IndexOf( Environment.CurrentDirectory) == 0 && ( name.Length == Environment.CurrentDirectory.Length
            || name[ Environment.CurrentDirectory.Length] == System.IO.Path.DirectorySeparatorChar || Environment.CurrentDirectory.EndsWith( System.IO.Path.DirectorySeparatorChar.ToString()))) {
            name = name.Substring( Environment.CurrentDirectory.Length);
        }

        name = name.Replace( System.IO.Path.DirectorySeparatorChar, '/');

        // Leading slashes are removed, so a name below the current directory never starts with
        // '/'.
        while (name.StartsWith( "/")) {
            name = name.Substring( 1);
        }
        header.LinkName = string.Empty;
        header.Name = name;

        if (System.IO.Directory.Exists( entryName)) {
            header.Mode = 1003;
            header.TypeFlag = TypeFlagDirectory;

            // Guards the empty name, which arises when the path is the current directory itself;
            // that name becomes "/".
            if (header.Name.Length == 0 || header.Name[header.Name.Length - 1] != '/') {
                header.Name = header.Name + "/";
            }

            // Directories always get size 0; only files take their length from disk.
            header.Size = 0;
        } else {
            header.Mode = 33216;
            header.TypeFlag = TypeFlagFile;
            // Uses the original path, not the shortened name, with forward slashes turned back
            // into the platform separator before touching the disk.
            header.Size = new System.IO.FileInfo( entryName.Replace( '/', System.IO.Path.DirectorySeparatorChar)).Length;
        }

        // Stored in UTC, as InitializeArchiveEntry also does.
        header.ModTime = System.IO.File.GetLastWriteTime( entryName.Replace( '/', System.IO.Path.DirectorySeparatorChar)).ToUniversalTime();
        header.DevMajor = 0;
        header.DevMinor = 0;
    }

    /// <summary>
    /// If this entry represents a file, and the file is a directory, return an array of entries for this entry's children.
    /// </summary>
    /// <returns>An array of entries for this entry's children.</returns>
    public ArchiveEntry[] GetChildEntries() {
        // Lists one level only, with no recursion. An entry without a source path, or whose path
        // is not a directory, gets an empty array, never null.
        if (this.sourcePath == null
            || System.IO.Directory.Exists( sourcePath) == false) {
            return new ArchiveEntry[ 0];
        }
        string[] list = System.IO.Directory.GetFileSystemEntries( this.sourcePath );
        var result = new ArchiveEntry[ list.Length];


        for( int i = 0; i < list.Length; ++i) {
            // Each child gets its own source path, so callers can recurse by calling
            // GetChildEntries on it. The order is whatever Directory.GetFileSystemEntries returns.
            result[ i] = ArchiveEntry.FromFileSystemPath( list[ i]);
        }

        return result;
    }


    /// <summary>
    /// Writes this entry's header into a header block.
    /// </summary>
    /// <param name="data">
    /// The buffer the header is written to.
    /// </param>
    public void WriteEntryHeader( byte[] data) {
        this.header.WriteHeader(data);
    }

    #region Header conversion functions



    /// <summary>
    /// Write an entry name into the name field of a header buffer.
    /// </summary>
    /// <param name="buffer">
    /// The buffer the name is written to.
    /// </param>
    /// <param name="name">
    /// The name to write.
    /// </param>
    public static void WriteNameBlock( byte[] buffer, string name) {
        EntryHeader.GetNameBytes( name, buffer, 0, EntryHeader.NAMELEN);
    }
    #endregion

    #region Header fill functions

    /// <summary>
    /// Fill in a header given only the entry's name.
    /// </summary>
    /// <param name="header">The header to fill in.</param>
    /// <param name="entryName">The entry name.</param>
    public static void InitializeArchiveEntry( EntryHeader header, string entryName) {
        if (header == null) {
            throw new ArgumentNullException("header");
        }

        if (entryName == null) {
            throw new ArgumentNullException("entryName");
        }

        // A trailing '/' alone makes the entry a directory; nothing on disk is consulted here.
        bool isDir = entryName.EndsWith( "/");

        header.Name = entryName;
        header.Mode = isDir ? 1003 : 33216;
        // Uid, gid and size start at zero, user and group names start empty, and the time is the
        // current UTC time. These are set through the same calls the setters above use.
        header.UserId = 0;
        header.GroupId = 0;
        header.Size = 0;
        header.ModTime = DateTime.UtcNow;
        header.TypeFlag = isDir ? TypeFlagDirectory : TypeFlagFile;
        header.LinkName = string.Empty;
        header.UserName = string.Empty;
        header.GroupName = string.Empty;
        header.DevMajor = 0;
        header.DevMinor = 0;
    }
    #endregion
}
