/*
 * Drives the example game through text commands, one scene and tap at a time, and checks what ends
 * up on objects, audio sources, labels and PlayerPrefs. Each line handed to Run goes to
 * Program.Command. As used here, a line is either an object name followed by a method name and an
 * optional argument, or "wait" with a number of seconds. The helpers look objects up by name in
 * the shared Engine.objects list. Tests share static state (Engine, PlayerPrefs, Console output,
 * singletons), so the assembly turns off parallel test runs and every test rebuilds that state in
 * the constructor.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The ten jobs, each played through the example's scenes with the taps and frames a user gives,
/// then the branches and error paths they rest on. Every test starts in the Menu with empty
/// PlayerPrefs.
/// </summary>
public class JobTests
{
    /// <summary>
    /// Receives all Console output once the constructor redirects it here. The missing-clip test
    /// searches this text for warning messages.
    /// </summary>
    readonly StringWriter log = new StringWriter();

    /// <summary>
    /// xUnit builds a new instance for each test, so this runs before every test. Console is
    /// redirected first so that output from start-up is captured. Prefs are cleared before
    /// Engine.Reset and Program.Start so that start-up reads no stored coins, locks or timers.
    /// </summary>
    public JobTests()
    {
        Console.SetOut(log);
        PlayerPrefs.DeleteAll();
        Engine.Reset();
        Program.Start();
    }

    /// <summary>
    /// Commands run strictly in the given order. A wait advances the simulation, so the state after
    /// a line depends on every line before it.
    /// </summary>
    static void Run(params string[] lines)
    {
        foreach (string line in lines)
            Program.Command(line);
    }

    /// <summary>
    /// Taps Play in the menu and waits 3 s. The loading test shows the overlay still up at 1.5 s
    /// and gone by 3 s, so the Game scene is ready when this returns.
    /// </summary>
    static void OpenGame() => Run("Play OnClick", "wait 3");

    /// <summary>
    /// First throws if no object has the name. If several share a name, the earliest one in
    /// Engine.objects is returned.
    /// </summary>
    static GameObject Find(string name) => Engine.objects.First(o => o.name == name);

    static string Text(string name) => Find(name).GetComponent<UILabel>().text;

    /// <summary>
    /// The ?. makes this null when the source has played no one-shot yet.
    /// </summary>
    static string LastSound(string name) => Find(name).GetComponent<AudioSource>().lastOneShot?.name;

    /// <summary>
    /// World z is used as the distance driven, since the move container advances along z.
    /// </summary>
    static float Z(string name) => Find(name).transform.position.z;

    // 1. Driving
    [Fact]
    public void Driving_starts_the_engine_and_moves_forward_at_the_level_speed()
    {
        OpenGame();
        Run("MakeGame Open 2");
        AudioSource loop = LuxAudioPlayer.Instance.loopSoundSource;
        Assert.True(Find("Level2").activeSelf);
        Assert.True(loop.isPlaying && loop.loop);
        Assert.Equal("sea", loop.clip.name);
        Assert.Equal("engine_start", LuxAudioPlayer.Instance.oneShotSoundsSource.lastOneShot.name);
        Assert.Equal("key_on", Find("Key").GetComponent<UI2DSprite>().sprite2D.name);

        // The 0.3 s wait comes first because a gear tap right after Open is ignored, as the taps
        // test shows.
        Run("wait 0.3", "MakeGame ChangeSpeedMovement", "wait 1");
        Assert.Equal("move_on", Find("Transmission").GetComponent<UI2DSprite>().sprite2D.name);
        float start = Z("MoveContainer");
        Run("wait 1");
        // Expected distance per second at level 2 is 10 × (1 + 2/3.5) ≈ 15.714.
        float speed = 10 * (1 + 2 / 3.5f);
        Assert.InRange(Z("MoveContainer") - start, speed - 0.01f, speed + 0.01f);
        // The score follows distance × 0.25. It may lag by one because of integer truncation, so 1
        // below is accepted.
        Assert.InRange(int.Parse(Text("Score")), (int)(Z("MoveContainer") * 0.25f) - 1, (int)(Z("MoveContainer") * 0.25f));
        // For speed ≈ 15.714, the needle sits at 132 − 78.57 ≈ 53.43 degrees.
        Assert.Equal(132 - speed * 5, Find("Needle").transform.localRotation.eulerAngles.z, 2);
        // Engine pitch rises with speed: 1 + 15.714 × 0.05 ≈ 1.786.
        Assert.Equal(1 + speed * 0.05f, Find("Player").GetComponent<AudioSource>().pitch, 3);
        Assert.True(Find("Speedometer").activeSelf);

        // A second tap shifts back to neutral. After half a second, z must not change at all.
        Run("MakeGame ChangeSpeedMovement", "wait 0.5");
        Assert.Equal("move_off", Find("Transmission").GetComponent<UI2DSprite>().sprite2D.name);
        start = Z("MoveContainer");
        Run("wait 0.5");
        Assert.Equal(start, Z("MoveContainer"));
    }

    // 2. Lane change
    [Fact]
    public void Lane_change_moves_the_player_to_the_next_lane_leaning_the_rudder()
    {
        OpenGame();
        Run("MakeGame Open 2", "wait 0.3", "MakeGame ChangeSpeedMovement", "wait 0.5", "MakeGame SelectTurnLeft", "wait 0.06");
        // The expected offset is written as 3 × 0.02 × 10 = −0.6 after the 0.06 s wait, so the
        // turn is still in progress.
        Assert.Equal(-3 * 0.02f * 10, Find("Player").transform.localPosition.x, 3);
        // The rudder leans by seven times the lateral offset: 0.6 × 7 = 4.2 degrees.
        Assert.Equal(3 * 0.02f * 10 * 7, Find("Rudder2").transform.rotation.eulerAngles.z, 3);

        Run("wait 0.5");
        // After another 0.5 s the turn has finished exactly on Lane0 and the rudder is straight
        // again.
        Assert.True(Find("Player").transform.position == Find("Lane0").transform.position);
        Assert.Equal(0, Find("Rudder2").transform.rotation.eulerAngles.z);
    }

    // 3. Game over
    [Fact]
    public void Game_over_pays_the_score_keeps_the_best_and_stops_the_game()
    {
        OpenGame();
        // Prefs start empty, so the paid-out coins and the new best both equal this run's score.
        Run("MakeGame Open 2", "wait 0.3", "MakeGame ChangeSpeedMovement", "wait 2", "MakeGame GameOver");
        int score = int.Parse(Text("Score"));
        Assert.True(score > 0);
        Assert.Equal(score.ToString(), Text("Coins"));
        Assert.Equal(score, PlayerPrefs.GetInt("shopcurrency"));
        Assert.Equal(score.ToString(), Text("Best"));
        Assert.Equal(score, PlayerPrefs.GetInt("bestscore"));
        Assert.True(Find("GameOverPanel").activeInHierarchy);
        // Game over mutes every registered source and freezes time through timeScale 0.
        Assert.All(LuxAudioPlayer.Instance.sources, source => Assert.True(source.mute));
        Assert.Equal(0, Time.timeScale);
    }

    // 4. Oncoming boats
    [Fact]
    public void The_destroyer_removes_boats_and_islands_and_leaves_other_tags()
    {
        OpenGame();
        Run("MakeGame Open 1");
        // Level1's first child is taken as the boat and its second as the island.
        GameObject boat = Find("Level1").transform.children[0].gameObject;
        GameObject island = Find("Level1").transform.children[1].gameObject;
        // An untagged object with a collider, placed right on the Destroyer, checks that only
        // boats and islands are removed.
        GameObject rock = new GameObject("Rock");
        rock.AddComponent<Collider>();
        rock.transform.position = Find("Destroyer").transform.position;

        Run("wait 0.5");
        // Boats move even while the player is idle: 20 − 0.1 × 25 = 17.5 after half a second.
        Assert.Equal(20 - 0.1f * 25, boat.transform.position.z, 3);
        Run("MakeGame ChangeSpeedMovement", "wait 4");
        // Once destroyed, the objects compare equal to null.
        Assert.True(boat == null);
        Assert.True(island == null);
        Assert.DoesNotContain(Engine.objects, o => o.name == "BoatCollider" && o.activeInHierarchy);
        Assert.True(rock != null);
    }

    // 5. Level loading
    [Fact]
    public void Loading_shows_the_overlay_with_dots_and_outlasts_the_scene_change()
    {
        // Halfway through loading, the overlay is up and one dot has been added.
        Run("Play OnClick", "wait 1.5");
        Assert.True(Find("Overlay").activeSelf);
        Assert.Equal("Loading.", Text("LoadingLabel"));

        Run("wait 1.5");
        Assert.False(Find("Overlay").activeSelf);
        // After the scene change, the overlay is hidden and the label is reset to no dots.
        Assert.Equal("Loading", Text("LoadingLabel"));
        Assert.DoesNotContain(Engine.objects, o => o.name == "Play");
        Assert.Contains(Engine.objects, o => o.name == "MakeGame");

        Run("MakeGame GameOver", "Home OnClick", "wait 3");
        Assert.Contains(Engine.objects, o => o.name == "Play");
        // Going back to the menu must not create a second loading screen. The one from before the
        // first load carries over.
        Assert.Single(Engine.objects, o => o.name == "LoadingScreen");
    }

    // 6. Sounds
    [Fact]
    public void Sounds_loop_on_the_shared_source_or_their_own_object_and_follow_the_settings()
    {
        OpenGame();
        Run("MakeGame Open 0");
        LuxAudioPlayer sounds = LuxAudioPlayer.Instance;
        AudioClip start = MakeGame.Instance.startEngine;
        // With the sea loop already playing, this call without a key leaves the shared source on
        // "sea".
        sounds.PlayLoopSound(start);
        Assert.Equal("sea", sounds.loopSoundSource.clip.name);

        // A key makes a separate object named "LoopSoundObject_" plus the key, with its own
        // looping source.
        sounds.PlayLoopSound(start, 0, "boost");
        AudioSource boost = Find("LoopSoundObject_boost").GetComponent<AudioSource>();
        Assert.True(boost.isPlaying && boost.loop);
        Assert.Equal("engine_start", boost.clip.name);
        // Pitch is checked only on the shared source. Volume is checked on both the shared and the
        // keyed sources, and mute is checked on every source.
        sounds.SetLoopPitch(2);
        sounds.SetLoopVolume(0.5f);
        sounds.MuteSounds(true);
        Assert.Equal(2, sounds.loopSoundSource.pitch);
        Assert.Equal(0.5f, sounds.loopSoundSource.volume);
        Assert.Equal(0.5f, boost.volume);
        Assert.All(sounds.sources, source => Assert.True(source.mute));

        // The keyed object is gone after one short wait, and the keyless stop halts the shared
        // source.
        sounds.StopLoopSound("boost");
        sounds.StopLoopSound();
        Run("wait 0.02");
        Assert.True(boost == null);
        Assert.False(sounds.loopSoundSource.isPlaying);

        // A delay of 1 s postpones the start: the source is silent at 0.9 s and playing at 1.1 s,
        // now with the new clip.
        sounds.PlayLoopSound(start, 1);
        Run("wait 0.9");
        Assert.False(sounds.loopSoundSource.isPlaying);
        Run("wait 0.2");
        Assert.True(sounds.loopSoundSource.isPlaying);
        Assert.Equal("engine_start", sounds.loopSoundSource.clip.name);

        sounds.StopLoopSound();
        sounds.PlayLoopSound(start, 1);
        // Stopping during the delay cancels the pending start, so nothing plays after 1.2 s.
        sounds.StopLoopSound();
        Run("wait 1.2");
        Assert.False(sounds.loopSoundSource.isPlaying);
    }

    // 7. Video reward
    [Fact]
    public void The_video_reward_pays_300_then_waits_an_hour_across_restarts()
    {
        OpenGame();
        // The effect marks a reward that is ready to collect.
        Assert.True(Find("Effect").activeSelf);
        Run("RewardItem ShowUserDialog");
        Assert.True(Find("RewardDialog").activeSelf);
        Assert.Equal("+300", Text("RewardAmount"));

        Run("RewardedVideoController RewardDialogYes", "wait 0.1");
        Assert.Equal("300", Text("Coins"));
        Assert.Equal(300, PlayerPrefs.GetInt("shopcurrency"));
        Assert.False(Find("RewardDialog").activeSelf);
        Assert.False(Find("Effect").activeSelf);
        // Right after payment a one-hour countdown starts, shown as minutes:seconds, and the fill
        // is near empty.
        Assert.Matches("^59:5[0-9]$", Text("Timer"));
        Assert.InRange(Find("Indicator").GetComponent<UI2DSprite>().fillAmount, 0, 0.01f);

        // The claim time is stored as DateTime.ToBinary text. Moving it 3601 s into the past and
        // restarting shows that the wait is computed from the stored time.
        PlayerPrefs.SetString("timebaseditem_0", DateTime.Now.AddSeconds(-3601).ToBinary().ToString());
        Engine.Reset();
        Program.Start();
        OpenGame();
        Assert.True(Find("Effect").activeSelf);
        Assert.False(Find("Timer").activeSelf);
        Assert.Equal(1, Find("Indicator").GetComponent<UI2DSprite>().fillAmount);
    }

    // 8. Video lock
    [Fact]
    public void A_watched_video_unlocks_the_simple_item_for_good()
    {
        OpenGame();
        Assert.True(Find("SimpleLock").activeSelf);
        Run("SimpleItem ShowLockDialog");
        Assert.True(Find("SimpleLockDialog").activeSelf);

        Run("RewardedVideoController SimpleLockDialogYes");
        Assert.False(Find("SimpleLock").activeSelf);
        Assert.False(Find("SimpleLockDialog").activeSelf);
        // Unlocking is stored under lockitem_1 and costs no coins.
        Assert.Equal(1, PlayerPrefs.GetInt("lockitem_1"));
        Assert.Equal("success", LastSound("RewardedVideoController"));
        Assert.Equal("0", Text("Coins"));
    }

    // 9. Shop lock
    [Fact]
    public void The_shop_item_is_bought_for_its_price()
    {
        PlayerPrefs.SetInt("shopcurrency", 150);
        OpenGame();
        // These commands hide the simple item and show the shop item.
        Run("SimpleItem off", "ShopItem on");
        Assert.False(Find("SimpleLock").activeSelf);
        Assert.True(Find("ShopLock").activeSelf);
        Run("ShopItem ShowLockDialog");
        Assert.True(Find("ShopLockDialog").activeSelf);
        Assert.Equal("100", Text("Price"));
        Assert.Equal("-100", Text("BuyPrice"));

        Run("RewardedVideoController ShopLockDialogYes");
        // 150 − 100 = 50 remain, both on screen and in prefs.
        Assert.Equal("50", Text("Coins"));
        Assert.Equal(50, PlayerPrefs.GetInt("shopcurrency"));
        Assert.Equal(1, PlayerPrefs.GetInt("lockitem_2"));
        Assert.False(Find("ShopLock").activeSelf);
        Assert.False(Find("ShopLockDialog").activeSelf);
        Assert.Equal("success", LastSound("RewardedVideoController"));
    }

    // 10. Coins
    [Fact]
    public void Coins_are_loaded_at_start_and_wiped_with_clearPrefsOnStart()
    {
        PlayerPrefs.SetInt("shopcurrency", 70);
        PlayerPrefs.SetInt("lockitem_1", 1);
        OpenGame();
        Assert.Equal("70", Text("Coins"));
        Assert.False(Find("SimpleLock").activeSelf);

        Engine.Reset();
        Program.Start();
        // The Game scene factory is replaced so that the next load clears prefs at start.
        Engine.scenes["Game"] = () => Program.Game(clearPrefsOnStart: true);
        OpenGame();
        Assert.Equal("0", Text("Coins"));
        // The default −1 comes back, which shows that the coins key itself was deleted.
        Assert.Equal(-1, PlayerPrefs.GetInt("shopcurrency", -1));
        Assert.True(Find("SimpleLock").activeSelf);
    }

    // MakeGame: taps it ignores
    [Fact]
    public void Driving_taps_wait_for_the_engine_and_turns_stay_between_the_outer_lanes()
    {
        OpenGame();
        // The gear tap comes 0 s after Open and is ignored, so the transmission stays off.
        Run("MakeGame Open 2", "MakeGame ChangeSpeedMovement", "wait 0.1");
        Assert.Equal("move_off", Find("Transmission").GetComponent<UI2DSprite>().sprite2D.name);

        Run("wait 0.1", "MakeGame SelectTurnLeft", "wait 0.5");
        // A turn while standing still leaves the player in the middle lane.
        Assert.Equal(0, Find("Player").transform.localPosition.x);

        Run("MakeGame ChangeSpeedMovement", "MakeGame SelectTurnLeft", "MakeGame SelectTurnRight", "wait 0.5");
        // The right tap arrives while the left turn is running and is ignored, so the player ends
        // on the left lane at −2.
        Assert.Equal(-2, Find("Player").transform.localPosition.x);
        Run("MakeGame SelectTurnLeft", "wait 0.5", "MakeGame SelectTurnRight", "wait 0.5");
        Assert.Equal(0, Find("Player").transform.localPosition.x, 4);
        Run("MakeGame SelectTurnRight", "wait 0.5", "MakeGame SelectTurnRight", "wait 0.5");
        // Two rights from the middle stop at the right lane, 2, because the second right has no
        // lane beyond it.
        Assert.Equal(2, Find("Player").transform.localPosition.x, 4);
    }

    // MakeGame: the first two levels
    [Fact]
    public void Levels_0_and_1_run_without_speedometer_or_engine_sound()
    {
        OpenGame();
        Run("MakeGame Open 1");
        Assert.False(Find("Speedometer").activeSelf);
        // On these levels the engine source is disabled rather than just silent.
        Assert.False(Find("Player").GetComponent<AudioSource>().enabled);
    }

    // BestScore
    [Fact]
    public void A_lower_score_keeps_the_best_score()
    {
        PlayerPrefs.SetInt("bestscore", 1000);
        OpenGame();
        Assert.Equal("1000", Text("Best"));
        Run("MakeGame Open 2", "wait 0.3", "MakeGame ChangeSpeedMovement", "wait 1", "MakeGame GameOver");
        Assert.Equal("1000", Text("Best"));
        Assert.Equal(1000, PlayerPrefs.GetInt("bestscore"));
    }

    // Locks: what is refused
    [Fact]
    public void The_shop_with_too_few_coins_denies_and_stays_locked()
    {
        PlayerPrefs.SetInt("shopcurrency", 99);
        OpenGame();
        // 99 coins are one short of the price of 100.
        Run("SimpleItem off", "ShopItem on", "ShopItem ShowLockDialog", "RewardedVideoController ShopLockDialogYes");
        Assert.Equal("deny", LastSound("RewardedVideoController"));
        Assert.Equal("99", Text("Coins"));
        Assert.True(Find("ShopLock").activeSelf);
        Assert.Equal(0, PlayerPrefs.GetInt("lockitem_2"));
    }

    [Fact]
    public void A_video_not_shown_denies_closes_the_dialogs_and_stays_locked()
    {
        OpenGame();
        // With rewarded video turned off, the video counts as not shown.
        AdMob.Instance.useRewardBasedVideo = false;
        Run("SimpleItem ShowLockDialog", "RewardedVideoController SimpleLockDialogYes");
        Assert.Equal("deny", LastSound("RewardedVideoController"));
        Assert.False(Find("SimpleLockDialog").activeSelf);
        Assert.True(Find("SimpleLock").activeSelf);
        Assert.Equal(0, PlayerPrefs.GetInt("lockitem_1"));
    }

    // TimeBasedItem
    [Fact]
    public void A_tap_on_the_reward_while_it_waits_is_denied()
    {
        PlayerPrefs.SetString("timebaseditem_0", DateTime.Now.AddSeconds(-1800).ToBinary().ToString());
        OpenGame();
        // Half of the hour has passed, so the timer reads about 30 minutes and the fill is about
        // 0.5.
        Assert.Matches("^(29:5[0-9]|30:00)$", Text("Timer"));
        Assert.InRange(Find("Indicator").GetComponent<UI2DSprite>().fillAmount, 0.49f, 0.51f);
        Run("RewardItem ShowUserDialog");
        Assert.Equal("deny", LastSound("RewardedVideoController"));
        Assert.False(Find("RewardDialog").activeSelf);
    }

    // Loading
    [Fact]
    public void An_empty_levelName_loads_nothing_and_the_dots_start_again_after_three()
    {
        // An empty level name means the tap starts no load and never raises the overlay.
        Find("Play").GetComponent<LoadLevelOnClickAsync>().levelName = "";
        Run("Play OnClick", "wait 0.1");
        Assert.False(Application.isLoadingLevel);
        Assert.False(Find("Overlay").activeSelf);

        // The coroutine is started by name. The dots grow one per second up to three, then wrap
        // back to none.
        LoadingScreen.Instance.StartCoroutine("LabelUpdate");
        Run("wait 3");
        Assert.Equal("Loading...", Text("LoadingLabel"));
        Run("wait 1");
        Assert.Equal("Loading", Text("LoadingLabel"));
    }

    // LuxAudioPlayer
    [Fact]
    public void Unknown_or_missing_clips_only_warn()
    {
        OpenGame();
        // engine_idle is not among the clips the player knows. A null loop clip is refused too.
        // Both only log a warning and play nothing.
        LuxAudioPlayer.Instance.PlaySound(MakeGame.Instance.engineIdle);
        LuxAudioPlayer.Instance.PlayLoopSound(null);
        Assert.Contains("Warning: Can't find audioclip with name : engine_idle", log.ToString());
        Assert.Contains("Warning: Audioclip not attached to script", log.ToString());
        Assert.Null(LuxAudioPlayer.Instance.oneShotSoundsSource.lastOneShot);
        Assert.False(LuxAudioPlayer.Instance.loopSoundSource.isPlaying);
    }
}
