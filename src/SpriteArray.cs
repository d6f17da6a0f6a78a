/*
 * Declares a Sprite-typed AssetArray asset that can be created from the editor's Create menu.
 */
using UnityEngine;
using System;

[CreateAssetMenu(fileName = "Sprite Array", menuName = "Selrenia/Sprite Array")]
public sealed class SpriteArray : AssetArray<Sprite>
{
}
