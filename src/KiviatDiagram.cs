/*
 * Builds a radar (Kiviat) diagram from three meshes: a filled polygon, a closed border outline and
 * one spoke per axis, where each axis's corner lies at a radius set by that edge's value. Awake
 * builds the background mesh with every edge at the default value, then creates the two line
 * meshes. UpdateValue moves one edge's corner in all three meshes, and the results go out through
 * the onUpdate callbacks. Animated updates run a coroutine that interpolates between start and end
 * arrays, where a negative end value means the edge is left alone. Starting a new animation while
 * one runs first applies the running animation's targets.
 */
using System;
using System.Collections;
using UnityEngine;

public class KiviatDiagram : MonoBehaviour
{
    /// <summary>
    /// Maps the linear progress (0..1) to the coefficient used for interpolation each frame; a
    /// result outside 0..1 makes values overshoot their start or end.
    /// </summary>
    public delegate float AnimationInterpolationDlg(float f);

    [SerializeField]
    private int m_nEdgeCount = 3;

    [SerializeField]
    private float m_fSize = 1;

    [SerializeField]
    private float m_fStartAngle = 0;

    [SerializeField]
    private float m_fdefaultValue = 1;

    /// <summary>
    /// Width of the border lines, and the lower bound BorderSize / (2 * Size) for corner radius in
    /// the border and spokes.
    /// </summary>
    [SerializeField]
    private float m_fBorderSize = .1f;

    /// <summary>
    /// Width of each spoke, and the gap left at both its inner and outer end.
    /// </summary>
    [SerializeField]
    private float m_fInnerSize = .1f;

    [SerializeField]
    private float m_fOpacity = .5f;

    /// <summary>
    /// Triangle fan with three unshared vertices per edge: the center, corner i and corner i+1.
    /// </summary>
    private Mesh m_bKgMesh;

    private lwLinesMesh m_border;
    private lwLinesMesh m_innerLines;

    private Coroutine m_animRoutine;

    private PieMeshAnimData m_animData;
    /// <summary>
    /// Last value applied per edge; the source of start values for animations.
    /// </summary>
    private float[] m_currentValue;

    private Action<Mesh> m_onUpdateMesh;
    private Action<Mesh> m_onUpdateInnerLines;
    private Action<Mesh> m_onUpdateBorder;
    /// <summary>
    /// Receives edge index, value and the corner position before scaling by fSize.
    /// </summary>
    private Action<int, float, Vector2> m_onUpdateValue;

    private AnimationInterpolationDlg m_interpolationDlg;

    #region ACCESSORS
    public int nEdgeCount
    {
        get { return m_nEdgeCount; }
        set
        {
            m_nEdgeCount = value;
        }
    }

    public float fStartAngle
    {
        set { m_fStartAngle = value; }
    }

    public float fSize
    {
        get { return m_fSize; }
        set { m_fSize = value; }
    }

    public float fdefaultValue
    {
        set { m_fdefaultValue = value; }
    }

    public float fBorderSize
    {
        set { m_fBorderSize = value; }
    }
    public float fInnerLineSize
    {
        set { m_fInnerSize = value; }
    }

    public float fOpacity
    {
        set
        {
            m_fOpacity = value;
            // A mesh already built by Awake is recoloured, as callers may set this after it.
            if (m_bKgMesh != null)
            {
                Color[] vColor = m_bKgMesh.colors;
                for (int i = 0; i < vColor.Length; i++)
                    vColor[i].a = m_fOpacity;
                m_bKgMesh.colors = vColor;
            }
        }
    }

    public Mesh bkgMesh
    {
        get { return m_bKgMesh; }
    }

    public Action<Mesh> onUpdateMesh
    {
        set { m_onUpdateMesh = value; }
    }

    public Action<Mesh> onUpdateBorder
    {
        set { m_onUpdateBorder = value; }
    }

    public Action<Mesh> onUpdateInnerLines
    {
        set { m_onUpdateInnerLines = value; }
    }

