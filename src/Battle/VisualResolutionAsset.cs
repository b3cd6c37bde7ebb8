/*
 * Defines the visual events of a battle resolution (particle effects, impacts, object flag lists,
 * camera shakes and footsteps), each with a name and a time, plus a VisualResolution that keeps
 * them in typed lists alongside movement, jump and end-time settings. Each event class and
 * VisualResolution pairs a static FromXml, which returns null when the element name doesn't match,
 * with a ToXml that writes the same short attribute and element names, so both sides must change
 * together. VisualResolution.FromXml hands each child of its list elements to the matching event
 * parser and drops nulls. VisualResolutionAsset wraps one VisualResolution in a ScriptableObject
 * and keeps a flat, unserialized events list that OnEnable rebuilds and that AddEvent, DeleteEvent
 * and ClearEvents update together with the typed lists.
 */
using System;
using System.Collections.Generic;
using Bundles;
using UnityEngine;

namespace Battle
{
    /// <summary>
    /// A particle effect event. This class holds and persists its settings; nothing here plays or
    /// moves anything.
    /// </summary>
    [Serializable]
    public class EffectEvent : IVisualEvent
    {
        /// <summary>
        /// FromXml requires this element name and ToXml writes it; VisualResolution.FromXml also
        /// looks for children under eeList by the same literal.
        /// </summary>
        public const string NodeName = "vfx";
        [SerializeField] private string friendlyName = "Unnamed";
        [SerializeField] private float time;
        public BundleKey particleBundleKey;

        //Movement Until Collision
        public MoveType moveType;
        /// <summary>
        /// These empty curves only last until FromXml runs, which replaces each one with whatever
        /// TryGetAnimationCurve assigns through its out parameter.
        /// </summary>
        public AnimationCurve moveCurve = new AnimationCurve();
        public AnimationCurve moveCurveY = new AnimationCurve();
        /// <summary>
        /// Both ToXml and FromXml store moveCurveX under the element name mCurveZ, so renaming only
        /// one side would break round-tripping.
        /// </summary>
        public AnimationCurve moveCurveX = new AnimationCurve();
        public float moveTime;


        //Birth Bind Points
        public EffectPoint spawnEffectPoint;

        //Collision Bind Points
        public EffectPoint endEffectPoint;
        /// <summary>
        /// Persisted as eto and et. Both are always written and read, whatever the flag's value.
        /// </summary>
        public bool durationOverride;
        public float duration;

        #region Standard

        public string FriendlyName
        {
            get { return friendlyName; }
            set { friendlyName = value; }
        }

        public float Time
        {
            get { return time; }
            set { time = value; }
        }

        public string ShortName
        {
            get { return "VFX"; }
        }

        /// <summary>
        /// Returns a new one-item list when a particle key is set, and null rather than an empty
        /// list otherwise, so callers must check for null. ImpactEvent also returns null, while the
        /// other events return empty lists.
        /// </summary>
        public List<BundleKey> ReferencedBundles
        {
            get
            {
                if (particleBundleKey != null)
                {
                    return new List<BundleKey>
                    {
                        particleBundleKey
                    };
                }
                return null;
            }
        }

