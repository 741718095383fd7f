/*
 * Drives game components through the stub player loop, where each fixed step is 0.02 s of game
 * time. Each test builds part of the scene with the shared scene helper and advances it a number
 * of steps. It then checks renderers, buttons, camera cull distances, rigidbodies or the URLs that
 * the social buttons open.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class ComponentTests : SceneTest
{
    /// <summary>
    /// Sets each private link field to its own name, so the strings that Taps returns show which
    /// field each button used.
    /// </summary>
    static void SetLinks(SocialButtonsManager social)
    {
        foreach (string field in new[] { "facebookURI", "facebookWeb", "twitterURI", "twitterWeb", "googlePlusURI", "googlePlusWeb" })
            typeof(SocialButtonsManager).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(social, field);
    }

    /// <summary>
    /// Clears the recorded URLs first, so the result holds only these three taps, in Facebook,
    /// Twitter, Google order.
    /// </summary>
    static string[] Taps(SocialButtonsManager social)
    {
        AlleTro.Bridge.OpenedUrls.Clear();
        social.OnClickFacebookButton();
        social.OnClickTwitterButton();
        social.OnClickGoogleButton();
        return AlleTro.Bridge.OpenedUrls.ToArray();
    }

    [Fact]
    public void SocialButtonsAskThePhoneOnceAndOpenTheAppLinkOnlyWhenTheAppIsInstalled()
    {
        AlleTro.Bridge.InstalledPackages.UnionWith(new[] { "com.facebook.katana", "com.example.other" });
        scene.BuildSocial();
        // One step, so the component's Start has run before the links are set and the buttons
        // tapped.
        Steps(1);
        SetLinks(scene.Social);
        // Only the Facebook app is in the installed set, so Facebook opens its app link and the
        // other two open their web links.
        Assert.Equal(new[] { "facebookURI", "twitterWeb", "googlePlusWeb" }, Taps(scene.Social));
        AlleTro.Bridge.CheckIsPackageInstalled("com.example.other");
        Assert.Equal(new[] { "facebookURI", "twitterWeb", "googlePlusWeb" }, Taps(scene.Social));

        UnityEngine.Object.Destroy(scene.Social.gameObject);
        AlleTro.Bridge.InstalledPackages.Clear();
        AlleTro.Bridge.CheckIsPackageInstalled("com.facebook.katana");
        scene.BuildSocial();
        Steps(1);
        SetLinks(scene.Social);
        // The installed set is now empty, yet Facebook still opens the app link, so the answer
        // from the earlier check is reused rather than asked again.
        Assert.Equal(new[] { "facebookURI", "twitterWeb", "googlePlusWeb" }, Taps(scene.Social));
    }

    [Fact]
    public void BlinkTurnsEveryRendererOffAndOnUntilBlinkTimeIsZero()
    {
        scene.BuildComponents();
        Renderer[] renderers = scene.Blink.GetComponentsInChildren<Renderer>();
        Assert.Equal(2, renderers.Length);
        // 20 steps is 0.4 s of game time; with the 10 and 25 steps below, the later checks fall at
        // 0.6 s and 1.1 s.
        Steps(20);
        Assert.All(renderers, r => Assert.False(r.enabled));
        Steps(10);
        Assert.All(renderers, r => Assert.True(r.enabled));
        Steps(25);
        Assert.All(renderers, r => Assert.False(r.enabled));
        scene.Blink.blinkTime = 0;
        // With blinkTime at 0 the blinking stops, and the renderers must end up on.
        Steps(100);
        Assert.All(renderers, r => Assert.True(r.enabled));
    }

    [Fact]
    public void CameraCullDistancesGoToEveryLayerOfEachMaskAndTheLaterOfTwoOverlappingEntriesWins()
    {
        // Debug.Log writes to the console in the stubs, so swapping Console.Out captures the
        // warning. The console is put back before the asserts, so a failing assert still reports
        // normally.
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        scene.BuildComponents();
        Steps(1);
        Console.SetOut(console);
        float[] distances = scene.Camera.layerCullDistances;
        // Only layers 0, 1 and 8 get a distance; the other 29 of the 32 layers stay at 0.
        Assert.Equal(new[] { 100f, 50f, 50f }, new[] { distances[0], distances[1], distances[8] });
        Assert.Equal(29, distances.Count(d => d == 0));
        Assert.Contains("redundant distances", log.ToString());

        // A config added to a camera that already has distances must leave all 32 values as they
        // were.
        GameObject bare = new GameObject("Bare camera");
        Camera camera = bare.AddComponent<Camera>();
        camera.layerCullDistances = Enumerable.Repeat(7f, 32).ToArray();
        bare.AddComponent<CameraCullDistanceConfig>();
        Steps(1);
        Assert.All(camera.layerCullDistances, d => Assert.Equal(7f, d));
    }

    [Fact]
    public void EnableChildComponentsTogglesTheListedComponentsPassingOverNullAndDestroyedOnes()
    {
        scene.BuildComponents();
        // Both are looked up before Score is destroyed, since Find passes over objects that are no
        // longer alive.
        UIButton pause = GameObject.Find("Pause").GetComponent<UIButton>();
        UISprite score = GameObject.Find("Score").GetComponent<UISprite>();
        scene.Hud.ComponentsEnabled = false;
        Assert.False(pause.enabled || score.enabled);
        // The stub destroys at once, so the next call meets a destroyed entry in its list and must
        // skip it.
        UnityEngine.Object.Destroy(score.gameObject);
        scene.Hud.ComponentsEnabled = true;
        Assert.True(pause.enabled);
        Assert.True(scene.Hud.ComponentsEnabled);
    }

    [Fact]
    public void AFlyingTopObjectIsThrownOffAndResetWhollyInPlace()
    {
        scene.BuildComponents();
        Transform roof = scene.Roof.transform;
        Rigidbody body = roof.GetComponent<Rigidbody>();
        // Throws the roof from a point behind it; ten steps (0.2 s) later it must have risen above
        // y 2 with gravity on.
        scene.Roof.Destroy(new Vector3(0, 0, -20));
        Steps(10);
        Assert.True(roof.localPosition.y > 2);
        Assert.True(body.useGravity);

        // The ten steps after Reset check that the frozen body stays at its start pose instead of
        // being moved by the physics step.
        scene.Roof.Reset(RigidbodyConstraints.FreezeAll);
        Steps(10);
        Assert.Equal(new[] { 0.5f, 2f, -1f }, new[] { roof.localPosition.x, roof.localPosition.y, roof.localPosition.z });
        Assert.Equal(0, body.velocity.magnitude);
        Assert.Equal(RigidbodyConstraints.FreezeAll, body.constraints);
        Assert.False(body.useGravity);
        Assert.True(body.isKinematic);
    }
}
