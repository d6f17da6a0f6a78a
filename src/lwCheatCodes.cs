
//----------------------------------------------------------------------------
// lwCheatCodes
// Debug cheat-code dispatcher: listeners of plain codes (an int, see
// GameEnums.CheatCodesList) and of special codes (a left part naming the code
// and a right part carrying its argument; a listener returns true when it
// handled it).
//----------------------------------------------------------------------------
public class lwCheatCodes
{
	public delegate void CheatCodeDelegate( int nCode );
	public delegate bool SpecialCheatCodeDelegate( string sLeft, string sRight );

	private CheatCodeDelegate m_cheatCodeCbk = null;
	private SpecialCheatCodeDelegate m_specialCheatCodeCbk = null;

	public void AddCheatCodeCbk( CheatCodeDelegate cbk )
	{
		m_cheatCodeCbk += cbk;
	}

	public void RemoveCheatCodeCbk( CheatCodeDelegate cbk )
	{
		m_cheatCodeCbk -= cbk;
	}

	public void AddSpecialCheatCodeCbk( SpecialCheatCodeDelegate cbk )
	{
		m_specialCheatCodeCbk += cbk;
	}

	public void RemoveSpecialCheatCodeCbk( SpecialCheatCodeDelegate cbk )
	{
		m_specialCheatCodeCbk -= cbk;
	}
}
