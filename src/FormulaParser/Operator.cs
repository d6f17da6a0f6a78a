/*
 * Enumerates five arithmetic operators: addition, subtraction, modulo, multiplication and
 * division.
 */
namespace FormulaParser
{
	public enum Operator
	{
		Add,
		Substract,
		Modulo,
		Multiply,
		Divide,
	}
}
