/*
 * Searches for a grid model by name through the game singleton's grid collection manager, and
 * passes the tutorial flag along.
 */
using UnityEngine;

[CreateAssetMenu(fileName="new GridNameSearchParameters", menuName="Selrenia/Shuffle Feature/Grid Name Search")]
public sealed class GridNameSearchParameters : GridSearchParameters
{
	[SerializeField]
	private string m_gridName;
	[SerializeField]
	private bool m_isTutorial;

	public override void FindGridModel(int nGridCollectionIndex, int nGridIndex, GridCollectionManager.GridModelFoundCbk onGridModelFoundCbk)
	{
		if (lwSingletonMonoBehaviour<GameSingleton>.IsInstanceValid())
		{
			lwSingletonMonoBehaviour<GameSingleton>.instance.gridCollectionManager.SearchWithName(
				m_gridName,
				onGridModelFoundCbk,
				m_isTutorial
			);
        }
		else if (onGridModelFoundCbk != null)
		{
			// When the singleton is not valid, the callback fires at once with a null model; the
			// indexes are used only here, since the name search does not receive them.
			onGridModelFoundCbk(nGridCollectionIndex, nGridIndex, null);
		}
	}
}
