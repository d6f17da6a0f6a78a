/*
 * Parses the formula in one pass by recursive descent. Execute stores the text in m_sFormula and
 * resets the shared cursor m_nPos. ParseExpression, ParseTerm, ParseUnary and ParsePrimary each
 * handle one precedence level, call the next tighter one, and move m_nPos past what they consume.
 * Any syntax error throws ParseException, which unwinds back to Execute, where it is logged with
 * the cursor position. Symbols are resolved during parsing, so handlers run in the order symbols
 * appear in the text. Handlers must not call Execute on the same instance, since that resets the
 * shared cursor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using FormulaParser;
using UnityEngine;

//----------------------------------------------------------------------------
// lwMathEval
// Evaluates an arithmetic formula: numbers, symbols, + - * / %, unary minus
// and parentheses, with the usual precedence (left to right at equal level).
// A symbol (letters, digits, '_', not starting with a digit) is resolved by
// the symbol handlers, in the order they were added, until one sets a status.
// An unresolved symbol counts as 0; an empty formula is 0; a malformed one is
// logged and gives 0.
//----------------------------------------------------------------------------
public class lwMathEval
{
	public enum SymbolStatus
	{
		NotFound,	// no handler knows the symbol (set before the handlers run)
		/// <summary>
		/// Any status other than NotFound stops the handler loop, and e.fResult becomes the
		/// symbol's value.
		/// </summary>
		Ok,
		eFound,
		Used,
	}

	public class SymbolEventArgs : EventArgs
	{
		public string sName;
		public double fResult;
		public SymbolStatus eStatus = SymbolStatus.NotFound;

		public SymbolEventArgs( string sName )
		{
			this.sName = sName;
		}
	}

	public delegate void ProcessSymbolHandler( SymbolEventArgs e );

	private class ParseException : Exception
	{
		public ParseException( string sMessage ) : base( sMessage )
		{
		}
	}

	private List<ProcessSymbolHandler> m_symbolHandlers = new List<ProcessSymbolHandler>();
	private string m_sFormula;
	/// <summary>
	/// Index of the next unread character of m_sFormula; only ever moves forward during one Execute
	/// call.
	/// </summary>
	private int m_nPos;

	//------------------------------------------------
	// Handlers
	//------------------------------------------------
	public void AddSymbolHandler( ProcessSymbolHandler handler )
	{
		if( handler != null )
			m_symbolHandlers.Add( handler );
	}

	public void RemoveSymbolHandler( ProcessSymbolHandler handler )
	{
		m_symbolHandlers.Remove( handler );
	}

	//------------------------------------------------
	// Evaluation
	//------------------------------------------------
	public double Execute( string sFormula )
	{
		// A whitespace-only formula also returns 0, and nothing is logged.
		if( string.IsNullOrEmpty( sFormula ) || sFormula.Trim().Length == 0 )
			return 0.0;

		m_sFormula = sFormula;
		m_nPos = 0;
		try
		{
			double fResult = ParseExpression();
			// Text left after a complete expression is an error. For "2 3", ParseExpression
			// returns 2 with the cursor on '3', and Execute reports unexpected '3' at 2.
			SkipWhite();
			if( m_nPos < m_sFormula.Length )
				throw new ParseException( "unexpected '" + m_sFormula[m_nPos] + "'" );
			return fResult;
		}
		catch( ParseException e )
		{
			Debug.LogError( "lwMathEval: " + e.Message + " at " + m_nPos + " in \"" + sFormula + "\"" );
			return 0.0;
		}
	}

	// expression := term (('+' | '-') term)*
	private double ParseExpression()
	{
		// Each new term is folded into the running value, so operators group from the left:
		// "8-3-2" gives (8-3)-2 = 3.
		double fValue = ParseTerm();
		while( true )
		{
			SkipWhite();
			if( m_nPos >= m_sFormula.Length )
				return fValue;

			char c = m_sFormula[m_nPos];
			if( c == '+' )
			{
				++m_nPos;
				fValue = Apply( Operator.Add, fValue, ParseTerm() );
			}
			else if( c == '-' )
			{
				++m_nPos;
				fValue = Apply( Operator.Substract, fValue, ParseTerm() );
			}
			else
			{
				return fValue;
			}
		}
	}

	// term := unary (('*' | '/' | '%') unary)*
	private double ParseTerm()
	{
		// Terms bind tighter than + and -: in "2+3*4", ParseTerm returns 12 for "3*4", so the
		// result is 14.
		double fValue = ParseUnary();
		while( true )
		{
			SkipWhite();
			if( m_nPos >= m_sFormula.Length )
				return fValue;

			char c = m_sFormula[m_nPos];
			Operator eOperator;
			if( c == '*' )
				eOperator = Operator.Multiply;
			else if( c == '/' )
				eOperator = Operator.Divide;
			else if( c == '%' )
				eOperator = Operator.Modulo;
			else
				return fValue;

			++m_nPos;
			fValue = Apply( eOperator, fValue, ParseUnary() );
		}
	}

	// unary := ('-' | '+') unary | primary
	private double ParseUnary()
	{
		SkipWhite();
		if( m_nPos < m_sFormula.Length )
		{
			if( m_sFormula[m_nPos] == '-' )
			{
				++m_nPos;
				// Signs nest, so "--2" is 2. Unary minus binds tighter than *, so "-2*3" is
				// (-2)*3.
				return -ParseUnary();
			}
			if( m_sFormula[m_nPos] == '+' )
			{
				++m_nPos;
				return ParseUnary();
			}
		}
		return ParsePrimary();
	}

	// primary := number | symbol | '(' expression ')'
	private double ParsePrimary()
	{
		SkipWhite();
		if( m_nPos >= m_sFormula.Length )
			throw new ParseException( "unexpected end" );

		char c = m_sFormula[m_nPos];
		if( c == '(' )
		{
			++m_nPos;
			double fValue = ParseExpression();
			SkipWhite();
			if( m_nPos >= m_sFormula.Length || m_sFormula[m_nPos] != ')' )
				throw new ParseException( "')' expected" );
			++m_nPos;
			return fValue;
		}

		// A leading dot is accepted, so ".5" reads as 0.5.
		if( char.IsDigit( c ) || c == '.' )
			return ParseNumber();

		if( char.IsLetter( c ) || c == '_' )
			return ResolveSymbol( ParseSymbolName() );

		throw new ParseException( "unexpected '" + c + "'" );
	}

	private double ParseNumber()
	{
		int nStart = m_nPos;
		// Digits and dots are taken greedily, so "1.2.3" reaches TryParse as one token and fails
		// as a bad number.
		while( m_nPos < m_sFormula.Length && ( char.IsDigit( m_sFormula[m_nPos] ) || m_sFormula[m_nPos] == '.' ) )
			++m_nPos;

		// exponent, e.g. 1.5e3
		if( m_nPos < m_sFormula.Length && ( m_sFormula[m_nPos] == 'e' || m_sFormula[m_nPos] == 'E' ) )
		{
			// The exponent is consumed only when a digit follows 'e', after an optional sign. In
			// "2e", the 'e' stays unread and Execute reports it as unexpected.
			int nExponent = m_nPos + 1;
			if( nExponent < m_sFormula.Length && ( m_sFormula[nExponent] == '+' || m_sFormula[nExponent] == '-' ) )
				++nExponent;
			if( nExponent < m_sFormula.Length && char.IsDigit( m_sFormula[nExponent] ) )
			{
				m_nPos = nExponent;
				while( m_nPos < m_sFormula.Length && char.IsDigit( m_sFormula[m_nPos] ) )
					++m_nPos;
			}
		}

		double fValue;
		string sNumber = m_sFormula.Substring( nStart, m_nPos - nStart );
		// The invariant culture makes '.' the decimal separator whatever the system locale is.
		if( !double.TryParse( sNumber, NumberStyles.Float, CultureInfo.InvariantCulture, out fValue ) )
			throw new ParseException( "bad number '" + sNumber + "'" );
		return fValue;
	}

	private string ParseSymbolName()
	{
		int nStart = m_nPos;
		// char.IsLetterOrDigit accepts any Unicode letter, not only ASCII ones.
		while( m_nPos < m_sFormula.Length && ( char.IsLetterOrDigit( m_sFormula[m_nPos] ) || m_sFormula[m_nPos] == '_' ) )
			++m_nPos;
		return m_sFormula.Substring( nStart, m_nPos - nStart );
	}

	private double ResolveSymbol( string sName )
	{
		SymbolEventArgs e = new SymbolEventArgs( sName );

		// A copy, so a handler may add or remove handlers.
		ProcessSymbolHandler[] handlers = m_symbolHandlers.ToArray();
		// Handlers run in insertion order until one changes the status; later handlers are not
		// called.
		for( int i = 0; i < handlers.Length && e.eStatus == SymbolStatus.NotFound; ++i )
			handlers[i]( e );

		if( e.eStatus == SymbolStatus.NotFound )
		{
			Debug.LogWarning( "lwMathEval: unknown symbol '" + sName + "' in \"" + m_sFormula + "\", 0 used" );
			return 0.0;
		}
		return e.fResult;
	}

	private static double Apply( Operator eOperator, double fLeft, double fRight )
	{
		switch( eOperator )
		{
			case Operator.Add:			return fLeft + fRight;
			case Operator.Substract:	return fLeft - fRight;
			case Operator.Multiply:		return fLeft * fRight;
			// Double division by zero raises no exception: 1/0 gives infinity and 0/0 gives NaN,
			// with nothing logged.
			case Operator.Divide:		return fLeft / fRight;
			// The result of % on doubles takes the sign of the left operand: -7 % 3 is -1.
			case Operator.Modulo:		return fLeft % fRight;
		}
		return 0.0;
	}

	private void SkipWhite()
	{
		while( m_nPos < m_sFormula.Length && char.IsWhiteSpace( m_sFormula[m_nPos] ) )
			++m_nPos;
	}
}
