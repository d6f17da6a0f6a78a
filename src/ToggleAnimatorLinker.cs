/*
 * Mirrors a Toggle's state into a named Animator bool, using the nearest parent Animator when none
 * is assigned and syncing once in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleAnimatorLinker : MonoBehaviour
{
  private Toggle m_toggle;
  public Animator m_animator;
  public string m_sAnimatorBoolOnChange;
  public bool m_bExecuteOnStart = true;
  
  void Awake()
  {
    m_toggle = GetComponent<Toggle>();
    m_toggle.onValueChanged.AddListener(ValueChanged);
    
    if (m_animator == null)
    {
      m_animator = GetComponentInParent<Animator>();
    }

    //sync
    ValueChanged(m_toggle.isOn);
  }

  private void ValueChanged(bool bIsOn)
  {
    // Writes only when the value differs.
    if (m_animator.GetBool(m_sAnimatorBoolOnChange) != bIsOn)
    {
      m_animator.SetBool(m_sAnimatorBoolOnChange, bIsOn);
    }
  }
}
