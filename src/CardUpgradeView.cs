/*
 * Builds and animates a vertical, scrolling upgrade track for one card: one CardUpgradeNode per
 * level from 0 to the card's max level, joined by rotated link images. Init rebuilds the track
 * when the card model changes, scrolls to the next node to upgrade, places the progress box beside
 * it and shows its details. Refresh later plays the level-up sequence as a coroutine. A progress
 * dot and a filled overlay link show how far the collected occurrences reach toward the next
 * level. Mostly horizontal drags are handed to an external EventTrigger, while vertical drags
 * scroll the list.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine.EventSystems;


public class CardUpgradeView : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{

    /// <summary>
    /// The empty sprite marks links not yet reached; the full sprite marks completed or ready links
    /// and the filled overlay.
    /// </summary>
    [Header("Project refs"), SerializeField]
    private Sprite m_sprLinkEmpty = null;
    [SerializeField]
    private Sprite m_sprLinkFull = null;

    [Header("Prefab refs"), SerializeField]
    private ScrollRect m_srList = null;
    [SerializeField]
    private Image m_imgProgressDot = null;
    [SerializeField]
    private Animator m_animatorProgressBox = null;
    [SerializeField]
    private CardUpgradeDetails m_detailsBox = null;
    [SerializeField]
    private TextMeshProUGUI m_txtCardCount = null;

    /// <summary>
    /// m_fNodeSpacing is the vertical distance between node origins, and m_fPadding is the margin
    /// at both ends of the scroll content.
    /// </summary>
    [Header("Params"),SerializeField]
    float m_fUpgradeAnimDuration = 0.5f;
    [SerializeField]
    AnimationCurve m_curveCursorMove = new AnimationCurve();
    [SerializeField]
    float m_fNodeSpacing = 250f;
    [SerializeField]
    float m_fPadding = 30f;
    [SerializeField]
    float m_fProgressBoxX = -50f;

    [Header("Localization"), SerializeField]
    string m_maxLocalizationKey;

    private CardModel m_cardModel = null;

    /// <summary>
    /// The node one level above the model's level. It is null once the max level is reached, and it
    /// sets the scroll target, the progress-box position and the initial details.
    /// </summary>
    private CardUpgradeNode m_nextUpgradeNode = null;

    /// <summary>
    /// m_nodes is indexed by level. m_imgLinks[i] is the link between node i and node i + 1, so it
    /// holds one entry fewer.
    /// </summary>
    private CardUpgradeNode[] m_nodes;

    private Image[] m_imgLinks;

    private EventTrigger m_swipeDragLayer = null;

    /// <summary>
    /// Returns early if the same model is passed again, so the track is not rebuilt. The nodes are
    /// built first because the next node is found while building. The progress box and details box
    /// are then moved to the last sibling position so they draw above the nodes and links.
    /// </summary>
    public void Init(CardMenu menu, CardModel cardModel, EventTrigger loseEventsCatcher)
    {
        if (m_cardModel == cardModel)
        {
            return;
        }
        m_swipeDragLayer = loseEventsCatcher;
        m_cardModel = cardModel;
        InitLinksAndNodes(menu);

        ScrollToNextUpgradeNode();
        m_animatorProgressBox.GetComponent<RectTransform>().SetAsLastSibling();
        m_detailsBox.GetComponent<RectTransform>().SetAsLastSibling();
        RefreshProgressBox();
        ShowNodeDetails(m_nextUpgradeNode);
    }


    /// <summary>
    /// Stops any running coroutine first, so an earlier upgrade or scroll animation cannot run
    /// alongside the new one.
    /// </summary>
    public void Refresh(bool bIsInTutorial, System.Action cbk = null)
    {
        StopAllCoroutines();
        StartCoroutine(UpgradeRoutine(bIsInTutorial, cbk));
    }

    /// <summary>
    /// The callback waits until GameSingleton reports no open tooltip, not until this particular
    /// tooltip closes.
    /// </summary>
    public void OpenTooltipOnUpgradeLevel(int nLevel, System.Action cbk = null)
    {
        var tooltippable = m_nodes[nLevel].GetComponentInChildren<TooltippableBase>();
        if (tooltippable != null)
        {
            tooltippable.SetParameters();
            tooltippable.ShowTooltip(null);
        }
        if (cbk != null)
        {
            StartCoroutine(WaitTooltipClosedRoutine(cbk));
        }
    }

    #region IBeginDragHandler implementation

    /// <summary>
    /// Only a drag that starts more horizontal than vertical is forwarded. Turning off the
    /// ScrollRect's vertical scrolling also marks the drag as forwarded, and OnDrag and OnEndDrag
    /// check that mark.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData)
    {
        if (m_swipeDragLayer != null)
        {
            if (Mathf.Abs(eventData.delta.x) > Mathf.Abs(eventData.delta.y))
            {
                m_swipeDragLayer.OnBeginDrag(eventData);
                m_srList.vertical = false;
            }
        }
    }

    #endregion

    #region IDragHandler implementation

    public void OnDrag(PointerEventData eventData)
    {
        if (!m_srList.vertical)
        {
            if (m_swipeDragLayer != null)
            {
                m_swipeDragLayer.OnDrag(eventData);
            }
        }
    }

    #endregion

    #region IEndDragHandler implementation

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!m_srList.vertical)
        {
            if (m_swipeDragLayer != null)
            {
                m_swipeDragLayer.OnEndDrag(eventData);
            }
            // Turning vertical scrolling back on ends forwarding for the next drag.
            m_srList.vertical = true;
        }
    }

    #endregion

    /// <summary>
    /// Syncs the progress box animator again when the view is re-enabled.
    /// </summary>
    private void OnEnable()
    {
        if (m_nextUpgradeNode != null)
        {
            m_animatorProgressBox.SetBool("Upgradable", m_nextUpgradeNode.bUpgradable);
        }
    }

    /// <summary>
    /// Content height is 2 * padding + spacing * level count. For example, with 4 levels, padding
    /// 30 and spacing 250 it is 1060. Node i sits at y = 30 + 250 * i, and each link is 250 - 145 =
    /// 105 long.
    /// </summary>
    private void InitLinksAndNodes(CardMenu menu)
    {
        DestroyLinksAndNodes();
        int nLevelCount = m_cardModel.nMaxLevel + 1;

        CardUpgradeNode prefab = lwAssetHolder.GetArrayAssetElement<CardUpgradeNode>("CardCollection", 6);
        m_nodes = new CardUpgradeNode[nLevelCount];
        m_imgLinks = new Image[nLevelCount - 1];
        m_srList.content.sizeDelta = new Vector2(m_srList.content.sizeDelta.x, 2f * m_fPadding + m_fNodeSpacing * nLevelCount);
        float fLinkInitSize = m_fNodeSpacing - prefab.fCircleDiameter;
        Vector2 vNodeRadius = new Vector2(0f, prefab.fCircleDiameter * 0.5f);
        for (int i = 0; i < nLevelCount; i++)
        {
            CardUpgradeNode node = Instantiate(prefab);
            // Init returns true for the node one level above the model's level, which becomes the
            // next upgrade node.
            if(node.Init(m_cardModel, i, ShowNodeDetails))
            {
                m_nextUpgradeNode = node;
            }
            m_nodes[i] = node;
            Vector2 vPos = new Vector2(0f, m_fPadding + m_fNodeSpacing * i);
            RectTransform rtNode = node.GetComponent<RectTransform>();
            lwTools.SetParent(rtNode, m_srList.content, vPos, Vector3.one);
            rtNode.sizeDelta = new Vector2(0f, rtNode.sizeDelta.y);

            if (i > 0)
            {
                // The link endpoints are the circle edges: half a diameter above the previous node
                // and half a diameter below this one. They use world positions, so the node must
                // be parented before they are read.
                Vector2 vStartPos = (Vector2)m_nodes[i - 1].rtNode.position + vNodeRadius;
                Vector2 vEndPos = (Vector2)node.rtNode.position - vNodeRadius;

                Image imgLink = AddLink(i, vStartPos, vEndPos);
                RectTransform rtLink = imgLink.rectTransform;

                // Links below the current level are full. The link leaving the current level is
                // full when enough occurrences are collected; otherwise it is empty, with a filled
                // overlay and the dot at the progress fraction. All higher links are empty.
                if (i - 1 < m_cardModel.nLevel)
                {
                    imgLink.sprite = m_sprLinkFull;
                }
                else if (i - 1 == m_cardModel.nLevel)
                {
                    if (m_cardModel.HasEnoughOccurrencesToLevelUp())
                    {
                        imgLink.sprite = m_sprLinkFull;
                        m_imgProgressDot.gameObject.SetActive(false);
                    }
                    else
                    {
                        // For example, 3 occurrences out of 5 required give 0.6, so the overlay is
                        // 60% filled and the dot sits 0.6 * 105 = 63 units along the link.
                        float fLevelProgress = 1.0f * m_cardModel.nOccurrencesCount / m_cardModel.GetCurrentCardsRequired(1);
                        imgLink.sprite = m_sprLinkEmpty;
                        m_imgProgressDot.gameObject.SetActive(true);
                        m_imgProgressDot.rectTransform.position = vStartPos + Vector2.up * fLinkInitSize * fLevelProgress;
                        Image imgLink2 = AddLink(i, vStartPos, vEndPos);
                        imgLink2.sprite = m_sprLinkFull;
                        imgLink2.type = Image.Type.Filled;
                        imgLink2.fillMethod = Image.FillMethod.Horizontal;
                        imgLink2.fillAmount = fLevelProgress;
                        imgLink2.SetNativeSize();
                        RectTransform rtLink2 = imgLink2.rectTransform;
                        // Parenting with worldPositionStays keeps the overlay exactly on the
                        // rotated link. Because the link is rotated 90°, a horizontal fill grows
                        // upward on screen.
                        rtLink2.SetParent(rtLink, true);
                        rtLink2.sizeDelta = new Vector2(fLinkInitSize, rtLink2.sizeDelta.y * 3f);
                    }
                }
                else
                {
                    imgLink.sprite = m_sprLinkEmpty;
                }
                imgLink.SetNativeSize();
                // SetNativeSize takes the sprite's height, which is then tripled; the width
                // becomes the link length.
                rtLink.sizeDelta = new Vector2(fLinkInitSize, rtLink.sizeDelta.y * 3f);

                m_imgLinks[i - 1] = imgLink;
            }
        }
        if (m_cardModel.bHasReachedMaxLevel)
        {
            m_nextUpgradeNode = null;
            m_imgProgressDot.gameObject.SetActive(false);
        }
        else
        {
            m_imgProgressDot.transform.SetSiblingIndex(nLevelCount - 1);
        }
    }

    /// <summary>
    /// Each overlay link is a child of its base link, so destroying the base links removes the
    /// overlays too.
    /// </summary>
    private void DestroyLinksAndNodes()
    {
        if (m_nodes != null)
        {
            for (int i = 0; i < m_nodes.Length; i++)
            {
                Destroy(m_nodes[i].gameObject);
            }
            m_nodes = null;
        }
        if (m_imgLinks != null)
        {
            for (int i = 0; i < m_imgLinks.Length; i++)
            {
                Destroy(m_imgLinks[i].gameObject);
            }
            m_imgLinks = null;
        }
    }

    /// <summary>
    /// Treats the model's current level as the level just reached. It scrolls to the node that was
    /// next, marks it upgraded, and stops there at max level. Otherwise, after 0.25s, it makes the
    /// following node the next one and animates the dot and a new overlay along the link leaving
    /// the reached level. The callback runs at the end of either path.
    /// </summary>
    private IEnumerator UpgradeRoutine(bool bIsInTutorial, System.Action cbk = null)
    {
        if (bIsInTutorial)
        {
            yield return new WaitForSeconds(1f);
        }

        yield return StartCoroutine(ScrollToNextUpgradeNodeRoutine());

        int nLevel = m_cardModel.nLevel;
        var node = m_nodes[nLevel];
        // Trigger upgraded animation on this node
        m_imgProgressDot.gameObject.SetActive(false);
        node.TriggerAnimUpgraded();
        if (m_cardModel.bHasReachedMaxLevel)
        {
            m_imgProgressDot.gameObject.SetActive(false);
            m_nextUpgradeNode = null;
            node.RefreshState();
            RefreshProgressBox();
            ShowNodeDetails(node);
            if(cbk != null)
            {
                cbk();
            }
            yield break;
        }
        yield return new WaitForSeconds(0.25f);
        m_nextUpgradeNode = m_nodes[nLevel + 1];

        // Get link and init values
        var imgLink = m_imgLinks[nLevel];
        float fLinkLength = imgLink.rectTransform.sizeDelta.x;
        Vector2 vDir = Vector2.up;
        var rtLink = imgLink.rectTransform;

        m_imgProgressDot.gameObject.SetActive(true);
        // The progress is 1 when enough occurrences are already collected, otherwise occurrences
        // divided by the number required.
        float fLevelProgress = m_cardModel.HasEnoughOccurrencesToLevelUp() ? 1.0f : (float)m_cardModel.nOccurrencesCount / (float)m_cardModel.GetCurrentCardsRequired(1);
        imgLink.sprite = m_sprLinkEmpty;
        // Starts at zero and is re-placed at the link's center through anchoredPosition right
        // after being parented.
        Image imgLink2 = AddLink(nLevel, Vector2.zero, Vector2.zero);
        imgLink2.sprite = m_sprLinkFull;
        imgLink2.type = Image.Type.Filled;
        imgLink2.fillMethod = Image.FillMethod.Horizontal;
        imgLink2.SetNativeSize();
        RectTransform rtLink2 = imgLink2.rectTransform;
        rtLink2.SetParent(rtLink, true);
        rtLink2.anchoredPosition = Vector2.zero;
        rtLink2.sizeDelta = new Vector2(fLinkLength, rtLink2.sizeDelta.y * 3f);
        Vector2 vNodeRadius = new Vector2(0f, fLinkLength * 0.5f);
        // Half the link length below the link's center is the link's lower end, where the dot
        // starts.
        Vector2 vLinkStart = rtLink.anchoredPosition - vNodeRadius;

        float fTime = Time.time;
        float fDuration = m_fUpgradeAnimDuration;
        // The curve drives both the dot and the fill. For example, with a 0.5s duration, at 0.25s
        // the curve is evaluated at 0.5 and both are scaled by that value times the progress.
        while (Time.time - fTime < fDuration)
        {
            float fRatio = (Time.time - fTime) / fDuration;
            float fCurve = m_curveCursorMove.Evaluate(fRatio);
            m_imgProgressDot.rectTransform.anchoredPosition = vLinkStart + vDir * fLinkLength * fLevelProgress * fCurve;
            imgLink2.fillAmount = fLevelProgress * fCurve;
            yield return null;
        }
        // The final values are set explicitly after the loop, because the last frame can end
        // before the ratio reaches 1.
        m_nextUpgradeNode.RefreshState();
        RefreshProgressBox();
        ShowNodeDetails(m_nextUpgradeNode);
        m_imgProgressDot.rectTransform.anchoredPosition = vLinkStart + vDir * fLinkLength * fLevelProgress;
        imgLink2.fillAmount = fLevelProgress;

        // Enough occurrences are already collected for the new next level: the dot is hidden, the
        // node plays its ready animation, and the link turns full after a short pause.
        if (m_cardModel.HasEnoughOccurrencesToLevelUp())
        {
            m_imgProgressDot.gameObject.SetActive(false);
            m_nextUpgradeNode.TriggerAnimReady();
            yield return new WaitForSeconds(0.25f);
            imgLink.sprite = m_sprLinkFull;
        }

        if (cbk != null)
        {
            cbk();
        }
    }

    /// <summary>
    /// Creates a link under the scroll content at the midpoint of two world points and rotates it
    /// 90° so the horizontal sprite runs vertically. It is made the first sibling so it draws
    /// behind the nodes, and it ignores raycasts so it does not block clicks or drags on the nodes.
    /// </summary>
    private Image AddLink(int nLevel, Vector2 vStartPos, Vector2 vEndPos)
    {
        GameObject goLink = new GameObject();
        Image imgLink = goLink.AddComponent<Image>();
        imgLink.raycastTarget = false;
        RectTransform rtLink = imgLink.rectTransform;
        lwTools.SetParent(rtLink, m_srList.content, Vector2.zero, Vector3.one);
        rtLink.position = (vStartPos + vEndPos) * 0.5f;
        rtLink.localRotation = Quaternion.Euler(0f, 0f, 90f);
        rtLink.SetAsFirstSibling();
        return imgLink;
    }

    /// <summary>
    /// Hidden when there is no next node. Otherwise it is placed at x = m_fProgressBoxX, with y
    /// equal to the next node's anchored y plus half its height.
    /// </summary>
    private void RefreshProgressBox()
    {
        if (m_nextUpgradeNode == null)
        {
            m_animatorProgressBox.gameObject.SetActive(false);
            return;
        }
        m_animatorProgressBox.gameObject.SetActive(true);
        RectTransform rtNode = m_nextUpgradeNode.GetComponent<RectTransform>();
        m_animatorProgressBox.GetComponent<RectTransform>().anchoredPosition = new Vector2(m_fProgressBoxX, rtNode.anchoredPosition.y + rtNode.sizeDelta.y * 0.5f);
        m_animatorProgressBox.SetBool("Upgradable", m_nextUpgradeNode.bUpgradable);

        UpdateCardCount();
    }

    /// <summary>
    /// Shows "collected/required" (for example "3/5"), or the localized max text once the max level
    /// is reached.
    /// </summary>
    private void UpdateCardCount()
    {
        if (!m_cardModel.bHasReachedMaxLevel)
        {
            m_txtCardCount.text = m_cardModel.nOccurrencesCount + "/" + m_cardModel.GetCurrentCardsRequired(1);
        }
        else
        {
            m_txtCardCount.text = lwSingletonMonoBehaviour<GameSingleton>.instance.langManager.GetString(m_maxLocalizationKey);
        }
    }

    /// <summary>
    /// A null node hides the details box; otherwise every node shows its info icon and the details
    /// box is filled from the given node.
    /// </summary>
    private void ShowNodeDetails(CardUpgradeNode node)
    {
        if (node == null)
        {
            m_detailsBox.gameObject.SetActive(false);
            return;
        }

        for (int i = 0; i < m_nodes.Length; i++)
        {
            m_nodes[i].ShowInfosIcon(true);
        }
        m_detailsBox.Init(node);
    }

    /// <summary>
    /// Centers the next node in the view. The normalized position is (node y + half node height -
    /// half view height) divided by (content height - view height), clamped to 0..1. For example,
    /// (280 + 100 - 300) / (1060 - 600) ≈ 0.17.
    /// </summary>
    private void ScrollToNextUpgradeNode()
    {
        if (m_nextUpgradeNode == null)
        {
            return;
        }

        RectTransform rtNode = m_nextUpgradeNode.GetComponent<RectTransform>();
        float fSrHeight = m_srList.GetComponent<RectTransform>().rect.height;
        float fEndPos = rtNode.anchoredPosition.y + rtNode.sizeDelta.y * 0.5f - fSrHeight * 0.5f;
        m_srList.verticalNormalizedPosition = Mathf.Clamp01(fEndPos / (m_srList.content.rect.height - fSrHeight));
    }

    /// <summary>
    /// Animated version of the same target. The duration is the larger of 0.5s and the distance
    /// divided by 0.8 per second; a distance of 0.6 takes 0.75s. The eased curve is built for that
    /// duration and evaluated with the elapsed time.
    /// </summary>
    private IEnumerator ScrollToNextUpgradeNodeRoutine()
    {
        if (m_nextUpgradeNode == null)
        {
            yield break;
        }
        RectTransform rtNode = m_nextUpgradeNode.GetComponent<RectTransform>();
        float fSrHeight = m_srList.GetComponent<RectTransform>().rect.height;
        
        float fStartPos = m_srList.verticalNormalizedPosition;
        float fEndPos = rtNode.anchoredPosition.y + rtNode.sizeDelta.y * 0.5f - fSrHeight * 0.5f;
        fEndPos = Mathf.Clamp01(fEndPos / (m_srList.content.rect.height - fSrHeight));
        float fSpeed = 0.8f; // In position / second
        float fDelta = fEndPos - fStartPos;

        float fStartTime = Time.time;
        float fDuration = Mathf.Max(0.5f, Mathf.Abs(fDelta) / fSpeed);
        AnimationCurve animCurve = lwAnimationCurveDatabase.GetNewAnimationInstance(lwAnimationCurveDatabase.AnimationCurveEnum.easeInOutSine, false, fDuration, 1f);
        while (Time.time < fStartTime + fDuration)
        {
            m_srList.verticalNormalizedPosition = fStartPos + fDelta * animCurve.Evaluate(Time.time - fStartTime);
            yield return null;
        }
        // Sets the exact target, because the loop can exit before the curve reaches its end.
        m_srList.verticalNormalizedPosition = fEndPos;
    }

    /// <summary>
    /// Checks once per frame until no tooltip is open, then runs the callback.
    /// </summary>
    private IEnumerator WaitTooltipClosedRoutine(System.Action cbk)
    {
        while (GameSingleton.instance.GetCurrentTooltip() != null)
        {
            yield return null;
        }
        cbk();
    }
}
