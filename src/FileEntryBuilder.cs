using System;    
using System.IO;    

sealed partial class FileEntryBuilder : EntryBase { 
  /// <summary>
  /// The default time is captured when the builder is created, not when entries are made.
  /// </summary>
  private DateTime defaultTime = DateTime.Now;
 
  private ITextCodec resolver;
 
  private FileEntryBuilder.TimeSource timeSource;
 
  private bool isUnicodeText;
 
  /// <summary>
  /// -1 keeps every file attribute bit.
  /// </summary>
  private int attributeMask = -1;
 
  private int extraAttributes;
 
  public FileEntryBuilder() { 
    this.resolver = new DefaultNameResolver();
  } 
 
  public FileEntryBuilder(FileEntryBuilder.TimeSource timeSource) { 
    this.timeSource = timeSource;
    
    this.resolver = new DefaultNameResolver();
  } 
 
  public FileEntryBuilder(DateTime time) { 
    this.timeSource = TimeSource.Fixed;
    
    this.SetDefaultTime(time);
    
    this.resolver = new DefaultNameResolver();
  } 
 
  public ITextCodec Resolver { 
    get { 
      return resolver;
    } 
    set { 
      if (value == null) {
        resolver = new DefaultNameResolver();
      } else {
        resolver = value;
      }
    } 
  } 
 
  public FileEntryBuilder.TimeSource GetTimeSource() { 
    return this.timeSource;
  } 
 
  public void SetTimeSource(FileEntryBuilder.TimeSource value) { 
    this.timeSource = value;
  } 
 
  public DateTime GetDefaultTime() { 
    return this.defaultTime;
  } 
 
  public void SetDefaultTime(DateTime value) { 
    // Times before 1970 are rejected.
    if (value.Year < 1970) {
      throw new ArgumentException(StringTable.GetString(-426031846), StringTable.GetString(-426031879));
    }
    
    defaultTime = value;
  } 
 
  public int GetAttributeMask() { 
    return this.attributeMask;
  } 
 
  public void SetAttributeMask(int value) { 
    this.attributeMask = value;
  } 
 
  public int GetExtraAttributes() { 
    return this.extraAttributes;
  } 
 
  public void SetExtraAttributes(int value) { 
    this.extraAttributes = value;
  } 
 
  public bool GetIsUnicodeText() { 
    return this.isUnicodeText;
  } 
 
  public void SetIsUnicodeText(bool value) { 
    this.isUnicodeText = value;
  } 
 
  public FileRecord CreateFile(string fileName) { 
    return this.CreateFileEntry(fileName, true);
  } 
 
  public FileRecord CreateFileEntry(string fileName, bool useFileSystem) { 
    // The entry takes the transformed name, while the disk lookup uses the name as given.
    FileRecord entry = new FileRecord(this.resolver.TransformFile(fileName));
    
    entry.IsUnicodeText = this.isUnicodeText;
    
    int attributes = 0;

    // Without a disk file, attributes are written only when extra bits are set.
    bool setAttributes = this.extraAttributes != 0;

    FileInfo info = null;
    
    if (useFileSystem) {
      info = new FileInfo(fileName);
    }
    
    if (info != null && info.Exists) {
      switch (this.timeSource) { 
        case FileEntryBuilder.TimeSource.CreationTime: 
          entry.DateTime = info.CreationTime;
          break;
        case FileEntryBuilder.TimeSource.CreationTimeUtc: 
          entry.DateTime = info.CreationTimeUtc;
          break;
        case FileEntryBuilder.TimeSource.LastAccessTime: 
          entry.DateTime = info.LastAccessTime;
          break;
        case FileEntryBuilder.TimeSource.LastAccessTimeUtc: 
          entry.DateTime = info.LastAccessTimeUtc;
          break;
        case FileEntryBuilder.TimeSource.LastWriteTime: 
          entry.DateTime = info.LastWriteTime;
          break;
        case FileEntryBuilder.TimeSource.LastWriteTimeUtc: 
          entry.DateTime = info.LastWriteTimeUtc;
          break;
        case FileEntryBuilder.TimeSource.Fixed: 
          entry.DateTime = this.defaultTime;
          break;
        // Only an undefined TimeSource value reaches this. For a missing file it leaves the time
        // unset instead of throwing.
        default: 
          throw new ArchiveException(StringTable.GetString(-426031892));
      } 
      
      entry.SetSize(info.Length);
      
      setAttributes = true;
      
      attributes = (int)info.Attributes & this.attributeMask;
    } else if (this.timeSource == FileEntryBuilder.TimeSource.Fixed) {
      entry.DateTime = this.defaultTime;
    }
    
    if (setAttributes) {
      attributes = attributes | this.extraAttributes;
      
      entry.ExternalFileAttributes = attributes;
    }
    
    return entry;
  } 
 
  public FileRecord CreateFolder(string directoryName) { 
    return this.CreateFolderEntry(directoryName, true);
  } 
 
  public FileRecord CreateFolderEntry(string directoryName, bool useFileSystem) { 
    FileRecord entry = new FileRecord(this.resolver.TransformDirectory(directoryName));
    
    entry.IsUnicodeText = this.isUnicodeText;
    
    // Folders always have size 0.
    entry.SetSize(0L);
    
    int attributes = 0;

    DirectoryInfo info = null;
    
    if (useFileSystem) {
      info = new DirectoryInfo(directoryName);
    }
    
    if (info != null && info.Exists) {
      switch (this.timeSource) { 
        case FileEntryBuilder.TimeSource.CreationTime: 
          entry.DateTime = info.CreationTime;
          break;
        case FileEntryBuilder.TimeSource.CreationTimeUtc: 
          entry.DateTime = info.CreationTimeUtc;
          break;
        case FileEntryBuilder.TimeSource.LastAccessTime: 
          entry.DateTime = info.LastAccessTime;
          break;
        case FileEntryBuilder.TimeSource.LastAccessTimeUtc: 
          entry.DateTime = info.LastAccessTimeUtc;
          break;
        case FileEntryBuilder.TimeSource.LastWriteTime: 
          entry.DateTime = info.LastWriteTime;
          break;
        case FileEntryBuilder.TimeSource.LastWriteTimeUtc: 
          entry.DateTime = info.LastWriteTimeUtc;
          break;
        case FileEntryBuilder.TimeSource.Fixed: 
          entry.DateTime = this.defaultTime;
          break;
        default: 
          throw new ArchiveException(StringTable.GetString(-426031938));
      } 
      
      attributes = (int)info.Attributes & this.attributeMask;
    } else if (this.timeSource == FileEntryBuilder.TimeSource.Fixed) {
      entry.DateTime = this.defaultTime;
    }
    
    // 16 is the FileAttributes.Directory bit, so folders are always marked as directories.
    attributes = attributes | this.extraAttributes | 16;
    
    entry.ExternalFileAttributes = attributes;
    
    return entry;
  } 
} 
