/*
 * Settings screen as a lazy singleton attached to the scene object "Screen_Settings". Start binds
 * whichever toggles exist to their handler methods and listens for user data. Show refreshes the
 * toggles, list rows and login labels from current state before the base Show runs. Toggle
 * handlers flip a stored setting and then redraw from it, and the login buttons subscribe to
 * manager events only for the length of one attempt.
 */
using UnityEngine;

public class SettingsMenu : Menu {

	private static SettingsMenu instance;
	private AudioSource audioSource;
	private Purchaser purchaser;
	private AudioClip clip;

	public SettingsMenu () {}

	public static SettingsMenu GetInstance(){
        if (instance == null)
        {
            instance = MakeInstance();
        }
		
		return instance;
	}

	private static SettingsMenu MakeInstance(){
		GameObject gObject = GameObject.Find("Screen_Settings");

		if(gObject == null) {
			Debug.LogError("menu not found!");
			return null;
		}

		SettingsMenu menu = gObject.AddComponent<SettingsMenu>();

		return menu;
	}

	/// <summary>
	/// Runs after Awake, so mapper is already filled; toggles missing from the layout are skipped.
	/// </summary>
	void Start () {
		if (mapper.toggleButtons.ContainsKey ("Toggle_ColorBlind")) {
			mapper.toggleButtons ["Toggle_ColorBlind"].scriptWithMethodToInvoke = this;
		}
		if (mapper.toggleButtons.ContainsKey ("Toggle_ColorBlind")) {
			mapper.toggleButtons ["Toggle_ColorBlind"].methodToInvoke = "ColorBlindToggle";
		}

		if (mapper.toggleButtons.ContainsKey ("Toggle_Audio")) {
			mapper.toggleButtons ["Toggle_Audio"].scriptWithMethodToInvoke = this;
		}
		if (mapper.toggleButtons.ContainsKey ("Toggle_Audio")) {
			mapper.toggleButtons ["Toggle_Audio"].methodToInvoke = "AudioToggle";
		}

        if (mapper.toggleButtons.ContainsKey("Toggle_Language"))
        {
            mapper.toggleButtons["Toggle_Language"].scriptWithMethodToInvoke = this;
        }
        if (mapper.toggleButtons.ContainsKey("Toggle_Language"))
        {
            mapper.toggleButtons["Toggle_Language"].methodToInvoke = "LanguageToggle";
        }

		if(mapper.toggleButtons.ContainsKey("Toggle_AudioMood")){
			mapper.toggleButtons ["Toggle_AudioMood"].scriptWithMethodToInvoke = this;
			mapper.toggleButtons["Toggle_AudioMood"].methodToInvoke = "AudioMoodToggle";
			// The toggle's own sound source is taken and cleared, so the button no longer plays it
			// itself; AudioMoodToggle plays the chosen mood's clip through it instead.
			audioSource = mapper.toggleButtons["Toggle_AudioMood"].soundToPlay;
			mapper.toggleButtons["Toggle_AudioMood"].soundToPlay = null;
		}

        // Paired with the removal in OnDestroy.
        LoginManager.onReceivedUserData += OnReceivedUserData;
	}

	void OnDestroy () {
		LoginManager.onReceivedUserData -= OnReceivedUserData;
	}

    public override void Show()
    {
		// The promo and language updates may remove rows from the scroll list before base.Show
		// positions and brings in the panel.
		UpdatePromoButton ();
		UpdateColorBlindToggle ();
		UpdateAudioToggle ();
		UpdateAudioMoodToggle ();
        UpdateFBButton();
		UpdateGPButton();
        UpdateLanguageToggle();
        base.Show();
    }

	void Button_BackClick () {
        // Hiding first removes this screen's back handler before the main menu registers its own.
        Hide();
		MainMenu.GetInstance ().Show ();
	}

    protected override void OnBack()
    {
        Button_BackClick();
    }

	void Button_RestoreClick () {
		Debug.Log ("Restore Purchases");
		// Purchaser is fetched once and reused for later restores.
		if (purchaser == null) {
			purchaser = Purchaser.GetInstance();
		}
		purchaser.RestoreTransactions ();
	}

	void Button_EmailClick () {
        if(ServerData.debugLog)
		    Debug.Log ("Button_EmailClick");
		EtceteraAndroid.showEmailComposer ("support@studio.example", "Android Move Support", string.Empty, false);
	}

