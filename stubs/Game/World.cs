// Stand-in for the game's world: layers of blocks, buildings, items and their creation, with only
// the members that the plug-in and the stand-in game use.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class WorldGeneration : MonoBehaviour
{
    public static WorldGeneration world;
    /// <summary>Where a body starts on every layer: on the floor of the lowest cave.</summary>
    public static readonly Vector2 Spawn = new Vector2(10.5f, 1f);
    public int width = 240, height = 64, seed;
    public int[,] blocks = new int[0, 0];
    public bool generatingWorld, worldExists;
    public GameObject worldGrid;

    void Awake()
    {
        world = this;
        worldGrid = new GameObject("Grid");
        worldGrid.transform.SetParent(transform, false);
    }

    void OnDestroy()
    {
        if (world == this) world = null;
    }

    /// <summary>Starts a new layer from the seed; it is made in the next frame's Update.</summary>
    public void NewLayer(int layerSeed)
    {
        seed = layerSeed;
        generatingWorld = true;
        worldExists = false;
    }

    void Update()
    {
        if (!generatingWorld) return;
        // The old layer's objects go with it.
        for (int i = worldGrid.transform.childCount - 1; i >= 0; i--) Destroy(worldGrid.transform.GetChild(i).gameObject);
        var rng = new System.Random(seed);
        blocks = new int[width, height];
        for (int x = 0; x < width; x++)
            for (int y = 0; y < height; y++) blocks[x, y] = 1;
        // Open caves 5 to 7 blocks high, one above the other, each on a floor of solid blocks.
        for (int floor = 1; floor + 8 < height; floor += 10)
        {
            int top = floor + rng.Next(5, 8);
            for (int x = 1; x < width - 1; x++)
                for (int y = floor; y < top; y++) blocks[x, y] = 0;
        }
        // Shafts join the caves, away from the spawn.
        for (int i = 0; i < width / 40; i++)
        {
            int x = rng.Next(30, width - 3);
            for (int y = 1; y < height - 2; y++) blocks[x, y] = blocks[x + 1, y] = 0;
        }
        generatingWorld = false;
        worldExists = true;
        Debug.Log("World: layer " + seed + " made, " + width + "x" + height);
    }

    /// <summary>0 is air; outside the layer is solid.</summary>
    public int GetBlock(Vector2Int pos)
    {
        return pos.x < 0 || pos.y < 0 || pos.x >= blocks.GetLength(0) || pos.y >= blocks.GetLength(1) ? 1 : blocks[pos.x, pos.y];
    }

    public Vector2Int WorldToBlockPos(Vector3 pos)
    {
        return new Vector2Int(Mathf.FloorToInt(pos.x), Mathf.FloorToInt(pos.y));
    }

    /// <summary>The middle of the block.</summary>
    public Vector2 BlockToWorldPos(Vector2Int pos)
    {
        return new Vector2(pos.x + 0.5f, pos.y + 0.5f);
    }
}

public class BuildingEntity : MonoBehaviour
{
    public string id;
    public float health = 10f;
    public bool indestructible;

    public void Damage(float amount)
    {
        if (indestructible) return;
        health -= amount;
        CheckDamage();
    }

    /// <summary>A building with no health left is gone.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CheckDamage()
    {
        if (health > 0f) return;
        Debug.Log("Building " + id + " breaks");
        Destroy(gameObject);
    }
}

public class ItemInfo
{
    public delegate void Use(Body body, Item item);
    public delegate void LimbUse(Limb limb, Item item);

    public string id, mod, category;
    public string[] tags;
    public float weight, rotSpeed;
    public int value;
    public Dictionary<string, string> displayName, description;
    public bool usableWithLMB = true, usableOnLimb;
    public Use useAction;
    public LimbUse useLimbAction;
    public Action<GameObject> onSpawn;
    public Sprite sprite;
}

public class Item : MonoBehaviour
{
    public static Dictionary<string, ItemInfo> GlobalItems = new Dictionary<string, ItemInfo>();
    public ItemInfo info;
}

public static class Utils
{
    /// <summary>Makes the registered item in the world; null for an id that nothing registered.</summary>
    public static GameObject Create(string id, Vector2 position, float rotation)
    {
        ItemInfo info;
        if (!Item.GlobalItems.TryGetValue(id, out info)) return null;
        var go = new GameObject(id, typeof(SpriteRenderer), typeof(Rigidbody2D));
        go.GetComponent<SpriteRenderer>().sprite = info.sprite;
        go.AddComponent<Item>().info = info;
        go.transform.position = position;
        if (info.onSpawn != null) info.onSpawn(go);
        return go;
    }
}
