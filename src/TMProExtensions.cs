using UnityEngine;
using TMPro;

#if UNITY_EDITOR
using UnityEditor;
#endif


public static class TMProExtensions
{
  public static bool IsStringWritable(this string sStringToTest, TMP_FontAsset fontAsset)
  {
    var charDict = fontAsset.characterDictionary;
    for (int i = 0; i < sStringToTest.Length; i++)
    {
      int nCurrentCharacter = sStringToTest[i];
      if ( charDict.ContainsKey( nCurrentCharacter ) == false )
      {
        return false;
      }
    }

    return true;
  }
}
