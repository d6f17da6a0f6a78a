/*
 * Builds a grid graph sized by the current skill level's parameters, jitters and rescales each
 * graph node, and places a brain node prefab on each one. It then runs an endless coroutine that
 * fires colored impulses at random nodes. When a node accepts an impulse, the impulse spreads to
 * random neighbors through animated link objects. Each link re-enters StartImpulse on its
 * destination with a lifetime reduced by the level's neighbor cost, so chains die out once the
 * lifetime reaches 1 second or less. Start loads the parameters and calls Init; Restart tears
 * everything down and calls Init again only when the level has changed.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Script directed to manage the visual representation of the "Brain Network" structure in NEURONS
/// </summary>
public class BrainNetworkView : MonoBehaviour
{
    #region EDITOR
    /// <summary>
    /// Init returns without building anything when this is null; Restart clears its nodes before
    /// regenerating.
    /// </summary>
    [SerializeField]
    private lwAstarGraph m_astarGraph;

    /// <summary>
    /// Instantiated as a child of each graph node; Init reads a BrainNetworkNode component from it.
    /// </summary>
    [SerializeField]
    private GameObject m_goNodePrefab;
    /// <summary>
    /// Instantiated per impulse link under this view; it needs a BrainNetworkLink component, and
    /// its x scale is set to the link length times 0.01.
    /// </summary>
    [SerializeField]
    private GameObject m_goLinkPrefab;
    #endregion

    #region PRIVATE
    /// <summary>Brain network nodes, one per node of the graph</summary>
    private BrainNetworkNode[] m_brainNodeArray;

    /// <summary>
    /// Restart compares this by reference with the level for the current skill, so returning the
    /// same Level object means no rebuild.
    /// </summary>
    private NeuronsAsset.Level m_currentLevel;

    /// <summary>
    /// Filled only in Start, so Restart must not run before Start.
    /// </summary>
    private NeuronsAsset m_neuronsParams;

    #region COLORS
    /// <summary>Enumeration of colors used</summary>
    public enum ColorType {Color1, Color2, Color3, Color4, Color5, Count};
    #endregion
    #endregion

    #region Restart level
    /// <summary>
    /// When the skill maps to the same level, nothing happens and running impulses continue.
    /// </summary>
    public void Restart()
    {
        int nLevel = lwSingletonMonoBehaviour<GameSingleton>.instance.skillRankManager.GetCurrentSkill();
        NeuronsAsset.Level newLevel = m_neuronsParams.GetLevel(nLevel);

        if (newLevel != m_currentLevel)
        {
            // Change current level and destroy everything as we are regenerating a new grid
            m_currentLevel = newLevel;
            // Stopping the impulse loop and pending link routines first keeps them from starting
            // impulses on nodes that are about to be destroyed.
            StopAllCoroutines();

            // The search covers the whole scene, so every BrainNetworkNode present is removed, not
            // only those this view created.
            BrainNetworkNode[] nodeArray = GameObject.FindObjectsOfType<BrainNetworkNode>();
            for (int nCont = 0; nCont < nodeArray.Length; nCont++)
                Destroy(nodeArray[nCont].gameObject);

            m_brainNodeArray = null;

            BrainNetworkLink[] linkArray = GameObject.FindObjectsOfType<BrainNetworkLink>();
            for (int nCont = 0; nCont < linkArray.Length; nCont++)
                Destroy(linkArray[nCont].gameObject);

            // Graph nodes are cleared so the grid generated by Init does not add to the old one.
            m_astarGraph.ClearNodes();

            // Create grid
            Init();
        }
    }
    #endregion

    #region UNITY CALLBACKS
    /// <summary>
    /// Called by unity engine
    /// </summary>
    void Start()
    {
        // Load asset
        m_neuronsParams = lwAssetHolder.GetArrayAssetElement<NeuronsAsset>("Neurons", 0);

        // Get params
        int nLevel = lwSingletonMonoBehaviour<GameSingleton>.instance.skillRankManager.GetCurrentSkill();
        m_currentLevel = m_neuronsParams.GetLevel(nLevel);

        // Init needs both m_astarGraph and m_currentLevel set, otherwise no grid or impulse loop
        // is created.
        Init();
    }

    /// <summary>
    /// Called by unity engine
    /// </summary>
    void OnDestroy()
    {
        // free references
        m_currentLevel = null;
        m_neuronsParams = null;
        m_brainNodeArray = null;
    }
    #endregion

    #region PRIVATE METHODS
    /// <summary>
    /// Generate an A* graph of brain network nodes
    /// </summary>
    private void Init()
    {
        // When skipped, m_brainNodeArray stays null and no impulse routine starts.
        if ((m_astarGraph != null) && (m_currentLevel != null))
        {
            int nCellCountX = m_currentLevel.m_nSizeX;
            int nCellCountY = m_currentLevel.m_nSizeY;

            float fRndOffsetMin = m_currentLevel.m_fRndOffsetMin;
            float fRndOffsetMax = m_currentLevel.m_fRndOffsetMax;

            float fScaleMin = m_currentLevel.m_fScaleMin;
            float fScaleMax = m_currentLevel.m_fScaleMax;

            // Generate Graph
            RectTransform rtBrainGraph = m_astarGraph.GetComponent<RectTransform>();
            Rect rectArea = rtBrainGraph.rect;
            // Spacing divides the rect by cells minus one, so the outer nodes reach the rect
            // edges; for example, width 400 with 5 columns gives steps of 100. Each size must be
            // at least 2 for the step to be finite.
            m_astarGraph.GenerateGrid(nCellCountX, nCellCountY, Vector3.right * (rectArea.width / (nCellCountX - 1)), Vector3.up * (rectArea.height / (nCellCountY - 1)));

            // randomize nodes
            int nNodeCont = 0;
            int nNodeCount = m_astarGraph.GetNodeCount();

            // Slot i holds the brain node for graph node i, which StartImpulseNeighbors relies on.
            m_brainNodeArray = new BrainNetworkNode[nNodeCount];
            for (nNodeCont = 0; nNodeCont < nNodeCount; nNodeCont++)
            {
                // Offset position relative to center
                lwAstarNode node = m_astarGraph.GetNode(nNodeCont);
                // Jitter is largest at yMin and smallest at yMax. Then, with t = 1 minus the
                // clamped normalized height, scale and height are both remapped through t squared.
                // A bottom node (t=1) gets fScaleMax and stays at yMin. A node at mid height
                // (t=0.5, t²=0.25) gets a scale a quarter of the way from min to max and moves up
                // to 75% of the height.
                Vector3 v3Pos = node.transform.localPosition;
                // Measures positions from the rect's middle, so they line up with rect.yMin and
                // yMax used below.
                v3Pos -= new Vector3(rectArea.width * 0.5f, rectArea.height * 0.5f, 0);

                // N[0,1] factor to calculate shift
                float fFactor01 = Mathf.InverseLerp(rectArea.yMin, rectArea.yMax, v3Pos.y);

                // Linearly interpolate shift value: randomness decreases while "height" increases
                float fShift = Mathf.Lerp(fRndOffsetMax, fRndOffsetMin, fFactor01);

                // Shift position randomly
                v3Pos += new Vector3(Random.Range(-fShift, fShift), Random.Range(-fShift, fShift), 0);

                // Factor for node size
                float fFactorSize01 = 1 - Mathf.InverseLerp(rectArea.yMin, rectArea.yMax, v3Pos.y);

                // Quadratically interpolate node size, smaller nodes are higher
                float fNodeScale = Mathf.Lerp(fScaleMin, fScaleMax, fFactorSize01 * fFactorSize01);

                // Move node up in the hierarchy
                v3Pos.y = Mathf.Lerp(rectArea.yMin, rectArea.yMax, 1 - fFactorSize01 * fFactorSize01);

                // Set position of A* node
                node.transform.localPosition = v3Pos;
                // The graph node keeps unit scale; the computed size is applied to the child
                // instead.
                node.transform.localScale = Vector3.one;

                // Instantiate brain network node on top of the node
                GameObject goBrainNetworkNode = Instantiate(m_goNodePrefab, Vector3.zero, Quaternion.identity) as GameObject;
                // Passing false keeps the prefab at the node's local origin rather than at the
                // world zero it was created at.
                goBrainNetworkNode.transform.SetParent(node.transform, false);
                goBrainNetworkNode.transform.localScale = new Vector3(fNodeScale, fNodeScale, 1);
                m_brainNodeArray[nNodeCont] = goBrainNetworkNode.GetComponent<BrainNetworkNode>();
                // The stored index lets StartImpulse look up the matching graph node again.
                m_brainNodeArray[nNodeCont].SetNumNode(nNodeCont);
                // Integer Random.Range excludes its upper bound, so Count itself is never chosen.
                m_brainNodeArray[nNodeCont].SetColor((ColorType)Random.Range(0, (int)ColorType.Count));
            }

            StartCoroutine(BrainNetworkRoutine());
        }
    }

    /// <summary>
    /// Each pass picks a random node, fires an impulse with a duration drawn from the level's
    /// range, then waits a random delay. Only StopAllCoroutines or destroying this object ends the
    /// loop.
    /// </summary>
    private IEnumerator BrainNetworkRoutine()
    {
        while (true)
        {
            int nNode = Random.Range(0, m_brainNodeArray.Length);
            BrainNetworkNode node = m_brainNodeArray[nNode];

            // A missing or destroyed node is skipped, but the delay below still happens.
            if (node != null)
            {
                // Choose color
                ColorType eColor = (ColorType)Random.Range(0, (int)ColorType.Count);

                StartImpulse(node, eColor, Random.Range(m_currentLevel.m_fImpulseDurationMin, m_currentLevel.m_fImpulseDurationMax));
            }

            yield return new WaitForSeconds(Random.Range(m_currentLevel.m_fImpulseDelayMin, m_currentLevel.m_fImpulseDelayMax));
        }
    }

    /// <summary>
    /// Lifetimes of 1 second or less are ignored, which bounds each chain. For example, duration 4
    /// with a neighbor cost of 1.5 gives 4, then 2.5, then 1.0, so the third hop stops. The impulse
    /// spreads only when the node's StartImpulse returns true.
    /// </summary>
    private void StartImpulse(BrainNetworkNode node, ColorType eColor, float fLifeTime)
    {
        if ((node != null) && (fLifeTime > 1.0f))
        {
            if (node.StartImpulse(eColor, fLifeTime, 0f))
            {
                // Integer Random.Range excludes the max, so between m_nImpulseNeighborMin and
                // m_nImpulseNeighborMax minus one neighbors are tried.
                StartImpulseNeighbors(node.nNumNode, Random.Range(m_currentLevel.m_nImpulseNeighborMin, m_currentLevel.m_nImpulseNeighborMax), eColor, 
                    fLifeTime - m_currentLevel.m_fImpulseNeighborCost);
            }
        }
    }

    /// <summary>
    /// Links are drawn with replacement, so one link can be picked twice. A busy destination is
    /// skipped without a retry. The source needs at least one link for the index below to exist.
    /// </summary>
    private void StartImpulseNeighbors(int nNode, int nNeighborCount, ColorType eColor, float fLifeTime)
    {
        lwAstarNode nodeSource = m_astarGraph.GetNode(nNode);

        // Get N random neighbors
        for (int cont = 0; cont < nNeighborCount; cont++)
        {
            // Check destination node is free
            int nNeighbor = Random.Range(0, nodeSource.m_Links.Length);
            lwAstarLink link = nodeSource.m_Links[nNeighbor];

            // The brain node is the child that Init placed under each graph node.
            BrainNetworkNode brainDest = link.dest.GetComponentInChildren<BrainNetworkNode>();

            // Freedom is checked now, 0.5 seconds before the destination's impulse actually
            // starts.
            if (brainDest.bIsFree)
            {
                // The callback captures the destination, color and reduced lifetime for the
                // delayed StartImpulse.
                StartCoroutine(ShowLinkRoutine(nodeSource, link.dest.GetPosition(), eColor, fLifeTime, () =>
                    {
                        StartImpulse(brainDest, eColor, fLifeTime);
                }));
            }
        }
    }

    /// <summary>
    /// Places a link at the source node, rotates it toward the destination and stretches it to the
    /// distance. After 0.5 seconds it runs action, and after fDuration more it fades the link using
    /// the level's fade time.
    /// </summary>
    private IEnumerator ShowLinkRoutine(lwAstarNode node, Vector3 v3DestPos, ColorType eColor, float fDuration, System.Action action)
    {
        // Instantiate Link visual representation
        GameObject goLink = Instantiate(m_goLinkPrefab, Vector3.zero, Quaternion.identity) as GameObject;

        // Configure link position, rotation and scale
        goLink.transform.SetParent(this.transform, false);
        goLink.transform.position = node.transform.position;

        // Converting to Vector2 drops z, so only the on-screen direction sets rotation and length.
        Vector2 v2Direction = v3DestPos - node.GetPosition();

        float fAngle = SelreniaTools.GetAngleFromDirection(v2Direction, true);
        goLink.transform.localRotation = Quaternion.Euler(0f, 0f, fAngle);

        // Now apply scale
        goLink.transform.localScale = new Vector3(v2Direction.magnitude * 0.01f, 1f, 1f);

        // Start colored link animation, apply impulse when it ends
        BrainNetworkLink brainLink = goLink.GetComponent<BrainNetworkLink>();
        brainLink.Init(eColor, fDuration);

        // The delay is fixed and does not depend on link length.
        yield return new WaitForSeconds(0.5f);

        action();

        yield return new WaitForSeconds(fDuration);

        // The link is only faded here; its removal is left to BrainNetworkLink.
        brainLink.FadeOut(m_currentLevel.m_fLinkFadeOut);
    }
    #endregion
}
