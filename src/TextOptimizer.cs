/*
 * Moves every TextMeshProUGUI under this object into one new full-stretch child container and
 * reorders them so texts sharing a font material sit together. With m_bOnStart, Optimize runs
 * once, a frame after enabling; the container is tracked in m_goTextsParent for DestroyTexts.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class TextOptimizer : MonoBehaviour
{
  public bool m_bOnStart;

  private bool m_bOptimized;
  
  [System.NonSerialized]
  public GameObject m_goTextsParent;

  void OnEnable()
  {
    if (m_bOnStart && m_bOptimized == false)
    {
      StartCoroutine( OptimizeInAFrame() );
    }
  }

  public IEnumerator OptimizeInAFrame()
  {
    yield return null;
    Optimize();
  }

  public void Optimize(bool bIncludeInactive = false)
  {
    // The container fills this object, is ignored by layout groups and blocks no raycasts, so
    // adding it neither moves siblings nor intercepts input.
    RectTransform rectTransformParent = new GameObject("Optimized Texts (TextOptimizer)").AddComponent<RectTransform>();
    rectTransformParent.SetParent( transform );
    rectTransformParent.anchorMin = Vector2.zero;
    rectTransformParent.anchorMax = Vector2.one;
    rectTransformParent.sizeDelta = Vector2.zero;

    rectTransformParent.offsetMax = Vector2.zero;
    rectTransformParent.offsetMin = Vector2.zero;

    rectTransformParent.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
    rectTransformParent.gameObject.AddComponent<CanvasGroup>().blocksRaycasts = false;

    Dictionary<Material, List<GameObject>> allMaterials = new Dictionary<Material, List<GameObject>>();

    // By default inactive texts are skipped and stay where they are.
    var texts = GetComponentsInChildren<TextMeshProUGUI>(bIncludeInactive);
    Vector3[] vWorldCorners = new Vector3[4];
    for (int i = 0; i < texts.Length; i++)
    {
      var curText = texts[i];
      
      curText.rectTransform.GetWorldCorners(vWorldCorners);

      curText.transform.SetParent(rectTransformParent);
      curText.rectTransform.rect.Set(vWorldCorners[0].x, vWorldCorners[0].y, vWorldCorners[3].x - vWorldCorners[0].x, vWorldCorners[3].y - vWorldCorners[0].y);

      if (allMaterials.ContainsKey(curText.fontSharedMaterial) == false)
      {
        allMaterials.Add(curText.fontSharedMaterial, new List<GameObject>());
      }
      allMaterials[curText.fontSharedMaterial].Add(curText.gameObject);

    }

    // Each text is moved to first sibling in turn, so within a group the order reverses, but every
    // material's texts end up contiguous.
    foreach( var materialIn in allMaterials )
    {
      foreach(var text in materialIn.Value)
      {
        text.transform.SetAsFirstSibling();
      }
    }

    //Clean empty GameObject
    if (m_goTextsParent != null 
      && m_goTextsParent.transform.childCount == 0
      )
    {
      // A previous container is destroyed only when empty; a non-empty one stays in place and is
      // no longer tracked.
      Destroy(m_goTextsParent);
    }
    m_goTextsParent = rectTransformParent.gameObject;

    m_bOptimized = true;
  }

  public void DestroyTexts()
  {
    Destroy(m_goTextsParent);
    m_goTextsParent = null;
  }
}
