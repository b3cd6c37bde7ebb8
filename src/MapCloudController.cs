/*
 * Fills the map with drifting clouds that all move horizontally in one shared direction picked at
 * Start. One or two clusters are placed at random across the span at once; after 3 seconds a new
 * cluster spawns at the start edge every 45 seconds. Each cloud is a random prefab from Clouds,
 * given a TweenPosition toward the opposite edge. Each cluster shares one random curve from
 * CloudAnimations, so both lists need at least one entry.
 */
using UnityEngine;
using System.Collections.Generic;

public class MapCloudController : MonoBehaviour
{
    public List<AnimationCurve> CloudAnimations;

    public List<GameObject> Clouds = new List<GameObject>();
    private Camera cam;
    private float cloudYSouth = -500;
    private float cloudYNorth = 620;
    private float cloudXEast = -1200;
    private float cloudXWest = 1200;



    public bool easterly;

    void Awake()
    {
        cam = GetComponentInParent<Camera>();
    }



    void Start()
    {
        // Random.Range(0, 3) yields 0, 1 or 2; 0 and 2 are even, so clouds travel from x -1200 to
        // +1200 two times in three.
        easterly = Random.Range(0, 3) % 2 == 0 ? true : false;
        InvokeRepeating("CreateCloudCluster", 3f, 45f);
        CreateOnScreenCloudClusters();
    }

    public void CreateCloudCluster()
    {
        float positionY = Random.Range(cloudYSouth, cloudYNorth);
        float positionX = easterly ? cloudXEast : cloudXWest;
        Vector2 cloudPosition = new Vector2(positionX, positionY);

        int durrationSpeed = Random.Range(180, 260);

        // Animation curve just for this cluster.
        AnimationCurve curve = CloudAnimations[Random.Range(0, CloudAnimations.Count)];

        // The integer upper bound is exclusive, so a cluster gets one or two clouds.
        int numOfClouds = Random.Range(1, 3);
        for (int i = 0; i < numOfClouds; i++)
        {
            GameObject newChild = CreateCloud();
            newChild.transform.parent = this.transform;
            // Each cloud is offset up to 100 units from the previous one, so a cluster forms a
            // short random walk rather than a scatter around one centre.
            cloudPosition = cloudPosition + Random.insideUnitCircle * 100f;
            newChild.transform.localPosition = new Vector3(cloudPosition.x, cloudPosition.y);

            newChild.GetComponent<UISprite>().alpha = Random.Range(.8f, 1f);

            var tween = newChild.GetComponent<MapCloud>();
            // Durations accumulate, so later clouds in a cluster are a few seconds slower: a base
            // of 200 gives 201 to 203 for the first cloud and up to 206 for the second.
            durrationSpeed += Random.Range(1, 4);
            tween.tweenPosition.animationCurve = curve;
            tween.tweenPosition.duration = durrationSpeed;
            tween.tweenPosition.from = new Vector3(cloudPosition.x, cloudPosition.y);
            tween.tweenPosition.to = new Vector3(easterly ? cloudXWest : cloudXEast, cloudPosition.y);
            tween.tweenPosition.dontTweenY = true;
            tween.tweenPosition.dontTweenZ = true;

            tween.tweenPosition.PlayForward();
        }
    }

    private void CreateOnScreenCloudClusters()
    {
        int numOfClusters = Random.Range(1, 3);
        for (int j = 0; j < numOfClusters; j++)
        {
            float positionY = Random.Range(cloudYSouth, cloudYNorth);
            // On-screen clusters start anywhere between the two edges rather than at the spawn
            // edge; they hold one to three clouds scaled between 0.7 and 1.
            float positionX = Random.Range(cloudXEast, cloudXWest);
            Vector2 cloudPosition = new Vector2(positionX, positionY);

            int durrationSpeed = Random.Range(150, 250);

            // Animation curve just for this cluster.
            AnimationCurve curve = CloudAnimations[Random.Range(0, CloudAnimations.Count)];

            int numOfClouds = Random.Range(1, 4);
            for (int i = 0; i < numOfClouds; i++)
            {
                GameObject newChild = CreateCloud();
                float scale = Random.Range(0.7f, 1f);
                newChild.transform.localScale = new Vector3(scale, scale);

                newChild.transform.parent = this.transform;
                cloudPosition = cloudPosition + Random.insideUnitCircle * 100f;
                newChild.transform.localPosition = new Vector3(cloudPosition.x, cloudPosition.y);
                
                var tween = newChild.GetComponent<MapCloud>();
                durrationSpeed += Random.Range(1, 5);
                tween.tweenPosition.animationCurve = curve;
                tween.tweenPosition.duration = durrationSpeed;
                tween.tweenPosition.from = new Vector3(cloudPosition.x, cloudPosition.y);
                tween.tweenPosition.to = new Vector3(easterly ? cloudXWest : cloudXEast, cloudPosition.y);
                tween.tweenPosition.dontTweenY = true;
                tween.tweenPosition.dontTweenZ = true;

                tween.tweenPosition.PlayForward();
            }
        }
    }

    private GameObject CreateCloud()
    {
        int cloudType = Random.Range(0, Clouds.Count);
        // NGUITools.AddChild already instantiates the prefab under this object; the parent
        // assignments afterwards target the same transform.
        return NGUITools.AddChild(gameObject, Clouds[cloudType]);
    }

}
