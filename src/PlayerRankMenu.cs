/*
 * Shows one leaderboard player's details: name, rank, score, profile picture and a card view built
 * from a copy of that player's card. Init fills everything from the given model and then asks the
 * leaderboard for fresher ranking data. When that reply arrives, OnPlayerDetailsUpdated rewrites
 * only the rank text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerRankMenu : CardMenu
{
    [SerializeField] private ProfilePictureLoader m_profilePicture = null;

    [SerializeField] private RectTransform m_rtCardParent = null;

    [SerializeField] private TextMeshProUGUI m_txtName = null;

    [SerializeField] private TextMeshProUGUI m_txtRank = null;

    [SerializeField] private TextMeshProUGUI m_txtScore = null;

	private CardMetagameView m_cardView;

    /// <summary>
    /// Anchors the bricks at the top centre.
    /// </summary>
    protected override Vector2 vBricksAnchor
    {
        get
        {
            return new Vector2(0.5f, 1f);
        }
    }

    public void Init(PlayerRankModel model, uint nCardId)
	{
		LeaderboardMenu lbMenu = m_pGame.context.currentMenu.GetPopup<LeaderboardMenu>();
		if (lbMenu != null)
		{
			// When opened from a leaderboard popup, closing this menu also closes the leaderboard.
			m_btnClose.onClick.AddListener(() => {lbMenu.ClosePopup();});
		}

        int nScore = model.nHighScore;

        // uint.MaxValue means no particular card, so the player's high-score card and score are
        // used.
        if (nCardId == uint.MaxValue)
        {
            nCardId = model.nHighScoreCardId;
            nScore = model.nHighScore;
        }
        else
        {
            nScore = model.GetScore(nCardId);
        }

		CardModel card = m_pGame.cardManager.GetCardModel(nCardId).Clone();

        // One below the player's card level, floored at 0: level 5 gives 4, and levels 1 and 0
        // both give 0.
        card.nLevel = Mathf.Max(0, model.m_nCardLevel - 1);

        card.AddOccurrences(1);
        Init(card);      
        
		CardMetagameView view = Object.Instantiate(lwAssetHolder.GetArrayAssetElement<CardMetagameView>("CardCollection"));
        m_cardView = view;
        view.InitPlayerCard(card);
		lwTools.SetParent(view.GetComponent<RectTransform>(), m_rtCardParent, Vector2.zero, Vector3.one);

        m_pGame.leaderboard.UpdatePlayerRanking(model.nUserId, nCardId, OnPlayerDetailsUpdated);

        if (m_pGame.IsLoggedInWithFacebook())
        {
            m_profilePicture.friend = model.GetFriendDefinition();
        }

        m_txtName.text = SelreniaTools.GetFirstNameDisplay(model);

        // A rank of zero or below is shown as "?".
        if (model.nRank <= 0)
        {
            m_txtRank.text = "?";
        }
        else
        {
            m_txtRank.text = model.nRank.ToString();
        }

        m_txtScore.text = SelreniaTools.GetPlayerScoreText(nScore);
    }

    private void OnPlayerDetailsUpdated(PlayerRankModel model)
    {
        if (model != null)
        {
            m_txtRank.text = model.nRank.ToString();
        }
    }
}