    public Action<int, float, Vector2> onUpdateValue
    {
        set { m_onUpdateValue = value; }
    }

    public AnimationInterpolationDlg animationInterpolationDlg
    {
        set { m_interpolationDlg = value; }
    }
    #endregion
    #region UNITY_CALLBACKS

    /// <summary>
    /// The background mesh must exist first, because InitComponents ends with UpdateMesh on it.
    /// </summary>
    void Awake()
    {
        GenerateBackgroundMesh();
        InitComponents();
    }

    #endregion UNITY_CALLBACKS
    #region PUBLIC METHODS

    /// <summary>
    /// Updates the value for edge [nValueId] of the diagram.
    /// </summary>
    /// <param name="nValueId"> index of the edge </param>
    /// <param name="fValue"> new value </param>
    public void UpdateValue(int nValueId, float fValue, bool bRecalculate = true)
    {
        m_currentValue[nValueId] = fValue;

        UpdateBkgValue(nValueId, fValue, bRecalculate);
        UpdateBorderValue(nValueId, fValue);
        UpdateInnerLineValue(nValueId, fValue);

        if (m_onUpdateValue != null)
        {
            m_onUpdateValue(nValueId, fValue, ComputeVertexPosition(nValueId, fValue));
        }
    }

    /// <summary>
    /// Used to animate a new value for the diagram
    /// </summary>
    public void UpdateValueWithAnimation(int nValueId, float fValue, float fDuration, Action onEndAnimationAction)
    {
        float[] startValues = new float[m_nEdgeCount];
        float[] endValues = new float[m_nEdgeCount];

        for (int i = 0; i < m_nEdgeCount; i++)
        {
            startValues[i] = m_currentValue[i];
            endValues[i] = (i == nValueId) ? fValue : -1f;
        }

        UpdateValuesWithAnimation(startValues, endValues, fDuration, onEndAnimationAction);
    }

    /// <summary>
    /// Used to animate all edges values
    /// </summary>
    public void UpdateValuesWithAnimation(float[] fValues, float fDuration, Action onEndAnimationAction)
    {
        float[] startValues = new float[m_nEdgeCount];

        for (int i = 0; i < m_nEdgeCount; i++)
        {
            startValues[i] = m_currentValue[i];
        }

        UpdateValuesWithAnimation(startValues, fValues, fDuration, onEndAnimationAction);
    }

    /// <summary>
    /// A start value of exactly -1 is replaced in the caller's array by the current value; an edge
    /// with a negative start or end is skipped by the routine.
    /// </summary>
    public void UpdateValuesWithAnimation(float[] fStartValues, float[] fEndValues, float fDuration, Action onEndAnimationAction)
    {
        for (int i = 0; i < m_nEdgeCount; i++)
        {
            if (fStartValues[i] == -1f)
            {
                fStartValues[i] = m_currentValue[i];
            }
        }

        // Committing makes edges the new call skips land on the previous targets instead of
        // freezing mid-way; animated edges restart from start values captured before this commit.
        if (m_animRoutine != null)
        {
            Debug.Log("Commit animation");
            CommitAnimation();
            StopCoroutine(m_animRoutine);
        }

        m_animRoutine = StartCoroutine(UpdateValuesWithAnimationRoutine(fStartValues, fEndValues, fDuration, onEndAnimationAction));
    }

    #endregion PUBLIC METHODS
    #region PRIVATE METHODS

