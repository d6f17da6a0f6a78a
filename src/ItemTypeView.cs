using UnityEngine;

//----------------------------------------------------------------------------
// ItemTypeView
// Picture of each kind of item, indexed by GameInventory.ItemType, so it holds one sprite per
// type in enum order ("Objectives" asset array, used by ItemRewardMenu).
//----------------------------------------------------------------------------
public class ItemTypeView : MonoBehaviour
{
	public Sprite[]		m_sprites		= new Sprite[ (int)GameInventory.ItemType.Count ];
}
