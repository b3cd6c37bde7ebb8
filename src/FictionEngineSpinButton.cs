using UnityEngine;

/// <summary>
/// The engine's spin lever: tests every card that hangs on a rotor. A card on a segment of its own
/// kind lights that segment as correct; a card on the wrong rotor is released and fired back in.
/// </summary>
public class FictionEngineSpinButton : MonoBehaviour
{
    private void OnClick()
    {
        AR_AudioManager.Instance.PlaySound("SND_UI_RA_FictionEngine-Spin", transform);

        foreach (FictionEnginePiece piece in FindObjectsOfType(typeof(FictionEnginePiece)))
        {
            if (!piece.IsLinked)
            {
                continue;
            }

            if (piece.IsCorrectlyAssigned)
            {
                piece.Segment.SetColorOfLight(AssignmentState.CorrectlyAssigned);
            }
            else
            {
                piece.Release();
            }
        }
    }
}