    void GenerateBackgroundMesh()
    {
        // Reallocated on each build, so every edge restarts at the default value.
        m_currentValue = new float[m_nEdgeCount];

        if (m_bKgMesh == null)
        {
            m_bKgMesh = new Mesh();
        }
        // Reuses the same Mesh instance, so holders of bkgMesh keep a valid reference.
        m_bKgMesh.Clear();


        Vector2 vCenter = new Vector2(.5f, .5f);
        Vector3[] vVertices = new Vector3[m_nEdgeCount * 3];
        int[] triangles = new int[m_nEdgeCount * 3];
        Color[] vColor = new Color[m_nEdgeCount * 3];
        Vector2[] vUV = new Vector2[m_nEdgeCount * 3];
        Vector2[] vEdgesPositions = new Vector2[m_nEdgeCount];

        for (int i = 0; i < m_nEdgeCount; i++)
        {
            vEdgesPositions[i] = ComputeVertexPosition(i, m_fdefaultValue);
            m_currentValue[i] = m_fdefaultValue;
        }

        for (int i = 0; i < m_nEdgeCount; ++i)
        {
            // Wraps so the last wedge closes back to edge 0; with 3 edges, i = 2 gives j = 0.
            int j = (i + 1) % vEdgesPositions.Length;
            vVertices[i * 3] = Vector3.zero;
            vVertices[i * 3 + 1] = new Vector3(vEdgesPositions[i].x, vEdgesPositions[i].y, 0) * m_fSize;
            vVertices[i * 3 + 2] = new Vector3(vEdgesPositions[j].x, vEdgesPositions[j].y, 0) * m_fSize;

            triangles[i * 3] = i * 3;
            triangles[i * 3 + 1] = i * 3 + 1;
            triangles[i * 3 + 2] = i * 3 + 2;

            vColor[i * 3] = new Color(1f, 1f, 1f, m_fOpacity);
            vColor[i * 3 + 1] = new Color(1f, 1f, 1f, m_fOpacity);
            vColor[i * 3 + 2] = new Color(1f, 1f, 1f, m_fOpacity);

            // UVs use unscaled positions mapped around (0.5, 0.5) at half scale: value 1 at angle
            // 0 gives UV (1, 0.5).
            vUV[i * 3] = vCenter;
            vUV[i * 3 + 1] = vCenter + new Vector2(vEdgesPositions[i].x, vEdgesPositions[i].y) * .5f;
            vUV[i * 3 + 2] = vCenter + new Vector2(vEdgesPositions[j].x, vEdgesPositions[j].y) * .5f;
        }

        m_bKgMesh.vertices = vVertices;
        m_bKgMesh.triangles = triangles;
        m_bKgMesh.uv = vUV;
        m_bKgMesh.colors = vColor;

        m_bKgMesh.RecalculateBounds();
        m_bKgMesh.RecalculateNormals();
    }

    void GenerateBorder()
    {
        m_border.ClearLines();

        Vector2[] vEdgesPositions = new Vector2[m_nEdgeCount];

        for (int i = 0; i < m_nEdgeCount; i++)
        {
            // With BorderSize 0.1 and Size 1, corners stay at least 0.05 from the center, half the
            // line width.
            vEdgesPositions[i] = ComputeVertexPosition(i, Mathf.Max(m_fdefaultValue, m_fBorderSize / (2 * m_fSize)));
        }

        for (int i = 0; i < m_nEdgeCount; ++i)
        {
            int j = (i + 1) % vEdgesPositions.Length;

            Vector3 a = vEdgesPositions[i] * m_fSize;
            Vector3 b = vEdgesPositions[j] * m_fSize;

            m_border.AddLine(a, b, Color.white, m_fBorderSize);
        }

        m_border.ApplyLines();
    }

    void GenerateInner()
    {
        m_innerLines.ClearLines();

        Vector2[] vEdgesPositions = new Vector2[m_nEdgeCount];
        for (int i = 0; i < m_nEdgeCount; i++)
        {
            vEdgesPositions[i] = ComputeVertexPosition(i, Mathf.Max(m_fdefaultValue, m_fBorderSize / (2 * m_fSize)));
        }

        for (int i = 0; i < m_nEdgeCount; ++i)
        {
            Vector3 dir = ComputeVertexPosition(i, 1f).normalized;
            // The spoke starts fInnerSize out from the center and ends fInnerSize short of the
            // border corner.
            Vector3 a = Vector3.zero + dir * m_fInnerSize;
            Vector3 b = (Vector3)vEdgesPositions[i] * m_fSize - dir * m_fInnerSize;
            m_innerLines.AddLine(a, b, Color.white, m_fInnerSize);
        }

        m_innerLines.ApplyLines();
    }

