/*
 * Drives the decorative shape drawn behind a clue row or column. Init parents it under a
 * ClueArrayView, orients and stretches it along the clue's length, and colours its image and
 * particles. SetState changes state only from Idle, or when the new state is Validation or Win. It
 * plays the matching animator state and, for other non-idle states, starts a timer that later puts
 * the stored state back to Idle. GetStateName gives names only for Idle and Win, so the poke and
 * validation states change the stored state without playing a clip here.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using ParticlePlayground;
using System.Collections;

public class CluesShapeManager : MonoBehaviour
{
	public enum Prefab
	{
		VerticalLong,
		HorizontalLong,
		Count
	}

	public enum Direction
	{
		Vertical,
		Horizontal,
		Count,
	}

	public enum State
	{
		Idle,
		Poke01,
		Poke02,
		Validation,
		Win,
		Count
	}

	[SerializeField] private Image				m_imgShape;
	[SerializeField] private Animator			m_animShape;
	[SerializeField] private CluesShapeData		m_cluesShapeData;
	[SerializeField] private GameObject			m_goShape;
	[SerializeField] private PlaygroundParticlesC m_pgParticles;
	[SerializeField] private SpriteArray		m_hiddenSpriteArray;
	[SerializeField] private Material			m_hiddenMaterial;

	private ClueArrayView						m_clueArrayView;
	private Direction							m_eDirection = Direction.Count;
	private State								m_eState;
	private Coroutine							m_waitRoutine;

	private RectTransform						m_rtShape;

	public Direction eDir { get { return m_eDirection; } }
	public ClueArrayView clueArrayView { get { return m_clueArrayView; } }
	public Rect rect { get { return m_rtShape.rect; } }
	public SpriteArray hiddenSpriteArray { get { return m_hiddenSpriteArray; } }
	public Material hiddenMat { get { return m_hiddenMaterial; } }
	public Color color { get { return m_imgShape.color; } }

	public void Init(ClueArrayView view, Direction eDir, Color color, int nCellSize, Vector2 vRectSize)
	{
		m_clueArrayView = view;
		m_eDirection = eDir;

		bool		bVert = eDir == Direction.Vertical;
		int			nLen = view.nLength;

		// Placement data is indexed by length minus one; for example, a clue of length 3 uses
		// placement index 2.
		CluesShapeData.PlacementType ePlacement = (CluesShapeData.PlacementType)(nLen - 1);
		CluesShapeData.PlacementData placement = m_cluesShapeData.GetPlacement(ePlacement);

		// Vertical clues shift upward and horizontal clues shift left, by a fraction of a cell set
		// in the placement data.
		Vector3		v3Offset = (bVert ? Vector3.up : Vector3.left) * (nCellSize * placement.fPosOffsetCoef);

		transform.SetParent(view.transform);
		transform.localPosition = v3Offset;
		transform.localScale = Vector3.one;
		// Made the first child so it renders behind the clue view's other children.
		transform.SetAsFirstSibling();

		GetComponent<RectTransform>().sizeDelta = new Vector2(nCellSize, nCellSize);

		float fPivotOffset = placement.fAnchorOffset;

		RectTransform rect = m_goShape.GetComponent<RectTransform>();
		// Anchored at the bottom centre for vertical clues and at the right middle for horizontal
		// ones, so the shape extends upward or leftward from that point.
		rect.anchorMin = bVert ? new Vector2(0.5f, 0) : new Vector2(1, 0.5f);
		rect.anchorMax = rect.anchorMin;
		rect.pivot = bVert ? new Vector2(0.5f, fPivotOffset) : new Vector2(1 - fPivotOffset, 0.5f);
		rect.anchoredPosition = Vector2.zero;
		// Length covers every clue cell plus 0.29 of a cell; for example, 3 cells with a rect
		// height of 40 and a cell size of 50 give 120 + 14.5 = 134.5.
		rect.sizeDelta = bVert
			? new Vector2(rect.sizeDelta.x, nLen * vRectSize.y + 0.29f * nCellSize) 
            : new Vector2(nLen * vRectSize.x + 0.29f * nCellSize, rect.sizeDelta.y);
        // hard offset so clues dont seems to be bigger than they are, sorry

        m_rtShape = rect;

		m_imgShape.color = color;
		SelreniaTools.SetPlaygroundParticlesColor(m_pgParticles, color);
	}

	public RectTransform GetHiddenMarksRootTransform()
	{
		if (m_cluesShapeData != null)
		{
			return m_cluesShapeData.hiddenMarksRoot;
		}

		return null;
	}

	public void ChangeColor(Color color)
	{
		m_imgShape.color = color;
	}

	public void Restart()
	{
		m_eState = State.Idle;
		PlayState(m_eState);
	}

	public void SetState(State eState, bool bPlayAnimation = true)
	{
		// A poke that arrives while another non-idle state is active is ignored, but Validation
		// and Win always replace the current state.
		if (m_eState == State.Idle || eState == State.Validation || eState == State.Win)
		{
			m_eState = eState;

			if (bPlayAnimation)
			{
				PlayState(eState);

				// Cancels any earlier timer so it cannot reset the state to Idle in the middle of
				// the new state.
				if (m_waitRoutine != null)
				{
					StopCoroutine(m_waitRoutine);
					m_waitRoutine = null;
				}

                // This condition exists because near the end of the game, some shapes stay stuck in their animation. This happens because the call from PlayState() isn't sufficient if the game is finished
                // while they are executing it.

                if (eState != State.Idle && eState != State.Win && gameObject.activeInHierarchy)
				{
					// Started only while the object is active, because StartCoroutine needs an
					// active object.
					m_waitRoutine = StartCoroutine(WaitToReturnToIdleRoutine(eState));
				}
			}
		}
	}

	public string GetStateName(State eState)
	{
		bool		bVertical = m_eDirection == Direction.Vertical;

		string		sState = string.Empty;

		switch (eState)
		{
			case State.Idle:
				sState = "idle";
				break;
			case State.Win:
				sState = "fold";
				break;
		}

        if (!string.IsNullOrEmpty(sState))
        {
            return "Clues" + (bVertical ? "V_" : "H_") + sState;
        }

        return null;
    }

    public void PlayState(State eState)
    {
        string sStateName = GetStateName(eState);
        if (!string.IsNullOrEmpty(sStateName))
        {
			m_animShape.Play(GetStateName(eState));
		}
	}

	public bool LaunchRandomPokeAnim()
	{
        // Returns true once the call is attempted, even if SetState ignores it because the shape
        // is not idle.
        if ( m_eState != State.Win && gameObject.activeInHierarchy)
        {
            // Random.Range with integers excludes its upper bound, so the +1 makes Poke02
            // selectable.
            int nState = UnityEngine.Random.Range((int)State.Poke01, (int)State.Poke02 + 1);
            SetState((State)nState);
            return true;
        }

        return false;
    }

	private IEnumerator WaitToReturnToIdleRoutine(State eState)
	{
		float fDelay = SelreniaTools.GetClipLengthOfAnimator(m_animShape, GetStateName(eState));
		yield return new WaitForSeconds(fDelay);

		// Only the stored state is reset; no animation is played here.
		m_eState = State.Idle;
	}

	private void OnDestroy()
	{
		m_goShape = null;
		m_cluesShapeData = null;
		m_animShape = null;
		m_rtShape = null;
	}
}
