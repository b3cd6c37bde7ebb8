using UnityEngine;

/// <summary>
/// Base of the game's manager components. Instance finds the component in the scene or creates a
/// host object for it, and keeps it across scene loads.
/// </summary>
public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T current;

	/// <summary>
	/// The component if one exists (a destroyed one counts as missing); never creates one.
	/// </summary>
	public static T instance
	{
		get
		{
			return (current != null) ? current : (T)FindObjectOfType(typeof(T));
		}
	}

	public static bool IsCreated
	{
		get
		{
			return instance != null;
		}
	}

	public static T Instance
	{
		get
		{
			if (current == null)
			{
				current = instance;
				if (current == null)
				{
					current = new GameObject(typeof(T).Name).AddComponent<T>();
				}
				DontDestroyOnLoad(current.gameObject);
			}
			return current;
		}
	}
}