    Vector2 ComputeVertexPosition(int nVertexId, float fValue)
    {
        // With 4 edges and start 0, axes sit at 0, 90, 180 and 270 degrees; vertex 1 with value
        // 0.5 gives (0, 0.5).
        float fTotalAngle = 360f / m_nEdgeCount;

        float fAngle = (m_fStartAngle + fTotalAngle * nVertexId) * Mathf.Deg2Rad;

        float fX = (Mathf.Cos(fAngle) * fValue);
        float fY = (Mathf.Sin(fAngle) * fValue);

        return new Vector2(fX, fY);
    }

    void InitComponents()
    {
        // The border is built before the spokes, and UpdateMesh then pushes the background mesh to
        // its listener.
        m_border = new lwLinesMesh();
        // need to cast explicitly to Action<Mesh> so that it don't interfere with Action<float>
        m_border.onUpdateMesh = (Action<Mesh>) UpdateBorder;
        m_border.loop = true;
        m_border.UseContinuousLines = true;
        m_border.BorderSize = m_fBorderSize;

        GenerateBorder();

        m_innerLines = new lwLinesMesh();
        m_innerLines.onUpdateMesh = (Action<Mesh>) UpdateInnerLines;
        m_innerLines.loop = false;
        m_innerLines.UseContinuousLines = false;
        m_innerLines.BorderSize = m_fInnerSize;

        GenerateInner();
        UpdateMesh();
    }

    void UpdateBkgValue(int nValueId, float fValue, bool bRecalculate = true)
    {
        Vector3[] vVertices = m_bKgMesh.vertices;
        Vector2[] vUV = m_bKgMesh.uv;

        Vector2 vEdgePosition = ComputeVertexPosition(nValueId, fValue);

        Vector2 vCenter = new Vector2(.5f, .5f);

        // An edge's corner is vertex 1 of its own wedge and vertex 2 of the previous wedge; with 4
        // edges and id 0 these are indices 1 and 11, and adding m_nEdgeCount keeps the modulo
        // non-negative.
        int nVertexId = nValueId * 3 + 1;
        vUV[nVertexId] = vCenter + new Vector2(vEdgePosition.x, vEdgePosition.y) * .5f;
        vVertices[nVertexId] = new Vector3(vEdgePosition.x, vEdgePosition.y, 0) * m_fSize;

        nVertexId = ((nValueId - 1 + m_nEdgeCount) % (m_nEdgeCount)) * 3 + 2;
        vUV[nVertexId] = vCenter + new Vector2(vEdgePosition.x, vEdgePosition.y) * .5f;
        vVertices[nVertexId] = new Vector3(vEdgePosition.x, vEdgePosition.y, 0) * m_fSize;

        // Mesh.vertices and Mesh.uv return copies, so the edited arrays must be assigned back.
        m_bKgMesh.vertices = vVertices;
        m_bKgMesh.uv = vUV;
        if (bRecalculate)
        {
            UpdateMesh();
        }
    }

    void UpdateBorderValue(int nValueId, float fValue)
    {
        // Same lower bound as GenerateBorder, so a value of 0 still leaves a visible corner.
        fValue = Mathf.Max(fValue, m_fBorderSize / (2f*m_fSize));

        Vector3 vPosition = (Vector3)(ComputeVertexPosition(nValueId, fValue) * m_fSize);
        m_border.SetVertexPosition(nValueId, vPosition);
    }

    void UpdateInnerLineValue(int nValueId, float fValue)
    {
        fValue = Mathf.Max(fValue, m_fBorderSize / (2f*m_fSize));

        Vector2 dir = ComputeVertexPosition(nValueId, 1f).normalized;
        // Recomputes the spoke's outer point exactly as GenerateInner does.
        Vector2 endPosition = ComputeVertexPosition(nValueId, fValue) * m_fSize - dir * m_fInnerSize;
        m_innerLines.SetLineVertexPosition(nValueId, false, endPosition);
    }

