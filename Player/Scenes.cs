// The Player's scenes and prefabs: just the objects and components that the game's code looks up or binds, no art.
using System;
using System.Linq;
using UnityEngine;

namespace Player
{
	/// <summary>
	/// Builds bare object trees that have only the names and components the game looks up, with no
	/// art.
	/// </summary>
	public static class Scenes
	{
		public const string MenuScene = "Menu";
		/// <summary>
		/// Only the first level group gets buttons: Button_Level_001 to Button_Level_025.
		/// </summary>
		public const int LevelButtons = 25;
		/// <summary>
		/// Palette and PaletteNames match by index. Palette goes to BoardRenderer, and Host takes
		/// the board letters and legend from the names.
		/// </summary>
		public static readonly Color[] Palette = { new Color(0.9f, 0.2f, 0.3f), new Color(0.2f, 0.5f, 0.9f), new Color(0.3f, 0.8f, 0.3f), new Color(1f, 0.85f, 0.2f), new Color(0.6f, 0.3f, 0.8f), new Color(1f, 0.55f, 0.1f) };
		public static readonly string[] PaletteNames = { "red", "blue", "green", "yellow", "purple", "orange" };

		/// <summary>
		/// Components are added in the order given; a null parent leaves the object at the root.
		/// </summary>
		public static GameObject Obj(GameObject parent, string name, params Type[] components)
		{
			var go = new GameObject(name);
			if (parent != null) go.transform.parent = parent.transform;
			foreach (var c in components) go.AddComponent(c);
			return go;
		}

		/// <summary>
		/// UIBistateInteractivePanel comes first; that component is what Host lists as showing
		/// panels and describes.
		/// </summary>
		static GameObject Panel(string name, params Type[] components)
		{
			var go = Obj(null, name, new[] { typeof(UIBistateInteractivePanel) }.Concat(components).ToArray());
			return go;
		}

		/// <summary>
		/// A SpriteText wrapped by a Label. With a key, a Localizer bound to that label is added,
		/// holding the key and the given text as its source text.
		/// </summary>
		public static GameObject Text(GameObject parent, string name, string text = "", string key = null)
		{
			var go = Obj(parent, name, typeof(SpriteText));
			var st = go.GetComponent<SpriteText>();
			st.Text = text;
			var label = go.AddComponent<Label>();
			label.spriteText = st;
			if (key == null) return go;
			Set<Localizer>(go, l => { l.key = key; l.sourceText = text; l.label = label; });
			return go;
		}

		static GameObject Sprite(GameObject parent, string name) => Obj(parent, name, typeof(PackedSprite), typeof(MeshRenderer));

		static void Buttons(GameObject parent, params string[] names) { foreach (var n in names) Obj(parent, n, typeof(UIButton)); }

		static void Texts(GameObject parent, params string[] names) { foreach (var n in names) Text(parent, n); }

		/// <summary>
		/// Each toggle gets its own AudioSource as the sound it plays.
		/// </summary>
		static GameObject Toggle(GameObject parent, string name, params string[] states)
		{
			var go = Obj(parent, name, typeof(UIStateToggleBtn));
			go.GetComponent<UIStateToggleBtn>().soundToPlay = go.AddComponent<AudioSource>();
			return go;
		}

		/// <summary>
		/// An object named "Stars" holding sprites Star_1 to Star_3.
		/// </summary>
		static GameObject Stars(GameObject parent)
		{
			var go = Obj(parent, "Stars");
			for (int i = 1; i <= 3; i++) Sprite(go, "Star_" + i);
			return go;
		}

		static UIScrollList List(GameObject parent, string name = "List") => Obj(parent, name, typeof(UIScrollList)).GetComponent<UIScrollList>();

		/// <summary>
		/// The row is created at the root and handed to the list.
		/// </summary>
		static GameObject Item(UIScrollList list, string name)
		{
			var go = Obj(null, name, typeof(UIListItemContainer));
			list.AddItem(go);
			return go;
		}

		/// <summary>
		/// An existing component of that type is reused, otherwise one is added; then it is
		/// configured.
		/// </summary>
		static T Set<T>(GameObject go, Action<T> set) where T : Component { var c = go.GetComponent<T>() ?? go.AddComponent<T>(); set(c); return c; }

