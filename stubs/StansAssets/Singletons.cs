// Stand-in for Stan's Assets' singleton base classes (the older SA_Singleton<T> and the newer
// SA.Common.Pattern.Singleton<T>): the first use of Instance makes the plugin's object, kept
// across scenes, and later uses find it.
using UnityEngine;

public abstract class SA_Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	static T instance;

	public static T Instance
	{
		get
		{
			if (instance == null) {
				GameObject go = new GameObject(typeof(T).Name);
				DontDestroyOnLoad(go);
				instance = go.AddComponent<T>();
			}
			return instance;
		}
	}
}

namespace SA.Common.Pattern
{
	/// <summary>The newer name of the same singleton.</summary>
	public abstract class Singleton<T> : SA_Singleton<T> where T : MonoBehaviour
	{
	}
}
