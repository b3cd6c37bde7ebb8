/*
 * On start, builds a bundle key from the chosen bundle type and a prefix picked by the sub-type,
 * and asks BundleManager to download it. It then waits frame by frame until the asset is reported
 * downloaded, fetches it as a GameObject and zeroes its local position.
 */
using System.Collections;
using UnityEngine;
using Bundles;


public class BundleViewer : MonoBehaviour {

    public enum SubType
    {
        None,
        Media,
        Popup,
        Icon,
        Sound,
    }


    public Bundles.BundleType bundleType = Bundles.BundleType.All;
    public SubType subType = SubType.Media;
    public string key = string.Empty;

    
    private void Start()
    {
        StartCoroutine(Load());
    }

    public IEnumerator Load()
    {
        string completeKey = key;


        // Media, Popup and Icon prepend a three-letter prefix, e.g. key "Boat" with Popup gives
        // "POP-Boat". Sound and None keep the bare key; Sound also creates a MasterAudio object
        // first.
        switch( subType )
        {
            case SubType.Media:
                completeKey = "MDA-" + key;
                break;
            case SubType.Popup:
                completeKey = "POP-" + key;
                break;
            case SubType.Icon:
                completeKey = "ICN-" + key;
                break;
            case SubType.Sound:

            GameObject masterAudio = new GameObject("MasterAudio");

                masterAudio.AddComponent<MasterAudio>();
                break;
        }

        BundleKey bundleKey = new BundleKey(bundleType, completeKey, null);
        bool startLoad = BundleManager.Instance.StartDownload(bundleKey, Requests.RequestType.Default, true, false);

        // A false result means the download was not started; the coroutine then logs the key and
        // ends without waiting.
        if( startLoad == false )
        {
            Debug.LogWarning( "Broke " + bundleKey.InnerKey);
            yield break;
        }

        // Yielding 0 resumes on the next frame, so this check repeats once per frame.
        while( !BundleManager.Instance.IsAssetDownloaded( bundleKey ))
        {
            yield return 0;
        }

        GameObject bundle = BundleManager.Instance.GetSingleAsset<GameObject>(bundleKey);
        bundle.transform.localPosition = Vector3.zero;


        Debug.Log(bundle);

    }
}
