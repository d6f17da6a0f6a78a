/*
 * Shows a short feedback banner when a colour is selected. It tints its images, shows a fake cell
 * using the palette tile for that colour, and sets a localized message. A coroutine then waits for
 * the animator's current state to finish and either hides or destroys the object. If a previous
 * animation is still running, the component clones itself to play the new feedback and sets the
 * Destroy flag on the original, so the original destroys itself when its own animation ends.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChangeColorFeedback : MonoBehaviour
{
	private static readonly int ms_destroyAnimationBoolean = Animator.StringToHash("Destroy");

	public TextMeshProUGUI				m_text;
	public TextMeshProUGUI				m_textShadow;

	[SerializeField]
	Image[]								m_imagesToColorize;

	[SerializeField]
	CellFullView						m_fakeCell;

	[SerializeField, Header("Localization")]
	string								m_message;

	private Animator					m_animator;
	private Coroutine					m_animationRoutine;
	private ConstantColorPalette		m_constantPalette;
	/// <summary>
	/// A private copy of the shadow text's material, so that changing its underlay colour does not
	/// tint other texts that share the font material.
	/// </summary>
	private Material					m_shadowMaterial;

	public ChangeColorFeedback SelectColor(int nColorId, Color color)
	{
		// A null routine means no feedback is currently playing on this instance, so it can be
		// reused directly.
		if (m_animationRoutine == null)
		{
			for (int i = 0; i < m_imagesToColorize.Length; i++)
			{
				m_imagesToColorize[i].color = color;
			}
		
			Color cellColor = lwSingletonMonoBehaviour<GameSingleton>.instance.context.currentLevelView.currentPaletteModel.GetColor(nColorId);
			m_fakeCell.SetColorTile(m_constantPalette.GetColorTile(cellColor));
			m_fakeCell.gameObject.SetActive(true);
			m_textShadow.outlineColor = color;
			m_shadowMaterial.SetColor(ShaderUtilities.ID_UnderlayColor, color);
			m_text.text = lwSingletonMonoBehaviour<GameSingleton>.instance.langManager.GetString(m_message);
			m_textShadow.text = m_text.text;
			gameObject.SetActive(true);
			m_animationRoutine = StartCoroutine(DeactivateGameObjectWhenAnimationsHaveEnded());
			return this;
		}

		// A clone starts with no running routine because the private field is not serialized, so
		// its SelectColor call below takes the reuse branch.
		ChangeColorFeedback f = Instantiate(this);
		f.transform.SetParent(transform.parent, false);
		f.transform.localPosition = transform.localPosition;
		f.transform.localRotation = transform.localRotation;
		f.transform.localScale = transform.localScale;
		// Placed just after the original in sibling order so the new feedback draws above the one
		// that is fading out.
		f.transform.SetSiblingIndex(transform.GetSiblingIndex() + 1);
		f.SelectColor(nColorId, color);

		m_animator.SetBool(ms_destroyAnimationBoolean, true);

		return f;
	}

    void Awake()
    {
        m_animator = GetComponent<Animator>();
        // Kept hidden until the first SelectColor activates it.
        gameObject.SetActive(false);
		Animator fakeCellAnimator = m_fakeCell.GetComponent<Animator>();
		fakeCellAnimator.enabled = false;
		m_fakeCell.gameObject.SetActive(false);
		m_constantPalette = lwSingletonMonoBehaviour<GameSingleton>.instance.constantColorPalette;
		// Creates the per-instance material that OnDestroy later releases.
		m_shadowMaterial = new Material(m_textShadow.fontSharedMaterial);
		m_textShadow.fontSharedMaterial = m_shadowMaterial;
	}

	private void OnDestroy()
	{
		m_constantPalette = null;
		m_animator = null;
		if (m_shadowMaterial != null)
		{
			Destroy(m_shadowMaterial);
			m_shadowMaterial = null;
		}
	}

	private IEnumerator DeactivateGameObjectWhenAnimationsHaveEnded()
	{
		bool hasAnimationsEnded= false;
		while (!hasAnimationsEnded)
		{
			// Only checks the state once layer 0 is out of any transition, then treats a
			// normalized time of 1 or more as finished.
			if (!m_animator.IsInTransition(0))
			{
				AnimatorStateInfo stateInfo = m_animator.GetCurrentAnimatorStateInfo(0);

				if( stateInfo.normalizedTime >= 1.0f)
				{
					hasAnimationsEnded = true;
				}
			}

			yield return null;
		}


		// An instance that was superseded by a clone is removed; otherwise it is hidden and marked
		// reusable.
		if (m_animator.GetBool(ms_destroyAnimationBoolean))
		{
			Destroy(gameObject);
		}
		else
		{ 
			m_animationRoutine = null;
			gameObject.SetActive(false);
		}
	}
}
