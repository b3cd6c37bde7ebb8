/*
 * Spawns a swarm of orb particles as children of this object and keeps steering them toward the
 * subscriber object's position. Start builds 35 orbs once and stores them in OrbsOfAether. Each
 * orb gets a heading, speed, turn rate and oscillation drawn from the serialized min/max pairs. A
 * repeating invoke then walks that list and hands every orb the subscriber's current world
 * position, so subscriber must be assigned before Start runs.
 */
using UnityEngine;
using System.Collections.Generic;

public class AetherGuideController : MonoBehaviour
{

    public GameObject AetherOrb;
    [SerializeField]
    private int maxParticleCount;

    public GameObject subscriber;
    public List<AetherOutParticle> OrbsOfAether = new List<AetherOutParticle>();

    [SerializeField]
    float minInitHeading = 180f;
    [SerializeField]
    float maxInitHeading = 270f;

    [SerializeField]
    float minSpeed = 5f;
    [SerializeField]
    float maxSpeed = 10f;

    [SerializeField]
    float minAngularSpeed = 1f;
    [SerializeField]
    float maxAngularSpeed = 4f;

    [SerializeField]
    float minOscMagnitude = 3f;
    [SerializeField]
    float maxOscMagnitude = 5f;

    [SerializeField]
    float minOscFrequency = 5f;
    [SerializeField]
    float maxOscFrequency = 10f;

    // Use this for initialization
    void Start()
    {
        CreateOrbs();
        // The first retarget comes 0.3 seconds after start and then repeats every 3.2 seconds;
        // between calls no new target is sent.
        InvokeRepeating("UpdateSwirl", 0.3f, 3.2f);
    }

    void CreateOrbs()
    {
        for (int i = 0; i < 35; i++)
        {
            GameObject newChild = Instantiate(AetherOrb) as GameObject;
            newChild.transform.parent = this.transform;
            newChild.transform.Reset();
            float heading = Random.Range(minInitHeading, maxInitHeading);
            // Every orb starts at the minimum speed; only the separate speed argument is
            // randomized.
            float initSpeed = minSpeed;
            float speed = Random.Range(minSpeed, maxSpeed);
            float angularSpeed = Random.Range(minAngularSpeed, maxAngularSpeed);
            float magnitude = Random.Range(minOscMagnitude, maxOscMagnitude);
            float frequency = Random.Range(minOscFrequency, maxOscFrequency);

            newChild.GetComponent<AetherOutParticle>().Initialize(initSpeed, heading, speed, angularSpeed, magnitude, frequency);
            newChild.GetComponent<AetherOutParticle>().UpdateTarget(subscriber.transform.position);
            OrbsOfAether.Add(newChild.GetComponent<AetherOutParticle>());
        }
    }

    void UpdateSwirl()
    {
        foreach (AetherOutParticle p in OrbsOfAether)
        {
            SetDestination(p);
        }
    }

    void SetDestination(AetherOutParticle p)
    {
        p.UpdateTarget(subscriber.transform.position);
    }
}
