/*
 * Plays a cell-draw effect. Init unpacks FxCellDrawData to tint and size the image, and to tint
 * and start both particle systems. It can show a lost power-up icon that fades out after a delay,
 * and it schedules the end notification after m_fDuration.
 */
using UnityEngine;
using UnityEngine.UI;
using ParticlePlayground;

public class FxCellDraw : FxBaseView
{
    #region Types
    public struct FxCellDrawData
    {
        public Color        m_color;
        public int          m_nCellSize;
        public bool         m_bUseColor;
        public bool         m_bInPowerUpSelection;
        public FxCellDrawData(Color c, int nCellSize, bool bUseColor, bool bInPowerUpSelection)
        {
            m_color = c;
            m_nCellSize = nCellSize;
            m_bUseColor = bUseColor;
            m_bInPowerUpSelection = bInPowerUpSelection;
        }
    }
    #endregion

    #region Fields
    public Image                m_image;
    public ParticleSystem       m_particles;
    [SerializeField] PlaygroundParticlesC m_playgroundParticles;
    [SerializeField] Image      m_imgLostPowerUpIcon;

    public RectTransform        m_rect;

    [SerializeField] float      m_fDuration = 1f;
    #endregion

    #region Public Methods
    /// <summary>
    /// data has to be an FxCellDrawData, or the cast throws. The image is resized only when both it
    /// and m_rect are assigned, to twice the cell size per side. Each tint is applied only when
    /// m_bUseColor is set.
    /// </summary>
    public override void Init(OnEndFx dlg, GameEnums.ViewFxPrefab prefId, object data)
    {
        base.Init(dlg, prefId, data);
        FxCellDrawData p = (FxCellDrawData)data;
        if (m_image != null)
        {
            if (p.m_bUseColor)
            {
                m_image.color = p.m_color;
            }
            if (m_rect != null)
            {
                m_rect.sizeDelta = 2.0f * (float)p.m_nCellSize * Vector2.one;
            }
        }
        if( m_particles != null )
        {
            if (p.m_bUseColor)
            {
                m_particles.startColor = p.m_color;
            }
            m_particles.Play();
        }
        if (m_playgroundParticles != null)
        {
            if (p.m_bUseColor)
            {
                SelreniaTools.SetPlaygroundParticlesColor(m_playgroundParticles, p.m_color);
            }
            m_playgroundParticles.Emit(true);
        }
        if (m_imgLostPowerUpIcon != null)
        {
            m_imgLostPowerUpIcon.gameObject.SetActive(p.m_bInPowerUpSelection);
            // The icon is sized to one cell only when shown, but the delayed fade starts in both
            // cases.
            if (p.m_bInPowerUpSelection)
            {
                m_imgLostPowerUpIcon.rectTransform.sizeDelta = Vector2.one * p.m_nCellSize;
            }
            StartCoroutine(SelreniaTools.Delay(1f, () => { StartCoroutine(SelreniaTools.FadeImageRoutine(m_imgLostPowerUpIcon, 0.5f, 0.0f, 1f, 0f)); })); //Call Fade out coroutine after 1 sec delay time
        }
        // Invoke finds the method by its name string, so renaming EndAnimationDlg stops the effect
        // from ever ending.
        Invoke("EndAnimationDlg", m_fDuration);
    }
    public void EndAnimationDlg()
    {
        EndFx();
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Fills the image and particle system from children when the inspector leaves them empty,
    /// before Init uses them.
    /// </summary>
    private void Awake()
    {
        if (m_image == null)
        {
            m_image     = GetComponentInChildren<Image>();
        }
        if (m_particles == null)
        {
            m_particles = GetComponentInChildren<ParticleSystem>();
        }
    }
    #endregion
}
