/*
 * Keeps a serialized list of PrefabData entries and either instantiates them or swaps an entry's
 * parent object for an empty placeholder. InstantiatePrefabs walks the array and skips entries
 * flagged bDontInstantiate. Every instantiation goes through the private overload, which calls
 * PrefabData.Instantiate and then the optional callback with the entry index and the new instance.
 * DeletePrefab builds a GameObject with a RectTransform and hands it to SwapGameObject, which
 * either takes over the place of the entry's trParent or becomes its child. Setting
 * bInstantiateAtAwake runs the whole list during Awake.
 */
using UnityEngine;
using System;

[Serializable]
public class PrefabRefs : MonoBehaviour
{
	public PrefabData[] m_prefabs;
	public bool bInstantiateAtAwake = false;

	/*---------------------------------------------------------------------*/

	public PrefabRefs() : base()
	{
	}

	/*---------------------------------------------------------------------*/
	public int prefabCount
	{
		// Reports 0 when the array was never assigned, instead of throwing.
		get { return ((m_prefabs != null) ? m_prefabs.Length : 0); }
	}

	public void InstantiatePrefabs(Action<int, GameObject> action = null)
	{
		int nPrefabCount = m_prefabs.Length;
		if (nPrefabCount > 0)
		{
			for (int i = 0; i < nPrefabCount; i++)
			{
				if (!m_prefabs[i].bDontInstantiate)
					InstantiatePrefab(m_prefabs[i], i, action);
			}
		}
	}

	public GameObject InstantiatePrefab(int nNumPrefab, Action<int, GameObject> action = null)
	{
		int nPrefabCount = m_prefabs.Length;
		// An out-of-range index returns null, and the callback is not invoked.
		if (nNumPrefab >= 0 && nNumPrefab < nPrefabCount)
		{
			PrefabData pd = m_prefabs[nNumPrefab];

			return InstantiatePrefab(pd, nNumPrefab, action);
		}
		else
		{
			return null;
		}
	}

	GameObject InstantiatePrefab(PrefabData data, int nNumPrefab, Action<int, GameObject> action = null)
	{
		GameObject instance = data.Instantiate();

		if (action != null)
			action(nNumPrefab, instance);

		return instance;
	}

	/*---------------------------------------------------------------------*/
	public void DeletePrefab(int nNumPrefab, Action<int, GameObject> action = null)
	{
		int nPrefabCount = m_prefabs.Length;
		// Out-of-range indices are ignored silently.
		if (nNumPrefab >= 0 && nNumPrefab < nPrefabCount)
		{
			PrefabData pd = m_prefabs[nNumPrefab];

			DeletePrefab(pd, nNumPrefab, action);
		}
	}

	void DeletePrefab(PrefabData data, int nNumPrefab, Action<int, GameObject> action = null)
	{
		Transform trInstance = data.trParent;
		bool bReplace = data.bReplaceParent;
		GameObject goInstance = null;

		// create dummy go to replace prefab instance
		goInstance = new GameObject();
		goInstance.AddComponent<RectTransform>();
		SwapGameObject(goInstance, trInstance, bReplace);

		// In replace mode SwapGameObject may destroy the old trParent, so the entry is pointed at
		// the placeholder to keep later DeletePrefab calls on a live object.
		if (bReplace) data.trParent = goInstance.transform;

		if (action != null)
			action(nNumPrefab, goInstance);
	}


	/*---------------------------------------------------------------------*/

	public static void SwapGameObject(GameObject instance, Transform parent, bool bReplace)
	{
		// set parent and transform properties to replace parent or prefab source parent
		if (bReplace && parent != null)
			instance.transform.SetParent(parent.parent);
		else
			instance.transform.SetParent(parent);

		// In replace mode the placeholder becomes a sibling of parent, since it is reparented to
		// parent.parent, and it copies the parent's active state and local position, scale and
		// rotation.
		if (bReplace && parent != null)
		{
			instance.SetActive(parent.gameObject.activeSelf);

			instance.transform.localPosition = parent.localPosition;
			instance.transform.localScale = parent.localScale;
			instance.transform.localRotation = parent.localRotation;
		}
		else
		{
			instance.transform.localPosition = Vector3.zero;
			instance.transform.localScale = Vector3.one;
		}

		// automatically center pivot (if prefab instance doesn't have a parent to replace
		RectTransform goRT = instance.GetComponent<RectTransform>();
		if (goRT != null)
		{
			RectTransform parentRT = (parent != null) ? parent.GetComponent<RectTransform>() : null;
			// Anchors, size, pivot, sibling index and name are copied, and the replaced parent
			// destroyed, only when both objects carry a RectTransform; otherwise the old parent
			// stays in the hierarchy.
			if (bReplace && parentRT != null)
			{
				goRT.anchoredPosition = parentRT.anchoredPosition;
				goRT.sizeDelta = parentRT.sizeDelta;
				goRT.anchorMin = parentRT.anchorMin;
				goRT.anchorMax = parentRT.anchorMax;
				goRT.pivot = parentRT.pivot;

				goRT.SetSiblingIndex(parentRT.GetSiblingIndex());

				goRT.name = parentRT.name;

				// remove dummy parent
				GameObject.Destroy(parent.gameObject);
			}
			else
			{
				// Without replacement the instance is centred in its parent with zero size.
				goRT.anchoredPosition = Vector3.zero;
				goRT.sizeDelta = Vector3.zero;
				goRT.anchorMin = Vector2.one * 0.5f;
				goRT.anchorMax = Vector2.one * 0.5f;
			}
		}
	}

	/*---------------------------------------------------------------------*/

	void Awake()
	{
		if (bInstantiateAtAwake)
			InstantiatePrefabs();
	}

	/*---------------------------------------------------------------------*/
}
