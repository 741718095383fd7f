using UnityEngine;

/// <summary>
/// Pooled enemy driven from FixedUpdate through five states: chasing, braking after a hit
/// (playerHitBack), recovering (returnToNormal), slowing after the player is destroyed, and falling
/// after death. It deactivates itself with SetActive(false), and EnemyPool reuses it and resets its
/// per-life fields in ConfigureEnemy.
/// </summary>
public class EnemyBehaviour : MonoBehaviour 
{
	#region variables and auxiliar objects
    // enemy behaviour flags 
    public bool      EnemyCanShootBulletsToPlayer;            // says if the enemy shoots bullets to the player
    public bool      EnemyDieWhenHitPlayer;                   // says if the enemy dies when it hits the player
    public bool      EnemyExplodeWhenDead;                    // says if the enemy explodes or it uses an animation when it dies
    public bool      EnemyStopWhenPlayerDead;                 // says if the enemy stops when the player is dead

    // animations in the enemy
    public Animation EnemyAnimationComponent;                 // animation for the moving animation of the enemy
    public string    DeathAnimationName = "Dead";             // death animation name
    public string    RunAnimationName   = "Gallop";           // running animation name
    public string    IdleAnimationName  = "Idle";             // idle animation name
    public float     DeathAnimSpeed     = 1.0f;               // death animation speed
    public float     RunAnimationSpeed  = 1.0f;               // running animation speed
    public float     IdleAnimationSpeed = 1.0f;               // idle animation speed

    // explosion management
    public GameObject ExplosionPrefab;                        // prefab to instantiate if the enemy dies exploded
    public GameObject WaterSplashPrefab;                      // particles for when the enemy enters the water
    public bool       WaterSplash;                            // flag to know if the particles are thrown
    public RagdollController Ragdoll;                         // ref to the ragdoll component

    // movement management
	public float EditableTouchSpeed  = 0.0f;                  // speed when the player touches the screen
    public float MaxSpeed;                                    // max speed for enemy
    public float FinalSpeed;                                  // final speed for enemy
    public float EditableSpeed    = 10.0f;                    // editable speed, it can be afected
    public float Speed            = 10.0f;                    // initial speed using when the player didnt touch the screen
    public float SpeedIncrement   = 5.0f;                     // speed when the player is going fastaly
    public float MaxSpeedLimiter  = 25.0f;                    // max speed for enemy
    private float backHitSpeed    = 5.0f;                     // back hit speed
    private float sideHitSpeed    = 10.0f;                    // side hit speed
	private RaycastHit hit;                                   // for the rayCast
	private Vector3 enemyDir;                                 // follow direction
	private float timeForStop;                                // time to stop the enemy when hitting to the player
    private float timeForNormalize;                           // time to normalize the enemy when hitting to the player
	private float timeForSpeed;                               // auxiliary variable to wait some time and then increment the speed
    private float timeForMaxSpeed;                            // auxiliary variable to wait some time and then increment the speed
	private bool  touchedScreen;                              // flag for knoing if the player touched the screen. Used to know if the enemy will decrement its speed
	private bool  CanIncrementSpeed = false;                  // flag to allow the enemy to increment the speed
	private bool  playerDestroyed   = false;                  // flag to know if the player is destroyed
    private bool  playerHitBack     = false;                  // flag to know if the player has been hitten at his back, 
                                                              // removing the last piece and moving him to the back of the screen
    private bool  returnToNormal    = false;                  // flag to know if the enemy is already stopped and normalizing

	// hitpoint managment
	private float hitPoints;                                 // HUD enemy health bar
	public  float maxHitPoints = 15.0f;                       // maximum enemy health
    private bool  dead = false;                              // death flag
    private float deadTimeCounter;                            // to deactivate them when they fall to the void

    // variables for deacceleration
    public const float TIME_THRESHOLD = 1.0f;                 // decceleration
    public const float SMOOTH_STOP = 0.02f;                   // decceleration
    public const float TIME_TO_STOP = 0.5f;                   // decceleration

