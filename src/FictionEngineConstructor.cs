/*
 * Turns a fiction engine's facts and fictions into spawned pieces. ParseData runs one of two
 * modes, chosen by engineComplete, which starts true. In the completed mode, every piece is
 * attached straight to a machine segment, lit as correct and joined by a spring joint, and the
 * spin button is switched off. After SetCompletedState(false), the pieces are instead fired one at
 * a time from the spawn point, and each shot shakes the camera, emits sparks, plays a sound and
 * steps a sweeping launch angle. With inTesting set, Start builds pieces from the attached XML
 * text instead.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using EvleNex;
using Xml;

public class FictionEngineConstructor : MonoBehaviour
{
    public TextAsset xml;
    public Transform spawnPoint;
    public GameObject FictionEnginePiecePrefab;

    public CameraShakeTwoDimensions CameraShake;

    /// <summary>
    /// Shared by both FireObject overloads, so a shot from either one restarts the 0.1-second gate
    /// in the gated overload.
    /// </summary>
    private float timeLastFired;

    public Transform FictionEnginePieceParent;

    public Transform FactEnginePieceParent;

    public List<ParticleSystem> SpawnSparks;

    private bool engineComplete = true;

    public EstablishViewingFrustrum frustrum;

    public BoxCollider spinButtonCollider;

    /// <summary>
    /// Running UI depth counter, advanced by SetLayer and by the XML test path, so later pieces get
    /// higher depths.
    /// </summary>
    private int depthOfSpawnedSprite = 14;

    public bool CheckOutOfBounds = true;
    public int SpawnLayer = 15;

    public GameObject FactRotorblade;
    public GameObject FictionRotorBlade;

    private bool incrementing = true;
    private float launchTrajectory = -6f;

    public bool inTesting;
    
    void Update()
    {
    }

    void Start()
    {
        // Falls back to a shake component on this object or a parent when none is assigned in the
        // inspector.
        if (CameraShake == null)
        {
            CameraShake = GetComponentInParent<CameraShakeTwoDimensions>();
        }
        //For unit testing.

        if (inTesting)
        {
            StartCoroutine(ParseTipsXML(xml.text));
        }
    }
    /// <summary>
    /// Ping-pongs launchTrajectory. From -6 it climbs by one per call to 7, where 7 &gt; 6 flips
    /// the direction; it then falls to -7, where -7 &lt; -6 flips it back. Values therefore run
    /// from -7 to 7.
    /// </summary>
    void IncrementLaunchTrajectory()
    {
        if (incrementing == true)
        {
            launchTrajectory++;
            if (launchTrajectory > 6)
            {
                incrementing = false;
            }

        }
        else
        {
            launchTrajectory--;
            if (launchTrajectory < -6)
            {
                incrementing = true;
            }
        }
    }

    public void SetCompletedState(bool b)
    {
        engineComplete = b;
    }

    public void ParseData(EvleNex.FictionEngineData definition)
    {
        StartCoroutine(ParseTips(definition));
    }
    private IEnumerator ParseTips (EvleNex.FictionEngineData definition)
    {

        // Firing mode: each piece is spawned, set up and launched, with a 0.1-second wait after
        // each one.
        if (engineComplete == false)
        {
            foreach (string facts in definition.Facts)
            {
                GameObject enginePiece = NGUITools.AddChild(FactEnginePieceParent.gameObject, FictionEnginePiecePrefab);
                enginePiece.name = "Piece; T - " + facts;

                FictionEnginePiece myFictionEnginePiece = enginePiece.GetComponent<FictionEnginePiece>();
                myFictionEnginePiece.SetValue(facts, true, depthOfSpawnedSprite, frustrum);
                myFictionEnginePiece.ProvideCameraShakeClass(CameraShake);
                SetLayer(myFictionEnginePiece);

                FireObject(true, enginePiece);
                yield return new WaitForSeconds(0.1f);
            }
            foreach (string fictions in definition.Fictions)
            {
                GameObject enginePiece = NGUITools.AddChild(FictionEnginePieceParent.gameObject, FictionEnginePiecePrefab);
                enginePiece.name = "Piece; F - " + fictions;

                FictionEnginePiece myFictionEnginePiece = enginePiece.GetComponent<FictionEnginePiece>();
                myFictionEnginePiece.SetValue(fictions, false, depthOfSpawnedSprite, frustrum);
                myFictionEnginePiece.ProvideCameraShakeClass(CameraShake);
                FireObject(true, enginePiece);
                yield return new WaitForSeconds(0.1f);
            }
            
        }
        else
        {
            // Segments are taken from each rotor in child order and paired with list entries by
            // index. Each rotor therefore needs at least as many segments as its list has entries,
            // or the index runs past the end of the array.
            FictionEngineMachineSegment[] fictionEngines = FictionRotorBlade.GetComponentsInChildren<FictionEngineMachineSegment>();
            FictionEngineMachineSegment[] factEngines = FactRotorblade.GetComponentsInChildren<FictionEngineMachineSegment>();

            int count = 0;
            foreach (string facts in definition.Facts)
            {
                GameObject enginePiece = NGUITools.AddChild(FictionEnginePieceParent.gameObject, FictionEnginePiecePrefab);
                enginePiece.name = "Piece; T - " + facts;

                FictionEnginePiece myFictionEnginePiece = enginePiece.GetComponent<FictionEnginePiece>();
                myFictionEnginePiece.SetValue(facts, true, depthOfSpawnedSprite, frustrum);
                myFictionEnginePiece.ProvideCameraShakeClass(CameraShake);

                // LinkObject sets the light to untested first, so the CorrectlyAssigned call must
                // come after it for the light to end up correct.
                fictionEngines[count].LinkObject(myFictionEnginePiece);
                fictionEngines[count].SetColorOfLight(AssignmentState.CorrectlyAssigned);
                enginePiece.GetComponent<FictionEnginePiece>().SetSpringJoint(fictionEngines[count].GetComponent<Rigidbody2D>());
                enginePiece.GetComponent<Rigidbody2D>().AddTorque(15f);
                enginePiece.GetComponent<Rigidbody2D>().AddRelativeForce(new Vector2(20f,100f));
                count ++;
                

            }
            count = 0;
            foreach (string fictions in definition.Fictions)
            {
                GameObject enginePiece = NGUITools.AddChild(FictionEnginePieceParent.gameObject, FictionEnginePiecePrefab);
                enginePiece.name = "Piece; F - " + fictions;

                FictionEnginePiece myFictionEnginePiece = enginePiece.GetComponent<FictionEnginePiece>();
                myFictionEnginePiece.SetValue(fictions, false, depthOfSpawnedSprite, frustrum);
                myFictionEnginePiece.ProvideCameraShakeClass(CameraShake);
                factEngines[count].LinkObject(myFictionEnginePiece);
                factEngines[count].SetColorOfLight(AssignmentState.CorrectlyAssigned);
                enginePiece.GetComponent<FictionEnginePiece>().SetSpringJoint(factEngines[count].GetComponent<Rigidbody2D>());
                enginePiece.GetComponent<Rigidbody2D>().AddTorque(-15f);
                enginePiece.GetComponent<Rigidbody2D>().AddRelativeForce(new Vector2(20f, 100f));
                count ++;
            }
            
            // Turning off the collider stops the spin button from receiving hits once every piece
            // is placed.
            spinButtonCollider.enabled = false;
        }

    }
    void SetLayer(FictionEnginePiece fictionEnginePiece)
    {
        // The label gets one depth above its sprite. With the counter at 14, the sprite gets 14,
        // the label gets 15, and the counter stays at 15 for the next piece.
        fictionEnginePiece.GetComponentInChildren<UISprite>().depth = depthOfSpawnedSprite;
        depthOfSpawnedSprite = depthOfSpawnedSprite + 1;
        fictionEnginePiece.GetComponentInChildren<UILabel>().depth = depthOfSpawnedSprite;
    }

    #region Debug Testing
    private IEnumerator ParseTipsXML(string fictionEngineXML)
    {
        XMLNode rootNode = XMLNodeHandler.convert(fictionEngineXML);
        List<XMLNode> Segments = rootNode.GetNodesOfType("Engine");

        foreach (XMLNode node in Segments)
        {
            string engineName = node.GetAttribute("Name");
            List<XMLNode> Card = node.GetNodesOfType("C");
            foreach (XMLNode nodeData in Card)
            {
                string content = nodeData.GetTextNode("S");
                string v = nodeData.GetTextNode("V");
                // Any V text other than 0, after trimming, counts as valid: " 0 " gives false,
                // while "1" or "2" gives true.
                bool validity = v.Trim().CompareTo("0") != 0;
                GameObject enginePiece;

                // Valid cards go under FictionEnginePieceParent and invalid ones under
                // FactEnginePieceParent. Names keep at most the first 15 characters of the
                // content.
                if (validity == true)
                {
                    enginePiece = NGUITools.AddChild(FictionEnginePieceParent.gameObject, FictionEnginePiecePrefab);
                    enginePiece.name = "Piece; T - " + content.Substring(0, Mathf.Min(15, content.Length));
                }
                else
                {
                    enginePiece = NGUITools.AddChild(FactEnginePieceParent.gameObject, FictionEnginePiecePrefab);
                    enginePiece.name = "Piece; F - " + content.Substring(0, Mathf.Min(15, content.Length));
                }

                FictionEnginePiece myFictionEnginePiece = enginePiece.GetComponent<FictionEnginePiece>();
                // This path does not call SetLayer; instead, the depth passed here advances by 2
                // after each card.
                myFictionEnginePiece.SetValue(content, validity, depthOfSpawnedSprite, frustrum);
                myFictionEnginePiece.ProvideCameraShakeClass(CameraShake);

                FireObject(true, enginePiece);
                //Increment the count and layer to make sure everything's clickable and selectable
                
                this.depthOfSpawnedSprite = this.depthOfSpawnedSprite + 2;
                yield return new WaitForSeconds(0.1f);
            }
            

        }
    }
    #endregion

    #region Physics Testing
    public void FireObject(bool noDelay, GameObject enginePiece)
    {
        timeLastFired = Time.time;
        enginePiece.transform.position = spawnPoint.position;

        Rigidbody2D rigidBodyToConstruct = enginePiece.GetComponentInChildren<Rigidbody2D>();

        // The x speed is the current sweep value and the upward speed is always 12. The sweep
        // advances only after the shot, so the first piece leaves at -6.
        rigidBodyToConstruct.velocity = new Vector2(launchTrajectory, 12f);
        // Unity's integer Random.Range excludes its maximum, so the spin is a whole number from
        // -52 to 51.
        rigidBodyToConstruct.angularVelocity = UnityEngine.Random.Range(-52, 52);

        if (CameraShake)
            CameraShake.Shake(10f);

        foreach (ParticleSystem p in SpawnSparks)
            p.Emit(25);

        IncrementLaunchTrajectory();

        AR_AudioManager.Instance.PlaySound("SND_UI_RA_FictionEngine-Shoot", transform);

    }

    public void FireObject(GameObject enginePiece)
    {
        // Fires only while out-of-bounds checking is on and more than 0.1 seconds have passed
        // since the last shot. After a shot at 5.00, a call at 5.05 is ignored and a call at 5.11
        // fires. An ignored call leaves the piece where it is.
        if (CheckOutOfBounds && Time.time > timeLastFired + 0.1f)
        {
            timeLastFired = Time.time;
            enginePiece.transform.position = spawnPoint.position;

            Rigidbody2D rigidBodyToConstruct = enginePiece.GetComponentInChildren<Rigidbody2D>();

            rigidBodyToConstruct.velocity = new Vector2(launchTrajectory, 12f);
            rigidBodyToConstruct.angularVelocity = UnityEngine.Random.Range(-52, 52);

            if (CameraShake)
                CameraShake.Shake(10f);

            foreach (ParticleSystem p in SpawnSparks)
                p.Emit(25);

            IncrementLaunchTrajectory();

            AR_AudioManager.Instance.PlaySound("SND_UI_RA_FictionEngine-Shoot", transform);
        }
    }
    /// <summary>
    /// Turning this off makes the gated FireObject overload ignore every call.
    /// </summary>
    public void CheckingIfOutOfBounds(bool b)
    {
        CheckOutOfBounds = b;
    }
    #endregion
}
