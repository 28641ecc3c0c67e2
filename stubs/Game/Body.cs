// Stand-in for the game's player body and limbs: a plain body that walks, jumps and falls onto
// the solid blocks of the layer, with only the members that the plug-in and the stand-in game use.
// Methods that the plug-in patches are kept from inlining, or a patch could be passed by.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Skills
{
    public int INT = 10;
}

public class BodyAffect
{
    public bool wasWater;
}

public static class KeyBinds
{
    static readonly Dictionary<string, KeyCode> binds = new Dictionary<string, KeyCode>
    {
        { "jump", KeyCode.Space }, { "left", KeyCode.A }, { "right", KeyCode.D }
    };

    public static KeyCode GetBind(string name) { return binds[name]; }
}

public class Body : MonoBehaviour
{
    public const float Gravity = 30f, WalkSpeed = 6f, SafeFallSpeed = 12f;
    public Skills skills = new Skills();
    public BodyAffect bodyAffect = new BodyAffect();
    public Limb[] limbs = new Limb[0];
    public Rigidbody2D rb;
    public Transform currentClimbable;
    public bool alive = true, standing = true, grounded, forceWalk, sleeping;
    public float stamina = 100f, blood = 100f, temperature = 36.6f, jumpSpeed = 10f;
    /// <summary>1 when the body faces right, -1 when it faces left.</summary>
    public float facing = 1f;
    float jumpCooldown;
    bool movingAllowed = true;
    float timeSinceGrounded;

    bool canWalljumpLeft { get { return !grounded && Solid(transform.position.x - 0.6f, transform.position.y + 0.5f); } }
    bool canWalljumpRight { get { return !grounded && Solid(transform.position.x + 0.6f, transform.position.y + 0.5f); } }

    void Awake()
    {
        rb = gameObject.AddComponent<Rigidbody2D>();
    }

    void Update()
    {
        float dir = 0f;
        if (alive && !sleeping && movingAllowed)
        {
            if (Input.GetKey(KeyBinds.GetBind("left"))) dir -= 1f;
            if (Input.GetKey(KeyBinds.GetBind("right"))) dir += 1f;
        }
        if (dir != 0f) facing = dir;
        rb.velocity = new Vector2(dir * WalkSpeed, rb.velocity.y);
        Jump();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Jump()
    {
        if (!Input.GetKeyDown(KeyBinds.GetBind("jump")) || !alive || sleeping || !standing || !movingAllowed || jumpCooldown > 0f) return;
        if (!grounded && timeSinceGrounded > 0.11f) return;
        rb.velocity = new Vector2(rb.velocity.x, jumpSpeed);
        jumpCooldown = 0.25f;
        grounded = false;
    }

    /// <summary>Falls under gravity and stops on solid blocks; a hard landing hurts the legs.</summary>
    void FixedUpdate()
    {
        float dt = Time.deltaTime;
        jumpCooldown -= dt;
        Vector2 v = rb.velocity;
        v.y = Mathf.Max(v.y - Gravity * dt, -30f);
        Vector3 p = transform.position;
        float x = p.x + v.x * dt, y = p.y + v.y * dt;
        if (Solid(x, p.y + 0.5f) || Solid(x, p.y + 1.5f)) { x = p.x; v.x = 0f; }
        bool landed = v.y <= 0f && Solid(x, y);
        if (landed)
        {
            y = Mathf.FloorToInt(y) + 1f;
            if (!grounded) Land(-v.y);
            v.y = 0f;
        }
        else if (v.y > 0f && Solid(x, y + 1.8f))
        {
            y = p.y;
            v.y = 0f;
        }
        grounded = landed;
        timeSinceGrounded = grounded ? 0f : timeSinceGrounded + dt;
        transform.position = new Vector3(x, y, 0f);
        rb.velocity = v;
    }

    void Land(float speed)
    {
        float force = (speed - SafeFallSpeed) * 4f;
        if (force <= 0f) return;
        foreach (Limb limb in limbs)
            if (limb.isLegLimb) limb.ImpactDamage(force);
    }

    static bool Solid(float x, float y)
    {
        WorldGeneration wg = WorldGeneration.world;
        return wg != null && wg.worldExists && wg.GetBlock(wg.WorldToBlockPos(new Vector3(x, y, 0f))) != 0;
    }

    public void Vomit()
    {
        Debug.Log("The body vomits");
    }

    public void DoGoreSound()
    {
        Debug.Log("[Sound] plays gore");
    }
}

public class Limb : MonoBehaviour
{
    public Body body;
    public bool isLegLimb, isHead;
    public float skinHealth = 100f, bleedAmount, pain, infection;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ImpactDamage(float force)
    {
        skinHealth = Mathf.Max(0f, skinHealth - force);
        pain += force;
        Debug.Log(name + " takes an impact of " + force.ToString("F1", System.Globalization.CultureInfo.InvariantCulture));
    }
}
