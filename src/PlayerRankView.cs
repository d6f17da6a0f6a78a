/*
 * Fills one leaderboard row from a PlayerRankModel. Awake creates the card grid and captures the
 * prefab's default text colours, so Init must come after it. Init picks the background, colours
 * and arrow from the rank and from whether the row is the local player. It shows the overall high
 * score or the score on one card, and shows that card only when the score is positive and the card
 * exists. A click opens the player's detail popup unless the row is a treasure-hunt ranking or has
 * no valid user.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;

public class PlayerRankView : MonoBehaviour
{
	[SerializeField] private Color[] m_colorTopRanksText = null;
	[SerializeField] private Sprite[] m_spriteTopRankArrows = null;
	[SerializeField] private Sprite[] m_spriteBackgrounds = null;
	[SerializeField] private Sprite[] m_spritePanels = null;

    [Header("Prefab references")]
    [SerializeField] private Image m_imgBkg = null;
    [SerializeField] private Image m_imgArrow = null;
    [SerializeField] private TextMeshProUGUI m_txtRank = null;
    [SerializeField] private ProfilePictureLoader m_profilePicture = null;
    [SerializeField] private TextMeshProUGUI m_txtName = null;
    [SerializeField] private Image m_imgPanelBkg = null;
    [SerializeField] private RectTransform m_rtCardGrid = null;
    [SerializeField] private TextMeshProUGUI m_txtScore = null;

	[SerializeField] public Image m_imgGradient = null;

    [Header("Project references")]
    [SerializeField] private Color m_colorSelfText = new Color();

    public const float ITEM_HEIGHT = 94.0f;
    public const float SELF_EXTRA_HEIGHT = 10.0f;
    /// <summary>
    /// The local player's row is 10 taller than the 94 of a normal row, giving 104.
    /// </summary>
    public const float SELF_HEIGHT = ITEM_HEIGHT + SELF_EXTRA_HEIGHT;

    private PlayerRankModel m_model;
    private CardGridView m_gridView;
    private uint m_nCardId;
    private Color m_cTxtRankDefault;
    private Color m_cNameDefault;
    private Color m_cScoreDefault;
	private PlayerRankModel.Type m_eRankType;

    public void Init(PlayerRankModel model, int nRank, PlayerRankModel.Type eRankType, uint nCardId = uint.MaxValue, bool bShowCard = true)
    {
		GameSingleton game = GameSingleton.instance;
		m_eRankType = eRankType;
		m_model = model;
        m_nCardId = nCardId;

		// The gradient marks a guest in the friends ranking, and an active gradient keeps the row
		// from being styled as the local player even with a matching user id.
		m_imgGradient.gameObject.SetActive(eRankType == PlayerRankModel.Type.Friend && m_model.sName == GameConstants.GUEST_NAME);

		if (m_model.nUserId == game.network.nUserId && !m_imgGradient.gameObject.activeInHierarchy)
		{
			m_imgBkg.sprite = m_spriteBackgrounds[0];
			m_imgPanelBkg.sprite = m_spritePanels[0];
			m_txtRank.color = m_colorSelfText;
            m_txtName.color = m_colorSelfText;
            m_txtScore.color = m_colorSelfText;
        }
        else
        {
            // Index 0 is kept for the local player and other rows cycle through 1 to Length-1;
            // with 4 sprites, rank 1 gives 1, rank 3 gives 3 and rank 4 wraps back to 1.
            int nBkidx = 1 + ((nRank - 1) % (m_spriteBackgrounds.Length - 1));
            m_imgBkg.sprite = m_spriteBackgrounds[nBkidx];
            m_imgPanelBkg.sprite = m_spritePanels[nBkidx];
			m_txtRank.color = nRank > 0 && nRank < 4 ? m_colorTopRanksText[nRank - 1] : m_cTxtRankDefault;
            m_txtName.color = m_cNameDefault;
            m_txtScore.color = m_cScoreDefault;
		}

		m_txtRank.text = nRank.ToString();

		RefreshName();

		if (game.IsLoggedInWithFacebook())
		{
            m_profilePicture.friend = null;
            m_profilePicture.friend = model.GetFriendDefinition();
		}

        int nScore = 0;
        // uint.MaxValue means no specific card, so the model's high score and its card are shown
        // instead.
        if (nCardId == uint.MaxValue)
        {
            nCardId = model.nHighScoreCardId;
            nScore = model.nHighScore;
        }
        else
        {
            nScore = model.GetScore(nCardId);
        }

        // A score of 0 or the -1 meaning none is displayed as 0 and hides the card.
        bool bShowScore = (nScore > 0);
        m_txtScore.text = SelreniaTools.GetPlayerScoreText(bShowScore ? nScore : 0);

        CardModel card = null;

        if (bShowScore)
        {
            card = game.cardManager.GetCardModel(nCardId);
            if (card == null)
                bShowScore = false;
        }
        
		m_gridView.gameObject.SetActive(bShowCard && bShowScore);
        if (bShowCard && bShowScore)
        {
            m_gridView.Init(card, false, 296.0f);
        }

        // Only ranks 1 to 3 get an arrow, using the arrays at index rank-1, as the rank colours
        // do.
        if (nRank > 0 && nRank < 4)
        {
            m_imgArrow.gameObject.SetActive(true);
            m_imgArrow.sprite = m_spriteTopRankArrows[nRank - 1];
        }
        else
        {
            m_imgArrow.gameObject.SetActive(false);
        }
    }

    public void OnClick()
    {
		if (m_eRankType == PlayerRankModel.Type.TreasureHuntScore)
			return;	// this type of ranking doesn't show any card details for the player

		if (m_model == null || m_model.nUserId < 0)
        {
            return;
        }

        GameSingleton.instance.context.currentMenu.OpenPopup<PlayerRankMenu>(GameEnums.MenuPrefab.PlayerRank,
            (menu) =>
            {
				menu.Init(m_model, m_nCardId);
            },
            "Popup");
    }

	public void RefreshName()
	{
		m_txtName.text = SelreniaTools.GetFirstNameDisplay(m_model);
    }

    private void Awake()
    {
        // Default colours are captured before any Init, so rows that are not the local player can
        // restore them.
        m_gridView = CardGridView.Create(m_rtCardGrid, 0.4f);
        m_cTxtRankDefault = m_txtRank.color;
        m_cNameDefault = m_txtName.color;
        m_cScoreDefault = m_txtScore.color;
    }
}
