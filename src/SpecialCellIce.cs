/*
 * Shows an ice layer whose remaining strength drives the animator Level integer. Any later change
 * also fires the OnBreak trigger. SetInitialValue sets the level without a break, then randomly
 * rotates and mirrors m_secondTransform so neighbouring ice tiles look different; bIsAlive holds
 * while strength is above zero.
 */
using UnityEngine;

public class SpecialCellIce : MonoBehaviour {
    [SerializeField]
    private Animator m_cellAnimator = null;
    [SerializeField]
    private RectTransform m_secondTransform = null;

    /// <summary>
    /// Parameter hashes are computed once and shared by all instances.
    /// </summary>
    private static readonly int ms_onBreakAnimationTrigger = Animator.StringToHash("OnBreak");
    private static readonly int ms_levelAnimationInteger = Animator.StringToHash("Level");

    private int m_nValue = 0;
    public bool bIsAlive {
        get { return m_nValue > 0; }
    }

    public void SetInitialValue(int nMax) {
        UpdateValue(nMax, true);

        //Randomize angle & mirror
        int nRandAngle = Random.Range(0, 4);
        // Four quarter turns times four mirror combinations give 16 possible looks.
        m_secondTransform.localRotation = Quaternion.AngleAxis(90f * nRandAngle, Vector3.forward);

        int nRandMirrorX = Random.Range(0, 2);
        int nRandMirrorY = Random.Range(0, 2);
        m_secondTransform.localScale = new Vector3(nRandMirrorX == 1 ? -1f : 1f, nRandMirrorY == 1 ? -1f : 1f, 1f);
    }

    public void UpdateValue(int nValue, bool bInit = false) {
        // An unchanged value is ignored, so repeats do not retrigger OnBreak. Because m_nValue
        // starts at 0, SetInitialValue(0) never writes Level.
        if (m_nValue != nValue) {
            m_nValue = nValue;

            m_cellAnimator.SetInteger(ms_levelAnimationInteger, m_nValue);

            if (!bInit) {
                m_cellAnimator.SetTrigger(ms_onBreakAnimationTrigger);
            }
        }
    }

	private void Awake() {
        gameObject.AddComponent<CellViewItemFixedRotation>();
	}

    private void OnDestroy() {
        m_cellAnimator = null;
    }
}
