using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in, the notification center and the bridges are process-wide, as in Unity.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts a new scene with its own data folder; the scene and the test's listeners go at its end.
/// </summary>
public abstract class SceneTest : IDisposable
{
    protected readonly GameScene scene = new GameScene();
    readonly string dataPath = Path.Combine(Path.GetTempPath(), "runner-test-" + Guid.NewGuid());
    readonly List<(OnNotificationDelegate, NotificationType)> listeners = new List<(OnNotificationDelegate, NotificationType)>();

    protected SceneTest()
    {
        Host.Reset();
        Application.persistentDataPath = dataPath;
    }

    protected static void Steps(int count)
    {
        for (int i = 0; i < count; i++) Host.Step();
    }

    protected static void Post(Notification note) { NotificationCenter.defaultCenter.postNotification(note); }

    protected void Listen(NotificationType type, OnNotificationDelegate listener)
    {
        NotificationCenter.defaultCenter.addListener(listener, type);
        listeners.Add((listener, type));
    }

    public void Dispose()
    {
        Host.Reset();
        foreach (var (listener, type) in listeners) NotificationCenter.defaultCenter.removeListener(listener, type);
        Environment.SetEnvironmentVariable("PARSE_SERVER_URL", null);
        if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
    }
}