	void Button_FacebookClick () {
        if(ServerData.debugLog)
		    Debug.Log ("like click");
		UVBinding.openDorberiaFBPage ();
	}

	void ColorBlindToggle () {
		ServerData.instance.SetColorBlind (!ServerData.instance.IsColorBlind ());
		UpdateColorBlindToggle ();
	}

	void UpdateColorBlindToggle () {
		if (mapper.toggleButtons.ContainsKey ("Toggle_ColorBlind")) {
			// State 0 means color-blind on and 1 off; the audio toggle uses the reverse, with
			// state 1 for muted.
			mapper.toggleButtons ["Toggle_ColorBlind"].SetState (ServerData.instance.IsColorBlind () ? 0 : 1);
		}
	}

    void AudioToggle()
    {
        ServerData.instance.SetMute(!ServerData.instance.IsMute());
        UpdateAudioToggle();
    }

    void LanguageToggle()
    {
        if (ServerData.debugLog)
        {
            Debug.Log("LanguageToggle".Colored(Colors.blue).Bold());
        }
        // The language change is applied at once; an alert then asks for a restart, and its button
        // quits the app.
        LocalizationManager.GetInstance().RemoveLanguageSelect();
        AlertPopup.GetInstance().onButton += OnLanguageButton;
        AlertPopup.GetInstance().Show("Language", "The Language settings has been changed. Please restart the game.", new string[] {
            "OK",
        });
    }

    void OnLanguageButton(string button)
    {
        if (ServerData.debugLog)
        {
            Debug.Log("Quitting".Colored(Colors.red).Bold());
        }
        Application.Quit();
    }

	void UpdateAudioToggle () {
		if (mapper.toggleButtons.ContainsKey ("Toggle_Audio")) {
			mapper.toggleButtons ["Toggle_Audio"].SetState (ServerData.instance.IsMute () ? 1 : 0);
		}
	}
    void UpdateLanguageToggle()
    {
        // Without translation support, the Translate row is removed and the toggle is left as it
        // is.
        if (!LocalizationManager.GetInstance().canTranslate)
        {
            RemoveTranslateItem();
            return;
        }
        if (mapper.toggleButtons.ContainsKey("Toggle_Language"))
        {
            // State 1 when the current language is English, otherwise 0.
            mapper.toggleButtons["Toggle_Language"].SetState(LocalizationManager.GetInstance().language == SystemLanguage.English ? 1 : 0);
        }
    }

	void AudioMoodToggle () {
		Debug.Log ("Audio Mood Toggle");
		// Any value other than MAJOR, including null, switches to MAJOR.
		ServerData.audioMood = ServerData.audioMood == "MAJOR" ? "MINOR" : "MAJOR";
        UpdateAudioMoodToggle();
		// clip was just reloaded by UpdateAudioMoodToggle, so the sound played matches the new
		// mood.
		audioSource.PlayOneShot (clip);
	}

    void UpdateAudioMoodToggle()
    {
        if (!mapper.toggleButtons.ContainsKey("Toggle_AudioMood"))
        {
            return;
        }

        // State 0 only for MAJOR; only MINOR loads the minor clip, and any other value loads the
        // major one.
        mapper.toggleButtons["Toggle_AudioMood"].SetState((ServerData.audioMood == "MAJOR") ? 0 : 1);
        clip = (ServerData.audioMood == "MINOR") ? Resources.Load("Audio/SFX/Minor/Success Min") as AudioClip : Resources.Load("Audio/SFX/Major/Success C Maj") as AudioClip;
	}

	void Button_LikeUsClick () {
        if (ServerData.debugLog)
		    Debug.Log ("like click");
		UVBinding.openDorberiaFBPage ();
	}

    void UpdateFBButton()
    {
        // While logged in, the label shows the localized Logout text with the user's first and
        // last names; otherwise it shows the localized Login text. Layouts without the label are
        // skipped.
        if (LoginManager.GetInstance().IsLoggedIn())
        {
            if(mapper.texts.ContainsKey("Text_Body_FBConnect"))
                mapper.texts["Text_Body_FBConnect"].Text = LocalizerDB.GetInstance().GetText("Logout") + " " + User.me.firstName + " " + User.me.lastName;

        }
        else
        {
            if (mapper.texts.ContainsKey("Text_Body_FBConnect"))
			        mapper.texts ["Text_Body_FBConnect"].Text = LocalizerDB.GetInstance().GetText("Login");
        }
    }

