/*
 * Declares a Sprite-typed AssetDictionary asset that can be created from the editor's Create menu.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "Sprite Dictionary", menuName = "Selrenia/Sprite Dictionary")]
public class SpriteDictionary : AssetDictionary<Sprite>
{
}
