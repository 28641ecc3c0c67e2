// Stand-in for the game's camera, saving, moodles and minigame host, with only the members that
// the plug-in and the stand-in game use. Methods that the plug-in patches are kept from inlining.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PlayerCamera : MonoBehaviour
{
    public const float ViewSize = 8f;
    public static PlayerCamera main;
    public Body body;
    public CameraShaker shaker;
    Camera cam;

    void Awake()
    {
        main = this;
        cam = gameObject.AddComponent<Camera>();
        shaker = gameObject.AddComponent<CameraShaker>();
    }

    void OnDestroy()
    {
        if (main == this) main = null;
    }

    /// <summary>Follows the body and sets the view size each frame.</summary>
    void Update()
    {
        cam.orthographicSize = ViewSize;
        if (body != null) transform.position = body.transform.position;
    }

    public void StartSelfDestruct()
    {
        if (body == null || !body.alive) return;
        body.alive = false;
        Debug.Log("Self-destruct: the body is gone");
    }
}

public class CameraShaker : MonoBehaviour
{
    public float amount;

    public void Shake(float strength)
    {
        amount += strength;
        Debug.Log("Camera shakes " + strength.ToString(CultureInfo.InvariantCulture));
    }

    void Update()
    {
        amount = Mathf.Max(0f, amount - 60f * Time.deltaTime);
    }
}

/// <summary>The run is saved as the layer's seed and the body's position.</summary>
public static class SaveSystem
{
    public static bool loadedRun;

    static string FilePath { get { return Path.Combine(Application.persistentDataPath, "run.sav"); } }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void SaveGame()
    {
        Vector3 p = PlayerCamera.main.body.transform.position;
        File.WriteAllText(FilePath, string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", WorldGeneration.world.seed, p.x, p.y));
        Debug.Log("Game saved");
    }

    public static bool LoadGame(out int seed, out Vector2 position)
    {
        seed = 0;
        position = Vector2.zero;
        if (!File.Exists(FilePath)) return false;
        string[] parts = File.ReadAllText(FilePath).Split(' ');
        seed = int.Parse(parts[0], CultureInfo.InvariantCulture);
        position = new Vector2(float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture));
        return true;
    }
}

public class Moodle
{
    public string key, name, description;
    public Sprite icon;
}

/// <summary>Rebuilds the body's moodles every frame.</summary>
public class MoodleManager : MonoBehaviour
{
    Body body;
    public Dictionary<string, Sprite> icons = new Dictionary<string, Sprite>();
    public readonly List<Moodle> moodles = new List<Moodle>();

    void Awake()
    {
        body = GetComponent<Body>();
    }

    void Update()
    {
        moodles.Clear();
        AddAllMoodles();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void AddAllMoodles()
    {
        if (body.sleeping) AddMoodle(0, "sleep", "Asleep", "The body is asleep.", false, false);
        if (body.limbs.Any(l => l.infection > 0f)) AddMoodle(1, "infection", "Infection", "A body part is infected.", true, false);
    }

    public void AddMoodle(int priority, string key, string name, string description, bool negative, bool flash)
    {
        Sprite icon;
        icons.TryGetValue(key, out icon);
        moodles.Add(new Moodle { key = key, name = name, description = description, icon = icon });
    }
}

/// <summary>
/// Runs one minigame at a time over its screen. The hand is where the player points, in screen
/// units from the middle, and handDown is its button.
/// </summary>
public class MinigameBase : MonoBehaviour
{
    public static MinigameBase main;
    public GameObject spawnedMiniGame;
    public Vector2 handPos, handVelocity, hand;
    public bool handStartedClicking, handStoppedClicking, handDown;
    public string guide;
    bool wasDown;
    ShrapnelMinigame game;

    void Awake()
    {
        main = this;
    }

    void OnDestroy()
    {
        if (main == this) main = null;
    }

    public void StartMinigame(ShrapnelMinigame minigame, Item item)
    {
        game = minigame;
        handPos = hand;
        wasDown = handDown;
        game.Start();
        guide = game.GuideLocaleString();
    }

    /// <summary>The screen comes with its own pieces, each an Image that takes the hand's clicks.</summary>
    public void CreateScreen(string id)
    {
        spawnedMiniGame = new GameObject(id, typeof(RectTransform));
        spawnedMiniGame.transform.SetParent(transform, false);
        foreach (string piece in new[] { "Background", "Body", "Wound", "Shrapnel", "Tweezers" })
        {
            var go = new GameObject(piece, typeof(RectTransform), typeof(Image));
            go.transform.SetParent(spawnedMiniGame.transform, false);
        }
        ((RectTransform)spawnedMiniGame.transform.GetChild(0)).sizeDelta = new Vector2(Screen.width, Screen.height);
    }

    void Update()
    {
        if (game == null) return;
        handVelocity = hand - handPos;
        handPos = hand;
        handStartedClicking = handDown && !wasDown;
        handStoppedClicking = !handDown && wasDown;
        wasDown = handDown;
        var uiCasts = new List<RaycastResult>();
        if (spawnedMiniGame != null)
            foreach (RectTransform r in spawnedMiniGame.transform.GetComponentsInChildren<RectTransform>(false).Reverse())
            {
                Image image = r.GetComponent<Image>();
                Vector2 d = handPos - r.anchoredPosition;
                if (image != null && image.raycastTarget && Mathf.Abs(d.x) <= r.sizeDelta.x / 2f && Mathf.Abs(d.y) <= r.sizeDelta.y / 2f)
                    uiCasts.Add(new RaycastResult { gameObject = r.gameObject });
            }
        game.Update(uiCasts);
    }

    void OnGUI()
    {
        if (game != null) GUI.Label(new Rect(0f, 0f, Screen.width, 30f), guide);
    }

    public void ForceUngrab()
    {
        handDown = wasDown = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void EndMinigame()
    {
        if (spawnedMiniGame != null) Destroy(spawnedMiniGame);
        spawnedMiniGame = null;
        game = null;
        guide = null;
        Debug.Log("Minigame closed");
    }
}

/// <summary>The game's own part: a release of the hand on the shrapnel pulls it out.</summary>
public class ShrapnelMinigame
{
    public Limb limb;
    public bool fromItem;

    public ShrapnelMinigame(Limb limb, bool fromItem)
    {
        this.limb = limb;
        this.fromItem = fromItem;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
        MinigameBase.main.CreateScreen("Special/ShrapnelMinigame");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update(List<RaycastResult> uiCasts)
    {
        MinigameBase host = MinigameBase.main;
        if (!host.handStoppedClicking || !uiCasts.Any(c => c.gameObject.name == "Shrapnel")) return;
        Debug.Log("Shrapnel pulled out of " + limb.name);
        host.EndMinigame();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GuideLocaleString()
    {
        return "Pull the shrapnel out of the wound.";
    }
}
