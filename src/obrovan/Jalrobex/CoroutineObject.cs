/*
 * Provides one shared component, created on a GameObject on first request and returned by
 * GetInstance afterwards.
 */
using UnityEngine;

public class CoroutineObject : MonoBehaviour
{
	private static CoroutineObject mInstance;
	
	public static CoroutineObject GetInstance() {
		if (mInstance == null)
		{
			GameObject go = new GameObject("CoroutineObject");
			mInstance = go.AddComponent<CoroutineObject>();
		}
		return mInstance;
	}
}
