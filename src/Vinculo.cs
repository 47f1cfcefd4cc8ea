using UnityEngine;

namespace CofreFijo
{
    /// <summary>
    /// Estado de "vinculado" de un cofre, guardado en su ZDO para que viaje por
    /// la red y se conserve al recargar el mundo.
    /// </summary>
    internal static class Vinculo
    {
        private const string Clave = "CofreFijo_vinculado";

        /// <summary>
        /// Sin ZDO o sin ZNetView valido no hay nada que leer: se devuelve
        /// false y se sigue.
        /// </summary>
        internal static bool EstaVinculado(Container cofre)
        {
            ZNetView vista = VistaDe(cofre);
            if (vista == null) return false;

            ZDO zdo = vista.GetZDO();
            // A key that was never written reads as false, so an unmarked chest is not linked.
            return zdo != null && zdo.IsValid() && zdo.GetBool(Clave, false);
        }

        /// <summary>
        /// Se reclama la propiedad ANTES de escribir, y tras reclamarla se
        /// vuelve a pedir el ZDO.
        /// </summary>
        internal static bool Marcar(Container cofre, bool vinculado)
        {
            // Without a valid ZNetView nothing is written and false tells the caller so.
            ZNetView vista = VistaDe(cofre);
            if (vista == null) return false;

            // Ownership is claimed first so this client is the one writing the ZDO; the ZDO is
            // fetched afterwards so the write goes to the current one.
            vista.ClaimOwnership();
            ZDO zdo = vista.GetZDO();
            if (zdo == null || !zdo.IsValid()) return false;

            zdo.Set(Clave, vinculado);
            return true;
        }

        private static ZNetView VistaDe(Container cofre)
        {
            if (cofre == null) return null;
            ZNetView vista = cofre.GetComponent<ZNetView>();
            // An invalid view counts as missing, so callers check null only.
            if (vista == null || !vista.IsValid()) return null;
            return vista;
        }
    }
}