		/// <summary>
		/// Objects present at boot. The camera is tagged MainCamera, and the Loader gets the menu
		/// scene name and the splash panel. MetricsManager gets the first concrete
		/// MetricsServiceBase subclass found in that assembly, or an empty service list.
		/// </summary>
		public static void Boot()
		{
			Obj(null, "Main Camera", typeof(Camera)).tag = "MainCamera";
			Obj(null, "ServerData", typeof(ServerData));
			Obj(null, "User", typeof(User));
			Obj(null, "AndroidButtonsHandler", typeof(AndroidButtonsHandler));
			var splash = Panel("Splash");
			Obj(splash, "Slider", typeof(UISlider));
			Text(splash, "Text_Loading", "Loading...");
			var langs = Panel("Popup_LanguageSelect");
			Buttons(langs, "Button_1", "Button_2", "Button_Close");
			Text(langs.transform.Find("Button_1").gameObject, "Button_1_Text", "English");
			Text(langs.transform.Find("Button_2").gameObject, "Button_2_Text");
			Text(langs, "AutoTranslateText");
			var all = Panel("Popup_AllLanguageSelect");
			List(all);
			var loader = Obj(null, "Loader");
			Set<Loader>(loader, l => { l.menuScene = MenuScene; l.splashScreen = splash; });
			Obj(null, "AdManager", typeof(AdManager));
			var metrics = Obj(null, "MetricsManager");
			var service = typeof(MetricsServiceBase).Assembly.GetTypes().FirstOrDefault(t => t.IsSubclassOf(typeof(MetricsServiceBase)) && !t.IsAbstract);
			var services = service == null ? new MetricsServiceBase[0] : new[] { (MetricsServiceBase)metrics.AddComponent(service) };
			Set<MetricsManager>(metrics, m => m.metricsServices = services);
			Obj(null, "AchievementManager", typeof(AchievementManager));
			Obj(null, "PromoManager", typeof(PromoManager));
			Obj(null, "PlayGameServicesManager", typeof(PlayGameServicesManager));
			Obj(null, "CrossPromoteMove", typeof(CrossPromoteMove));
		}

		/// <summary>
		/// Every screen and popup of the menu scene, each under the exact name its menu class
		/// searches for.
		/// </summary>
		public static void Menu()
		{
			var main = Panel("Screen_Main");
			Text(main, "Text_Title");
			Buttons(main, "Button_PlayNow", "Button_Settings", "Button_Store", "Button_MoreGames", "Button_Invite");

			var packs = Panel("Screen_LevelPacks");
			Text(packs, "Text_Title", "Packs");
			List(packs);
			Buttons(packs, "Button_Back", "Button_GetMoreHints");

			var levels = Panel("Screen_Pack");
			Text(levels, "Text_PackName");
			Buttons(levels, "Button_Back");
			var grid = List(levels);
			// Four level groups; only group 0 gets level buttons, each with a Number text, stars
			// and a Lock sprite.
			for (int g = 0; g < 4; g++)
			{
				var group = Item(grid, "LevelGroup_" + g);
				Obj(group, "Text_1-25", typeof(SpriteText));
				for (int i = 1; g == 0 && i <= LevelButtons; i++)
				{
					var b = Obj(group, "Button_Level_" + i.ToString("000"), typeof(UIButton));
					Obj(b, "Number", typeof(SpriteText));
					Stars(b);
					Sprite(b, "Lock");
				}
			}

			var game = Panel("Screen_InGame");
			var board = Obj(game, "Board");
			Obj(board, "Background", typeof(MeshRenderer));
			Texts(game, "Text_LevelAndNumber", "Text_Best", "Text_Current", "Text_PackName");
			Buttons(game, "Button_Back", "Button_Refresh", "Button_Hints", "Button_NextLevel");

			var settings = Panel("Screen_Settings");
			Text(settings, "Text_Title", "Settings", "Settings");
			Buttons(settings, "Button_Back");
			var rows = List(settings);
			// The Language toggle sits in an item named Item_Translate; the other toggles sit in
			// Item_ plus their name.
			foreach (var t in new[] { "ColorBlind", "Audio", "AudioMood", "Language" })
				Toggle(Item(rows, t == "Language" ? "Item_Translate" : "Item_" + t), "Toggle_" + t);
			foreach (var b in new[] { "Restore", "Email", "Facebook", "LikeUs", "FBConnect", "GooglePlus", "Promo", "RemoveData" })
				Buttons(Item(rows, b == "Promo" ? "Item_PromoCode" : "Item_" + b), "Button_" + b);
			// If the list has no such child, the text goes on the settings panel instead.
			Text(rows.transform.Find("Item_FBConnect")?.gameObject ?? settings, "Text_Body_FBConnect");
			Text(rows.transform.Find("Item_GooglePlus")?.gameObject ?? settings, "Text_Body_GooglePLus");

			var end = Panel("Popup_LevelEnd_02", typeof(Animation));
			Texts(end, "Text_Title", "Text_body");
			Buttons(end, "Button_Next", "Button_Again", "Button_Review", "Button_PostFb", "Button_Achievements");
			Stars(end);

			var hints = Panel("Popup_GetHints");
			Text(hints, "Text_Title", "Get More Hints", "GetHintsTitle");
			// Buttons Button_HintsPack_01 to 04, each with a left and a right text.
			for (int i = 1; i <= 4; i++)
			{
				var b = Obj(hints, "Button_HintsPack_0" + i, typeof(UIButton));
				Texts(b, "Text_Left_0" + i, "Text_Right_0" + i);
			}
			Buttons(hints, "Button_Close");

			Text(Panel("Popup_HintsTutorial"), "Text_Body", "Stuck? Tap ? for a hint");
			var locked = Panel("Popup_NextLevelIsLocked");
			Text(locked, "Text_Body", "Next level is locked");
			Buttons(locked, "Button_OK");
			var packEnd = Panel("Popup_PackEnd");
			Text(packEnd, "Text_Title", "Pack Complete!", "PackCompleteTitle");
			Buttons(packEnd, "Button_NextPack", "Button_ReplayPack");
			var tryPack = Panel("Popup_TryPack_01");
			Texts(tryPack, "Text_Title", "Text_Body", "Text_Right");
			Buttons(tryPack, "Button_Buy", "Button_Trial", "Button_Close");

			var cross = Panel("Popup_CrossPromote");
			Text(cross, "Text_Title", "More Games", "MoreGames");
			List(cross);
			Buttons(cross, "Button_Close");

			var alert = Panel("Popup_Alert");
			Texts(alert, "Text_Title", "Text_Body");
			// Alert buttons Button_0 to Button_2, each holding a text child.
			for (int i = 0; i < 3; i++) Text(Obj(alert, "Button_" + i, typeof(UIButton)), "Text_Button_" + i);
			var store = Panel("Screen_Store");
			Text(store, "Text_Title", "Store", "StoreTitle");
			List(store);
			Buttons(store, "Button_Back");
			Text(Panel("Popup_Tutorial"), "Text_Body");
			var unsolvable = Panel("Popup_StateUnsolvable");
			Text(unsolvable, "Text_Body");
			Buttons(unsolvable, "Button_Restart", "Button_Close");
			var trial = Panel("Popup_TrialComplete");
			Texts(trial, "Text_Title", "Text_Body", "Text_Right", "Text_AllRight");
			Buttons(trial, "Button_Buy", "Button_BuyAll", "Button_Close");
		}

