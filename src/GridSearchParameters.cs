/*
 * Base asset for a grid search; each subclass finds a grid model and reports the result through
 * the given callback.
 */
using UnityEngine;

public abstract class GridSearchParameters : ScriptableObject
{
	public abstract void FindGridModel(int nGridCollectionIndex, int nGridIndex, GridCollectionManager.GridModelFoundCbk onGridModelFoundCbk);
}