        /// <summary>
        /// Reads a vfx element and returns null for any other element name. The node must be
        /// non-null because ElementName is read before anything else.
        /// </summary>
        public static EffectEvent FromXml(XMLNode node)
        {
            if (node.ElementName != NodeName) return null;
            var newEvent = new EffectEvent();
            newEvent.FriendlyName = node.GetAttribute("n");


            node.TryGetAttributeValue("t", out newEvent.time);
            // ToXml leaves bk out when no key is set, so here the call gets whatever GetAttribute
            // returns for a missing attribute.
            newEvent.particleBundleKey = BundleKey.FromSerializableString(node.GetAttribute("bk"));
            // An enum field can't be passed as an int out argument, so the value is parsed into
            // temp first. moveType is assigned only when mType parses, so a missing attribute
            // keeps enum value 0.
            int temp;
            if (node.TryGetAttributeValue("mType", out temp)) newEvent.moveType = (MoveType) temp;
            node.GetFirstNodeOfType("mCurve").TryGetAnimationCurve(out newEvent.moveCurve);
            node.GetFirstNodeOfType("mCurveY").TryGetAnimationCurve(out newEvent.moveCurveY);
            node.GetFirstNodeOfType("mCurveZ").TryGetAnimationCurve(out newEvent.moveCurveX);
            node.TryGetAttributeValue("mTime", out newEvent.moveTime);
            // EffectPoint.FromXml accepts a null node and returns the default point. A missing sep
            // or eep element therefore gives zero enum values and a zero offset.
            newEvent.spawnEffectPoint = EffectPoint.FromXml(node.GetFirstNodeOfType("sep"));
            newEvent.endEffectPoint = EffectPoint.FromXml(node.GetFirstNodeOfType("eep"));
            node.TryGetAttributeValue("eto", out newEvent.durationOverride);
            node.TryGetAttributeValue("et", out newEvent.duration);
            return newEvent;
        }

        /// <summary>
        /// Writes every field, bk only when a key is set. FromXml looks each one up by name, so the
        /// order of attributes and child elements doesn't matter.
        /// </summary>
        public XMLNode ToXml()
        {
            var node = new XMLNode(NodeName);
            node.SetAttribute("n", FriendlyName);
            node.SetAttribute("t", Time.ToString());
            if (particleBundleKey != null)
                node.SetAttribute("bk", particleBundleKey.ToSerializableString());
            node.SetAttribute("mType", ((int) moveType).ToString());
            node.AddNode(GameObjectUtil.AnimationCurveToXml(moveCurve, "mCurve"));
            node.AddNode(GameObjectUtil.AnimationCurveToXml(moveCurveY, "mCurveY"));
            node.AddNode(GameObjectUtil.AnimationCurveToXml(moveCurveX, "mCurveZ"));
            node.SetAttribute("mTime", moveTime.ToString());
            // EffectPoint is a struct, so these fields are never null and ToXML can always be
            // called.
            node.AddNode(spawnEffectPoint.ToXML("sep"));
            node.AddNode(endEffectPoint.ToXML("eep"));
            node.SetAttribute("eto", durationOverride.ToString());
            node.SetAttribute("et", duration.ToString());
            return node;
        }

        #endregion
    }

    /// <summary>
    /// An impact marker that carries only a name and a time. Its FromXml is the only event parser
    /// here that returns null for a null node.
    /// </summary>
    [Serializable]
    public class ImpactEvent : IVisualEvent
    {
        public const string NodeName = "imp";
        [SerializeField] private string friendlyName = "Unnamed";
        [SerializeField] private float time;

        #region Standard

        public string FriendlyName
        {
            get { return friendlyName; }
            set { friendlyName = value; }
        }

        public float Time
        {
            get { return time; }
            set { time = value; }
        }

        public string ShortName
        {
            get { return "IMP"; }
        }

        /// <summary>
        /// Returns null, not an empty list, like EffectEvent when it has no key.
        /// </summary>
        public List<BundleKey> ReferencedBundles
        {
            get { return null; }
        }

        public static ImpactEvent FromXml(XMLNode node)
        {
            if (node == null) return null;
            if (node.ElementName != NodeName) return null;
            var newEvent = new ImpactEvent();
            newEvent.FriendlyName = node.GetAttribute("n");
            node.TryGetAttributeValue("t", out newEvent.time);
            return newEvent;
        }

        public XMLNode ToXml()
        {
            var node = new XMLNode(NodeName);
            node.SetAttribute("n", FriendlyName);
            node.SetAttribute("t", Time.ToString());
            return node;
        }

        #endregion
    }

    /// <summary>
    /// An event that carries an ordered list of flags, stored as one vn element per flag inside a
    /// vln element.
    /// </summary>
    [Serializable]
    public class ObjectEvent : IVisualEvent
    {
        public const string NodeName = "obj";
        [SerializeField] private string friendlyName = "Unnamed";
        [SerializeField] private float time;
        public List<bool> equipmentValues;