    // enemy shooting mechanics
    private GameObject player;                                // objective: player cube
    private float fireCooldownTime = 0f;                      // cooldown time after firing
    public  float BulletDamage = 1.5f;
    public  Transform RightGun;                               // guns position and rotation
    public  Transform LeftGun;                                // guns position and rotation
    public  ParticleSystem LeftFire;                          // particle effects
    public  ParticleSystem RightFire;                         // particle effects
    public  ParticleEmitter Fire;                             // particle effects
    private bool CanShoot  = true;                            // switch for the cooldown timer (fire cooldown)
    private float rateOfFire = 0.3f;                          // adjustable rate of fire

    // bullets implementation 
    int bullets;                                              // actual amount of bullets
    BulletNotification    bulletMessageBullets;               // notification for the creation of the bullets
    Vector3Notification   destroyMessage;                     // object for the bullets notification
    public GameObject ShadowTexture;
	#endregion

    #region MNB methods
	void Start () 
	{
		// search for the player
        player = GameObject.FindGameObjectWithTag("Player");
        
        // init variables
		dead = false;
		// MaxSpeed starts equal to the limiter, so the touch ramp below restarts only after the
		// limiter has been raised above it.
		MaxSpeed = MaxSpeedLimiter;
		timeForSpeed = 0.0f;
        timeForMaxSpeed = 0.0f;
		// This is rebuilt at the end of every physics step from FinalSpeed. Enemies travel along
		// negative z, and FinalSpeed is a magnitude.
		enemyDir = new Vector3(0, 0, -FinalSpeed);
        CanIncrementSpeed = false;

        // Start runs once per instance, not on each reuse from the pool. These two message objects
        // are created once and then changed and posted again each time.
        bulletMessageBullets = new BulletNotification(NotificationType.OnSpawnBullets, "Enemy", FinalSpeed, BulletDamage, LeftGun.position, RightGun.position);
        destroyMessage       = new Vector3Notification(NotificationType.OnEnemyDestroyed, transform.position);
	}

    // add listeners
    void OnEnable()
    {
        // Destroyed hides the shadow, so it is shown again whenever the pool reactivates this
        // enemy.
        if (ShadowTexture)
        {
            ShadowTexture.SetActive(true);
        }
        // Listeners exist only while the enemy is active, so an enemy sitting in the pool misses
        // touch and speed-up events. EnemyPool tracks those values itself and copies them in when
        // it spawns the enemy.
        NotificationCenter.defaultCenter.addListener(new OnNotificationDelegate(OnTouchedScreenAccel), NotificationType.OnTouchedScreenAccel);
        NotificationCenter.defaultCenter.addListener(new OnNotificationDelegate(OnSpeedUp), NotificationType.OnSpeedUp);
        NotificationCenter.defaultCenter.addListener(new OnNotificationDelegate(OnPlayerDestroyed), NotificationType.OnPlayerDestroyed);
        NotificationCenter.defaultCenter.addListener(new OnNotificationDelegate(OnPlayerHitFromBack), NotificationType.OnPlayerHitFromBack);
    }

    // remove the listeners
    void OnDisable()
    {
        NotificationCenter.defaultCenter.removeListener(new OnNotificationDelegate(OnTouchedScreenAccel), NotificationType.OnTouchedScreenAccel);
        NotificationCenter.defaultCenter.removeListener(new OnNotificationDelegate(OnSpeedUp), NotificationType.OnSpeedUp);
        NotificationCenter.defaultCenter.removeListener(new OnNotificationDelegate(OnPlayerDestroyed), NotificationType.OnPlayerDestroyed);
        NotificationCenter.defaultCenter.removeListener(new OnNotificationDelegate(OnPlayerHitFromBack), NotificationType.OnPlayerHitFromBack);
    }

    // late update method
    void LateUpdate()
    {
        
    }
	
