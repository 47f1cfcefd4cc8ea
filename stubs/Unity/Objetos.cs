// Stand-in for the Unity engine's object model: UnityEngine.Object, GameObject, Component,
// Transform, RectTransform, Behaviour, MonoBehaviour, ScriptableObject and Resources.
// No engine: live objects are kept in lists, and Bucle sends them Unity's messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        internal static readonly List<Object> Vivos = new List<Object>();

        public Object() { Vivos.Add(this); }

        public virtual string name { get; set; } = string.Empty;
        public HideFlags hideFlags { get; set; }

        /// <summary>Every live component of type T, in creation order.</summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode orden) where T : Object
        {
            return GameObject.Todos.SelectMany(g => g.Componentes).OfType<T>().ToArray();
        }

        /// <summary>A copy with the same field values, named as Unity names a clone.</summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            T copia = (T)original.MemberwiseClone();
            copia.name = original.name + "(Clone)";
            Vivos.Add(copia);
            return copia;
        }

        /// <summary>A game object goes with its components and children; a component leaves its object.</summary>
        public static void Destroy(Object objeto)
        {
            Vivos.Remove(objeto);
            if (objeto is Component componente)
                componente.gameObject.Componentes.Remove(componente);
            else if (objeto is GameObject go)
            {
                foreach (Transform hijo in go.transform.Hijos.ToArray()) Destroy(hijo.gameObject);
                go.transform.parent = null;
                GameObject.Todos.Remove(go);
                foreach (Component c in go.Componentes) Vivos.Remove(c);
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> Todos = new List<GameObject>();
        internal readonly List<Component> Componentes = new List<Component>();

        public GameObject(string name) : this(name, new Type[0]) { }

        /// <summary>As in Unity, a RectTransform among the types replaces the plain Transform.</summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Todos.Add(this);
            Unir(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            foreach (Type tipo in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
                AddComponent(tipo);
        }

        public Transform transform { get; private set; }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>Unity calls Awake as soon as the component is added.</summary>
        public Component AddComponent(Type tipo)
        {
            Component componente = Unir((Component)Activator.CreateInstance(tipo));
            Bucle.Enviar(componente, "Awake");
            return componente;
        }

        private Component Unir(Component componente)
        {
            componente.gameObject = this;
            if (componente is Transform t) transform = t;
            Componentes.Add(componente);
            return componente;
        }

        public T GetComponent<T>()
        {
            return Componentes.OfType<T>().FirstOrDefault();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T encontrado = t.gameObject.GetComponent<T>();
                if (encontrado != null) return encontrado;
            }
            return default(T);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        /// <summary>This object's components first, then each child's, depth first.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> lista = new List<T>(gameObject.Componentes.OfType<T>());
            foreach (Transform hijo in transform.Hijos)
                lista.AddRange(hijo.GetComponentsInChildren<T>(includeInactive));
            return lista.ToArray();
        }
    }

    public class Transform : Component
    {
        private Transform _padre;
        internal readonly List<Transform> Hijos = new List<Transform>();

        public Vector3 position { get; set; }

        public Transform parent
        {
            get => _padre;
            set
            {
                _padre?.Hijos.Remove(this);
                _padre = value;
                _padre?.Hijos.Add(this);
            }
        }
    }

    public class RectTransform : Transform
    {
        /// <summary>Set by the host: there is no layout engine to compute it.</summary>
        public Rect rect { get; set; }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour { }

    public class ScriptableObject : Object { }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return Object.Vivos.OfType<T>().ToArray();
        }
    }
}
