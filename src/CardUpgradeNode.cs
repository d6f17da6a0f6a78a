/*
 * Shows one level of a card's upgrade track as an icon with a title, a tooltip description and an
 * optional value label. Init stores the card model, level and click callback and derives the
 * unlocked, upgradable and upgraded flags from the model's current level. It then compares this
 * level with the previous one to decide which kind of change it displays. The flags drive both the
 * Animator booleans and which of three icon variants is shown. Awake has to run before Init,
 * because Init ends in RefreshAnimator, which uses the Animator fetched in Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class CardUpgradeNode : MonoBehaviour
{
    /// <summary>
    /// Every sprite array is indexed by GetSpriteIndex, so each needs at least three entries: 0 for
    /// the plain state, 1 for upgradable and 2 for upgraded.
    /// </summary>
    [Header("Project references"),SerializeField]
    Sprite[] m_pointSprites = null;
    [SerializeField]
    Sprite[] m_speed1Sprites = null;
    [SerializeField]
    Sprite[] m_speed2Sprites = null;
    [SerializeField]
    Sprite[] m_extraPowerSprites = null;
    [SerializeField]
    Sprite[] m_revealRowSprites = null;
    [SerializeField]
    Sprite[] m_revealColSprites = null;
    [SerializeField]
    Sprite[] m_revealDiagSprites = null;
    [SerializeField]
    Sprite[] m_revealCrossASprites = null;
    [SerializeField]
    Sprite[] m_revealCrossBSprites = null;
    [SerializeField]
    Sprite[] m_revealRandomSprites = null;
    [SerializeField]
    Sprite[] m_shieldSprites = null;

    [Header("Prefab references"), SerializeField]
    Image m_imgIcon = null;
    [SerializeField]
    Image m_imgInfos = null;
    [SerializeField]
    TextMeshProUGUI m_txtPowerValue = null;
    [SerializeField]
    TextMeshProUGUI m_txtLevel = null;
    [SerializeField]
    TextMeshProUGUI m_txtTitle = null;

    /// <summary>
    /// These are language keys passed to the language manager's GetString; the resolved text may
    /// contain %VALUE% or numbered %VALUE1%, %VALUE2% placeholders, which the Init*Node methods
    /// replace.
    /// </summary>
    [Header("Localization"),SerializeField]
    string m_titleCardUpgradePoints = "";
    [SerializeField]
    string m_tooltipCardUpgradePoints = "";
    [SerializeField]
    string m_titleCardUpgradeSpeed = "";
    [SerializeField]
    string m_tooltipCardUpgradeSpeed = "";
    [SerializeField]
    string m_titleCardUpgradeExtraPower = "";
    [SerializeField]
    string m_tooltipCardUpgradeExtraPower = "";
    /// <summary>
    /// Looked up by the reveal direction of the level's power, like the text positions below.
    /// </summary>
    [SerializeField]
    RevealDescriptionArray m_revealTitles = new RevealDescriptionArray();
    [SerializeField]
    RevealDescriptionArray m_revealDescriptions = new RevealDescriptionArray();
    [SerializeField]
    string m_shieldTitle = "";
    [SerializeField]
    string m_shieldDescription = "";

    [Header("Misc"), SerializeField]
    TextPosPerRevealPowerArray m_vRevealTextValuePositions = new TextPosPerRevealPowerArray();
    [SerializeField]
    Vector2 m_vShieldTextValuePosition = new Vector2();
    Animator m_animator = null;
    System.Action<CardUpgradeNode> m_cbkClick = null;

    public CardUpgradeNode()
    {
    }

    CardModel m_cardModel = null;
    int m_nLevel = 0;
    bool m_bUnlocked = false;
    bool m_bUpgradable = false;
    bool m_bUpgraded = false;
    /// <summary>
    /// Set by whichever Init*Node method InitType picks, and read through sDescription.
    /// </summary>
    string m_sDescription;


    public int nLevel
    {
        get { return m_nLevel; }
    }
    public bool bUpgraded
    {
        get { return m_bUpgraded; }
    }
    public bool bUpgradable
    {
        get { return m_bUpgradable; }
    }
    public string sTitle
    {
        // Returns the resolved title currently shown, not a language key.
        get { return m_txtTitle.text; }
    }
    public string sDescription
    {
        get { return m_sDescription; }
    }
    public RectTransform rtNode
    {
        get { return m_imgIcon.rectTransform; }
    }
    /// <summary>
    /// Used by the view to size the links between nodes: a link spans the node spacing minus this
    /// diameter.
    /// </summary>
    public float fCircleDiameter
    {
        get { return 145f; }
    }
    [System.Serializable]
    class TextPosPerRevealPowerArray : lwEnumArray<PowerUpRevealParameters.Direction, Vector2> { }
    [System.Serializable]
    class RevealDescriptionArray : lwEnumArray<PowerUpRevealParameters.Direction, string> { }

    /// <summary>
    /// Returns true only for the node that is exactly one level above the model's level. For
    /// example, with the model at level 2, only the node with nLevel 3 returns true. RefreshState
    /// must run before InitType, because the sprite choice reads the flags.
    /// </summary>
    public bool Init(CardModel cardModel, int nLevel, System.Action<CardUpgradeNode> cbkClick)
    {
        name = "Node" + (nLevel + 1);
        m_cbkClick = cbkClick;

        m_cardModel = cardModel;
        m_nLevel = nLevel;

        RefreshState();

        m_txtLevel.text = "LVL " + (nLevel + 1);
        InitType();

        RefreshAnimator();

        return m_nLevel - 1 == m_cardModel.nLevel;
    }

    /// <summary>
    /// Recomputes the flags from the model. A node is unlocked once the model reaches the level
    /// just below it. It is upgradable only if it is above level 0, is the next level and the model
    /// has enough occurrences. It is upgraded once the model's level is at least its own.
    /// </summary>
    public void RefreshState()
    {
        m_bUnlocked = m_cardModel.nLevel >= m_nLevel - 1;
        m_bUpgradable = m_nLevel > 0 && m_nLevel - 1 == m_cardModel.nLevel && m_cardModel.HasEnoughOccurrencesToLevelUp();
        m_bUpgraded = m_nLevel <= m_cardModel.nLevel;
    }

    public void ShowInfosIcon(bool bShow)
    {
        m_imgInfos.gameObject.SetActive(bShow);
    }

    /// <summary>
    /// Passes this node to the callback given to Init; the view passes its ShowNodeDetails here.
    /// </summary>
    public void OnClick()
    {
        m_cbkClick(this);
    }

    public void TriggerAnimUpgraded()
    {
        m_animator.SetBool("BtnUpgrade", true);
    }
    /// <summary>
    /// Sets the animator into its ready state directly, without changing the stored flags.
    /// </summary>
    public void TriggerAnimReady()
    {
        m_animator.SetBool("Unlocked", true);
        m_animator.SetBool("UnlockReady", true);
    }
    /// <summary>
    /// Runs Init again with the stored values, which refreshes the flags, the displayed type and
    /// the animator; the next-node result is discarded.
    /// </summary>
    public void OnChangeState()
    {
        Init(m_cardModel, m_nLevel, m_cbkClick);
    }


    void Awake()
    {
        m_animator = GetComponent<Animator>();
    }
    /// <summary>
    /// Applies the stored flags again, because by default an Animator does not keep its parameter
    /// values across being disabled.
    /// </summary>
    void OnEnable()
    {
        RefreshAnimator();
    }

    void RefreshAnimator()
    {
        m_animator.SetBool("Unlocked", m_bUnlocked);
        m_animator.SetBool("Upgradable", m_bUpgradable);
        m_animator.SetBool("Upgraded", m_bUpgraded);
    }

    /// <summary>
    /// Level 0 always shows its power. For other levels, the first difference from the previous
    /// level decides the type, checked in this order: score-point cells, then power pace, then
    /// power count. If nothing differs, the level's power is shown. So points going from [1,2] to
    /// [1,3] make this a bonus-points node even if the pace also changes.
    /// </summary>
    void InitType()
    {
        if (m_nLevel == 0)
        {
            InitChangePowerNode();
            return;
        }
        // Check bonus points first
        int[] prevPoints = m_cardModel.GetLevelScorePointsCellPoints(m_nLevel - 1);
        int[] nextPoints = m_cardModel.GetLevelScorePointsCellPoints(m_nLevel);
        // Only compares the entries both arrays have; a change in length alone does not count as a
        // points change.
        for (int i = 0; i < Mathf.Min(prevPoints.Length, nextPoints.Length); i++)
        {
            if (prevPoints[i] != nextPoints[i])
            {
                InitBonusPointsNode(nextPoints);
                return; // Exit
            }
        }

        int levelPace = m_cardModel.GetLevelPowerPace(m_nLevel - 1);
        int levelNextPace = m_cardModel.GetLevelPowerPace(m_nLevel);
        if (levelPace != levelNextPace)
        {
            InitPowerSpeedNode();
            return;
        }

        int lastExtraPowerCount = m_cardModel.GetLevelPowerCount(m_nLevel - 1);
        int currentExtraPowerCount = m_cardModel.GetLevelPowerCount(m_nLevel);
        if (lastExtraPowerCount != currentExtraPowerCount)
        {
            InitExtraPowerNode();
            return;
        }

        InitChangePowerNode();
    }

    /// <summary>
    /// Fills %VALUE1%, %VALUE2%, ... with the next level's points in order; for example, [1,3] puts
    /// 1 in %VALUE1% and 3 in %VALUE2%.
    /// </summary>
    void InitBonusPointsNode(int[] nNextPoints)
    {
        lwLanguageManager lang = lwSingletonMonoBehaviour<GameSingleton>.instance.langManager;
        m_txtPowerValue.gameObject.SetActive(false);
        m_imgIcon.sprite = m_pointSprites[GetSpriteIndex()];
        m_imgIcon.SetNativeSize();
        m_txtTitle.text = lang.GetString(m_titleCardUpgradePoints);
        m_sDescription = lang.GetString(m_tooltipCardUpgradePoints);
        for (int i = 0; i < nNextPoints.Length; i++)
        {
            m_sDescription = m_sDescription.Replace("%VALUE" + (i + 1) + "%", nNextPoints[i].ToString());
        }
    }

    void InitPowerSpeedNode()
    {
        lwLanguageManager lang = lwSingletonMonoBehaviour<GameSingleton>.instance.langManager;
        m_txtPowerValue.gameObject.SetActive(false);
        int pace = m_cardModel.GetLevelPowerPace(m_nLevel);
        // InverseLerp maps a pace of 12 to 0 and 8 to 1, clamping outside that range. After
        // doubling, rounding and subtracting 1, pace 12 gives -1, 10 gives 0 and 8 gives 1. Only
        // the result 0 uses the first speed sprites.
        float fInverseLerp = Mathf.InverseLerp(12, 8, pace);
        int value = Mathf.RoundToInt(fInverseLerp * 2f) - 1;
        Sprite[] sprites = value == 0 ? m_speed1Sprites : m_speed2Sprites;
        m_imgIcon.sprite = sprites[GetSpriteIndex()];
        m_imgIcon.SetNativeSize();
        m_txtTitle.text = lang.GetString(m_titleCardUpgradeSpeed).Replace("%VALUE%", pace.ToString());
        m_sDescription = lang.GetString(m_tooltipCardUpgradeSpeed).Replace("%VALUE%", pace.ToString());
    }

    void InitExtraPowerNode()
    {
        lwLanguageManager lang = lwSingletonMonoBehaviour<GameSingleton>.instance.langManager;
        m_txtPowerValue.gameObject.SetActive(false);
        m_imgIcon.sprite = m_extraPowerSprites[GetSpriteIndex()];
        m_imgIcon.SetNativeSize();
        m_txtTitle.text = lang.GetString(m_titleCardUpgradeExtraPower);
        m_sDescription = lang.GetString(m_tooltipCardUpgradeExtraPower);
    }

    void InitChangePowerNode()
    {
        lwLanguageManager lang = lwSingletonMonoBehaviour<GameSingleton>.instance.langManager;
        m_txtPowerValue.gameObject.SetActive(true);
        // Only the level's first power slot (index 0) is read.
        GameEnums.Power eCurrentPowerUpType = m_cardModel.GetLevelPowerType(m_nLevel, 0);
        Sprite[] sprites = null;
        int value = 0;
        string sTitle = string.Empty;
        string sDescription = string.Empty;
        switch (eCurrentPowerUpType)
        {
            case GameEnums.Power.Reveal:
                PowerUpRevealParameters RevealParameters = m_cardModel.GetLevelPowerParameters<PowerUpRevealParameters>(m_nLevel, 0);
                value = RevealParameters.GetCellCount();
                sTitle = m_revealTitles[RevealParameters.eDirection];
                sDescription = m_revealDescriptions[RevealParameters.eDirection];
                switch (RevealParameters.eDirection)
                {
                    case PowerUpRevealParameters.Direction.Row:
                        sprites = m_revealRowSprites;
                        break;
                    case PowerUpRevealParameters.Direction.Col:
                        sprites = m_revealColSprites;
                        break;
                    case PowerUpRevealParameters.Direction.CrossA:
                        sprites = m_revealCrossASprites;
                        break;
                    case PowerUpRevealParameters.Direction.CrossB:
                        sprites = m_revealCrossBSprites;
                        break;
                    case PowerUpRevealParameters.Direction.DiagA:
                    // Both diagonal directions share one sprite set.
                    case PowerUpRevealParameters.Direction.DiagB:
                        sprites = m_revealDiagSprites;
                        break;
                    case PowerUpRevealParameters.Direction.Random:
                        sprites = m_revealRandomSprites;
                        break;
                }
                // Reveal powers show a 36pt purple value placed per direction; shields use a
                // single position with a 48pt white value.
                m_txtPowerValue.rectTransform.anchoredPosition = m_vRevealTextValuePositions[RevealParameters.eDirection];
                m_txtPowerValue.fontSize = 36f;
                m_txtPowerValue.color = new Color(0.4f, 0.15f, 0.62f);
                break;
            case GameEnums.Power.Shield:
                PowerUpShieldParameters ShieldParameters = m_cardModel.GetLevelPowerParameters<PowerUpShieldParameters>(m_nLevel, 0);
                // For a shield, the displayed value is the error count from its parameters.
                value = ShieldParameters.errorCount;
                sprites = m_shieldSprites;
                m_txtPowerValue.rectTransform.anchoredPosition = m_vShieldTextValuePosition;
                m_txtPowerValue.fontSize = 48f;
                m_txtPowerValue.color = Color.white;
                sTitle = m_shieldTitle;
                sDescription = m_shieldDescription;
                break;
        }
        m_txtPowerValue.text = value.ToString();
        m_imgIcon.sprite = sprites[GetSpriteIndex()];
        m_imgIcon.SetNativeSize();
        // The keys chosen in the switch are resolved here, and the same value is put into both the
        // title and the description.
        m_txtTitle.text = lang.GetString(sTitle).Replace("%VALUE%", value.ToString());
        m_sDescription = lang.GetString(sDescription).Replace("%VALUE%", value.ToString());
    }

    /// <summary>
    /// Upgraded takes priority over upgradable: 2 if upgraded, 1 if upgradable, otherwise 0.
    /// </summary>
    int GetSpriteIndex()
    {
        return m_bUpgraded ? 2 : m_bUpgradable ? 1 : 0;
    }
}
