/*
 * Creates temporary TextMeshPro labels under a root transform, optionally styled from a table of
 * named styles, and destroys each label after a delay. Init must run first, since it creates the
 * style table and text list that AddStyle and AddText use. AddText returns the text, and callers
 * pass it to the move, fade and flare helpers. Those helpers all act on the text's parent, the
 * root object AddText builds, so they expect texts made here. Each timed effect runs as a
 * coroutine on this component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class GameTextManager : MonoBehaviour
{
    // Styles
    Dictionary<string, Style> m_dicStyles;
    /// <summary>
    /// Snapshot of TextMeshPro settings that AddText copies onto a new text when the style name is
    /// given.
    /// </summary>
    class Style
    {
        public Material fontMaterial;
        public TMP_FontAsset font;
        public TextAlignmentOptions alignment;
        public Color color;
        public bool bEnableGradient;
        public VertexGradient gradient;

        public Style(Material fontMaterial, TMP_FontAsset font, TextAlignmentOptions alignment, Color color, bool bEnableGradient, VertexGradient gradient)
        {
            this.fontMaterial = fontMaterial;
            this.font = font;
            this.alignment = alignment;
            this.color = color;
            this.bEnableGradient = bEnableGradient;
            this.gradient = gradient;
        }
    }

    // Init
    List<TextMeshProUGUI> m_texts;
    Transform m_rtTextsRoot;

    public void Init(Transform rtTextsRoot)
    {
        m_dicStyles = new Dictionary<string, Style>();

        m_texts = new List<TextMeshProUGUI>();
        m_rtTextsRoot = rtTextsRoot;
    }

    public void AddStyle(string sName, Material fontMaterial, TMP_FontAsset font, TextAlignmentOptions alignment, Color color, bool bEnableGradient, VertexGradient gradient)
    {
        // Names are lowercased, so "Title" and "title" share one entry, and adding a name again
        // replaces the earlier style.
        m_dicStyles[sName.ToLower()] = new Style(fontMaterial, font, alignment, color, bEnableGradient, gradient);
    }

    public void AddStyle(string sName, TextMeshProUGUI textRef)
    {
        // Copies the reference text's values at call time; the material and font remain references
        // to the same assets.
        m_dicStyles[sName.ToLower()] = new Style(textRef.fontSharedMaterial, textRef.font, textRef.alignment, textRef.color, textRef.enableVertexGradient, textRef.colorGradient);
    }

    /// <summary>
    /// A negative fSize turns on auto-sizing, Color.clear keeps the default color, and an fDuration
    /// of zero or less removes the text on the next frame.
    /// </summary>
    public TextMeshProUGUI AddText(string sMessage, float fDuration, Rect rect, Color color, float fSize, string sStyle = null)
    {
        // Créé un model UI, RectTransform classique.
        GameObject goRoot = new GameObject();
        RectTransform rtRoot = goRoot.AddComponent<RectTransform>();
        // Effects move and fade this root, so the text child below sits at its origin with the
        // same size.
        lwTools.SetParent(rtRoot, m_rtTextsRoot, rect.position, Vector3.one);
        rtRoot.localRotation = Quaternion.identity;
        rtRoot.sizeDelta = rect.size;

        // Créé le texte UI.
        GameObject goText = new GameObject("Text");
        RectTransform rtText = goText.AddComponent<RectTransform>();
        lwTools.SetParent(rtText, rtRoot, Vector2.zero, Vector3.one);
        rtText.localRotation = Quaternion.identity;
        rtText.sizeDelta = rect.size;
        TextMeshProUGUI trmpText = goText.AddComponent<TextMeshProUGUI>();
        m_texts.Add(trmpText);

        // Paramètres.
        trmpText.text = sMessage;

        // Color.clear works as a "no color" marker, so a fully transparent black cannot be
        // requested here.
        if (color != Color.clear) 
            trmpText.color = color;

        if (fSize < 0) 
            trmpText.enableAutoSizing = true;
        else 
            trmpText.fontSize = fSize;

        // A found style overrides the color set above, including an explicit color argument; an
        // unknown name is ignored.
        if(!string.IsNullOrEmpty(sStyle))
        {
            Style style = GetStyle(sStyle);

            if (style != null)
            {
                trmpText.fontSharedMaterial = style.fontMaterial;
                trmpText.font = style.font;
                trmpText.alignment = style.alignment;
                trmpText.color = style.color;
                trmpText.enableVertexGradient = style.bEnableGradient;
                trmpText.colorGradient = style.gradient;
            }
        }

        // Subroutine.
        StartCoroutine(ShowMessageRoutine(fDuration, () =>
        {
            // Removing the entry before destroying keeps m_texts free of destroyed texts.
            m_texts.Remove(trmpText);
            Destroy(goRoot);
        }));

        return trmpText;
    }

    public void AddMoveEffect(TextMeshProUGUI text, float fDuration, Vector2 v2SpeedReference, AnimationCurve speedAnimationModifier)
    {
        StartCoroutine(AddMoveEffectRoutine(text, fDuration, v2SpeedReference, speedAnimationModifier));
    }

    public void AddMoveEffect(TextMeshProUGUI text, Vector2 v2Speed)
    {
        StartCoroutine(AddMoveEffectRoutine(text, v2Speed));
    }

    public void AddFadeEffect(TextMeshProUGUI text, float fDuration, float fDelay = 0.0f, float fStartAlpha = 1.0f, float fEndAlpha = 0.0f)
    {
        StartCoroutine(AddFadeEffectRoutine(text, fDuration, fDelay, fStartAlpha, fEndAlpha));
    }

    public void AddFlare(TextMeshProUGUI text, GameObject goFlare)
    {
        GameObject goClone = Instantiate(goFlare);
        goClone.transform.SetParent(text.transform.parent);
        goClone.transform.localPosition = Vector3.zero;
        goClone.transform.localScale = Vector3.one;
        // Being the first sibling under the root, the flare is drawn before the text, so it
        // appears behind it, and it is destroyed with the root.
        goClone.transform.SetAsFirstSibling();
    }

    // Subroutine.
    IEnumerator ShowMessageRoutine(float fDuration, Action action = null)
    {
        // With no positive duration, the action still waits one frame.
        if (fDuration > 0.0f)
            yield return new WaitForSeconds(fDuration);
        else
            yield return null;

        if (action != null)
            action();
    }

    IEnumerator AddMoveEffectRoutine(TextMeshProUGUI text, float fDuration, Vector2 v2SpeedReference, AnimationCurve speedAnimationModifier)
    {
        if (text != null)
        {
            // Moves the parent root, so any flare added under it moves too.
            RectTransform rt = text.transform.parent.GetComponent<RectTransform>();
            float fElapsedTime = 0.0f;
            // Example: with fDuration 2, at an elapsed time of 1 the curve is sampled at 0.5 and
            // its value scales the speed.
            while (fElapsedTime <= fDuration)
            {
                float fInterpolationValue = Mathf.Clamp01(fElapsedTime / fDuration);
                float fSpeedModifier = speedAnimationModifier.Evaluate(fInterpolationValue);

                // The speed is in anchored units per second, since it is scaled by the frame time.
                rt.anchoredPosition += v2SpeedReference * fSpeedModifier * Time.deltaTime;

                yield return null;
                fElapsedTime += Time.deltaTime;
            }
        }
    }

    IEnumerator AddMoveEffectRoutine(TextMeshProUGUI text, Vector2 v2Speed)
    {
        if (text != null)
        {
            RectTransform rt = text.transform.parent.GetComponent<RectTransform>();
            // Unity's null check turns true once the text is destroyed, so this loop ends when
            // AddText's timer removes the root.
            while (text != null)
            {
                rt.anchoredPosition += v2Speed * Time.deltaTime;
                yield return null;
            }
        }
    }

    IEnumerator AddFadeEffectRoutine(TextMeshProUGUI text, float fDuration, float fDelay = 0.0f, float fStartAlpha = 1.0f, float fEndAlpha = 0.0f)
    {
        if (text != null)
        {
            GameObject goRoot = text.transform.parent.gameObject;
            CanvasGroup cg = goRoot.GetComponent<CanvasGroup>();
            // Reuses an existing CanvasGroup so repeated fades on one text do not stack
            // components.
            if (cg == null)
                cg = goRoot.AddComponent<CanvasGroup>();

            // Fading the root's CanvasGroup also fades any flare under it.
            yield return SelreniaTools.FadeCanvasGroupRoutine(cg, fDuration, fDelay, fStartAlpha, fEndAlpha);
        }
    }

    // Accessors.
    Style GetStyle(string sName)
    {
        Style style = null;
        // Lowercases to match AddStyle; a missing name leaves style null.
        m_dicStyles.TryGetValue(sName.ToLower(), out style);
        return style;
    }
}
