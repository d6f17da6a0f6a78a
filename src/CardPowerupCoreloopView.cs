/*
 * Drives one circular power-up gauge, from setting up its button to launching the power. Init
 * parents the button content and sets click, drag and tooltip according to the trigger type.
 * Progress goes from the public SetProgress through UpdateAnim to FillRoutine, which interpolates
 * the fill each frame and tells the HUD when the gauge crosses full. A full gauge goes through
 * LaunchPowerActivationRoutine, which raises m_bIsInPowerActivation; fills that wait on that flag
 * stay held until the animation event OnLaunchPower clears it and hands the next queued cell id to
 * the launch listeners. Awake must run before Init, because it fetches the button, the drag
 * handler and the queue.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ParticlePlayground;

public class CardPowerupCoreloopView : MonoBehaviour {
	/// <summary>
	/// Listeners receive the cell id that OnLaunchPower takes from the front of
	/// m_launchCellIdQueue.
	/// </summary>
	public delegate void OnLaunchPowerCbk(int nCellId);

	/// <summary>
	/// Listeners receive m_nNumPowerIdx when the button is clicked, which Init wires only for the
	/// non-Automatic trigger types.
	/// </summary>
	public delegate void OnPowerTriggeredCbk(int nPowerIdx);

	//-------------------------------------------------------------------------
	#region Events inspector serialized fields

	//-------------------------------------------------------------------------
	[SerializeField] private RectTransform m_powerUpParent;
	[SerializeField] protected Animator m_animator;
	[SerializeField] private Image m_imgPowerUpOff;
	[SerializeField] protected RectTransform rectGauge;
	[SerializeField] protected Image m_imgProgress;
	[SerializeField] protected Image m_imgProgressFX;
	[SerializeField] protected GameObject m_goResetFx;
	[SerializeField] private GameObject m_goFillingFx;
	[SerializeField] private Image m_imgGlowFx;
	/// <summary>
	/// SetColor recolours each entry; a null array is skipped.
	/// </summary>
	[SerializeField] private ParticlePlayground.PlaygroundParticlesC[] m_particlesToColorArray;
	/// <summary>
	/// Rotated by the private SetProgress, one full turn for the whole gauge, so a progress of 0.25
	/// gives -90 degrees around Z.
	/// </summary>
	[SerializeField] private Transform m_trCursorFX;
	#endregion
	//-------------------------------------------------------------------------
	//-------------------------------------------------------------------------
	#region Events private members

	//-------------------------------------------------------------------------
	private PowerUpDragHandler m_powerUpDragHandler;
	private OnLaunchPowerCbk m_onLaunchPowerCbk;
	private OnPowerTriggeredCbk m_onPowerTriggeredCbk;
	/// <summary>
	/// First in, first out: each OnLaunchPower with a listener consumes one id, so ids must be
	/// enqueued before the launch animation event fires. Queue.Dequeue throws
	/// InvalidOperationException on an empty queue.
	/// </summary>
	private Queue<int> m_launchCellIdQueue;
	/// <summary>
	/// Handle of the latest fill coroutine, stopped before a new fill starts so two fills never
	/// write the gauge at once. The activation routine is not stored here.
	/// </summary>
	private Coroutine m_fillRoutine;
	/// <summary>
	/// Last value written by the private SetProgress; it is the start of the next interpolation and
	/// the value UpdateAnim compares against.
	/// </summary>
	private float m_fCurrentProgress;
	/// <summary>
	/// Stays -1 until Init stores the index that is passed to the triggered callbacks.
	/// </summary>
	private int m_nNumPowerIdx = -1;
	/// <summary>
	/// True from the moment LaunchPowerActivationRoutine claims it until OnLaunchPower; it
	/// serialises activations and holds back fills started with bWaitEndOfPowerActivation.
	/// </summary>
	private bool m_bIsInPowerActivation;
	private TooltippableImage m_tooltippable;
	//
	private bool m_bIsSelected;
	private GameObject m_powerUpButtonContent;
	private Button m_button;
	#endregion
	//-------------------------------------------------------------------------
	//
	//-------------------------------------------------------------------------
	#region Events Components

	//-------------------------------------------------------------------------
	public Transform trPowerIcon {
		get { return m_powerUpParent; }
	}
	//
	public bool bIsSelected {
		get { return m_bIsSelected; }
	}
	#endregion
	//-------------------------------------------------------------------------
	//-------------------------------------------------------------------------
	#region Events Public methods

	//-------------------------------------------------------------------------
	public void Init(GameObject buttonContent, string sTip, int nPowerIdx) {
		m_powerUpButtonContent = buttonContent;
		m_tooltippable = null;
		// A null content leaves the tooltip null, so the Automatic branch below then needs content
		// carrying a TooltippableImage.
		if (m_powerUpButtonContent != null) {
			// Passing false keeps the content's local position, rotation and scale under the new
			// parent rather than its world placement.
			m_powerUpButtonContent.transform.SetParent(m_powerUpParent, false);
			m_tooltippable = m_powerUpButtonContent.GetComponentInChildren<TooltippableImage>();
		}
		m_nNumPowerIdx = nPowerIdx;
		// Automatic keeps the tooltip and turns off click and drag; other trigger types drop the
		// tooltip and fire on click.
		if (GameParams.POWER_TRIGGER_TYPE == GameEnums.PowerTriggertype.Automatic) {
			// Automatic mode needs no click or drag, so both components are disabled and only the
			// tooltip describes the power.
			m_tooltippable.ForceDescription(sTip);
			m_button.enabled = false;
			m_powerUpDragHandler.enabled = false;
		}
		else {
			GameObject.Destroy(m_tooltippable);
			m_tooltippable = null;
			m_button.onClick.AddListener(OnPowerTriggered);
			// Only ManualSelection sets up dragging the icon; the other manual mode relies on the
			// click listener alone.
			if (GameParams.POWER_TRIGGER_TYPE == GameEnums.PowerTriggertype.ManualSelection)
				m_powerUpDragHandler.Init(trPowerIcon.gameObject, nPowerIdx);
		}
		// Uses the private overload, so the gauge empties instantly without a coroutine or
		// animator trigger, and m_fCurrentProgress becomes 0.
		SetProgress(0f);
	}
	//
	public void AddLaunchPowerCallback(OnLaunchPowerCbk cbk) {
		// Multicast: adding the same delegate twice makes it run twice per launch.
		m_onLaunchPowerCbk += cbk;
	}
	//
	public void RemoveLaunchPowerCallback(OnLaunchPowerCbk cbk) {
		m_onLaunchPowerCbk -= cbk;
	}
	//
	public void AddPowerTriggeredCallback(OnPowerTriggeredCbk cbk) {
		m_onPowerTriggeredCbk += cbk;
	}
	//
	public void RemovePowerTriggeredCallback(OnPowerTriggeredCbk cbk) {
		m_onPowerTriggeredCbk -= cbk;
	}
	//
	public void EnqueueLaunchCellId(int nCellId) {
		m_launchCellIdQueue.Enqueue(nCellId);
	}
	//
	public int DequeueLaunchCellId() {
		// Throws InvalidOperationException if nothing was enqueued.
		int nCellId = m_launchCellIdQueue.Dequeue();
		return nCellId;
	}
	//
	public void SetDragDlg(HUD.OnDragEvents dragEventCbk) {
		if (m_powerUpDragHandler != null) {
			if (dragEventCbk != null) {
				// SetDragDlg replaces the caller-facing delegate, then AddDragDlg appends
				// OnDragEvents so the gauge animator follows drag start and end too.
				m_powerUpDragHandler.SetDragDlg(dragEventCbk);
				m_powerUpDragHandler.AddDragDlg(OnDragEvents);
			} else {
				// A null delegate also turns dragging off.
				m_powerUpDragHandler.SetDragDlg(null);
				m_powerUpDragHandler.SetDragEnable(false);
			}
		}
	}
	//
	public void SetSelected(bool bSelected) {
		m_bIsSelected = bSelected;
		SetBoolAnim("GaugeSelected", bSelected);
	}
	//
	public void SetColor(Color color) {
		m_imgGlowFx.color = color;
		m_imgProgress.color = color;
		m_imgProgressFX.color = color;
		if (m_particlesToColorArray != null) {
			for (int nIdx = 0; nIdx < m_particlesToColorArray.Length; nIdx++) {
				SelreniaTools.SetPlaygroundParticlesColor(m_particlesToColorArray[nIdx], color);
			}
		}
	}
	//
	public void SetSpriteOff(Sprite sprite) {
		m_imgPowerUpOff.sprite = sprite;
	}
	// animation events management
	public void OnLaunchPower() {
		// Animation event: a cell id is consumed only when a launch listener exists. The
		// activation flag is cleared in every case, which releases any fill or activation routine
		// waiting on it.
		if (m_onLaunchPowerCbk != null) {
			lwSingletonMonoBehaviour<GameSingleton>.instance.sound.PlayBoost(SoundManager.Boost.BoostAnim);
			int nCellId = DequeueLaunchCellId();
			m_onLaunchPowerCbk(nCellId);
		}
		m_bIsInPowerActivation = false;
	}
	public void OnProgressBarUnfill(float fDuration) {
	}
	public void OnProgressBarFillLeft() {
	}
	public void OnProgressBarFillRight() {
	}
	//
	public void SetProgress(float fProgress, bool bPowerGaugeFull, float fAnimDuration) {
		// StartCoroutine cannot run on an inactive object, so an inactive gauge ignores the update
		// and keeps its old progress.
		if (!gameObject.activeInHierarchy) return;
		UpdateAnim(fProgress, bPowerGaugeFull, fAnimDuration);
	}
	//
	public void SetProgressEmpty(float fAnimDuration, bool bError = false) {
		if (!gameObject.activeInHierarchy) return;
		if (m_fillRoutine != null) {
			StopCoroutine(m_fillRoutine);
		}
		// Drains to 0 over fAnimDuration after a 0.5 s delay, without waiting on the activation
		// flag.
		m_fillRoutine = StartCoroutine(FillRoutine(0f, fAnimDuration, 0.5f));
		TriggerAnim(bError ? "GaugeError" : "GaugeFull");
		if (bError) {
			SetColor(Color.red);
			// After two seconds the colour goes back to white, not to the colour set before the
			// error.
			StartCoroutine(SelreniaTools.Delay(2f, ()=>{
				SetColor(Color.white);
			}));
		}
		if (m_powerUpDragHandler != null) {
			m_powerUpDragHandler.SetDragEnable(false);
			// Drag is turned off before the handler is told the drag ended, with the error flag
			// passed along.
			m_powerUpDragHandler.EndOfDrag(bError);
		}
	}
	//
	public void Bounce() {
		TriggerAnim("GaugeBounce");
	}
	//
	public void ResetAnim() {
		TriggerAnim("GaugeReset");
		if (m_powerUpDragHandler != null) {
			m_powerUpDragHandler.SetDragEnable(false);
		}
	}
	//
	public void DisableAnim() {
		SetProgress(0f);
		TriggerAnim("GaugeReset");
		// Update(0) makes the animator apply the reset trigger now, because once it is disabled
		// the trigger would never be evaluated.
		m_animator.Update(0);
		m_animator.enabled = false;
		m_imgPowerUpOff.gameObject.SetActive(false);
	}
	//
	public void DisableTooltip() {
		if (m_tooltippable != null) {
			m_tooltippable.enabled = false;
		}
	}
	#endregion
	//-------------------------------------------------------------------------
	//-------------------------------------------------------------------------
	#region Unity API

	//-------------------------------------------------------------------------
	void Awake() {
		// Created here because EnqueueLaunchCellId and OnLaunchPower can run before or without
		// Init.
		m_launchCellIdQueue = new Queue<int>();
		m_button = GetComponent<Button>();
		m_powerUpDragHandler = GetComponent<PowerUpDragHandler>();
	}
	//

	protected void OnDestroy() {
		// Content that is already inactive is not destroyed here; the reference is dropped either
		// way.
		if (m_powerUpButtonContent != null && m_powerUpButtonContent.activeSelf) {
			GameObject.Destroy(m_powerUpButtonContent);
		}
		m_powerUpButtonContent = null;
		m_onLaunchPowerCbk = null;
		m_onPowerTriggeredCbk = null;
		m_launchCellIdQueue = null;
	}
	#endregion
	//-------------------------------------------------------------------------
	//-------------------------------------------------------------------------
	#region Events private methods

	//-------------------------------------------------------------------------
	bool OnDragEvents(HUD.DragEvents evt, object data) {
		switch (evt) {
			case HUD.DragEvents.Start: {
				SetBoolAnim("GaugeDrag", true);
			}
			break;
			case HUD.DragEvents.End: {
				SetBoolAnim("GaugeDrag", false);
			}
			break;
		}
		// Always false, whatever the event.
		return false;
	}
	//
	void OnPowerTriggered() {
		if (m_onPowerTriggeredCbk != null) {
			m_onPowerTriggeredCbk(m_nNumPowerIdx);
		}
	}
	#endregion
	//-------------------------------------------------------------------------
	//-------------------------------------------------------------------------
	#region Events private methods

	//-------------------------------------------------------------------------
	//
	void SetProgress(float fProgress) {
		m_imgProgress.fillAmount = fProgress;
		m_imgProgressFX.fillAmount = fProgress;
		m_trCursorFX.localRotation = Quaternion.Euler(0f, 0f, -360f * fProgress);
		m_fCurrentProgress = fProgress;
	}
	//
	void UpdateAnim(float fProgress, bool bPowerGaugeFull, float fDuration) {
		// Repeated identical targets are skipped unless the full flag is set; for example, two
		// calls with 0.5 do nothing the second time once a fill has written 0.5.
		if (m_fCurrentProgress == fProgress && !bPowerGaugeFull) {
			return;
		}
		if (m_fillRoutine != null) {
			StopCoroutine(m_fillRoutine);
		}
		TriggerAnim("GaugeFill");
		if (bPowerGaugeFull) {
			// The activation routine is not stored in m_fillRoutine, so a later fill does not stop
			// it.
			StartCoroutine(LaunchPowerActivationRoutine(fDuration));
		} else {
			// Passes true so this fill waits until any running activation has been launched.
			m_fillRoutine = StartCoroutine(FillRoutine(fProgress, fDuration, 0f, true));
			// In the manual modes a target of exactly 1 makes the gauge blink and enables dragging
			// the power.
			if (GameParams.POWER_TRIGGER_TYPE != GameEnums.PowerTriggertype.Automatic && fProgress == 1f) {
				TriggerAnim("GaugeBlink");
				if (m_powerUpDragHandler != null) {
					m_powerUpDragHandler.SetDragEnable(true);
				}
			}
		}
	}
	//
	void TriggerAnim(string sName) {
		// Triggers sent to a missing, uninitialised or inactive animator are dropped, not queued.
		if (m_animator != null && m_animator.isInitialized && m_animator.isActiveAndEnabled) {
			m_animator.SetTrigger(sName);
		}
	}
	//
	void SetBoolAnim(string sName, bool bValue) {
		if (m_animator != null && m_animator.isInitialized && m_animator.isActiveAndEnabled) {
			m_animator.SetBool(sName, bValue);
		}
	}
	//
	IEnumerator LaunchPowerActivationRoutine(float fDuration) {
		// Waits for any earlier activation to finish, then claims the flag. The flag stays set
		// until OnLaunchPower.
		while (m_bIsInPowerActivation) {
			yield return null;
		}
		m_bIsInPowerActivation = true;
		if (m_fCurrentProgress < 1f) {
			// Runs the fill inline with the default non-waiting flag; waiting would block forever,
			// because this routine holds the activation flag itself.
			yield return FillRoutine(1f, fDuration);
		}
		TriggerAnim("GaugeFull");
	}
	//
	IEnumerator FillRoutine(float fEnd, float fDuration, float fDelay = 0f, bool bWaitEndOfPowerActivation = false) {
		while (bWaitEndOfPowerActivation && m_bIsInPowerActivation) {
			yield return null;
		}
		if (fDelay > 0f) {
			yield return new WaitForSeconds(fDelay);
		}
		// Starts from the current value, so an interrupted fill continues smoothly from where it
		// stopped.
		float fStart = m_fCurrentProgress;
		float fTime = Time.time;
		// Time-based: for a start of 0.2, an end of 1 and a duration of 0.5 s, after 0.25 s the
		// ratio is 0.5 and the gauge shows 0.6. A zero duration skips the loop and jumps straight
		// to fEnd.
		while (Time.time - fTime < fDuration) {
			float fRatio = (Time.time - fTime) / fDuration;
			SetProgress(Mathf.Lerp(fStart, fEnd, fRatio));
			yield return null;
		}
		SetProgress(fEnd);
		// The HUD is told only when a fill crosses the full threshold, in either direction; fills
		// that stay on one side send nothing.
		if ((fStart >= 1f) && (fEnd < 1f)) {
			lwSingletonMonoBehaviour<GameSingleton>.instance.context.currentLevelView.hud.TriggerEvent(HUD.Events.PowerUpReadyToUse, false);
		}
		else if ((fStart < 1f) && (fEnd >= 1f)) {
			lwSingletonMonoBehaviour<GameSingleton>.instance.context.currentLevelView.hud.TriggerEvent(HUD.Events.PowerUpReadyToUse, true);
		}
	}
	#endregion
}
