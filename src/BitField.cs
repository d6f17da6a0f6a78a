using System;
using System.Collections.Generic;

//----------------------------------------------------------------------------
// BitField
// Bit stream of the grid format. Bits are packed MSB-first: the first bit
// written is the top bit of byte 0, and each value is written from its top
// bit down. Writing appends at the end; reading walks from the start.
//----------------------------------------------------------------------------
public class BitField
{
	private List<byte>	m_bytes		= new List<byte>();
	private int			m_nBitCount	= 0;	// bits written
	private int			m_nReadPos	= 0;	// next bit to read

	//------------------------------------------------------------------------
	public BitField()
	{
	}

	//------------------------------------------------------------------------
	// Wraps existing bytes; every bit of them is readable.
	//------------------------------------------------------------------------
	public BitField( byte[] bytes )
	{
		if( bytes != null )
		{
			m_bytes.AddRange( bytes );
			m_nBitCount = bytes.Length * 8;
		}
	}

	//------------------------------------------------------------------------
	// Appends the nBits low bits of nValue, top bit first.
	//------------------------------------------------------------------------
	public void WriteBitsRange( int nValue, int nBits )
	{
		for( int i = nBits - 1; i >= 0; --i )
		{
			int nByte = m_nBitCount >> 3;
			if( nByte >= m_bytes.Count )
				m_bytes.Add( 0 );

			if( ( ( nValue >> i ) & 1 ) != 0 )
				m_bytes[ nByte ] |= (byte)( 0x80 >> ( m_nBitCount & 7 ) );

			++m_nBitCount;
		}
	}

	//------------------------------------------------------------------------
	// Reads the next nBits as an unsigned value, top bit first.
	// Reading past the end throws.
	//------------------------------------------------------------------------
	public int ReadNext( int nBits )
	{
		if( m_nReadPos + nBits > m_nBitCount )
			throw new IndexOutOfRangeException( "BitField: read past the end (" + ( m_nReadPos + nBits ) + " > " + m_nBitCount + " bits)" );

		int nValue = 0;
		for( int i = 0; i < nBits; ++i )
		{
			int nBit = ( m_bytes[ m_nReadPos >> 3 ] >> ( 7 - ( m_nReadPos & 7 ) ) ) & 1;
			nValue = ( nValue << 1 ) | nBit;
			++m_nReadPos;
		}
		return nValue;
	}

	//------------------------------------------------------------------------
	// The written bits, the last byte padded with zero bits.
	//------------------------------------------------------------------------
	public byte[] ToArray()
	{
		return m_bytes.ToArray();
	}
}
