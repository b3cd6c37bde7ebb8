// Part of the stand-in for the Unity engine: Component and Behaviour (enabled state firing OnEnable/OnDisable).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Component passes lookups and messages to its GameObject, and Behaviour sends OnEnable or
    /// OnDisable to a MonoBehaviour only when the enabled flag changes after Awake, while it is not
    /// destroyed and its object is live.
    /// </summary>
    public class Component : Object
    {
        internal GameObject go;

        public Transform transform => go?.transform;
        public GameObject gameObject => go;
        public string tag { get => go.tag; set => go.tag = value; }
        public Renderer renderer => GetComponent<Renderer>();
        public Collider collider => GetComponent<Collider>();
        public Animation animation => GetComponent<Animation>();
        public ParticleSystem particleSystem => GetComponent<ParticleSystem>();
        public Camera camera => GetComponent<Camera>();

        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public Component GetComponentInParent(Type t)
        {
            for (var p = transform; p != null; p = p.parent)
            {
                var c = p.gameObject.activeInHierarchy ? p.gameObject.GetComponent(t) : null;
                if (c != null) return c;
            }
            return null;
        }
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();

        public void SendMessage(string methodName, SendMessageOptions options) => go.SendMessage(methodName, null, options);
        public void SendMessageUpwards(string methodName, SendMessageOptions options) => go.SendMessageUpwards(methodName, null, options);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => go.BroadcastMessage(methodName, null, options);
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.SendMessage(methodName, value, options);
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.SendMessageUpwards(methodName, value, options);
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.BroadcastMessage(methodName, parameter, options);
    }

    public class Behaviour : Component
    {
        internal bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (this is MonoBehaviour mb && mb.awoken && !destroyed && go.live)
                    Engine.Call(mb, value ? "OnEnable" : "OnDisable");
            }
        }
    }
}
