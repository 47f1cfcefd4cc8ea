// Stand-in for the ExtraSlots mod's public API: the items the local player keeps in its extra
// slots, which the host puts there.
using System.Collections.Generic;

namespace ExtraSlots
{
    public static class API
    {
        public static readonly List<ItemDrop.ItemData> Ranuras = new List<ItemDrop.ItemData>();

        public static IEnumerable<ItemDrop.ItemData> GetAllExtraSlotsItems() => Ranuras;
    }
}
