/// <summary>
/// Enumerates treasure kinds, the states of a treasure cell and treasure message types.
/// </summary>
public enum TreasureType
{
	BigChest,
	Jackpot,
	Nibble,
	Personal,
	SmallGem,
	MiddleGem,
	BigGem,
	SmallCoin,
	MiddleCoin,
	BigCoin,
	CommonCard,
	RareCard,
	EpidCard,
	CommonChest,
	RareChest,
	SmallTicket,
	MiddleTicket,
	BigTicket,
	/// <summary>
	/// Count is 18, the number of entries before it, since values start at zero.
	/// </summary>
	Count,
	None, // Keep it at the end
}

public enum TreasureCellStatus
{
	Free,
	Locked,
	Revealed,
}

public enum TreasureMessageType
{
	None = -1,
	TreasureHuntCreated = 0,
	TreasureHuntCompletion,
	MainTreasureDiscovered,
}
