/*
 * Toggles a map submarine between surfaced and submerged on click. Every click fires the
 * animator's surface trigger and flips up, and a splash burst of 20 plays when it was up. While
 * up, Update emits one froth, foam and bubble particle per frame.
 */
using UnityEngine;

public class MapSubmarine : MonoBehaviour
{
    public Animator anim;

    // Use this for initialization
    void Start()
    {
        anim = GetComponent<Animator>();
    }

    void OnClick()
    {
        anim.SetTrigger("surface");
        if (up)
        {
            splash.Emit(20);
        }

        up = !up;
    }

    public ParticleSystem splash;
    public ParticleSystem subFroth;
    public ParticleSystem subFoam;
    public ParticleSystem subBubbles;
    bool up;

    // Update is called once per frame
    void Update()
    {
        if (up)
        {
            subFroth.Emit(1);
            subFoam.Emit(1);
            subBubbles.Emit(1);
        }
    }
}
