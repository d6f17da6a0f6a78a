/*
 * Shows three score counters (played grids, cumulated score, best score) that count up one after
 * another from zero to the inherited m_fGraphsValues entries, and shows the card returned by the
 * card manager's GetHighScore under m_cardTransform. Awake zeroes the texts and builds the card
 * view once. RefreshSubRoutine animates each counter over m_fAnimTime of real time, eased by
 * GetCurveCoeff and written through SetScoreText.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TMPro;

public class BigValuesCounterStats : StatsItem 
{
    public enum ScoreEnum
    {
        playedGrid = 0,
        cumulatedScore,
        bestScore,
    }
    public TextMeshProUGUI[] m_scoreTexts;
    public Transform         m_cardTransform;
    private CardMetagameView m_cardMetagameView;
    public float             m_fAnimTime = 1f;

    protected override void Awake()
    {
        base.Awake();
        // The bound 3 matches the number of ScoreEnum members, whose values index m_scoreTexts.
        for(int i = 0; i < 3; ++i)
        {
            SetScoreText(0f, (ScoreEnum)i);
        }

        CardModel cardModel = GameSingleton.instance.cardManager.GetHighScore();
        if (cardModel != null && m_cardTransform != null)
        {
            // The view comes from element 0 of the "CardCollection" asset array and is placed at
            // zero local position with unit scale under m_cardTransform. It is skipped when there
            // is no high-score card or no anchor.
            m_cardMetagameView = Instantiate(lwAssetHolder.GetArrayAssetElement<CardMetagameView>("CardCollection", 0));
            m_cardMetagameView.Init(null, 
                                    cardModel.GetId(), 
                                    CardMetagameView.Context.Collection);
            lwTools.SetParent(m_cardMetagameView.transform, m_cardTransform, Vector3.zero, Vector3.one);
            m_cardMetagameView.EnableMaskedMode();
        }
    }

    protected override IEnumerator RefreshSubRoutine()
    {
        int scoreIndex       = 0;
        while(scoreIndex < 3)
        {
            ScoreEnum scoreEnum     = (ScoreEnum)scoreIndex;
            float   fStartTime      = Time.realtimeSinceStartup;
            bool    bAnimPlaying    = true;

            while(bAnimPlaying)
            {
                float fElapsedTime  = Time.realtimeSinceStartup - fStartTime;
                if (fElapsedTime < m_fAnimTime)
                {
                    float fCoeff        = fElapsedTime / m_fAnimTime;
                    fCoeff              = GetCurveCoeff(fCoeff);
                    SetScoreText(fCoeff, scoreEnum);

                    yield return null;
                }
                else 
                {
                    // Each counter ends at its full value before the next one starts.
                    SetScoreText(1f, scoreEnum);
                    bAnimPlaying    = false;

                    yield return null;
                }
            }

            ++scoreIndex;
        }
    }

    private void SetScoreText(float fRatio, ScoreEnum scoreEnum)
    {
        int scoreIndex = (int)scoreEnum;
        // The cast truncates: ratio 0.5 on a value of 125 shows 62. When there are no values, or
        // the index is past their end, it shows 0.
        int nScore = (m_fGraphsValues != null && m_fGraphsValues.Length > scoreIndex)
                   ? (int)(fRatio * m_fGraphsValues[scoreIndex])
                   : 0
                   ;
        m_scoreTexts[scoreIndex].text = nScore.ToString();
    }
}
