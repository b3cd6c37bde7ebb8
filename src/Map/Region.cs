/*
 * Drives one clickable region on the map: its sprite and collider, a glow, an engine icon and an
 * aether particle effect. It also runs a travel icon that spins while hovered and eases back to a
 * fixed rotation afterwards. Populate copies flags from a RegionData into setters that switch the
 * matching child objects on or off. The shared WarpPanel acts as a lock: while it is open, presses
 * are ignored and hover neither spins nor resets the icon.
 */
using UnityEngine;
using System.Collections;

namespace Map
{
    public class Region : MonoBehaviour
    {
        public GameObject TravelIconObject;
        Spin _travelIconSpin;

        public GameObject GlowObject;

        public GameObject EngineObject;
        Spin _EngineIconSpin;

        public GameObject AetherSwirlObject;

        /// <summary>
        /// Looks up the Spin in the travel icon's children on first use and caches it; it returns
        /// null if there is none, which Start and OnHover check for.
        /// </summary>
        public Spin travelIconSpin
        {
            get
            {
                if (_travelIconSpin == null)
                {
                    _travelIconSpin = TravelIconObject.GetComponentInChildren<Spin>();
                }

                return _travelIconSpin;
            }
        }


        public Spin EngineIconSpin
        {
            get
            {
                if (_EngineIconSpin == null)
                {
                    _EngineIconSpin = EngineObject.GetComponentInChildren<Spin>();
                }

                return _EngineIconSpin;
            }
        }

        public bool _isKnown = true;
        /// <summary>
        /// Setting false hides the sprite and disables the collider, so the region stops taking
        /// input; setting true only stores the flag and does not turn them back on.
        /// </summary>
        public bool isKnown { get { return _isKnown; } set { _isKnown = value; if (!_isKnown) { GetComponent<UISprite>().enabled = false; GetComponent<BoxCollider>().enabled = false; } } }

        bool _istravelable = false;
        public bool istravelable { get { return _istravelable; } set { TravelIconObject.SetActive(_istravelable = value); _istravelable = value; } }

        bool _engineVisible = false;
        public bool engineVisible { get { return _engineVisible; } set { _engineVisible = value; EngineObject.SetActive(_engineVisible = value); } }
        
        bool _aetherSwirling = false;
        public bool aetherSwirling { get { return _aetherSwirling; } set {
            _aetherSwirling = value;
            AetherSwirlObject.SetActive(value);

            // The particle system is played only when the swirl object ends up active; turning the
            // flag off just deactivates the object.
            if(AetherSwirlObject.activeSelf)
            {
                AetherSwirlObject.GetComponentInChildren<ParticleSystem>().Play();
            }
        } }

        // Assign these from the editor.
        public string title;
        public string description;
        public string imageKey;
        public string warpLocationKey;
        public string spawnPoint;

        public GameObject WarpPanel;

        new BoxCollider collider;
        void Awake()
        {
            collider = GetComponent<BoxCollider>();
        }

        // Use this for initialization
        void Start()
        {
            GlowObject.SetActive(false);
            // Both icons start still here; OnHover is where the travel icon is set spinning.
            if (travelIconSpin)
            {
                travelIconSpin.SetRotationsPerSecond(Vector3.zero);
            }

            if(EngineIconSpin)
            {
                EngineIconSpin.SetRotationsPerSecond(Vector3.zero);
            }
        }

        void OnPress(bool isPressed)
        {
            // NGUI sends OnPress for both press and release. The release arrives with the panel
            // already open and returns here, so one click opens the panel once.
            if (WarpPanel.gameObject.activeSelf)
            {
                return;
            }

            WarpPanel.SetActive(true);

            WarpPanel.GetComponent<WarpPanel>().SendRegionDetails(this, TravelIconObject.transform.position);
            AR_AudioManager.Instance.PlayUIAudio("QuestPanelClick");
            AR_AudioManager.Instance.PlayUIAudio("MapLocationOpen");
        }

        public void SetGlow(bool isOver)
        {
            GlowObject.SetActive(isOver);
            
            GlowObject.GetComponent<TweenColor>().enabled = isOver;
        }

        void OnHover(bool isOver)
        {
            SetGlow(isOver);
            AR_AudioManager.Instance.PlayUIAudio("ButtonHover");

            if (isOver && !WarpPanel.gameObject.activeSelf && travelIconSpin)
            {
                travelIconSpin.SetRotationsPerSecond(new Vector3(0f, 0f, 0.3f));
                // StopCoroutine by name only halts coroutines started by name, which is why
                // SetToStandingPosition starts it with a string.
                StopCoroutine("StandingPosition");
            }
            if (!isOver && !WarpPanel.gameObject.activeSelf)
            {
                SetToStandingPosition();
            }
        }
           
        public void SetToStandingPosition()
        {
            StopCoroutine("StandingPosition");
            StartCoroutine("StandingPosition");
        }

        IEnumerator StandingPosition()
        {
            if (travelIconSpin == null)
            {
                yield break;
            }

            Quaternion rotationDesired = new Quaternion(0, 0, 180, 0);
            travelIconSpin.SetRotationsPerSecond(new Vector3(0, 0, 0));
            float t = 0;

            while (t < 1)
            {
                // t climbs by 1% of the frame time, so about 100 seconds pass before it reaches 1;
                // because each step slerps from the current rotation, the icon gets close to the
                // target much sooner.
                t += Time.deltaTime * 0.01f;
                if (t > 1f)
                {
                    t = 1f;
                }

                travelIconSpin.transform.rotation = Quaternion.Slerp(travelIconSpin.transform.rotation, rotationDesired, t);
                yield return new WaitForEndOfFrame();
            }

            // Snaps exactly onto the target once t reaches 1.
            travelIconSpin.transform.rotation = rotationDesired;
            yield break;
        }

        public void Populate(RegionData regionData)
        {
            isKnown = regionData.isKnown;
            istravelable = regionData.isExplorable;
            engineVisible = regionData.engineVisible;
            aetherSwirling = regionData.hasAetherSwirling;
        }

        public void SetTravelableSpeed(float speed = 0)
        {
        }
    }
}