        #region Standard

        public string FriendlyName
        {
            get { return friendlyName; }
            set { friendlyName = value; }
        }

        public float Time
        {
            get { return time; }
            set { time = value; }
        }

        public string ShortName
        {
            get { return "OBJ"; }
        }

        /// <summary>
        /// Reads each vn child's b attribute in document order. For example, a vln holding three vn
        /// elements written as True, False, True yields a three-item list [true, false, true].
        /// </summary>
        public static ObjectEvent FromXml(XMLNode node)
        {
            if (node.ElementName != NodeName) return null;
            var newEvent = new ObjectEvent();
            newEvent.FriendlyName = node.GetAttribute("n");

            node.TryGetAttributeValue("t", out newEvent.time);
            XMLNode valueListNode = node.GetFirstNodeOfType("vln");
            var valueNodes = valueListNode.GetNodesOfType("vn");
            bool tempBool;
            // A new list is created here, replacing any existing one.
            newEvent.equipmentValues = new List<bool>();
            foreach (var valueNode in valueNodes)
            {
                valueNode.TryGetAttributeValue("b", out tempBool);
                newEvent.equipmentValues.Add(tempBool);
            }
            node.AddNode(valueListNode);

            return newEvent;
        }

        /// <summary>
        /// Writes each flag with bool.ToString, which produces True or False, in list order so
        /// FromXml rebuilds the same sequence.
        /// </summary>
        public XMLNode ToXml()
        {
            var node = new XMLNode(NodeName);
            node.SetAttribute("n", FriendlyName);
            node.SetAttribute("t", Time.ToString());
            var valueList = new XMLNode("vln");
            foreach (var flip in equipmentValues)
            {
                var valueNode = new XMLNode("vn");
                valueNode.SetAttribute("b", flip.ToString());
                valueList.AddNode(valueNode);
            }
            node.AddNode(valueList);
            return node;
        }

        /// <summary>
        /// Each call returns a new empty list, so adding to it has no effect on the event.
        /// </summary>
        public List<BundleKey> ReferencedBundles
        {
            get { return new List<BundleKey>(); }
        }

        #endregion
    }

    [Serializable]
    public class CameraShakeEvent : IVisualEvent
    {
        public const string NodeName = "shk";
        /// <summary>
        /// This initial name only matters for events created in code. Every FromXml here overwrites
        /// FriendlyName with the n attribute.
        /// </summary>
        [SerializeField] private string friendlyName = "CameraShake";
        [SerializeField] private float time;
        public float shake;
        public float shakeAmount;
        public float decreaseFactor;

        #region Standard

        public string FriendlyName
        {
            get { return friendlyName; }
            set { friendlyName = value; }
        }

        public float Time
        {
            get { return time; }
            set { time = value; }
        }

        public string ShortName
        {
            get { return "SHK"; }
        }

        /// <summary>
        /// Reads the three shake floats from s, a and d. As with the other parsers, node must not
        /// be null.
        /// </summary>
        public static CameraShakeEvent FromXml(XMLNode node)
        {
            if (node.ElementName != NodeName) return null;
            var newEvent = new CameraShakeEvent();
            newEvent.FriendlyName = node.GetAttribute("n");
            node.TryGetAttributeValue("t", out newEvent.time);
            node.TryGetAttributeValue("s", out newEvent.shake);
            node.TryGetAttributeValue("a", out newEvent.shakeAmount);
            node.TryGetAttributeValue("d", out newEvent.decreaseFactor);
            return newEvent;
        }

        public XMLNode ToXml()
        {
            var node = new XMLNode(NodeName);
            node.SetAttribute("n", FriendlyName);
            node.SetAttribute("t", Time.ToString());
            node.SetAttribute("s", shake.ToString());
            node.SetAttribute("a", shakeAmount.ToString());
            node.SetAttribute("d", decreaseFactor.ToString());
            return node;
        }

        public List<BundleKey> ReferencedBundles
        {
            get { return new List<BundleKey>(); }
        }

        #endregion
    }

