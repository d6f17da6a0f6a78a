/*
 * Fills a text with credits read from a per-language text asset, colouring each line by its
 * leading marker, and scrolls it upward through its parent. Awake runs InitText, which formats the
 * lines, sizes the text and derives the start position and the speed. LateUpdate moves the text
 * each frame, faster while any key is held, and once it has scrolled fully past the top it stops
 * and closes the enclosing menu.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Credits : MonoBehaviour
{
    #region Prefab refs
    [SerializeField] private TextMeshProUGUI m_text;
    #endregion

    #region Internal member
    private RectTransform m_textParentTransform;
    private float m_speed;
    /// <summary>
    /// Seconds a full scroll takes at normal speed.
    /// </summary>
    [SerializeField] private float m_duration = 60.0f;
    /// <summary>
    /// Speed multiplier while any key is held; e.g. 60 s becomes 12 s.
    /// </summary>
    [SerializeField] private float m_speedModifier = 5.0f;
    #endregion

    #region Monobehaviour methods
    void Awake()
    {
        m_speed = 0.0f;
        InitText();
    }

    void LateUpdate()
    {
        if (m_text != null)
        {
            float fSpeed = m_speed * (Input.anyKey ? m_speedModifier : 1.0f);
            m_text.rectTransform.anchoredPosition += Vector2.up * Time.deltaTime * fSpeed;
            // Stops at the mirror of the start position: the text has travelled its own height
            // plus the parent's height.
            if (m_text.rectTransform.anchoredPosition.y >= m_text.rectTransform.rect.height * 0.5f + m_textParentTransform.rect.height * 0.5f)
            {
                m_speed = 0.0f;

                // Close the popup at the end
                GameMenu gameMenu = GetComponentInParent<GameMenu>();
                gameMenu.ClosePopup(true);
            }
        }
    }

    void OnDestroy()
    {
        m_text = null;
    }
    #endregion

    #region Internal methods
    private void InitText()
    {
        // Get asset
        string sLangCulture = lwSingletonMonoBehaviour<GameSingleton>.instance.langManager.currentLanguage.m_sLanguageCulture;
        TextAsset assetText;
        // Falls back to the first credits asset when no asset exists for the language.
        int nAssetIndex = lwAssetHolder.GetAssetArrayElementIndex("Credits", "Texts/Credits_" + sLangCulture);
        if (nAssetIndex < 0 || nAssetIndex >= lwAssetHolder.GetAssetArrayCount("Credits", false))
        {
            Debug.LogWarning("Credits asset not found for language '" + sLangCulture + "'. Loading first one instead.");
            assetText = lwAssetHolder.GetArrayAssetElement<TextAsset>("Credits", 0);
        }
        else
        {
            assetText = lwAssetHolder.GetArrayAssetElement<TextAsset>("Credits", nAssetIndex);
        }

        // Get lines of text
        string[] sLines = assetText.text.Split('\n');

        // Format each line
        string sText = string.Empty;
        // The first and last split lines are not included.
        for (int I = 1; I < sLines.Length - 1; ++I)
        {
            // Lines shorter than two characters, such as a lone trailing carriage return, become
            // blank lines.
            if (sLines[I].Length < 2)
            {
                sText += "\n";
                continue;
            }

            // Title
            if (sLines[I][0] == '#')
            {
                // A leading '#' or '%' is stripped and selects orange or red; other lines are
                // anthracite.
                sText += AddColorToText(sLines[I].Substring(1), GameConstants.COLOR_ORANGE) + "\n";
            }
            else if (sLines[I][0] == '%')
            {
                sText += AddColorToText(sLines[I].Substring(1), GameConstants.COLOR_RED) + "\n";
            }
            // Name
            else
            {
                sText += AddColorToText(sLines[I], GameConstants.COLOR_ANTHRACITE) + "\n";
            }
        }
        m_text.text = sText;
        // Height is set to the preferred height so rect.height covers the whole text.
        m_text.rectTransform.sizeDelta = new Vector2(m_text.rectTransform.sizeDelta.x, LayoutUtility.GetPreferredHeight(m_text.rectTransform));
        m_textParentTransform = m_text.rectTransform.parent as RectTransform;
        // Starts with the text just below the parent: e.g. text height 2000 and parent 1000 give y
        // = -1500.
        m_text.rectTransform.anchoredPosition = new Vector2(0.0f, -m_text.rectTransform.rect.height * 0.5f - m_textParentTransform.rect.height * 0.5f);
        // Same example: 3000 units over 60 s gives 50 units per second, ending at y = 1500.
        m_speed = (m_text.rectTransform.rect.height + m_textParentTransform.rect.height) / m_duration;
    }

    private string AddColorToText(string sText, Color color)
    {
        return "<color=#" + ColorToHex(color) + ">" + sText + "</color>";
    }

    private string ColorToHex(Color color)
    {
        return FloatToHex(color.r) + FloatToHex(color.g) + FloatToHex(color.b);
    }

    private string FloatToHex(float f)
    {
        // Each channel maps from 0..1 to two uppercase hex digits; e.g. 0.2 gives 51, written
        // "33". Alpha is not included.
        return Mathf.RoundToInt(f * 255.0f).ToString("X2");
    }
    #endregion
}
