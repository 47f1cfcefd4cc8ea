/*
 * A category key compared without regard to case, with Ninguna standing for no category, which is
 * also the struct's default. Desde trims a name and maps empty input to Ninguna. Clave never
 * returns null, and Equals, GetHashCode and the operators all go through it, so a default value
 * and Ninguna are equal.
 */
using System;

namespace CofreFijo
{
    /// <summary>
    /// Categoría de objetos. El valor por defecto equivale a <see cref="Ninguna"/>.
    /// </summary>
    internal struct Categoria : IEquatable<Categoria>
    {
        internal static readonly Categoria Ninguna = new Categoria(null);

        /// <summary>
        /// Clave sin tilde; el nombre visible sí la lleva.
        /// </summary>
        internal static readonly Categoria Municion = new Categoria("Municion");
        internal static readonly Categoria Comida = new Categoria("Comida");
        internal static readonly Categoria Armas = new Categoria("Armas");
        internal static readonly Categoria Armaduras = new Categoria("Armaduras");
        internal static readonly Categoria Herramientas = new Categoria("Herramientas");
        internal static readonly Categoria Trofeos = new Categoria("Trofeos");
        internal static readonly Categoria Pieles = new Categoria("Pieles");
        internal static readonly Categoria Minerales = new Categoria("Minerales");
        internal static readonly Categoria Madera = new Categoria("Madera");
        internal static readonly Categoria Semillas = new Categoria("Semillas");
        internal static readonly Categoria Monstruos = new Categoria("Monstruos");
        internal static readonly Categoria Materiales = new Categoria("Materiales");
        internal static readonly Categoria Varios = new Categoria("Varios");

        private readonly string _clave;

        private Categoria(string clave)
        {
            _clave = clave;
        }

        internal static Categoria Desde(string nombre)
        {
            // Null, empty or blank names end up as Ninguna; any other name is kept trimmed but
            // with its case unchanged.
            string limpio = string.IsNullOrEmpty(nombre) ? Ninguna.Clave : nombre.Trim();
            return limpio.Length == 0 ? Ninguna : new Categoria(limpio);
        }

        internal bool EsNinguna
        {
            get { return string.IsNullOrEmpty(_clave); }
        }

        internal string Clave
        {
            get { return _clave ?? string.Empty; }
        }

        internal string Nombre
        {
            // Only Municion gets a display name that differs from its key; any other category,
            // including one created by Desde, shows its key as written.
            get { return EsNinguna ? "Sin clasificar" : Equals(Municion) ? "Munición" : _clave; }
        }

        public bool Equals(Categoria otra)
        {
            // Ordinal and ignoring case, so Desde("madera") equals Madera.
            return string.Equals(Clave, otra.Clave, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return obj is Categoria && Equals((Categoria)obj);
        }

        public override int GetHashCode()
        {
            // The key is lower-cased before hashing so keys that Equals treats as equal also give
            // the same hash.
            return Clave.ToLowerInvariant().GetHashCode();
        }

        public override string ToString()
        {
            return Clave;
        }

        public static bool operator ==(Categoria a, Categoria b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Categoria a, Categoria b)
        {
            return !a.Equals(b);
        }
    }
}
