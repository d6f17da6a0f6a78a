/*
 * Popup that announces one reward item. InitItem stores the item, sets the title, starts a shine
 * rotation, and shows the item's sprite, the button label and the count for currency or energy.
 * The item is added to the inventory and saved only when the bottom button is pressed. For
 * currency, a particle effect plays first, and then the popup closes with m_cbkBottomButton.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;

public class ItemRewardMenu : GameMenu
{
    [SerializeField]
    [Header("Localization")]
    private string m_gachaRewardMessage;    // E.g. "You unlocked:"
    [SerializeField]
    private string m_okLabel;               // E.g. "OK"
    [SerializeField]
    private string m_claimButtonLabel;      // E.g. "Continue"

    /// <summary>
    /// Only Classic sets the shine rotation and the item sprite. None leaves both unchanged.
    /// </summary>
    public enum PopupType
    {
        None,
        Classic,
        Count
    }

    public TextMeshProUGUI m_txtTitle;

    public Image m_imgItem;

    public Image m_imgShine;

    public TextMeshProUGUI m_txtValue;

    public Button m_btnBottom;

    public Image m_imgBtnBottomIcon;

    public TextMeshProUGUI m_txtBtnBottom;

    /// <summary>
    /// Passed to ClosePopup when the popup finishes closing.
    /// </summary>
    private Action m_cbkBottomButton;

    private GameInventory.GameItem m_gameItem;

    public void InitItem( GameInventory.GameItem gameItem, PopupType ePopupType)
    {
        m_gameItem = gameItem;

        // Localization
        m_txtTitle.text = m_pGame.langManager.GetString(m_gachaRewardMessage);

        // Shine
        InitShine(ePopupType);

        // Image
        ItemTypeView itemView = null;
        GameInventory.ItemType type;
        m_imgItem.gameObject.SetActive(true);
        type = gameItem.eType;
        switch (ePopupType)
        {
            case PopupType.Classic:
                itemView = lwAssetHolder.GetArrayAssetElement<ItemTypeView>("Objectives", 1);
                // The sprite array is indexed by the integer value of the item type.
                UpdateSprite(itemView.m_sprites[(int)gameItem.eType] );
                break;
        }

        // Buttons
        InitButtons();

        // Value
        type = gameItem.eType;
        switch (type)
        {
            // Only currency and energy show a count, for example "x50" for a value of 50.
            case GameInventory.ItemType.Currency:
            case GameInventory.ItemType.Energy:
                {
                    m_txtValue.gameObject.SetActive(true);
                    m_txtValue.text = "x" + gameItem.nValue.ToString();
                } break;

            default:
                {
                    m_txtValue.gameObject.SetActive(false);
                } break;
        }
    }

    public void OnBottomButton()
    {
        // Disabled before anything else, so a second press cannot add the item twice.
        m_btnBottom.interactable = false;

        if(m_gameItem != null)
        {
            m_pGame.inventory.AddItem(m_gameItem);
            m_pGame.Save(GameSave.Context.OnBottomButton);
        }

        if(m_gameItem != null && m_gameItem.eType == GameInventory.ItemType.Currency)
        {
            GameEnums.MenuFxPrefab currenyOption = GameEnums.MenuFxPrefab.HardCurrencyParticles;
            // An nIndex of 1 selects the soft-currency particles. Every other index uses the
            // hard-currency ones.
            if(m_gameItem.nIndex == 1)
            {
                currenyOption = GameEnums.MenuFxPrefab.SoftCurrencyParticles;
            }

            // The popup closes only when the reward effect calls back.
            StartCoroutine(SelreniaTools.ShowFxRewardRoutine(currenyOption, transform, m_txtBtnBottom.transform.position, () =>
            {
                FinalizeOnBottomButtton();
            }, true));
        }else
        {
            FinalizeOnBottomButtton();
        }

    }

    private void FinalizeOnBottomButtton()
    {
        ClosePopup(true, m_cbkBottomButton);

    }

    protected override void Start()
    {
        base.Start();

        // The close button is hidden here and again in InitButtons, so the bottom button is the
        // only way out.
        if (m_btnClose != null)
        {
            m_btnClose.gameObject.SetActive(false);
        }
    }


    private void InitShine(PopupType ePopupType)
    {
        lwEffectMgr mgr = lwEffectMgr.GetGameObjectEffectMng(m_imgShine.gameObject);
        switch (ePopupType)
        {
            case PopupType.Classic:
                {
                    // Spins the shine from 0 to 360 degrees about the z axis.
                    mgr.AddEffect(new lwEffectRotation(Vector3.zero, Vector3.forward * 360.0f, 30.0f, true, false, 1));
                }
                break;
        }
    }

    private void InitButtons()
    {
        if(m_gameItem == null)
        {
            m_txtBtnBottom.rectTransform.anchoredPosition = new Vector2(5.0f,0.0f);
        }

        // Close Btn
        if (m_btnClose != null)
        {
            m_btnClose.gameObject.SetActive(false);
        }
        if (m_imgBtnBottomIcon != null)
        {
            m_imgBtnBottomIcon.gameObject.SetActive(false);
        }

        string langKeyId;
        // Currency and energy get the OK label. Every other type gets the claim label.
        switch (m_gameItem.eType)
        {
            case GameInventory.ItemType.Currency:
            case GameInventory.ItemType.Energy:
                langKeyId = m_okLabel;
                break;
            default:
                langKeyId = m_claimButtonLabel;
                break;
        }
        m_txtBtnBottom.text = m_pGame.langManager.GetString(langKeyId);
    }

    private void UpdateSprite(Sprite sprite)
    {
        m_imgItem.sprite = sprite;
        m_imgItem.SetNativeSize();
    }
}
