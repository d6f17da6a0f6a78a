/*
 * Displays one link of a brain-network view. Init takes the link sprite whose array index equals
 * the color's enum value, then fires the Impulse animator trigger, named by the enum's string,
 * every half second. FadeOut fades the canvas group to zero and then destroys the object.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class BrainNetworkLink : MonoBehaviour
{
    #region INSPECTOR_ATTRIBUTES
    [SerializeField] private Animator m_animator;
    [SerializeField] private Sprite[] m_sprLinkArray;
    [SerializeField] private lwMeshImage m_imgLink;
    [SerializeField] private CanvasGroup m_canvasGroup;
    #endregion

    #region CONSTANTS
    public enum State
    {
        Impulse,

        Count
    }
    #endregion

    #region PUBLIC_METHODS
    public void Init(BrainNetworkView.ColorType eColor, float fDuration)
    {
        int nNumType = (int)eColor;

        m_imgLink.sprite = m_sprLinkArray[nNumType];

        StartCoroutine(ImpulseRoutine(fDuration));
    }

    public void SetState(State eState)
    {
        m_animator.SetTrigger(eState.ToString());
    }

    public void FadeOut(float fDuration)
    {
        StartCoroutine(SelreniaTools.FadeCanvasGroupRoutine(m_canvasGroup, fDuration, 0f, 1f, 0f, () =>
        {
            Destroy(gameObject);
        }));
    }

    private IEnumerator ImpulseRoutine(float fDuration)
    {
        float fTime = Time.time;
 
        while ((Time.time - fTime) < fDuration)
        {
            // The wait comes after the time check, so triggers can land up to 0.5 s past
            // fDuration; e.g. fDuration 1.2 fires at 0.5, 1.0 and 1.5 s.
            yield return new WaitForSeconds(0.5f);

            SetState(State.Impulse);
        }
    }
    #endregion
}
