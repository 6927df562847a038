using System;    

/// <summary>
/// A 32768-byte ring of decompressed output. end is the next write position, and filled counts
/// bytes written but not yet read. The oldest unread byte sits at (end - filled) &amp; 32767.
/// </summary>
sealed class SlidingWindow { 
  private int end = 0;
 
  private int filled = 0;
 
  private byte[] buffer = new byte[32768];
 
  public void WriteByte(int value) { 
    // The check sees the count before it is incremented, so the byte that would make 32769 is
    // refused.
    if (filled++ == 32768) {
      throw new InvalidOperationException(StringTable.GetString(-426030886));
    }
    
    buffer[end++] = (byte)value;
    
    end &= 32767;
  } 
 
  /// <summary>
  /// Byte-by-byte copy for runs that cross the buffer end. Both indexes wrap independently after
  /// each byte.
  /// </summary>
  private void SlowRepeat(int repeatStart, int length, int distance) { 
    while (length-- > 0) { 
      buffer[end++] = buffer[repeatStart++];
      
      end &= 32767;
      
      repeatStart &= 32767;
    } 
  } 
 
  public void CopyMatch(int length, int distance) { 
    filled += length;
    
    if (filled > 32768) {
      throw new InvalidOperationException(StringTable.GetString(-426030886));
    }
    
    // Operator precedence makes this (end - distance) & 32767, so the source start wraps into the
    // ring. For example, end 10 and distance 20 give 32758.
    int repeatStart = end - distance & 32767;
    
    int border = 32768 - length;
    
    // If neither the source nor the destination run reaches the buffer end, no index needs
    // masking. Otherwise SlowRepeat masks both indexes on every byte.
    if (repeatStart <= border && end < border) {
      // The ranges overlap when length exceeds distance. Array.Copy would then copy the old bytes,
      // but a byte-wise copy repeats the pattern being written: distance 1 with length 5 writes
      // the last byte five times.
      if (length <= distance) {
        System.Array.Copy(buffer, repeatStart, buffer, end, length);
        
        end += length;
      } else {
        while (length-- > 0) { 
          buffer[end++] = buffer[repeatStart++];
        } 
      }
    } else {
      SlowRepeat(repeatStart, length, distance);
    }
  } 
 
  public int FillFromInput(ByteSource input, int length) { 
    // The request is capped by the free space and by what input.AvailableBytes reports.
    length = Math.Min(Math.Min(length, 32768 - filled), input.AvailableBytes);
    
    int tailLength = 32768 - end;
    
    int copied;
    
    // A write past the buffer end is split. For example, end 32000 and length 1000 copy 768 bytes
    // to the tail, then 232 bytes at 0. The second part is read only if the tail was filled
    // completely.
    if (length > tailLength) {
      copied = input.CopyBytes(buffer, end, tailLength);
      
      if (copied == tailLength) {
        copied += input.CopyBytes(buffer, 0, length - tailLength);
      }
    } else {
      copied = input.CopyBytes(buffer, end, length);
    }
    
    end = (end + copied) & 32767;
    
    filled += copied;
    
    return copied;
  } 
 
  public void LoadDictionary(byte[] dictionary, int offset, int length) { 
    if (dictionary == null) {
      throw new ArgumentNullException(StringTable.GetString(-426030904));
    }
    
    // A preset dictionary is only allowed before any output exists.
    if (filled > 0) {
      throw new InvalidOperationException();
    }
    
    // Only the last 32768 bytes are kept. A 40000-byte dictionary moves offset forward by 7232.
    if (length > 32768) {
      offset += length - 32768;
      
      length = 32768;
    }
    
    System.Array.Copy(dictionary, offset, buffer, 0, length);
    
    // filled stays 0. The dictionary serves only as match history and is never returned by
    // ReadOutput. A full 32768-byte dictionary wraps end to 0.
    end = length & 32767;
  } 
 
  public int GetFreeSpace() { 
    return 32768 - filled;
  } 
 
  public int GetAvailableBytes() { 
    return filled;
  } 
 
  public int ReadOutput(byte[] output, int offset, int length) { 
    int copyEnd = end;
    
    if (length > filled) {
      length = filled;
    } else {
      // copyEnd is the position just after the last byte to hand out, counted from the oldest
      // unread byte.
      copyEnd = (end - filled + length) & 32767;
    }
    
    int copied = length;

    // A positive value means the span wraps. For example, copyEnd 100 with length 300 copies 200
    // bytes from 32568 first, then 100 bytes from 0.
    int tailLength = length - copyEnd;
    
    if (tailLength > 0) {
      System.Array.Copy(buffer, (32768 - tailLength), output, offset, tailLength);
      
      offset += tailLength;
      
      length = copyEnd;
    }
    
    System.Array.Copy(buffer, (copyEnd - length), output, offset, length);
    
    filled -= copied;
    
    if (filled < 0) {
      throw new InvalidOperationException();
    }
    
    return copied;
  } 
 
  /// <summary>
  /// Only the counters are cleared; old bytes stay in the buffer.
  /// </summary>
  public void Reset() { 
    end = (filled = 0);
  } 
} 