	// Update method
	void FixedUpdate()
    {
        if (!dead)
        {
            if (!playerDestroyed) // the player is alive
            {
                // the enemy follows the player at constant speed
                GetComponent<Rigidbody>().AddForce(enemyDir, ForceMode.Acceleration);

                // normal behaviour: the enemy is not braking nor normalizing
                if (playerHitBack == false && returnToNormal == false)
                {
                    // if the player touches the screen, the enemy accelerates
                    if (touchedScreen)
                    {
                        // if the speed is too high, the limiter is adjusted
                        if (Speed >= MaxSpeedLimiter)
                        {
                            // Once Speed catches up with the limiter, the limiter moves one
                            // increment ahead. For example, Speed 25 with SpeedIncrement 5 gives a
                            // limiter of 30.
                            MaxSpeedLimiter = Speed + SpeedIncrement;
                        }

                        if (MaxSpeedLimiter > MaxSpeed)
                        {
                            // A raised limiter restarts the ramp timer, so the touch speed climbs
                            // toward the new limiter over TIME_THRESHOLD.
                            MaxSpeed = MaxSpeedLimiter;
                            timeForMaxSpeed = 0.0f;
                        }

                        // the lerp acts here
                        timeForMaxSpeed += Time.deltaTime;

                        if (timeForMaxSpeed < TIME_THRESHOLD)                 // if we are under the time threshold, we lerp the speed
                        {
                            EditableTouchSpeed = Mathf.Lerp(FinalSpeed, MaxSpeedLimiter, timeForMaxSpeed);
                        }
                        else
                        {
                            EditableTouchSpeed = MaxSpeedLimiter;
                        }
                    }
                    else // if the player releases the screen, the enemy stops accelerating
                    {
                        timeForMaxSpeed = 0.0f;
                        EditableTouchSpeed = 0.0f;
                    }

                    // if the player is fast, the enemy accelerates too
                    if (CanIncrementSpeed)
                    {
                        // Inside FixedUpdate, Time.deltaTime is the fixed step. With Speed 10 and
                        // an increment of 5, EditableSpeed eases from 10 to 15 over one second,
                        // and then Speed becomes 15.
                        if (!touchedScreen) // if the player doesnt touch the screen, the pilot uses the speeds from the start
                        {
                            timeForSpeed += Time.deltaTime;
                            if (timeForSpeed < TIME_THRESHOLD)                 // if we are under the time threshold, we lerp the speed
                            {
                                EditableSpeed = Mathf.Lerp(Speed, Speed + SpeedIncrement, timeForSpeed);
                            }
                            else
                            {
                                Speed += SpeedIncrement;
                                timeForSpeed = 0.0f;
                                CanIncrementSpeed = false;
                            }
                        }
                        else  // if the player touches the screen, the enemy accelerate directly
                        {
                            // While the screen is touched the step is applied at once. Both values
                            // move together so EditableSpeed already matches when the touch ends.
                            EditableSpeed += SpeedIncrement;
                            Speed += SpeedIncrement;
                            CanIncrementSpeed = false;
                        }
                    }

                    // if the player is moving using the screen or using the accel...
                    if (touchedScreen)
                    {
                        FinalSpeed = EditableTouchSpeed;
                    }
                    else
                    {
                        FinalSpeed = EditableSpeed;
                    }
                }
                else if (returnToNormal == false) // the enemy is braking, we use the timeThreshold variable to do it
                {
                    // This timer advances by a constant per physics step, not by time. Fifty steps
                    // of 0.02 reach TIME_THRESHOLD, which is 1 s at a 0.02 s fixed step.
                    timeForStop += SMOOTH_STOP;
                    if (timeForStop < TIME_THRESHOLD) // if the timer is above the threshold, the enemy behavior is back to normal
                    {
                        // The velocity is then forced to the previous step's direction, which
                        // overrides the force added above.
                        FinalSpeed = Mathf.Lerp(FinalSpeed, backHitSpeed, timeForStop);
                        
                        // the rb is still moving forward
                        GetComponent<Rigidbody>().velocity = enemyDir;
                    }
                    else if (timeForStop >= TIME_THRESHOLD) // we change the flags
                    {
                        // Braking always hands over to recovery. HitPlayer is ignored while
                        // returnToNormal is true.
                        playerHitBack = false;
                        returnToNormal = true;
                        timeForStop = 0.0f;
                    }
                }
                else  if(playerHitBack == false) // we use a diferent timer to normalize the enemy 
                {
                    // Recovery also takes 50 steps, easing toward sideHitSpeed. After that, normal
                    // mode overwrites FinalSpeed again from the touch or editable speed.
                    timeForNormalize += SMOOTH_STOP;
                    if (timeForNormalize < TIME_THRESHOLD) // if the timer is above the threshold, the enemy behavior is back to normal
                    {
                        FinalSpeed = Mathf.Lerp(FinalSpeed, sideHitSpeed, timeForNormalize);
                    }
                    else
                    {
                        timeForNormalize = 0.0f;
                        returnToNormal = false;
                    }
                }
            }
            else // else if player is destroyed
            {
                // if the player is destroyed the enemy can slow down and win the race
                if (dead == false && playerDestroyed && EnemyAnimationComponent != null)
                {
                    // This runs on every physics step while the player is destroyed.
                    EnemyAnimationComponent.CrossFade(IdleAnimationName, 0.2f, PlayMode.StopAll);
                    EnemyAnimationComponent[IdleAnimationName].speed = IdleAnimationSpeed;
                }

                GetComponent<Rigidbody>().velocity = enemyDir;
                // we use a diferent timer to normalize the enemy 
                if (EnemyStopWhenPlayerDead)
                {
                    // The timer grows by deltaTime × 0.02, which is 0.0004 per 0.02 s step, so
                    // TIME_TO_STOP (0.5) takes 1250 steps (25 s). If EnemyStopWhenPlayerDead is
                    // false the timer does not move, and the lerp below keeps a fixed factor.
                    timeForStop += Time.deltaTime * SMOOTH_STOP;
                }
               
                // Once the timer passes TIME_TO_STOP, FinalSpeed is no longer changed here.
                if (timeForStop < TIME_TO_STOP) // if the timer is above the threshold, the enemy behavior is back to normal
                {
                    FinalSpeed = Mathf.Lerp(FinalSpeed, 0.0f, timeForStop);
                }
            }

            // we mantain our direction
            enemyDir.x = 0;
            enemyDir.z = -FinalSpeed; 
      
            // managing enemy shoot: we shoot when the player is near the enemy to spend time moving left/right
            if (EnemyCanShootBulletsToPlayer)
            {
                // PlayerIsDead reads the same field as playerDestroyed. Each volley spends 2
                // bullets, one per gun, so the pool's 6 allow three volleys. An odd count goes
                // negative after its last volley and stops as well.
                if (!this.PlayerIsDead && player != null && dead == false && playerHitBack == false 
                    && returnToNormal == false && CanShoot && bullets > 0)
                {
                    // Shooting is limited to world z between 10 and 80 and to a lateral offset
                    // under 1.5 units from the player.
                    if (transform.position.z < 80)
                    {
                        if (transform.position.z > 10)
                        {
                            if (Mathf.Abs(transform.position.x - player.transform.position.x) < 1.5f) // small tolerance
                            {
                                // set cooldown
                                CanShoot = false;

                                // send the bullets from the guns
                                bulletMessageBullets.firstPoint = LeftGun.position;
                                bulletMessageBullets.secondPoint = RightGun.position;
                                // velocity.z is negative, so the negation gives bullets a positive
                                // speed of 1.5× the enemy's. For example, a velocity.z of -20
                                // gives 30.
                                bulletMessageBullets.speed = -GetComponent<Rigidbody>().velocity.z * 1.5f;
                                NotificationCenter.defaultCenter.postNotification(bulletMessageBullets);
                                bullets -= 2;

                                SetFireParticles(true);
                            }
                        }
                    }
                }
                
                // The cooldown keeps running outside the firing window. It turns the muzzle
                // particles off after rateOfFire (0.3 s).
                if (CanShoot == false)
                {
                    fireCooldownTime += Time.deltaTime;
                    if(fireCooldownTime > rateOfFire) // cooldown finished
                    {
                        SetFireParticles(false);
                        CanShoot = true;
                        fireCooldownTime = 0f;
                    }
                }
            }
        }
        else
        {
            // enemy destroyed behavior: we keep adding half of the forward force
            GetComponent<Rigidbody>().AddForce(enemyDir / 2, ForceMode.Acceleration); 
            
            // splash when falling into the water
            if(transform.position.y <= -50)
            {
                // One splash per life, created at the y = -50 plane. The pool clears the flag on
                // spawn.
                if (!WaterSplash)
                {
                    Instantiate(WaterSplashPrefab, new Vector3(transform.position.x, -50, transform.position.z), Quaternion.identity);
                    WaterSplash = true;
                }
            }

            // A dead enemy is returned to the pool 3 s after death.
            deadTimeCounter += Time.deltaTime;
            if (deadTimeCounter > 3)
            {
                OnMyBecameInvisible();
            }
        }

        // if the enemy is falling to the void without being destroyed, we deactivate them
        if (transform.position.y < -50 || transform.position.z < -20)
        {
            // This applies to living and dead enemies alike: anything below y -50 or past z -20 is
            // returned to the pool.
            OnMyBecameInvisible();
        }
         
    }

