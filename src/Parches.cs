using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace CofreFijo
{
    /// Al colocar una pieza con cofre, queda vinculada sola si la opcion de
    /// vincular los nuevos esta activa.
    [HarmonyPatch(typeof(Piece), nameof(Piece.SetCreator))]
    internal static class ParcheAutoVincular
    {
        private static void Postfix(Piece __instance)
        {
            try
            {
                CofreFijoPlugin mod = CofreFijoPlugin.Instancia;
                // Any exception is swallowed, so a failure here never stops a piece from being
                // placed.
                if (mod == null || !mod.AutoVincularNuevos || __instance == null) return;
                Container cofre = __instance.GetComponent<Container>();
                if (cofre == null) return;
                Vinculo.Marcar(cofre, true);
            }
            catch { }
        }
    }

    /// Las teclas de movimiento del jugador no tienen por que moverlo mientras
    /// tenga el buscador de categorias abierto delante.
    [HarmonyPatch(typeof(Player), "TakeInput")]
    internal static class ParcheBloquearInput
    {
        private static bool Prefix(ref bool __result)
        {
            // Skipping the original and returning false means the player gets no movement input at
            // all while the window is open.
            if (!VentanaCategorias.Abierta) return true;
            __result = false;
            return false;
        }
    }

    /// Con el buscador abierto el cursor queda libre y visible; en el resto de
    /// los casos el juego lo gestiona como siempre.
    [HarmonyPatch(typeof(GameCamera), "UpdateMouseCapture")]
    internal static class ParcheCursor
    {
        private static bool Prefix()
        {
            if (!VentanaCategorias.Abierta) return true;
            // The game's mouse capture is skipped for the whole time the window is open, so the
            // game does not lock the cursor again each frame.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            return false;
        }
    }

    /// Refleja el enlace y la categoría en el texto del cofre.
    ///
    /// La categoria de cada cofre se guarda un segundo, para no recorrer el
    /// cofre entero en cada frame.
    [HarmonyPatch(typeof(Container), nameof(Container.GetHoverText))]
    internal static class ParcheTextoCofre
    {
        private const float DuracionCache = 1f;
        private const int MaximoEnCache = 64;

        private class Entrada
        {
            internal float Momento;
            internal Categoria Categoria;
        }

        private static readonly Dictionary<Container, Entrada> Cache = new Dictionary<Container, Entrada>();

        private static void Postfix(Container __instance, ref string __result)
        {
            try
            {
                if (__instance == null || string.IsNullOrEmpty(__result)) return;
                // Chests that are not linked keep the game's text unchanged.
                if (!Vinculo.EstaVinculado(__instance)) return;

                Categoria categoria = CategoriaCacheada(__instance);
                string sufijo = categoria == Categoria.Ninguna
                    ? "vinculado - libre"
                    : "vinculado - " + Categorias.Nombre(categoria);
                __result += "\n<color=#D6A24A>[CofreFijo] " + sufijo + "</color>";
            }
            catch { }
        }

        private static Categoria CategoriaCacheada(Container cofre)
        {
            float ahora = Time.time;
            Entrada entrada;
            if (Cache.TryGetValue(cofre, out entrada) && ahora - entrada.Momento < DuracionCache)
            {
                return entrada.Categoria;
            }

            // When the cache grows past 64 chests it is emptied completely rather than trimmed.
            // This also gets rid of chests that have been destroyed.
            if (Cache.Count > MaximoEnCache) Cache.Clear();

            Categoria calculada = Categorias.DeCofre(cofre.GetInventory());
            // The result is stored with Time.time, so it is worked out again on the first hover
            // after one second has passed.
            Cache[cofre] = new Entrada { Momento = ahora, Categoria = calculada };
            return calculada;
        }
    }
}
