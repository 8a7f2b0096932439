// Stand-in for the Unity engine: Component (a part of a GameObject) and Behaviour (a component that can be
// enabled and disabled), with the lookups the client calls.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();

        internal virtual void OnBecameActive() { }
        internal virtual void OnBecameInactive() { }

        internal override void DestroyNow()
        {
            // A GameObject's own Transform is silently kept in this stub; Unity refuses to destroy
            // it and logs an error.
            if (destroyed || this is Transform && !gameObject.destroyed && gameObject.transform == this) return;
            if (gameObject.activeInHierarchy) OnBecameInactive();
            OnDestroyed();
            gameObject.components.Remove(this);
            destroyed = true;
        }

        internal virtual void OnDestroyed() { }
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true;
        internal bool awoken, live;

        public bool enabled
        {
            get => enabledField;
            set
            {
                if (enabledField == value) return;
                enabledField = value;
                if (!gameObject.activeInHierarchy) return;
                if (value) OnBecameActive();
                else if (live)
                {
                    live = false;
                    Send("OnDisable");
                }
            }
        }

        public bool isActiveAndEnabled => live;

        internal override void OnBecameActive()
        {
            if (!awoken)
            {
                awoken = true;
                Send("Awake");
            }
            if (enabledField && !live && !destroyed && gameObject.activeInHierarchy)
            {
                live = true;
                Send("OnEnable");
            }
        }

        internal override void OnBecameInactive()
        {
            if (live)
            {
                live = false;
                Send("OnDisable");
            }
        }

        internal override void OnDestroyed()
        {
            if (awoken) Send("OnDestroy");
        }

        internal virtual void Send(string message) { }
    }
}
