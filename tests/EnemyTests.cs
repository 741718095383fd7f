/*
 * Drives EnemyBehaviour through a scene fixture: each test posts notifications, advances the scene
 * with Steps and inspects the five pooled enemies under GameLogic. Pooled and Active are
 * recomputed on every read, so they reflect spawns, deactivations and rebuilds made since the
 * previous line. Most tests start with SpawnAll, which fills the whole pool, because an enemy of a
 * given kind is only found once its slot is active. Speeds, step counts and ranges in each test
 * follow one timeline, so changing a Steps count shifts every later assertion in that test.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class EnemyTests : SceneTest
{
    /// <summary>
    /// Every test starts from the built, inactive five-enemy pool that the first test checks, with
    /// one step already taken.
    /// </summary>
    public EnemyTests()
    {
        scene.BuildEnemies();
        Host.Step();
    }

    /// <summary>
    /// Passing true includes inactive children, so this lists the whole pool and not only live
    /// enemies.
    /// </summary>
    EnemyBehaviour[] Pooled { get { return scene.GameLogic.GetComponentsInChildren<EnemyBehaviour>(true); } }
    EnemyBehaviour[] Active { get { return Pooled.Where(e => e.gameObject.activeSelf).ToArray(); } }

    // Spawns the whole pool and returns one enemy of the kind asked for.
    EnemyBehaviour SpawnAll(bool shooter)
    {
        // Five spawns match the pool size, so every slot is active and, with the Shooter/Runner
        // rotation, both kinds exist for the lookup below.
        for (int i = 0; i < 5; i++) Post(new Notification(NotificationType.OnSpawnEnemy));
        Steps(1);
        return Active.First(e => e.EnemyCanShootBulletsToPlayer == shooter);
    }

    [Fact]
    public void StartBuildsTheInactivePoolUnderGameLogicFromThePrefabsInRotation()
    {
        Assert.Equal(new[] { "Shooter(Clone)", "Runner(Clone)", "Shooter(Clone)", "Runner(Clone)", "Shooter(Clone)" }, Pooled.Select(e => e.name));
        Assert.Empty(Active);
    }

    [Fact]
    public void SpawnFindsAFreeEnemyConfiguresItFromThePoolAndIsDroppedWhenAllAreActive()
    {
        // Speed-ups of 5 and 3 while touched are expected to apply at once: from the base of 10
        // seen in the speed test, 10 + 5 + 3 gives the 18 asserted below.
        Post(new FloatNotification(NotificationType.OnSpeedUp, 5));
        Post(new FloatNotification(NotificationType.OnSpeedUp, 3));
        Post(new BoolNotification(NotificationType.OnTouchedScreenAccel, true));
        // The sixth spawn finds no free enemy, so the count stays at Min(6, 5) = 5 and the spawn
        // is dropped without failing.
        for (int i = 1; i <= 6; i++)
        {
            Post(new Notification(NotificationType.OnSpawnEnemy));
            Assert.Equal(System.Math.Min(i, 5), Active.Length);
        }
        float[] spots = scene.Pool.PositionForEnemy.Select(t => t.position.x).ToArray();
        foreach (EnemyBehaviour enemy in Active)
        {
            Assert.Equal(18, enemy.Speed);
            Assert.Equal(18, enemy.EditableSpeed);
            Assert.True(enemy.TouchedScreen);
            Assert.Contains(enemy.transform.position.x, spots);
            Assert.Equal(90, enemy.transform.position.z);
            Assert.True(enemy.GetComponent<Collider>().enabled);
            Assert.True(enemy.EnemyAnimationComponent.IsPlaying(enemy.RunAnimationName));
        }
    }

    [Fact]
    public void SpawnMultipleActivatesTwoEnemiesAtDifferentSpots()
    {
        Post(new Notification(NotificationType.OnSpawnMultipleEnemies));
        Assert.Equal(2, Active.Length);
        Assert.NotEqual(Active[0].transform.position.x, Active[1].transform.position.x);
        // Three posts ask for six enemies, but the count caps at the pool size of five.
        Post(new Notification(NotificationType.OnSpawnMultipleEnemies));
        Post(new Notification(NotificationType.OnSpawnMultipleEnemies));
        Assert.Equal(5, Active.Length);
    }

    [Fact]
    public void SpeedUpsEaseInOverOneSecondAtOnceWhileTouchedAndTouchRampsTowardTheLimiter()
    {
        EnemyBehaviour enemy = SpawnAll(true);
        // Base speed 10 plus 5 eases in: EditableSpeed is about halfway at 12.5 after 25 steps
        // while Speed still reads 10, and after 51 steps in total Speed becomes 15.
        Post(new FloatNotification(NotificationType.OnSpeedUp, 5));
        Steps(25);
        Assert.Equal(12.5f, enemy.EditableSpeed, 1);
        Assert.Equal(10, enemy.Speed);
        Steps(26);
        Assert.Equal(15, enemy.Speed);

        // While touched, a further 5 lands on the next step (15 + 5 = 20), FinalSpeed then climbs
        // to MaxSpeedLimiter within 50 steps, and releasing the touch drops it straight back to
        // 20.
        Post(new BoolNotification(NotificationType.OnTouchedScreenAccel, true));
        Post(new FloatNotification(NotificationType.OnSpeedUp, 5));
        Steps(1);
        Assert.Equal(20, enemy.Speed);
        Steps(50);
        Assert.Equal(enemy.MaxSpeedLimiter, enemy.FinalSpeed, 0);
        Post(new BoolNotification(NotificationType.OnTouchedScreenAccel, false));
        Steps(1);
        Assert.Equal(20, enemy.FinalSpeed, 3);
    }

    [Fact]
    public void AnEnemyChasesAlongMinusZAndReturnsToThePoolPastZMinus20OrBelowYMinus50()
    {
        EnemyBehaviour runner = SpawnAll(false);
        EnemyBehaviour shooter = Active.First(e => e.EnemyCanShootBulletsToPlayer);
        Steps(50);
        // After 50 steps from the spawn depth of z = 90 the runner is still in front of the origin
        // and moving toward negative z.
        Assert.InRange(runner.transform.position.z, 0, 89);
        Assert.True(runner.GetComponent<Rigidbody>().velocity.z < 0);
        shooter.ForceSide();
        Assert.Equal(0.8f, shooter.GetComponent<Rigidbody>().velocity.x);

        // Placing the shooter just below y = -50 retires it on the next step; the runner is
        // instead left to run until it passes z = -20, with 300 steps as the bound on the wait.
        shooter.transform.position = new Vector3(0, -50.5f, 50);
        Steps(1);
        Assert.False(shooter.gameObject.activeSelf);
        float lastZ = 0;
        for (int i = 0; i < 300 && runner.gameObject.activeSelf; i++)
        {
            lastZ = runner.transform.position.z;
            Steps(1);
        }
        Assert.False(runner.gameObject.activeSelf);
        Assert.True(lastZ < -20);
    }

    [Fact]
    public void HitPlayerBrakesFor50StepsThenRecoversFor50AndKillsAnEnemyThatDiesOnHit()
    {
        // A speed-up of 10 gives FinalSpeed 20; a hit brakes it to 5 to 5.5 after 48 steps, with
        // the body's z velocity tracking -FinalSpeed, and recovery reaches 8 to 10 by step 75.
        Post(new FloatNotification(NotificationType.OnSpeedUp, 10));
        EnemyBehaviour shooter = SpawnAll(true);
        EnemyBehaviour runner = Active.First(e => !e.EnemyCanShootBulletsToPlayer);
        EnemyBehaviour other = Active.First(e => e != shooter && e.EnemyCanShootBulletsToPlayer);
        Steps(1);
        Assert.Equal(20, shooter.FinalSpeed);

        shooter.HitPlayer();
        Steps(48);
        Assert.InRange(shooter.FinalSpeed, 5, 5.5f);
        Assert.Equal(-shooter.FinalSpeed, shooter.GetComponent<Rigidbody>().velocity.z, 0);
        Steps(27);
        Assert.InRange(shooter.FinalSpeed, 8, 10);
        // A second hit during recovery does not brake again from the current speed: FinalSpeed
        // stays within 9.5 to 10 for 20 steps and is back to 20 ten steps later.
        shooter.HitPlayer();
        Steps(20);
        Assert.InRange(shooter.FinalSpeed, 9.5f, 10);
        Steps(10);
        Assert.Equal(20, shooter.FinalSpeed);

        // A runner dies on the hit instead of braking, playing its death animation and hiding its
        // shadow.
        runner.HitPlayer();
        Assert.True(runner.EnemyAnimationComponent.IsPlaying(runner.DeathAnimationName));
        Assert.False(runner.ShadowTexture.activeSelf);

        // A hit from behind brakes the other shooter too, down to 5 to 6 after 25 steps.
        Post(new Notification(NotificationType.OnPlayerHitFromBack));
        Steps(25);
        Assert.InRange(other.FinalSpeed, 5, 6);
    }

    [Fact]
    public void AShooterInThePlayersLaneFiresThreeVolleysOfTwoWithACooldown()
    {
        EnemyBehaviour shooter = SpawnAll(true);
        // Deactivating the rest leaves this shooter as the only possible source of OnSpawnBullets.
        foreach (EnemyBehaviour e in Active.Where(e => e != shooter)) e.gameObject.SetActive(false);
        var volleys = new List<(int step, float z, float speed)>();
        int step = 0;
        // The listener reads the loop's step variable, so each volley is tagged with the step on
        // which it fired; it also ties both bullet origins to the guns and the bullet speed to 1.5
        // times the shooter's closing speed.
        Listen(NotificationType.OnSpawnBullets, note =>
        {
            var bullets = (BulletNotification)note;
            Assert.Equal(shooter.LeftGun.position.x, bullets.firstPoint.x);
            Assert.Equal(shooter.RightGun.position.x, bullets.secondPoint.x);
            Assert.Equal(-shooter.GetComponent<Rigidbody>().velocity.z * 1.5f, bullets.speed);
            volleys.Add((step, shooter.transform.position.z, bullets.speed));
        });

        // A sideways offset of 1.6 draws no fire over 100 steps while 1.4 does, so the lane
        // tolerance lies between the two.
        scene.Player.transform.position = new Vector3(shooter.transform.position.x + 1.6f, 0, 0);
        Steps(100);
        Assert.Empty(volleys);
        scene.Player.transform.position = new Vector3(shooter.transform.position.x + 1.4f, 0, 0);
        for (step = 0; step < 300 && shooter.gameObject.activeSelf; step++)
        {
            Steps(1);
            // On the step of the first volley every particle system under LeftFire must be
            // emitting.
            if (volleys.Count == 1 && volleys[0].step == step) Assert.True(shooter.LeftFire.GetComponentsInChildren<ParticleSystem>().All(p => p.enableEmission));
        }
        Assert.Equal(3, volleys.Count);
        Assert.All(volleys, v => Assert.InRange(v.z, 10, 80));
        // At least 15 steps separate the first two volleys, and once the shooter leaves both fire
        // effects are off.
        Assert.True(volleys[1].step - volleys[0].step >= 15);
        Assert.False(shooter.LeftFire.enableEmission || shooter.RightFire.enableEmission);
    }

    [Fact]
    public void ADestroyedEnemyPostsOnceExplodesAndIsRestoredWhenReused()
    {
        EnemyBehaviour shooter = SpawnAll(true);
        var destroyedAt = new List<Vector3>();
        Listen(NotificationType.OnEnemyDestroyed, note => destroyedAt.Add(((Vector3Notification)note).varVector3));
        Rigidbody body = shooter.GetComponent<Rigidbody>();
        Rigidbody[] bones = shooter.Ragdoll.GetComponentsInChildren<Rigidbody>();

        // One hit of 10 posts nothing; after three hits Assert.Single proves OnEnemyDestroyed was
        // posted exactly once, at the shooter's z.
        shooter.ReceiveDamage(10);
        Assert.Empty(destroyedAt);
        shooter.ReceiveDamage(10);
        shooter.ReceiveDamage(10);
        Assert.Equal(shooter.transform.position.z, Assert.Single(destroyedAt).z);
        Assert.NotNull(GameObject.Find("Explosion(Clone)"));
        Assert.False(shooter.ShadowTexture.activeSelf);
        // Death turns the shooter into a ragdoll: gravity on, constraints cleared and bones no
        // longer kinematic.
        Assert.True(body.useGravity);
        Assert.Equal(RigidbodyConstraints.None, body.constraints);
        Assert.All(bones, b => Assert.False(b.isKinematic));

        // The corpse stays active for 140 steps and is back in the pool by step 152.
        Steps(140);
        Assert.True(shooter.gameObject.activeSelf);
        Steps(12);
        Assert.False(shooter.gameObject.activeSelf);

        // Reusing the slot must undo the ragdoll: gravity off, the prefab's constraints, shadow
        // shown, bones kinematic and back at local heights 0, 0.5 and 1.
        Post(new Notification(NotificationType.OnSpawnEnemy));
        Assert.True(shooter.gameObject.activeSelf);
        Assert.False(body.useGravity);
        Assert.Equal(scene.ShooterPrefab.GetComponent<Rigidbody>().constraints, body.constraints);
        Assert.True(shooter.ShadowTexture.activeSelf);
        Assert.All(bones, b => Assert.True(b.isKinematic));
        Assert.Equal(new[] { 0f, 0.5f, 1f }, bones.Select(b => b.transform.localPosition.y));

        EnemyBehaviour runner = Active.First(e => !e.EnemyCanShootBulletsToPlayer);
        runner.ReceiveDamage(15);
        Assert.True(runner.EnemyAnimationComponent.IsPlaying(runner.DeathAnimationName));
        // A dead runner falling below y = -50 sets WaterSplash, spawns a splash effect and is
        // retired.
        runner.transform.position = new Vector3(0, -50.5f, 50);
        Steps(1);
        Assert.True(runner.WaterSplash);
        Assert.NotNull(GameObject.Find("WaterSplash(Clone)"));
        Assert.False(runner.gameObject.activeSelf);
    }

    [Fact]
    public void AReusedEnemyThatDiesAgainStaysForItsDeathAnimation()
    {
        EnemyBehaviour runner = SpawnAll(false);
        runner.ReceiveDamage(15);
        // 152 steps covers the full death stay, so the runner is pooled again; the next spawn
        // reuses it, and one step after a second death it must still be active, proving the stay
        // restarts.
        Steps(152);
        Assert.False(runner.gameObject.activeSelf);
        Post(new Notification(NotificationType.OnSpawnEnemy));
        runner.ReceiveDamage(15);
        Steps(1);
        Assert.True(runner.gameObject.activeSelf);
    }

    [Fact]
    public void OnPlayerDestroyedTheEnemiesIdleAndSlowToAStop()
    {
        EnemyBehaviour enemy = SpawnAll(true);
        // After the player is destroyed, enemies switch to idle and their z velocity decays to
        // zero within 400 steps without being retired.
        Post(new Notification(NotificationType.OnPlayerDestroyed));
        Steps(1);
        Assert.True(enemy.EnemyAnimationComponent.IsPlaying(enemy.IdleAnimationName));
        Steps(400);
        Assert.True(enemy.gameObject.activeSelf);
        Assert.Equal(0, enemy.GetComponent<Rigidbody>().velocity.z, 2);
    }

    [Fact]
    public void PlayAgainDestroysThePooledEnemiesAndBuildsNewInactiveOnes()
    {
        EnemyBehaviour[] old = Pooled;
        SpawnAll(true);
        Post(new Notification(NotificationType.OnPressedPlayAgain));
        // Unity's overloaded == reports destroyed objects as null, which is how the old enemies
        // are shown to be gone.
        Assert.All(old, e => Assert.True(e == null));
        Assert.Equal(5, Pooled.Length);
        Assert.Empty(Active);
        // A single spawn after the rebuild activates exactly one of the new enemies.
        Post(new Notification(NotificationType.OnSpawnEnemy));
        Assert.Single(Active);
    }
}
