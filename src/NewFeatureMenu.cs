/*
 * Shows a feature-introduction popup built from a description prefab, keeps its OK button disabled
 * and dimmed for a set delay, and reports back through a callback. Init loads and parents the
 * prefab, then starts ActivateButtonRoutine. WantToClosePopup either closes the menu or, when the
 * help button is used, shrinks the panel and calls back, which RestorePopup can undo. DestroyMe
 * also calls the callback before destroying the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;

public class NewFeatureMenu : GameMenu
{
    #region Fields

    // Tuto Popup Parameters
    /// <summary>
    /// bouton OK pour le popup de tuto
    /// </summary>
    public Button m_okButton;

    /// <summary>
    /// Bouton HELP pour qui renvoi vers le menu aide sur les cartes ou les unlock
    /// Pour l'instant c'est les seuls présents dans le popup
    /// </summary>
    public Button m_helpButton;

    public Transform m_trRoot;
    public Animator m_panelAnimator;

    /// <summary>
    /// Play button text
    /// </summary>
    public TextMeshProUGUI m_txtPlay;

    /// <summary>
    /// Callback given to Init; called from DestroyMe and, in the help-button flow, 0.2 seconds
    /// after the panel shrinks.
    /// </summary>
    System.Action m_cbk;
    GameObject m_feature;
    bool m_bUseHelpButton;
    string m_sFeatureName;
    #endregion


    #region Init
    public void Init(TutoGrid.NewFeatureData data, System.Action cbk)
    {
        m_bUseHelpButton = data.m_bUseHelpButton;
        string fullResourceName = data.m_sPrefabName;
        m_cbk = cbk;
        // The prefab name's first letter picks the asset group and folder: B, P or T. For example,
        // a name starting with P loads from PowerDescriptions under
        // Menus/Prefabs/PowerDescriptions/ followed by the full name.
        switch (fullResourceName[0])
        {
            case 'B':
                m_feature = Instantiate(lwAssetHolder.GetArrayAssetElement<GameObject>("BrickDescriptions", "Menus/Prefabs/BrickDescriptions/" + fullResourceName));
                break;
            case 'P':
                m_feature = Instantiate(lwAssetHolder.GetArrayAssetElement<GameObject>("PowerDescriptions", "Menus/Prefabs/PowerDescriptions/" + fullResourceName));
                break;
            case 'T':
                m_feature = Instantiate(lwAssetHolder.GetArrayAssetElement<GameObject>("TutoDescriptions", "Menus/Prefabs/TutoDescriptions/" + fullResourceName));
                break;
        }
        lwTools.SetParent(m_feature.transform, m_trRoot, Vector3.zero, Vector3.one);

        // initange des popup
        m_okButton.interactable = false;
        // Grey at half alpha marks the disabled state until ActivateButtonRoutine turns the text
        // white.
        m_txtPlay.color = new Color(.8f, .8f, .8f, .5f);

        // active ou désactive le bouton aide du popup
        m_helpButton.gameObject.SetActive(m_bUseHelpButton);

        StartCoroutine(ActivateButtonRoutine(data.m_fPlayDelay));
    }

    public override void DestroyMe()
    {
        if (m_cbk != null)
        {
            m_cbk();
        }
        base.DestroyMe();
    }

    #endregion

    #region Event

    public void WantToClosePopup()
    {
        // Ignored until the delay has made OK interactable.
        if (m_okButton.interactable)
        {
            if (m_bUseHelpButton)
            {
                // The help flow does not close the menu: it plays Reduce and calls back after 0.2
                // seconds, and RestorePopup plays Restore to bring the panel back.
                m_panelAnimator.SetTrigger("Reduce");
                if (m_cbk != null)
                {
                    StartCoroutine(SelreniaTools.Delay(0.2f, m_cbk));
                }
            }
            else
            {
                ClosePopup(true);
            }
        }
    }

    public void RestorePopup()
    {
        m_panelAnimator.SetTrigger("Restore");
    }
    #endregion


    #region Private
    protected override void Start()
    {
        base.Start();
        // Simulation runs destroy the popup after one second through Invoke, which needs the
        // method name DestroyMe.
        if (m_pGame.context.isInSimulation)
            Invoke("DestroyMe", 1.0f);
    }

    public override void ClosePopup(bool bDestroyMenu, bool bPlayDeclineSound = true)
    {
        if (bPlayDeclineSound)
            m_pGame.sound.PlayMenuUI(SoundManager.Menu.PressBtn, false, true);

        CloseMenu(bDestroyMenu);
    }

    IEnumerator ActivateButtonRoutine(float fDelay)
    {
        if (fDelay > 0)
        {
            yield return new WaitForSeconds(fDelay);
        }
        m_okButton.interactable = true;
        m_txtPlay.color = Color.white;
    }
    #endregion

}
