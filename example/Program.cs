/*
 * Console host that drives the game's scripts through the engine classes: Main feeds each line of
 * standard input to Command, which either prints the active object tree, advances time in whole
 * 0.02 s frames, switches an object on or off, or sends a message to a named object. Start
 * registers the Menu and Game builders in Engine.scenes, so both Engine.Load and a finished
 * LoadLevelAsync reach them by name. Every builder creates its roots inactive, wires the
 * components' fields, and activates the roots only at the end, so each Awake and OnEnable already
 * sees its references set.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// The start: does Unity's part for the game's scripts. It builds the Menu and Game scenes as Unity
/// loads them, runs frames of 0.02 s and turns typed lines into taps.
/// </summary>
public static class Program
{
    static void Main()
    {
        Start();
        string line;
        // ReadLine gives null at the end of input, so a piped file of commands runs to its end and
        // the program exits.
        while ((line = Console.ReadLine()) != null)
        {
            Command(line);
        }
    }

    /// <summary>
    /// Registers the scene builders and opens the Menu.
    /// </summary>
    public static void Start()
    {
        // float.TryParse in Command and the number formats in Show use the current culture, so
        // this makes "wait 0.5" parse and the printed numbers use a dot on any machine.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Engine.scenes["Menu"] = Menu;
        // A lambda is needed because Game has an optional parameter and so does not convert to
        // Action; every scene load therefore builds Game with clearPrefsOnStart false.
        Engine.scenes["Game"] = () => Game();
        Engine.Load("Menu");
    }

    /// <summary>
    /// One typed line: OBJECT METHOD [VALUE], OBJECT on|off, wait SECONDS or show.
    /// </summary>
    public static void Command(string line)
    {
        // RemoveEmptyEntries lets extra spaces through; a blank line yields no words and matches
        // no branch, so it does nothing and prints nothing.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 1 && words[0] == "show")
        {
            Engine.Roots().ForEach(root => Show(root.transform, ""));
        }
        else if (words.Length == 2 && words[0] == "wait" && float.TryParse(words[1], out float seconds))
        {
            // Seconds become a rounded count of 0.02 s frames: wait 1 gives 50 frames and wait 0.1
            // gives 5, while zero or a negative value gives none. A "wait" whose second word is
            // not a number falls through to the message branch instead.
            for (int frame = (int)Math.Round(seconds / 0.02); frame > 0; frame--)
                Engine.Frame(0.02f);
        }
        else if (words.Length == 2 && (words[1] == "on" || words[1] == "off"))
        {
            // Any object with the name is taken, active or not, since switching an inactive one on
            // is the point; with repeated names the first in creation order wins. Because this
            // branch comes first, a method named on or off cannot be sent.
            GameObject target = Engine.objects.FirstOrDefault(o => o.name == words[0]);
            if (target)
                target.SetActive(words[1] == "on");
            else
                Console.WriteLine("No object " + words[0]);
        }
        else if (words.Length == 2 || words.Length == 3)
        {
            // Only an object active in the hierarchy is chosen, so children of a hidden panel
            // cannot receive a message until the panel is shown.
            GameObject target = Engine.objects.FirstOrDefault(o => o.name == words[0] && o.activeInHierarchy);
            // A third word that parses as int is sent as an int, anything else as a string; for
            // example "SimpleItem X 5" sends 5 and "SimpleItem X five" sends "five". With two
            // words the value is null, and Call passes it only to a method that takes a parameter.
            object value = words.Length == 2 ? null : int.TryParse(words[2], out int number) ? number : words[2];
            if (target)
                target.SendMessage(words[1], value);
            else
                Console.WriteLine("No active object " + words[0]);
        }
        else if (words.Length > 0)
        {
            // Reached for four or more words, or for a single word other than show.
            Console.WriteLine("Commands: OBJECT METHOD [VALUE], OBJECT on|off, wait SECONDS, show");
        }
    }

    /// <summary>
    /// An active object, indented under its parent, with its position, labels, sprites and sounds.
    /// </summary>
    static void Show(Transform transform, string indent)
    {
        GameObject gameObject = transform.gameObject;
        // An inactive object returns before its children, so an active child under an inactive
        // parent is not printed either.
        if (!gameObject.activeSelf)
            return;

        Vector3 p = transform.position;
        // The position is the world position summed through the parents, with up to two decimals;
        // Lane0 under MoveContainer prints (-2, 0, 0).
        string line = $"{indent}{gameObject.name} ({p.x:0.##}, {p.y:0.##}, {p.z:0.##})";
        // Only the z angle is printed, and only when it is nonzero; it is the transform's own
        // rotation, not its parents'.
        if (transform.rotation.eulerAngles.z != 0)
            line += $" turned {transform.rotation.eulerAngles.z:0.#}";
        foreach (UILabel label in gameObject.GetComponents<UILabel>())
            line += $" \"{label.text}\"";
        foreach (UI2DSprite sprite in gameObject.GetComponents<UI2DSprite>())
            line += $" sprite {(sprite.sprite2D ? sprite.sprite2D.name : "none")} fill {sprite.fillAmount:0.##}";
        foreach (AudioSource source in gameObject.GetComponents<AudioSource>())
        {
            // For the player's engine source as Game builds it, this reads [audio engine_idle
            // playing loop pitch 1 volume 1]: clip set, Play called, loop on, nothing muted,
            // disabled or played as a one-shot.
            line += $" [audio {(source.clip ? source.clip.name : "none")}{(source.isPlaying ? " playing" : "")}{(source.loop ? " loop" : "")}"
                + $"{(source.mute ? " muted" : "")}{(source.enabled ? "" : " disabled")} pitch {source.pitch:0.##} volume {source.volume:0.##}"
                + $"{(source.lastOneShot ? " last one-shot " + source.lastOneShot.name : "")}]";
        }
        Console.WriteLine(line);

        // Children print in the order they were parented, two spaces deeper per level.
        foreach (Transform child in transform.children)
            Show(child, indent + "  ");
    }

    /// <summary>
    /// The Menu scene: the loading overlay, kept across scenes, and the Play button.
    /// </summary>
    public static void Menu()
    {
        GameObject loading = Root("LoadingScreen");
        // The fields are assigned while the root is still inactive, so nothing on it wakes until
        // Activate at the end.
        LoadingScreen screen = loading.AddComponent<LoadingScreen>();
        screen.dontDestroy = true;
        screen.loadingScreen = Child(loading, "Overlay");
        screen.loadingLabel = Label(screen.loadingScreen, "LoadingLabel");

        GameObject play = Root("Play");
        play.AddComponent<LoadLevelOnClickAsync>().levelName = "Game";

        // Activation runs Awake, then OnEnable, root by root in this order; Start comes only with
        // the next Engine.Frame.
        Activate(loading, play);
    }

    /// <summary>
    /// The Game scene; its roots wake in the order Unity's scene gives them.
    /// </summary>
    public static void Game(bool clearPrefsOnStart = false)
    {
        // Roots are activated in the order they are created here, so AdMob's Awake sets
        // AdMob.Instance before any later root wakes.
        GameObject ads = Root("AdMob");
        ads.AddComponent<AdMob>();

        GameObject audio = Root("LuxAudioPlayer");
        LuxAudioPlayer audioPlayer = audio.AddComponent<LuxAudioPlayer>();
        audioPlayer.oneShotSoundsSource = audio.AddComponent<AudioSource>();
        audioPlayer.loopSoundSource = audio.AddComponent<AudioSource>();
        // The array holds the same two component objects as the fields above, not copies, so a
        // change made through either is seen through both.
        audioPlayer.sources = new[] { audioPlayer.oneShotSoundsSource, audioPlayer.loopSoundSource };

        GameObject ui = Root("GameUIController");
        // Speedometer and Needle carry no components; only the needle's Transform is handed over.
        ui.AddComponent<GameUIController>().speedometerSprite = Child(Child(ui, "Speedometer"), "Needle").transform;

        GameObject score = Root("BestScore");
        BestScore bestScore = score.AddComponent<BestScore>();
        bestScore.currentScoreLabel = Label(score, "Score");
        bestScore.bestScoreLabel = Label(score, "Best");

        GameObject select = Root("MakeSelect");
        MakeSelect makeSelect = select.AddComponent<MakeSelect>();
        makeSelect.gameOverPanel = Hidden(select, "GameOverPanel");
        // The Home button is active itself but sits under the hidden panel, so its loader wakes
        // only when the panel is shown.
        Child(makeSelect.gameOverPanel, "Home").AddComponent<LoadLevelOnClickAsync>().levelName = "Menu";

        GameObject simple = Root("SimpleItem");
        LockItem simpleItem = simple.AddComponent<LockItem>();
        // Both lock items start locked with indexes 1 and 2; only the shop item sets typeLock, so
        // the simple item keeps whatever LockItem starts with.
        simpleItem.lockOnStart = true;
        simpleItem.itemIndex = 1;

        GameObject shop = Root("ShopItem");
        LockItem shopItem = shop.AddComponent<LockItem>();
        shopItem.typeLock = TypeOfLock.Shop;
        shopItem.lockOnStart = true;
        shopItem.itemIndex = 2;

        GameObject reward = Root("RewardItem");
        TimeBasedItem rewardItem = reward.AddComponent<TimeBasedItem>();
        rewardItem.available = true;
        rewardItem.timeIndicator = Child(reward, "Indicator").AddComponent<UI2DSprite>();
        rewardItem.availableEffect = Child(reward, "Effect");
        rewardItem.timerLabel = Label(reward, "Timer");

        GameObject controller = Root("RewardedVideoController");
        RewardedVideoController videoController = controller.AddComponent<RewardedVideoController>();
        // The builder registered in Start always leaves this false; only a direct Game(true) call
        // sets it.
        videoController.clearPrefsOnStart = clearPrefsOnStart;
        videoController.lockItems.Add(simpleItem);
        videoController.lockItems.Add(shopItem);
        videoController.currencyLabel = Label(controller, "Coins");
        videoController.simpleLockUI = Hidden(controller, "SimpleLock");
        videoController.simpleLockDialogUI = Hidden(controller, "SimpleLockDialog");
        videoController.shopLockUI = Hidden(controller, "ShopLock");
        videoController.shopLockDialogUI = Hidden(controller, "ShopLockDialog");
        videoController.currentLockItemPriceLabel = Label(videoController.shopLockDialogUI, "Price");
        videoController.buyPriceLabel = Label(videoController.shopLockDialogUI, "BuyPrice");
        videoController.rewardDialogUI = Hidden(controller, "RewardDialog");
        videoController.rewardAmountLabel = Label(videoController.rewardDialogUI, "RewardAmount");
        // Clips and sprites are plain named objects; Show prints those names, which is how sound
        // and sprite changes can be followed in the output.
        videoController.successSound = new AudioClip { name = "success" };
        videoController.denySound = new AudioClip { name = "deny" };

        GameObject world = Root("MakeGame");
        MakeGame game = world.AddComponent<MakeGame>();
        game.TransmissionState = Child(ui, "Transmission").AddComponent<UI2DSprite>();
        // The chained assignment makes sprite2D and moveOff the same Sprite object, so the
        // indicator starts out showing move_off.
        game.TransmissionState.sprite2D = game.moveOff = new Sprite { name = "move_off" };
        game.moveOn = new Sprite { name = "move_on" };
        game.keyState = Child(ui, "Key").AddComponent<UI2DSprite>();
        game.keyState.sprite2D = new Sprite { name = "key_off" };
        game.startMotor = new Sprite { name = "key_on" };
        game.startEngine = new AudioClip { name = "engine_start" };
        game.engineIdle = new AudioClip { name = "engine_idle" };
        game.seaSound = new AudioClip { name = "sea" };
        game.maxSpeed = 10;
        game.turnSpeed = 5;

        // The player drives in the middle of three lanes; the Destroyer follows behind it.
        game.moveContainer = Child(world, "MoveContainer");
        game.player = Child(game.moveContainer, "Player");
        game.engineWaterBike = game.player.AddComponent<AudioSource>();
        game.engineWaterBike.clip = game.engineIdle;
        game.engineWaterBike.loop = true;
        // Play only sets a flag on this host, so show reports the idle loop as playing from the
        // start, before any script runs.
        game.engineWaterBike.Play();
        game.positionPoints = new Transform[3];
        for (int lane = 0; lane < 3; lane++)
            game.positionPoints[lane] = Child(game.moveContainer, "Lane" + lane, new Vector3(lane * 2 - 2, 0, 0)).transform;
        GameObject destroyer = Child(game.moveContainer, "Destroyer", new Vector3(0, 0, -5));
        destroyer.AddComponent<Destroyer>();
        Collider trigger = destroyer.AddComponent<Collider>();
        trigger.isTrigger = true;
        // The box spans x from -4 to 4, covering all three lanes. With a default 1 x 1 x 1
        // collider, a boat at x -2 overlaps it when |dx| * 2 < 9 and |dz| < 1. It is the only
        // trigger built here, so boat and island colliders never fire against each other.
        trigger.size = new Vector3(8, 2, 1);

        // Each level has an oncoming boat in the left lane and an island in the right one.
        game.gameItems = new GameObject[4];
        game.rudders = new GameObject[4];
        for (int level = 0; level < 4; level++)
        {
            // One bare rudder object per level under the player, matched to gameItems by index.
            game.rudders[level] = Child(game.player, "Rudder" + level);
            // Each level root is hidden, so its Boat behaviour does not wake, update or move until
            // that level is activated.
            game.gameItems[level] = Hidden(world, "Level" + level);
            GameObject boat = Child(game.gameItems[level], "Boat", new Vector3(-2, 0, 20));
            boat.AddComponent<Boat>().speed = 0.1f;
            // The tagged collider sits two levels below the boat, and follows it because positions
            // add up along parents.
            Collide(Child(Child(boat, "Hull"), "BoatCollider"), "Boat");
            // The island sits in the right lane, 10 further ahead than the boat's z of 20.
            Collide(Child(game.gameItems[level], "Island", new Vector3(2, 0, 30)), "Island");
        }

        // The shop item stays inactive: the item carousel shows one item at a time.
        Activate(ads, audio, ui, score, select, simple, reward, controller, world);
    }

    /// <summary>
    /// Roots are built inactive and activated once their fields are set, as in a scene load.
    /// </summary>
    static GameObject Root(string name)
    {
        GameObject root = new GameObject(name);
        // Deactivated before any component is added, because AddComponent wakes a behaviour at
        // once on an active object.
        root.SetActive(false);
        return root;
    }

    static void Activate(params GameObject[] roots)
    {
        foreach (GameObject root in roots)
            root.SetActive(true);
    }

    static GameObject Child(GameObject parent, string name, Vector3 position = default)
    {
        GameObject child = new GameObject(name);
        // Children start active themselves, so they become active in the hierarchy exactly when
        // their root does.
        child.transform.parent = parent.transform;
        // Set after parenting and read as relative to the parent, so Boat's (-2, 0, 20) is an
        // offset inside its level.
        child.transform.localPosition = position;
        return child;
    }

    static GameObject Hidden(GameObject parent, string name)
    {
        GameObject child = Child(parent, name);
        // The parent root is still inactive here, so SetActive(false) sees no change in
        // activeInHierarchy and sends no OnDisable.
        child.SetActive(false);
        return child;
    }

    /// <summary>
    /// Each label gets its own child object named after it.
    /// </summary>
    static UILabel Label(GameObject parent, string name) => Child(parent, name).AddComponent<UILabel>();

    static void Collide(GameObject gameObject, string tag)
    {
        // The tag is what CompareTag reads when OnTriggerEnter arrives; Collider is not a
        // MonoBehaviour, so adding it wakes nothing.
        gameObject.tag = tag;
        gameObject.AddComponent<Collider>();
    }
}
