/*
 * Declares contracts for loading a level design document from a string and for driving a pooled
 * scroll list whose items report a size and a position change per index, plus a parameterless
 * callback delegate.
 */
using UnityEngine;

public interface ILoadLevelDesignFile
{
	GameEnums.LevelDesignDocument eDesignDocument { get; }

	//---------------------------------------------
	// Methods
	//---------------------------------------------
	void LoadDefinitions(string sData);
}

public interface IPooledScrollRectManager
{
	//---------------------------------------------
	// Methods
	//---------------------------------------------
	void OnItemChangedPosition(RectTransform rtItem, int nIndex);
	float GetItemSize(int nIndex);
	void OnBuildOver();
}

public delegate void OnEndCallback();
