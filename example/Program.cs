/*
 * Runs the game as a console program. Main records the saved download time, builds the scene and
 * wires two printing notification listeners. It then takes one frame and runs the Enemies,
 * CrossPromotion, Social and Components sections in that order. Each section posts notifications
 * or calls the game's methods directly, advances time with Host.Step and prints what changed. Time
 * and state carry over from one section to the next, so each printout depends on what the earlier
 * sections did. All sections share the static scene, and later sections rebuild the parts they
 * test before using them.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// The start. It does Unity's part: builds the scene, runs the player loop, and plays what the rest
/// of the game and the phone would do (notifications, taps, the store view closing), printing what
/// each job did.
/// </summary>
static class Program
{
    static GameScene scene;
    /// <summary>
    /// This is read before anything runs, so CrossPromotion can tell a fresh save from the value
    /// already on disk.
    /// </summary>
    static long savedAtStart;

    static void Main()
    {
        // Only the Twitter package is listed as installed, which is the phone the Social section
        // describes.
        AlleTro.Bridge.InstalledPackages.Add("com.twitter.android");
        // This must come before GameScene.Build: if the controller downloads and saves,
        // TimeCrossPromotion changes and the later comparison reports a download.
        savedAtStart = SingletonPlayerPref.Instance.TimeCrossPromotion;
        scene = GameScene.Build();
        NotificationCenter.defaultCenter.addListener(note =>
        {
            // The listener casts without checking, so any other notification type posted under
            // OnSpawnBullets throws InvalidCastException.
            var bullets = (BulletNotification)note;
            Console.WriteLine($"  OnSpawnBullets: from {bullets.firstPoint} and {bullets.secondPoint} at speed {bullets.speed:F1}");
        }, NotificationType.OnSpawnBullets);
        NotificationCenter.defaultCenter.addListener(note => Console.WriteLine("  OnEnemyDestroyed at " + ((Vector3Notification)note).varVector3), NotificationType.OnEnemyDestroyed);
        // One frame runs before the sections, so the pool's enemies exist by the time Enemies
        // first counts them.
        Host.Step();

        Enemies();
        CrossPromotion();
        Social();
        Components();
        Host.Reset();
    }

    /// <summary>
    /// Passing true includes inactive children, so Pooled counts the whole pool and Active filters
    /// it down to the live ones.
    /// </summary>
    static EnemyBehaviour[] Pooled() { return scene.GameLogic.GetComponentsInChildren<EnemyBehaviour>(true); }
    static EnemyBehaviour[] Active() { return Pooled().Where(e => e.gameObject.activeSelf).ToArray(); }
    static void Post(Notification note) { NotificationCenter.defaultCenter.postNotification(note); }
    /// <summary>
    /// The printouts treat 50 steps as one second, so 25 steps is half a second.
    /// </summary>
    static void Steps(int count) { for (int i = 0; i < count; i++) Host.Step(); }
    static string Describe(EnemyBehaviour e) { return $"{e.name} at {e.transform.position}, velocity {e.GetComponent<Rigidbody>().velocity}, FinalSpeed {e.FinalSpeed:F2}"; }

    static void Enemies()
    {
        Console.WriteLine("== Enemy pool");
        Console.WriteLine($"Start built {Pooled().Length} enemies under GameLogic ({string.Join(", ", Pooled().Select(e => e.name))}), {Active().Length} active");

        Post(new FloatNotification(NotificationType.OnSpeedUp, 5));
        Post(new FloatNotification(NotificationType.OnSpeedUp, 2));
        // Two speed-ups are posted before any enemy exists; the printout shows what
        // EnemiesActualSpeed ends up as.
        Console.WriteLine($"OnSpeedUp 5 and 2: the pool hands out speed {scene.Pool.EnemiesActualSpeed}");

        Post(new Notification(NotificationType.OnSpawnEnemy));
        // Single throws unless exactly one enemy is active, which checks that one OnSpawnEnemy
        // wakes exactly one enemy.
        EnemyBehaviour first = Active().Single();
        Console.WriteLine($"OnSpawnEnemy: {first.name} at {first.transform.position}, Speed {first.Speed}, ready to run: {first.EnemyAnimationComponent.IsPlaying(first.RunAnimationName)}");
        Post(new Notification(NotificationType.OnSpawnMultipleEnemies));
        Console.WriteLine("OnSpawnMultipleEnemies: active now at " + string.Join(", ", Active().Select(e => e.transform.position)));
        Post(new Notification(NotificationType.OnSpawnEnemy));
        Post(new Notification(NotificationType.OnSpawnEnemy));
        Post(new Notification(NotificationType.OnSpawnEnemy));
        // The printout reports the last of the three requests as dropped once the pool runs out of
        // inactive enemies.
        Console.WriteLine($"three more OnSpawnEnemy with {Pooled().Length} pooled: {Active().Length} active, the last request dropped");

        // First throws if no active enemy of that kind exists, so both kinds must have been
        // spawned by now.
        EnemyBehaviour shooter = Active().First(e => e.EnemyCanShootBulletsToPlayer);
        EnemyBehaviour runner = Active().First(e => !e.EnemyCanShootBulletsToPlayer);
        // Only the player's x is moved, onto the shooter's lane; its z stays 0.
        scene.Player.transform.position = new Vector3(shooter.transform.position.x, 0, 0);
        Console.WriteLine($"The player steers into {shooter.name}'s lane; one second of chase:");
        Steps(50);
        Console.WriteLine("  " + Describe(shooter));

        Post(new FloatNotification(NotificationType.OnSpeedUp, 5));
        Steps(25);
        Console.WriteLine($"OnSpeedUp 5 while active: half a second later EditableSpeed {shooter.EditableSpeed:F2} (Speed {shooter.Speed})");
        // 25 steps and then 26 more give just over a second after the speed-up.
        Steps(26);
        Console.WriteLine($"  a second later Speed {shooter.Speed}, EditableSpeed {shooter.EditableSpeed:F2}");

        Post(new BoolNotification(NotificationType.OnTouchedScreenAccel, true));
        Steps(25);
        Console.WriteLine($"OnTouchedScreenAccel true: half a second later FinalSpeed {shooter.FinalSpeed:F2} toward the limiter {shooter.MaxSpeedLimiter}");
        Post(new BoolNotification(NotificationType.OnTouchedScreenAccel, false));
        Steps(1);
        Console.WriteLine($"OnTouchedScreenAccel false: FinalSpeed back to {shooter.FinalSpeed:F2}");

        // 150 steps is three seconds at 50 steps a second.
        Steps(150);
        Console.WriteLine($"Three seconds later the enemies that passed z -20 are back in the pool: {Active().Length} active");

        // Five spawn requests refill the pool, and the shooter, runner and other enemy are chosen
        // afresh. The First on the next line throws if fewer than three enemies are active.
        for (int i = 0; i < 5; i++) Post(new Notification(NotificationType.OnSpawnEnemy));
        shooter = Active().First(e => e.EnemyCanShootBulletsToPlayer);
        runner = Active().First(e => !e.EnemyCanShootBulletsToPlayer);
        EnemyBehaviour other = Active().First(e => e != shooter && e != runner);
        Steps(5);
        Console.WriteLine($"Hits, with the whole pool spawned again at speed {shooter.FinalSpeed}:");
        runner.HitPlayer();
        Console.WriteLine($"  HitPlayer on {runner.name} (dies when it hits the player): death animation playing {runner.EnemyAnimationComponent.IsPlaying(runner.DeathAnimationName)}");
        shooter.HitPlayer();
        // Elapsed time is counted from the shooter's hit: 25 steps here, 25 after
        // OnPlayerHitFromBack and 25 more make 75, and the following 30 make 105.
        Steps(25);
        Console.WriteLine($"  HitPlayer on {shooter.name}: braking, FinalSpeed {shooter.FinalSpeed:F2} after 25 steps");
        Post(new Notification(NotificationType.OnPlayerHitFromBack));
        Steps(25);
        Console.WriteLine($"  OnPlayerHitFromBack: {other.name} brakes too, FinalSpeed {other.FinalSpeed:F2} after 25 steps");
        Steps(25);
        Console.WriteLine($"  {shooter.name} recovering, FinalSpeed {shooter.FinalSpeed:F2} after 75 steps");
        Steps(30);
        Console.WriteLine($"  {shooter.name} running again, FinalSpeed {shooter.FinalSpeed:F2} after 105 steps");
        other.ForceSide();
        Console.WriteLine($"  ForceSide: {other.name} velocity {other.GetComponent<Rigidbody>().velocity}");

        Console.WriteLine($"ReceiveDamage on {shooter.name}:");
        // Three hits of 10 are dealt straight away; the next line checks whether an Explosion
        // clone now exists.
        shooter.ReceiveDamage(10);
        shooter.ReceiveDamage(10);
        shooter.ReceiveDamage(10);
        Console.WriteLine($"  exploded: {GameObject.Find("Explosion(Clone)") != null}, shadow shown {shooter.ShadowTexture.activeSelf}, gravity {shooter.GetComponent<Rigidbody>().useGravity}, constraints {shooter.GetComponent<Rigidbody>().constraints}");
        Steps(10);
        // The shooter is moved straight to y -50.5, so the single step that follows runs with it
        // already below the water.
        shooter.transform.position = new Vector3(shooter.transform.position.x, -50.5f, shooter.transform.position.z);
        Steps(1);
        Console.WriteLine($"  falls into the water: splash {GameObject.Find("WaterSplash(Clone)") != null}, back in the pool {!shooter.gameObject.activeSelf}");

        Post(new Notification(NotificationType.OnPlayerDestroyed));
        Steps(5);
        Console.WriteLine($"OnPlayerDestroyed: {other.name} idle {other.EnemyAnimationComponent.IsPlaying(other.IdleAnimationName)}, slowing, FinalSpeed {other.FinalSpeed:F2}");
        Steps(300);
        Console.WriteLine($"  five seconds later it stands at {other.transform.position}, FinalSpeed {other.FinalSpeed:F2}");

        // The old array is kept because Unity's equality treats a destroyed object as null, so
        // All(e => e == null) holds only if every old enemy was destroyed.
        EnemyBehaviour[] old = Pooled();
        Post(new Notification(NotificationType.OnPressedPlayAgain));
        Console.WriteLine($"OnPressedPlayAgain: old enemies destroyed {old.All(e => e == null)}, {Pooled().Length} new ones, {Active().Length} active");
    }

    static void CrossPromotion()
    {
        Console.WriteLine("== Cross promotion (data in " + Application.persistentDataPath + ")");
        // The scene from Main already built this panel, so this only waits for it to show or for
        // the time to run out.
        scene.WaitForCrossPromotion();
        Console.WriteLine(savedAtStart == SingletonPlayerPref.Instance.TimeCrossPromotion ? "  icons shown from disk: the interval has not passed" : "  downloaded from the server and saved");
        ShowPanel();

        scene.CrossPromotion.OnClickCrossPromotionMid();
        Console.WriteLine($"Tap on the middle icon: buttons enabled {scene.CrossPromotion.iconCrossPromotionTop.GetComponent<UIButton>().enabled}");
        LabCave.Bridge.OnProductViewDismissed();
        Console.WriteLine($"The store view closes: buttons enabled {scene.CrossPromotion.iconCrossPromotionTop.GetComponent<UIButton>().enabled}");

        Console.WriteLine("Restart with the server out of reach:");
        // The host is reset before the panel is rebuilt, so the new controller starts from a clean
        // host.
        Host.Reset();
        // Port 9 on localhost is meant to be out of reach. ParseClient reads this variable on
        // every request, so the change applies to the rebuilt panel.
        Environment.SetEnvironmentVariable("PARSE_SERVER_URL", "http://localhost:9/parse");
        scene.BuildCrossPromotion();
        scene.WaitForCrossPromotion();
        ShowPanel();
        // A new directory under the temp path, with a GUID in its name, so no icons are saved
        // there.
        string empty = Path.Combine(Path.GetTempPath(), "runner-empty-" + Guid.NewGuid());
        Application.persistentDataPath = empty;
        Console.WriteLine("Restart with the server out of reach and no saved icons:");
        Host.Reset();
        scene.BuildCrossPromotion();
        scene.WaitForCrossPromotion();
        ShowPanel();
        // Deletes the temporary directory with everything written into it, and clears the variable
        // so ParseClient falls back to its default server.
        Directory.Delete(empty, true);
        Environment.SetEnvironmentVariable("PARSE_SERVER_URL", null);
        Application.persistentDataPath = null;
    }

    static void ShowPanel()
    {
        CrossPromotionController panel = scene.CrossPromotion;
        SingletonPlayerPref prefs = SingletonPlayerPref.Instance;
        if (!panel.crossPromotion.enabled)
        {
            Console.WriteLine("  the panel stays hidden");
            return;
        }
        Console.WriteLine($"  top: {prefs.NameIconTopCrossPromotion} ({prefs.UrlIconTopCrossPromotion}), {Size(panel.iconCrossPromotionTop)}");
        Console.WriteLine($"  mid: {prefs.NameIconMidCrossPromotion} ({prefs.UrlIconMidCrossPromotion}), {Size(panel.iconCrossPromotionMid)}");
        Console.WriteLine($"  bot: {prefs.NameIconBotCrossPromotion} ({prefs.UrlIconBotCrossPromotion}), {Size(panel.iconCrossPromotionBot)}");
        // TimeCrossPromotion holds DateTime ticks, so it is turned back into a UTC time and
        // printed in the sortable u format.
        Console.WriteLine($"  next download due {prefs.CheckTimeCrossPromotion} hours after {new DateTime(prefs.TimeCrossPromotion, DateTimeKind.Utc):u}");
    }

    /// <summary>
    /// GameScene's placeholder textures are 192 by 192, so this size tells the maintainer which
    /// texture an icon is showing.
    /// </summary>
    static string Size(UITexture icon) { return $"icon {icon.mainTexture.width}x{icon.mainTexture.height}"; }

    static void Social()
    {
        Console.WriteLine("== Social buttons (the phone has only the Twitter app)");
        scene.BuildSocial();
        Host.Step();
        scene.Social.OnClickFacebookButton();
        scene.Social.OnClickTwitterButton();
        scene.Social.OnClickGoogleButton();
        // OpenedUrls[0] throws if no link was opened, so at least one of the three taps must have
        // gone through the bridge.
        Console.WriteLine($"Taps on Facebook, Twitter and Google+ opened {AlleTro.Bridge.OpenedUrls.Count} links through the bridge; account {AppEventHandler.account} has none set, so each is {(AlleTro.Bridge.OpenedUrls[0] == null ? "null" : "\"\"")}");
    }

    static void Components()
    {
        Console.WriteLine("== Small components");
        scene.BuildComponents();
        Host.Step();
        // The getter returns a copy, so indexing it below reads the values as they were at this
        // moment.
        float[] distances = scene.Camera.layerCullDistances;
        Console.WriteLine($"CameraCullDistanceConfig: layers 0, 1 and 8 cull at {distances[0]}, {distances[1]} and {distances[8]}");

        Renderer[] renderers = scene.Blink.GetComponentsInChildren<Renderer>();
        Console.Write("Blink every 0.5 s, renderers on at 0.25 s steps:");
        // Six samples, 13 steps apart, so together they cover about a second and a half of
        // blinking.
        for (int i = 0; i < 6; i++)
        {
            Console.Write(" " + renderers.All(r => r.enabled));
            Steps(13);
        }
        // With blinkTime 0, the next 50 steps show whether the renderers stay on.
        scene.Blink.blinkTime = 0;
        Steps(50);
        Console.WriteLine($"; with blinkTime 0 they stay on: {renderers.All(r => r.enabled)}");

        scene.Hud.ComponentsEnabled = false;
        // GameObject.Find looks the children up by the names GameScene gave them, so those names
        // must stay unique.
        Console.WriteLine($"EnableChildComponents false: Pause enabled {GameObject.Find("Pause").GetComponent<UIButton>().enabled}, Score enabled {GameObject.Find("Score").GetComponent<UISprite>().enabled}");
        scene.Hud.ComponentsEnabled = true;
        Console.WriteLine($"EnableChildComponents true: Pause enabled {GameObject.Find("Pause").GetComponent<UIButton>().enabled}, Score enabled {GameObject.Find("Score").GetComponent<UISprite>().enabled}");

        Transform roof = scene.Roof.transform;
        Console.WriteLine($"FlyingTopObject at {roof.localPosition}");
        // The roof is thrown from a point 20 units behind it, and its position and velocity are
        // read after half a second.
        scene.Roof.Destroy(new Vector3(0, 0, -20));
        Steps(25);
        Console.WriteLine($"  Destroy: thrown to {roof.localPosition}, velocity {roof.GetComponent<Rigidbody>().velocity}");
        // Resetting with FreezeAll should bring the roof back; the second read checks its
        // position, velocity, gravity and kinematic flag.
        scene.Roof.Reset(RigidbodyConstraints.FreezeAll);
        Steps(25);
        Console.WriteLine($"  Reset: back at {roof.localPosition}, velocity {roof.GetComponent<Rigidbody>().velocity}, gravity {roof.GetComponent<Rigidbody>().useGravity}, kinematic {roof.GetComponent<Rigidbody>().isKinematic}");
    }
}
