/*
 * A UI element that opens a shared tooltip when clicked, filled with its localized title and
 * description plus serialized layout settings. Title and description are looked up in Awake, and a
 * language-change handler that refreshes them is subscribed there and removed in OnDestroy. A
 * click first calls SetParameters, which fetches the tooltip from GameSingleton and copies every
 * setting into it, and then ShowTooltip. Subclasses override that pair to add a sprite or
 * reference rect. Drag events are passed on to a parent ScrollRect and an optional EventTrigger,
 * and clicks are ignored from drag start to drag end.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TooltippableBase : Selectable, IBeginDragHandler, IDragHandler, IEndDragHandler, IEventSystemHandler, IPointerClickHandler {
	public string title {
		get {
			return this.m_sTitle;
		}
	}

	public string titleId {
		get {
			return this.sTitleId;
		}
	}

	public Tooltip tooltip {
		get {
			return this.m_tooltip;
		}
	}

	/// <summary>
	/// Without a valid GameSingleton nothing is looked up or subscribed. An empty title id gives an
	/// empty title, while an empty description id leaves the description as it was, null unless it
	/// was forced.
	/// </summary>
	protected override void Awake() {
		base.Awake();
		this.m_parentScrollRect = base.GetComponentInParent<ScrollRect>();
		if (lwSingletonMonoBehaviour<GameSingleton>.IsInstanceValid()) {
			lwLanguageManager langManager = lwSingletonMonoBehaviour<GameSingleton>.instance.langManager;
			if (!string.IsNullOrEmpty(this.sDescriptionId)) {
				this.m_sDescription = langManager.GetString(this.sDescriptionId);
			}
			if (string.IsNullOrEmpty(this.sTitleId)) {
				this.m_sTitle = string.Empty;
			} else {
				this.m_sTitle = langManager.GetString(this.sTitleId);
			}
			langManager.m_onLanguageChangedEvent = (lwLanguageManager.OnLanguageChanged)Delegate.Combine(langManager.m_onLanguageChangedEvent, new lwLanguageManager.OnLanguageChanged(this.OnLanguageChanged));
		}
	}

	/// <summary>
	/// Unlike Awake, this looks up both ids even when they are empty.
	/// </summary>
	private void OnLanguageChanged() {
		lwLanguageManager langManager = lwSingletonMonoBehaviour<GameSingleton>.instance.langManager;
		this.m_sDescription = langManager.GetString(this.sDescriptionId);
		this.m_sTitle = langManager.GetString(this.sTitleId);
	}

	/// <summary>
	/// Delegate.Remove matches by target and method, so the new delegate built here removes the
	/// handler added in Awake.
	/// </summary>
	protected override void OnDestroy() {
		if (lwSingletonMonoBehaviour<GameSingleton>.IsInstanceValid()) {
			lwLanguageManager langManager = lwSingletonMonoBehaviour<GameSingleton>.instance.langManager;
			langManager.m_onLanguageChangedEvent = (lwLanguageManager.OnLanguageChanged)Delegate.Remove(langManager.m_onLanguageChangedEvent, new lwLanguageManager.OnLanguageChanged(this.OnLanguageChanged));
		}
		base.OnDestroy();
	}

	protected override void OnTransformParentChanged() {
		base.OnTransformParentChanged();
		// Cached in Awake and here, so the ScrollRect is found again whenever the element is moved
		// under a new parent.
		this.m_parentScrollRect = base.GetComponentInParent<ScrollRect>();
	}

	/// <summary>
	/// A forced text lasts only until the next language change, which replaces it with the lookup
	/// of the stored id.
	/// </summary>
	public void ForceDescription(string s) {
		this.m_sDescription = s;
	}

	public void ForceTitle(string s) {
		this.m_sTitle = s;
	}

	/// <summary>
	/// Unlike Awake, this does not check that GameSingleton is valid or that the id is non-empty.
	/// </summary>
	public void ForceDescriptionId(string s) {
		this.sDescriptionId = s;
		this.m_sDescription = lwSingletonMonoBehaviour<GameSingleton>.instance.langManager.GetString(this.sDescriptionId);
	}

	public void ForceTitleId(string s) {
		this.sTitleId = s;
		if (string.IsNullOrEmpty(this.sTitleId)) {
			this.m_sTitle = string.Empty;
		} else {
			this.m_sTitle = lwSingletonMonoBehaviour<GameSingleton>.instance.langManager.GetString(this.sTitleId);
		}
	}

	public void SetBackgroundAlpha(float fAlpha) {
		this.m_fBackgroundAlpha = fAlpha;
	}

	public void SetUseArrow(bool bUseArrow) {
		this.m_bUseArrow = bUseArrow;
	}

	/// <summary>
	/// This must run before ShowTooltip, since it is what assigns m_tooltip. Each call appends this
	/// RectTransform to rtTargets.
	/// </summary>
	public virtual void SetParameters() {
		this.m_tooltip = lwSingletonMonoBehaviour<GameSingleton>.instance.GetTooltip(Tooltip.Type.Normal);
		this.m_tooltip.m_parameters.rtTargets.Add(base.GetComponent<RectTransform>());
		this.m_tooltip.m_parameters.sText = this.m_sDescription;
		this.m_tooltip.m_parameters.sTitle = this.m_sTitle;
		this.m_tooltip.m_parameters.eAlignment = this.m_alignment;
		this.m_tooltip.m_parameters.fBackgroundAlpha = this.m_fBackgroundAlpha;
		this.m_tooltip.m_parameters.bUseArrow = this.m_bUseArrow;
		this.m_tooltip.m_parameters.bEnableTapToContinueText = this.m_bEnableTapToContinue;
		this.m_tooltip.m_parameters.duplicateTargets = this.m_duplicateTargets;
		this.m_tooltip.m_parameters.fAdditionalHeight = this.m_fAdditionalHeight;
		this.m_tooltip.m_parameters.v2ThumbnailOffset = this.m_vThumbnailOffset;
		this.m_tooltip.m_parameters.fArrowOffsetX = this.m_fArrowOffsetX;
	}

	public void SetLoseEventsCatcher(EventTrigger loseEventsCatcher) {
		this.m_loseEventsCatcher = loseEventsCatcher;
	}

	public virtual void ShowTooltip(Action cbkClose = null) {
		this.m_tooltip.ShowWithoutThumbnail(cbkClose);
	}

	/// <summary>
	/// Stops scroll inertia and clamps an overscrolled position back into 0..1 (for example, 1.08
	/// becomes 1), so the scroll content is at rest before the tooltip is set up and shown.
	/// </summary>
	public void OnPointerClick(PointerEventData eventData) {
		if (this.m_bClickEnabled) {
			if (this.m_parentScrollRect != null) {
				this.m_parentScrollRect.StopMovement();
				this.m_parentScrollRect.horizontalNormalizedPosition = Mathf.Clamp01(this.m_parentScrollRect.horizontalNormalizedPosition);
				this.m_parentScrollRect.verticalNormalizedPosition = Mathf.Clamp01(this.m_parentScrollRect.verticalNormalizedPosition);
			}
			this.SetParameters();
			this.ShowTooltip(null);
		}
	}

	/// <summary>
	/// This component takes the drag events itself, so they are forwarded here to let the parent
	/// ScrollRect and catcher still receive them. Clicks are disabled only when one of these
	/// receivers exists.
	/// </summary>
	public void OnBeginDrag(PointerEventData eventData) {
		if (this.m_parentScrollRect != null) {
			this.m_bClickEnabled = false;
			this.m_parentScrollRect.OnBeginDrag(eventData);
		}
		if (this.m_loseEventsCatcher != null) {
			this.m_bClickEnabled = false;
			this.m_loseEventsCatcher.OnBeginDrag(eventData);
		}
	}

	public void OnDrag(PointerEventData eventData) {
		if (this.m_parentScrollRect != null) {
			this.m_parentScrollRect.OnDrag(eventData);
		}
		if (this.m_loseEventsCatcher != null) {
			this.m_loseEventsCatcher.OnDrag(eventData);
		}
	}

	/// <summary>
	/// Turns clicks back on, so the pointer release that ends a drag does not open the tooltip.
	/// </summary>
	public void OnEndDrag(PointerEventData eventData) {
		if (this.m_parentScrollRect != null) {
			this.m_parentScrollRect.OnEndDrag(eventData);
			this.m_bClickEnabled = true;
		}
		if (this.m_loseEventsCatcher != null) {
			this.m_loseEventsCatcher.OnEndDrag(eventData);
			this.m_bClickEnabled = true;
		}
	}

	/// <summary>
	/// These serialized settings are copied into the tooltip parameters on every SetParameters
	/// call.
	/// </summary>
	[SerializeField]
	protected Tooltip.Alignment m_alignment;

	[SerializeField]
	protected bool m_duplicateTargets;

	[SerializeField]
	protected float m_fAdditionalHeight;

	[SerializeField]
	protected float m_fArrowOffsetX;

	[SerializeField]
	protected float m_fBackgroundAlpha = 0.6f;

	[SerializeField]
	protected bool m_bUseArrow = true;

	[SerializeField]
	protected bool m_bEnableTapToContinue = true;

	[SerializeField]
	protected Vector2 m_vThumbnailOffset = Vector2.zero;

	[SerializeField]
	private string sTitleId;

	[SerializeField]
	private string sDescriptionId;

	[SerializeField]
	private EventTrigger m_loseEventsCatcher;

	/// <summary>
	/// Stays null until SetParameters runs.
	/// </summary>
	protected Tooltip m_tooltip;

	protected string m_sDescription;

	protected string m_sTitle;

	private ScrollRect m_parentScrollRect;

	private bool m_bClickEnabled = true;
}
