// Stand-in for Valheim's items and inventories (ItemDrop, ItemDrop.ItemData, SharedData,
// Vector2i, Inventory, ObjectDB): a width x height grid that stacks by name and quality.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public struct Vector2i
{
    public int x, y;
    public Vector2i(int x, int y) { this.x = x; this.y = y; }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public int m_quality = 1;
        public bool m_equipped;
        public Vector2i m_gridPos;
        public GameObject m_dropPrefab;

        public ItemData Clone() => (ItemData)MemberwiseClone();

        /// <summary>
        /// Always returns the first icon, whereas Valheim's ItemData picks the icon by the item's
        /// variant.
        /// </summary>
        public Sprite GetIcon() => m_shared.m_icons[0];

        public override string ToString() => m_shared.m_name + " x" + m_stack + (m_quality > 1 ? " q" + m_quality : "");

        public class SharedData
        {
            public string m_name = string.Empty;
            public int m_maxStackSize = 1;
            public ItemType m_itemType = ItemType.Material;
            public string m_ammoType = string.Empty;
            public Sprite[] m_icons = new Sprite[0];
        }

        public enum ItemType
        {
            None = 0, Material = 1, Consumable = 2, OneHandedWeapon = 3, Bow = 4, Shield = 5, Helmet = 6,
            Chest = 7, Ammo = 9, Customization = 10, Legs = 11, Hands = 12, Trophy = 13,
            TwoHandedWeapon = 14, Torch = 15, Misc = 16, Shoulder = 17, Utility = 18, Tool = 19,
            Attach_Atgeir = 20, Fish = 21, TwoHandedWeaponLeft = 22, AmmoNonEquipable = 23, Trinket = 24
        }
    }
}

/// <summary>
/// Unlike Valheim's Inventory, nothing here raises a change callback after items are added or
/// removed.
/// </summary>
public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    private readonly string m_name;
    private readonly int m_width, m_height;

    public Inventory(string name, int w, int h)
    {
        m_name = name; m_width = w; m_height = h;
    }

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    public bool ContainsItemByName(string name) => m_inventory.Any(i => i.m_shared.m_name == name);

    private IEnumerable<ItemDrop.ItemData> Abiertas(ItemDrop.ItemData item) => m_inventory.Where(i =>
        i != item && i.m_shared.m_name == item.m_shared.m_name && i.m_quality == item.m_quality && i.m_stack < i.m_shared.m_maxStackSize);

    private int Libres() => m_width * m_height - m_inventory.Count;

    /// <summary>Room in the open stacks of the same name and quality, plus the free slots.</summary>
    public bool CanAddItem(ItemDrop.ItemData item, int stack)
    {
        int sitio = Abiertas(item).Sum(i => i.m_shared.m_maxStackSize - i.m_stack)
                    + Libres() * item.m_shared.m_maxStackSize;
        return sitio >= (stack < 0 ? item.m_stack : stack);
    }

    /// <summary>Fills the open stacks first; what is left takes the first free slot, row 0
    /// first. All or nothing.</summary>
    public bool AddItem(ItemDrop.ItemData item)
    {
        if (!CanAddItem(item, item.m_stack)) return false;
        foreach (ItemDrop.ItemData pila in Abiertas(item).ToList())
        {
            int cabe = Math.Min(item.m_stack, pila.m_shared.m_maxStackSize - pila.m_stack);
            pila.m_stack += cabe;
            item.m_stack -= cabe;
            if (item.m_stack == 0) return true;
        }
        while (item.m_stack > 0)
        {
            ItemDrop.ItemData parte = item;
            if (item.m_stack > item.m_shared.m_maxStackSize)
            {
                parte = item.Clone();
                parte.m_stack = item.m_shared.m_maxStackSize;
            }
            AddItem(parte, PrimeraLibre());
            if (parte == item) break;
            item.m_stack -= parte.m_stack;
        }
        return true;
    }

    /// <summary>For the host: puts the item in a given slot, if it is free.</summary>
    public bool AddItem(ItemDrop.ItemData item, Vector2i pos)
    {
        if (Ocupada(pos.x, pos.y)) return false;
        item.m_gridPos = pos;
        m_inventory.Add(item);
        return true;
    }

    private Vector2i PrimeraLibre()
    {
        for (int y = 0; y < m_height; y++)
            for (int x = 0; x < m_width; x++)
                if (!Ocupada(x, y)) return new Vector2i(x, y);
        throw new InvalidOperationException(m_name + " is full");
    }

    private bool Ocupada(int x, int y) => m_inventory.Any(i => i.m_gridPos.x == x && i.m_gridPos.y == y);

    public bool RemoveItem(ItemDrop.ItemData item) => m_inventory.Remove(item);

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (!m_inventory.Contains(item)) return false;
        item.m_stack -= Math.Min(amount, item.m_stack);
        if (item.m_stack == 0) m_inventory.Remove(item);
        return true;
    }

    public override string ToString() => m_inventory.Count == 0 ? "(vacío)"
        : string.Join(", ", m_inventory.OrderBy(i => i.m_gridPos.y).ThenBy(i => i.m_gridPos.x)
            .Select(i => i + " @" + i.m_gridPos.x + "," + i.m_gridPos.y + (i.m_equipped ? " (equipado)" : "")));
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
}