    /// <summary>
    /// A timed footstep event whose only extra data is spawnSoundPoint, persisted as an ssp child
    /// element.
    /// </summary>
    [Serializable]
    public class FootstepEvent : IVisualEvent
    {
        public const string NodeName = "fst";
        [SerializeField] private string friendlyName = "FootStep";
        [SerializeField] private float time;
        public EffectPoint spawnSoundPoint;


        #region Standard

        public string FriendlyName
        {
            get { return friendlyName; }
            set { friendlyName = value; }
        }

        public float Time
        {
            get { return time; }
            set { time = value; }
        }

        public string ShortName
        {
            get { return "FST"; }
        }

        public static FootstepEvent FromXml(XMLNode node)
        {
            if (node.ElementName != NodeName) return null;
            var newEvent = new FootstepEvent();

            newEvent.FriendlyName = node.GetAttribute("n");
            node.TryGetAttributeValue("t", out newEvent.time);

            // A missing ssp element still gives a default EffectPoint, because EffectPoint.FromXml
            // accepts null.
            newEvent.spawnSoundPoint = EffectPoint.FromXml(node.GetFirstNodeOfType("ssp"));
            return newEvent;
        }

        public XMLNode ToXml()
        {
            var node = new XMLNode(NodeName);
            node.SetAttribute("n", FriendlyName);
            node.SetAttribute("t", Time.ToString());
            node.AddNode(spawnSoundPoint.ToXML("ssp"));
            return node;
        }

        public List<BundleKey> ReferencedBundles
        {
            get { return new List<BundleKey>(); }
        }

        #endregion
    }

    /// <summary>
    /// A value type: assigning it to another variable copies every field, so changing a copy leaves
    /// the event's own point unchanged.
    /// </summary>
    [Serializable]
    public struct EffectPoint
    {
        public PointParent parent;
        public AvatarBindPoint avatarBindPoint;
        public WorldBindPoint worldBindPoint;
        public WeaponBindPoint weaponBindPoint;
        public Vector3 offset;

        public EffectPoint(PointParent parent, AvatarBindPoint avatarBP, WorldBindPoint worldBP, WeaponBindPoint weaponBP, Vector3 offset)
        {
            this.parent = parent;
            avatarBindPoint = avatarBP;
            worldBindPoint = worldBP;
            weaponBindPoint = weaponBP;
            this.offset = offset;
        }

        /// <summary>
        /// The default element name is ep; the events here pass sep, eep and ssp instead. Enums are
        /// written as their integer values, so reordering enum members changes what saved numbers
        /// mean.
        /// </summary>
        public XMLNode ToXML(string nodeName = "ep")
        {
            var node = new XMLNode(nodeName);
            node.SetAttribute("p", ((int) parent).ToString());
            node.SetAttribute("pbp", ((int) avatarBindPoint).ToString());
            node.SetAttribute("wbp", ((int) worldBindPoint).ToString());
            node.SetAttribute("webp", ((int) weaponBindPoint).ToString());
            node.AddNode(GameObjectUtil.Vector3ToXml(offset, "o"));
            return node;
        }

        /// <summary>
        /// Starts from the all-zero default and overwrites only the attributes that parse, then
        /// reads offset from the o child. A null node returns the default unchanged.
        /// </summary>
        public static EffectPoint FromXml(XMLNode node)
        {
            var defaultPoint = new EffectPoint();
            if (node != null)
            {
                int value;
                if (node.TryGetAttributeValue("p", out value)) defaultPoint.parent = (PointParent) value;
                if (node.TryGetAttributeValue("pbp", out value)) defaultPoint.avatarBindPoint = (AvatarBindPoint) value;
                if (node.TryGetAttributeValue("wbp", out value)) defaultPoint.worldBindPoint = (WorldBindPoint) value;
                if (node.TryGetAttributeValue("webp", out value)) defaultPoint.weaponBindPoint = (WeaponBindPoint) value;
                defaultPoint.offset = node.GetFirstNodeOfType("o").GetVector3();
            }

            return defaultPoint;
        }
    }

