/*
 * Derives a 12-byte key from a byte array, and compresses data with an LZ77 matcher over a sliding
 * window. LzCompressor copies input given to SetInput into a 64 KiB window, keeps an Adler-32 of
 * every byte taken in, and finds earlier repeats of 3-byte strings through hash chains held in
 * head and prev. Deflate runs the stored, fast or lazy routine chosen by SetLevel, and each
 * routine hands literals, distance/length pairs or raw blocks to a BlockWriter. New input is
 * accepted only once NeedsInput reports the previous buffer consumed.
 */
using System;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip.Compression;

abstract class ChecksumAlgorithm
	: SymmetricAlgorithm
{
	/// <summary>
	/// Folds each key byte into three 32-bit words started from fixed constants, then writes the
	/// words low byte first: word 0 in bytes 0–3, word 1 in 4–7 and word 2 in 8–11. A null or empty
	/// key throws before any work.
	/// </summary>
	public static byte[] GenerateKeys( byte[] key )
	{
		if( key == null )
			throw new ArgumentNullException( StringTable.GetString( -426017477 ) );
		if( key.Length == 0 )
			throw new ArgumentException( StringTable.GetString( -426017490 ), StringTable.GetString( -426017509 ) );
		var keys = new uint[] { 0x12345678, 0x23456789, 0x34567890 };

		for( var i = 0;i < key.Length;i++ )
		{
			keys[ 0 ] = Checksum.ComputeCrc32( keys[ 0 ], key[ i ] );
			// Word 1 takes only the low byte of the new word 0, then a multiply-add; uint
			// arithmetic keeps it in 32 bits, wrapping in the default unchecked context.
			keys[ 1 ] = keys[ 1 ] + (byte)keys[ 0 ];
			keys[ 1 ] = keys[ 1 ] * 0x8088405 + 1;
			// Word 2 is fed the top byte of word 1, so each key byte reaches all three words in
			// turn.
			keys[ 2 ] = Checksum.ComputeCrc32( keys[ 2 ], (byte)( keys[ 1 ] >> 24 ) );
		}

		var result = new byte[ 4 * 3 ];

		result[ 0 ] = (byte)( keys[ 0 ] >> 0 );
		result[ 1 ] = (byte)( keys[ 0 ] >> 8 );
		result[ 2 ] = (byte)( keys[ 0 ] >> 16 );
		result[ 3 ] = (byte)( keys[ 0 ] >> 24 );
		result[ 4 ] = (byte)( keys[ 1 ] >> 0 );
		result[ 5 ] = (byte)( keys[ 1 ] >> 8 );
		result[ 6 ] = (byte)( keys[ 1 ] >> 16 );
		result[ 7 ] = (byte)( keys[ 1 ] >> 24 );
		result[ 8 ] = (byte)( keys[ 2 ] >> 0 );
		result[ 9 ] = (byte)( keys[ 2 ] >> 8 );
		result[ 10 ] = (byte)( keys[ 2 ] >> 16 );
		result[ 11 ] = (byte)( keys[ 2 ] >> 24 );

		return result;
	}
}

