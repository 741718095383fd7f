/*
 * Shows a three-slot cross-promotion panel whose icons, store IDs and titles come either from a
 * Parse query or from PNG files cached under the persistent data path. Start hides the panel,
 * picks Parse credentials and a fallback set for the current account, initializes the Parse client
 * and launches the DownloadCrossPromotion coroutine. That coroutine fetches fresh rows when any
 * cached icon is missing or the refresh interval has passed; otherwise it reloads the cached
 * files. The saved store IDs, titles, timestamp and interval live in the SingletonPlayerPref
 * instance, which the click handlers read. Each click opens the store, disables the three buttons
 * and re-enables them when the product view is dismissed.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Parse;
using System.IO;
using System.Threading.Tasks;

public class CrossPromotionController : MonoBehaviour
{


    public UISprite crossPromotion;
    public UITexture iconCrossPromotionTop;
    public UITexture iconCrossPromotionMid;
    public UITexture iconCrossPromotionBot;

    public Texture2D[] dummyIconsLabcave;
    public Texture2D[] dummyIconsWellanor;
    public Texture2D[] dummyIconsDradaRel;
    public Texture2D[] dummyIconsJalviTra;
    /// <summary>
    /// Fallback icons, store IDs and titles for the current account, filled by Start from the
    /// matching serialized arrays; each holds three slots in top, middle, bottom order.
    /// </summary>
    Texture2D[] dummyIconsCrossPromotion;
    string[] dummyUrlsCrossPromotion;
    string[] dummyNamesCrossPromotion;
    /// <summary>
    /// Results of the latest download, cleared at the start of each DownloadCrossPromotion run; an
    /// icon is added only when its image decodes, so the icon list can end up shorter than the
    /// other two.
    /// </summary>
    List<Texture2D> iconsCrossPromotion = new List<Texture2D>();
    List<string> urlsCrossPromotion = new List<string>();
    List<string> namesCrossPromotion = new List<string>();


    /// <summary>
    /// Parse class queried for promotion rows; the coroutine reads show, order, url, title, time
    /// and icon from each row.
    /// </summary>
    public const string crossParse = "CrossAndroid";

    /// <summary>
    /// When true, the click handlers and the coroutine's final else branch use the fallback arrays
    /// instead of saved data; the coroutine sets it to false before testing it.
    /// </summary>
    bool gamePendingReview = false;

	// Use this for initialization
	void Start () {

        // Clears the three textures and hides the panel, so nothing is shown until the coroutine
        // decides what to display.
        HideCrossPromotion();

        dummyIconsCrossPromotion = new Texture2D[3];
        dummyUrlsCrossPromotion = new string[3];
        dummyNamesCrossPromotion = new string[3];

        Debug.Log(Application.persistentDataPath);

        GameObject go = new GameObject();
        ParseInitializeBehaviour parseInitialized = go.AddComponent<ParseInitializeBehaviour>();
        // Each account branch sets its own Parse credentials and fallback data; an account
        // matching none of them leaves the fallback slots null and no credentials assigned here.
        if (AppEventHandler.account == AppEventHandler.Account.Labcave)
        {
            parseInitialized.applicationID = "YOUR_PARSE_APPLICATION_ID_1";
            parseInitialized.dotnetKey = "YOUR_PARSE_DOTNET_KEY_1";
            dummyUrlsCrossPromotion[0] = "990922650";
            dummyUrlsCrossPromotion[1] = "996986893";
            dummyUrlsCrossPromotion[2] = "932381063";

            dummyNamesCrossPromotion[0] = "Cartoon Monkey Runner";
            dummyNamesCrossPromotion[1] = "Cartoon Panda Run";
            dummyNamesCrossPromotion[2] = "Robber Race Escape";

            dummyIconsCrossPromotion[0] = dummyIconsLabcave[0];
            dummyIconsCrossPromotion[1] = dummyIconsLabcave[1];
            dummyIconsCrossPromotion[2] = dummyIconsLabcave[2];
        }
        else if (AppEventHandler.account == AppEventHandler.Account.Wellanor)
        {
            parseInitialized.applicationID = "YOUR_PARSE_APPLICATION_ID_2";
            parseInitialized.dotnetKey = "YOUR_PARSE_DOTNET_KEY_2";
            dummyUrlsCrossPromotion[0] = "979863138";
            dummyUrlsCrossPromotion[1] = "990200785";
            dummyUrlsCrossPromotion[2] = "987824614";

            dummyNamesCrossPromotion[0] = "Horse Trail Riding";
            dummyNamesCrossPromotion[1] = "MC Airplane Racing";
            dummyNamesCrossPromotion[2] = "Safari Run Free";

            dummyIconsCrossPromotion[0] = dummyIconsWellanor[0];
            dummyIconsCrossPromotion[1] = dummyIconsWellanor[1];
            dummyIconsCrossPromotion[2] = dummyIconsWellanor[2];
        }
        else if (AppEventHandler.account == AppEventHandler.Account.DradaRel)
        {
            parseInitialized.applicationID = "YOUR_PARSE_APPLICATION_ID_3";
            parseInitialized.dotnetKey = "YOUR_PARSE_DOTNET_KEY_3";

            dummyUrlsCrossPromotion[0] = "985688432";
            dummyUrlsCrossPromotion[1] = "983171439";
            dummyUrlsCrossPromotion[2] = "988798593";

            dummyNamesCrossPromotion[0] = "Mine Passengers";
            dummyNamesCrossPromotion[1] = "OMG Horse Races";
            dummyNamesCrossPromotion[2] = "WW2 Shooting";

            dummyIconsCrossPromotion[0] = dummyIconsDradaRel[0];
            dummyIconsCrossPromotion[1] = dummyIconsDradaRel[1];
            dummyIconsCrossPromotion[2] = dummyIconsDradaRel[2];
        }
        else if (AppEventHandler.account == AppEventHandler.Account.JalviTra)
        {
            parseInitialized.applicationID = "YOUR_PARSE_APPLICATION_ID_4";
            parseInitialized.dotnetKey = "YOUR_PARSE_DOTNET_KEY_4";
            dummyUrlsCrossPromotion[0] = "1064866877";
            dummyUrlsCrossPromotion[1] = "1063271987";
            dummyUrlsCrossPromotion[2] = "1057518273";

            dummyNamesCrossPromotion[0] = "Drag Racing";
            dummyNamesCrossPromotion[1] = "Air Force Wars";
            dummyNamesCrossPromotion[2] = "Wild Animal";

            dummyIconsCrossPromotion[0] = dummyIconsJalviTra[0];
            dummyIconsCrossPromotion[1] = dummyIconsJalviTra[1];
            dummyIconsCrossPromotion[2] = dummyIconsJalviTra[2];
        }
        // The client is initialized before the coroutine starts, because the coroutine builds its
        // query right away.
        ParseClient.Initialize(parseInitialized.applicationID, parseInitialized.dotnetKey);
        StartCoroutine(DownloadCrossPromotion());
    }



    IEnumerator DownloadCrossPromotion()
    {
        iconsCrossPromotion.Clear();
        urlsCrossPromotion.Clear();
        namesCrossPromotion.Clear();
        gamePendingReview = false;

        IEnumerable<ParseObject> results = null;

        if (!gamePendingReview)
        {
            // Downloads when any of the three cache files is missing or when
            // ValidTimeCrossPromotion reports that the refresh interval has passed; the icons are
            // read from disk only when all three files exist and the interval has not elapsed.
            if (!File.Exists(Path.Combine(Application.persistentDataPath, "iconTop.png")) || !File.Exists(Path.Combine(Application.persistentDataPath, "iconMid.png")) || !File.Exists(Path.Combine(Application.persistentDataPath, "iconBot.png")) || ValidTimeCrossPromotion(SingletonPlayerPref.Instance.TimeCrossPromotion))
            {
                //INTENTAMOS DESCARGAR
                var query = ParseObject.GetQuery(crossParse).WhereEqualTo("show", "yes").OrderBy("order");
                Task<IEnumerable<ParseObject>> task = query.FindAsync();
                while (!task.IsCompleted) yield return null;
                try
                {
                    results = task.Result;
                }
                catch (Exception)
                {
                }
                if (results != null)
                {

                    foreach (var result in results)
                    {
                        urlsCrossPromotion.Add(result.Get<string>("url"));
                        namesCrossPromotion.Add(result.Get<string>("title"));

                        // Each row overwrites the refresh interval in hours, so the last row
                        // returned sets it.
                        SingletonPlayerPref.Instance.CheckTimeCrossPromotion = result.Get<float>("time");

                        ParseFile image = result.Get<ParseFile>("icon");
                        // The icon is fetched from the Parse file's URL, and the coroutine resumes
                        // once that request finishes.
                        WWW webResource = new WWW(image.Url.ToString());
                        yield return webResource;

                        // Icons that fail to download or are no image are skipped, so the count
                        // can fall below the number of rows.
                        Texture2D icon = new Texture2D(2, 2);
                        if (webResource.error == null && icon.LoadImage(webResource.bytes))
                        {
                            iconsCrossPromotion.Add(icon);
                        }
                        webResource.Dispose();
                    }

                    // Only exactly three decoded icons are shown and cached; with any other count
                    // the panel stays hidden and nothing is saved.
                    if (iconsCrossPromotion.Count == 3)
                    {
                        iconCrossPromotionTop.mainTexture = iconsCrossPromotion[0];
                        iconCrossPromotionMid.mainTexture = iconsCrossPromotion[1];
                        iconCrossPromotionBot.mainTexture = iconsCrossPromotion[2];
                        ShowCrossPromotion();

                        SaveTextureInDisk(iconsCrossPromotion[0], 0);
                        SaveTextureInDisk(iconsCrossPromotion[1], 1);
                        SaveTextureInDisk(iconsCrossPromotion[2], 2);

                        SingletonPlayerPref.Instance.UrlIconTopCrossPromotion = urlsCrossPromotion[0];
                        SingletonPlayerPref.Instance.UrlIconMidCrossPromotion = urlsCrossPromotion[1];
                        SingletonPlayerPref.Instance.UrlIconBotCrossPromotion = urlsCrossPromotion[2];

                        SingletonPlayerPref.Instance.NameIconTopCrossPromotion = namesCrossPromotion[0];
                        SingletonPlayerPref.Instance.NameIconMidCrossPromotion = namesCrossPromotion[1];
                        SingletonPlayerPref.Instance.NameIconBotCrossPromotion = namesCrossPromotion[2];


                        // Stamping the download time in UTC ticks restarts the interval that
                        // ValidTimeCrossPromotion measures; Save then persists all of these
                        // values.
                        SingletonPlayerPref.Instance.TimeCrossPromotion = DateTime.UtcNow.Ticks;

                        SingletonPlayerPref.Instance.Save();
                    }
                }
            }
            else 
            {
                // CARGAMOS LOS ICONOS DESDE DISCO
                iconCrossPromotionTop.mainTexture = ReadTextureFromDisk(0);
                iconCrossPromotionMid.mainTexture = ReadTextureFromDisk(1);
                iconCrossPromotionBot.mainTexture = ReadTextureFromDisk(2);

                ShowCrossPromotion();
            }
        }
        else
        {
            //CONTENIDO DUMMY
            iconCrossPromotionTop.mainTexture = dummyIconsCrossPromotion[0];
            iconCrossPromotionMid.mainTexture = dummyIconsCrossPromotion[1];
            iconCrossPromotionBot.mainTexture = dummyIconsCrossPromotion[2];
            ShowCrossPromotion();
        }
    }

    /// <summary>
    /// Empties the icon slots and disables the sprite. ShowCrossPromotion only re-enables the
    /// sprite, so the textures must be set before it is called.
    /// </summary>
    public void HideCrossPromotion()
    {

        iconCrossPromotionTop.GetComponent<UITexture>().mainTexture = null;
        iconCrossPromotionMid.GetComponent<UITexture>().mainTexture = null;
        iconCrossPromotionBot.GetComponent<UITexture>().mainTexture = null;

        crossPromotion.enabled = false;
    }

    public void ShowCrossPromotion()
    {
        crossPromotion.enabled = true;
    }

    /// <summary>
    /// Opens the store page for the top slot's ID, taken from the fallback array or from the ID
    /// saved by the last successful download, then locks the buttons until the store view closes.
    /// </summary>
    public void OnClickCrossPromotionTop()
    {
        if (gamePendingReview)
        {
            Debug.Log("OnClickCrossPromotionTop: " + dummyUrlsCrossPromotion[0]);
            LabCave.Bridge.viewStoreProduct(dummyUrlsCrossPromotion[0]);
        }
        else
        {
            Debug.Log("OnClickCrossPromotionTop: " + SingletonPlayerPref.Instance.UrlIconTopCrossPromotion);
            LabCave.Bridge.viewStoreProduct(SingletonPlayerPref.Instance.UrlIconTopCrossPromotion);
        }

        // Desactivar el resto de nuestros botones....
        DisableAllButtons();
    }

    /// <summary>
    /// Same as the top handler, but for slot index 1 and the saved middle ID.
    /// </summary>
    public void OnClickCrossPromotionMid()
    {
        if (gamePendingReview)
        {
            Debug.Log("OnClickCrossPromotionMid: " + dummyUrlsCrossPromotion[1]);
            LabCave.Bridge.viewStoreProduct(dummyUrlsCrossPromotion[1]);
        }
        else
        {
            Debug.Log("OnClickCrossPromotionMid: " + SingletonPlayerPref.Instance.UrlIconMidCrossPromotion);
            LabCave.Bridge.viewStoreProduct(SingletonPlayerPref.Instance.UrlIconMidCrossPromotion);
        }

        // Desactivar el resto de nuestros botones....
        DisableAllButtons();
    }

    /// <summary>
    /// Same as the top handler, but for slot index 2 and the saved bottom ID.
    /// </summary>
    public void OnClickCrossPromotionBot()
    {
        if (gamePendingReview)
        {
            Debug.Log("OnClickCrossPromotionBot: " + dummyUrlsCrossPromotion[2]);
            LabCave.Bridge.viewStoreProduct(dummyUrlsCrossPromotion[2]);
        }
        else
        {
            
            Debug.Log("OnClickCrossPromotionBot: " + SingletonPlayerPref.Instance.UrlIconBotCrossPromotion);
            LabCave.Bridge.viewStoreProduct(SingletonPlayerPref.Instance.UrlIconBotCrossPromotion);
        }


        // Desactivar el resto de nuestros botones....
        DisableAllButtons();
    }

    public void OnDestroy()
    {
    }

    /// <summary>
    /// Runs when the store view closes. It unsubscribes itself first, so each subscription made in
    /// DisableAllButtons re-enables the buttons once.
    /// </summary>
    public void OnProductViewDismissed()
    {
        LabCave.Bridge.OnProductViewDismissed -= OnProductViewDismissed;

        // Reactivar los botones ...        
        iconCrossPromotionTop.GetComponent<UIButton>().enabled=true;
        iconCrossPromotionMid.GetComponent<UIButton>().enabled = true;
        iconCrossPromotionBot.GetComponent<UIButton>().enabled = true;
    }

    /// <summary>
    /// Disables all three buttons and subscribes to the dismissal event. It stays paired with
    /// OnProductViewDismissed: each click adds one handler and each dismissal removes one.
    /// </summary>
    void DisableAllButtons()
    {
        iconCrossPromotionTop.GetComponent<UIButton>().enabled = false;
        iconCrossPromotionMid.GetComponent<UIButton>().enabled = false;
        iconCrossPromotionBot.GetComponent<UIButton>().enabled = false;
        LabCave.Bridge.OnProductViewDismissed += OnProductViewDismissed;
    }

    /// <summary>
    /// Encodes the texture as PNG and writes it to the fixed file for slot 0, 1 or 2, overwriting
    /// any earlier file; any other index writes nothing.
    /// </summary>
    public void SaveTextureInDisk(Texture2D texture, int index)
    {
        
        byte[] bytes = texture.EncodeToPNG();

        if (index == 0)
        {
            File.WriteAllBytes(Path.Combine(Application.persistentDataPath, "iconTop.png"), bytes);
        }
        else if (index == 1)
        {
            File.WriteAllBytes(Path.Combine(Application.persistentDataPath, "iconMid.png"), bytes);
        }
        else if (index == 2)
        {
            File.WriteAllBytes(Path.Combine(Application.persistentDataPath, "iconBot.png"), bytes);
        }
    }


	
    /// <summary>
    /// Reads the cached PNG for slot 0, 1 or 2, and LoadImage replaces the 192x192 placeholder's
    /// size and format with the file's. Any other index returns the blank placeholder. The
    /// coroutine calls this only after checking that all three files exist.
    /// </summary>
    public Texture2D ReadTextureFromDisk(int index)
    {
        Texture2D texture = new Texture2D(192, 192, TextureFormat.RGB24, false);

        if (index == 0)
        {
            byte[] Bytes = File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "iconTop.png"));
            texture.LoadImage(Bytes);
            return texture;
        }
        else if (index == 1)
        {
            byte[] Bytes = File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "iconMid.png"));
            texture.LoadImage(Bytes);
            return texture;
        }
        else if (index == 2)
        {
            byte[] Bytes = File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "iconBot.png"));
            texture.LoadImage(Bytes);
            return texture;
        }


        return texture;
    }

   
    /// <summary>
    /// Returns true when more hours than the stored refresh interval have passed since time, which
    /// is given in UTC ticks. For example, an interval of 24 with a save 30 hours ago gives 30 &gt;
    /// 24, so true; a save 10 hours ago gives false.
    /// </summary>
    public bool ValidTimeCrossPromotion(long time)
    {
        long currentTime = DateTime.UtcNow.Ticks;
        // A tick is 100 nanoseconds, so the difference in ticks converts directly into a TimeSpan.
        TimeSpan span = new TimeSpan(currentTime - time);

        if (span.TotalHours > SingletonPlayerPref.Instance.CheckTimeCrossPromotion)
        {
            return true;
        }
        return false;
    }

}
