// Stand-in for Valheim's interface: InventoryGui (with blank placeholder art for its chest
// panel, take-all button, name text and slot prefab), InventoryGrid, Menu, TextInput, Console,
// Chat, MessageHud (keeps and prints each message), Localization and GameCamera.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryGrid : MonoBehaviour
{
    public GameObject m_elementPrefab;
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public bool m_visible;
    public RectTransform m_container, m_player, m_crafting;
    public TMP_Text m_containerName;
    public Button m_takeAllButton;
    public InventoryGrid m_playerGrid;

    public static bool IsVisible() => instance != null && instance.m_visible;

    public void Show() => m_visible = true;

    public void Hide() => m_visible = false;

    /// <summary>Builds the panels as the game's prefab holds them, with one-colour art.</summary>
    private void Awake()
    {
        instance = this;
        m_container = Panel("Container", transform, new Rect(0, 0, 540, 300), "woodpanel_container", new Color(0.4f, 0.28f, 0.16f));
        m_player = Panel("Player", transform, new Rect(0, 0, 540, 360), "woodpanel_player", new Color(0.4f, 0.28f, 0.16f));
        m_crafting = Panel("Crafting", transform, new Rect(0, 0, 600, 500), "woodpanel_crafting", new Color(0.4f, 0.28f, 0.16f));
        Panel("Darken", m_container, new Rect(0, 0, 540, 300), "panel_darken", new Color(0f, 0f, 0f, 0.6f));

        m_containerName = Texto("Name", m_container, "Norse", new Color(1f, 0.8f, 0.4f));
        RectTransform boton = Panel("TakeAll", m_container, new Rect(0, 0, 120, 32), "button", Color.white);
        m_takeAllButton = boton.gameObject.AddComponent<Button>();
        Texto("Text", boton, "Averia", Color.white);

        m_playerGrid = new GameObject("PlayerGrid").AddComponent<InventoryGrid>();
        m_playerGrid.m_elementPrefab = Panel("Element", null, new Rect(0, 0, 64, 64), "item_bkg", new Color(0f, 0f, 0f, 0.5f)).gameObject;
    }

    private static RectTransform Panel(string nombre, Transform padre, Rect rect, string arte, Color color)
    {
        GameObject go = new GameObject(nombre, typeof(RectTransform));
        var rt = (RectTransform)go.transform;
        rt.rect = rect;
        rt.parent = padre;
        Texture2D atlas = new Texture2D(16, 16);
        for (int i = 0; i < 256; i++) atlas.SetPixel(i % 16, i / 16, Color.white);
        Image imagen = go.AddComponent<Image>();
        imagen.sprite = new Sprite(arte, atlas, new Rect(4, 4, 8, 8), new Vector4(2, 1, 3, 4));
        imagen.color = color;
        imagen.type = Image.Type.Sliced;
        return rt;
    }

    private static TMP_Text Texto(string nombre, Transform padre, string fuente, Color color)
    {
        GameObject go = new GameObject(nombre, typeof(RectTransform));
        go.transform.parent = padre;
        TMP_Text texto = go.AddComponent<TMP_Text>();
        texto.font = new TMP_FontAsset { sourceFontFile = new Font(fuente) };
        texto.color = color;
        return texto;
    }
}

public class Menu : MonoBehaviour
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public class TextInput : MonoBehaviour
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public class Console : MonoBehaviour
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public class Chat : MonoBehaviour
{
    public static Chat instance;
    public bool m_foco;

    private void Awake() => instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HasFocus() => m_foco;
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }

    public static MessageHud instance;
    public readonly List<string> m_mensajes = new List<string>();

    private void Awake() => instance = this;

    public void ShowMessage(MessageType type, string text)
    {
        m_mensajes.Add(text);
        System.Console.WriteLine("[Mensaje " + type + "] " + text);
    }
}

public class Localization
{
    public static Localization instance;
    private readonly Dictionary<string, string> m_palabras = new Dictionary<string, string>();

    public void AddWord(string key, string text) => m_palabras[key] = text;

    /// <summary>A registered "$token" comes back translated; anything else as it is.</summary>
    public string Localize(string text)
    {
        return text != null && text.StartsWith("$") && m_palabras.TryGetValue(text.Substring(1), out string traducido) ? traducido : text;
    }
}

public class GameCamera : MonoBehaviour
{
    private void LateUpdate() => UpdateMouseCapture();

    /// <summary>The cursor is free while an interface is open, and locked and hidden otherwise.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateMouseCapture()
    {
        bool libre = InventoryGui.IsVisible() || Menu.IsVisible() || Console.IsVisible() || TextInput.IsVisible()
                     || (Chat.instance != null && Chat.instance.HasFocus());
        Cursor.lockState = libre ? CursorLockMode.None : CursorLockMode.Locked;
        Cursor.visible = libre;
    }
}
