/*
 * Gives callers integer handles for files. Opening a file wraps the stream from the overridable
 * GetStream in a reader or writer, stores it in one of four lists, and returns its slot index plus
 * a kind bit, or -1 on failure. Later calls decode that bit to pick the list and slot, and
 * CloseFile disposes the object and nulls the slot for reuse. Reads prefer an encoded copy at a
 * transformed path and reverse the encoding. Writes can ask for encoding, and the two handle sets
 * track which handles get this treatment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

public class FileIO
{
	/// <summary>
	/// A handle's low bits index one of these lists, and a null entry is a freed slot that the next
	/// open of that kind reuses.
	/// </summary>
	private List<BinaryReader>		mBinReadFiles = new List<BinaryReader>();
	private List<BinaryWriter>		mBinWriteFiles = new List<BinaryWriter>();
	private List<StreamReader>		mTextReadFiles = new List<StreamReader>();
	private List<StreamWriter>		mTextWriteFiles = new List<StreamWriter>();
	/// <summary>
	/// Handles opened on an encoded path, whose reads are decoded; CloseFile removes them.
	/// </summary>
	private HashSet<int>			mAutoDHandles = new HashSet<int>();
	/// <summary>
	/// Handles opened for encoded writing, whose writes are encoded.
	/// </summary>
	private HashSet<int>			mAutoEHandles = new HashSet<int>();


	/// <summary>
	/// These kind bits are added to a slot index to form a handle, so text-read slot 2 gives
	/// 0x40002; slot indices must stay below 0x10000 or they reach the kind bits.
	/// </summary>
	private static readonly int			BIN_READ_MASK = 0x0010000;
	private static readonly int			BIN_WRITE_MASK = 0x0020000;
	private static readonly int			TEXT_READ_MASK = 0x0040000;
	private static readonly int			TEXT_WRITE_MASK = 0x0080000;
	/// <summary>
	/// Selects a handle's kind bits; -1 has all of them set and so matches no kind.
	/// </summary>
	private static readonly uint		OPERATION_MASK = 0xFFFF0000;

	protected static FileIO			sInstance = null;
	public static FileIO			Get { get { return sInstance; } }

	public static bool				IsStandalone { protected get; set; } = true;

	public virtual string			PathPrefix { get { return string.Empty; } }


	/// <summary>
	/// The encoded copy at EPath(path) wins when storage reports it exists, and only then is the
	/// handle marked for decoding.
	/// </summary>
	public int OpenFileR( string path, bool text = true, bool userStorage = false )
	{
		// Check for encoded file
		string	ePath = EPath( path );
		if (FileExists( ePath, userStorage ) == false)
			return OpenFileInternal( path, text, false, userStorage );

		// Found encoded file
		int	iRet = OpenFileInternal( ePath, text, false, userStorage );
		if (iRet != -1)
			mAutoDHandles.Add( iRet );
		return iRet;
	}

	/// <summary>
	/// With encode the file is written at EPath(path) and every later WriteLine or WriteData on the
	/// handle is encoded.
	/// </summary>
	public int OpenFileW( string path, bool text, bool userStorage, bool encode ) 
	{
		int	iRet = OpenFileInternal( encode ? EPath( path ) : path, text, true, userStorage );
		if (encode && iRet != -1)
			mAutoEHandles.Add( iRet );
		return iRet;
	}

	public string ReadLine( int handle )
	{
		int		index;
		if (TextReadHandle( handle, out index ) == false)
			return null;
		string	line = mTextReadFiles[index].ReadLine();
		// End of file returns null undecoded.
		return (mAutoDHandles.Contains( handle )) ? line == null ? null : D( line ) : line;
	}

	public bool WriteLine( int handle, string line ) 
	{
		int	index;
		if (TextWriteHandle( handle, out index ) == false)
			return false;
		// Encoding is applied per line, so an encoded text file holds one encoded line per source
		// line.
		mTextWriteFiles[index].WriteLine( (mAutoEHandles.Contains( handle )) ? E( line ) : line );
		return true;
	}

	public byte[] ReadData( int handle )
	{
		int		index;
		if (BinReadHandle( handle, out index ) == false)
			return null;
		BinaryReader	reader = mBinReadFiles[index];
		// Reads the whole stream in one call, which needs a stream that reports its Length.
		byte[]	data = reader.ReadBytes( (int)reader.BaseStream.Length );
		return (mAutoDHandles.Contains( handle )) ? ED( data ) : data;
	}

	public bool WriteData( int handle, byte[] data ) 
	{
		int	index;
		if (BinWriteHandle( handle, out index ) == false)
			return false;
		// ED inverts the caller's array in place, so after an encoded write the caller's data is
		// left inverted.
		mBinWriteFiles[index].Write( (mAutoEHandles.Contains( handle )) ? ED( data ) : data );
		return true;
	}

	/// <summary>
	/// Closing the same handle twice reaches the nulled slot and throws.
	/// </summary>
	public void CloseFile( int handle )
	{
		int	index;
		// Kind checks are exact matches, so at most one branch in each pair runs.
		if (BinReadHandle( handle, out index )) {		
			mBinReadFiles[index].Dispose();
			mBinReadFiles[index] = null;
		} else if (BinWriteHandle( handle, out index )) {
			mBinWriteFiles[index].Dispose();
			mBinWriteFiles[index] = null;
		}

		if (TextReadHandle( handle, out index )) {		
			mTextReadFiles[index].Dispose();
			mTextReadFiles[index] = null;
		} else if (TextWriteHandle( handle, out index )) {
			mTextWriteFiles[index].Dispose();
			mTextWriteFiles[index] = null;
		}

		// Clearing the marks means a later handle that reuses this number starts plain.
		mAutoDHandles.Remove( handle );
		mAutoEHandles.Remove( handle );
	}

	public Stream GetUnderlyingStream( int handle )
	{
		int	index;
		if (BinReadHandle( handle, out index )) {
			return mBinReadFiles[index].BaseStream;
		} else if (BinWriteHandle( handle, out index )) {
			return mBinWriteFiles[index].BaseStream;
		} else if (TextReadHandle( handle, out index )) {
			return mTextReadFiles[index].BaseStream;
		} else if (TextWriteHandle( handle, out index )) {
			return mTextWriteFiles[index].BaseStream;
		}
		return null;
	}

	public virtual string[] GetDirectoryFiles( string path, string pattern ) { return null; } 

	/// <summary>
	/// Returns null if opening fails; since ReadLine drops line endings, "a\nb\n" reads back as
	/// "a\nb".
	/// </summary>
	public string ReadTextFile( string path, bool userStorage ) {
		int		handle = OpenFileR( path, true, userStorage );
		if (handle == -1)
			return null;
		StringBuilder	builder = new StringBuilder();
		string			line = ReadLine( handle );
		// Lines are joined with '\n'; the last line gets none.
		while (line != null) {
			builder.Append( line );
			line = ReadLine( handle );
			if (line != null)
				builder.Append( '\n' );
		}
		CloseFile( handle );
		return builder.ToString();
	}

	/// <summary>
	/// StringReader splits on '\r\n', '\r' or '\n', and each line, the last included, is written
	/// with the writer's own newline.
	/// </summary>
	public void WriteTextFile( string path, bool userStorage, bool encode, string textContent )
	{
		int	handle = OpenFileW( path, true, userStorage, encode );
		if (handle == -1)
			return;
		using(StringReader sr = new StringReader( textContent )) {
			string	line = sr.ReadLine();
			while (line != null) {
				WriteLine( handle, line );
				line = sr.ReadLine();
			}
		}
		CloseFile( handle );
	}

	/// <summary>
	/// Uses base storage, yet still prefers the encoded copy and decodes it.
	/// </summary>
	public byte[] ReadBinaryFile( string path ) {
		int		handle = OpenFileR( path, false, false );
		if (handle == -1)
			return null;
		byte[]	data = ReadData( handle );
		CloseFile( handle );
		return data;
	}

	public void WriteBinaryFile( string path, byte[] binaryContent )
	{
		int	handle = OpenFileW( path, false, false, false );
		if (handle == -1)
			return;
		WriteData( handle, binaryContent );
		CloseFile( handle );
	}

	/// <summary>
	/// Deletes the encoded copy if it exists, otherwise the plain path, never both.
	/// </summary>
	public bool DeleteFile( string path, bool userStorage ) 
	{
		// Check ePath first, else fall back to path
		string	ePath = EPath( path );
		return DeleteFileInternal( FileExists( ePath, userStorage ) ? ePath : path, userStorage );
	}

	public bool DeleteDirectory( string path, bool userStorage ) 
	{
		// Check ePath first, else fall back to path
		string	ePath = EPath( path );
		return DeleteDirectoryInternal( DirectoryExists( ePath, userStorage ) ? ePath : path, userStorage );
	}

	/// <summary>
	/// Copies a plain text file to its encoded path. The source is opened through OpenFileInternal
	/// so it is read as is even when an encoded copy exists, and the plain file is left in place.
	/// If either open fails, the -1 handle makes the reads, writes and closes do nothing.
	/// </summary>
	public void FileEText( string path )
	{
		int	decodeHandle = OpenFileInternal( path, true, false, false );
		int encodeHandle = OpenFileW( path, true, false, true );
		string	line = ReadLine( decodeHandle );
		while (line != null) {
			WriteLine( encodeHandle, line );
			line = ReadLine( decodeHandle );
		}
		CloseFile( decodeHandle );
		CloseFile( encodeHandle );
	}

	public void FileEBinary( string path )
	{
		int	decodeHandle = OpenFileInternal( path, false, false, false );
		int encodeHandle = OpenFileW( path, false, false, true );
		byte[]	data = ReadData( decodeHandle );
		WriteData( encodeHandle, data );
		CloseFile( decodeHandle );
		CloseFile( encodeHandle );
	}

	/// <summary>
	/// Names ending in ".txt" or "json" are treated as text and all others as binary; the existence
	/// check uses base storage.
	/// </summary>
	public void DirectoryEAuto( string path )
	{
		if (DirectoryExists( path ) == false)
			return;
		string[]	files = GetDirectoryFiles( path, null );
		foreach(string file in files) {
			if (file.EndsWith( ".txt" ) || file.EndsWith( "json" ))
				FileEText( file );
			else
				FileEBinary( file );
		}
	}

	/// <summary>
	/// These storage hooks return false or null or do nothing here, and opening, deleting and the
	/// encoded-path lookups all go through them.
	/// </summary>
	protected virtual bool FileExists( string path, bool userStorage = false ) { return false; } 

	protected virtual bool DirectoryExists( string path, bool userStorage = false ) { return false; }

	protected virtual void CreateDirectoryIfNeeded( string path, bool userStorage ) {
	}

	protected virtual Stream GetStream( string path, bool write, bool userStorage ) {
		return null;
	}

	protected virtual bool DeleteFileInternal( string path, bool userStorage ) { return false; }

	protected virtual bool DeleteDirectoryInternal( string path, bool userStorage ) { return false; }


	/// <summary>
	/// A null stream from GetStream makes the reader or writer constructor throw, and any exception
	/// here is swallowed so -1 is returned.
	/// </summary>
	private int OpenFileInternal( string path, bool text, bool write, bool userStorage )
	{
		if (path == null || path.Length == 0)
			return -1;
		int	iRet = -1;
		try
		{
			if(write)
			{
				// Gives the subclass a chance to create missing directories before a write stream
				// is requested.
				CreateDirectoryIfNeeded( path, userStorage );
			}
			Stream	stream = GetStream( path, write, userStorage );
			if (text == false && write == false) {
				// Binary read
				BinaryReader	br = new BinaryReader( stream );
				iRet = mBinReadFiles.IndexOf( null );
				if (iRet >= 0)
					mBinReadFiles[iRet] = br;
				else {
					mBinReadFiles.Add( br );
					iRet = mBinReadFiles.Count - 1;
				}
				// Reusing freed slot 0 gives handle 0x10000.
				iRet += BIN_READ_MASK;
			} else if (text == false && write ==  true) {
				// Binary write
				BinaryWriter	bw = new BinaryWriter( stream );
				iRet = mBinWriteFiles.IndexOf( null );
				if (iRet >= 0)
					mBinWriteFiles[iRet] = bw;
				else {
					mBinWriteFiles.Add( bw );
					iRet = mBinWriteFiles.Count - 1;
				}
				iRet += BIN_WRITE_MASK;
			} else if(text == true && write == false) {
				// Text read
				StreamReader	sr = new StreamReader( stream );
				iRet = mTextReadFiles.IndexOf( null );
				if (iRet >= 0)
					mTextReadFiles[iRet] = sr;
				else {
					mTextReadFiles.Add( sr );
					iRet = mTextReadFiles.Count - 1;
				}
				iRet += TEXT_READ_MASK;
			} else {
				// Text write
				StreamWriter	sw = new StreamWriter( stream );
				iRet = mTextWriteFiles.IndexOf( null );
				if (iRet >= 0) {
					mTextWriteFiles[iRet] = sw;
				}
				else {
					mTextWriteFiles.Add( sw );
					iRet = mTextWriteFiles.Count - 1;
				}
				iRet += TEXT_WRITE_MASK;
			}
		}
		catch (Exception)
		{
		}
		return iRet;
	}

	private bool BinReadHandle( int handleIn, out int indexOut )
	{
		if ((handleIn & OPERATION_MASK) == BIN_READ_MASK) { 
			// Clearing the kind bit leaves the slot, so 0x10003 gives 3. An out-of-range slot
			// still returns true with index -1, and callers then index the list with it and throw.
			indexOut = handleIn & ~BIN_READ_MASK;
			indexOut = ((indexOut >= 0) && (indexOut < mBinReadFiles.Count)) ? indexOut : -1;
			return true;
		}
		indexOut = -1;
		return false;
	}

	/// <summary>
	/// Same decoding as BinReadHandle for the other kinds.
	/// </summary>
	private bool BinWriteHandle( int handleIn, out int indexOut )
	{
		if ((handleIn & OPERATION_MASK) == BIN_WRITE_MASK) { 
			indexOut = handleIn & ~BIN_WRITE_MASK;
			indexOut = ((indexOut >= 0) && (indexOut < mBinWriteFiles.Count)) ? indexOut : -1;
			return true;
		}
		indexOut = -1;
		return false;
	}

	private bool TextReadHandle(int handleIn, out int indexOut )
	{
		if ((handleIn & OPERATION_MASK) == TEXT_READ_MASK) { 
			indexOut = handleIn & ~TEXT_READ_MASK;
			indexOut = ((indexOut >= 0) && (indexOut < mTextReadFiles.Count)) ? indexOut : -1;
			return true;
		}
		indexOut = -1;
		return false;
	}

	private bool TextWriteHandle(int handleIn, out int indexOut )
	{
		if ((handleIn & OPERATION_MASK) == TEXT_WRITE_MASK) { 
			indexOut = handleIn & ~TEXT_WRITE_MASK;
			indexOut = ((indexOut >= 0) && (indexOut < mTextWriteFiles.Count)) ? indexOut : -1;
			return true;
		}
		indexOut = -1;
		return false;
	}

	// File encode/decode
	//------------------------------------------------------------------------
	private static readonly	string			sEDStr = "FileIO";

	/// <summary>
	/// Each character at position i becomes c + GetEDNumber(i) in base 75, with digits offset from
	/// '0', preceded by a marker char. The marker is a RndGen-derived multiple of 3 plus (digit
	/// count − 1), so output varies per run but decodes the same. For example, 'A' at i=0 gives 65
	/// + 420 = 485 = 6·75 + 35, so the digits are "6S" and the marker is ≡ 1 mod 3.
	/// </summary>
	private static string E( string str ) 
	{
		System.Text.StringBuilder	sb = new System.Text.StringBuilder();
		System.Text.StringBuilder	b36Sb = new System.Text.StringBuilder();
		for(int i = 0; i < str.Length; i++) {
			int	n = str[i] + GetEDNumber( i );
			b36Sb.Clear();
			while (n != 0) {
				b36Sb.Insert( 0, (char)(((n % 75) + '0'))) ;
				n /= 75;
			}
			char	start = (char)(((RndGen.GetInt( ((int)'0'), ((int)'x') ) / 3) * 3) + (b36Sb.Length - 1));
			sb.Append( start ).Append( b36Sb.ToString() );
		}
		return sb.ToString();
	}

	/// <summary>
	/// Takes marker % 3 + 1 as the digit count, rebuilds the base-75 value and subtracts
	/// GetEDNumber for the output position. Input not made by E can read past the end and throw.
	/// </summary>
	private static string D( string estr ) 
	{
		if (estr == null)
			return null;
		int	index = 0;
		int	n = 0;
		System.Text.StringBuilder	sb = new System.Text.StringBuilder();
		while (index < estr.Length) {
			int	mSize = (estr[index] % 3) + 1;
			int	val = 0;
			for (int iM = 0; iM < mSize; iM++) {
				int	n36 = estr[index + 1 + iM] - '0';
				val += n36 * IPow( 75, mSize - 1 - iM );
			}
			sb.Append( (char)(val - GetEDNumber( n++ )) );
			index += 1 + mSize;
		}
		return sb.ToString();
	}

	/// <summary>
	/// Bitwise NOT is its own inverse, for example 0x0F becomes 0xF0 and back, so one function both
	/// encodes and decodes.
	/// </summary>
	private static byte[] ED( byte[] data ){
		for(int i = 0; i < data.Length; i++)
			data[i] = (byte)~data[i];
		return data;
	}

	/// <summary>
	/// Returns (i % 100 + 6) times the key char at i % 6, so i = 0 gives 6 · 'F' = 420.
	/// </summary>
	private static int GetEDNumber( int strIdx ) {
		return ((strIdx % 100) + ((sEDStr.Length) % 100)) * sEDStr[strIdx % sEDStr.Length];
	}

	/// <summary>
	/// Valid for pow ≥ 0: IPow(75, 2) = 5625 and IPow(x, 0) = 1.
	/// </summary>
	private static int IPow( int nbr, int pow ) {
		int	iRet = (pow == 0) ? 1 : nbr;
		while (--pow > 0)
			iRet = iRet * nbr;
		return iRet;
	}

	/// <summary>
	/// Characters that StringUtils.IsAlphaNumeric accepts are shifted by 5 and wrapped back within
	/// their range: '7'→'2', 'x'→'c', 'Z'→'E'. '\\' and '/' become "-1", '-' becomes "-0", and the
	/// result is placed under "edat\\".
	/// </summary>
	private static string EPath( string path ) 
	{
		System.Text.StringBuilder	sb = new System.Text.StringBuilder();
		string ePath = path;
		for (int i = 0; i < ePath.Length; i++) {
			char	c = ePath[i];
			char	val = c;
			if (StringUtils.IsAlphaNumeric( c )) {
				val = (char)(c + 5);
				val = (val > '9' && val < 'A') ? (char)(val - 10)
											   : ((val > 'Z' && val < 'a') || val > 'z') ? (char)(val - 26)
											   							  : val;
			}
			sb.Append( val == '\\' || val == '/' ? "-1" : val == '-' ? "-0" : val.ToString() ); 
		}
		return sb.Insert( 0, "edat\\" ).ToString();
	}
}
