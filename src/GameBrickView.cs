/*
 * Shows one grid brick from card data as an icon, with an optional background and an optional
 * tooltip. For Freeze bricks it parses the parameters and picks the highest freeze level whose
 * minimum count is non-zero. That level's sprite and tooltip are used, with %VALUE% replaced by
 * the level number counted from 1. Other brick types look up their sprite and text directly by
 * type.
 */
using UnityEngine;
using UnityEngine.EventSystems;

using UnityEngine.UI;

public class GameBrickView : MonoBehaviour
{
    /// <summary>
    /// Serializable subclasses of the generic enum array, so Unity can show and store them in the
    /// inspector.
    /// </summary>
    [System.Serializable]
    private class SpritePerBrickArray : lwEnumArray<GameEnums.GridBrick, Sprite> { }
    [System.Serializable]
    private class SpriteFreezeOverrideArray : lwEnumArray<FreezeParameterData.Level, Sprite> { }

    [SerializeField]
    private SpritePerBrickArray m_spriteBrickArray;
    [SerializeField]
    private SpriteFreezeOverrideArray m_spriteFreezeOverride;

    [SerializeField]
    private Image m_imgBkg;

    [SerializeField]
    private Image m_imgIcon;

    [System.Serializable] private class BrickTooltipTextArray : lwEnumArray<GameEnums.GridBrick, string> { }
    [System.Serializable] private class FreezeOverrideTooltipTextArray : lwEnumArray<FreezeParameterData.Level, string> { }

    [SerializeField, Header("Localization")] private BrickTooltipTextArray m_brickTooltipTexts = null;
    [SerializeField] private FreezeOverrideTooltipTextArray m_freezeTooltipTexts = null;

    public void Init(CardAsset.GameBrickData gameBrickData, bool bEnableBkg, bool bAddTooltip, EventTrigger loseEventsCatcher = null)
    {
        m_imgBkg.gameObject.SetActive(bEnableBkg);

        string sDescription;

        switch (gameBrickData.eType)
        {
            case GameEnums.GridBrick.Freeze:

                FreezeParameterData freezeData = new FreezeParameterData(gameBrickData.sParams);
                FreezeParameterData.Level[] levels = (FreezeParameterData.Level[])System.Enum.GetValues(typeof(FreezeParameterData.Level));

                int nLevel;
                // Walks down from the last level and stops at index 0, so level 0 is used when no
                // higher level has a count. For example, minimum counts of 3, 0 and 2 stop at
                // index 2, giving %VALUE% 3. m_freezeDetails must follow the enum's order and have
                // an entry per level.
                for (nLevel = levels.Length - 1; nLevel > 0; nLevel--)
                {
                    if (freezeData.m_freezeDetails[nLevel].m_nCountMin != 0)
                        break;
                }

                m_imgIcon.sprite = m_spriteFreezeOverride[levels[nLevel]];
                sDescription = lwSingletonMonoBehaviour<GameSingleton>.instance.langManager.GetString(m_freezeTooltipTexts[levels[nLevel]]).Replace("%VALUE%", (nLevel + 1).ToString());

                break;

            default:

                m_imgIcon.sprite = m_spriteBrickArray[gameBrickData.eType];
                sDescription = lwSingletonMonoBehaviour<GameSingleton>.instance.langManager.GetString(m_brickTooltipTexts[gameBrickData.eType]);

                break;
        }

        // Resizes the icon to the sprite just assigned.
        m_imgIcon.SetNativeSize();
        
        if (bAddTooltip)
        {
            // A new TooltippableImage is added on every call made with bAddTooltip set.
            TooltippableImage ti = m_imgIcon.gameObject.AddComponent<TooltippableImage>();
            ti.ForceDescription(sDescription);
            // Passes loseEventsCatcher, which may be null, to the tooltip.
            ti.SetLoseEventsCatcher(loseEventsCatcher);
        }
    }
}
