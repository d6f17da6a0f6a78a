/*
 * Fills a card details panel from a CardModel: a background sprite chosen by quality, the card
 * grid, the difficulty text, the level, the score, the per-cell point values and a localized score
 * tooltip. Awake creates the grid view, so Init has to run after Awake. Init also stores the model
 * that OnLevelUpAnimComplete and the refresh helpers read later.
 */
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class CardInfosView : MonoBehaviour
{    
  //=====================================
  // Attributes and types
  //=====================================
  [Header("Project refs")]
    [SerializeField] private CardView.SpritePerQualityArray m_qualityLevelSpriteArray;

  [Header("Prefab refs")]
    [SerializeField] public RectTransform m_rtPowersRoot;
    [SerializeField] public RectTransform m_rtBricksRoot;
    [SerializeField] private Image m_imgCardBkg;
    [SerializeField] private TextMeshProUGUI m_txtCardLevel;
    [SerializeField] private RectTransform m_rtGrid;
    [SerializeField] private TextMeshProUGUI m_txtDifficulty;
    [SerializeField] private TextMeshProUGUI m_txtScoreValue;
    [SerializeField] private TextMeshProUGUI[] m_txtPointCellValues;

  [Header("Localization")]
    [SerializeField] private string m_tooltipScoreMessage;

    private CardModel m_cardModel;
    private CardGridView m_gridView;

  //=====================================
  // Methods
  //=====================================
  public void Init(CardModel cardModel)
  {
    m_cardModel = cardModel;    
    
    int nCardQuality = (int)m_cardModel.eQuality;    
    // The quality enum value indexes the sprite array directly, so the array needs one entry per
    // quality, in enum order.
    m_imgCardBkg.sprite = m_qualityLevelSpriteArray[nCardQuality];    
    
    m_gridView.Init(m_cardModel, true, 316f);    
    m_txtDifficulty.text = GameSingleton.instance.langManager.GetString(m_cardModel.sDifficultyTextId);
    // nLevel is zero-based but shown one-based, so nLevel 0 displays "1".
    m_txtCardLevel.text = (m_cardModel.nLevel + 1).ToString();
    m_txtScoreValue.text = m_cardModel.GetCurrentCellPoints(0).ToString();

    RefreshScoreTooltip();        
    RefreshPointCells();
  }
  public void OnLevelUpAnimComplete()
  {
    // Re-reads the model level once the level-up animation reports completion.
    m_txtCardLevel.text = (m_cardModel.nLevel + 1).ToString();
  }
  private void Awake()
  {
    m_gridView = CardGridView.Create(m_rtGrid, 1f);
  }
  private void RefreshPointCells()
  {
    int[] points = m_cardModel.GetCurrentScorePointsCellPoints(0);    

    // Only as many labels as both arrays allow are written. With 4 labels and 3 point values,
    // labels 0 to 2 are updated and label 3 keeps its old text.
    for (int i = 0; i < Mathf.Min(m_txtPointCellValues.Length, points.Length); ++i)
      m_txtPointCellValues[i].text = points[i].ToString();
  }
  private void RefreshScoreTooltip()
  {
    // The tooltip is looked up on the parent of the score text; if that parent has none, the
    // tooltip is left unchanged.
    var tooltippableRectComp = m_txtScoreValue.transform.parent.GetComponent<TooltippableRect>();

    if (tooltippableRectComp != null)
    {
      // %COUNT% becomes the same cell-0 points shown in the score text.
      tooltippableRectComp.ForceDescription(GameSingleton.instance.langManager.GetString(m_tooltipScoreMessage).Replace("%COUNT%", m_cardModel.GetCurrentCellPoints(0).ToString()));
    }
  }
}
