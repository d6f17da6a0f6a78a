using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ClueView : BaseView<ClueModel>
{
    public enum ClueState
    {
        Normal,         // visible text
        ClueDone,       // faded text
        LineDone,       // no text & no separator
    }

    public delegate void OnClueDone();

    [SerializeField] RectTransform          m_rootRect;
    [SerializeField] TextMeshProUGUI        m_text;
    [SerializeField] TextMeshProUGUI        m_textHidden;
    [SerializeField] Image                  m_imgSeparatorRow;
    [SerializeField] Image                  m_imgSeparatorCol;
    [SerializeField] Animator               m_animator;
    [SerializeField] GameObject             m_hiddenClueRevealedPrefab;
    [SerializeField] float                  m_fTextSizeMin = 50;
    [SerializeField] float                  m_fTextSizeMax = 60;
    [SerializeField] Vector2                m_v2OffsetRow = new Vector2(-5f, -4f);
    [SerializeField] Vector2                m_v2OffsetCol = new Vector2(5f, 4f);
    [SerializeField] float                  m_fAlphaClueDone = 0.5f;
    [SerializeField] bool                   m_changeTextColorDependingOnBackground = false;

    ClueState               m_currentState;
    bool                    m_bClueHidden;
    bool                    m_bIsInHighlight;
    bool                    m_bHasHighlightChanged;

    OnClueDone              m_onClueDoneCallback;

    public OnClueDone onClueDone { get { return m_onClueDoneCallback; } set { m_onClueDoneCallback = value; } }
    public Rect hiddenMarkRect { 
        get {
            var localPos    = GetComponent<RectTransform>().rect;
            localPos.position = localPos.position + (Vector2)transform.position;
            return localPos; } }
    
    public bool shouldHide { get { return m_bClueHidden && m_currentState == ClueState.Normal; } }

    public ClueState clueState { get { return m_currentState; } }

    public void Init(Vector3 vPos, Transform parent, Vector2 vRectSize, ClueModel model, Color color, float fTextSizeRatio, bool bIsInRow, bool bShowSeparator)
    {
        SetModel(model);

        lwTools.SetParent(transform, parent, vPos, Vector3.one);

#if UNITY_IOS || UNITY_ANDROID
        const float rectSizeRatio   = 1.0f;
#else
        const float rectSizeRatio   = 0.9999f;
#endif

        m_rootRect.sizeDelta        = vRectSize * rectSizeRatio;

        m_text.text                 = model.nValue.ToString();
        m_text.gameObject.SetActive(!model.isHidden);
        m_textHidden.gameObject.SetActive(model.isHidden);

        m_text.fontSize             = Mathf.Lerp(m_fTextSizeMin, m_fTextSizeMax, fTextSizeRatio);
        m_text.alignment            = (bIsInRow ? TextAlignmentOptions.Right : TextAlignmentOptions.Bottom);

        // fontsyze and alignment is based on m_text
        m_textHidden.fontSize       = m_text.fontSize;
        m_textHidden.alignment      = (bIsInRow ? TextAlignmentOptions.Right : TextAlignmentOptions.Bottom);

        if (bIsInRow)
        {
            m_text.rectTransform.anchoredPosition   = new Vector2(m_v2OffsetRow.x, m_v2OffsetRow.y);
            m_textHidden.rectTransform.anchoredPosition = new Vector2(m_v2OffsetRow.x, m_v2OffsetRow.y);
        }
        else
        {
            m_text.rectTransform.anchoredPosition   = new Vector2(m_v2OffsetCol.x, m_v2OffsetCol.y);
            m_textHidden.rectTransform.anchoredPosition = new Vector2(m_v2OffsetCol.x, m_v2OffsetCol.y);
        }

        m_imgSeparatorRow.gameObject.SetActive(bShowSeparator && bIsInRow);
        m_imgSeparatorCol.gameObject.SetActive(bShowSeparator && !bIsInRow);

        if (m_changeTextColorDependingOnBackground)
        {
            m_text.color         = SelreniaTools.GetTextColorFromBkgColor(color);
            m_textHidden.color   = Color.white;
        }
        
        m_currentState          = ClueState.Normal;
        m_bClueHidden           = model.isHidden;

        SetHintState((model.isFinish) ? ClueState.ClueDone : ClueState.Normal, true);

        gameObject.transform.localScale = Vector3.one;

        m_text.fontSize         = Mathf.Clamp(m_text.fontSize, m_fTextSizeMin, m_fTextSizeMax);
        m_textHidden.fontSize   = m_text.fontSize;
    }

    public void ChangeColor(Color color)
    {
        if (m_changeTextColorDependingOnBackground)
        {
            m_text.color         = SelreniaTools.GetTextColorFromBkgColor(color);
            m_textHidden.color   = SelreniaTools.GetTextColorFromBkgColor(color);
        }
    }

    public bool SetHintState(ClueState state, bool bInit = false)
    {
        bool bDidFirstClueDone = false;

        if (state != m_currentState)
        {
            bDidFirstClueDone = m_currentState == ClueState.Normal;

            m_currentState  = state;
            float alpha     = 1.0f;

            switch (state)
            {
                case ClueState.Normal:
                    alpha   = 1.0f;
                    break;

                case ClueState.ClueDone:
                    alpha   = m_fAlphaClueDone;
                    
                    if (m_bClueHidden)
                    {
                        m_textHidden.gameObject.SetActive(false);
                        m_text.gameObject.SetActive(true);

                        if (!bInit)
                        {
                            // prefab for revealed version of clue
                            var revealedClue    = GameObject.Instantiate(m_hiddenClueRevealedPrefab);
                            revealedClue.transform.SetParent(transform, false);
                            
                            // notify controller
                            if (m_onClueDoneCallback != null)
                            {
                                m_onClueDoneCallback.Invoke();
                            }
                        }
                    }

                    break;

                case ClueState.LineDone:
                    alpha   = 0.0f;

                    m_imgSeparatorCol.gameObject.SetActive(false);
                    m_imgSeparatorRow.gameObject.SetActive(false);
                    break;
            }

            var color   = m_text.color;
            color.a     = alpha;
            m_text.color = color;
        }

        return bDidFirstClueDone;
    }

    public void HighlightHint(bool bHighlight)
    {
        if (m_bIsInHighlight != bHighlight)
        {
            m_bHasHighlightChanged  = true;
            m_bIsInHighlight        = bHighlight;
        }
    }

    public void PrepareToBePooled()
    {
        SetHintState(ClueState.Normal);

        if (m_animator != null)
        {
            m_animator.Play("ClueNormal");
        }
    }

    public void Update()
    {
        if (m_bHasHighlightChanged)
        {
            m_animator.Play(m_bIsInHighlight ? "ClueHighlight" : "ClueNormal");
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        m_rootRect          = null;
        m_text              = null;
        m_imgSeparatorCol   = null;
        m_imgSeparatorRow   = null;
        m_animator          = null;
    }
}
