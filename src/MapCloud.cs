/*
 * Per-cloud helper: it looks up the cloud controller in its parents on wake and lazily caches its
 * own TweenPosition for the controller to configure. It destroys its own GameObject when
 * CloudHasReachedDestination is called.
 */
using UnityEngine;

public class MapCloud : MonoBehaviour
{
    private MapCloudController cloudController;
    private TweenPosition _tweenPosition;
    public TweenPosition tweenPosition
    {
        get
        {
            if (_tweenPosition == null)
            {
                _tweenPosition = GetComponent<TweenPosition>();
            }
            return _tweenPosition;
        }
    }

    void Awake()
    {
        if (cloudController == null)
        {
            cloudController = GetComponentInParent<MapCloudController>();
        }
    }


    public void CloudHasReachedDestination()
    {
        Debug.Log("Cloud killer!");
        Destroy(gameObject);
    }
}
