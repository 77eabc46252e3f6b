// The Player's host side: boots the game, runs a player's commands and describes the screen a player would see.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using H = UnityEngine.Host;

namespace Player
{
	/// <summary>
	/// Drives the game headlessly through UnityEngine.Host. Boot and Run each return everything
	/// written to the console during the call, followed by a text picture of the panels now
	/// showing.
	/// </summary>
	public static class Host
	{
		/// <summary>
		/// Frames run after boot and after each command, so the game can react before the screen is
		/// described.
		/// </summary>
		public static int SettleFrames = 20;
		/// <summary>
		/// Set by the quit command, or when the game asks to quit; after that Capture appends no
		/// screen and Program stops reading.
		/// </summary>
		public static bool Quit { get; private set; }

		/// <summary>
		/// PLAYER_DATA if set; otherwise .player-data under the user profile, or under the current
		/// directory when the profile path is empty.
		/// </summary>
		public static string DefaultDataPath => Environment.GetEnvironmentVariable("PLAYER_DATA") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) is var home && home != "" ? home : Directory.GetCurrentDirectory(), ".player-data");

		/// <summary>
		/// The scene and each prefab path the game loads through Resources are registered with
		/// factories from Scenes. Scenes.Boot builds the boot objects, and then the arguments are
		/// applied in order.
		/// </summary>
		public static string Boot(string[] args, string dataPath = null)
		{
			return Capture(() =>
			{
				H.Reset();
				H.UrlOpened += u => Console.WriteLine("[url] " + u);
				Quit = false;
				H.PersistentDataPath = dataPath ?? DefaultDataPath;
				H.ResourcesRoot = Environment.GetEnvironmentVariable("PLAYER_RESOURCES") ?? H.ResourcesRoot;
				Directory.CreateDirectory(H.PersistentDataPath);
				// A missing or non-numeric PLAYER_LOG gives log level 2.
				if (int.TryParse(Environment.GetEnvironmentVariable("PLAYER_LOG"), out var log)) H.LogLevel = log; else H.LogLevel = 2;
				H.RegisterScene(Scenes.MenuScene, Scenes.Menu);
				H.RegisterPrefab("GameItems/BoardRenderer", Scenes.BoardRenderer);
				// A foreach variable is fresh on each pass, so each lambda builds its own piece
				// name.
				foreach (var p in new[] { "Pawn", "Goal", "Block" }) H.RegisterPrefab("GameItems/" + p, () => Scenes.Piece(p));
				H.RegisterPrefab("MenuItems/Button_Pack_01", () => Scenes.PackItem(false));
				H.RegisterPrefab("MenuItems/Button_Pack_Sale", () => Scenes.PackItem(true));
				H.RegisterPrefab("MenuItems/Button_Language", Scenes.LanguageItem);
				H.RegisterPrefab("MenuItems/CrossPromoteGameItem", Scenes.CrossPromoteItem);
				H.RegisterPrefab("MenuItems/Item_HintsPack", Scenes.HintsItem);
				// The arguments are applied inside the scene build, after Scenes.Boot, so that
				// settings land on the boot objects before they start.
				H.BuildScene(() => { Scenes.Boot(); foreach (var a in args) Apply(a); });
				H.RunFrames(SettleFrames);
			});
		}

		/// <summary>
		/// Accepts three forms: "Type.Method()" calls the method, "+Type" makes sure such a
		/// component exists, and "Type.field=value" sets a field. Example:
		/// "PackMaker.moves=3,6,4,3" gives dot 9 and eq 15, so the type is PackMaker, the field is
		/// "moves" and the value is "3,6,4,3".
		/// </summary>
		static void Apply(string arg)
		{
			if (arg.EndsWith("()")) { Call(arg.Substring(0, arg.Length - 2)); return; }
			bool add = arg.StartsWith("+");
			string spec = add ? arg.Substring(1) : arg;
			// The last dot before '=' is taken, so the type name may hold dots while any dots in
			// the value are ignored.
			int eq = spec.IndexOf('='), dot = eq < 0 ? -1 : spec.LastIndexOf('.', eq);
			string typeName = add ? spec : dot < 0 ? throw new ArgumentException("expected Type.field=value or +Type: " + arg) : spec.Substring(0, dot);
			var type = FindType(typeName) ?? throw new ArgumentException("no component type " + typeName);
			// The first component of that type found on any object is used; if none exists, a new
			// object named after the type gets one.
			var comp = H.AllObjects.Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null) ?? new GameObject(type.Name).AddComponent(type);
			if (add) return;
			string fieldName = spec.Substring(dot + 1, eq - dot - 1), value = spec.Substring(eq + 1);
			// Private fields can be set as well.
			var f = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) ?? throw new ArgumentException("no field " + fieldName + " on " + typeName);
			f.SetValue(comp, Parse(f.FieldType, value));
		}

		/// <summary>
		/// The type is looked up by its full name in the game's assembly and must have a
		/// parameterless method. An instance method is invoked on the object returned by the type's
		/// static GetInstance, e.g. "LocalizerDB.ExportForTranslation()".
		/// </summary>
		static void Call(string spec)
		{
			int dot = spec.LastIndexOf('.');
			var type = typeof(Loader).Assembly.GetType(spec.Substring(0, dot)) ?? throw new ArgumentException("no type in " + spec);
			var m = type.GetMethod(spec.Substring(dot + 1), Type.EmptyTypes) ?? throw new ArgumentException("no method " + spec);
			m.Invoke(m.IsStatic ? null : type.GetMethod("GetInstance", Type.EmptyTypes).Invoke(null, null), null);
		}

		/// <summary>
		/// Searches the game and engine assemblies; the name may be short or full, only Component
		/// types count, and the first match wins.
		/// </summary>
		static Type FindType(string name) => new[] { typeof(Loader).Assembly, typeof(GameObject).Assembly }.SelectMany(a => a.GetTypes()).FirstOrDefault(t => (t.Name == name || t.FullName == name) && typeof(Component).IsAssignableFrom(t));

		/// <summary>
		/// Invariant culture is used throughout. A bool is true only for "1" or "true" in any case;
		/// enum names ignore case. Arrays split on commas, skip empty pieces and parse each trimmed
		/// piece as the element type. Engine objects are loaded from Resources by path.
		/// </summary>
		static object Parse(Type t, string v)
		{
			var inv = CultureInfo.InvariantCulture;
			if (t == typeof(string)) return v;
			if (t == typeof(bool)) return v == "1" || v.Equals("true", StringComparison.OrdinalIgnoreCase);
			if (t.IsEnum) return Enum.Parse(t, v, true);
			if (t.IsArray) return ToArray(t.GetElementType(), v.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(s => Parse(t.GetElementType(), s.Trim())));
			if (typeof(UnityEngine.Object).IsAssignableFrom(t)) return Resources.Load(v);
			return Convert.ChangeType(v, t, inv);
		}

		/// <summary>
		/// Copies into an array of the element type, such as int[], because the parsed items are
		/// objects and the field expects the typed array.
		/// </summary>
		static Array ToArray(Type e, IEnumerable<object> items) { var l = items.ToList(); var a = Array.CreateInstance(e, l.Count); for (int i = 0; i < l.Count; i++) a.SetValue(l[i], i); return a; }

		/// <summary>
		/// Console.Out is restored in finally, so a throwing command can't leave the output
		/// redirected.
		/// </summary>
		static string Capture(Action run)
		{
			var old = Console.Out;
			var sw = new StringWriter();
			Console.SetOut(sw);
			try { run(); }
			finally { Console.SetOut(old); }
			return sw + (Quit ? "" : Screen());
		}

		/// <summary>
		/// The first word is the verb and the trimmed rest is its argument. Blank lines and lines
		/// starting with '#' return nothing and run no frames. Quit and unknown verbs return before
		/// the settling frames.
		/// </summary>
		public static string Run(string command)
		{
			command = command.Trim();
			int sp = command.IndexOf(' ');
			string verb = sp < 0 ? command : command.Substring(0, sp), arg = sp < 0 ? "" : command.Substring(sp + 1).Trim();
			if (verb == "" || verb.StartsWith("#")) return "";
			return Capture(() =>
			{
				switch (verb)
				{
					case "click": Click(arg); break;
					case "key": H.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg, true)); break;
					case "swipe": Swipe(arg); break;
					// Seconds are parsed in invariant culture, e.g. "wait 6".
					case "wait": H.RunSeconds(float.Parse(arg, CultureInfo.InvariantCulture)); break;
					// A text prompt is tried first, then an alert button with that label.
					case "answer": if (!EtceteraAndroid.HostAnswerPrompt(arg) && !EtceteraAndroid.HostPressAlertButton(arg)) Console.WriteLine("* no native prompt or alert is showing"); break;
					case "cancel": if (!EtceteraAndroid.HostCancelPrompt()) Console.WriteLine("* no native prompt is showing"); break;
					case "gui": H.PressGuiButton(arg); break;
					// Any argument other than "off" turns the network on.
					case "network": H.NetworkReachable = arg != "off"; break;
					case "quit": H.Shutdown(); Quit = true; return;
					default: Console.WriteLine("unknown command: " + command); return;
				}
				H.RunFrames(SettleFrames);
				if (H.QuitRequested) { H.Shutdown(); Quit = true; Console.WriteLine("* the game quit"); }
			});
		}

		/// <summary>
		/// A held-mouse drag from the screen centre, one frame per point, across 40% of the screen
		/// width. That length is used for vertical swipes too. Example: on an 800-wide screen a
		/// right swipe moves x from 400 to 560 to 720, then releases; Run's settling frames follow.
		/// </summary>
		static void Swipe(string dir)
		{
			var d = dir switch { "left" => new Vector2(-1, 0), "right" => new Vector2(1, 0), "up" => new Vector2(0, 1), "down" => new Vector2(0, -1), _ => throw new ArgumentException("swipe left|right|up|down") };
			var c = new Vector2(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f);
			float len = UnityEngine.Screen.width * 0.4f;
			H.SetMouse(c, true); H.RunFrames(1);
			H.SetMouse(c + d * len / 2, true); H.RunFrames(1);
			H.SetMouse(c + d * len, true); H.RunFrames(1);
			H.SetMouse(c + d * len, false);
		}

		public static List<UIBistateInteractivePanel> ShowingPanels() => UIBistateInteractivePanel.ShowingInOrder.ToList();

		/// <summary>
		/// Panels are searched from the end of ShowingInOrder, and the first panel with a match
		/// gets a single click. Match order: object name, then a text on the button, then a text on
		/// the button's parent unless that parent is the panel, then a case-insensitive prefix of
		/// any of those.
		/// </summary>
		static void Click(string name)
		{
			foreach (var panel in ShowingPanels().AsEnumerable().Reverse().Select(p => p.gameObject))
			{
				var all = panel.GetComponentsInChildren<Component>().Where(c => c is UIButton || c is UIStateToggleBtn).ToList();
				// Parent texts let a list row's labels, such as a pack name beside the row's
				// Button, identify the button. The panel itself is excluded, or every panel text
				// would match every button.
				Func<Component, IEnumerable<string>> texts = c => Texts(c.gameObject).Concat(c.transform.parent?.gameObject == panel ? Enumerable.Empty<string>() : Texts(c.transform.parent?.gameObject));
				var hit = all.FirstOrDefault(c => c.name == name) ?? all.FirstOrDefault(c => Texts(c.gameObject).Contains(name)) ?? all.FirstOrDefault(c => texts(c).Any(t => t == name)) ?? all.FirstOrDefault(c => texts(c).Any(t => t.StartsWith(name, StringComparison.OrdinalIgnoreCase)));
				if (hit == null) continue;
				((AutoSpriteControlBase)hit).Click();
				return;
			}
			Console.WriteLine("* no button " + name + " on the screen");
		}

		/// <summary>
		/// GetComponentsInChildren&lt;Transform&gt; includes g itself, so g's own text comes first.
		/// </summary>
		static IEnumerable<string> Texts(GameObject g) => g == null ? Enumerable.Empty<string>() : g.GetComponentsInChildren<Transform>().Select(t => TextOf(t.gameObject)).Where(s => !string.IsNullOrEmpty(s));

		// EZGUI draws "[#rrggbb]" as a colour change, not as text.
		static string TextOf(GameObject g) => RawTextOf(g) is string t ? System.Text.RegularExpressions.Regex.Replace(t, @"\[#[0-9a-fA-F]{6}\]", "") : null;

		/// <summary>
		/// A Label is read when it has a text mesh or sprite text, unless it has only a hidden
		/// sprite text. Otherwise a visible SpriteText is read, then a TextMesh; null if there is
		/// none.
		/// </summary>
		static string RawTextOf(GameObject g)
		{
			var label = g.GetComponent<Label>();
			if (label != null && (label.textMesh != null || label.spriteText != null)) return Visible(label.spriteText) || label.textMesh != null ? label.Text : null;
			var st = g.GetComponent<SpriteText>();
			if (st != null) return Visible(st) ? st.Text : null;
			return g.GetComponent<TextMesh>()?.text;
		}

		static bool Visible(SpriteText st) => st == null || !st.IsHidden();

		/// <summary>
		/// One "== name ==" block per showing panel, with its children indented from depth 1. The
		/// in-game screen also gets the board grid.
		/// </summary>
		public static string Screen()
		{
			var sb = new StringBuilder();
			foreach (var p in ShowingPanels())
			{
				sb.Append("== ").Append(p.name).Append(" ==\n");
				foreach (Transform t in p.transform) Describe(t.gameObject, 1, sb);
				if (p.name == "Screen_InGame") BoardText(sb);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Inactive objects are skipped along with their subtree. A button becomes a single line
		/// holding its texts, shown stars, a visible Lock and its toggle state, and its children
		/// are not described separately. List rows are marked "- name" and their contents indented
		/// one step deeper.
		/// </summary>
		static void Describe(GameObject g, int depth, StringBuilder sb)
		{
			if (!g.activeInHierarchy) return;
			string pad = new string(' ', depth * 2);
			Component button = (Component)g.GetComponent<UIButton>() ?? g.GetComponent<UIStateToggleBtn>();
			if (button != null)
			{
				var bits = Texts(g).ToList();
				var stars = g.GetComponentInChildren<Stars>();
				if (stars != null && StarsShown(stars)) bits.Add(StarsText(stars));
				if (g.GetComponentsInChildren<PackedSprite>().Any(s => s.name == "Lock" && Shown(s))) bits.Add("(locked)");
				if (button is UIStateToggleBtn tog) bits.Add("state " + tog.StateNum + " (" + tog.StateName + ")");
				sb.Append(pad).Append('[').Append(g.name).Append(']').Append(bits.Count > 0 ? " " + string.Join(" | ", bits) : "").Append('\n');
				return;
			}
			var text = TextOf(g);
			if (!string.IsNullOrEmpty(text)) sb.Append(pad).Append(g.name).Append(": ").Append(text.Replace("\n", " / ")).Append('\n');
			var sl = g.GetComponent<UISlider>(); if (sl != null) sb.Append(pad).Append(g.name).Append(": ").Append(sl.Value.ToString("0.00", CultureInfo.InvariantCulture)).Append('\n');
			var st = g.GetComponent<Stars>();
			if (st != null && StarsShown(st)) sb.Append(pad).Append(StarsText(st)).Append('\n');
			var ps = g.GetComponent<PackedSprite>();
			if (ps != null && g.name == "Lock" && Shown(ps)) sb.Append(pad).Append("(locked)\n");
			bool item = g.GetComponent<UIListItemContainer>() != null;
			if (item) sb.Append(pad).Append("- ").Append(g.name).Append('\n');
			foreach (Transform t in g.transform) Describe(t.gameObject, depth + (item ? 1 : 0), sb);
		}

		/// <summary>
		/// A sprite with a non-zero offset counts as not shown, even when its renderer is enabled.
		/// </summary>
		static bool Shown(PackedSprite s) => (s.renderer == null || s.renderer.enabled) && s.offset == Vector3.zero;
		static bool StarsShown(Stars s) => s.GetComponentsInChildren<PackedSprite>().Any(p => p.renderer == null || p.renderer.enabled);
		/// <summary>
		/// Example: 2 stars gives "stars **-". Counts above 3 give more stars and no dashes.
		/// </summary>
		static string StarsText(Stars s) => "stars " + new string('*', s.stars) + new string('-', Math.Max(0, 3 - s.stars));

		/// <summary>
		/// Rows run from y = 0 down the page, two characters per cell: an uppercase pawn letter or
		/// '.', then a lowercase goal letter or '.', with "##" for a blocked cell. A red pawn on a
		/// blue goal prints "Rb". The legend lists the colours used in index order; numbers from 1
		/// are added only in colour-blind mode with more than one colour.
		/// </summary>
		static void BoardText(StringBuilder sb)
		{
			var game = Game.anInstance;
			if (game == null || game.board == null || game.board.cells == null) return;
			var b = game.board;
			sb.Append("  board ").Append(b.width).Append('x').Append(b.height).Append(" (pawn letter, goal lowercase, ## block):\n");
			var used = new SortedSet<int>();
			for (int y = 0; y < b.height; y++)
			{
				sb.Append("   ");
				for (int x = 0; x < b.width; x++)
				{
					var c = b.cells[x, y];
					if (c.IsBlocked()) { sb.Append(" ##"); continue; }
					var p = c.GetPawn(); var gl = c.GetGoal();
					if (p != null) used.Add(p.color);
					if (gl != null) used.Add(gl.color);
					sb.Append(' ').Append(p == null ? '.' : char.ToUpper(Letter(p.color))).Append(gl == null ? '.' : Letter(gl.color));
				}
				sb.Append('\n');
			}
			bool numbers = ServerData.instance != null && ServerData.instance.IsColorBlind() && b.numberOfColors != 1;
			sb.Append("  colours: ").Append(string.Join(", ", used.Select(i => Letter(i) + "=" + (i < Scenes.PaletteNames.Length ? Scenes.PaletteNames[i] : "colour" + i) + (numbers ? " (" + (i + 1) + ")" : "")))).Append('\n');
		}

		/// <summary>
		/// The first letter of the palette name, e.g. 1 gives 'b'; colours past the palette use 'a'
		/// plus the index.
		/// </summary>
		static char Letter(int color) => color < Scenes.PaletteNames.Length ? Scenes.PaletteNames[color][0] : (char)('a' + color);
	}
}
