/*
 * Builds the game's objects in code as plain GameObject hierarchies. Build calls the four Build
 * methods. Each one makes its root with Root, hangs children off it with Child, wires components
 * and their fields, and activates the root last. Prefab templates go under one lazily made Prefabs
 * root that is never activated, while live objects are top-level roots. The public fields keep the
 * built objects so Program can drive and inspect them. Each Build method can be called again; a
 * repeat call replaces the matching fields with fresh objects and does not remove the earlier
 * ones.
 */
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using UnityEngine;

/// <summary>
/// Does the part of Unity's scene and prefabs: builds in code what they held for the game's
/// scripts. Each part is built inactive, its fields set as Unity's loader would, then activated.
/// </summary>
public class GameScene
{
    /// <summary>
    /// Prefabs stays null until the first Prefab call makes it; the rest are filled by the Build
    /// methods.
    /// </summary>
    public GameObject Prefabs, GameLogic, Player, ShooterPrefab, RunnerPrefab;
    public EnemyPool Pool;
    public CrossPromotionController CrossPromotion;
    public SocialButtonsManager Social;
    public Camera Camera;
    public Blink Blink;
    public EnableChildComponents Hud;
    public FlyingTopObject Roof;

    /// <summary>
    /// Each builder activates its own roots, so when Build returns every part is live except the
    /// Prefabs tree.
    /// </summary>
    public static GameScene Build()
    {
        var scene = new GameScene();
        scene.BuildEnemies();
        scene.BuildCrossPromotion();
        scene.BuildSocial();
        scene.BuildComponents();
        return scene;
    }