    /// <summary>
    /// The full visual description of one resolution: its type, animation source, movement and jump
    /// settings, end time and six typed event lists.
    /// </summary>
    [Serializable]
    public class VisualResolution
    {
        /// <summary>
        /// ToXml writes the type as the member name via ToString, so renaming a member changes the
        /// text that gets saved.
        /// </summary>
        public enum ResolutionType
        {
            Status,
            Avatar,
            NPC
        }

        private const string NodeName = "visuals";
        public ResolutionType resolutionType;
        public BundleKey avatarAnimationKey;
        /// <summary>
        /// Always written and read, whatever resolutionType is.
        /// </summary>
        public int npcAnimationIndex;
        public bool move;
        public bool jump;
        public float jumpHeight;

        public AnimationCurve movementCurve = new AnimationCurve();
        public AnimationCurve jumpingCurve = new AnimationCurve();

        /// <summary>
        /// The lists start out empty, so any list element missing from the XML leaves an empty list
        /// rather than null.
        /// </summary>
        [SerializeField] public List<ImpactEvent> impactPoints = new List<ImpactEvent>();
        [SerializeField] public List<SoundEvent> soundEvents = new List<SoundEvent>();
        [SerializeField] public List<EffectEvent> effectEvents = new List<EffectEvent>();
        [SerializeField] public List<ObjectEvent> objectEvents = new List<ObjectEvent>();
        [SerializeField] public List<CameraShakeEvent> cameraShakeEvents = new List<CameraShakeEvent>();
        [SerializeField] public List<FootstepEvent> footStepEvents = new List<FootstepEvent>();
        /// <summary>
        /// Defaults to 3 and is replaced by the et attribute when FromXml reads it.
        /// </summary>
        public float endTime = 3f;

        /// <summary>
        /// Returns null for a null node or a wrong element name. Each list element is optional and
        /// is looked up by name, so the order in which ToXml writes them doesn't matter.
        /// </summary>
        public static VisualResolution FromXml(XMLNode node)
        {
            if (node == null) return null;
            if (node.ElementName != NodeName) return null;
            var res = new VisualResolution();
            // The type must be read before the next check, because avak is only read when the type
            // is Avatar. An avak attribute on any other type is ignored.
            node.TryGetEnumAttributeValue("type", out res.resolutionType);
            node.TryGetAttributeValue("et", out res.endTime);
            if (res.resolutionType == ResolutionType.Avatar)
                res.avatarAnimationKey = BundleKey.FromSerializableString(node.GetAttribute("avak"));
            node.TryGetAttributeValue("npcai", out res.npcAnimationIndex);
            node.TryGetAttributeValue("m", out res.move);
            node.TryGetAttributeValue("j", out res.jump);
            node.TryGetAttributeValue("jh", out res.jumpHeight);
            // node1 is reused for both curves. A missing curve element leaves the initial empty
            // curve in place.
            var node1 = node.GetFirstNodeOfType("mCurve");
            if (node1 != null) node1.TryGetAnimationCurve(out res.movementCurve);
            node1 = node.GetFirstNodeOfType("jCurve");
            if (node1 != null) node1.TryGetAnimationCurve(out res.jumpingCurve);

            var impactListNode = node.GetFirstNodeOfType("ipList");
            if (impactListNode != null)
            {
                // The child name must match the event class's NodeName. A child that parses to
                // null is skipped, so malformed entries drop out silently.
                var eventNodes = impactListNode.GetNodesOfType("imp");
                if (eventNodes != null)
                    foreach (var eventNode in eventNodes)
                    {
                        var sound = ImpactEvent.FromXml(eventNode);
                        if (sound != null)
                            res.impactPoints.Add(sound);
                    }
            }

            var soundListNode = node.GetFirstNodeOfType("seList");
            if (soundListNode != null)
            {
                var eventNodes = soundListNode.GetNodesOfType("sfx");
                if (eventNodes != null)
                    foreach (var eventNode in eventNodes)
                    {
                        var sound = SoundEvent.FromXml(eventNode);
                        if (sound != null)
                            res.soundEvents.Add(sound);
                    }
            }

            var effectListNode = node.GetFirstNodeOfType("eeList");
            if (effectListNode != null)
            {
                var eventNodes = effectListNode.GetNodesOfType("vfx");
                if (eventNodes != null)
                    foreach (var eventNode in eventNodes)
                    {
                        var effect = EffectEvent.FromXml(eventNode);
                        if (effect != null)
                            res.effectEvents.Add(effect);
                    }
            }

            // Footsteps are read before objects here, while ToXml writes them last; the order
            // doesn't matter because each list is found by its name.
            var footStepNode = node.GetFirstNodeOfType("fstList");
            if (footStepNode != null)
            {
                var eventNodes = footStepNode.GetNodesOfType("fst");
                if (eventNodes != null)
                    foreach (var eventNode in eventNodes)
                    {
                        var footStep = FootstepEvent.FromXml(eventNode);
                        if (footStep != null) res.footStepEvents.Add(footStep);
                    }
            }

            var objectListNode = node.GetFirstNodeOfType("objList");
            if (objectListNode != null)
            {
                var eventNodes = objectListNode.GetNodesOfType("obj");
                if (eventNodes != null)
                    foreach (var eventNode in eventNodes)
                    {
                        var objEvent = ObjectEvent.FromXml(eventNode);
                        if (objEvent != null)
                            res.objectEvents.Add(objEvent);
                    }
            }

            var cameraShakeNode = node.GetFirstNodeOfType("shkList");
            if (cameraShakeNode != null)
            {
                var eventNodes = cameraShakeNode.GetNodesOfType("shk");
                if (eventNodes != null)
                    foreach (var eventNode in eventNodes)
                    {
                        var effect = CameraShakeEvent.FromXml(eventNode);
                        if (effect != null)
                            res.cameraShakeEvents.Add(effect);
                    }
            }

            return res;
        }

