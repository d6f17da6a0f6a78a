/*
 * Wraps an int bit set of difficulty options, one bit per index, and converts implicitly to and
 * from int so it can be stored or passed as a plain number. AddFlag, SetFlag, ClearFlag and the
 * CellSpecialState overload of HasFlag take a bit index, while HasFlag(int) takes a whole mask, so
 * passing an index to the mask overload tests the wrong bits.
 */
using UnityEngine;


public struct DifficultyBrickFlag {
    //------------------------------------------------------------------------------------
    //- Public Variables----------------------------------------------------
    public const int difficultyBrickOtherThanCellCount  = 2;

    public const int hiddenCluesflagIndex               = 9;
    public const int noGreyCellsFlagIndex               = 10;

    /// <summary>
    /// Equals 2^11 - 1, so bits 0 through 10 are set, which covers both hiddenCluesflagIndex and
    /// noGreyCellsFlagIndex.
    /// </summary>
    public const int allBricksFlagValue                 = 2047;
    //------------------------------------------------------------------------------------
    //-Private Variables-----------------------------------------------------
    private int m_xFlags;
    //------------------------------------------------------------------------------------
    public DifficultyBrickFlag( int xFlags ) {
        m_xFlags = xFlags;
    }

    public int flags {
        get {
            return( m_xFlags );
        }
    }
    //------------------------------------------------------------------------------------
    //-Public Method--------------------------------------------------------
    public bool HasFlag( GameEnums.CellSpecialState cellSpecialState ) {
        return( ( m_xFlags & ( 1 << (int)cellSpecialState ) ) != 0 );
    }

    public void AddFlag( GameEnums.CellSpecialState cellSpecialState ) {
        // Masking the index with 0x1f keeps the shift within 0..31; an index of 33, for example,
        // sets bit 1.
        m_xFlags |= ( 1 << ( (int)cellSpecialState & 0x1f ) );
    }

    public bool HasFlagHiddenClues() {
        return( HasFlag( 1 << hiddenCluesflagIndex ) );  // hidden clues
    }

    public bool HasFlagNoGreyCells() {
        return( HasFlag( 1 << noGreyCellsFlagIndex ) );  // no grey cells
    }

    public void SetFlag( int nFlag ) {
        m_xFlags |= ( 1 << ( nFlag & 0x1f ) );
    }

    public bool HasFlag( int nFlag ) {
        // True only when every bit of the mask is set, so a mask of 0 always returns true and a
        // mask of 6 needs both bit 1 and bit 2.
        return( ( m_xFlags & nFlag ) == nFlag );
    }

    public void ClearFlag( int nFlag ) {
        m_xFlags &= ~( 1 << ( nFlag & 0x1f ) );
    }

    //------------------------------------------------------------------------------------
    //-CAST-------------------------------------------------------------------------
    public static implicit operator DifficultyBrickFlag( int xFlags ) {
        return( new DifficultyBrickFlag( xFlags ) );
    }

    public static implicit operator int( DifficultyBrickFlag brickFlag ) {
        return( brickFlag.m_xFlags );
    }
}
