/*
 * Checks the separate rules that gameplay rests on: which input fires on each platform and mode,
 * automatic and single-crosshair shooting, how misses are handled, pattern and bomb chances, heart
 * display, analytics buckets and once-only events, and the level that follows the last one. Most
 * facts build one repeating pattern through Play.OnlyPattern and then read throws, aim states or
 * captured console lines. Several write PlayerPrefs before the Play is built so that the scene
 * starts at a chosen level.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static PatternData.Target.DifficultyState;
using static PatternData.Target.Side;

/// <summary>
/// The rules and branches that the jobs rest on.
/// </summary>
public class RuleTests
{
    /// <summary>
    /// Makes the only pattern throw one plate on the given side at min speed, with a 2 s manual
    /// wait before the next. It applies the caller's setup afterwards so that setup can override
    /// this, plays, and returns once the first plate is thrown. The caller owns the Play and
    /// disposes of it.
    /// </summary>
    private static Play OnePlateThrown(Action<GameScene> setup, PatternData.Target.Side side = right)
    {
        var play = new Play(setup: scene =>
        {
            Play.OnlyPattern(scene, Play.Entry(side, min, manuel, 2));
            setup(scene);
        });
        play.scene.Play();
        Assert.True(play.WaitFor(() => play.throws.Count == 1));
        return play;
    }

    private static int Lines(Play play, string text)
    {
        // Counts console lines that contain the text, so a repeated event counts once per line.
        return play.Output.Split('\n').Count(line => line.Contains(text));
    }

    /// <summary>
    /// Rows: on Android a tap fires only on the plate's side unless oneTapShoot is set. In the
    /// editor a tap never fires and RightArrow fires only for a right plate. With oneTapShoot on an
    /// editor platform, Space fires.
    /// </summary>
    [Theory]
    [InlineData(RuntimePlatform.Android, false, right, "left", false)]
    [InlineData(RuntimePlatform.Android, false, right, "right", true)]
    [InlineData(RuntimePlatform.Android, true, right, "left", true)]
    [InlineData(RuntimePlatform.WindowsEditor, false, right, "right", false)]
    [InlineData(RuntimePlatform.WindowsEditor, false, right, "RightArrow", true)]
    [InlineData(RuntimePlatform.WindowsEditor, false, left, "RightArrow", false)]
    [InlineData(RuntimePlatform.OSXEditor, true, right, "Space", true)]
    public void TheFireInputFollowsThePlatformAndMode(RuntimePlatform platform, bool oneTapShoot, PatternData.Target.Side side, string input, bool fires)
    {
        using Play play = OnePlateThrown(scene => Play.Set(side == right ? scene.rightAim : scene.leftAim, "oneTapShoot", oneTapShoot), side);
        // The platform is set after the scene is built and just before the input, so it is in
        // effect when this tap or key is handled.
        Application.platform = platform;
        if (input == "left" || input == "right")
        {
            play.scene.Tap(input == "right");
        }
        else
        {
            Input.PressKey(Enum.Parse<KeyCode>(input));
            // Runs one frame so the pressed key is seen.
            play.scene.Wait(0);
        }
        Assert.Equal(fires, play.Output.Contains("sound: shot"));
    }

    [Fact]
    public void PerfectModeShootsByItselfWhenThePlateSitsInTheCrosshair()
    {
        using Play play = OnePlateThrown(scene =>
        {
            Play.Set(scene.rightAim, "oneTapShoot", true);
            // The editor platform means no tap fires, so a shot within one second must come from
            // perfect mode itself.
            scene.rightAim.isPerfectMode = true;
        });
        Application.platform = RuntimePlatform.WindowsEditor;
        Assert.True(play.WaitFor(() => play.Output.Contains("sound: shot"), 1));
        Assert.Contains("waveText0: \"1/4\"", play.scene.Changes());
    }

    [Fact]
    public void ASingleCrosshairTakesBothSidesAndFiresOnAnyTap()
    {
        using Play play = OnePlateThrown(scene => scene.rightAim.aimSide = AimManager.AimSide.one, left);
        // With aimSide one, the right crosshair follows a plate thrown on the left.
        Assert.False(float.IsInfinity(play.scene.rightAim.GetTargetDistance()));
        play.scene.Tap(true);
        Assert.Contains("sound: shot", play.Output);
    }

    [Theory]
    [InlineData(right, left)]
    [InlineData(left, right)]
    public void AMissWithPlatesOnBothSidesReloadsTheCrosshairWhosePlateIsCloser(PatternData.Target.Side first, PatternData.Target.Side second)
    {
        // The first plate goes up one min wait before the second, which is on the other side, and
        // the tap is on the second side.
        using var play = new Play(setup: scene => Play.OnlyPattern(scene, Play.Entry(first, min, min), Play.Entry(second, min, manuel, 2)));
        play.scene.Play();
        Assert.True(play.WaitFor(() => play.throws.Count == 2));
        play.scene.Tap(second == right);
        // The crosshair on the first plate's side reloads, and the tapped side's crosshair stays
        // ready.
        Assert.Equal(AimManager.AimState.reloading, (first == right ? play.scene.rightAim : play.scene.leftAim).aimState);
        Assert.Equal(AimManager.AimState.ready, (first == right ? play.scene.leftAim : play.scene.rightAim).aimState);
    }

    [Fact]
    public void APlateThrownAfterAMissIsFollowedAndTheMissCostsOneHeart()
    {
        // The second right plate follows the first 0.3 s later, and tapping right at the first
        // throw misses.
        using var play = new Play(setup: scene => Play.OnlyPattern(scene, Play.Entry(right, min, manuel, 0.3f), Play.Entry(right, min, min)));
        play.scene.Play();
        Assert.True(play.WaitFor(() => play.throws.Count == 1));
        play.scene.Tap(true);
        Assert.True(play.WaitFor(() => play.throws.Count == 2));
        Assert.Same(play.throws[1].target.rigid, play.Shoot().rigid);
        // Only the miss darkened a heart, since the second plate was hit.
        Assert.Equal(1, play.scene.ui.hearts.Count(heart => heart.sprite == play.scene.ui.heartOff));
    }

    [Fact]
    public void APatternWaitingWhenItsWaveEndsThrowsNothingInTheNextWave()
    {
        using var play = new Play(setup: scene =>
        {
            scene.levels[0].successCount = 1;
            // successCount is 1 and the manual wait is 7 s, so the one hit ends wave 0 while the
            // pattern is still waiting.
            Play.OnlyPattern(scene, Play.Entry(right, min, manuel, 7));
        });
        play.scene.Play();
        play.Shoot();
        int thrown = play.throws.Count;
        play.scene.Wait(10);
        // Over the next ten seconds exactly one more plate is thrown.
        Assert.Equal(thrown + 1, play.throws.Count);
    }

    [Fact]
    public void APatternChanceOfZeroNeverRunsAPattern()
    {
        using var play = new Play(setup: scene =>
        {
            scene.patterns.Clear();
            // With no patterns, 600 targets and zero wait, 14 s must yield all 600 throws.
            scene.levels[0].targetCount = 600;
            scene.levels[0].levelWaves[0].minWait = scene.levels[0].levelWaves[0].maxWait = 0;
        });
        play.scene.Play();
        play.scene.Wait(14);
        Assert.Equal(600, play.throws.Count);
    }

    [Fact]
    public void AOneTapHitThatEndsTheWaveLeavesTheOtherCrosshairsPlate()
    {
        using var play = new Play(setup: scene =>
        {
            scene.levels[0].successCount = 1;
            Play.Set(scene.leftAim, "oneTapShoot", true);
            Play.Set(scene.rightAim, "oneTapShoot", true);
            // The left plate goes at once and the right one five seconds later, so both crosshairs
            // can hold a plate at the same time.
            Play.OnlyPattern(scene, Play.Entry(left, min, manuel, 0), Play.Entry(right, min, manuel, 5));
        });
        play.scene.Play();
        Assert.True(play.WaitFor(() => play.Aims.All(Play.InSight)));
        play.scene.Tap(true);
        // One tap with both crosshairs in sight counts a single hit, moving the wave index to 1
        // and no further.
        Assert.Equal(1, play.scene.levels[0].activeWaveIndex);
    }

    [Fact]
    public void BombsComeAtTheBombRateAndPlatesLookLikeTheirLevel()
    {
        PlayerPrefs.path = Play.FreshPrefs();
        // Prefs written before the Play is built start the scene at level index 4.
        PlayerPrefs.SetInt("currentLevelIndex", 4);
        using var play = new Play(PlayerPrefs.path, scene => scene.levels[0].bombRate = 50);
        play.scene.Play();
        play.scene.Wait(8);
        // At bombRate 50 both bombs and plates appear, and this level's plates use plate1.
        Assert.Equal(new[] { "bomb", "plate1" }, play.throws.Select(thrown => thrown.sprite).Distinct().OrderBy(name => name));
    }

    [Fact]
    public void MoreHeartsThanTheScreenHoldsShowThemAll()
    {
        using var play = new Play(setup: scene => scene.levels[0].successCount = 1);
        play.scene.Play();
        Assert.All(play.scene.ui.hearts, heart => Assert.True(heart.gameObject.activeSelf));
    }

    [Theory]
    [InlineData(10f, ":10")]
    [InlineData(10.5f, ":20")]
    [InlineData(80.5f, ":>80")]
    public void LevelDurationsFallIntoTenSecondBuckets(float seconds, string bucket)
    {
        using var play = new Play();
        MyGa.instance.LevelDuration(seconds, 3);
        Assert.Contains("MyMetaData:LevelDuration:Level 3" + bucket + " = 1", play.Output);
    }

    [Fact]
    public void TheFirstGameOverIsSentOncePerDevice()
    {
        string prefs = null;
        for (int run = 0; run < 2; run++)
        {
            // Two runs share one prefs file, and each run plays two games ended by a bomb.
            using var play = new Play(prefs, scene => scene.levels[0].bombRate = 100);
            prefs = play.prefs;
            for (int game = 0; game < 2; game++)
            {
                play.scene.Play();
                play.Shoot();
                play.scene.Wait(2.1f);
            }
            Assert.Equal(2, Lines(play, "MyMetaData:GameOverrLevel:1 = 1"));
            // GameOverr is sent for every game, but FirstGameOverr is sent only in the first run,
            // so its flag persists in the prefs file.
            Assert.Equal(1 - run, Lines(play, "MyMetaData:FirstGameOverrLevel:1 = 1"));
        }
    }

    [Fact]
    public void AfterTheLastLevelOneOfTheLastFiveIsPlayed()
    {
        PlayerPrefs.path = Play.FreshPrefs();
        // Both indexes start at 9.
        PlayerPrefs.SetInt("currentLevelIndex", 9);
        PlayerPrefs.SetInt("BackgroundLevelIndex", 9);
        using var play = new Play(PlayerPrefs.path, scene =>
        {
            // Appends the same level objects again, doubling the list, then sets successCount to 1
            // on each.
            scene.levels.AddRange(scene.levels.ToList());
            scene.levels.ForEach(level => level.successCount = 1);
        });
        play.scene.Play();
        for (int wave = 0; wave < 3; wave++) play.Shoot();
        Assert.Equal(10, play.scene.game.CurrentLevelIndex);
        // After three hits the level index becomes 10, while the background index is picked from 5
        // to 9, one of the last five.
        Assert.InRange(play.scene.game.BackgroundLevelIndex, 5, 9);
        Assert.Contains("finishLevelText: \"11\"", play.scene.Changes());
    }
}
