/*
 * Displays a chained-bomb cell: a number, one link image for each bit of a BombLink flag set, and
 * an explosion image. SetInitialValue shows or hides the link images at once. Later UpdateValue
 * calls animate each link whose bit changed: the link is thrown and spun with lwEffect effects,
 * then OnEndFall restores its pose and hides it. ExplodeBomb is a coroutine that starts the
 * explosion effects and polls m_bIsAnimated each frame until OnEndExplode clears it, then hides
 * the explosion image. Init reparents the view and marks it initialized; Awake resets that flag.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;

public class SpecialCellBomb : MonoBehaviour {
	// PUBLIC MEMBERS
	public Image m_imgBkg;
	public Image m_imgBombFx;
	public Image[] m_imgLinkArray;
	public TextMeshProUGUI m_txtValue;
	
	/// <summary>
	/// Snapshot of a link image and its local pose, taken before the fall effect starts and passed
	/// as callback data so OnEndFall can put the image back where it was.
	/// </summary>
	public struct LinkAnimationData {
		public Image m_img;
		public Vector3 m_vPos;
		public Quaternion m_qRot;

		public LinkAnimationData(Image img, Vector3 vPos, Quaternion qRot) {
			m_img = img;
			m_vPos = vPos;
			m_qRot = qRot;
		}
	}

	public struct ExplosionAnimationData {
		public System.Action<int> m_dlg;
		public int m_nCount;

		public ExplosionAnimationData(System.Action<int> dlg, int nCount) {
			m_dlg = dlg;
			m_nCount = nCount;
		}
	}

	// PRIVATE MEMBERS

	// Pool system
	private bool m_bIsInitialized = false;
	public bool bIsInitialized {
		get { return m_bIsInitialized; }
	}

	// Value
	private ChainedBombData.BombLink m_links = 0;
	public ChainedBombData.BombLink links {
		get { return m_links; }
	}

	/// <summary>
	/// Set by ExplodeBomb and cleared by OnEndExplode; the ExplodeBomb coroutine spins on it.
	/// </summary>
	public bool m_bIsAnimated;

	// METHODS
	public void SetInitialValue(int nMax, ChainedBombData.BombLink links) {
		UpdateValue(nMax, links, true);
	}

	public void Init(Transform parent) {
		transform.SetParent(parent);
		if (m_imgBombFx != null) {
			m_imgBombFx.gameObject.SetActive(false);
		}
		m_bIsInitialized = true;
	}

	/// <summary>
	/// Values of 3 and above are drawn white, 2 and below red. Outside init, only bits that differ
	/// from the previous flag set animate. Example: going from 0b011 to 0b001 animates link 1 only,
	/// and link 0 keeps its state.
	/// </summary>
	public void UpdateValue(int nValue, ChainedBombData.BombLink links, bool bInit = false) {
		m_txtValue.text = nValue.ToString();
		if (nValue > 2) {
			m_txtValue.color = Color.white;
		} else {
			m_txtValue.color = new Color32(229,67,67, 255);
		}
		ChainedBombData.BombLink oldLinks = m_links;
		m_links = links;
		if (m_imgLinkArray != null) {
			for (int i = 0; i < m_imgLinkArray.Length; i++) {
				// The shift is cast to the flag type, so index i tests exactly one bit; this
				// covers the array only as far as the enum's bits reach.
				bool bNewState = (m_links & (ChainedBombData.BombLink)(1 << i)) != 0;
				bool bOldState = (oldLinks & (ChainedBombData.BombLink)(1 << i)) != 0;
				if (bInit) {
					m_imgLinkArray[i].gameObject.SetActive(bNewState);
				} else {
					if (bNewState != bOldState) {
						lwEffectMgr fxMng = lwEffectMgr.GetGameObjectEffectMng(m_imgLinkArray[i].gameObject);
						// The thrown effect gets a random horizontal component in -150..150 and an
						// upward component in 150..200, so each falling link takes a different
						// arc.
						lwEffectThrown mvt = new lwEffectThrown(new Vector3(Random.Range(-150f, 150f), Random.Range(150f, 200f), 0f), new Vector3(0f, -300f, 0f), 2f);
						// The end callback is attached to the thrown effect, so the link is reset
						// and hidden once that effect finishes, even if the rotation is still
						// running.
						fxMng.AddEffect(mvt, new lwEffectBase.lwEndEffectCbk(OnEndFall), new LinkAnimationData(m_imgLinkArray[i], m_imgLinkArray[i].transform.localPosition, m_imgLinkArray[i].transform.localRotation));
						fxMng.AddEffect(new lwEffectRotation(Vector3.zero, new Vector3(0f, 0f, Random.Range(0f, 3240f)), 3f, false, false, 1));
					}
				}
			}
		}
	}

	/// <summary>
	/// If m_imgBombFx is null, nothing here sets m_bIsAnimated. The wait loop then exits at once
	/// unless the flag was already true.
	/// </summary>
	public IEnumerator ExplodeBomb() {
		if (m_imgBombFx != null) {
			m_bIsAnimated = true;
			m_imgBombFx.gameObject.SetActive(true);
			lwEffectMgr fxMng = lwEffectMgr.GetGameObjectEffectMng(m_imgBombFx.gameObject);
			fxMng.AddEffect(new lwEffectRotation(Vector3.zero, new Vector3(0f, 0f, Random.Range(0f, 3240f)), 4f, true, false, 1));
			// The end callback is on the scale effect only, so the coroutine resumes when scaling
			// completes, whatever state the rotation effect is in.
			fxMng.AddEffect(new lwEffectScale(new Vector3(0.1f, 0.1f, 0.1f), Vector3.one, 2f), new lwEffectBase.lwEndEffectCbk(OnEndExplode), null);
			m_txtValue.text = "0";
		}
		while (m_bIsAnimated) {
			yield return null;
		}
		if (m_imgBombFx != null) {
			m_imgBombFx.gameObject.SetActive(false);
		}
	}

	// EVENTS
	// Callback when a link animation is finished.
	void OnEndFall(object data) {
		LinkAnimationData lad = (LinkAnimationData)data;
		lwEffectMgr fxMng = lwEffectMgr.GetGameObjectEffectMng(lad.m_img.gameObject);
		fxMng.ClearFx(true);
		lad.m_img.transform.localPosition = lad.m_vPos;
		lad.m_img.transform.localRotation = lad.m_qRot;
		lad.m_img.gameObject.SetActive(false);
	}

	// Callback when explosion animation is finished.
	void OnEndExplode(object data) {
		m_bIsAnimated = false;
	}

	/// <summary>
	/// The fixed-rotation component goes on the number text only.
	/// </summary>
	void Awake() {
		m_bIsInitialized = false;
		m_txtValue.gameObject.AddComponent<CellViewItemFixedRotation>();
	}
}
