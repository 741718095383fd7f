using System.Collections.Generic;
using UnityEngine;

public delegate void OnNotificationDelegate(Notification note);

/// <summary>
/// The notification types that the game's scripts post and listen to.
/// </summary>
public enum NotificationType
{
    OnSpawnEnemy,
    OnSpawnMultipleEnemies,
    OnSpeedUp,
    OnTouchedScreenAccel,
    OnPressedPlayAgain,
    OnPlayerDestroyed,
    OnPlayerHitFromBack,
    OnSpawnBullets,
    OnEnemyDestroyed
}

/// <summary>
/// Hands each posted notification to every listener of its type. Listeners are removed by delegate
/// equality, so a new delegate of the same method removes the one that was added.
/// </summary>
public class NotificationCenter
{
    private static NotificationCenter instance;
    private Dictionary<NotificationType, List<OnNotificationDelegate>> listeners = new Dictionary<NotificationType, List<OnNotificationDelegate>>();

    public static NotificationCenter defaultCenter
    {
        get
        {
            if (instance == null)
            {
                instance = new NotificationCenter();
            }
            return instance;
        }
    }

    public void addListener(OnNotificationDelegate newListenerDelegate, NotificationType type)
    {
        if (!listeners.ContainsKey(type))
        {
            listeners[type] = new List<OnNotificationDelegate>();
        }
        listeners[type].Add(newListenerDelegate);
    }

    public void removeListener(OnNotificationDelegate listenerDelegate, NotificationType type)
    {
        if (listeners.ContainsKey(type))
        {
            listeners[type].Remove(listenerDelegate);
        }
    }

    public void postNotification(Notification note)
    {
        if (!listeners.ContainsKey(note.type))
        {
            return;
        }
        // A copy, since a listener may add or remove listeners while the note is handed out.
        foreach (OnNotificationDelegate listener in listeners[note.type].ToArray())
        {
            listener(note);
        }
    }
}

public class Notification
{
    public NotificationType type;

    public Notification(NotificationType type)
    {
        this.type = type;
    }
}

public class FloatNotification : Notification
{
    public float varFloat;

    public FloatNotification(NotificationType type, float varFloat) : base(type)
    {
        this.varFloat = varFloat;
    }
}

public class BoolNotification : Notification
{
    public bool varBool;

    public BoolNotification(NotificationType type, bool varBool) : base(type)
    {
        this.varBool = varBool;
    }
}

public class Vector3Notification : Notification
{
    public Vector3 varVector3;

    public Vector3Notification(NotificationType type, Vector3 varVector3) : base(type)
    {
        this.varVector3 = varVector3;
    }
}

public class BulletNotification : Notification
{
    public string owner;                // tag of the shooter
    public float speed;
    public float damage;
    public Vector3 firstPoint;          // left gun
    public Vector3 secondPoint;         // right gun

    public BulletNotification(NotificationType type, string owner, float speed, float damage, Vector3 firstPoint, Vector3 secondPoint) : base(type)
    {
        this.owner = owner;
        this.speed = speed;
        this.damage = damage;
        this.firstPoint = firstPoint;
        this.secondPoint = secondPoint;
    }
}