		/// <summary>
		/// Factories for the prefab paths that Host.Boot registers; each returns a fresh unparented
		/// object for the game to place.
		/// </summary>
		public static GameObject HintsItem()
		{
			var go = Obj(null, "Item_HintsPack", typeof(UIListItemContainer));
			Texts(go, "Number_Hints", "Text_Description", "Number_Price");
			Buttons(go, "Button_HintsPack_01");
			return go;
		}

		/// <summary>
		/// Blocks get Up, Down, Left and Right side sprites; pawns and goals get a text child
		/// instead.
		/// </summary>
		public static GameObject Piece(string name)
		{
			var p = Obj(null, name, typeof(PackedSprite), typeof(MeshRenderer));
			if (name == "Block") foreach (var side in new[] { "Up", "Down", "Left", "Right" }) Sprite(p, side);
			else Obj(p, "Text_LevelAndNumber", typeof(SpriteText));
			return p;
		}

		/// <summary>
		/// Its prefabs are loaded through Resources, which resolves to the GameItems factories
		/// registered in Host.Boot.
		/// </summary>
		public static GameObject BoardRenderer()
		{
			var go = Obj(null, "BoardRenderer");
			GameObject Load(string n) => (GameObject)Resources.Load("GameItems/" + n);
			Set<global::BoardRenderer>(go, r => { r.pawnPrefab = Load("Pawn"); r.goalPrefab = Load("Goal"); r.blockPrefab = Load("Block"); r.palette = Palette; });
			return go;
		}

		/// <summary>
		/// The sale variant has no Lock sprite and its own object name.
		/// </summary>
		public static GameObject PackItem(bool sale)
		{
			var go = Obj(null, sale ? "Button_Pack_Sale" : "Button_Pack_01", typeof(UIListItemContainer));
			Texts(go, "Text_PackName", "Text_PackDescription", "Number_Levels");
			Buttons(go, "Button");
			if (!sale) Sprite(go, "Lock");
			return go;
		}

		public static GameObject LanguageItem()
		{
			var go = Obj(null, "Button_Language", typeof(UIListItemContainer));
			Text(Obj(go, "LanguageButton", typeof(UIButton)), "Button_1_Text");
			return go;
		}

		/// <summary>
		/// Button_1 holds two texts, Text_Earn and Text_reward; Button_2 holds Text_Install.
		/// </summary>
		public static GameObject CrossPromoteItem()
		{
			var go = Obj(null, "CrossPromoteGameItem", typeof(UIListItemContainer));
			Sprite(go, "GamePic");
			Texts(go, "Game_Name", "Game_Description");
			Text(Obj(go, "Button_1", typeof(UIButton)), "Text_Earn");
			Text(go.transform.Find("Button_1").gameObject, "Text_reward");
			Text(Obj(go, "Button_2", typeof(UIButton)), "Text_Install");
			return go;
		}
	}
}