    /// <summary>
    /// Applies the stored targets only if they match the current edge count, skips negative ones,
    /// and recalculates once at the end.
    /// </summary>
    void CommitAnimation()
    {
        if (m_animData.m_endValue != null && m_animData.m_endValue.Length == m_nEdgeCount)
        {
            for (int i = 0; i < m_nEdgeCount; i++)
            {
                if (m_animData.m_endValue[i] >= 0)
                {
                    UpdateValue(i, m_animData.m_endValue[i], false);
                }
            }

            UpdateMesh();
        }
    }

    void ResetAnimation()
    {
        if (m_animData.m_startValue != null && m_animData.m_startValue.Length == m_nEdgeCount)
        {
            for (int i = 0; i < m_nEdgeCount; i++)
            {
                if (m_animData.m_endValue[i] >= 0)
                {
                    UpdateValue(i, m_animData.m_startValue[i], false);
                }
            }

            UpdateMesh();
        }
    }

    private IEnumerator UpdateValuesWithAnimationRoutine(float[] fStartValues, float[] fEndValues, float fDuration, Action onEndAnimationAction)
    {
        // Stored so CommitAnimation can apply the targets if this routine is interrupted.
        m_animData.m_endValue = fEndValues;
        m_animData.m_startValue = fStartValues;
        // Real time keeps the animation running at the same speed regardless of Time.timeScale.
        float fStartAnimTime = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup - fStartAnimTime < fDuration)
        {
            // With duration 1 and 0.25 s elapsed the coefficient is 0.25; the loop ends before
            // reaching 1, and a duration of 0 or less skips it so the commit applies targets at
            // once.
            float fCoeff = (Time.realtimeSinceStartup - fStartAnimTime) / fDuration;

            if (m_interpolationDlg != null)
            {
                fCoeff = m_interpolationDlg(fCoeff);
            }

            for (int i = 0; i < m_nEdgeCount; i++)
            {
                if (m_animData.m_endValue[i] >= 0 && m_animData.m_startValue[i] >= 0)
                {
                    float fValue = fCoeff * (m_animData.m_endValue[i] - m_animData.m_startValue[i]) + m_animData.m_startValue[i];
                    // The 0.1 floor holds only during frames; CommitAnimation afterwards sets the
                    // exact target, even below 0.1.
                    fValue = Mathf.Max(fValue, .1f);

                    UpdateValue(i, fValue, false);
                }
            }

            UpdateMesh();
            yield return null;
        }

        CommitAnimation();
        // Cleared before the callback, so a callback that starts a new animation does not commit
        // or stop this finished one.
        m_animRoutine = null;

        if (onEndAnimationAction != null)
            onEndAnimationAction();
    }

    /// <summary>
    /// The same Mesh instance is passed every time.
    /// </summary>
    private void UpdateMesh()
    {
        m_bKgMesh.RecalculateBounds();
        m_bKgMesh.RecalculateNormals();

        if (m_onUpdateMesh != null)
            m_onUpdateMesh(m_bKgMesh);
    }

    private void UpdateInnerLines(Mesh mesh)
    {
        if (m_onUpdateInnerLines != null)
            m_onUpdateInnerLines(mesh);
    }

    private void UpdateBorder(Mesh mesh)
    {
        if (m_onUpdateBorder != null)
            m_onUpdateBorder(mesh);
    }
    #endregion PRIVATE METHODS

    #region INTERNAL TYPES

    /// <summary>
    /// Holds the targets of the current or last animation; it is not cleared when an animation
    /// finishes.
    /// </summary>
    struct PieMeshAnimData
    {
        public float[] m_startValue;
        public float[] m_endValue;
    }

    #endregion
}
