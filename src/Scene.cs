/*
 * Builds in code the whole object graph that the game's behaviours read, then passes it to
 * EngineLoop.begin, which calls Awake on every behaviour under the root before the console player
 * runs it. The root holds the controller, screens, parser, graphics, menu, maze and
 * vertical-feature managers. Prefabs and player templates are made without a parent, so begin does
 * not wake them. The constructor's order is load-bearing. Keywords must exist before items and
 * demo commands look them up by name, dungeonVLAs must be filled before vertical features index
 * it, and every prefab must be registered before PrefabFactory copies the list. The helper methods
 * share the instance's keyword and prefab dictionaries, so a name made once is reused everywhere
 * after.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

// Builds what the Unity scene and its assets held: every object, asset and prefab, with every field that the code reads.
// Art and sound are blank placeholders; the dungeon's features are plain line figures.
public class Scene {
	/// <summary>
	/// Parent of every object that component() makes; objects created with a bare new GameObject
	/// stay outside it unless parented by hand, as the menu objects are.
	/// </summary>
	public GameObject root;
	public GameController gameController;
	public ConsolePlayer consolePlayer;

	/// <summary>
	/// Every keyword by name; later lookups through the indexer throw KeyNotFoundException for a
	/// name that keyword() has not yet made.
	/// </summary>
	Dictionary<string, Keyword> keywords = new Dictionary<string, Keyword>();
	/// <summary>
	/// Registration order here becomes the index order of PrefabFactory.prefabs.
	/// </summary>
	List<GameObject> prefabs = new List<GameObject>();
	/// <summary>
	/// The same prefabs by GameObject name, used by level() and the lunar torch; a repeated name
	/// would replace the entry here but add a second one to the list.
	/// </summary>
	Dictionary<string, GameObject> prefabsByName = new Dictionary<string, GameObject>();
	/// <summary>
	/// One 8x8 sprite shared by every renderer that sprite() makes.
	/// </summary>
	Sprite blankSprite = Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f));
	/// <summary>
	/// Kept so that verticalFeature() can pick hole and ladder figures, which is why it is filled
	/// before the first holeDown or holeUp call.
	/// </summary>
	VectorListArray[] dungeonVLAs;

	// builds the scene and wakes it; its console player runs it
	public static Scene load() {
		Scene scene = new Scene();
		// The constructor has already set every field, so each Awake sees a complete graph.
		EngineLoop.begin(scene.root);
		return scene;
	}

	Scene() {
		root = new GameObject("Scene");
		gameController = component<GameController>("GameController", root);
		GameController gc = gameController;

		// keywords, in the order that executeCommand and the commands index them
		Keyword left = keyword("LEFT"), right = keyword("RIGHT");
		// LEFT and RIGHT are made once and reused as directions by several commands, so the parser
		// meets one instance of each.
		Keyword[] hands = { left, right };
		Keyword[] ringAdjectives = { keyword("GOLD"), keyword("ENERGY"), keyword("JOULE"), keyword("SUPREME"), keyword("FINAL") };
		Keyword[] objectTypes = {
			keyword("TORCH", null, keyword("PINE"), keyword("LUNAR"), keyword("SOLAR"), keyword("DEAD")),
			keyword("SWORD", null, keyword("WOODEN"), keyword("IRON"), keyword("ELVISH")),
			keyword("SHIELD", null, keyword("LEATHER"), keyword("BRONZE"), keyword("MITHRIL")),
			keyword("RING", null, ringAdjectives),
			keyword("FLASK", null, keyword("ABYE"), keyword("HALE"), keyword("THEWS"), keyword("EMPTY")),
			keyword("SCROLL", null, keyword("SEER"), keyword("VISION"))
		};
		// INCANT takes JOULE and FINAL from the dictionary, reusing the instances made for
		// ringAdjectives without calling keyword() again.
		Keyword[] commands = {
			keyword("ATTACK", hands), keyword("CLIMB", new Keyword[] { keyword("UP"), keyword("DOWN") }), keyword("DROP", hands),
			keyword("EXAMINE"), keyword("GET", hands), keyword("INCANT", null, keywords["JOULE"], keywords["FINAL"]), keyword("LOOK"),
			keyword("MOVE", new Keyword[] { keyword("FORWARD"), right, keyword("BACK"), left }), keyword("PULL", hands), keyword("REVEAL", hands),
			keyword("STOW", hands), keyword("TURN", new Keyword[] { left, right, keyword("AROUND") }), keyword("USE", hands),
			keyword("ZLOAD"), keyword("ZSAVE")
		};
		// These commands need a direction word after them, such as a hand for ATTACK or UP or DOWN
		// for CLIMB.
		foreach (string name in new string[] { "ATTACK", "DROP", "PULL", "REVEAL", "STOW", "TURN", "USE", "CLIMB" }) {
			keywords[name].requiresDirection = true;
		}
		// GET and PULL also need an object word; for example, the demo's PULL LEFT TORCH supplies
		// PULL, a hand and then TORCH.
		keywords["GET"].requiresDirection = keywords["GET"].requiresObject = true;
		keywords["PULL"].requiresObject = true;
		// Flattened in objectTypes order, so the parser's list runs PINE, LUNAR, SOLAR, DEAD,
		// WOODEN and so on through the five ring adjectives to SEER and VISION.
		List<Keyword> adjectives = new List<Keyword>();
		foreach (Keyword type in objectTypes) {
			adjectives.AddRange(type.adjectives);
		}

		// screens: top, status, bottom and the maze; the screen types are plain fills
		gc.screen = component<Screen>("Screen", root);
		gc.screen.gameController = gc;
		// Five fills: two black and two white sprites at 256x192, then one white sprite at 32x32.
		gc.screen.screenTypes = new Sprite[] { fill(256, 192, Color.black), fill(256, 192, Color.black), fill(256, 192, Color.white), fill(256, 192, Color.white), fill(32, 32, Color.white) };
		// The first three heights stack to a full screen of 256 width, 152 + 8 + 32 = 192 rows;
		// the maze screen is a separate 32x32 square.
		int[,] screenSizes = { { 256, 152 }, { 256, 8 }, { 256, 32 }, { 32, 32 } };
		string[] screenNames = { "topScreen", "statusScreen", "bottomScreen", "mazeScreen" };
		gc.screen.screenSpriteRenderers = new SpriteRenderer[4];
		for (int i = 0; i < 4; i++) {
			// Each renderer is a child of the Screen object and gets its own black texture, and
			// ConsolePlayer is handed these textures below.
			SpriteRenderer sr = component<SpriteRenderer>(screenNames[i], gc.screen.gameObject);
			sr.sprite = fill(screenSizes[i, 0], screenSizes[i, 1], Color.black);
			gc.screen.screenSpriteRenderers[i] = sr;
		}
		// Index 3 is the maze screen, which starts hidden; its object and texture are the first
		// two ConsolePlayer arguments.
		gc.screen.screenSpriteRenderers[3].gameObject.SetActive(false);

		gc.keyboardController = component<KeyboardController>("KeyboardController", root);
		gc.keyboardController.gameController = gc;
		gc.keyboardController.parser = component<Parser>("Parser", root);
		gc.keyboardController.parser.commands = commands;
		gc.keyboardController.parser.objectTypes = objectTypes;
		gc.keyboardController.parser.adjectives = adjectives.ToArray();

		gc.bitmapManager = font();

		// graphics: the dungeon's features in dungeonTypeIndex order, drawn at scale 127 around the top screen's centre
		GraphicsManager gm = gc.graphicsManager = component<GraphicsManager>("GraphicsManager", root);
		gm.gameObject.AddComponent<AudioSource>();
		gm.gameController = gc;
		gm.screen = gc.screen;
		// Point lists are x, y pairs in the 256-wide top screen; door is the left-hand figure, and
		// mirror() makes the right-hand one, so x 58 becomes 198 and 69 becomes 187.
		int[] door = { 58, 121, 58, 62, 69, 65, 69, 114 };
		int[] passage = { 49, 44, 78, 44, 78, 108, 49, 108 };
		// A closed outline repeats its first point at the end, as wall does with (49, 25) and
		// peeking with (58, 80).
		int[] wall = { 49, 25, 78, 44, 78, 108, 49, 127, 49, 25 };
		int[] peeking = { 58, 80, 68, 80, 68, 100, 58, 100, 58, 80 };
		int[] frontDoor = { 108, 108, 108, 64, 148, 64, 148, 108 };
		dungeonVLAs = gm.dungeonVLAs = new VectorListArray[] {
			vectors(),                                                           // kCeiling
			vectors(frontDoor), vectors(door), vectors(mirror(door)),            // kDoorFront, kDoorLeft, kDoorRight
			vectors(new int[] { 108, 112, 148, 112, 156, 119, 100, 119, 108, 112 }), // kHoleDown
			vectors(new int[] { 108, 40, 148, 40, 156, 33, 100, 33, 108, 40 }),      // kHoleUp
			vectors(new int[] { 118, 36, 118, 116 }, new int[] { 138, 36, 138, 116 }, new int[] { 118, 50, 138, 50 },
				new int[] { 118, 66, 138, 66 }, new int[] { 118, 82, 138, 82 }, new int[] { 118, 98, 138, 98 }), // kLadder
			vectors(passage), vectors(mirror(passage)),                          // kPassageLeft, kPassageRight
			vectors(peeking), vectors(mirror(peeking)), vectors(peeking), vectors(mirror(peeking)), // peeking creatures, then magic ones
			vectors(frontDoor), vectors(door), vectors(mirror(door)),            // secret doors
			vectors(new int[] { 0, 24, 255, 24 }, new int[] { 0, 128, 255, 128 }),   // kTurnHorizontalLines
			vectors(new int[] { 78, 44, 178, 44, 178, 108, 78, 108, 78, 44 }), vectors(wall), vectors(mirror(wall)) // walls
		};
		// All thirteen creature figures are blank, each a separate empty array.
		gm.creatureVLAs = new VectorListArray[13];
		for (int i = 0; i < gm.creatureVLAs.Length; i++) {
			gm.creatureVLAs[i] = vectors();
		}
		// turnTopLineY and turnBottomLineY equal the y of the two kTurnHorizontalLines lines, 24
		// and 128.
		gm.turnDelay = 0.03f;
		gm.turnDelta = 32;
		gm.turnOffsetX = 16;
		gm.turnTopLineY = 24;
		gm.turnBottomLineY = 128;
		gm.copyright = "COPYRIGHT 2026 THE DUNGEON";
		gm.wizMessage1 = new string[] { "I DARE YE TO ENTER", "THE DUNGEON OF THE WIZARD!" };
		gm.wizMessage2 = new string[] { "YET I SHALL BE THERE...", "FOLLOW ME DOWN IF YE DARE!" };
		gm.wizMessage3 = new string[] { "YET ANOTHER DOES NOT RETURN..." };
		gm.wizMessage4 = new string[] { "ENOUGH! I YIELD!", "THE DUNGEON IS YOURS!" };
		gm.wizFadeDealy = 0.1f;
		gm.wizMessageDelay = 3.0f;
		gm.wizFadeInSound = clip("wizFadeIn", 0.1f);
		gm.wizFadeCrashSound = clip("wizFadeCrash", 0.5f);

		// sounds and hearts
		gc.creatureHitPlayerSound = sound("creatureHitPlayerSound", root, 0.3f);
		gc.playerHitCreatureSound = sound("playerHitCreatureSound", root, 0.3f);
		gc.playerKilledCreatureSound = sound("playerKilledCreatureSound", root, 0.5f);
		gc.playerHitWallSound = sound("playerHitWallSound", root, 0.3f);
		// The heart objects nest as heartBase, then one group per side, then the large heart in
		// each group; their names are not "icon", so sprite() leaves them enabled.
		gc.heartBase = sprite("heartBase", root).gameObject;
		gc.heartGroups = new GameObject[] { sprite("heartLeft", gc.heartBase).gameObject, sprite("heartRight", gc.heartBase).gameObject };
		gc.heartsLarge = new GameObject[] { sprite("heartLargeLeft", gc.heartGroups[0]).gameObject, sprite("heartLargeRight", gc.heartGroups[1]).gameObject };
		// Index 0 holds the small heart sound and index 1 the large one.
		gc.heartSounds = new AudioSource[] { sound("heartSoundSmall", root, 0.1f), sound("heartSoundLarge", root, 0.1f) };
		gc.moveDelay = 0.15f;

		// the menu: sliders and buttons; the console player works them
		gc.menuButton = new GameObject("menuButton");
		gc.menuButton.transform.parent = root.transform;
		gc.menu = new GameObject("menu");
		gc.menu.transform.parent = root.transform;
		// The menu starts inactive, and its sliders and buttons are children of it.
		gc.menu.SetActive(false);
		gc.volumeSlider = component<Slider>("volumeSlider", gc.menu);
		gc.creatureSpeedSlider = component<Slider>("creatureSpeedSlider", gc.menu);
		// Creature speed takes only whole values from 1 to 19.
		gc.creatureSpeedSlider.minValue = 1;
		gc.creatureSpeedSlider.maxValue = 19;
		gc.creatureSpeedSlider.wholeNumbers = true;
		OpenURL website = component<OpenURL>("websiteButton", gc.menu);
		OpenURL webLink = component<OpenURL>("webLinkButton", gc.menu);
		website.url = webLink.url = "https://example.com/";
		// The website button goes to the non-WebGL list and the web-link button to the WebGL list;
		// only the website button is bound to a key below.
		gc.nonWebGLButtons = new GameObject[] { website.gameObject };
		gc.webGLButtons = new GameObject[] { webLink.gameObject };

		// prefabs: the maze, vertical features, creatures (indexes 2-9 are picked at random), items
		MazeManager mm = gc.mazeManager = component<MazeManager>("MazeManager", root);
		mm.gameController = gc;
		// The CreatureManager is added to the MazeManager's own object, not a child of it.
		mm.creatureManager = mm.gameObject.AddComponent<CreatureManager>();
		mm.creatureManager.gameController = gc;
		// Registered first, the maze is prefab 0 and verticalFeature prefab 1; creatures then fill
		// from 2 in call order, so indexes 2 to 9 run from spider to wrath. Adding or moving a
		// prefab() call shifts every later index.
		mm.mazePrefab = prefab(new GameObject("maze"));
		mm.mazePrefab.AddComponent<Maze>();
		GameObject vfPrefab = prefab(new GameObject("verticalFeature"));
		// The icon renderer is named "icon", so sprite() disables it.
		vfPrefab.AddComponent<VerticalFeature>().spriteRenderer = sprite("icon", vfPrefab);
		//                    name                  power atkM defM atkP defP move attack
		creature("spider",             32,    0, 128, 128, 128, 20, 10);
		creature("viper",              56,    0, 128,  96, 128, 30, 15);
		creature("stoneGiantWithClub", 200,   0, 128, 160,  80, 40, 25);
		creature("blob",               304,   0, 128,  64,  64, 60, 30);
		creature("knight",             504,   0, 128, 128,  64, 35, 20);
		creature("knightWithShield",   504,   0, 128, 128,  48, 35, 20);
		creature("scorpion",           400,   0, 128, 200, 128, 25, 15);
		creature("wrath",              800, 192,  64,   0, 128, 30, 20);
		creature("galdrog",            1000, 128, 64, 255,  64, 25, 15);
		creature("stoneGiantWithAxe",  600,   0, 128, 192,  64, 40, 25);
		// Only the wizard's image and the wizard set ignoresItems.
		creature("wizardsImage",       1000,  32, 32,   0, 128, 20, 15).ignoresItems = true;
		creature("wizard",             8000,  32, 16,   0,  64, 20, 10).ignoresItems = true;

		// Neither "" is a keyword, so item() creates FIST as the type and, finding no adjective
		// either, uses FIST again as the adjective.
		gc.emptyHandItem = item<Item>("emptyHand", "", "", 0, 0, 0, 16, true);
		torch("torchPine", "PINE", 0, 15, 0, 7, true);
		// An unrevealed lunar torch points to the pine prefab, which the line above registered, so
		// the lookup finds it.
		torch("torchLunar", "LUNAR", 8, 25, 4, 9, false).unrevealedPrefab = prefabsByName["torchPine"].GetComponent<Item>();
		torch("torchSolar", "SOLAR", 16, 35, 7, 13, false);
		gc.wizardDeadTorchPrefab = torch("torchWizardDead", "DEAD", 0, 99, 13, 13, false).gameObject;
		// This overrides the delay of 10 that torch() sets, leaving 0 for the wizard's dead torch
		// alone.
		gc.wizardDeadTorchPrefab.GetComponent<Torch>().torchBurnTimerDelay = 0;
		item<Item>("swordWooden", "SWORD", "WOODEN", 0, 30, 0, 40, true);
		item<Item>("swordIron", "SWORD", "IRON", 6, 40, 0, 64, false);
		item<Item>("swordElvish", "SWORD", "ELVISH", 16, 40, 32, 96, false);
		shield("shieldLeather", "LEATHER", 0, 128, 100);
		shield("shieldBronze", "BRONZE", 6, 120, 80);
		shield("shieldMithril", "MITHRIL", 16, 64, 48);
		gc.goldRingPrefab = item<Ring>("ringGold", "RING", "GOLD", 0, 1, 0, 0, true).gameObject;
		Ring joule = item<Ring>("ringJoule", "RING", "JOULE", 0, 1, 255, 0, true);
		// The joule ring is revealed from the start, with 3 charges and a magical offense of 255.
		joule.charges = 3;
		Ring energy = item<Ring>("ringEnergy", "RING", "ENERGY", 12, 1, 0, 0, false);
		energy.incantation = keywords["JOULE"];
		// Incanting JOULE on an energy ring leads to the joule prefab, and FINAL on the supreme
		// ring leads to ringFinal.
		energy.incantedPrefab = joule.gameObject;
		Ring supreme = item<Ring>("ringSupreme", "RING", "SUPREME", 40, 1, 0, 0, false);
		supreme.incantation = keywords["FINAL"];
		// ringFinal is made and registered right after ringSupreme, so it takes the next prefab
		// index.
		supreme.incantedPrefab = item<Ring>("ringFinal", "RING", "FINAL", 0, 1, 255, 0, true).gameObject;
		item<Item>("flaskAbye", "FLASK", "ABYE", 4, 10, 0, 0, false);
		item<Item>("flaskHale", "FLASK", "HALE", 4, 10, 0, 0, false);
		item<Item>("flaskThews", "FLASK", "THEWS", 8, 10, 0, 0, false);
		gc.emptyFlaskPrefab = item<Item>("flaskEmpty", "FLASK", "EMPTY", 0, 5, 0, 0, true).gameObject;
		item<Item>("scrollSeer", "SCROLL", "SEER", 12, 5, 0, 0, false);
		item<Item>("scrollVision", "SCROLL", "VISION", 8, 5, 0, 0, false);

		PrefabFactory pf = component<PrefabFactory>("PrefabFactory", root);
		// ToArray copies the list, so a prefab registered after this line would be absent from the
		// factory.
		pf.prefabs = prefabs.ToArray();

		// five levels, each with its own seed, creatures and the items they carry (the last creature carries the last item)
		mm.origMazeInfoArray = new OriginalMazeInfo[] {
			level("level0", "73C75D", new object[] { "viper", 3, "spider", 4 }, new object[] { "flaskHale", "shieldLeather", "torchPine", "swordIron", "scrollVision" }),
			level("level1", "C75D0E", new object[] { "knight", 1, "blob", 2, "stoneGiantWithClub", 2, "viper", 3 }, new object[] { "torchLunar", "flaskAbye", "ringEnergy", "scrollSeer", "shieldBronze" }),
			level("level2", "5D0E41", new object[] { "blob", 2, "knightWithShield", 1, "knight", 2, "scorpion", 2, "wizardsImage", 1 }, new object[] { "flaskThews", "torchSolar", "swordElvish", "flaskHale" }),
			level("level3", "0E4189", new object[] { "stoneGiantWithAxe", 2, "knightWithShield", 2, "galdrog", 1, "wrath", 2 }, new object[] { "shieldMithril", "flaskHale", "torchLunar" }),
			level("level4", "418949", new object[] { "wrath", 2, "galdrog", 2, "wizard", 1 }, new object[] { "flaskHale", "ringSupreme" })
		};

		// holes and ladders: a hole down over a hole up with a ladder, at rooms open on both levels
		VerticalFeatureManager vfm = gc.vfManager = component<VerticalFeatureManager>("VerticalFeatureManager", root);
		// Every vertical feature object is made from this one prefab.
		vfm.vfPrefab = vfPrefab;
		// Indexed by level: level 0 drops at (17, 17) into level 1's hole up there, level 1 at
		// (12, 12) into level 2, and level 3 at (16, 13) into level 4. Level 2 has no hole down,
		// so its slot is null and no array below uses it.
		OriginalVerticalFeatures[] down = { holeDown(0, 17, 17), holeDown(1, 12, 12), null, holeDown(3, 16, 13) };
		vfm.origVerticalFeatureArrays = new OrigVerticalFeatureArray[] {
			features(down[0]), features(holeUp(1, 17, 17), down[1]), features(holeUp(2, 12, 12)), features(down[3]), features(holeUp(4, 16, 13))
		};

		// players: the new game's on level 0, the demo's on level 2, the loaded game's
		gc.playerPrefabs = new GameObject[] { player("player", 0, 17, 19, true, 400), player("demoPlayer", 2, 12, 14, true, 4000), player("loadedPlayer", 0, 0, 0, false, 400) };

		// the demo: commands that the demo player carries out on level 2
		string[] demo = { "PULL LEFT TORCH", "USE LEFT", "LOOK", "TURN RIGHT", "MOVE", "TURN AROUND", "MOVE FORWARD", "EXAMINE", "LOOK" };
		// Each line splits on spaces and maps every word through the dictionary, so "PULL LEFT
		// TORCH" gives [PULL, LEFT, TORCH] and "MOVE" gives [MOVE] alone; an unknown word throws
		// KeyNotFoundException here.
		gc.demoCommands = new DemoCommand[demo.Length];
		for (int i = 0; i < demo.Length; i++) {
			gc.demoCommands[i] = new DemoCommand { keywords = Array.ConvertAll(demo[i].Split(' '), word => keywords[word]) };
		}

		// Arguments run as maze-screen object, maze texture, menu, then the top, status and bottom
		// textures; these are the same texture objects the renderers show.
		consolePlayer = new ConsolePlayer(gc.screen.screenSpriteRenderers[3].gameObject, gc.screen.screenSpriteRenderers[3].sprite.texture, gc.menu,
			gc.screen.screenSpriteRenderers[0].sprite.texture, gc.screen.screenSpriteRenderers[1].sprite.texture, gc.screen.screenSpriteRenderers[2].sprite.texture);
		consolePlayer.addMenuSlider('-', '+', "VOLUME", gc.volumeSlider, 0.1f, gc.volumeChanged);
		consolePlayer.addMenuSlider('[', ']', "CREATURE SPEED", gc.creatureSpeedSlider, 1, gc.creatureSpeedChanged);
		consolePlayer.addMenuButton('Q', "QUIT", gc.quitGame);
		consolePlayer.addMenuButton('W', "WEBSITE", website.gotoWebsite);
	}

	/// <summary>
	/// Every scene object is made here: a named GameObject parented under parent with one new T
	/// added.
	/// </summary>
	static T component<T>(string name, GameObject parent) where T : Component, new() {
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go.AddComponent<T>();
	}

	/// <summary>
	/// Adds to both the ordered list and the name map, returning go for chaining.
	/// </summary>
	GameObject prefab(GameObject go) {
		prefabs.Add(go);
		prefabsByName[go.name] = go;
		return go;
	}

	/// <summary>
	/// Returns the stored keyword for name, creating it on first use, but overwrites its directions
	/// (empty when null) and adjectives on every call; a repeated call without lists would clear
	/// lists given earlier.
	/// </summary>
	Keyword keyword(string name, Keyword[] directions = null, params Keyword[] adjectives) {
		Keyword k;
		if (!keywords.TryGetValue(name, out k)) {
			k = keywords[name] = ScriptableObject.CreateInstance<Keyword>();
			k.name = name;
		}
		k.directions = directions ?? new Keyword[0];
		k.adjectives = adjectives;
		return k;
	}

	static Sprite fill(int width, int height, Color color) {
		Texture2D texture = new Texture2D(width, height);
		Color[] pixels = new Color[width * height];
		// Every pixel gets the one colour before the texture takes them.
		Array.Fill(pixels, color);
		texture.SetPixels(pixels);
		return Sprite.Create(texture, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
	}

	static AudioClip clip(string name, float seconds) {
		// seconds * 1000 mono samples at 1000 samples a second, so the clip lasts the given time;
		// for example, 0.5 gives 500 samples.
		return AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false);
	}

	static AudioSource sound(string name, GameObject parent, float seconds) {
		AudioSource source = component<AudioSource>(name, parent);
		source.clip = clip(name, seconds);
		return source;
	}

	SpriteRenderer sprite(string name, GameObject parent) {
		SpriteRenderer sr = component<SpriteRenderer>(name, parent);
		sr.sprite = blankSprite;
		sr.enabled = "icon" != name; // map icons show only on the map
		return sr;
	}

	// 8x8 glyphs, a hex byte a row; the last one draws any other character
	static BitmapManager font() {
		// Each space-separated entry is one glyph of sixteen hex digits. Entries pair by position
		// with the characters below, with 42 of each, so adding a glyph means adding its character
		// at the same place.
		string glyphs = "183C66667E666600 7C66667C66667C00 3C66606060663C00 786C6666666C7800 7E60607860607E00 7E60607860606000 3C66606E66663C00 6666667E66666600 "
			+ "3C18181818183C00 1E0C0C0C0C6C3800 666C7870786C6600 6060606060607E00 63777F6B63636300 66767E7E6E666600 3C66666666663C00 7C66667C60606000 "
			+ "3C666666663C0E00 7C66667C786C6600 3C66603C06663C00 7E18181818181800 6666666666663C00 66666666663C1800 6363636B7F776300 66663C183C666600 "
			+ "6666663C18181800 7E060C1830607E00 3C666E7666663C00 1838181818187E00 3C66060C30607E00 3C66061C06663C00 060E1E667F060600 7E607C0606663C00 "
			+ "3C66607C66663C00 7E660C1818181800 3C66663C66663C00 3C66663E06663C00 0000000000181800 00000000000000FF 1818181800001800 3C66060C18001800 "
			+ "0000007E00000000 0000000000000000";
		string[] rows = glyphs.Split(' ');
		BitmapManager manager = ScriptableObject.CreateInstance<BitmapManager>();
		manager.characters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789._!?- ".ToCharArray();
		manager.bitmaps = new Bitmap[rows.Length];
		for (int i = 0; i < rows.Length; i++) {
			Bitmap bitmap = manager.bitmaps[i] = ScriptableObject.CreateInstance<Bitmap>();
			bitmap.hexValueStrings = new string[8];
			for (int j = 0; j < 8; j++) {
				// Row j is digits 2j and 2j + 1, so row 0 is the first pair and row 7 the last.
				bitmap.hexValueStrings[j] = rows[i].Substring(j * 2, 2);
			}
			// The bool lists are built from hexValueStrings, so this follows the loop that fills
			// them.
			bitmap.createBoolLists();
		}
		return manager;
	}

	// each list is a line through its points (x, y pairs)
	static VectorListArray vectors(params int[][] lists) {
		// Every count and coordinate is written as two upper-case hex digits: the list count, then
		// for each list its point count and its values. For example, ({0, 24, 255, 24}) gives "01"
		// "02" "00" "18" "FF" "18". Values must stay between 0 and 255 to keep the fixed width.
		StringBuilder raw = new StringBuilder(lists.Length.ToString("X2"));
		foreach (int[] list in lists) {
			raw.Append((list.Length / 2).ToString("X2"));
			foreach (int value in list) {
				raw.Append(value.ToString("X2"));
			}
		}
		VectorListArray vla = ScriptableObject.CreateInstance<VectorListArray>();
		vla.rawData = raw.ToString();
		vla.createVectorLists();
		return vla;
	}

	static int[] mirror(int[] points) {
		// The clone leaves the source array intact, because door, passage, wall and peeking are
		// used both plain and mirrored.
		int[] mirrored = (int[])points.Clone();
		for (int i = 0; i < mirrored.Length; i += 2) {
			// Only even indexes are x values; y is kept.
			mirrored[i] = 256 - mirrored[i];
		}
		return mirrored;
	}

	Creature creature(string name, int power, int attackMagical, int defenseMagical, int attackPhysical, int defensePhysical, int moveSpeed, int attackSpeed) {
		// Each creature is registered as a prefab at once, so call order sets its factory index.
		Creature c = prefab(new GameObject(name)).AddComponent<Creature>();
		c.powerLevel = power;
		c.attackStrengthMagical = attackMagical;
		c.defenseStrengthMagical = defenseMagical;
		c.attackStrengthPhysical = attackPhysical;
		c.defenseStrengthPhysical = defensePhysical;
		c.moveSpeed = moveSpeed;
		c.attackSpeed = attackSpeed;
		c.mapPosition = IntVector2.zero();
		c.vla = vectors();
		c.spriteRenderer = sprite("icon", c.gameObject);
		c.audioPlayer = sound("sound", c.gameObject, 0.2f);
		return c;
	}

	// an item object; kept as a prefab unless it is made for a player's backpack
	T item<T>(string name, string type, string adjective, int revealStrength, int weight, int offenseMagical, int offensePhysical, bool revealed, bool isPrefab = true) where T : Item, new() {
		GameObject go = new GameObject(name);
		T i = go.AddComponent<T>();
		// A type or adjective with no keyword falls back as traced for the empty hand: the type
		// becomes FIST, and the adjective becomes the type.
		i.itemType = keywords.ContainsKey(type) ? keywords[type] : keyword("FIST");
		i.adjective = keywords.ContainsKey(adjective) ? keywords[adjective] : i.itemType;
		i.revealStregthRequired = revealStrength;
		i.weight = weight;
		i.offenseMultiplierMagical = offenseMagical;
		i.offenseMultiplierPhysical = offensePhysical;
		i.revealed = revealed;
		i.mapPosition = IntVector2.zero();
		i.vla = vectors();
		i.spriteRenderer = sprite("icon", go);
		i.audioPlayer = sound("sound", go, 0.2f);
		// Backpack copies pass false, so they get no factory index and do not replace the prefab
		// of the same name in prefabsByName.
		if (isPrefab) {
			prefab(go);
		}
		return i;
	}

	Torch torch(string name, string adjective, int revealStrength, int burnTime, int lightMagical, int lightPhysical, bool revealed, bool isPrefab = true) {
		// Every torch weighs 10 and has physical offense 8 and magical offense 0; burnTime and the
		// light values come from the caller.
		Torch t = item<Torch>(name, "TORCH", adjective, revealStrength, 10, 0, 8, revealed, isPrefab);
		t.burnTime = burnTime;
		t.lightMagical = lightMagical;
		t.lightPhysical = lightPhysical;
		t.torchBurnTimerDelay = 10;
		t.deadKeyword = keywords["DEAD"];
		return t;
	}

	void shield(string name, string adjective, int revealStrength, int defenseMagical, int defensePhysical) {
		// Every shield weighs 40 and has physical offense 8; it starts revealed only when its
		// reveal strength is 0, which applies to the leather shield alone.
		Shield s = item<Shield>(name, "SHIELD", adjective, revealStrength, 40, 0, 8, 0 == revealStrength);
		s.defenseMagical = defenseMagical;
		s.defensePhysical = defensePhysical;
	}

	OriginalMazeInfo level(string name, string seed, object[] creatureCounts, object[] itemNames) {
		OriginalMazeInfo info = ScriptableObject.CreateInstance<OriginalMazeInfo>();
		info.name = name;
		info.mazeSeed = seed;
		// Every level has the same size and totals, 32x32 with 500 rooms, 70 doors and 45 secret
		// doors; only the seed, creatures and items differ.
		info.mazeWidth = info.mazeHeight = 32;
		info.mazeTotalRooms = 500;
		info.mazeTotalDoors = 70;
		info.mazeTotalSecretDoors = 45;
		// Names and counts alternate, so { "viper", 3, "spider", 4 } gives two entries. An odd
		// trailing name is dropped by the division, and a count that is not a boxed int throws on
		// the cast.
		info.creatures = new CreatureCount[creatureCounts.Length / 2];
		for (int i = 0; i < info.creatures.Length; i++) {
			info.creatures[i] = new CreatureCount { creature = prefabsByName[(string)creatureCounts[i * 2]].GetComponent<Creature>(), count = (int)creatureCounts[i * 2 + 1] };
		}
		// Each named item is added once, in the order given.
		info.items = Array.ConvertAll(itemNames, n => new ItemCount { item = prefabsByName[(string)n].GetComponent<Item>(), count = 1 });
		// Runs after creatures and items are set, so the item list sees the final arrays.
		info.createItemList();
		return info;
	}

	OriginalVerticalFeatures verticalFeature(int mazeLevel, int x, int y, params verticalFeatureTypes[] types) {
		OriginalVerticalFeatures vf = ScriptableObject.CreateInstance<OriginalVerticalFeatures>();
		// holeUp(1, 17, 17), for example, is named "level1-17-17".
		vf.name = "level" + mazeLevel + "-" + x + "-" + y;
		vf.types = types;
		vf.mazeLevel = mazeLevel;
		vf.mapPosition = new IntVector2(x, y);
		// kHoleDown maps to the hole-down figure, kHoleUp to the hole-up figure, and any other
		// type to the ladder; holeUp(1, 17, 17) therefore gets the hole-up figure and the ladder.
		vf.vlas = Array.ConvertAll(types, t => dungeonVLAs[(int)(verticalFeatureTypes.kHoleDown == t ? dungeonTypeIndex.kHoleDown : verticalFeatureTypes.kHoleUp == t ? dungeonTypeIndex.kHoleUp : dungeonTypeIndex.kLadder)]);
		return vf;
	}

	OriginalVerticalFeatures holeDown(int mazeLevel, int x, int y) {
		return verticalFeature(mazeLevel, x, y, verticalFeatureTypes.kHoleDown);
	}

	OriginalVerticalFeatures holeUp(int mazeLevel, int x, int y) {
		return verticalFeature(mazeLevel, x, y, verticalFeatureTypes.kHoleUp, verticalFeatureTypes.kLadder);
	}

	static OrigVerticalFeatureArray features(params OriginalVerticalFeatures[] vfs) {
		return new OrigVerticalFeatureArray { verticalFeatures = vfs };
	}

	// a player with its hands and backpack; a new player carries a pine torch and a wooden sword
	GameObject player(string name, int mazeLevel, int x, int y, bool equipped, int power) {
		GameObject go = new GameObject(name);
		Player p = go.AddComponent<Player>();
		p.powerLevel = power;
		p.mazeLevel = mazeLevel;
		p.mapPosition = new IntVector2(x, y);
		// Every player template starts facing kUp; the loaded player's level and position stay at
		// 0 and (0, 0).
		p.facingDirection = mazeDirectionIndex.kUp;
		p.spriteRenderer = sprite("icon", go);
		// Hands and backpack are child objects of the player; only the backpack gets items here.
		p.leftHandChild = new GameObject("leftHand");
		p.rightHandChild = new GameObject("rightHand");
		p.backpackChild = new GameObject("backpack");
		foreach (GameObject child in new GameObject[] { p.leftHandChild, p.rightHandChild, p.backpackChild }) {
			child.transform.parent = go.transform;
		}
		p.backpack = new List<Item>();
		if (equipped) {
			// Fresh non-prefab copies, so each equipped template owns its own torch and sword.
			p.backpack.Add(torch("torchPine", "PINE", 0, 15, 0, 7, true, false));
			p.backpack.Add(item<Item>("swordWooden", "SWORD", "WOODEN", 0, 30, 0, 40, true, false));
			foreach (Item i in p.backpack) {
				i.transform.parent = p.backpackChild.transform;
				// The torch's 10 plus the sword's 30 gives an equipped player a starting
				// totalWeight of 40.
				p.totalWeight += i.weight;
			}
		}
		return go;
	}
}
