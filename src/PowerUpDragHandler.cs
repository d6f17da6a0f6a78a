/*
 * UI component that reports pointer down, drag start, drag and drag end to a delegate as
 * HUD.DragEvents, each carrying a DragData with the mouse position and power index. It moves a
 * clone created in Init so the clone follows the pointer. With a latency above zero, OnDrag moves
 * the clone at most once per latency interval of real time; with zero, Update moves it every frame
 * while a drag is active. Events fire only when the serialized flag and the enclosing canvas
 * groups both allow interaction. Drag events also need SetDragEnable(true) after Init, because
 * Init turns dragging off.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PowerUpDragHandler : UIBehaviour, IBeginDragHandler, IDragHandler, IPointerDownHandler, IEndDragHandler
{
    /// <summary>
    /// Payload passed to listeners, boxed as object through CallEvent.
    /// </summary>
    public struct DragData
    {
        public Vector3 v3Pos;
        public int nPowerIdx;
    }

    /// <summary>
    /// SetDragDlg replaces any listeners; AddDragDlg chains another one onto the delegate.
    /// </summary>
    private HUD.OnDragEvents m_onDragDlg = null;
    [NonSerialized]
    public GameObject m_dragObject = null;

    [SerializeField]
    bool m_interactable = false;
    /// <summary>
    /// Stays false until OnCanvasGroupChanged has run at least once, so IsInteractable reports
    /// false before that.
    /// </summary>
    bool m_isInteractionAllowedByGroups = false;
    /// <summary>
    /// Queue of pointer positions. With m_nSavedPositionCount at 0, each frame adds one entry and
    /// removes it at once, so the clone lands on that frame's position.
    /// </summary>
    List<Vector3> m_vLastPosList = null;
    bool m_bIsDragEnable = true;
    float m_fDragTimer = 0f;
    float m_fLatencyTime = 0f;
    int m_nPowerIdx = 0;
    int m_nSavedPositionCount = 0;
    bool m_bIsDragged = false;

    protected override void Awake()
    {
        base.Awake();

        m_vLastPosList = new List<Vector3>();
    }

    protected override void OnDestroy()
    {
        if (m_dragObject != null)
        {
            Destroy(m_dragObject);
            m_dragObject = null;
        }

        base.OnDestroy();
    }

    /// <summary>
    /// Only acts when latency is zero and a drag is in progress; delayed movement is handled by
    /// OnDrag instead.
    /// </summary>
    void Update()
    {
        bool bIsDelayed = m_fLatencyTime > 0f;

        if (!bIsDelayed && m_bIsDragged)
        {
            if(m_nSavedPositionCount == -1)
            {
                float framerate = 1.0f / Time.deltaTime;

                m_nSavedPositionCount = Mathf.Max(1, (int)(m_fLatencyTime * framerate) );
            }

            m_vLastPosList.Add(ComputeCurrentPosition());

            if ( m_vLastPosList.Count >= m_nSavedPositionCount)
            {
                Vector3 newPos = m_vLastPosList[0];
                m_vLastPosList.RemoveAt(0);
                m_dragObject.transform.position = newPos;

                DragData data = new DragData();
                data.v3Pos = Input.mousePosition;
                data.nPowerIdx = m_nPowerIdx;

                CallEvent(HUD.DragEvents.Drag, data);
            }
        }
    }

    /// <summary>
    /// Walks up from this transform. Any non-interactable CanvasGroup blocks interaction, and a
    /// group with ignoreParentGroups stops the walk once the groups on that transform are checked.
    /// </summary>
    protected override void OnCanvasGroupChanged()
    {
        base.OnCanvasGroupChanged();

        m_isInteractionAllowedByGroups = true;

        Transform t = transform;
        bool bStopChecking = false;

        while (t != null && !bStopChecking)
        {
            var groups = t.GetComponents<CanvasGroup>();

            for (int i = 0; i < groups.Length; ++i)
            {
                if (groups[i].interactable == false)
                {
                    m_isInteractionAllowedByGroups = false;
                    bStopChecking = true;
                }

                if (groups[i].ignoreParentGroups == true)
                {
                    bStopChecking = true;
                }
            }

            t = t.parent;
        }
    }

    /// <summary>
    /// Select is sent on pointer down even when dragging is disabled.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        if (IsInteractable())
        {
            DragData data = new DragData();
            data.v3Pos = Input.mousePosition;
            data.nPowerIdx = m_nPowerIdx;

            CallEvent(HUD.DragEvents.Select, data);
        }
    }

    /// <summary>
    /// Hides the clone. EndOfDrag can show it again briefly for the error animation.
    /// </summary>
    public void OnEndDrag(PointerEventData eventData)
    {
        if (m_bIsDragEnable && IsInteractable())
        {
            m_bIsDragged = false;

            DragData data = new DragData();
            data.v3Pos = Input.mousePosition;
            data.nPowerIdx = m_nPowerIdx;

            CallEvent(HUD.DragEvents.End, data);
            m_dragObject.SetActive(false);
        }
    }

    /// <summary>
    /// Uses realtimeSinceStartup, so the throttle ignores time scale. With latency 0.1, a move
    /// happens only after more than 0.1 s since the last one.
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {
        if (m_bIsDragEnable && IsInteractable())
        {
            bool bIsDelayed = m_fLatencyTime > 0f;

            if(bIsDelayed)
            {
                float fTime = Time.realtimeSinceStartup;

                if(fTime - m_fDragTimer > m_fLatencyTime)
                {
                    m_fDragTimer = fTime;
                    Vector3 pos = ComputeCurrentPosition();
                    m_dragObject.transform.position = pos;

                    DragData data = new DragData();
                    data.v3Pos = Input.mousePosition;
                    data.nPowerIdx = m_nPowerIdx;

                    CallEvent(HUD.DragEvents.Drag, data);
                }
            }
        }
    }

    /// <summary>
    /// Resets the throttle timer and enlarges the clone to 1.5 times scale for the drag.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData)
    {
        if (m_bIsDragEnable && IsInteractable())
        {
            m_fDragTimer = Time.realtimeSinceStartup;
            m_bIsDragged = true;
            m_dragObject.SetActive(true);
            m_dragObject.transform.localScale = Vector3.one * 1.5f;

            DragData data = new DragData();
            data.v3Pos = Input.mousePosition;
            data.nPowerIdx = m_nPowerIdx;

            CallEvent(HUD.DragEvents.Start, data);
        }
    }

    /// <summary>
    /// Must be called before any drag. The handlers dereference m_dragObject, which is created here
    /// as a hidden sibling of this object.
    /// </summary>
    public void Init(GameObject goToDrag, int nPowerIdx, float fLatency = 0f)
    {
        m_dragObject = Instantiate(goToDrag);
        m_dragObject.transform.SetParent(transform.parent);
        m_dragObject.SetActive(false);

        SelreniaTools.SetSorting(m_dragObject, "Overlay", 0, false);
        
        m_nPowerIdx = nPowerIdx;

        m_fLatencyTime = fLatency;

        m_bIsDragEnable = false;
    }

    public void SetDragDlg(HUD.OnDragEvents dlg)
    {
        m_onDragDlg = dlg;
    }

    public void AddDragDlg(HUD.OnDragEvents dlg)
    {
        m_onDragDlg += dlg;
    }

    public void SetDragEnable(bool bEnable)
    {
        m_bIsDragEnable = bEnable;
    }

    /// <summary>
    /// On error, shows the clone, fires the animator's "OnError" trigger and hides it again after a
    /// one-second coroutine delay.
    /// </summary>
    public void EndOfDrag(bool bError)
    {
        if(bError == true)
        {
            m_dragObject.SetActive(true);
            // The Animator is looked up on the shown object, and this object must contain an
            // Animator or the call fails.
            m_dragObject.GetComponentInChildren<Animator>().SetTrigger("OnError");

            StartCoroutine(SelreniaTools.Delay(1f, () =>
            {
                m_dragObject.SetActive(false);
            }));
        }
        else
        {
            m_dragObject.SetActive(false);
        }
    }

    public bool IsInteractable()
    {
        return m_interactable && m_isInteractionAllowedByGroups;
    }

    /// <summary>
    /// Converts the mouse to viewport coordinates, then to a canvas position against a 1080x1920
    /// reference size with a centered pivot, keeping the clone's current z. When
    /// SelreniaTools.GetMainCanvas returns null, the clone's current position is returned, so it
    /// does not move.
    /// </summary>
    Vector3 ComputeCurrentPosition()
    {
        Canvas C = SelreniaTools.GetMainCanvas(transform);

        if (C != null)
        {
            Vector2 fOriginalCanva = new Vector2(1080f, 1920f);
            Vector3 v3_position = SelreniaTools.MouseToViewPortPosition(Input.mousePosition);
            v3_position = SelreniaTools.ViewportToCanvasPosition(v3_position, fOriginalCanva, new Vector2(0.5f, 0.5f));
            v3_position.z = m_dragObject.transform.position.z;
            return v3_position;
        }

        return m_dragObject.transform.position;
    }

    /// <summary>
    /// Invokes every chained listener synchronously; nothing happens when none is set.
    /// </summary>
    void CallEvent(HUD.DragEvents evt, object data)
    {
        if (m_onDragDlg != null)
            m_onDragDlg(evt, data);
    }
}
