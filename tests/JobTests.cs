/*
 * Drives the example's game scene through the Play harness, one fact per job a player sees. Each
 * fact builds a scene from a fresh PlayerPrefs file with a fixed random seed, and with no patterns
 * and no bombs unless its setup asks for them. It then moves time on with Wait, WaitFor, Shoot and
 * Tap. Results come from three places: the lines that scene.Changes returns, the console text the
 * Play captures in Output, and the Throw records gathered from the target-created events. A bare
 * Changes call drains earlier lines so that the next call reflects only the step under test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static PatternData.Target.DifficultyState;
using static PatternData.Target.Side;

/// <summary>
/// One test a job of the game, played through the example's scene.
/// </summary>
public class JobTests
{
    [Fact]
    public void LaunchShowsTheSavedBestScoreAndStartsTheSdks()
    {
        // The prefs path is chosen and BestScore is written before the Play is built, so the scene
        // created in its constructor reads the value 7 at launch.
        string prefs = Play.FreshPrefs();
        PlayerPrefs.path = prefs;
        PlayerPrefs.SetInt("BestScore", 7);
        using var play = new Play(prefs);
        List<string> screen = play.scene.Changes();
        Assert.Contains("startPanel: image startPanel", screen);
        Assert.Contains("bestText: \"7\"", screen);
        Assert.DoesNotContain(screen, line => line.StartsWith("gamePanel"));
        // Both SDK lines are console text that the Play captures in Output.
        Assert.Contains("Facebook: app activated", play.Output);
        Assert.Contains("GameAnalytics: initialized", play.Output);
    }

    [Fact]
    public void PlayShowsTheGameAndThrowingBeginsAfterThreeAndAHalfSeconds()
    {
        using var play = new Play();
        // Drains the launch lines so the list below holds only what pressing Play changed.
        play.scene.Changes();
        play.scene.Play();
        List<string> screen = play.scene.Changes();
        Assert.Contains("startPanel hidden", screen);
        Assert.Contains("gamePanel: image gamePanel", screen);
        Assert.Contains("currentLevelText: \"1\"", screen);
        Assert.Contains("nextLevelText: \"2\"", screen);
        Assert.Contains("plateText: \"6\"", screen);
        Assert.Contains("waveText0: \"\"", screen);
        // All three hearts start lit.
        Assert.Equal(3, screen.Count(line => line.StartsWith("heart") && line.EndsWith("heartOn")));
        // At 3.4 s the shooter is already shown but nothing has been thrown; another 0.1 s reaches
        // 3.5 s and exactly one throw.
        play.scene.Wait(3.4f);
        Assert.Contains(play.scene.Changes(), line => line.StartsWith("shooter: shooter"));
        Assert.Empty(play.throws);
        play.scene.Wait(0.1f);
        Assert.Single(play.throws);
    }

    [Fact]
    public void AWaveThrowsItsPlatesFromTheEdgesShrinkingAndReusesThem()
    {
        using var play = new Play(setup: scene => scene.levels[0].successCount = 1);
        play.scene.Play();
        play.scene.Wait(12);
        LevelData.Wave wave = play.scene.levels[0].levelWaves[0];
        Assert.Equal(6, play.throws.Count);
        Assert.All(play.throws, thrown =>
        {
            // Every plate starts at the same horizontal distance from the centre, on one edge or
            // the other, at the crosshairs' rest height.
            Assert.Equal(2.8125f, Math.Abs(thrown.position.x), 3);
            Assert.Equal(AimManager.aimDownPosition, thrown.position.y, 3);
            // Play derives speed as velocity.y times √2, so a 0.01 margin absorbs float error at
            // either end of the wave's range.
            Assert.InRange(thrown.speed, wave.minSpeed - 0.01f, wave.maxSpeed + 0.01f);
            Assert.Equal("plate0", thrown.sprite);
        });
        Assert.Contains(play.throws, thrown => thrown.position.x < 0);
        Assert.Contains(play.throws, thrown => thrown.position.x > 0);
        // Six plates, half of them shrinking 1.0 to 0.8 in steps, then held at 0.8.
        Assert.Equal(new[] { 1f, 0.933f, 0.867f, 0.8f, 0.8f, 0.8f }, play.throws.Select(thrown => MathF.Round(thrown.scale, 3)));
        // Six throws from fewer than six distinct rigidbodies means at least one plate object was
        // thrown again.
        Assert.True(play.throws.Select(thrown => thrown.target.rigid).Distinct().Count() < 6);
    }

    [Fact]
    public void APatternThrowsItsEntriesInOrderWithTheirSideSpeedAndWait()
    {
        using var play = new Play(setup: scene =>
        {
            scene.levels[0].successCount = 1;
            // Four entries: right at min speed after a min wait, a left bomb at max speed after a
            // mid wait, left at mid speed after a max wait, then right at min speed with a manual
            // 0.25 s wait. OnlyPattern sets patternChange to 100, so this pattern alone drives the
            // throws.
            Play.OnlyPattern(scene, Play.Entry(right, min, min), Play.Entry(left, max, mid, bomb: true), Play.Entry(left, mid, max), Play.Entry(right, min, manuel, 0.25f));
        });
        play.scene.Play();
        play.scene.Wait(6);
        LevelData.Wave wave = play.scene.levels[0].levelWaves[0];
        // The fifth throw is the pattern starting over with its first entry, hence right side and
        // plate0.
        Play.Throw[] throws = play.throws.Take(5).ToArray();
        Assert.Equal(new[] { true, false, false, true, true }, throws.Select(thrown => thrown.position.x > 0));
        Assert.Equal(new[] { "plate0", "bomb", "plate0", "plate0", "plate0" }, throws.Select(thrown => thrown.sprite));
        float[] speeds = { wave.minSpeed, wave.maxSpeed, (wave.minSpeed + wave.maxSpeed) / 2, wave.minSpeed };
        // Mid speed is the average of the wave's min and max; for example, min 2 and max 4 give 3.
        for (int i = 0; i < 4; i++) Assert.Equal(speeds[i], throws[i].speed, 2);
        float[] waits = { wave.minWait, (wave.minWait + wave.maxWait) / 2, wave.maxWait, 0.25f };
        // Each entry's wait is the gap before the next throw. The upper margin adds one 1/60 s
        // frame because throws land on frames, so a 0.25 s wait may show as up to about 0.268 s.
        for (int i = 0; i < 4; i++) Assert.InRange(throws[i + 1].time - throws[i].time, waits[i] - 0.001f, waits[i] + 1 / 60f + 0.001f);
    }

    [Fact]
    public void EachCrosshairMeetsItsSidesPlatesInTurnAndSinksWhenNoneIsLeft()
    {
        // Both plates come on the right, the second two seconds after the first.
        using var play = new Play(setup: scene => Play.OnlyPattern(scene, Play.Entry(right, min, min), Play.Entry(right, min, manuel, 2)));
        play.scene.Play();
        Assert.True(play.WaitFor(() => play.throws.Count == 2));
        // With nothing on its side, the left crosshair reports an infinite target distance.
        Assert.True(float.IsInfinity(play.scene.leftAim.GetTargetDistance()));
        // The right crosshair meets its plates in throw order: the first Shoot hits the first
        // plate and the second Shoot hits the next.
        Assert.Same(play.throws[0].target.rigid, play.Shoot().rigid);
        Assert.Same(play.throws[1].target.rigid, play.Shoot().rigid);
        Transform crosshair = play.scene.rightAim.transform;
        Assert.True(crosshair.position.y > AimManager.aimDownPosition);
        // After its last plate the right crosshair sits above its rest height and must sink back
        // to aimDownPosition within 1.9 s.
        Assert.True(play.WaitFor(() => crosshair.position.y == AimManager.aimDownPosition, 1.9f));
        // The idle left crosshair stays at its rest point.
        Assert.Equal(-1.2f, play.scene.leftAim.transform.position.x);
        Assert.Equal(AimManager.aimDownPosition, play.scene.leftAim.transform.position.y);
    }

    [Fact]
    public void AShotPlateBreaksAndTheWaveProgressShows()
    {
        using var play = new Play();
        play.scene.Play();
        // Drains the start lines so the list after the shot holds only what the hit caused.
        play.scene.Changes();
        TargetManager.TargetObj plate = play.Shoot();
        List<string> screen = play.scene.Changes();
        Assert.False(plate.rigid.gameObject.activeSelf);
        // One of the wave's four hits is done, shown as the text 1/4 and a slider value of 0.25.
        Assert.Contains("waveText0: \"1/4\"", screen);
        Assert.Contains("waveSlider0: slider 0.25", screen);
        Assert.Contains("flash: image flash", screen);
        Assert.Contains(screen, line => line.StartsWith("explosion(Clone): explosion"));
        Assert.Equal(4, screen.Count(line => line.StartsWith("crackPiece")));
        // The shooter sprite is flipped exactly when the hit plate is on the right, where x > 0.
        Assert.Contains(screen, line => line.StartsWith("shooter: shooter") && line.EndsWith("flipped") == plate.rigid.transform.position.x > 0);
        Assert.Contains("sound: shot", play.Output);
    }

    [Fact]
    public void AMissedShotGreysTheCrosshairReloadsAndDarkensAHeart()
    {
        using var play = new Play();
        play.scene.Play();
        // The tap comes as soon as the first plate is thrown, before it reaches the crosshair, so
        // it misses.
        Assert.True(play.WaitFor(() => play.throws.Count == 1));
        // Only the crosshair on the plate's side has a finite target distance, and that picks the
        // side to tap.
        AimManager aim = play.Aims.Single(a => !float.IsInfinity(a.GetTargetDistance()));
        GameObject plate = play.throws[0].target.rigid.gameObject;
        play.scene.Changes();
        play.scene.Tap(aim == play.scene.rightAim);
        List<string> screen = play.scene.Changes();
        Assert.Contains(screen, line => line.StartsWith(aim.gameObject.name + ": aim0") && line.EndsWith("color (0.50, 0.50, 0.50)"));
        Assert.Contains(screen, line => line.StartsWith(plate.name + ": plateReload"));
        // The miss darkens the last heart first.
        Assert.Contains("heart2: image heartOff", screen);
        // The reload ends within half a second, and the crosshair is ready again.
        play.scene.Wait(0.5f);
        Assert.Equal(AimManager.AimState.ready, aim.aimState);
        Assert.True(play.WaitFor(() => play.throws.Count == 2));
        // The miss also holds back the next throw beyond the wave's longest wait plus 0.1 s.
        Assert.True(play.throws[1].time - play.throws[0].time > play.scene.levels[0].levelWaves[0].maxWait + 0.1f);
    }

    [Fact]
    public void PlatesPassingUnshotDarkenHeartsUntilTheGameIsOver()
    {
        using var play = new Play();
        play.scene.Play();
        UIManager ui = play.scene.ui;
        // With no shots fired every plate passes, and the first to pass darkens exactly one heart.
        Assert.True(play.WaitFor(() => ui.hearts.Any(heart => heart.sprite == ui.heartOff)));
        Assert.Equal(1, ui.hearts.Count(heart => heart.sprite == ui.heartOff));
        Assert.True(play.WaitFor(() => ui.hearts.Count(heart => heart.sprite == ui.heartOff) == 3));
        Assert.False(ui.finishPanel.activeSelf);
        // The finish panel is still hidden when the third heart goes dark, and it must show within
        // 3.1 s with a score of 0.
        Assert.True(play.WaitFor(() => ui.finishPanel.activeSelf, 3.1f));
        Assert.Equal("0", ui.gameOverText.text);
    }

    [Fact]
    public void ShootingABombEndsTheGameAtOnce()
    {
        // A bombRate of 100 makes every throw a bomb, so the first Shoot hits one.
        using var play = new Play(setup: scene => scene.levels[0].bombRate = 100);
        play.scene.Play();
        Assert.Equal("bomb", play.Shoot().target.GetComponent<SpriteRenderer>().sprite.name);
        int thrown = play.throws.Count;
        play.scene.Wait(2.1f);
        Assert.True(play.scene.ui.finishPanel.activeSelf);
        // No further throws come and no heart is lost, because the bomb ends the game directly
        // rather than through hearts.
        Assert.Equal(thrown, play.throws.Count);
        Assert.DoesNotContain(play.scene.ui.hearts, heart => heart.sprite == play.scene.ui.heartOff);
    }

    [Fact]
    public void AFullWaveScrollsTheBackgroundAndStartsTheNextWaveWithItsTuning()
    {
        using var play = new Play();
        play.scene.Play();
        // Four hits fill wave 0, matching the 1/4 count shown after one hit.
        for (int i = 0; i < 4; i++) play.Shoot();
        Assert.Contains("waveState0: image waveOn", play.scene.Changes());
        play.scene.Wait(1);
        Assert.Contains("shooter hidden", play.scene.Changes());
        // A second later the shooter is hidden and the background layer has scrolled left past x =
        // -1.
        Assert.True(play.scene.background.layer1.position.x < -1);
        int thrown = play.throws.Count;
        // The next wave's first throw comes within five seconds and uses wave 1's start scale and
        // speed range.
        Assert.True(play.WaitFor(() => play.throws.Count > thrown, 5));
        Assert.Contains("waveText1: \"\"", play.scene.Changes());
        LevelData.Wave wave = play.scene.levels[0].levelWaves[1];
        Assert.Equal(wave.startScale, play.throws[thrown].scale);
        Assert.InRange(play.throws[thrown].speed, wave.minSpeed - 0.01f, wave.maxSpeed + 0.01f);
    }

    [Fact]
    public void ALevelCompletesIsSavedAndTheNextOneStarts()
    {
        string prefs;
        // With successCount at 1 on every level, each shot finishes a wave, and the third shot
        // reaches the transition panel.
        using (var play = new Play(setup: scene => scene.levels.ForEach(level => level.successCount = 1)))
        {
            prefs = play.prefs;
            play.scene.Play();
            play.Shoot();
            play.Shoot();
            // Drains the lines from the first two hits so the third hit's level-end changes stand
            // alone.
            play.scene.Changes();
            play.Shoot();
            List<string> screen = play.scene.Changes();
            Assert.Contains("transitionPanel: image transitionPanel", screen);
            Assert.Contains("finishLevelText: \"2\"", screen);
            // The transition shows the next level number, 2, and the score of 3 hits.
            Assert.Contains("finishScoreText: \"3\"", screen);
            Assert.Contains(screen, line => line.StartsWith("aimLeft: aim1"));
            Assert.Contains(screen, line => line.StartsWith("background1Prop0: background1Prop0"));
            Assert.Contains("background0Prop0 hidden", screen);
            // The level reached and the level duration are sent as design events; the duration
            // line is matched only up to its bucket.
            Assert.Contains("GameAnalytics: design event MyMetaData:ReachedLevels:2 = 1", play.Output);
            Assert.Contains("GameAnalytics: design event MyMetaData:LevelDuration:Level 2:", play.Output);
            play.scene.Wait(3);
            int thrown = play.throws.Count;
            // Next hides the transition panel, and the next throw, within 3.6 s, uses level 2's
            // plate sprite.
            play.scene.Next();
            Assert.Contains("transitionPanel hidden", play.scene.Changes());
            Assert.True(play.WaitFor(() => play.throws.Count > thrown, 3.6f));
            Assert.Equal("plate1", play.throws[thrown].sprite);
        }
        // A new Play on the same prefs file starts at level 2, which shows the level index was
        // saved.
        using var again = new Play(prefs);
        again.scene.Play();
        Assert.Contains("currentLevelText: \"2\"", again.scene.Changes());
    }

    [Fact]
    public void GameOverShowsTheScoreSavesTheBestAndReplaysTheLevel()
    {
        // The single hit ends the wave; nothing else is shot, so the game must end within 30 s.
        using var play = new Play(setup: scene => scene.levels[0].successCount = 1);
        play.scene.Play();
        play.Shoot();
        play.scene.Wait(1);
        // The background scrolls within a second of the wave ending, and game over resets it to x
        // = 0.
        Assert.True(play.scene.background.layer1.position.x < -1);
        Assert.True(play.WaitFor(() => play.scene.ui.finishPanel.activeSelf, 30));
        List<string> screen = play.scene.Changes();
        Assert.Contains("gameOverText: \"1\"", screen);
        Assert.Contains("bestText: \"1\"", screen);
        // The score of 1 is written to BestScore in the prefs.
        Assert.Equal(1, PlayerPrefs.GetInt("BestScore"));
        Assert.Equal(0, play.scene.background.layer1.position.x);
        Assert.Contains("GameAnalytics: design event MyMetaData:GameOverrLevel:1 = 1", play.Output);
        Assert.Contains("GameAnalytics: design event MyMetaData:FirstGameOverrLevel:1 = 1", play.Output);
        int thrown = play.throws.Count;
        // Calling Play again replays level 1 from wave 0, and its first throw has wave 0's start
        // scale.
        play.scene.Play();
        screen = play.scene.Changes();
        Assert.Contains("finishPanel hidden", screen);
        Assert.Contains("waveText0: \"\"", screen);
        Assert.True(play.WaitFor(() => play.throws.Count > thrown, 3.6f));
        Assert.Equal(play.scene.levels[0].levelWaves[0].startScale, play.throws[thrown].scale);
    }

    [Fact]
    public void BackFromTheBackgroundTheAppIsActivatedAgain()
    {
        using var play = new Play();
        // Counts exact activation lines in the captured console text.
        int Activations() => play.Output.Split('\n').Count(line => line.Trim() == "Facebook: app activated");
        int launched = Activations();
        // Pausing sends nothing, and resuming adds exactly one activation.
        PlayerLoop.SendApplicationPause(true);
        Assert.Equal(launched, Activations());
        PlayerLoop.SendApplicationPause(false);
        Assert.Equal(launched + 1, Activations());
    }
}
