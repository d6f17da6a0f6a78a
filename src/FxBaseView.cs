/*
 * Base for timed effect views. Init stores the end callback and prefab id, and subclasses call
 * EndFx when they finish. EndFx notifies at most once, because the callback is cleared after use.
 */
using UnityEngine;

public class FxBaseView : MonoBehaviour
{
    public delegate void OnEndFx(FxBaseView fxView);

    private OnEndFx            m_endDlg;
    private GameEnums.ViewFxPrefab      m_prefabId;
    public GameEnums.ViewFxPrefab prefabId { get { return m_prefabId; } }

    public virtual void Init(OnEndFx dlg, GameEnums.ViewFxPrefab prefId, object data)
    {
        m_endDlg = dlg;
        m_prefabId = prefId;
    }
    
    protected void EndFx()
    {
        if (m_endDlg != null)
        {
            m_endDlg(this);
            m_endDlg = null;
        }
    }
}
