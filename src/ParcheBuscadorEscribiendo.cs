using HarmonyLib;

namespace CofreFijo
{
    /// <summary>
    /// Mientras el buscador tiene el foco, el juego cree que se está escribiendo en el chat
    /// y no toma las teclas como órdenes del personaje.
    /// </summary>
    [HarmonyPatch(typeof(Chat), nameof(Chat.HasFocus))]
    internal static class ParcheBuscadorEscribiendo
    {
        /// <summary>
        /// Reporting chat focus makes the game ignore movement and hotkeys while typing in the
        /// search box.
        /// </summary>
        private static void Postfix(ref bool __result)
        {
            if (BuscadorCofres.BuscadorConFoco)
            {
                __result = true;
            }
        }
    }
}