sealed class LzCompressor
	: CompressorBase
{
	private const int WindowSize = 32768;
	private const int WindowMask = WindowSize - 1;
	private const int HashSize = 32768;
	private const int HashMask = HashSize - 1;
	private const int HashShift = 5;
	private const int MinMatch = 3;
	private const int MaxMatch = 258;
	/// <summary>
	/// 258 + 3 + 1 = 262 bytes, the lookahead the fast and slow routines need before they tokenise
	/// without a flush.
	/// </summary>
	private const int MinLookahead = MaxMatch + MinMatch + 1;
	/// <summary>
	/// 32768 - 262 = 32506, the farthest back a match may start.
	/// </summary>
	private const int MaxDistance = WindowSize - MinLookahead;

	private int insertHash;
	/// <summary>
	/// head maps a 15-bit hash to the latest position with that hash and prev links each position,
	/// masked to 32 K, to the one before; positions up to 65535 are stored as short and read back
	/// with &amp; 0xFFFF, and 0 ends a chain.
	/// </summary>
	private short[] head;
	private short[] prev;
	private int matchStart;
	private int matchLength;
	private bool prevAvailable;
	/// <summary>
	/// Window position where the bytes not yet written as a block begin.
	/// </summary>
	private int blockStart;
	private int strStart;
	/// <summary>
	/// Bytes from strStart on that are in the window but not yet tokenised.
	/// </summary>
	private int lookahead;
	private byte[] window;
	private CompressionStrategy strategy;
	private int maxChain;
	private int maxLazy;
	private int niceLength;
	private int goodLength;
	private int compressionFunction;
	private byte[] inputBuffer;
	private long totalIn;
	private int inputOffset;
	private int inputEnd;
	private InputSource source;
	private BlockWriter blockWriter;
	private Adler32Checksum adler;

	public LzCompressor( InputSource source )
	{
		this.source = source;
		blockWriter = new BlockWriter( source );
		adler = new Adler32Checksum();
		// Twice the match distance, so SlideWindow can move the upper half down while recent bytes
		// stay reachable.
		window = new byte[ 2 * WindowSize ];
		head = new short[ HashSize ];
		prev = new short[ WindowSize ];
		// Starting at 1 keeps position 0 out of the hash chains, where 0 means no earlier entry.
		blockStart = strStart = 1;
	}

	/// <summary>
	/// Main compress procedure. Called in a loop and handles the basic compress directives.
	/// </summary>
	/// <returns>
	/// True if more to compress, otherwise false.
	/// </returns>
	public bool Deflate( bool flush, bool finish )
	{
		var result = false;
		do
		{
			FillWindow();
			// A flush is passed down only once all caller input is in the window, so no buffered
			// bytes are left behind the flushed block.
			var canFlush = flush && ( inputOffset == inputEnd );

			switch( compressionFunction )
			{
			case DeflaterConstants.DEFLATE_STORED:
				result = DeflateStored( canFlush, finish );
				break;
			case DeflaterConstants.DEFLATE_FAST:
				result = DeflateFast( canFlush, finish );
				break;
			case DeflaterConstants.DEFLATE_SLOW:
				result = DeflateSlow( canFlush, finish );
				break;
			default:
				throw new InvalidOperationException( StringTable.GetString( -426029496 ) );
			}
		} while( source.IsFlushed && result != false );
		return result;
	}

	public void SetInput( byte[] inputBuffer, int offset, int length )
	{
		if( inputBuffer == null )
		{
			throw new ArgumentNullException( StringTable.GetString( -426029530 ) );
		}
		if( offset < 0 )
		{
			throw new ArgumentOutOfRangeException( StringTable.GetString( -426029539 ) );
		}
		if( length < 0 )
		{
			throw new ArgumentOutOfRangeException( StringTable.GetString( -426029552 ) );
		}
		// New input is refused while the previous buffer is still being read, since only one
		// buffer reference is kept.
		if( inputOffset < inputEnd )
		{
			throw new InvalidOperationException( StringTable.GetString( -426029561 ) );
		}
		int end = offset + length;
		// offset > end catches int overflow: offset int.MaxValue with length 1 wraps end to
		// int.MinValue.
		if( offset > end || end > inputBuffer.Length )
		{
			throw new ArgumentOutOfRangeException( StringTable.GetString( -426029608 ) );
		}
		this.inputBuffer = inputBuffer;
		inputOffset = offset;
		inputEnd = end;
	}

	public bool NeedsInput()
	{
		return inputEnd == inputOffset;
	}
	public void SetDictionary( byte[] input, int offset, int length )
	{
		// The checksum covers the whole dictionary even when only its tail is kept.
		adler.Update( input, offset, length );
		if( length < MinMatch )
			return;
		// Only the last MaxDistance bytes can be matched; length 40000 moves offset forward by
		// 7494 and keeps 32506.
		if( length > MaxDistance )
		{
			offset += length - MaxDistance;
			length = MaxDistance;
		}
		Array.Copy( input, offset, window, strStart, length );
		UpdateHash();

		length--;
		while( --length > 0 )
		{
			InsertString();
			strStart++;
		}
		strStart += 2;
		// blockStart moves past the dictionary so its bytes are never written out, while later
		// matches can still point back into them.
		blockStart = strStart;
	}
	public void Reset()
	{
		blockWriter.Reset();
		adler.Reset();
		blockStart = strStart = 1;
		lookahead = 0;
		totalIn = 0;
		prevAvailable = false;
		// MinMatch - 1, that is 2, is the no-match value FindLongestMatch starts from.
		matchLength = MinMatch - 1;
		// Zero is the end-of-chain marker, so clearing both tables forgets every earlier string.
		for( int i = 0;i < HashSize;i++ )
			head[ i ] = 0;

		for( int j = 0;j < WindowSize;j++ )
			prev[ j ] = 0;
	}
	public void ResetChecksum()
	{
		adler.Reset();
	}
	public int GetChecksumValue()
	{
		return ( int )adler.Value;
	}
	public long GetTotalIn()
	{
		return totalIn;
	}
	public CompressionStrategy GetStrategy()
	{
		return strategy;
	}
	public void SetStrategy( CompressionStrategy strategy )
	{
		this.strategy = strategy;
	}
	public void SetLevel( int level )
	{
		// The level indexes the DeflaterConstants tables, so it must be 0 to 9.
		if( ( level < 0 ) || ( level > 9 ) )
		{
			throw new ArgumentOutOfRangeException( StringTable.GetString( -426029617 ) );
		}
		goodLength = DeflaterConstants.GOOD_LENGTH[ level ];
		maxLazy = DeflaterConstants.MAX_LAZY[ level ];
		niceLength = DeflaterConstants.NICE_LENGTH[ level ];
		maxChain = DeflaterConstants.MAX_CHAIN[ level ];
		// When the routine changes, bytes the old routine has taken in are written as a non-final
		// block so the new routine starts at a block boundary.
		if( DeflaterConstants.COMPR_FUNC[ level ] != compressionFunction )
		{
			switch( compressionFunction )
			{
			case DeflaterConstants.DEFLATE_STORED:
				if( strStart > blockStart )
				{
					blockWriter.FlushStoredBlock( window, blockStart, strStart - blockStart, false );
					blockStart = strStart;
				}
				// Stored mode never updates the hash, so it is primed before a matching routine
				// takes over.
				UpdateHash();
				break;
			case DeflaterConstants.DEFLATE_FAST:
				if( strStart > blockStart )
				{
					blockWriter.FlushBlock( window, blockStart, strStart - blockStart, false );
					blockStart = strStart;
				}
				break;
			case DeflaterConstants.DEFLATE_SLOW:
				if( prevAvailable )
				{
					// The slow routine may hold back one literal for its lazy check; it is tallied
					// here so it is not lost.
					blockWriter.TallyLit( window[ strStart - 1 ] & 0xff );
				}
				if( strStart > blockStart )
				{
					blockWriter.FlushBlock( window, blockStart, strStart - blockStart, false );
					blockStart = strStart;
				}
				prevAvailable = false;
				matchLength = MinMatch - 1;
				break;
			}
			compressionFunction = DeflaterConstants.COMPR_FUNC[ level ];
		}
	}

	public void FillWindow()
	{
		// Sliding once strStart reaches 65536 - 262 = 65274 keeps room for a full MinLookahead
		// after strStart.
		if( strStart >= 2 * WindowSize - MinLookahead )
		{
			SlideWindow();
		}
		while( lookahead < MinLookahead && inputOffset < inputEnd )
		{
			// Free space after the bytes already waiting, then capped by the input left.
			int more = 2 * WindowSize - lookahead - strStart;
			if( more > inputEnd - inputOffset )
			{
				more = inputEnd - inputOffset;
			}
			Array.Copy( inputBuffer, inputOffset, window, strStart + lookahead, more );
			adler.Update( inputBuffer, inputOffset, more );
			inputOffset += more;
			totalIn += more;
			lookahead += more;
		}
		// The first two bytes at strStart seed the rolling hash that InsertString extends by the
		// third.
		if( lookahead >= MinMatch )
			UpdateHash();
	}

	private void UpdateHash()
	{
		insertHash = ( window[ strStart ] << HashShift ) ^ window[ strStart + 1 ];
	}
	/// <summary>
	/// Adds the string at strStart to its chain and returns the previous head for its hash, or 0 if
	/// none; shifting by 5 and masking to 15 bits leaves only the three bytes at strStart to
	/// strStart + 2 in the hash.
	/// </summary>
	private int InsertString()
	{
		int hash = ( ( insertHash << HashShift ) ^ window[ strStart + ( MinMatch - 1 ) ] ) & HashMask;
		short matchPos = head[ hash ];
		prev[ strStart & WindowMask ] = matchPos;
		head[ hash ] = ( short )strStart;
		insertHash = hash;
		return matchPos & 0xFFFF;
	}
	private void SlideWindow()
	{
		// Every stored position drops by 32768, and one that would fall below 0 becomes 0, the
		// end-of-chain marker.
		Array.Copy( window, WindowSize, window, 0, WindowSize );

		matchStart -= WindowSize;
		strStart -= WindowSize;
		blockStart -= WindowSize;

		for( var i = 0;i < HashSize;i++ )
		{
			var m = head[ i ] & 0xFFFF;
			head[ i ] = ( short )( m >= WindowSize ? m - WindowSize : 0 );
		}
		for( var j = 0;j < WindowSize;j++ )
		{
			var m = prev[ j ] & 0xFFFF;
			prev[ j ] = ( short )( m >= WindowSize ? m - WindowSize : 0 );
		}
	}

	/// <summary>
	/// Walks the chain from curMatch, keeping the longest match in matchStart and matchLength; it
	/// stops at limit, after maxChain candidates (a quarter once the best reaches goodLength), or
	/// on a match of niceLength.
	/// </summary>
	private bool FindLongestMatch( int curMatch )
	{
		int chainLength = maxChain;
		int nice = niceLength;

		short[] prevChain = prev;
		int scan = strStart;

		int bestEnd = strStart + matchLength;
		int bestLength = Math.Max( matchLength, MinMatch - 1 );

		int limit = Math.Max( strStart - MaxDistance, 0 );
		int strEnd = strStart + MaxMatch - 1;

		// Checking the two bytes at the current best end first rejects most candidates that cannot
		// beat it.
		byte scanEnd1 = window[ bestEnd - 1 ];
		byte scanEnd2 = window[ bestEnd ];

		if( bestLength >= goodLength )
			chainLength >>= 2;

		if( nice > lookahead )
			nice = lookahead;

		do
		{
			if( window[ curMatch + bestLength ] == scanEnd2 &&
					window[ curMatch + bestLength - 1 ] == scanEnd1 &&
					window[ curMatch ] == window[ scan ] &&
					window[ curMatch + 1 ] == window[ scan + 1 ] )
			{
				int match = curMatch + 2;
				scan += 2;
				// Compares eight bytes per test and stops once scan passes strEnd, strStart + 257.
				while( window[ ++scan ] == window[ ++match ] && window[ ++scan ] == window[ ++match ] &&
					window[ ++scan ] == window[ ++match ] && window[ ++scan ] == window[ ++match ] &&
					window[ ++scan ] == window[ ++match ] && window[ ++scan ] == window[ ++match ] &&
					window[ ++scan ] == window[ ++match ] && window[ ++scan ] == window[ ++match ] &&
					scan < strEnd )
				{
				}

				if( scan > bestEnd )
				{
					matchStart = curMatch;
					bestEnd = scan;
					bestLength = scan - strStart;
					if( bestLength >= nice )
					{
						break;
					}
					scanEnd1 = window[ bestEnd - 1 ];
					scanEnd2 = window[ bestEnd ];
				}
				scan = strStart;
			}
		} while( ( curMatch = prevChain[ curMatch & WindowMask ] & 0xFFFF ) > limit && --chainLength != 0 );

		// A match may run past the bytes actually read in, so it is cut to lookahead.
		matchLength = Math.Min( bestLength, lookahead );
		return matchLength >= MinMatch;
	}

	private bool DeflateStored( bool flush, bool finish )
	{
		if( flush == false && lookahead == 0 )
		{
			return false;
		}

		strStart += lookahead;
		lookahead = 0;
		int flen = strStart - blockStart;

		if( flen >= DeflaterConstants.MAX_BLOCK_SIZE || ( blockStart < WindowSize && flen >= MaxDistance ) || flush == true )
		{
			bool lastFlush = finish;

			// A longer run is split: this block is never final, and true is returned so a later
			// call writes the rest.
			if( flen > DeflaterConstants.MAX_BLOCK_SIZE )
			{
				flen = DeflaterConstants.MAX_BLOCK_SIZE;
				lastFlush = false;
			}

			blockWriter.FlushStoredBlock( window, blockStart, flen, lastFlush );
			blockStart += flen;
			return !lastFlush;
		}
		return true;
	}

	private bool DeflateFast( bool flush, bool finish )
	{
		if( lookahead < MinLookahead && !flush )
		{
			return false;
		}

		while( lookahead >= MinLookahead || flush )
		{
			// With flush set, lookahead 0 means all data is tokenised, so the open block is
			// written, final if finish is set.
			if( lookahead == 0 )
			{
				blockWriter.FlushBlock( window, blockStart, strStart - blockStart, finish );
				blockStart = strStart;
				return false;
			}

			if( strStart > 2 * WindowSize - MinLookahead )
			{
				SlideWindow();
			}

			int hashHead;
			// InsertString runs for every position with three bytes, even when HuffmanOnly or a
			// too-distant head skips the search.
			if( lookahead >= MinMatch &&
				( hashHead = InsertString() ) != 0 &&
				strategy != CompressionStrategy.HuffmanOnly &&
				strStart - hashHead <= MaxDistance &&
				FindLongestMatch( hashHead ) )
			{
				bool full = blockWriter.TallyDist( strStart - matchStart, matchLength );
				lookahead -= matchLength;
				// Inserting Strings in the hash table
				if( matchLength <= maxLazy && lookahead >= MinMatch )
				{
					// L - 1 inserts plus the final step advance strStart by L; L = 4 inserts three
					// positions and ends at strStart + 4.
					while( --matchLength > 0 )
					{
						strStart++;
						InsertString();
					}
					strStart++;
				}
				else
				{
					strStart += matchLength;
					if( lookahead >= MinMatch - 1 )
						UpdateHash();
				}
				matchLength = MinMatch - 1;
				// A match tally that did not fill the block needs no size check.
				if( !full )
					continue;
			}
			else
			{
				blockWriter.TallyLit( window[ strStart ] & 0xff );
				strStart++;
				lookahead--;
			}

			if( blockWriter.IsFull() )
			{
				bool lastBlock = finish == true && lookahead == 0;
				blockWriter.FlushBlock( window, blockStart, strStart - blockStart, lastBlock );
				blockStart = strStart;
				return !lastBlock;
			}
		}
		return true;
	}
	/// <summary>
	/// Same as above, but achieves better
	/// compression. We use a lazy
	/// evaluation for matches: a match is
	/// finally adopted only if there is
	/// no better match at the next
	/// window position.
	/// </summary>
	/// <returns></returns>
	private bool DeflateSlow( bool flush, bool finish )
	{
		if( lookahead < MinLookahead && !flush )
		{
			return false;
		}

		while( lookahead >= MinLookahead || flush )
		{
			if( lookahead == 0 )
			{
				if( prevAvailable )
				{
					blockWriter.TallyLit( window[ strStart - 1 ] & 0xff );
				}
				prevAvailable = false;
				blockWriter.FlushBlock( window, blockStart, strStart - blockStart, finish );
				blockStart = strStart;
				return false;
			}

			if( strStart >= 2 * WindowSize - MinLookahead )
			{
				SlideWindow();
			}

			int prevMatch = matchStart;
			int prevMatchLen = matchLength;

			if( lookahead >= MinMatch )
			{
				int hashHead = InsertString();
				if( strategy != CompressionStrategy.HuffmanOnly )
				{
					if( hashHead != 0 &&
						strStart - hashHead <= MaxDistance &&
						FindLongestMatch( hashHead ) &&
						matchLength <= 5 )
					{
						// A 3-byte match more than 4096 back, or any short match under Filtered,
						// is dropped by resetting to the no-match length.
						if( strategy == CompressionStrategy.Filtered || ( matchLength == MinMatch && strStart - matchStart > 0x1000 ) )
						{
							// If prev_match is also MIN_MATCH, match_start is garbage
							//   but we will ignore the current match anyway.
							matchLength = MinMatch - 1;
						}
					}
				}
			}
			// Do not defer if prev match would be overwritten
			if( prevMatchLen >= MinMatch && matchLength <= prevMatchLen )
			{
				// The previous match began one byte back, hence strStart - 1 in the distance.
				blockWriter.TallyDist( strStart - 1 - prevMatch, prevMatchLen );
				// strStart is one byte into the match; L - 2 loop steps plus one more end just
				// after it, so L = 5 gives 3 + 1 = 4.
				prevMatchLen -= 2;

				do
				{
					// Insert strings in hash table
					strStart++;
					lookahead--;
					if( lookahead >= MinMatch )
					{
						InsertString();
					}
				} while( --prevMatchLen > 0 );

				strStart++;
				lookahead--;
				prevAvailable = false;
				matchLength = MinMatch - 1;
			}
			else
			{
				// No match was taken from the previous position, so its byte goes out as a literal
				// and the current byte is held back.
				if( prevAvailable == true )
				{
					blockWriter.TallyLit( window[ strStart - 1 ] & 0xff );
				}

				prevAvailable = true;
				strStart++;
				lookahead--;
			}
			if( blockWriter.IsFull() )
			{
				int last = strStart - blockStart;
				// A held-back byte is not tallied yet, so it stays out of this block and starts
				// the next.
				if( prevAvailable )
				{
					--last;
				}

				bool lastBlock = finish == true && lookahead == 0 && !prevAvailable;
				blockWriter.FlushBlock( window, blockStart, last, lastBlock );
				blockStart += last;
				return !lastBlock;
			}
		}
		return true;
	}

}
