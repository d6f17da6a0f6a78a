/*
 * Shows a countdown special cell (poison bomb or remove bomb) and plays its explosion. UpdateValue
 * refreshes the text, its color and the Danger/Critical animator flags. Explode stores a
 * completion action and starts ExplodeRoutine, which raises the sorting layer, waits 0.3 s, starts
 * a type-specific lwEffect animation and polls m_bIsAnimated until an effect callback clears it.
 * It then sets End and runs the completion action once. The two structs carry the explosion input:
 * a move target for poison, or a delegate that yields the cell views to pull in for remove.
 * OnDestroy stops the routine and still runs the pending completion action.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Explosion input for a poison bomb: how long the cell travels and the world position it travels
/// to.
/// </summary>
public struct PoisonCountdownExplodeData {
	public float fDuration;
	public Vector3 vTgtPos;

	public PoisonCountdownExplodeData(float _fDuration, Vector3 _vTgtPos) {
		fDuration = _fDuration;
		vTgtPos = _vTgtPos;
	}
}

/// <summary>
/// Lets the remove animation look up the cell views only when it plays, through the stored delegate
/// and cell index lists.
/// </summary>
public struct RemoveCountdownExplodeData {
	public delegate List<CellFullView> GetCellFullViewDelegate(List<int> removedCellList, List<int> lockedCellList);
	private GetCellFullViewDelegate getCellDlg;
	private List<int> removedCellsList;
	private List<int> lockedCellsList;

	public RemoveCountdownExplodeData(GetCellFullViewDelegate _getCellDlg, List<int> _removedCellsList, List<int> _lockedCellsList) {
		getCellDlg = _getCellDlg;
		removedCellsList = _removedCellsList;
		lockedCellsList = _lockedCellsList;
	}

	/// <summary>
	/// Returns null when the delegate or the removed list is missing; the locked list is passed on
	/// as-is and may be null.
	/// </summary>
	public List<CellFullView> GetCellFullViewsList() {
		if (getCellDlg != null && removedCellsList != null) {
			return getCellDlg(removedCellsList,lockedCellsList);
		}
		return null;
	}
}

public class SpecialCellCountdown : MonoBehaviour {
    // CONSTANTS
    private const int nDANGER_VALUE = 3;
    private const int nCRITICAL_VALUE = 1;

    // PUBLIC MEMBERS
    public Image m_imgBkg;
    public TextMeshProUGUI m_txtValue;
    public Animator m_txtAnimator;
    public Animator m_cellAnimator;

    // PROTECTED / PRIVATE MEMBERS
    private GameEnums.CellSpecialState m_eSpecialType;
    public GameEnums.CellSpecialState specialType {
        get { return m_eSpecialType; }
    }

    protected bool m_bIsAnimated;
    /// <summary>
    /// Runs at most once per Explode, because PlayEndOfAnimationAction nulls it after invoking it.
    /// </summary>
    private System.Action m_onEndAnimationAction;
    private Coroutine m_animationRoutine;

    // destroy callback
    private System.Action m_destroyCbk;

    // METHODS
    public void Init(Transform parent) {
        transform.SetParent(parent);
    }

    public void SetInitialValue(int nMax, GameEnums.CellSpecialState eSpecialType) {
        UpdateValue(nMax, true);
        m_eSpecialType = eSpecialType;
    }

    /// <summary>
    /// Sets the text only; the color and animator flags are left untouched.
    /// </summary>
    public void ForceValue(int nValue) {
        m_txtValue.text = nValue.ToString();
    }

    /// <summary>
    /// After init, the flags are set only when a value lands exactly on a threshold: counting 4→3
    /// sets Danger, 3→2 sets nothing, 2→1 sets Critical. At init, a value below a threshold also
    /// sets its flag, so starting at 1 sets both. The flags are never cleared here; ResetAnimator
    /// clears them.
    /// </summary>
    public virtual void UpdateValue(int nValue, bool bInit = false) {
        ForceValue(nValue);
        if (nValue > 2) {
            m_txtValue.color = Color.white;
        } else {
            m_txtValue.color = new Color32(229, 67, 67, 255);
        }

        if (m_txtAnimator != null) {
            m_txtAnimator.Play(0);
        }

        if (m_cellAnimator != null) {
            if (nValue == nDANGER_VALUE || (bInit && nValue < nDANGER_VALUE)) {
                m_cellAnimator.SetBool("Danger", true);
            }
            if (nValue == nCRITICAL_VALUE || (bInit && nValue < nCRITICAL_VALUE)) {
                m_cellAnimator.SetBool("Critical", true);
            }
        }
    }

    public void Explode(object explosionData, System.Action onEndAnimationAction) {
        m_onEndAnimationAction = onEndAnimationAction;
        // The handle is kept so PlayEndOfAnimationAction(true) can stop this routine early.
        m_animationRoutine = StartCoroutine(ExplodeRoutine(explosionData));
    }

    protected virtual IEnumerator ExplodeRoutine(object explosionData) {
        //Always on a ui canvas, too fancy to change the structure :p
        ChangeSortingLayer("MenuFX");

        if (m_cellAnimator != null) {
            m_cellAnimator.SetBool("Active", true);
        }

        //Wait for the clue to do it's own blinking
        yield return new WaitForSeconds(0.3f);

        // False means no effect was started, so the wait loop below is skipped and the routine
        // finishes straight away.
        m_bIsAnimated = PlayspecialAnimation(explosionData);
        while (m_bIsAnimated) {
            yield return null;
        }

        if (m_cellAnimator != null) {
            m_cellAnimator.SetBool("End", true);
        }

        PlayEndOfAnimationAction();
    }

    /// <summary>
    /// Clears all four animator bools that this class sets, so a reused cell starts without Danger,
    /// Critical, Active or End.
    /// </summary>
    public virtual void ResetAnimator() {
        if (m_cellAnimator != null) {
            m_cellAnimator.SetBool("End", false);
            m_cellAnimator.SetBool("Active", false);
            m_cellAnimator.SetBool("Danger", false);
            m_cellAnimator.SetBool("Critical", false);
        }
    }

    public virtual void PlayDestroyAnimation(System.Action dlg) {
        m_destroyCbk = dlg;
        // play animation
        m_cellAnimator.SetTrigger("Destroy");
        ChangeSortingLayer("MenuFX");
    }

    public void OnEndDestroyAnimation() {
        if (m_destroyCbk != null) {
            m_destroyCbk();
        }
    }

    /// <summary>
    /// A null or empty name removes the Canvas component on this object, dropping any sorting
    /// override. Any other name is applied through SetSorting with order 0.
    /// </summary>
    public void ChangeSortingLayer(string sLayerName) {
        Canvas c = gameObject.GetComponent<Canvas>();
        if (string.IsNullOrEmpty(sLayerName)) {
            if (c != null) {
                Destroy(c);
            }
        } else {
            SelreniaTools.SetSorting(this.gameObject, sLayerName, 0);
        }
    }

    /////
    //Protected / ration of the animator / private
    /////

    protected void PlayEndOfAnimationAction(bool bStopCoroutine = false) {
        if (bStopCoroutine) {
            if (m_animationRoutine != null) {
                StopCoroutine(m_animationRoutine);
                m_animationRoutine = null;
            }
        }
        if (m_onEndAnimationAction != null) {
            m_onEndAnimationAction();
            m_onEndAnimationAction = null;
        }
    }

    protected virtual void Awake() {
        m_txtValue.gameObject.AddComponent<CellViewItemFixedRotation>();
    }

    /// <summary>
    /// Ensures the completion action still runs when the object is destroyed mid-explosion.
    /// </summary>
    private void OnDestroy() {
        PlayEndOfAnimationAction(true);
    }

    /// <summary>
    /// The cast for each type throws if the data is of the other struct type; null data or any
    /// other special type starts nothing.
    /// </summary>
    private bool PlayspecialAnimation(object explosionData) {
        if (explosionData == null) {
            return false;
        }
        switch (m_eSpecialType) {
        case GameEnums.CellSpecialState.PoisonBomb:
            return PlayPoisonAnimation((PoisonCountdownExplodeData)explosionData);
        case GameEnums.CellSpecialState.RemoveBomb:
            return PlayRemoveAnimation((RemoveCountdownExplodeData)explosionData);
        default:
            return false;
        }
    }

    /////
    //Animatino methods
    /////

    private bool PlayPoisonAnimation(PoisonCountdownExplodeData data) {
        // The origin is passed as callback data, so the poison callbacks can return the cell to
        // its start after the move.
        Vector3 vOriginPos = transform.position;

        lwEffectMgr fxMng = lwEffectMgr.GetGameObjectEffectMng(gameObject);
        lwEffectMove fxMove = new lwEffectMove();
        fxMove.InitWithTime(vOriginPos, data.vTgtPos, data.fDuration);
        fxMng.AddEffect(fxMove, new lwEffectBase.lwEndEffectCbk(OnEndPoisonMove), vOriginPos);

        return true;
    }

    /// <summary>
    /// Each removed cell drifts toward this cell while shrinking from 1 to 0.1. Only cell 0's move
    /// carries OnEndMove, so the explosion wait ends when that first drift finishes. A null list
    /// returns false, and a list that exists returns true.
    /// </summary>
    private bool PlayRemoveAnimation(RemoveCountdownExplodeData data) {
        //Animate the deleted cells with the clue pos
        Vector3 vOrigimPos = transform.position;

        List<CellFullView> removedCellList = data.GetCellFullViewsList();
        if (removedCellList != null) {
            for (int i = 0; i < removedCellList.Count; i++) {
                lwEffectScale fxScale = new lwEffectScale(Vector3.one, Vector3.one*0.1f, 1.1f, false);
                Vector3 v = removedCellList[i].transform.position;
                // Copies this cell's z so the offset dV lies in the x/y plane.
                v.z = vOrigimPos.z;
                Vector3 dV = (vOrigimPos - v);
                // Turns dV by 90° counterclockwise and scales it by 1.5 to get the drift vector;
                // for example dV = (2, 0) gives n = (0, 3).
                Vector3 n = new Vector3(-dV.y, dV.x)*1.5f;
                lwEffectDrift fxMove = new lwEffectDrift(v, vOrigimPos, n, 1f, false);

                lwEffectMgr fxMng = lwEffectMgr.GetGameObjectEffectMng(removedCellList[i].gameObject);
                if (i == 0) {
                    fxMng.AddEffect(fxMove, new lwEffectBase.lwEndEffectCbk(OnEndMove));
                } else {
                    fxMng.AddEffect(fxMove);
                }
                fxMng.AddEffect(fxScale, new lwEffectBase.lwEndEffectCbk(OnEndRemoveScale), removedCellList[i]);
            }
            return true;
        }

        return false;
    }

    /////
    //Callbacks / events
    /////

    private void OnEndRemoveScale(object data) {
        // Runs when a removed cell finishes shrinking and destroys that cell's GameObject.
        CellFullView cell = (CellFullView)data;
        if (cell != null) {
            Destroy(cell.gameObject);
        }
    }

    private void OnEndMove(object data) {
        m_bIsAnimated = false;
    }

    /// <summary>
    /// Clears the flag at once so ExplodeRoutine can finish. The cell then holds its target
    /// position for one more second before OnEndPoisonWait moves it back to its origin.
    /// </summary>
    private void OnEndPoisonMove(object data) {
        m_bIsAnimated = false;

        lwEffectMgr fxMng = lwEffectMgr.GetGameObjectEffectMng(gameObject);
        fxMng.AddEffect(new lwEffectWait(1f), new lwEffectBase.lwEndEffectCbk(OnEndPoisonWait), data);
    }

    private void OnEndPoisonWait(object data) {
        Vector3 vOriginPos = (Vector3)data;
        transform.position = vOriginPos;
    }
}