    void UpdatePromoButton()
    {
		// The promo row is removed only once settings are ready and no promo is active; before
		// that it stays.
		if(ServerData.ready && !PromoManager.GetInstance ().hasActivePromos){
			RemovePromoItem();
		}
	}
	
    void RemovePromoItem()
    {
        int? index = null;
		// Removes only the first row whose object name contains PromoCode; a list without such a
		// row is left unchanged.
		for(int i=0; i<mapper.scrollList.Count; i++){
			if(mapper.scrollList.GetItem(i).gameObject.name.Contains("PromoCode")){
				index = i;
				break;
			}
		}
		if(index.HasValue){
			mapper.scrollList.RemoveItem(index.Value, true);
		}
	}

    void RemoveTranslateItem()
    {
        int? index = null;
        // Same search as RemovePromoItem, for the first row whose name contains Translate.
        for (int i = 0; i < mapper.scrollList.Count; i++)
        {
            if (mapper.scrollList.GetItem(i).gameObject.name.Contains("Translate"))
            {
                index = i;
                break;
            }
        }
        if (index.HasValue)
        {
            mapper.scrollList.RemoveItem(index.Value, true);
        }
    }

    void Button_FBConnectClick()
    {
        // Logout redraws the label at once. Login waits for onLogin or onLoginFailed, and either
        // one unsubscribes both handlers.
        if (LoginManager.GetInstance().IsLoggedIn())
        {
            LoginManager.GetInstance().Logout();
            UpdateFBButton();
        }
        else
        {
            LoginManager.GetInstance().onLogin += OnLogin;
            LoginManager.GetInstance().onLoginFailed += OnLoginFailed;
            LoginManager.GetInstance().Login();
        }
    }

	void Button_PromoClick ()
	{
		PromoManager.GetInstance ().GetPromoCode ();
	}

    void UnregisterFBEvents()
    {
        LoginManager.GetInstance().onLogin -= OnLogin;
        LoginManager.GetInstance().onLoginFailed -= OnLoginFailed;
    }

    void OnLogin()
    {
        UnregisterFBEvents();
        UpdateFBButton();
    }

    void OnLoginFailed()
    {
        UnregisterFBEvents();
    }

    void OnReceivedUserData()
    {
        UpdateFBButton();
    }

    void Button_RemoveDataClick()
    {
        // Calls ResetData.DeleteAll; nothing on this screen is refreshed afterwards.
        new ResetData().DeleteAll();
    }

    void Button_GooglePlusClick()
    {
        // Sign-in subscribes three handlers for one attempt, and each of them removes all three.
        // Sign-out subscribes nothing here.
        if (!PlayGameServicesManager.instance.signedIn)
        {
            PlayGameServicesManager.instance.onSignedIn += OnGPGSignedIn;
            PlayGameServicesManager.instance.onSignedOut += OnGPGSignedOut;
            PlayGameServicesManager.instance.onLoginFailed += OnGPGFailed;
            PlayGameServicesManager.instance.SignIn(false);
        }
        else
        {
            PlayGameServicesManager.instance.SignOut();
        }
    }

    void UnregisterGPEvents()
    {
        PlayGameServicesManager.instance.onSignedIn -= OnGPGSignedIn;
        PlayGameServicesManager.instance.onSignedOut -= OnGPGSignedOut;
        PlayGameServicesManager.instance.onLoginFailed -= OnGPGFailed;
    }

    void OnGPGSignedIn()
    {
        UpdateGPButton();
        UnregisterGPEvents();
    }

    void OnGPGFailed()
    {
        UnregisterGPEvents();
    }

    void UpdateGPButton()
    {
        if (PlayGameServicesManager.instance.signedIn)
        {
            // While signed in, the label shows the localized Logout text plus the player name;
            // otherwise it shows the localized Login text.
            if(mapper.texts.ContainsKey("Text_Body_GooglePLus"))
            mapper.texts["Text_Body_GooglePLus"].Text = LocalizerDB.GetInstance().GetText("Logout") + " " + PlayGameServicesManager.instance.playerName;

        }
        else
        {
            if (mapper.texts.ContainsKey("Text_Body_GooglePLus"))
                mapper.texts["Text_Body_GooglePLus"].Text = LocalizerDB.GetInstance().GetText("Login");
        }
    }

    void OnGPGSignedOut()
    {
        UnregisterGPEvents();
        UpdateGPButton();
    }
}
