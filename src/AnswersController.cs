/*
 * A MonoBehaviour that declares one UILabel field and leaves Start and Update empty.
 */
using UnityEngine;

public class AnswersController : MonoBehaviour
{
    private UILabel uiLabelsCollection;

    private void Start()
    {
    }

    private void Update()
    {
    }
}
