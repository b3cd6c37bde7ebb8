/*
 * MonoBehaviour with only an empty explicit constructor; it has no fields or behaviour.
 */
using UnityEngine;


public class ScrollViewController : MonoBehaviour
{
    public ScrollViewController()
    {

    }
}
