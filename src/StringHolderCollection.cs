/*
 * LoadFromStream writes each byte as two uppercase hex digits and appends a StringHolderCount
 * followed by holders of at most 1024 characters (512 bytes). It adds to any entries already
 * present. SaveToStream joins the holders' text in order, skips anything that is not a
 * StringHolder, and writes each two-digit pair back as one byte.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace Xceed.Chart.Server
{
	// The chart state as hex text in StringHolder chunks, led by a StringHolderCount.
	public class StringHolderCollection : ArrayList
	{
		public void LoadFromStream( Stream stream )
		{
			MemoryStream ms = new MemoryStream();
			stream.CopyTo( ms );
			// BitConverter gives "0A-FF", and dropping the hyphens gives "0AFF".
			string sHex = BitConverter.ToString( ms.ToArray() ).Replace( "-", "" );

			StringHolderCount count = new StringHolderCount();
			Add( count );
			for( int nPos = 0; nPos < sHex.Length; nPos += c_nChunkLength )
			{
				StringHolder holder = new StringHolder();
				holder.Data = sHex.Substring( nPos, Math.Min( c_nChunkLength, sHex.Length - nPos ) );
				Add( holder );
			}
			// For example, 1500 bytes make 3000 digits and three holders, so the count is 4. An
			// empty stream gives a count of 1.
			count.Count = Count;
		}

		public void SaveToStream( Stream stream )
		{
			StringBuilder sbHex = new StringBuilder();
			foreach( object obj in this )
			{
				if( obj is StringHolder )
					sbHex.Append( ( (StringHolder)obj ).Data );
			}

			string sHex = sbHex.ToString();
			for( int nPos = 0; nPos < sHex.Length; nPos += 2 )
				stream.WriteByte( Convert.ToByte( sHex.Substring( nPos, 2 ), 16 ) );
		}

		private const int c_nChunkLength = 1024;
	}
}