    // Sets a private [SerializeField] field, as Unity's loader does.
    public static void Serialize(object target, string field, object value)
    {
        // GetField looks only at private instance fields declared on the target's runtime type. A
        // field declared on a base class, or a misspelled name, gives null, and SetValue then
        // throws NullReferenceException. A value not assignable to the field's type makes SetValue
        // throw ArgumentException.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    static GameObject Child(GameObject parent, string name, Vector3 localPosition)
    {
        var child = new GameObject(name);
        // Assigning parent keeps the world position, so localPosition must be set after parenting
        // for the offset to count from the parent.
        child.transform.parent = parent.transform;
        child.transform.localPosition = localPosition;
        return child;
    }

    // Prefabs sit under the inactive "Prefabs" object, so they never wake but their clones do.
    GameObject Prefab(string name)
    {
        // The root is made on first use, so every template shares one Prefabs object.
        if (Prefabs == null) Prefabs = Root("Prefabs");
        return Child(Prefabs, name, Vector3.zero);
    }

    static GameObject Root(string name)
    {
        var root = new GameObject(name);
        // The object starts inactive, so its components can be wired before anything on it becomes
        // live.
        root.SetActive(false);
        return root;
    }

    static Texture2D[] Placeholders(int count)
    {
        var textures = new Texture2D[count];
        // Each call makes count new 192 by 192 textures named placeholder, so no array or texture
        // is shared between callers.
        for (int i = 0; i < count; i++) textures[i] = new Texture2D(192, 192) { name = "placeholder" };
        return textures;
    }

    public void BuildEnemies()
    {
        // The shooter is built first, so EnemiesPrefab index 0 is the shooter and index 1 is the
        // runner.
        ShooterPrefab = EnemyPrefab("Shooter", true);
        RunnerPrefab = EnemyPrefab("Runner", false);

        Player = Root("Player");
        Player.tag = "Player";
        GameLogic = Root("GameLogic");
        Pool = GameLogic.AddComponent<EnemyPool>();
        Pool.EnemiesPrefab = new[] { ShooterPrefab, RunnerPrefab };
        // This fills the pool's existing PositionForEnemy array in place, so the array's length
        // sets the number of spawn points. Spawn i sits at x = -4 + 2i, z 90, so i = 0 gives -4, i
        // = 2 gives 0 and i = 4 gives 4.
        for (int i = 0; i < Pool.PositionForEnemy.Length; i++)
            Pool.PositionForEnemy[i] = Child(GameLogic, "Spawn" + i, new Vector3(-4 + 2 * i, 0, 90)).transform;
        Pool.EnemiesTextures = Placeholders(4);
        // The player is activated before GameLogic, so it is already live when the pool's root
        // turns on.
        Player.SetActive(true);
        GameLogic.SetActive(true);
    }

    GameObject EnemyPrefab(string name, bool shooter)
    {
        GameObject enemy = Prefab(name);
        Rigidbody body = enemy.AddComponent<Rigidbody>();
        body.useGravity = false;
        // No gravity and a frozen Y position hold the enemy at its starting height, and frozen
        // rotation keeps it upright, so only x and z velocity move it.
        body.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionY;
        enemy.AddComponent<Collider>();
        EnemyBehaviour behaviour = enemy.AddComponent<EnemyBehaviour>();
        // A shooter fires at the player and explodes on death. A runner does neither and dies when
        // it touches the player instead. Both stop once the player is dead.
        behaviour.EnemyCanShootBulletsToPlayer = shooter;
        behaviour.EnemyExplodeWhenDead = shooter;
        behaviour.EnemyDieWhenHitPlayer = !shooter;
        behaviour.EnemyStopWhenPlayerDead = true;

        // The guns sit half a unit either side of centre, 1 up and 1 back; each fire effect hangs
        // at its gun's origin.
        behaviour.LeftGun = Child(enemy, "LeftGun", new Vector3(-0.5f, 1, -1)).transform;
        behaviour.RightGun = Child(enemy, "RightGun", new Vector3(0.5f, 1, -1)).transform;
        GameObject leftFire = Child(behaviour.LeftGun.gameObject, "LeftFire", Vector3.zero);
        behaviour.LeftFire = leftFire.AddComponent<ParticleSystem>();
        // Smoke sits under LeftFire only; RightFire gets no smoke child.
        Child(leftFire, "Smoke", Vector3.zero).AddComponent<ParticleSystem>();
        behaviour.RightFire = Child(behaviour.RightGun.gameObject, "RightFire", Vector3.zero).AddComponent<ParticleSystem>();
        behaviour.Fire = Child(enemy, "Fire", Vector3.zero).AddComponent<ParticleEmitter>();

        GameObject ragdoll = Child(enemy, "Ragdoll", Vector3.zero);
        // Three kinematic bones are stacked at y 0, 0.5 and 1 under Ragdoll before
        // RagdollController is added, so the bones are already in place when the controller is
        // attached.
        for (int i = 0; i < 3; i++)
        {
            Rigidbody bone = Child(ragdoll, "Bone" + i, new Vector3(0, 0.5f * i, 0)).AddComponent<Rigidbody>();
            bone.isKinematic = true;
        }
        behaviour.Ragdoll = ragdoll.AddComponent<RagdollController>();
        behaviour.EnemyAnimationComponent = Child(enemy, "Model", Vector3.zero).AddComponent<Animation>();
        behaviour.ShadowTexture = Child(enemy, "Shadow", Vector3.zero);

        // Every call makes its own Explosion and WaterSplash templates, so after BuildEnemies the
        // Prefabs root holds two of each with the same names.
        behaviour.ExplosionPrefab = Prefab("Explosion");
        behaviour.ExplosionPrefab.AddComponent<ParticleSystem>();
        behaviour.WaterSplashPrefab = Prefab("WaterSplash");
        behaviour.WaterSplashPrefab.AddComponent<ParticleSystem>();
        return enemy;
    }

    public void BuildCrossPromotion()
    {
        GameObject panel = Root("CrossPromotion");
        // The UISprite is added first so that GetComponent below finds it for crossPromotion.
        panel.AddComponent<UISprite>();
        CrossPromotion = panel.AddComponent<CrossPromotionController>();
        CrossPromotion.crossPromotion = panel.GetComponent<UISprite>();
        CrossPromotion.iconCrossPromotionTop = Icon(panel, "IconTop");
        CrossPromotion.iconCrossPromotionMid = Icon(panel, "IconMid");
        CrossPromotion.iconCrossPromotionBot = Icon(panel, "IconBot");
        // Four dummy arrays of three textures each, one per icon set.
        CrossPromotion.dummyIconsLabcave = Placeholders(3);
        CrossPromotion.dummyIconsWellanor = Placeholders(3);
        CrossPromotion.dummyIconsDradaRel = Placeholders(3);
        CrossPromotion.dummyIconsJalviTra = Placeholders(3);
        panel.SetActive(true);
    }

    // The download takes real time, so the loop runs until the panel shows or 3 s have passed.
    public void WaitForCrossPromotion()
    {
        // The do-while loop always runs at least one step, even if the panel is already shown. It
        // reads CrossPromotion.crossPromotion, so BuildCrossPromotion must have run first.
        var clock = Stopwatch.StartNew();
        do
        {
            Host.Step();
            // The 1 ms sleep lets wall-clock time pass between frames while the download runs.
            Thread.Sleep(1);
        }
        while (clock.Elapsed.TotalSeconds < 3 && !CrossPromotion.crossPromotion.enabled);
    }

    static UITexture Icon(GameObject panel, string name)
    {
        GameObject icon = Child(panel, name, Vector3.zero);
        // The button and the texture share one object. Only the texture is returned, and callers
        // reach the button through GetComponent.
        icon.AddComponent<UIButton>();
        return icon.AddComponent<UITexture>();
    }

    public void BuildSocial()
    {
        GameObject buttons = Root("SocialButtons");
        Social = buttons.AddComponent<SocialButtonsManager>();
        // The three buttons are bare children with no components; the manager gets only the
        // GameObjects.
        Social.facebookButton = Child(buttons, "Facebook", Vector3.zero);
        Social.twitterButton = Child(buttons, "Twitter", Vector3.zero);
        Social.googlePlusButton = Child(buttons, "GooglePlus", Vector3.zero);
        buttons.SetActive(true);
    }

    public void BuildComponents()
    {
        GameObject camera = Root("Main Camera");
        Camera = camera.AddComponent<Camera>();
        CameraCullDistanceConfig config = camera.AddComponent<CameraCullDistanceConfig>();
        // The first mask is 1<<0 | 1<<1 = 3 (layers 0 and 1) at distance 100. The second is 1<<1 |
        // 1<<8 = 258 (layers 1 and 8) at 50. Layer 1 is in both entries, so the distance it ends
        // with shows which entry takes effect.
        Serialize(config, "layerCullDistances", new[] { CullDistance(1 << 0 | 1 << 1, 100), CullDistance(1 << 1 | 1 << 8, 50) });

        GameObject pickup = Root("Pickup");
        // The renderers sit on the pickup and on its child Glow, so anything collecting renderers
        // from the children finds two.
        pickup.AddComponent<Renderer>();
        Child(pickup, "Glow", Vector3.zero).AddComponent<Renderer>();
        Blink = pickup.AddComponent<Blink>();
        Blink.blinkTime = 0.5f;

        GameObject hud = Root("Hud");
        Hud = hud.AddComponent<EnableChildComponents>();
        // The middle entry is null, so the array holds a gap between the Pause button and the
        // Score sprite.
        Serialize(Hud, "componentArray", new MonoBehaviour[] { Child(hud, "Pause", Vector3.zero).AddComponent<UIButton>(), null, Child(hud, "Score", Vector3.zero).AddComponent<UISprite>() });

        GameObject truck = Root("Truck");
        truck.transform.position = new Vector3(2, 0, 30);
        // The truck has no rotation, so the roof sits at world (2.5, 2, 29).
        GameObject roof = Child(truck, "Roof", new Vector3(0.5f, 2, -1));
        Rigidbody body = roof.AddComponent<Rigidbody>();
        body.useGravity = false;
        body.constraints = RigidbodyConstraints.FreezeAll;
        // The roof is kinematic with everything frozen, so the physics step leaves it in place
        // until something changes these settings.
        body.isKinematic = true;
        Roof = roof.AddComponent<FlyingTopObject>();

        // Each root is activated only after all its fields are set.
        foreach (GameObject root in new[] { camera, pickup, hud, truck }) root.SetActive(true);
    }

    static CameraCullDistanceConfig.LayerCullDistance CullDistance(int layers, float distance)
    {
        var entry = new CameraCullDistanceConfig.LayerCullDistance();
        // The cast makes the boxed value a LayerMask rather than an int, because reflection's
        // SetValue applies no implicit conversion.
        Serialize(entry, "layerMask", (LayerMask)layers);
        Serialize(entry, "distance", distance);
        return entry;
    }
}
