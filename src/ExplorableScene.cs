using UnityEngine;

[ExecuteInEditMode]
public class ExplorableScene : MonoBehaviour
{
    public const string Name = "~~ Explorable Scene ~~";
    public const string JunkHeader = "~~ Junk Section ~~";

    [SerializeField]
    ExplorableSceneContents scene;
    public ExplorableSceneContents Scene
    {
        get { return scene; }
    }
    public static ExplorableScene UpdateOrAddToScene()
    {
        var explorableScene = GameObject.FindObjectOfType<ExplorableScene>();
        GameObject gameObject;
        if (explorableScene)
        {
            gameObject = explorableScene.gameObject;
        }
        else
        {
#if UNITY_EDITOR
			var prefab = UnityEditor.PrefabUtility.InstantiatePrefab(Resources.Load<GameObject>("Editor/ExplorableSceneRoot"));
			var instance = (GameObject)prefab;
			instance.name = Name;
			instance.SetActive(true);
			gameObject = instance;
			explorableScene  = gameObject.GetComponent<ExplorableScene>();
#else
			throw new System.InvalidOperationException();
#endif
        }

        int index = 0;
        gameObject.transform.SetSiblingIndex(index++);
        gameObject.hideFlags = HideFlags.NotEditable;
        explorableScene.Scene.UpdateFromCurrentScene(ref index);

        if (!(gameObject = GameObject.Find(JunkHeader)))
        {
            gameObject = new GameObject(JunkHeader);
        }
        gameObject.transform.SetSiblingIndex(index++);

        return explorableScene;
    }
}