        /// <summary>
        /// Always writes all six list elements, even when empty, and writes avak only for Avatar
        /// with a key set, matching what FromXml reads.
        /// </summary>
        public XMLNode ToXml()
        {
            var node = new XMLNode(NodeName);
            node.SetAttribute("type", resolutionType.ToString());
            node.SetAttribute("et", endTime.ToString());
            if (resolutionType == ResolutionType.Avatar && avatarAnimationKey != null)
                node.SetAttribute("avak", avatarAnimationKey.ToSerializableString());
            node.SetAttribute("npcai", npcAnimationIndex.ToString());
            node.SetAttribute("m", move.ToString());
            node.SetAttribute("j", jump.ToString());
            node.SetAttribute("jh", jumpHeight.ToString());
            node.AddNode(GameObjectUtil.AnimationCurveToXml(movementCurve, "mCurve"));
            node.AddNode(GameObjectUtil.AnimationCurveToXml(jumpingCurve, "jCurve"));

            var eventList = new XMLNode("ipList");
            foreach (var imp in impactPoints)
            {
                eventList.AddNode(imp.ToXml());
            }
            node.AddNode(eventList);

            eventList = new XMLNode("seList");
            foreach (var se in soundEvents)
            {
                eventList.AddNode(se.ToXml());
            }
            node.AddNode(eventList);

            eventList = new XMLNode("eeList");
            foreach (var se in effectEvents)
            {
                eventList.AddNode(se.ToXml());
            }
            node.AddNode(eventList);

            eventList = new XMLNode("objList");
            foreach (var se in objectEvents)
            {
                eventList.AddNode(se.ToXml());
            }
            node.AddNode(eventList);

            eventList = new XMLNode("shkList");
            foreach (var se in cameraShakeEvents)
            {
                eventList.AddNode(se.ToXml());
            }
            node.AddNode(eventList);

            eventList = new XMLNode("fstList");
            foreach (var se in footStepEvents)
            {
                eventList.AddNode(se.ToXml());
            }
            node.AddNode(eventList);

            return node;
        }



        public List<BundleKey> GetAllReferencedBundleKeys()
        {
            return new List<BundleKey>();
        }

    }

