/*
 * Keeps a lower-cased map from an item's internal name to a hand-picked category, mirrored into
 * one config string of the form name=Category;name=Category. Iniciar must run first: it loads the
 * map and re-reads it whenever the entry changes. Asignar and Quitar edit the map and write it
 * back.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;

namespace CofreFijo
{
    /// <summary>
    /// Categoría elegida a mano para cada item, por el nombre interno.
    /// Se guarda como pares item=clase en su propia entrada de configuración
    /// y el archivo lo escribe el propio BepInEx: así no hay que abrirlo.
    /// </summary>
    internal static class ReglasItems
    {
        private const char SeparadorRegistro = ';';
        private const char SeparadorCampo = '=';

        /// <summary>
        /// Keys are stored in lower case. Asignar, Quitar, Releer and TryObtener lower-case them before use.
        /// </summary>
        private static Dictionary<string, Categoria> _reglas = new Dictionary<string, Categoria>();
        private static ConfigEntry<string> _almacen;

        internal static void Iniciar(ConfigEntry<string> almacen)
        {
            _almacen = almacen;
            Releer();
            // Any edit to the config text rebuilds the map, including the write Guardar makes
            // itself.
            _almacen.SettingChanged += (s, e) => Releer();
        }

        internal static int Cantidad => _reglas.Count;

        internal static bool TryObtener(string nombreInterno, out Categoria categoria)
        {
            return _reglas.TryGetValue(nombreInterno.ToLowerInvariant(), out categoria);
        }

        internal static void Asignar(string nombreInterno, Categoria categoria)
        {
            if (string.IsNullOrEmpty(nombreInterno))
                return;
            _reglas[nombreInterno.ToLowerInvariant()] = categoria;
            Guardar();
        }

        internal static void Quitar(string nombreInterno)
        {
            if (string.IsNullOrEmpty(nombreInterno))
                return;
            if (_reglas.Remove(nombreInterno.ToLowerInvariant()))
                Guardar();
        }

        private static void Releer()
        {
            Dictionary<string, Categoria> nuevo = new Dictionary<string, Categoria>();
            if (_almacen != null && !string.IsNullOrEmpty(_almacen.Value))
            {
                // Example: "a=B;;bad;=X" gives at most the rule for a. The empty record is dropped
                // by the split, "bad" lacks a single '=', "=X" has an empty name, and a rule is
                // kept only if Categoria.Desde gives a non-empty category.
                foreach (string registro in _almacen.Value.Split(new[] { SeparadorRegistro }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] partes = registro.Split(new[] { SeparadorCampo });
                    if (partes.Length != 2)
                        continue;
                    string nombre = partes[0].Trim().ToLowerInvariant();
                    if (nombre.Length == 0)
                        continue;
                    Categoria c = Categoria.Desde(partes[1]);
                    if (c.EsNinguna)
                        continue;
                    // When a name appears twice, the later record overwrites the earlier one.
                    nuevo[nombre] = c;
                }
            }
            // The map is replaced whole rather than edited in place.
            _reglas = nuevo;
        }

        private static void Guardar()
        {
            if (_almacen == null)
                return;
            List<string> registros = new List<string>(_reglas.Count);
            foreach (KeyValuePair<string, Categoria> par in _reglas)
                registros.Add(par.Key + SeparadorCampo + par.Value);
            // Sorting makes the saved text the same for the same rules, whatever order the
            // dictionary holds them in.
            registros.Sort(StringComparer.Ordinal);
            _almacen.Value = string.Join(SeparadorRegistro.ToString(), registros.ToArray());
        }
    }
}
