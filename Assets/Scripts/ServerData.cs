/*
 * Keeps the game's configuration and per-device preferences in one scene singleton backed by
 * static state. Awake counts the launch, records the first-install time and applies the mute
 * setting. It also starts two coroutines: one downloads the remote settings JSON until it decodes
 * a table without a maintenance flag, then sets ready and fires onReceiveSettings; the other
 * fetches invite texts. Local settings are re-read from LocalSettings on every property access,
 * while remote settings live in the static settings table. Product lookups build DorberiaProduct
 * objects from that table once and cache them statically, so they belong after ready is true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This script loads the configuration from the config file
/// </summary>
public class ServerData : MonoBehaviour
{
    /// <summary>
    /// Invoked by GetSettings once a usable settings table has arrived; a subscriber added after
    /// that moment is not called, so it should also check ready.
    /// </summary>
    public static Action onReceiveSettings;
    public static ServerData instance;
    /// <summary>
    /// Null until GetSettings decodes a response; static, so a later instance's Awake sees it
    /// already set and skips the download. During maintenance it holds the maintenance response
    /// itself.
    /// </summary>
    public static Hashtable settings = null;
    public static bool ready = false;
    public static bool isDownForMaintenance = false;

    /// <summary>
    /// Keys into the remote settings table; they are static and not readonly, and SetupConsts, run
    /// at the end of Awake, is where a subclass can reassign them.
    /// </summary>
    protected static string HINT_PACK_KEY = "HintPacksAndroid";
    protected static string LEVEL_PACKS_PRODUCT_KEY = "LevelPacksAndroid";
    protected static string SPECIAL_SALE_KEY = "SaleAndroid";
    protected static string PROMO_KEY = "PromoAndroid";
    protected static string FIRST_INSTALL_DATA_KEY = "FirstInstallAndroid";
    protected static string NO_ADS_PRODUCT_KEY = "RemoveAdsAndroid";

    /// <summary>
    /// Static caches filled by the Get...ForSale methods; nothing in this class clears them, so a
    /// later settings download is not reflected.
    /// </summary>
    static Dictionary<string,DorberiaProduct> levelPacksForSale;
    static DorberiaProduct[] hintPacksForSale;
    static Dictionary<string, Hashtable> salePacks;
    static DorberiaProduct noAdsProduct;

    /// <summary>
    /// The first read stores a random 64-bit number as a decimal string under deviceIdentifier;
    /// every later read returns that stored string.
    /// </summary>
    public string uniqueDeviceIdentifier
    {
        get
        {
            if (!Prefs.HasKey("deviceIdentifier"))
            {
                System.Random rnd = new System.Random();
                Int64 n = RandomExt.NextInt64(rnd);
                Prefs.SetString("deviceIdentifier", n.ToString());
            }
            return Prefs.GetString("deviceIdentifier");
        }
    }
    public Hashtable localSettings
    {
        get
        { return LocalSettings.GetSettings(); }
    }

    public string crossPromoteURL
    {
        get { return localSettings["CrossPromoteURL"].ToString(); }
    }//specified in LocalSettings

    Hashtable facebookSettings
    {
        get { return (Hashtable)localSettings["Facebook"]; }
    }

    public string FACEBOOK_APP_ID
    {
        get { return facebookSettings["AppId"].ToString(); }
    }

    public string FACEBOOK_APP_SECRET
    {
        get { return facebookSettings["Secret"].ToString(); }
    }

    public string FACEBOOK_REDIRECT_URL
    {
        get { return facebookSettings["RedirectURL"].ToString(); }
    }

    /// <summary>
    /// Defaults to 10 when the local settings lack HintsAtStart; otherwise the value goes through
    /// UVUtil.ToLong and is narrowed to int.
    /// </summary>
    public int HINTS_AT_START
    {
        get {
            if (!localSettings.ContainsKey("HintsAtStart"))
                return 10;
            return (int)UVUtil.ToLong(localSettings["HintsAtStart"]);
        }
    }

    public Hashtable metricsSettings
    {
        get { return (Hashtable)localSettings["Metrics"]; }
    }

    public string IN_APP_BILLING_PUBLIC_KEY
    {
        get { return localSettings["IABKey"].ToString(); }
    }

    public string supportEmail
    {
        get { return localSettings["SupportEmail"].ToString(); }
    }

    public string bundleId
    {
        get { return localSettings["BundleId"].ToString(); }
    }

    public string version
    {
        get { return localSettings["Version"].ToString(); }
    }

    public GameType gameType
    {
        // Enum.Parse throws if the stored text matches no GameType name.
        get { return (GameType)Enum.Parse(typeof(GameType), localSettings["GameType"].ToString()); }
    }

    public string settingsURL
    {
        get { return localSettings["SettingsURL"].ToString(); }
    }

    public static string inviteTextsURL
    {
        get { return LocalSettings.GetSettings()["InviteTextsURL"].ToString(); }
    }

    string ALL_PACKS_KEY
    {
        get { return LocalSettings.GetSettings()["AllPacksKeyAndroid"].ToString(); }
    }

    public static string audioMood
    {
        get { return Prefs.GetString("AudioMood", "MAJOR"); }
        set { Prefs.SetString("AudioMood", value); }
    }

    public int launchCount
    {
        get { return Prefs.GetInt("LaunchCount", 0); }
        set { Prefs.SetInt("LaunchCount", value); }
    }

    /// <summary>
    /// Stored as a DateTime tick count in text form; the getter writes the current time when the
    /// key is missing, so the first read fixes the date.
    /// </summary>
    public DateTime firstInstall
    {
        get { 
            if (!Prefs.HasKey("FirstInstall")) {
                Prefs.SetString("FirstInstall", DateTime.Now.Ticks.ToString());
            }
            // The "0" default is never used here, because the key was written just above if it was
            // absent.
            return new DateTime(long.Parse(Prefs.GetString("FirstInstall","0")));
        }
        set { Prefs.SetString("FirstInstall", value.Ticks.ToString()); }
    }

    public ArrayList promoData
    {
        get
        {
            if (settings == null) return null;
            if (!settings.ContainsKey(PROMO_KEY)) { return null; }
            return settings[PROMO_KEY] as ArrayList;
        }
    }

    public static readonly bool debugLog = false;

    public string itemRemoveAdsPath = null;

    public static bool allPacksUnlocked;

    /// <summary>
    /// Returns null with an error log if no ServerData has run Awake yet.
    /// </summary>
    public static ServerData GetInstance()
    {
        if (instance == null)
        {
            Debug.LogError("Server Data not active");
            return null;
        }
        return instance;
    }

    /// <summary>
    /// A second instance only logs an error; it still becomes instance and counts another launch.
    /// </summary>
    void Awake()
    {
        if (instance != null)
        {
            Debug.LogError("Server Data should be a singleton");
        }

        // The setter writes straight to Prefs, so each Awake adds exactly one, e.g. 4 becomes 5.
        launchCount++;
        if (debugLog) Debug.Log ("Launch Count: "+launchCount);

        instance = this;
        // Settings are fetched only if no earlier instance loaded them, but invite texts are
        // fetched on every Awake.
        if (settings == null)
        {
            StartCoroutine(GetSettings());
        }
        StartCoroutine(GetInviteTexts());
        if (allPacksUnlocked)
        {
            Debug.LogWarning("ALL PACKS UNLOCKED!");
        }

        // Records the first launch even if nothing reads firstInstall.
        if (!Prefs.HasKey("FirstInstall"))
            firstInstall = DateTime.Now;

        UpdateMute();

        SetupConsts();
    }

    protected virtual void SetupConsts()
    {

    }

    /// <summary>
    /// Any stored UnlimitedHints value returns 10000; otherwise the stored count, or HINTS_AT_START
    /// on a fresh install (10 when local settings omit it).
    /// </summary>
    public int GetHints()
    {
        if (Prefs.HasKey("UnlimitedHints"))
        {
            return 10000;
        }
        return Prefs.GetInt("Hints", HINTS_AT_START);
    }

    public void SetHints(int num)
    {
        Prefs.SetInt("Hints", num);
    }

    public void SetHintsUnlimited()
    {
        Prefs.SetInt("UnlimitedHints", 1);
    }

    /// <summary>
    /// Reads settings directly, so it needs ready to be true; a value of 0 still logs "Turbo On"
    /// but returns false.
    /// </summary>
    public bool AppTurboActive()
    {
        if (settings.ContainsKey("AppTurbo"))
        {
            Debug.Log ("Turbo On");
            return UVUtil.ToLong(settings["AppTurbo"]) > 0;
        }

        return false;
    }

    /// <summary>
    /// Builds the array in list order. When the key is absent it returns null and leaves the cache
    /// empty, so a later call tries again. Each list item is cast to Hashtable by the foreach.
    /// </summary>
    public DorberiaProduct[] GetHintPacksForSale()
    {
        if (hintPacksForSale != null)
        { //Cached
            return hintPacksForSale;
        }

        if (settings.ContainsKey(HINT_PACK_KEY))
        {
            ArrayList list = (ArrayList)settings[HINT_PACK_KEY];
            hintPacksForSale = new DorberiaProduct[list.Count];

            int num = 0;
            foreach (Hashtable packht in list)
            {
                DorberiaProduct packProduct = new DorberiaProduct(packht);
                hintPacksForSale[num++] = packProduct;
            }

            if (debugLog) Debug.Log(hintPacksForSale.Length + " Hint Packs found");

            return hintPacksForSale;
        }
        else
        {
            if (debugLog) Debug.LogWarning("NO Hint Packs found");
            return null;
        }
    }

    /// <summary>
    /// Merges level packs and special-sale items into one dictionary keyed by product identifier;
    /// an identifier present in both lists makes Dictionary.Add throw. The dictionary is cached
    /// before it is filled, so a first call that finds nothing returns null while later calls
    /// return the same empty dictionary.
    /// </summary>
    public Dictionary<string, DorberiaProduct> GetLevelPacksForSale()
    {
        if (debugLog) Debug.Log ("GetLevelPacksForSale");
        if (levelPacksForSale != null)
        { //Cached
            return levelPacksForSale;
        }

        if (settings == null)
        {
            Debug.Log ("Null settings");
            return null;
        }

        levelPacksForSale = new Dictionary<string, DorberiaProduct>();

        if (settings.ContainsKey(LEVEL_PACKS_PRODUCT_KEY))
        {
            ArrayList list = (ArrayList)settings[LEVEL_PACKS_PRODUCT_KEY];

            foreach (Hashtable packht in list)
            {
                DorberiaProduct packProduct = new DorberiaProduct (packht);
                levelPacksForSale.Add(packProduct.getProductIdentifier(), packProduct);
                if (debugLog) Debug.Log(packProduct.getProductIdentifier());
            }
            if (debugLog) Debug.Log(levelPacksForSale.Count + " Level Packs found");
        }
        if (settings.ContainsKey(SPECIAL_SALE_KEY))
        {
            ArrayList list = (ArrayList)settings[SPECIAL_SALE_KEY];

            foreach (Hashtable packht in list)
            {
                DorberiaProduct packProduct = new DorberiaProduct (packht);
                levelPacksForSale.Add(packProduct.getProductIdentifier(), packProduct);
                if (debugLog) Debug.Log(packProduct.getProductIdentifier());
            }
            if (debugLog) Debug.Log(levelPacksForSale.Count + " Level Packs found");
        }
        
        if (levelPacksForSale.Count > 0) {
            return levelPacksForSale;
        }
        else
        {
            return null;
        }
    }    

    /// <summary>
    /// Keys the raw sale tables by their "id" entry; a repeated id throws from Add. With no sale
    /// key it returns null and caches nothing.
    /// </summary>
    public Dictionary<string, Hashtable> GetSalePacks()
    {
        if (salePacks != null)
        { //Cached
            return salePacks;
        }
        
        if (settings == null)
        {
            Debug.Log ("Null settings");
            return null;
        }

        if (settings.ContainsKey(SPECIAL_SALE_KEY))
        {
            ArrayList list = (ArrayList)settings[SPECIAL_SALE_KEY];
            salePacks = new Dictionary<string, Hashtable>();

            foreach (Hashtable packht in list)
            {
                salePacks.Add(packht["id"].ToString(), packht);
            }

            if (debugLog) Debug.Log(salePacks.Count + " Special Sale Items found");

            return salePacks;
        }

        return null;
    }
    
    /// <summary>
    /// Only the first entry of the list is used and cached; an empty list or missing key returns
    /// null.
    /// </summary>
    public DorberiaProduct GetNoAdsForSale()
    {
        if (noAdsProduct != null)
        { //Cached
            return noAdsProduct;
        }
        
        if (settings == null)
        {
            Debug.Log ("Null settings");
            return null;
        }
        
        if (settings.ContainsKey(NO_ADS_PRODUCT_KEY))
        {
            ArrayList list = (ArrayList)settings[NO_ADS_PRODUCT_KEY];

            foreach (Hashtable packht in list)
            {
                DorberiaProduct packProduct = new DorberiaProduct (packht);
                if (debugLog) Debug.Log(packProduct.getProductIdentifier());
                noAdsProduct = packProduct;
                return noAdsProduct;
            }
        }
        return null;
    }

    /// <summary>
    /// Looks up the product whose identifier is the local AllPacksKeyAndroid value inside the
    /// merged level-pack and sale dictionary.
    /// </summary>
    public DorberiaProduct GetAllPacksProduct()
    {
        Dictionary<string, DorberiaProduct> allProducts = GetLevelPacksForSale();

        if (allProducts!=null && allProducts.ContainsKey (ALL_PACKS_KEY)) {
            return allProducts[ALL_PACKS_KEY];
        }

        return null;
    }
    
    /// <summary>
    /// Loops until a usable response arrives. While offline it yields one frame at a time. A
    /// network error or a body that does not decode retries after one second, and a maintenance
    /// response sets isDownForMaintenance and retries after sixty seconds.
    /// </summary>
    IEnumerator GetSettings()
    {
        while (true) {
            while (Application.internetReachability == NetworkReachability.NotReachable)
            {
                yield return true;
            }
            if (debugLog) Debug.Log (Time.time + "Getting settings file " + settingsURL + "       attempt : " + settingsRequests );
            // Each request bumps settingsRequests. A run that sees it moved past its own serial knows another run
            // on this object has started since, and stops.
            int serial = ++settingsRequests;
            WWW www = new WWW(settingsURL);
            yield return www;
            
            if (!string.IsNullOrEmpty(www.error))
            {
                if (debugLog) Debug.Log (Time.time + " Error getting settings file " + www.error);
                yield return new WaitForSeconds(1);
                continue;
            }
            
            if (debugLog) Debug.Log(www.text);
            settings = (Hashtable)MiniJSON.jsonDecode(www.text);
            
            if (settings == null)
            {
                if (debugLog) Debug.Log ("Error getting settings");
                yield return new WaitForSeconds(1);
                continue;
            }

            if (settings.ContainsKey("DownForMaintenance")) {
                isDownForMaintenance = true;
                yield return new WaitForSeconds(60);
                if (settingsRequests != serial) yield break;
                continue;
            } else {
                isDownForMaintenance = false;
                // The only place ready is set; it stays false through errors and maintenance.
                ready = true;
                if (debugLog) Debug.Log("Settings loaded");
                
                if (onReceiveSettings != null)
                    onReceiveSettings.Invoke ();

                yield break;
            }
        }

    }

    /// <summary>
    /// Per-instance counter read by GetSettings; starts at 0, so the first request gets serial 1.
    /// </summary>
    int settingsRequests = 0;

    public bool IsColorBlind()
    {
        return Prefs.GetInt("ColorBlind", 0) == 1;
    }

    public void SetColorBlind( bool colorBlind )
    {
        Prefs.SetInt("ColorBlind", colorBlind ? 1 : 0);
    }

    public bool IsMute()
    {
        return (Prefs.GetInt("Mute", 0) == 1);
    }
    
    public void SetMute(bool mute)
    {
        Prefs.SetInt("Mute", mute ? 1 : 0);
        UpdateMute();
    }
    
    /// <summary>
    /// Both pauses the listener and zeroes its volume, and is re-run on SetMute and on application
    /// pause and resume so the stored choice is reapplied.
    /// </summary>
    void UpdateMute()
    {
        AudioListener.pause = IsMute();
        AudioListener.volume = IsMute() ? 0 : 1;
    }

    /// <summary>
    /// Falls back to 5 minutes when settings are not loaded or lack AdMinAndroid.
    /// </summary>
    public float GetAdMinutes()
    {
        if (settings == null) return 5f;
        if (!settings.ContainsKey("AdMinAndroid")) { return 5f;}
        return (float) UVUtil.ToDouble(settings["AdMinAndroid"]);
    }

    /// <summary>
    /// Only the presence of P1UL matters; its value is ignored. Like GetPack2Unlock, it needs
    /// settings loaded.
    /// </summary>
    public bool GetPack1Unlock()
    {
        if (!settings.ContainsKey("P1UL")) { return false;}
        return true;
    }

    public bool GetPack2Unlock()
    {
        if (!settings.ContainsKey("P2UL")) { return false;}
        return true;
    }

    public static bool MetricsOff()
    {
        return false;
    }

	/// <summary>
	/// Reads the same PromoAndroid entry as promoData but returns its string form; null when
	/// settings or the key are missing.
	/// </summary>
	public string getPromo(){
		if (settings == null) return null;
		string key = "PromoAndroid";
		if (!settings.ContainsKey(key)){return null;}

		return settings[key].ToString();
	}

	public string getPromoCode(){
		if (settings == null) return null;
		string key = "PromoCodeAndroid";
		if (!settings.ContainsKey(key)){return null;}
		
		return settings[key].ToString();
	}


    /// <summary>
    /// Defaults to true when settings are missing or lack the key; otherwise true only for the
    /// value 1, so 0 or 2 gives false.
    /// </summary>
    public bool shouldShowAppGratisAds(){
        if (settings == null) return true;
        string key = "AppGratisAds";
        if (!settings.ContainsKey(key)){return true;}
        if (debugLog) Debug.Log ("settings[key] "+settings[key]);
        
        return UVUtil.ToLong(settings[key]) == 1;
    }

    public static bool testInApp = false;

	void OnApplicationPause (bool pauseStatus)
    {
        UpdateMute();
    }

    /// <summary>
    /// When no text is held, it loads the bundled Resources asset Texts/inviteTexts; a downloaded
    /// text replaces it through the private setter, and an empty download makes the next read fall
    /// back to the bundled asset again.
    /// </summary>
    public string inviteJSON {
        get { 
            if (string.IsNullOrEmpty(_inviteJSON)) {
                TextAsset jsonTextAsset = (TextAsset)Resources.Load("Texts/inviteTexts");
                _inviteJSON = jsonTextAsset.text;
            }

            return _inviteJSON; 
        }
        private set {_inviteJSON = value;}
    }


    string _inviteJSON;

    /// <summary>
    /// Makes at most ten requests. Waiting offline happens inside one attempt and does not use up
    /// another. After ten failures the coroutine ends and the bundled text stays in use.
    /// </summary>
    private IEnumerator GetInviteTexts()
    {
        int getInvitesAttempts = 0;
        while (getInvitesAttempts++ < 10) {
            while (Application.internetReachability == NetworkReachability.NotReachable)
            {
                yield return true;
            }
            if (debugLog) Debug.Log (Time.time + "Getting invite texts file " + inviteTextsURL + "       attempt : " + getInvitesAttempts );
            
            WWW www = new WWW(inviteTextsURL);
            yield return www;
            
            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.Log (Time.time + " Error getting invite texts file " + www.error);
                yield return new WaitForSeconds(1);
                continue;
            }
            
            inviteJSON = www.text;
            if (debugLog) Debug.Log ("Received invite JSON : "+inviteJSON);
            if (string.IsNullOrEmpty(inviteJSON))
            {
                Debug.Log ("Error getting inviteJSON");
            }            
            yield break;
        }
    }

    /// <summary>
    /// Returns the AndroidPost table from the remote settings, or null before settings load or when
    /// the key is absent.
    /// </summary>
    public Hashtable GetFBPostHT(){
        string key = "AndroidPost";
        if (settings == null) return null;
        if (!settings.ContainsKey(key)){return null;}
        
        return (Hashtable)settings[key];
    }

    /// <summary>
    /// Indexes settings directly, so it needs ready to be true; it returns null when the key is
    /// absent.
    /// </summary>
    public Hashtable firstInstallData {
        get {
            if (!settings.ContainsKey (FIRST_INSTALL_DATA_KEY)) {
                return null;
            }
            
            return (Hashtable)settings[FIRST_INSTALL_DATA_KEY];
        }
    }
}
