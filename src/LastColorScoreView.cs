/*
 * Drives a last-colour score display through an Animator, with visibility as the Visible bool and
 * a Bounce trigger, and gives out the item and score roots for callers to place.
 */
using UnityEngine;

public class LastColorScoreView : MonoBehaviour
{
    [SerializeField]
    private GameObject m_goItemRoot = null;
    [SerializeField]
    private GameObject m_goScoreRoot = null;
    [SerializeField]
    private Animator m_animator = null;
    [SerializeField]
    private RectTransform m_bonusPointsFromDurationTransform = null;

    public Transform trItem
    {
        get
        {
            return m_goItemRoot.transform;
        }
    }

    public Transform trScore
    {
        get
        {
            return m_goScoreRoot.transform;
        }
    }

    public void SetVisible(bool bVisible, float fSpeed = 1.0f)
    {
        // Speed applies to the whole Animator, so it stays at this value for later states as well.
        m_animator.speed = fSpeed;
        m_animator.SetBool("Visible", bVisible);
    }

    public void TriggerBounce()
    {
        m_animator.SetTrigger("Bounce");
    }

    public void EnableTransformForBonusPointsFromDuration(bool enable)
    {
        // Shows or hides the duration-bonus transform directly, without animation.
        m_bonusPointsFromDurationTransform.gameObject.SetActive(enable);
    }
}
