/*
 * Static helpers for disk files: finding the data root, testing whether files open and directories
 * accept writes, waiting for a file to become readable, rewriting file names, comparing file
 * contents and recognizing .NET assemblies from their PE headers. The static constructor fills
 * every name and suffix from StringTable before any member runs. WaitForFileUnlock polls through
 * CanOpenFile, and EnsureWritableDirectory checks through IsDirectoryWritable.
 * WorkingDirectoryScope changes the process-wide current directory until it is disposed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;


/// <summary>
/// 磁盘文件操作的实用工具集.
/// </summary>
internal static class FileUtilities {
    public static readonly string DefaultExtension;
    public static readonly string DataDirEnvVariable;
    public static readonly string AppFolderName;
    public static readonly string DataFolderName;
    public static readonly string TempFileSuffix;
    public static readonly string BackupFileSuffix;
    public static readonly string LockFileSuffix;
    public static readonly string MarkerFileSuffix;
    private static readonly string DefaultAppFolder;
    private static readonly string DefaultDataFolder;

    /// <summary>
    /// AppFolderName and DataFolderName must be assigned before the two Path.Combine calls that
    /// build the default folders from them.
    /// </summary>
    static FileUtilities() {
        MarkerFileSuffix = StringTable.GetString(-426033962);
        LockFileSuffix = StringTable.GetString(-426033946);
        BackupFileSuffix = StringTable.GetString(-426033936);
        TempFileSuffix = StringTable.GetString(-426033926);
        DataFolderName = StringTable.GetString(-426033912);
        AppFolderName = StringTable.GetString(-426033897);
        DataDirEnvVariable = StringTable.GetString(-426033886);
        DefaultExtension = StringTable.GetString(-426033873);
        DefaultAppFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppFolderName);
        DefaultDataFolder = Path.Combine(DefaultAppFolder, DataFolderName);
    }

    /// <summary>
    /// 获取数据根目录
    /// </summary>
    /// <returns></returns>
    public static string GetDataRoot() {
        // When the variable is set, the data folder name is appended to its value; otherwise the
        // default under the local application data folder is used.
        var env = Environment.GetEnvironmentVariable(DataDirEnvVariable);
        if (env == null)
            return DefaultDataFolder;
        return Path.Combine(env, DataFolderName);
    }


    /// <summary>
    /// Check if file is a .NET assembly
    /// </summary>
    public static bool IsDotNetAssembly( string path) {
        // The stream is opened outside the try block, so a missing or locked file throws instead
        // of returning false; a failure while reading the headers returns false.
        using( var fs = new FileStream( path, FileMode.Open, FileAccess.Read, FileShare.Read)) {
            try {
                var buf = new byte[ 300];

                fs.Read( buf, 0, 128);

                /* signature 'MZ' , 0x5a4d */

                if (buf[ 0] != 0x4d || buf[ 1] != 0x5a) {
                    return false;
                }

                // The DOS header stores the offset of the PE signature at 0x3C.
                int offset = BitConverter.ToInt32( buf, 0x3c);

                fs.Seek( offset, SeekOrigin.Begin);

                // These 24 bytes are the four-byte PE signature and the 20-byte COFF file header,
                // so the next read starts at the optional header.
                fs.Read( buf, 0, 24);

                /* signature 'PE' , 0x4550 */
                if (buf[ 0] != 0x50 || buf[ 1] != 0x45) {
                    return false;
                }

                fs.Read( buf, 0, 0xe0);



                // Optional header magic 0x10B marks PE32; PE32+ images, with 0x20B, return false
                // here.
                if (buf[ 0] != 0x0b || buf[ 1] != 0x01) {
                    return false;
                }

                // In a PE32 optional header the data directories start at 0x60, and index 14 (0x60
                // + 14 * 8 = 0xD0) holds the CLR runtime header address; nonzero marks a managed
                // image.
                int clrHeaderAddress = BitConverter.ToInt32( buf, 0xd0);

                return clrHeaderAddress != 0;
            }
            catch( Exception ) {
                return false;
            }
        }
    }

    /// <summary>
    /// 磁盘文件只读测试
    /// </summary>
    /// <param name="fname"></param>
    /// <returns></returns>
    public static bool CanOpenFile( string fname) {
        try {
            using( FileStream stream = File.Open( fname, FileMode.Open, FileAccess.Read)) {
                return true;
            }
        }
        catch {
            return false;
        }
    }

    /// <summary>
    /// 检测指定目录写权限,可用于小范围磁盘检测
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public static bool IsDirectoryWritable( string path) {
        if( ( path == null ) || ( !( Directory.Exists( path ) ) )) {
            return false;
        }
        // A GUID name avoids clashing with existing files; if creating or deleting the probe
        // fails, the directory counts as not writable.
        string probePath = Path.Combine( path, Guid.NewGuid().ToString());
        try {
            using( FileStream fs = File.Open( probePath, FileMode.Create, FileAccess.ReadWrite)) {
            }
            File.Delete( probePath);
            return true;
        }
        catch {
            return false;
        }
    }

    /// <summary>
    /// 指定目录不存在则创建
    /// </summary>
    /// <param name="path">目录</param>
    public static void EnsureWritableDirectory( string path) {
        if( !Directory.Exists( path)) {
            Directory.CreateDirectory( path);
        }

        if( !IsDirectoryWritable( path)) {
            throw new UnauthorizedAccessException( "No write permission:" + path);
        }
    }

    /// <summary>
    /// 等待该文件可读
    /// </summary>
    /// <param name="path">文件路径</param>
    /// <param name="timeOut">等待时间,毫秒为单位,若小于0则自动赋值10000ms. 0为无限等待.若超时就返回false当机器资源不足时可能会超时.</param>
    /// <returns></returns>
    public static bool WaitForFileUnlock( string path, int timeOut) {
        if( timeOut < 0) {
            timeOut = 10000;
        }

        var watch = new Stopwatch();
        watch.Start();

        // Polls every 200 ms and returns false once the file no longer exists or time runs out;
        // timeOut 1000 allows about five attempts.
        while (File.Exists( path)
               && ( timeOut == 0 || watch.ElapsedMilliseconds < timeOut )) {
            if( CanOpenFile( path)) {
                return true;
            }

            Thread.Sleep( 200);
        }


        return false;
    }

    /// <summary>
    /// 确保文件名以指定扩展名结尾
    /// </summary>
    /// <param name="path"></param>
    /// <param name="extension"></param>
    /// <returns></returns>
    public static string EnsureExtension( string path, string extension) {
        // Appends extension unless the path already ends with it, ignoring case.
        if( path.EndsWith( extension, StringComparison.OrdinalIgnoreCase) == false) {
            return path + extension;
        }

        return path;
    }

    /// <summary>
    /// 替换文件名(不含路径).
    /// </summary>
    /// <remarks>
    /// 1 当文件名完整时, 那么新的文件名会生成一个新的完整路径文件名,以前的文件名会被丢弃. <br />
    /// 2 当文件名没有路径时，那么新的文件名会返加文件名部分.
    /// </remarks>
    /// <param name="fullPath"></param>
    /// <param name="name"></param>
    /// <returns></returns>
    public static string ChangeFileName( string fullPath, string name) {
        // Keeps the directory and original extension and replaces only the name: C:\a\b.txt with
        // "c" gives C:\a\c.txt; a bare b.txt gives c.txt.
        string directoryName = Path.GetDirectoryName( fullPath);
        string extension = Path.GetExtension( fullPath);
        return Path.Combine( directoryName, name + extension);
    }

    public static string TransformFileName( string fullPath, Func<string, string> transform) {
        string directoryName = Path.GetDirectoryName( fullPath);
        string withoutExtension = transform( Path.GetFileNameWithoutExtension( fullPath ));
        string extension = Path.GetExtension( fullPath);
        return Path.Combine( directoryName, withoutExtension + extension);
    }

    /// <summary>
    /// A negative length compares whole files and returns false early when their lengths differ; a
    /// nonnegative length compares only that many leading bytes and ignores the file lengths.
    /// </summary>
    public static bool ContentsEqual( FileInfo first, FileInfo second, long length) {
        if( length < 0 ) {
            if (first.Length != second.Length) {
                return false;
            }

            length = first.Length;
        }

        using( FileStream left = first.OpenRead()) {
            using( FileStream right = second.OpenRead()) {
                var arrLeft8 = new byte[ 8];
                var arrRight8 = new byte[ 8];
                long compared = 0;

                // Compares 8-byte chunks as one long each; length 20 gives chunks of 8, 8 and 4.
                // In a short last chunk the unread tail of both buffers still holds the previous,
                // already equal chunk, so only the newly read bytes can differ.
                int size = (int)Math.Ceiling(length / 8.0);
                for (int i = 0; i < size; i++) {
                    int count = 8;
                    if( ( length - compared ) < count ) {
                        count = (int)( length - compared );
                    }
                    left.Read( arrLeft8, 0, count);
                    right.Read( arrRight8, 0, count);
                    compared += count;
                    if( BitConverter.ToInt64( arrLeft8, 0) != BitConverter.ToInt64( arrRight8, 0)) {
                        return false;
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Dispose is an explicit interface member, so the saved directory is restored only through a
    /// using statement or a cast to IDisposable.
    /// </summary>
    public sealed class WorkingDirectoryScope: IDisposable {
        private readonly string previousDirectory;

        public WorkingDirectoryScope( string dir) {
            this.previousDirectory = Environment.CurrentDirectory;
            Environment.CurrentDirectory = dir;
        }

        void IDisposable.Dispose() {
            Environment.CurrentDirectory = this.previousDirectory;
        }
    }
}
