// Stand-in for Valheim's world pieces: Container, Piece, ZNetView, ZDO, TombStone, PrivateArea,
// Player, Game and PlayerProfile. The methods the plugin patches are kept out of inlining.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ZDO
{
    private readonly Dictionary<string, object> m_datos = new Dictionary<string, object>();

    /// <summary>Goes up with every write.</summary>
    public uint DataRevision { get; private set; }

    public bool IsValid() => true;

    public bool GetBool(string name, bool defaultValue = false) => m_datos.TryGetValue(name, out object v) ? (bool)v : defaultValue;

    public string GetString(string name, string defaultValue = "") => m_datos.TryGetValue(name, out object v) ? (string)v : defaultValue;

    public void Set(string name, bool value) { m_datos[name] = value; DataRevision++; }

    public void Set(string name, string value) { m_datos[name] = value; DataRevision++; }
}

public class ZNetView : MonoBehaviour
{
    public ZDO m_zdo = new ZDO();

    public bool IsValid() => m_zdo != null;

    public ZDO GetZDO() => m_zdo;

    /// <summary>The one client here already owns every object.</summary>
    public void ClaimOwnership() { }
}

public class Piece : MonoBehaviour
{
    private long m_creator;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetCreator(long uid) => m_creator = uid;

    public long GetCreator() => m_creator;
}

public class Container : MonoBehaviour
{
    public string m_name = "Cofre";
    public int m_width = 5;
    public int m_height = 2;
    public bool m_privado;
    public bool m_inUse;
    private Inventory m_inventory;

    public Inventory GetInventory() => m_inventory ?? (m_inventory = new Inventory(m_name, m_width, m_height));

    public bool IsInUse() => m_inUse;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText() => m_name + "\n[E] Abrir";

    /// <summary>A private chest opens only for the player who built it.</summary>
    private bool CheckAccess(long playerID)
    {
        Piece pieza = GetComponent<Piece>();
        return !m_privado || (pieza != null && pieza.GetCreator() == playerID);
    }

    /// <summary>Writes the inventory into the chest's ZDO.</summary>
    private void Save()
    {
        ZNetView vista = GetComponent<ZNetView>();
        if (vista == null || !vista.IsValid()) return;
        vista.GetZDO().Set("items", GetInventory().ToString());
        System.Console.WriteLine("[Juego] Guardado " + m_name + ": " + GetInventory());
    }
}

public class TombStone : MonoBehaviour { }

public class PrivateArea : MonoBehaviour
{
    public float m_radius = 10f;
    public bool m_permitido;

    /// <summary>False when the point lies inside a ward that does not let the player in.</summary>
    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false)
    {
        return FindObjectsByType<PrivateArea>(FindObjectsSortMode.None).All(area =>
            area.m_permitido || Vector3.Distance(area.transform.position, point) > area.m_radius + radius);
    }
}

public class PlayerProfile
{
    public long m_playerID;
    public long GetPlayerID() => m_playerID;
}

public class Game : MonoBehaviour
{
    public static Game instance;
    public PlayerProfile m_playerProfile = new PlayerProfile();
    public PlayerProfile GetPlayerProfile() => m_playerProfile;
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;

    /// <summary>Metres a second while the forward key is held.</summary>
    public float m_velocidad = 5f;
    public GameObject m_hovering;
    private readonly Inventory m_inventory = new Inventory("Inventario", 8, 4);

    public GameObject GetHoverObject() => m_hovering;

    public Inventory GetInventory() => m_inventory;

    /// <summary>Takes the item off: the stand-in's equipment is the item's m_equipped flag.</summary>
    public void UnequipItem(ItemDrop.ItemData item) => item.m_equipped = false;

    /// <summary>Moves the player forward while W is held and the game takes input.</summary>
    private void Update()
    {
        if (this == m_localPlayer && TakeInput() && Input.GetKey(KeyCode.W))
            transform.position = transform.position + new Vector3(0f, 0f, 1f) * (m_velocidad * Time.deltaTime);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool TakeInput()
    {
        return (Chat.instance == null || !Chat.instance.HasFocus()) && !Console.IsVisible()
               && !TextInput.IsVisible() && !Menu.IsVisible();
    }
}
