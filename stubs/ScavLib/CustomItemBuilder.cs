// Stand-in for the ScavLib item library: builds an item's ItemInfo and registers it in the game's
// Item.GlobalItems. Only the members that the plug-in calls.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ScavLib.item
{
    public enum ItemTemplate { Gun_9mm }

    public class CustomItemBuilder
    {
        readonly ItemInfo info;

        CustomItemBuilder(ItemInfo info) { this.info = info; }

        /// <summary>Starts from the template's sprite: a blank 64 by 32 pixel picture at 100 pixels a unit.</summary>
        public static CustomItemBuilder Create(string id, string mod, ItemTemplate template)
        {
            var sprite = Sprite.Create(new Texture2D(64, 32, TextureFormat.RGBA32, false), new Rect(0f, 0f, 64f, 32f), new Vector2(0.5f, 0.5f), 100f);
            return new CustomItemBuilder(new ItemInfo { id = id, mod = mod, sprite = sprite });
        }

        public CustomItemBuilder Category(string category) { info.category = category; return this; }
        public CustomItemBuilder Tags(params string[] tags) { info.tags = tags; return this; }
        public CustomItemBuilder Weight(float weight) { info.weight = weight; return this; }
        public CustomItemBuilder Value(int value) { info.value = value; return this; }
        public CustomItemBuilder RotSpeed(float rotSpeed) { info.rotSpeed = rotSpeed; return this; }
        public CustomItemBuilder UsableWithLMB(bool usable) { info.usableWithLMB = usable; return this; }
        public CustomItemBuilder DisplayName(Dictionary<string, string> names) { info.displayName = names; return this; }
        public CustomItemBuilder Description(Dictionary<string, string> descriptions) { info.description = descriptions; return this; }
        public CustomItemBuilder OnSpawn(Action<GameObject> onSpawn) { info.onSpawn = onSpawn; return this; }

        public CustomItemBuilder Usable(ItemInfo.Use use, bool usableOnLimb)
        {
            info.useAction = use;
            info.usableOnLimb = usableOnLimb;
            return this;
        }

        /// <summary>Puts the item into Item.GlobalItems; the error is empty unless the id is taken.</summary>
        public bool Register(out string error)
        {
            error = Item.GlobalItems.ContainsKey(info.id) ? "an item with id " + info.id + " is already registered" : "";
            if (error.Length > 0) return false;
            Item.GlobalItems[info.id] = info;
            return true;
        }
    }
}
