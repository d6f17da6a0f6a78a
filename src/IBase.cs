/*
 * Declares a minimal lifecycle contract of paired Init and Destroy methods.
 */
using UnityEngine;

public interface IBase
{
	void Init();
	void Destroy();
}
