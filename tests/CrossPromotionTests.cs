/*
 * Starts the cross-promotion panel against a seeded Parse server and checks what it downloads,
 * shows and saves, and how it behaves when offline. Each start resets the stub host, which
 * destroys the scene and drops unsaved PlayerPrefs, so only saved state carries over, as it would
 * between app launches. The server URL comes from the PARSE_SERVER_URL environment variable, and
 * pointing it at an unreachable URL simulates having no connection.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using UnityEngine;
using Xunit;

// Runs against the seeded Parse server that server/start brings up.
public class CrossPromotionTests : SceneTest
{
    /// <summary>
    /// A URL that no request is expected to reach, used to start the panel as if offline.
    /// </summary>
    const string OutOfReach = "http://localhost:9/parse";

    // A new start of the panel.
    CrossPromotionController StartPanel(string serverUrl = null)
    {
        // Reset first, so the panel's state comes only from what was saved; a null URL removes the
        // variable.
        Host.Reset();
        Environment.SetEnvironmentVariable("PARSE_SERVER_URL", serverUrl);
        scene.BuildCrossPromotion();
        scene.WaitForCrossPromotion();
        return scene.CrossPromotion;
    }

    static int[] Widths(CrossPromotionController panel)
    {
        // The stub Texture2D reads the width from the PNG header, so the three widths tell which
        // downloaded image landed in which slot.
        return new[] { panel.iconCrossPromotionTop.mainTexture.width, panel.iconCrossPromotionMid.mainTexture.width, panel.iconCrossPromotionBot.mainTexture.width };
    }

    [Fact]
    public void StartDownloadsTheShownRowsInOrderShowsAndSavesThem()
    {
        CrossPromotionController panel = StartPanel();
        Assert.True(panel.crossPromotion.enabled);
        Assert.Equal(new[] { 64, 96, 128 }, Widths(panel));
        foreach (string file in new[] { "iconTop.png", "iconMid.png", "iconBot.png" })
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, file)));

        // The reset drops unsaved PlayerPrefs, so the values below prove that the panel saved
        // them.
        Host.Reset();
        SingletonPlayerPref prefs = SingletonPlayerPref.Instance;
        Assert.Equal(new[] { "1000000001", "1000000002", "1000000003" }, new[] { prefs.UrlIconTopCrossPromotion, prefs.UrlIconMidCrossPromotion, prefs.UrlIconBotCrossPromotion });
        Assert.Equal(new[] { "Promoted Game One", "Promoted Game Two", "Promoted Game Three" }, new[] { prefs.NameIconTopCrossPromotion, prefs.NameIconMidCrossPromotion, prefs.NameIconBotCrossPromotion });
        Assert.Equal(24, prefs.CheckTimeCrossPromotion);
        // The stored fetch time must lie within the last minute.
        Assert.InRange(DateTime.UtcNow.Ticks - prefs.TimeCrossPromotion, 0, TimeSpan.TicksPerMinute);
    }

    [Fact]
    public void AnIconThatFailsToDownloadIsNeitherShownNorSaved()
    {
        using var http = new HttpClient { BaseAddress = new Uri("http://localhost:1337/parse/classes/CrossAndroid/") };
        http.DefaultRequestHeaders.Add("X-Parse-Application-Id", "YOUR_PARSE_APPLICATION_ID_1");
        http.DefaultRequestHeaders.Add("X-Parse-Master-Key", "local-master-key");
        // Reads the row with order 3, the one shown in the bottom slot, through the Parse REST
        // API.
        JsonElement row = JsonDocument.Parse(http.GetStringAsync("?where={\"order\":3}").Result).RootElement.GetProperty("results")[0];
        Action<string> setIcon = name => http.PutAsync(row.GetProperty("objectId").GetString(), new StringContent("{\"icon\":{\"__type\":\"File\",\"name\":\"" + name + "\"}}", Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
        // Points the row's icon at a file the server doesn't have; the finally block puts the
        // original name back, so later tests see the seeded data.
        setIcon("missing.png");
        try
        {
            // One icon that fails to download keeps the whole panel hidden.
            Assert.False(StartPanel().crossPromotion.enabled);
            Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "iconBot.png")));
        }
        finally
        {
            setIcon(row.GetProperty("icon").GetProperty("name").GetString());
        }
    }

    [Fact]
    public void ALaterStartShowsTheSavedIconsWithoutTheServerUntilTheIntervalPasses()
    {
        // Offline with nothing saved, the panel stays hidden.
        Assert.False(StartPanel(OutOfReach).crossPromotion.enabled);
        // An online start saves the icons and the fetch time.
        StartPanel();

        // Offline again, within the 24-hour interval, the panel shows the saved icons.
        CrossPromotionController panel = StartPanel(OutOfReach);
        Assert.True(panel.crossPromotion.enabled);
        Assert.Equal(new[] { 64, 96, 128 }, Widths(panel));

        // Backdated 25 hours and saved, so it survives the reset. A refresh is now due, and with
        // the server out of reach the panel stays hidden.
        SingletonPlayerPref.Instance.TimeCrossPromotion = DateTime.UtcNow.AddHours(-25).Ticks;
        SingletonPlayerPref.Instance.Save();
        Assert.False(StartPanel(OutOfReach).crossPromotion.enabled);
    }

    [Fact]
    public void TappingAnIconOpensItsStorePageAndClosingTheViewTurnsTheButtonsOnOnce()
    {
        CrossPromotionController panel = StartPanel();
        UIButton[] buttons = { panel.iconCrossPromotionTop.GetComponent<UIButton>(), panel.iconCrossPromotionMid.GetComponent<UIButton>(), panel.iconCrossPromotionBot.GetComponent<UIButton>() };
        // Cleared so that the list holds only these taps.
        LabCave.Bridge.ViewedProducts.Clear();
        // After one tap all three buttons are off; the other two taps call their handlers
        // directly, and those handlers still record their products.
        panel.OnClickCrossPromotionTop();
        Assert.All(buttons, b => Assert.False(b.enabled));
        panel.OnClickCrossPromotionMid();
        panel.OnClickCrossPromotionBot();
        Assert.Equal(new[] { "1000000001", "1000000002", "1000000003" }, LabCave.Bridge.ViewedProducts);

        // Invoking the dismissal callback turns the buttons back on and clears the callback, so a
        // second dismissal has nothing to call.
        LabCave.Bridge.OnProductViewDismissed();
        Assert.All(buttons, b => Assert.True(b.enabled));
        Assert.Null(LabCave.Bridge.OnProductViewDismissed);
    }

    [Fact]
    public void ARefreshIsDueOnlyWhenMoreHoursThanTheIntervalHavePassed()
    {
        // Made outside any scene; no step runs, so Start never does.
        CrossPromotionController panel = new GameObject().AddComponent<CrossPromotionController>();
        SingletonPlayerPref.Instance.CheckTimeCrossPromotion = 24;
        // Just past and just short of 24 hours bracket the boundary; a time in the future is never
        // due.
        Assert.True(panel.ValidTimeCrossPromotion(DateTime.UtcNow.AddHours(-24.01).Ticks));
        Assert.False(panel.ValidTimeCrossPromotion(DateTime.UtcNow.AddHours(-23.99).Ticks));
        Assert.False(panel.ValidTimeCrossPromotion(DateTime.UtcNow.AddHours(1).Ticks));
    }
}
