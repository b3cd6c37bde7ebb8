using UnityEngine;

/// <summary>
/// Static access to a settings asset: Resources/&lt;TypeName&gt; when the project has one, otherwise
/// an instance with the class's own defaults.
/// </summary>
public static class DataSingleton<T> where T : ScriptableObject, new()
{
	private static T instance;

	public static T Instance
	{
		get
		{
			if (instance == null)
			{
				instance = Resources.Load<T>(typeof(T).Name);
				if (instance == null)
				{
					instance = new T();
				}
			}
			return instance;
		}
	}
}
