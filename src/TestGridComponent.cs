/*
 * Holds serialized settings for a grid test: dimensions, raw grid bytes, an options string and a
 * card asset, plus a previous initial state and active scene path.
 */
using UnityEngine;

[AddComponentMenu("")]
public class TestGridComponent : MonoBehaviour
{
  [SerializeField]
  public int      m_gridWidth;
  [SerializeField]
  public int      m_gridHeight;
  [SerializeField]
  public byte[]   m_serializedGridToTest;
  [SerializeField]
  public string   m_sOptions;
  [SerializeField]
  public CardAsset  m_cardAsset;


  //State related
  [SerializeField]
  public GameState.StateType m_previousInitialState;
  [SerializeField]
  public string m_previousActiveScenePath;

}
