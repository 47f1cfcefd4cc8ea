// Stand-in for the BepInEx mod loader: the plugin attributes, BaseUnityPlugin with its Config
// and Logger, and BepInEx.Configuration. Settings live in memory; no config file is written.
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// GUID and Version are dropped here, while BepInEx's BepInPlugin keeps GUID, Name and
        /// Version as properties.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.Name = Name;
        }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        /// <summary>
        /// Both arguments are dropped, while BepInEx keeps DependencyGUID and Flags on the
        /// attribute.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags) { }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        /// <summary>As the loader does: a config and a log named after the plugin's attribute.</summary>
        protected BaseUnityPlugin()
        {
            var datos = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Config = new ConfigFile();
            Logger = new ManualLogSource(datos != null ? datos.Name : GetType().Name);
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _fuente;

        public ManualLogSource(string sourceName) { _fuente = sourceName; }

        public void LogInfo(object data) => System.Console.WriteLine("[Info   :" + _fuente + "] " + data);
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<string, object> _entradas = new Dictionary<string, object>();

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
            => Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>The same section and key give back the entry already bound.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            string clave = section + "/" + key;
            if (!_entradas.TryGetValue(clave, out object entrada))
                _entradas[clave] = entrada = new ConfigEntry<T>(defaultValue, configDescription);
            return (ConfigEntry<T>)entrada;
        }
    }

    public class ConfigEntry<T>
    {
        private readonly ConfigDescription _descripcion;
        private T _valor;

        internal ConfigEntry(T valor, ConfigDescription descripcion)
        {
            _descripcion = descripcion;
            _valor = Ajustar(valor);
        }

        public event EventHandler SettingChanged;

        /// <summary>A new value is kept within its acceptable range, and a change raises SettingChanged.</summary>
        public T Value
        {
            get => _valor;
            set
            {
                T nuevo = Ajustar(value);
                if (EqualityComparer<T>.Default.Equals(nuevo, _valor)) return;
                _valor = nuevo;
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private T Ajustar(T valor)
        {
            AcceptableValueBase aceptable = _descripcion?.AcceptableValues;
            return aceptable != null ? (T)aceptable.Clamp(valor) : valor;
        }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description; AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0) return MinValue;
            if (MaxValue.CompareTo(value) < 0) return MaxValue;
            return value;
        }
    }

    public struct KeyboardShortcut
    {
        public KeyboardShortcut(KeyCode mainKey) { MainKey = mainKey; }

        public KeyCode MainKey { get; }

        /// <summary>
        /// Only the main key is tested; BepInEx's KeyboardShortcut also requires its modifier keys
        /// to be held, and this one has none.
        /// </summary>
        public bool IsDown() => Input.GetKeyDown(MainKey);
    }
}
