/*
 * Shows the reward chest for one objective: Init stores the progress record and refreshes the
 * chest image, which subclasses can extend through UpdateStatus and CompleteAnim.
 */
using UnityEngine;
using UnityEngine.UI;

using System;


public class ObjectiveItem : MonoBehaviour
{
    [SerializeField]
    protected Image m_imgChest;

    protected ObjectiveManager.Progress m_progress;

    public ObjectiveManager.Progress progress { get { return m_progress; } }
    public string sId
    {
        get { return m_progress.definition.sId; }
    }
    public GameInventory.Chest eChest
    {
        // The chest type is the first item reward's index, so an empty reward list throws here.
        get { return (GameInventory.Chest)m_progress.definition.itemRewards[0].nIndex; }
    }

    public void Init( ObjectiveManager.Progress progress )
    {
        m_progress = progress;

        UpdateStatus();
    }

    public virtual void CompleteAnim()
    {
    }

    protected virtual void OnDestroy()
    {
        m_progress = null;
    }

    protected virtual void UpdateStatus()
    {
        RefreshChest();
    }

    protected void RefreshChest()
    {
        // Skips quietly when no image is assigned, before Init, or after OnDestroy.
        if( m_imgChest == null || m_progress == null || m_progress.definition == null ) return;

        SpriteArray arr = lwAssetHolder.GetArrayAssetElement< SpriteArray >( "FullCrate", 0 );
        // The chest enum value indexes the "FullCrate" sprite array.
        m_imgChest.overrideSprite = arr[ (int)eChest ];

        m_imgChest.SetNativeSize();
    }
}
