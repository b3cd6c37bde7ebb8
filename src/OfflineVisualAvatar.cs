using Bundles;
using UnityEngine;
//class to see animations off battle report
public class OfflineVisualAvatar : MonoBehaviour
{
}
