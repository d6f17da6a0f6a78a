/*
 * Holds one card slot: a lock flag and a card id, with a compact text form. Reset makes the slot
 * locked and empty, using UInt32.MaxValue as the "no card" value.
 */
using System;
using System.Text;
//
public class CardSlotModel {
	private const char SERIALIZATION_ATTRIBUTE_SEPARATOR = ';';
	// Attributes.
	private bool	m_bLocked;
	private uint	m_nCardId;

	// Accessors.
	public bool bLocked {
		get { return m_bLocked; }
		set { m_bLocked = value; }
	}
	//
	public uint nCardId {
		get { return m_nCardId; }
		set { m_nCardId = value; }
	}

	// Functions.
	public CardSlotModel() {
		Reset();
	}
	//
	public void Reset() {
		m_bLocked = true;
		m_nCardId = UInt32.MaxValue;
	}
	//
	public bool IsCardSet() {
		// A slot counts as set only if its id is not the sentinel and the card manager still
		// returns a model for it.
		return (m_nCardId != UInt32.MaxValue) && (lwSingletonMonoBehaviour<GameSingleton>.instance.cardManager.GetCardModel(m_nCardId) != null);
	}

	//
	// Serialization
	//
	public void Serialize(StringBuilder sbData) {
		sbData.Append(m_bLocked ? '1' : '0');
		sbData.Append(SERIALIZATION_ATTRIBUTE_SEPARATOR);
		// Lowercase hex: a locked slot with card 255 serialises as "1;ff", and a reset slot as
		// "1;ffffffff".
		sbData.Append(m_nCardId.ToString("x"));
	}
	//
	public void Deserialize(string sData) {
		string[] datas = sData.Split(SERIALIZATION_ATTRIBUTE_SEPARATOR);
		// Input with fewer than two fields leaves the slot unchanged; a non-hex id makes
		// Convert.ToUInt32 throw.
		if (datas.Length >= 2) {
			// A first field read as 0 unlocks the slot; any other value locks it.
			m_bLocked = lwParseTools.ParseIntSafe(datas[0], 0) == 0 ? false : true;
			m_nCardId = Convert.ToUInt32(datas[1], 16);
		}
	}
}
