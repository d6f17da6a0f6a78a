/*
 * Attaches a rename form to a GameMenu on the same object. It validates or cancels, and closes
 * through that menu. For Facebook-logged-in players it hides some elements and shrinks the popup
 * to match.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

[AddComponentMenu("UI/Menus/Popup/Rename Profile Popup")]
[RequireComponent(typeof(GameMenu))]
public class RenameProfilePopup : UIBehaviour
{
    [SerializeField] private TMP_InputField m_inputText = null;
    [SerializeField] private TextMeshProUGUI m_errorText = null;
    [SerializeField] private Button m_validationButton = null;
    [SerializeField] private Button m_cancelButton = null;

    [SerializeField] private VerticalLayoutGroup m_buttonLayout = null;
    [SerializeField] private RectTransform[] m_transformsToHideIfFacebook = null;

    private GameMenu m_gameMenuComponent = null;

	protected override void Awake()
	{
		base.Awake();

        m_gameMenuComponent = GetComponent<GameMenu>();

        m_validationButton.onClick.AddListener(OnValidationClicked);
        m_cancelButton.onClick.AddListener(OnCancelClicked);

        // Each hidden element frees its preferred height plus one layout spacing. For example,
        // spacing 10 and two 80-high elements shrink the popup root by 180. Every listed transform
        // needs a LayoutElement.
        if (m_buttonLayout != null && m_transformsToHideIfFacebook != null && GameSingleton.instance.IsLoggedInWithFacebook())
        {
            float fRemovedSpace = 0f;
            for (int i = 0; i < m_transformsToHideIfFacebook.Length; ++i)
            {
                fRemovedSpace += m_buttonLayout.spacing;
                LayoutElement layoutElement = m_transformsToHideIfFacebook[i].GetComponent<LayoutElement>();
                fRemovedSpace += layoutElement.preferredHeight;
                m_transformsToHideIfFacebook[i].gameObject.SetActive(false);
            }

            m_gameMenuComponent.m_rtPopupRoot.sizeDelta = new Vector2(
                m_gameMenuComponent.m_rtPopupRoot.sizeDelta.x,
                m_gameMenuComponent.m_rtPopupRoot.sizeDelta.y - fRemovedSpace);
        }
	}

	private void OnValidationClicked()
    {
        // Both buttons are disabled first, so a second click cannot fire while the popup closes.
        m_validationButton.interactable = false;
        m_cancelButton.interactable = false;

        GameSingleton game = GameSingleton.instance;

        // An unchanged name just closes; otherwise the name is saved locally and sent to the
        // network.
        if (m_inputText.text == game.save.m_sUserName)
        {
            m_gameMenuComponent.ClosePopup();
        }
        else
        {
            game.save.m_sUserName = m_inputText.text;
            game.network.UserSetName(m_inputText.text);
            game.sound.PlayMenuUI(SoundManager.Menu.GeneralAccept);
            m_gameMenuComponent.ClosePopup(true, false);
        }
    }

	private void OnCancelClicked()
    {
        m_validationButton.interactable = false;
        m_cancelButton.interactable = false;
        m_gameMenuComponent.ClosePopup();
    }
}
