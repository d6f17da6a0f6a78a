/*
 * Base for card menus that keeps a card model and builds its brick icons and power widgets under
 * two serialized roots. Init stores the model and rebuilds both lists, and each rebuild destroys
 * the objects spawned by the previous one. The detail menu lays bricks out in two columns and
 * passes different flags to the power widgets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class CardMenu : GameMenu
{
    private const float BRICKS_SPACING = 158f;

    /// <summary>
    /// Scale of each brick icon; the brick spacing uses the same 1.15 factor.
    /// </summary>
    private const float ICON_SCALE = 1.15f;

    [SerializeField]
    public EventTrigger m_dragLayer;

    [SerializeField]
    protected RectTransform m_rtPowersRoot;

    [SerializeField]
    protected RectTransform m_rtBricksRoot;

    protected CardModel m_cardModel;

    protected List<PowerDetails> m_powersDetails;

    private List<GameBrickView> m_bricks;

    /// <summary>
    /// Anchor and pivot of every brick icon; (1, 1) places them from the root's top-right corner.
    /// </summary>
    protected virtual Vector2 vBricksAnchor => Vector2.one;

    protected void Init(CardModel cardModel)
    {
        m_cardModel = cardModel;
        InitGridDetails();
        InitPowers();
    }

    /// <summary>
    /// Shape bricks are filtered from a copy of the model's list; when none remain, the root's
    /// parent is hidden and no icons are built.
    /// </summary>
    protected virtual void InitGridDetails()
    {
        if (m_cardModel == null)
        {
            return;
        }
        if (m_bricks != null)
        {
            for (int i = 0; i < m_bricks.Count; i++)
            {
                UnityEngine.Object.Destroy(m_bricks[i].gameObject);
            }
        }
        List<CardAsset.GameBrickData> list = new List<CardAsset.GameBrickData>(m_cardModel.gameBricks);
        for (int j = 0; j < list.Count; j++)
        {
            CardAsset.GameBrickData gameBrickData = list[j];
            if (gameBrickData.eType == GameEnums.GridBrick.Shape)
            {
                // j is decremented so the element shifted into slot j is checked too.
                list.RemoveAt(j--);
            }
        }
        if (list.Count == 0)
        {
            m_rtBricksRoot.parent.gameObject.SetActive(value: false);
            m_bricks = null;
            return;
        }
        m_rtBricksRoot.parent.gameObject.SetActive(value: true);
        m_bricks = new List<GameBrickView>();
        for (int k = 0; k < list.Count; k++)
        {
            GameBrickView gameBrickView = UnityEngine.Object.Instantiate(lwAssetHolder.GetArrayAssetElement<GameBrickView>("MenuMisc", 4));
            gameBrickView.Init(list[k], bEnableBkg: false, bAddTooltip: true, m_dragLayer);
            // Offsets step by 1.15 × 1.25 = 1.4375 icon sizes. With two columns and 100-unit
            // icons, k = 3 goes to x = -143.75, y = -143.75, since integer division gives row 1.
            int columns = ((this is CardDetailsMenu) ? 2 : 1);
            RectTransform component = gameBrickView.GetComponent<RectTransform>();
            lwTools.SetParent(component, m_rtBricksRoot, new Vector2(-component.sizeDelta.x * 1.15f * 1.25f * (float)(k % columns), -k / columns * component.sizeDelta.y * 1.15f * 1.25f), Vector3.one * ICON_SCALE);
            component.pivot = (component.anchorMax = (component.anchorMin = vBricksAnchor));
            m_bricks.Add(gameBrickView);
        }
    }

    /// <summary>
    /// Creates one widget per power reported by GetCurrentPowerCount(0); the detail menu passes its
    /// flags inverted compared with other menus.
    /// </summary>
    protected void InitPowers()
    {
        if (m_cardModel == null)
        {
            return;
        }
        if (m_powersDetails != null)
        {
            for (int i = 0; i < m_powersDetails.Count; i++)
            {
                UnityEngine.Object.Destroy(m_powersDetails[i].gameObject);
            }
        }
        bool flag = this is CardDetailsMenu;
        m_powersDetails = new List<PowerDetails>();
        for (int j = 0; j < m_cardModel.GetCurrentPowerCount(0); j++)
        {
            PowerDetails powerDetails = UnityEngine.Object.Instantiate(lwAssetHolder.GetArrayAssetElement<PowerDetails>("CardCollection", 2));
            powerDetails.Init(m_cardModel, j, !flag, flag, m_cardModel.GetCurrentCellPoints(0), m_dragLayer);
            RectTransform component = powerDetails.GetComponent<RectTransform>();
            component.SetParent(m_rtPowersRoot);
            m_powersDetails.Add(powerDetails);
        }
    }
}