    /// <summary>
    /// A ScriptableObject that holds one VisualResolution, plus a combined event list and preview
    /// references used while editing it.
    /// </summary>
    [Serializable]
    public class VisualResolutionAsset : ScriptableObject
    {
        public VisualResolution resolution;

        /// <summary>
        /// This list isn't serialized, so after a load it holds nothing until OnEnable rebuilds it
        /// from the typed lists.
        /// </summary>
        [NonSerialized]
        public List<IVisualEvent> events;

        public GameObject previewGameObject;
        public AnimationClip previewAnimationClip;
        public BundleKey selectedGameObjectKey;

        /// <summary>
        /// Unity calls OnEnable when the object is created or loaded. The null guard runs first
        /// because Initialise dereferences resolution.
        /// </summary>
        public void OnEnable()
        {
            if (resolution == null)
            {
                resolution = new VisualResolution();
            }
            Initialise();
        }

        /// <summary>
        /// Rebuilds events from scratch in this order: sounds, effects, objects, shakes, footsteps.
        /// It is grouped by type, not sorted by Time. impactPoints are not copied into events.
        /// </summary>
        private void Initialise()
        {
            events = new List<IVisualEvent>();
            foreach (var soundEvent in resolution.soundEvents)
            {
                events.Add(soundEvent);
            }
            foreach (var effectEvent in resolution.effectEvents)
            {
                events.Add(effectEvent);
            }

            foreach (var objectEvent in resolution.objectEvents)
            {
                events.Add(objectEvent);
            }

            foreach (var shakeEvent in resolution.cameraShakeEvents)
            {
                events.Add(shakeEvent);
            }

            foreach (var footEvent in resolution.footStepEvents)
            {
                events.Add(footEvent);
            }
        }

        /// <summary>
        /// Appends the event to events and to the typed list that matches its runtime type. An
        /// event of any other type, such as ImpactEvent, goes only into events and is gone after
        /// the next Initialise. Returns the argument it was given.
        /// </summary>
        public IVisualEvent AddEvent(IVisualEvent eventToAdd)
        {
            events.Add(eventToAdd);
            if (eventToAdd is SoundEvent) resolution.soundEvents.Add(eventToAdd as SoundEvent);
            if (eventToAdd is EffectEvent) resolution.effectEvents.Add(eventToAdd as EffectEvent);
            if (eventToAdd is ObjectEvent) resolution.objectEvents.Add(eventToAdd as ObjectEvent);
            if (eventToAdd is CameraShakeEvent) resolution.cameraShakeEvents.Add(eventToAdd as CameraShakeEvent);
            if (eventToAdd is FootstepEvent) resolution.footStepEvents.Add(eventToAdd as FootstepEvent);
            return eventToAdd;
        }

        /// <summary>
        /// List.Remove removes only the first match and does nothing if the event isn't present, so
        /// deleting an unknown event is harmless.
        /// </summary>
        public void DeleteEvent(IVisualEvent eventToDelete)
        {
            events.Remove(eventToDelete);
            if (eventToDelete is SoundEvent) resolution.soundEvents.Remove(eventToDelete as SoundEvent);
            if (eventToDelete is EffectEvent) resolution.effectEvents.Remove(eventToDelete as EffectEvent);
            if (eventToDelete is ObjectEvent) resolution.objectEvents.Remove(eventToDelete as ObjectEvent);
            if (eventToDelete is CameraShakeEvent) resolution.cameraShakeEvents.Remove(eventToDelete as CameraShakeEvent);
            if (eventToDelete is FootstepEvent) resolution.footStepEvents.Remove(eventToDelete as FootstepEvent);
        }

        /// <summary>
        /// Empties events and the five typed lists that events mirrors. impactPoints is left
        /// unchanged.
        /// </summary>
        public void ClearEvents()
        {
            events.Clear();
            resolution.soundEvents.Clear();
            resolution.effectEvents.Clear();
            resolution.objectEvents.Clear();
            resolution.cameraShakeEvents.Clear();
            resolution.footStepEvents.Clear();
        }
    }
}