    // reset Rigidbody Velocity, so enemy can't catch other enemies angularVelocity
    void OnMyBecameInvisible()
    {
        // Clearing momentum before deactivation keeps a reused enemy from starting with its
        // previous motion.
        GetComponent<Rigidbody>().velocity = Vector3.zero;
        GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
        gameObject.SetActive(false);
    }
	#endregion

	#region public methods
    // notification sent to when I need to destroy the enemy
	public void Destroyed() // destroy the enemy 
	{
        // enter the destroyed state
        dead = true;
        // This starts the 3 s countdown to deactivation in FixedUpdate.
        deadTimeCounter = 0;

        // Exploding frees the body to fall and tumble. The animation path below keeps the
        // constraints and gravity unchanged.
        if (EnemyExplodeWhenDead)
        {
            Fire.emit = true;

            // creates an explosion
            Instantiate(ExplosionPrefab, transform.position, transform.rotation);

            if (ShadowTexture)
            {
                ShadowTexture.SetActive(false);
            }

            SetFireParticles(false);

            if(Ragdoll != null)
            {
                Ragdoll.EnableRagdoll();
                // enemyDir is the direction computed on the last physics step.
                Ragdoll.AddForce(enemyDir);
            }

            transform.Rotate(Vector3.up, 0, Space.Self);
            // Clearing constraints and enabling gravity is what EnemyPool checks to restore the
            // original constraints on reuse.
            GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
            GetComponent<Rigidbody>().isKinematic = false;
            GetComponent<Rigidbody>().useGravity = true;
            GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 0);
            // The z impulse is positive. With enemyDir.z at -20 it lies between 6 and 20. The
            // integer Random.Range gives an x offset from -20 to 19, which adds spin.
            GetComponent<Rigidbody>().AddForceAtPosition(new Vector3(Random.Range(-10f, 10f),
                                                                    Random.Range(10f, 17f),
                                                                    Random.Range(-enemyDir.z * 0.3f, -enemyDir.z * 1.0f)),
                                                                    new Vector3(Random.Range(-20, 20), 0, 0), ForceMode.Impulse);         
        }
        else // toggle the death animation only
        {
            // death animation
            if (ShadowTexture)
            {
                ShadowTexture.SetActive(false);
            }

            if (EnemyAnimationComponent)
            {
                EnemyAnimationComponent.CrossFade(DeathAnimationName, 0.2f, PlayMode.StopAll);
                EnemyAnimationComponent[DeathAnimationName].speed = DeathAnimSpeed;
            }
        }
	}

    // receives the damage
    public void ReceiveDamage(float damage)
    {
        // Hit points keep dropping after death, but the dead check posts OnEnemyDestroyed only
        // once. Destroyed called from HitPlayer does not post it.
        hitPoints -= damage;
        if(dead == false && hitPoints <= 0)
        {
            // destruction of enemy
            dead = true;
            // The message object is reused, so its position is refreshed before each post.
            destroyMessage.varVector3 = transform.position;
            NotificationCenter.defaultCenter.postNotification(destroyMessage);
            Destroyed();
        }
    }

    // sides force
    public void ForceSide()
    {
        // A fixed impulse of 0.8 along positive x only.
        GetComponent<Rigidbody>().AddForce(new Vector3(0.8f, 0, 0), ForceMode.Impulse);
    }
	#endregion

	#region private methods
    // stores whether the player is touching the screen
	void OnTouchedScreenAccel (Notification note) 
	{
	    // The note must be a BoolNotification. Otherwise msg is null and the next line throws.
	    BoolNotification msg = (note as BoolNotification);
        touchedScreen = msg.varBool;
	}

    // increment speed
    void OnSpeedUp(Notification note)
    {
        FloatNotification msg = (note as FloatNotification);
        SpeedIncrement = msg.varFloat;

        backHitSpeed += SpeedIncrement;
        sideHitSpeed += SpeedIncrement;
        CanIncrementSpeed = true;
    }

    // invoke fire particles
    void SetFireParticles(bool bEnable)
    {
        // left gun
        LeftFire.enableEmission = bEnable;
        // GetComponentsInChildren includes the component on LeftFire itself.
        ParticleSystem[] childPartLeft = LeftFire.GetComponentsInChildren<ParticleSystem>();

        foreach (ParticleSystem childFire in childPartLeft)
        {
            childFire.enableEmission = bEnable;
        }

        // right gun
        RightFire.enableEmission = bEnable;
        ParticleSystem[] childPartRight = RightFire.GetComponentsInChildren<ParticleSystem>();

        foreach (ParticleSystem childFire in childPartRight)
        {
            childFire.enableEmission = bEnable;
        }
    }

    // on player destroyed
    void OnPlayerDestroyed (Notification note)
    {
        playerDestroyed = true;
     }

    // back hit toggle
    void OnPlayerHitFromBack(Notification note)
    {
        if (!playerDestroyed && !returnToNormal)
        {
            playerHitBack = true;
        }
    }

    // hit player
    public void HitPlayer()
    {
        // Hits during recovery do not restart braking.
        if (!playerDestroyed && !returnToNormal)
        {
            playerHitBack = true;
            if (EnemyDieWhenHitPlayer && !dead)
            {
                Destroyed();
            }
        }
    }
	#endregion

    #region properties
    // is player destroyed
    public bool PlayerIsDead
    {
        get { return this.playerDestroyed; }
        set { this.playerDestroyed = value; }
    }

    // is dead
    public bool Dead
    {
        // Write-only. EnemyPool uses it to revive a recycled enemy.
        set { this.dead = value; }
    }

    // touched screen or not
    public bool TouchedScreen
    {
        get { return this.touchedScreen; }
        set { this.touchedScreen = value; }
    }

    // restore HP
    public float HP
    {
        set { this.hitPoints = value; }
    }

    public void ResetHP()
    {
        // EnemyPool calls this on every spawn.
        hitPoints = maxHitPoints;
    }

    public int Bullets
    {
        // Refilled by EnemyPool on every spawn.
        set { this.bullets = value; }
    }
    #endregion
}
