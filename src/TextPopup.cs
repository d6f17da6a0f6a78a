/*
 * Shows a tutorial or error text popup. TextPopData reads position, size, text id, delay, arrow
 * and button options from XML and resolves the text, filling placeholders from the error manager's
 * last matching error data. SetEnableAndData records an owner id, shows the popup at once or after
 * a delay through AppearCoroutine, and sets its position, size and arrows. Close hides it only for
 * that owner, or when there is no owner. Hiding uses the canvas group's alpha and raycast
 * blocking, so the GameObject stays active.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TextPopup : MonoBehaviour {
    /// <summary>
    /// Count works as a sentinel; the other values index m_goPopupTypeArray and the arrow arrays.
    /// </summary>
    public enum PopupType {
        Classic = 0,
        TutoBasic = 1,
        TutoCongrats = 2,
        Count = 3
    }

    public delegate void OnCloseBtnDlg();

    public class TextPopData {
        public Vector2 vPos;
        public Vector2 vSize;
        public string sTxtId;
        public float fDelayTime;
        /// <summary>
        /// A negative value hides the arrow.
        /// </summary>
        public float fArrowPosPercent = -1;
        public bool bArrowOnTop;
        public bool bCloseButton;
        public bool bDontClose;
        public string sForcedText = string.Empty;
        /// <summary>
        /// Count means no error-specific placeholders are filled in.
        /// </summary>
        public GameEnums.ErrorType eErrorType = GameEnums.ErrorType.Count;

        public TextPopData(lwXmlReader reader) {
            vSize = SelreniaTools.ReadVector2InXml(reader, "Size");
            vPos = SelreniaTools.ReadVector2InXml(reader, "Position");
            string se = reader.GetAttribute("TxtId");
            sTxtId = !string.IsNullOrEmpty(se) ? (se) : (string.Empty);
            fDelayTime = reader.GetAttributeFloat("DelayTime", 0);
            fArrowPosPercent = reader.GetAttributeFloat("ArrowPosPercent", -1);
            bArrowOnTop = reader.GetAttributeBool("ArrowOnTop", false);
            bCloseButton = reader.GetAttributeBool("CloseButton", false);
            bDontClose = reader.GetAttributeBool("DontClose", false);
            eErrorType = reader.GetAttributeEnum<GameEnums.ErrorType>("ErrorType", GameEnums.ErrorType.Count);
            sForcedText = string.Empty;
        }

        public bool HasText() {
            if (!string.IsNullOrEmpty(sForcedText)) {
                return true;
            } else if (!string.IsNullOrEmpty(sTxtId)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Forced text wins, then an empty string if there is no id, then the localized string with
        /// placeholders filled. Example for TooBigBlock with nClueMax 4: %MAX_CLUE_SIZE% becomes 4
        /// and %MAX_CLUE_SIZE_PLUS_ONE% becomes 5. The first token does not match inside the
        /// second, because its closing % differs from the second's _.
        /// </summary>
        public string GetText() {
            if (!string.IsNullOrEmpty(sForcedText)) {
                return sForcedText;
            } else if (string.IsNullOrEmpty(sTxtId)) {
                return string.Empty;
            }

            GameSingleton game = lwSingletonMonoBehaviour<GameSingleton>.instance;
            string sText = game.langManager.GetString(sTxtId);
            if (eErrorType != GameEnums.ErrorType.Count) {
                ErrorManager errorManager = game.errorManager;

                switch (eErrorType) {
                    case GameEnums.ErrorType.WrongPos1Clue:
                        ErrorDataTools.WrongPos1ClueErrorData wp1cErr = errorManager.lastWrongPos1ClueErrorData;
                        sText = sText.Replace("%CLUE_SIZE%", wp1cErr.nClue.ToString());
                        break;
                    case GameEnums.ErrorType.SevPos1Clue:
                        ErrorDataTools.SevPos1ClueErrorData sp1cErr = errorManager.lastSevPos1ClueErrorData;
                        sText = sText.Replace("%CLUE_SIZE%", sp1cErr.nClue.ToString());
                        break;
                    case GameEnums.ErrorType.ExtremGrayedClue:
                        ErrorDataTools.ExtremGrayedClueErrorData egcErr = errorManager.lastExtremGrayedClueErrorData;
                        // When this is not the first grayed clue, the string is loaded again from
                        // the id with "First" replaced by "Last".
                        if (!egcErr.bFirst) {
                            sText = game.langManager.GetString(sTxtId.Replace("First", "Last"));
                        }
                        break;
                    case GameEnums.ErrorType.TooBigBlock:
                        ErrorDataTools.TooBigBlockErrorData tbbErr = errorManager.lastTooBigBlockErrorData;
                        sText = sText.Replace("%MAX_CLUE_SIZE%", tbbErr.nClueMax.ToString());
                        sText = sText.Replace("%MAX_CLUE_SIZE_PLUS_ONE%", (tbbErr.nClueMax + 1).ToString());
                        break;
                    case GameEnums.ErrorType.TooFar:
                        ErrorDataTools.TooFarErrorData tfErr = errorManager.lastTooFarErrorData;
                        sText = sText.Replace("%CLUE_SIZE%", tfErr.nClue.ToString());
                        break;
                    case GameEnums.ErrorType.Delta02c:
                        ErrorDataTools.DeltaZeroErrorData deltaErr = errorManager.lastDeltaZeroErrorData;
                        // Example: nSeqStart 2, nErrorId 5, nSeqEnd 9 give clue sizes 3 and 4.
                        sText = sText.Replace("%CLUE_1_SIZE%", (deltaErr.nErrorId - deltaErr.nSeqStart).ToString());
                        sText = sText.Replace("%CLUE_2_SIZE%", (deltaErr.nSeqEnd - deltaErr.nErrorId).ToString());
                        break;
                    case GameEnums.ErrorType.RandomWithSolution:
                        // The session counter cycles through three default strings: 1→1, 2→2, 3→3,
                        // 4→1. A counter of 0 gives -1 % 3 = -1, so the index is 0.
                        int nCounter = errorManager.GetSessionCounterType(GameEnums.ErrorType.RandomWithSolution) - 1;
                        int nIndex = (nCounter % 3) + 1;
                        sText = game.langManager.GetString("str_dem_Default_" + nIndex);
                        break;
                }
            }

            return sText;
        }

        public void SetTextId(string _sTxtId) {
            sTxtId = _sTxtId;
        }

        public void SetText(string _sTxt) {
            sForcedText = _sTxt;
        }
    }

    public TextMeshProUGUI m_text;
    public TextMeshProUGUI m_textFTUE;
    public RectTransform m_rectTransform;
    public CanvasGroup m_canvasGroup;
    public Button m_closeButton;
    public GameObject[] m_goPopupTypeArray;
    public GameObject[] m_goArrowTypeArray;
    public GameObject[] m_goArrowTopTypeArray;

    private Coroutine m_appearRoutine;
    /// <summary>
    /// Empty means any caller may close the popup.
    /// </summary>
    private string m_sOwnerId = string.Empty;
    private OnCloseBtnDlg m_onCloseDlg;
    private PopupType m_eType;

    /// <summary>
    /// The variant object for eType is shown only when enabling, and m_eType is updated only then,
    /// so arrows keep the last shown type. blocksRaycasts is updated only when the alpha actually
    /// changes. The text is written even when disabling, so Close blanks it.
    /// </summary>
    public void SetEnable(bool bEnable, string sTxt = "", bool bCloseBtn = false, PopupType eType = PopupType.Classic) {
        StopAppearCoroutine();
        if (!gameObject.activeSelf) {
            gameObject.SetActive(true);
        }
        if (m_closeButton.gameObject.activeSelf != bCloseBtn) {
            m_closeButton.gameObject.SetActive(bCloseBtn);
        }
        float fAlpha = bEnable ? 1f : 0f;
        if (m_canvasGroup.alpha != fAlpha) {
            m_canvasGroup.alpha = fAlpha;
            m_canvasGroup.blocksRaycasts = bEnable;
        }
        if (bEnable) {
            m_eType = eType;
        }
        // The loop bound is fixed at 3, so m_goPopupTypeArray must hold at least three entries.
        for (int i = 0; i < 3; ++i) {
            if (m_goPopupTypeArray[i] != null) {
                m_goPopupTypeArray[i].SetActive(bEnable && (int)eType == i);
            }
        }
        if (m_text.text != sTxt) {
            m_text.text = sTxt;
        }
        if (m_textFTUE.text != sTxt) {
            m_textFTUE.text = sTxt;
        }
    }

    /// <summary>
    /// Returns false and leaves the popup untouched when another owner holds it.
    /// </summary>
    public bool Close(string sId) {
        if (sId == m_sOwnerId || m_sOwnerId == string.Empty) {
            SetEnable(false);
            m_sOwnerId = string.Empty;
            return true;
        }
        return false;
    }

    public void SetEnableAndData(string sId, TextPopData data, PopupType eType = PopupType.Classic) {
        m_sOwnerId = sId;
        float fDelay = data.fDelayTime;
        // With a delay, the popup is hidden first so the previous content does not stay visible
        // while it waits.
        if (fDelay > 0) {
            SetEnable(false);
        }

        // Set before the arrows are placed, because InternalSetArrowPosPercent picks the arrow by
        // this type.
        m_eType = eType;
        SetEnableWithDelay(true, data.GetText(), fDelay, data.bCloseButton, eType);
        SetPosition(data.vPos);
        SetSize(data.vSize);
        SetArrowPosPercent(data.fArrowPosPercent, data.bArrowOnTop);
    }

    public void SetPosition(Vector2 vPos) {
        m_rectTransform.anchoredPosition = vPos;
    }

    public void SetSize(Vector2 vSize) {
        m_rectTransform.sizeDelta = vSize;
    }

    /// <summary>
    /// Places the arrow on the requested side and hides the one on the opposite side.
    /// </summary>
    public void SetArrowPosPercent(float fPercent, bool bOnTop) {
        InternalSetArrowPosPercent(fPercent, bOnTop);
        InternalSetArrowPosPercent(-1, !bOnTop);
    }

    public void SetCloseBtnDlg(OnCloseBtnDlg dlg) {
        m_onCloseDlg = dlg;
    }

    // From inspector
    public void OnCloseButtonPush() {
        if (m_onCloseDlg != null) {
            m_onCloseDlg();
        }
    }

    /// <summary>
    /// The arrow x is the popup's local x plus a lerp across its width, and Mathf.Lerp clamps the
    /// percent to 0..1. Example: width 400, percent 0.25 and popup x 10 give 10 + (-100) = -90.
    /// </summary>
    private void InternalSetArrowPosPercent(float fPercent, bool bOnTop) {
        GameObject[] goTypeArray = bOnTop ? m_goArrowTopTypeArray : m_goArrowTypeArray;
        GameObject go = goTypeArray[(int)m_eType];
        if (go != null) {
            if (fPercent >= 0) {
                go.SetActive(true);
                Vector3 v = go.transform.localPosition;
                float fSizeX = m_rectTransform.sizeDelta.x;
                v.x = m_rectTransform.localPosition.x + Mathf.Lerp(-fSizeX * 0.5f, fSizeX * 0.5f, fPercent);
                go.transform.localPosition = v;
            } else {
                go.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Returns early when the same non-empty text is already shown, so the close button and type
    /// are not updated in that case. An inactive object is activated at alpha 0, so it stays
    /// invisible until SetEnable runs; any pending appearance is replaced.
    /// </summary>
    private void SetEnableWithDelay(bool bEnable, string sTxt = "", float fDuration = 0.5f, bool bCloseBtn = false, PopupType eType = PopupType.Classic) {
        if (sTxt != string.Empty && sTxt == m_text.text) {
            return;
        }

        if (!gameObject.activeSelf) {
            gameObject.SetActive(true);
            m_canvasGroup.alpha = 0;
        }
        StopAppearCoroutine();
        if (fDuration > 0) {
            m_appearRoutine = StartCoroutine(AppearCoroutine(bEnable, sTxt, bCloseBtn, fDuration, eType));
        } else {
            SetEnable(bEnable, sTxt, bCloseBtn, eType);
        }
    }

    /// <summary>
    /// Applies SetEnable after the delay; StopAppearCoroutine cancels it if another show or hide
    /// comes first.
    /// </summary>
    private IEnumerator AppearCoroutine(bool bEnable, string sTxt = "", bool bCloseBtn = false, float fDuration = 0.5f, PopupType eType = PopupType.Classic) {
        yield return new WaitForSeconds(fDuration);
        SetEnable(bEnable, sTxt, bCloseBtn, eType);
    }

    private void StopAppearCoroutine() {
        if (m_appearRoutine != null) {
            StopCoroutine(m_appearRoutine);
            m_appearRoutine = null;
        }
    }
}
