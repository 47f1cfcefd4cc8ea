// Stand-in for Unity's player loop, for the host (the example and the tests): it sends Awake,
// Update, LateUpdate and OnGUI as the engine does, and turns the host's key presses, clicks and
// typing into Input and GUI events. Pantalla holds what the last Repaint pass drew.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public static class Bucle
    {
        /// <summary>Seconds of game time that one frame lasts.</summary>
        public const float Paso = 0.1f;

        private static readonly HashSet<KeyCode> Proximas = new HashSet<KeyCode>();
        private static readonly List<KeyValuePair<Event, Peticion>> Eventos = new List<KeyValuePair<Event, Peticion>>();

        public static IReadOnlyList<string> Pantalla => Dibujo.Lineas;

        /// <summary>Runs frames: time moves on, then Update and LateUpdate of every live
        /// MonoBehaviour, then OnGUI for each queued event (each after a Layout pass), then a
        /// Layout and a Repaint pass.</summary>
        public static void Fotograma(int veces = 1)
        {
            for (int i = 0; i < veces; i++)
            {
                Time.deltaTime = Paso;
                Time.time += Paso;
                Time.unscaledTime += Paso;
                Input.Pulsadas.Clear();
                Input.Pulsadas.UnionWith(Proximas);
                Proximas.Clear();

                List<MonoBehaviour> vivos = GameObject.Todos.SelectMany(g => g.Componentes).OfType<MonoBehaviour>().ToList();
                foreach (MonoBehaviour mb in vivos.Where(m => m.enabled)) Enviar(mb, "Update");
                foreach (MonoBehaviour mb in vivos.Where(m => m.enabled)) Enviar(mb, "LateUpdate");

                var eventos = Eventos.ToList();
                Eventos.Clear();
                foreach (var ev in eventos)
                {
                    Pasada(vivos, new Event { type = EventType.Layout }, null);
                    Pasada(vivos, ev.Key, ev.Value);
                }
                Pasada(vivos, new Event { type = EventType.Layout }, null);
                Pasada(vivos, new Event { type = EventType.Repaint }, null);
            }
        }

        private static void Pasada(List<MonoBehaviour> vivos, Event ev, Peticion peticion)
        {
            Event.current = ev;
            Dibujo.Empezar(peticion);
            foreach (MonoBehaviour mb in vivos.Where(m => m.enabled))
            {
                GUI.skin = null;
                Enviar(mb, "OnGUI");
            }
        }

        /// <summary>The key goes down in the next frame, for Input and as a GUI KeyDown event.</summary>
        public static void Pulsar(KeyCode tecla)
        {
            Proximas.Add(tecla);
            Encolar(new Event { type = EventType.KeyDown, keyCode = tecla });
        }

        public static void Mantener(KeyCode tecla, bool abajo)
        {
            if (abajo) Input.Mantenidas.Add(tecla);
            else Input.Mantenidas.Remove(tecla);
        }

        /// <summary>Clicks, in the next frame, the button with this text that comes first after
        /// a label holding <paramref name="fila"/>. False when the last frame drew no such button.</summary>
        public static bool Clic(string boton, string fila = null) => Pedir("boton", boton, fila);

        /// <summary>Clicks the first text field after a label holding <paramref name="fila"/> and
        /// types the text into it, a key at a time.</summary>
        public static bool Escribir(string texto, string fila = null)
        {
            if (!Pedir("campo", null, fila)) return false;
            foreach (char letra in texto)
                Encolar(new Event { type = EventType.KeyDown, character = letra });
            return true;
        }

        private static bool Pedir(string tipo, string texto, string fila) =>
            EncolarSobre(new Peticion(tipo, texto, fila), new Event { type = EventType.MouseDown }, new Peticion(tipo, texto, fila));

        public static void ClicEn(Vector2 punto) => Encolar(new Event { type = EventType.MouseDown, mousePosition = punto });

        /// <summary>Drags the window that shows this label by <paramref name="delta"/>.</summary>
        public static bool Arrastrar(string texto, Vector2 delta) =>
            EncolarSobre(new Peticion("texto", texto, null), new Event { type = EventType.MouseDrag, delta = delta });

        /// <summary>Queues the event at the window where the last frame drew what <paramref name="buscada"/> asks for.</summary>
        private static bool EncolarSobre(Peticion buscada, Event ev, Peticion peticion = null)
        {
            Vector2? donde = Dibujo.Donde(buscada);
            if (donde == null) return false;
            ev.mousePosition = donde.Value;
            Encolar(ev, peticion);
            return true;
        }

        private static void Encolar(Event ev, Peticion peticion = null) => Eventos.Add(new KeyValuePair<Event, Peticion>(ev, peticion));

        private static readonly Dictionary<string, MethodInfo> Metodos = new Dictionary<string, MethodInfo>();

        /// <summary>Calls a Unity message (private or public, declared on the class or a base).</summary>
        internal static void Enviar(Component componente, string mensaje)
        {
            Type tipo = componente.GetType();
            string clave = tipo.FullName + "." + mensaje;
            if (!Metodos.TryGetValue(clave, out MethodInfo metodo))
            {
                for (Type t = tipo; t != null && metodo == null; t = t.BaseType)
                    metodo = t.GetMethod(mensaje, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                Metodos[clave] = metodo;
            }
            try
            {
                metodo?.Invoke(componente, null);
            }
            catch (TargetInvocationException error)
            {
                ExceptionDispatchInfo.Capture(error.InnerException).Throw();
            }
        }
    }
}
