using UnityEngine;

/// <summary>
/// Fixed-size pool created inactive under the "GameLogic" object. A spawn request is dropped
/// silently when every enemy is active.
/// </summary>
public class EnemyPool : MonoBehaviour
{
    #region variables
    // enemy prefabs
    public GameObject[] EnemiesPrefab;
    private GameObject[] Enemies;
	public int PoolSize = 5; 

    // enemy positions
    public Transform[] PositionForEnemy = new Transform[5];   // spawn locations for the enemies

    // initial enemy speed
    public float EnemiesActualSpeed = 10.0f;
    /// <summary>
    /// Inactive enemies have no listeners, so this copy of the touch state is handed to each enemy
    /// as it spawns.
    /// </summary>
    private bool ActualTouchScreen = false;                   // to know the default value the enemies will take

    // pool actions
    public  int FireBullets = 6;                              // bullets given to each enemy
    public  Texture2D[] EnemiesTextures = new Texture2D[4];   // base game textures

    // original constraints backup
    private RigidbodyConstraints originalConstraints;         // backup of the original constraints
    private int lastUsedEnemy;                                // allow a better enemy ussage
    #endregion

    #region MNB methods
    // Use this for initialization
    void Start()
    {
        // The size is fixed here. Prefabs are assigned in rotation: with 5 slots and 2 prefabs the
        // pool holds 0,1,0,1,0.
        Enemies = new GameObject[PoolSize];
        // The integer Random.Range excludes its maximum, so this is 0..Length-1.
        lastUsedEnemy = Random.Range(0, Enemies.Length);

        // store the gameLogic
        Transform parent = GameObject.Find("GameLogic").transform;
        
        // pre-load all enemies in game
        for (int i = 0; i < PoolSize; i++)
        {
            // instantiate the Prefab
            Enemies[i] = Instantiate(EnemiesPrefab[i % EnemiesPrefab.Length], Vector3.zero, Quaternion.identity) as GameObject;

            // parent them
            Enemies[i].transform.parent = parent;
            
            // store them in an array as an object till they get called
            Enemies[i].SetActive(false);
        }

        // store the starting enemy constraints, are the base ones for the future
        Rigidbody rb = Enemies[0].GetComponent<Rigidbody>();
        // Every pooled enemy is restored to the first enemy's constraints.
        originalConstraints = rb.constraints;

        // add the listeners
        NotificationCenter.defaultCenter.addListener(new OnNotificationDelegate(OnPlaceEnemy), NotificationType.OnSpawnEnemy);
        // Speed-ups accumulate here so enemies spawned later start at the current speed.
        NotificationCenter.defaultCenter.addListener(new OnNotificationDelegate(OnSpeedUp), NotificationType.OnSpeedUp);
        NotificationCenter.defaultCenter.addListener(new OnNotificationDelegate(OnTouchedScreenAccel), NotificationType.OnTouchedScreenAccel);
        NotificationCenter.defaultCenter.addListener(new OnNotificationDelegate(OnPlaceMultipleEnemies), NotificationType.OnSpawnMultipleEnemies);
        NotificationCenter.defaultCenter.addListener(new OnNotificationDelegate(OnPressedPlayAgain), NotificationType.OnPressedPlayAgain);
    }

    // remove the listeners
    void OnDestroy()
    {
        NotificationCenter.defaultCenter.removeListener(new OnNotificationDelegate(OnPlaceEnemy), NotificationType.OnSpawnEnemy);
        NotificationCenter.defaultCenter.removeListener(new OnNotificationDelegate(OnSpeedUp), NotificationType.OnSpeedUp);
        NotificationCenter.defaultCenter.removeListener(new OnNotificationDelegate(OnTouchedScreenAccel), NotificationType.OnTouchedScreenAccel);
        NotificationCenter.defaultCenter.removeListener(new OnNotificationDelegate(OnPlaceMultipleEnemies), NotificationType.OnSpawnMultipleEnemies);
        NotificationCenter.defaultCenter.removeListener(new OnNotificationDelegate(OnPressedPlayAgain), NotificationType.OnPressedPlayAgain);
    }
    #endregion

    #region private methods
    // instantiate an enemy in the scenario
    void OnPlaceEnemy(Notification note)
    {
        // The search starts at a random slot and probes forward, wrapping around, at most Length
        // times. It leaves -1 when none is free.
        lastUsedEnemy = Random.Range(0, Enemies.Length);
        int freeEnemyIndex = -1;
        for (int i = 0; i < Enemies.Length; i++)
        {
            if (!Enemies[lastUsedEnemy].activeInHierarchy)
            {
                freeEnemyIndex = lastUsedEnemy;
                break;
            }
            lastUsedEnemy = (lastUsedEnemy + 1) % Enemies.Length;
        }

        // configure de selected enemy
        if (freeEnemyIndex >= 0)
        {
            ConfigureEnemy(freeEnemyIndex, Random.Range(0, 3), Random.Range(0, PositionForEnemy.Length));
        }
    }

