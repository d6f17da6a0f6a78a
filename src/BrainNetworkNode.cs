/*
 * Displays one neuron node of a brain-network view. StartImpulse runs a coroutine that sends the
 * Awake trigger after an optional delay and the Sleep trigger after the lifetime. The node counts
 * as free while no such coroutine is stored.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class BrainNetworkNode : MonoBehaviour
{
    #region INSPECTOR_ATTRIBUTES
    [SerializeField] private Animator m_animator;
    [SerializeField] private Sprite[] m_sprNeuronArray;
    [SerializeField] private Sprite[] m_sprHaloArray;
    [SerializeField] private Sprite[] m_sprEnergizeArray;
    [SerializeField] private Image m_imgNeuron;
    [SerializeField] private Image m_imgHalo;
    [SerializeField] private Image m_imgEnergize;
    #endregion

    #region CONSTANTS
    public enum State
    {
        Awake,
        Sleep,

        Count
    }
    #endregion

    #region INTERNALS
    private BrainNetworkView.ColorType m_eColorType;
    private Coroutine m_routine;
    private int m_nNumNode;
    #endregion

    #region PROPERTIES
    public int nNumNode { get { return m_nNumNode; } }
    public BrainNetworkView.ColorType eColorType { get { return m_eColorType; } }
    public bool bIsFree { get { return (m_routine == null); } }
    #endregion

    #region PUBLIC_METHODS
    public void SetNumNode(int nNumNode)
    {
        m_nNumNode = nNumNode;
    }

    public void SetColor(BrainNetworkView.ColorType eColor)
    {
        m_eColorType = eColor;

        int nNumType = (int)eColor;

        // The color's enum value indexes all three sprite arrays, so each array must list its
        // sprites in ColorType order.
        m_imgNeuron.sprite = m_sprNeuronArray[nNumType];
        m_imgHalo.sprite = m_sprHaloArray[nNumType];
        m_imgEnergize.sprite = m_sprEnergizeArray[nNumType];
    }

    public bool StartImpulse(BrainNetworkView.ColorType eType, float fLifeTime, float fDelay = 0f)
    {
        // A busy node with the same color refuses and returns false, leaving its current impulse
        // running; an idle node or a different color is accepted.
        if (bIsFree || (eType != m_eColorType))
        {
            SetColor(eType);

            // Stopping the old routine skips its Sleep trigger; the new routine sends its own
            // Awake and Sleep.
            if (m_routine != null)
            {
                StopCoroutine(m_routine);
            }

            m_routine = StartCoroutine(ImpulseRoutine(fLifeTime, fDelay));

            return true;
        }

        return false;
    }

    public void SetState(State eState)
    {
        m_animator.SetTrigger(eState.ToString());
    }
    #endregion

    #region PRIVATE_METHODS
    private IEnumerator ImpulseRoutine(float fLifeTime, float fDelay)
    {
        if (fDelay > 0f)
        {
            yield return new WaitForSeconds(fDelay);
        }

        SetState(State.Awake);

        yield return new WaitForSeconds(fLifeTime);

        SetState(State.Sleep);

        // Cleared only when the routine completes normally, which makes bIsFree true again.
        m_routine = null;
    }
    #endregion
}
