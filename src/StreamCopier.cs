/*
 * Copies one stream into another through a wrapping stream, 4096 bytes at a time. DecompressBzip2
 * wraps the source in a StreamWrapper, and CompressBzip2 wraps the destination in a FilteredStream
 * built with the given level. The closeStream flag sets IsStreamOwner on the wrapper and also
 * closes the unwrapped stream in a finally block, so that stream is closed even when the copy
 * throws.
 */
using System;
using Dorvara.Utilities.Database;
using System.IO;
using ICSharpCode.SharpZipLib.Core;

internal static class StreamCopier {
    public static void DecompressBzip2(Stream source, Stream destination, bool closeStream) {
        // Both streams are checked before anything is wrapped or closed.
        if (source == null || destination == null) {
            throw new Exception(StringTable.GetString(-426024213));
        }

        try {
            using (StreamWrapper wrapper = new StreamWrapper(source)) {
                wrapper.IsStreamOwner = closeStream;
                StreamUtils.Copy(wrapper, destination, new byte[4096]);
            }
        }
        finally {
            if (closeStream) {
                destination.Close();
            }
        }
    }

    /// <summary>
    /// The mirror of DecompressBzip2: here the destination is wrapped and the source is the stream
    /// closed in the finally.
    /// </summary>
    public static void CompressBzip2(Stream source, Stream destination, bool closeStream, int level) {
        if (source == null || destination == null) {
            throw new Exception(StringTable.GetString(-426024213));
        }

        try {
            using (FilteredStream filtered = new FilteredStream(destination, level)) {
                filtered.IsStreamOwner = closeStream;
                StreamUtils.Copy(source, filtered, new byte[4096]);
            }
        }
        finally {
            if (closeStream) {
                source.Close();
            }
        }
    }
}