    // place multiple enemies
    void OnPlaceMultipleEnemies(Notification note)
    {
        // The same probe, but it stops at the second free enemy. Either index may stay -1.
        lastUsedEnemy = Random.Range(0, Enemies.Length);
        int freeEnemyIndex = -1;
        int secondFreeEnemyIndex = -1;

        for (int i = 0; i < Enemies.Length; i++)
        {
            if (!Enemies[lastUsedEnemy].activeInHierarchy)
            {
                if (freeEnemyIndex < 0)
                {
                    freeEnemyIndex = lastUsedEnemy;
                }
                else
                {
                    secondFreeEnemyIndex = lastUsedEnemy;
                    break;
                }
            }
            lastUsedEnemy = (lastUsedEnemy + 1) % Enemies.Length;
        }
        // ensure the two enemies are located in different spots
        int firstSpot = Random.Range(0, PositionForEnemy.Length);
        if (freeEnemyIndex >= 0)
        {
            ConfigureEnemy(freeEnemyIndex, Random.Range(0, 3), firstSpot);
        }
        if (secondFreeEnemyIndex >= 0)
        {
            // An offset of 1..Length-1 always lands on a different spot. For example, with 5
            // spots, spot 3 plus 4 gives 2. With only one spot, both use spot 0.
            firstSpot = (firstSpot + Random.Range(1, PositionForEnemy.Length)) % PositionForEnemy.Length;
            ConfigureEnemy(secondFreeEnemyIndex, Random.Range(0, 3), firstSpot);
        }
    }

    // increment speed
    void OnSpeedUp(Notification note)
    {
        FloatNotification msg = (note as FloatNotification);
        // This adds to the pool's speed, whereas an enemy replaces its SpeedIncrement with each
        // event.
        EnemiesActualSpeed += msg.varFloat;
    }

    // reset the touch screen bool when the player releases the tap
    void OnTouchedScreenAccel(Notification note)
    {
        BoolNotification msg = (note as BoolNotification);
        ActualTouchScreen = msg.varBool;
    }

    // configure the selected enemy
    void ConfigureEnemy(int enemyIndex, int enemyTexture, int enemyPosition)
    {
        Rigidbody rb = Enemies[enemyIndex].GetComponent<Rigidbody>();
        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;

        // Changed constraints together with gravity mark an enemy that exploded in its last life.
        if (originalConstraints != rb.constraints && rb.useGravity)
        {
            rb.constraints = originalConstraints;
            rb.useGravity = false;
        }

        // position
        Enemies[enemyIndex].SetActive(true);
        // The enemy is activated first so its OnEnable listeners attach before it is configured.
        Enemies[enemyIndex].transform.position = PositionForEnemy[enemyPosition].position;
        Enemies[enemyIndex].transform.rotation = Quaternion.identity;

        EnemyBehaviour enemy = Enemies[enemyIndex].GetComponent<EnemyBehaviour>();
        enemy.Speed = EnemiesActualSpeed;
        enemy.EditableSpeed = EnemiesActualSpeed;
        // Copies the speed and touch state that the enemy missed while it was inactive.
        enemy.TouchedScreen = ActualTouchScreen;
        
        if (enemy.PlayerIsDead)
        {
            enemy.PlayerIsDead = false;                                 // player recover logic for enemy
        }
        
        // enemy agent object
        enemy.ResetHP();
        // Without this the enemy stays in the dead branch of FixedUpdate.
        enemy.Dead = false;
        enemy.Fire.emit = false;
        enemy.WaterSplash = false;

        enemy.Bullets = FireBullets;                               // for the bullets notification

        // collider included into the enemy
        enemy.GetComponent<Collider>().enabled = true;

        // reset his animation if necesary
        if (enemy.EnemyAnimationComponent != null)
        {
            enemy.EnemyAnimationComponent.GetComponent<Animation>().CrossFade(enemy.RunAnimationName, 0.1f);
            enemy.EnemyAnimationComponent[enemy.RunAnimationName].speed = enemy.RunAnimationSpeed;
        }

        // set the ragdoll initial pos and disable it
        if (enemy.Ragdoll != null)
        {
            enemy.Ragdoll.DisableRagdoll();
            enemy.Ragdoll.ReturnToInitPosition();
        }
    }

    // rebuild the pool when playing again
    void OnPressedPlayAgain(Notification note)
    {
        // store the gameLogic
        Transform parent = GameObject.Find("GameLogic").transform;

        // re-load all enemies in game
        for (int i = 0; i < Enemies.Length; i++)
        {
            // get rid of the previous enemies
            GameObject.Destroy(Enemies[i]);

            // instantiate the Prefab
            Enemies[i] = Instantiate(EnemiesPrefab[i % EnemiesPrefab.Length], Vector3.zero, Quaternion.identity) as GameObject;

            // parent them
            Enemies[i].transform.parent = parent;

            // store them in an array as an object till they get called
            Enemies[i].SetActive(false);
        }
    }
    #endregion
}
