/*
 * Plays the game from its title screen with typed commands and checks each expected behaviour
 * against the game's state, its screen and its sound output. Each test gets a new class instance,
 * and so a newly built Game: the constructor resets the shared engine world and then builds the
 * scene, and Dispose tears it down. Play sends each semicolon-separated command to the Game in
 * order and joins all of their output lines, so asserts can search what the game printed. The
 * "engine" collection keeps these tests from running alongside the others that share the engine's
 * global state, such as Time.timeScale and PlayerPrefs.
 */
using System.Collections.Generic;
using System.Linq;
using NocturneArcher;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// One test a job of DESIGN.md's list, played from the start (example/) with the commands a player types.
[Collection("engine")]
public class JobsTests : System.IDisposable
{
    /// <summary>
    /// The shared path into a battle. The first 10.5 s is past the point where the start button
    /// turns interactive: the opening test finds it still disabled at 9 s and enabled by 11 s. The
    /// prologue's skip button is then clicked, and the last wait lets the battle phase settle.
    /// </summary>
    const string ToBattle = "wait 10.5; click startButton; wait 5; click skipButton; wait 3";
    readonly Game _game = new Game();

    /// <summary>
    /// The world reset has to come before Build, so that nothing left over from the previous test
    /// leaks into the new scene.
    /// </summary>
    public JobsTests() { TestWorld.Fresh(); _game.Build(); }
    public void Dispose() => _game.Dispose();

    /// <summary>
    /// Splitting on ';' runs the commands one at a time in order. Each command's output lines are
    /// flattened and joined with newlines into one searchable text.
    /// </summary>
    string Play(string commands) => string.Join("\n", commands.Split(';').SelectMany(c => _game.Run(c)));
    /// <summary>
    /// Reads whether the named object's Selectable currently accepts input, which is the test's
    /// notion of a button that is "alive".
    /// </summary>
    bool Clickable(string name) => _game.Find(name).GetComponent<Selectable>().IsInteractable();
    int Level => _game.Get<PlayerLevelManager>().PlayerLevel;
    /// <summary>
    /// Turns the monster's pull point into a move command, with both coordinates rounded to whole
    /// numbers by the "0" format.
    /// </summary>
    string Aim() { var p = _game.MonsterPullPoint(); return $"move {p.x:0} {p.y:0}"; }

    [Fact]
    public void OpeningPlaysThenTheStartButtonComesAlive()
    {
        // At 9 s the opening clip has been announced but the start button is still disabled. Two
        // more seconds turn it on.
        Assert.Contains("plays openingAudioClip", Play("wait 9"));
        Assert.False(Clickable("startButton"));
        Play("wait 2");
        Assert.True(Clickable("startButton"));

        // Building again restarts the title from the beginning. Clicking the opening skip button
        // at 2 s then enables the start button after only 4 s, well short of the 11 s that the
        // unskipped opening needs.
        _game.Build();
        Play("wait 2; click openingSkipBtn; wait 2");
        Assert.True(Clickable("startButton"));

        _game.Find("titleCanvas").SetActive(false);   // its Canvas stays enabled: the title is gone from the screen all the same
        // Turning the GameObject off is enough for the game to report the title as hidden within
        // 0.1 s, even though the Canvas component itself stays enabled.
        Assert.Contains("titleCanvas hides", Play("wait 0.1"));
    }

    [Fact]
    public void StartLeadsToThePrologueAndThePrologueIntoTheBattle()
    {
        // About 5 s after start the game is still in the prologue. The prologue lasts past the
        // next 19 s and has ended by 30 s.
        Play("wait 10.5; click startButton; wait 5");
        Assert.Equal(SceneController.GamePhase.Prologue, _game.Phase);
        Assert.Contains("ambienceAudioClip at 0.", Play("wait 19; show"));   // the rain fades out with the swirl, before the battle music
        Play("wait 11");
        Assert.Equal(SceneController.GamePhase.Battle, _game.Phase);
        // The battle opens with a full mana pool of 100.
        Assert.Equal(100, _game.Mana);
    }

    [Fact]
    public void SkipButtonCutsThePrologueShort()
    {
        Play(ToBattle);
        Assert.Equal(SceneController.GamePhase.Battle, _game.Phase);
    }

    [Fact]
    public void SkillButtonsAndIconsSelectTheSkill()
    {
        Play(ToBattle);
        var skills = _game.Get<SkillSelectManager>();
        // One right click moves the selection to 2 and plays a sound, which shows in the output as
        // a "sound:" line.
        var said = Play("click skillSelectBtnR");
        Assert.Equal(2, skills.SelectedSkillNum);
        Assert.Contains("sound:", said);
        // Two left clicks in a row, with no wait between them, leave the selection at 1.
        Play("click skillSelectBtnL; click skillSelectBtnL");
        Assert.Equal(1, skills.SelectedSkillNum);
        // Clicking a skill icon selects that skill directly, here index 0.
        Play("click iconContainerRT.0");
        Assert.Equal(0, skills.SelectedSkillNum);
    }

    [Fact]
    public void HoldingTheDrawnBowRaisesTheLevelAndSpendsTheSkillsCost()
    {
        // The bow is drawn by pressing on it and dragging to (330, 300) and then holding. After 1
        // s the level-0 charge sound is playing at full volume.
        Play(ToBattle + "; press drawBowController; move 330 300; wait 1");
        Assert.Contains("drawChargeLv0AudioClip at 1.00", Play("show"));
        var costs = _game.Get<CostCourseController>();
        Assert.Equal(0, Level);
        // One second in, the level-0 cost is still being drained. Mana is below 100 but has not
        // yet dropped by the whole cost, which is why the lower bound sits one above 100 minus
        // that cost.
        Assert.InRange(_game.Mana, 100 - costs.GetLevelCost(0, 0) + 1, 99);
        Play("wait 1");
        Assert.Equal(1, Level);
        // At 2 s the level is 1 and the level-1 cost is being drained on top of the level-0 cost.
        Assert.InRange(_game.Mana, 100 - costs.GetLevelCost(0, 0) - costs.GetLevelCost(0, 1) + 1, 100 - costs.GetLevelCost(0, 0));
        Play("wait 2");
        Assert.Equal(2, Level);
        // At 4 s the level is 2 and both costs have been taken in full, with nothing refunded, so
        // mana is exactly 100 minus the two costs.
        Assert.Equal(100 - costs.GetLevelCost(0, 0) - costs.GetLevelCost(0, 1), _game.Mana);
    }

    [Fact]
    public void DrawingOnAfterTheManaIsSpentRunsOutOfMana()
    {
        Play(ToBattle);
        // Each pass charges for 3.5 s and then drags back to (405, 650) and lets go, which cancels
        // the draw as the cancel test shows. Mana spent on charging is therefore used up without a
        // shot. The final 3.5 s lets each cancel finish before the next press.
        for (int draw = 0; draw < 3; draw++) Play("press drawBowController; move 330 300; wait 3.5; move 405 650; wait 0.2; release; wait 3.5");
        Assert.False(_game.Get<PlayerLevelManager>().IsOutOfMana);
        // Three spent draws still leave some mana. A fourth charge drains the pool to exactly 0
        // and raises the out-of-mana flag.
        Play("press drawBowController; move 330 300; wait 3.5");
        Assert.True(_game.Get<PlayerLevelManager>().IsOutOfMana);
        Assert.Equal(0, _game.Mana);
    }

    [Fact]
    public void PushingTheBowBackOrLettingGoUnpulledCancelsTheDraw()
    {
        Play(ToBattle + "; press drawBowController; move 330 300; wait 2");
        Assert.Equal(1, Level);
        // Dragging back to (405, 650) before letting go cancels the draw. The level drops to 0,
        // the first mana meter reads zero and the arrow never starts its flight.
        Play("move 405 650; wait 0.5; release; wait 3.5");
        Assert.Equal(0, Level);
        Assert.Equal(Vector2.zero, _game.Get<ManaMeterSetting>().GetMeterValue(0));
        Assert.False(_game.Get<ArrowController>().HasCompletedMove);

        // A press and release without any drag also cancels. The game stays in battle and the
        // skill buttons accept input again.
        Play("press drawBowController; wait 0.5; release; wait 1");
        Assert.Equal(SceneController.GamePhase.Battle, _game.Phase);
        Assert.True(Clickable("skillSelectBtnR"));
    }

    [Fact]
    public void AHitScoresKillsTheMonsterAndSavesTheScore()
    {
        // After a full 3.5 s charge, the aim moves to the monster's pull point. The 22 s after
        // release covers slow motion, the hit counting and the switch to the success phase.
        Play(ToBattle + "; press drawBowController; move 330 300; wait 3.5");
        var said = Play(Aim() + "; wait 0.1; release; wait 22");
        Assert.Contains("slow motion", said);
        Assert.True(_game.Get<ArrowController>().HasCalledOnEnemyHit);
        Assert.True(_game.Get<ArrowHitController>().IsHitCountDone);
        Assert.Equal(SceneController.GamePhase.Success, _game.Phase);
        float score = _game.Get<ArrowController>().ShotScore;
        Assert.InRange(score, 1f, 100f);
        // The score display is cut rather than rounded to one decimal. For example, a score of
        // 73.46 gives Floor(734.6) / 10 = 73.4, printed as "73.4".
        Assert.Contains($"reads \"{Mathf.Floor(score * 10) / 10:0.0}\"", said);
        // A hit saves exactly one best score, equal to this shot's score.
        Assert.Equal(score, Assert.Single(_game.BestScores).score);
    }

    [Fact]
    public void AMissLandsOnTheGroundOrInTheForestAndFails()
    {
        // A release aimed at (250, 302) misses. The arrow collides on layer 9, the game fails, and
        // no score is saved.
        Play(ToBattle + "; press drawBowController; move 330 300; wait 3.5; move 250 302; wait 0.1; release; wait 14");
        Assert.Equal(9, _game.Get<ArrowController>().CollidedLayer);
        Assert.Equal(SceneController.GamePhase.Failed, _game.Phase);
        Assert.Empty(_game.BestScores);

        // After continuing, a 1 s draw aimed at (682, 484) ends on layer 11, a different surface,
        // and also fails.
        Play("click FailedUI.continueBtnUIPC; wait 3; press drawBowController; move 682 484; wait 1; release; wait 14");
        Assert.Equal(11, _game.Get<ArrowController>().CollidedLayer);
        Assert.Equal(SceneController.GamePhase.Failed, _game.Phase);
    }

    [Fact]
    public void AimingTooLongGetsTheArcherSpotted()
    {
        // Six seconds of aiming fill the detection meter only partway, and the archer is not yet
        // spotted. Eight more seconds complete it, and detection alone fails the battle.
        Play(ToBattle + "; press drawBowController; move 330 300; wait 6");
        var meter = _game.Get<DetectionMeterController>();
        Assert.InRange(meter.GetMeterValue(), 0.1f, 0.99f);
        Assert.False(meter.HasDetected);
        Play("wait 8");
        Assert.True(meter.HasDetected);
        Assert.Equal(SceneController.GamePhase.Failed, _game.Phase);

        // The failed screen's fade panel is private, so it is reached by reflection through
        // FailedUIController and then FadeController. The panel is fully dark after a detection
        // failure.
        const System.Reflection.BindingFlags Own = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
        var fade = (FadeController)typeof(FailedUIController).GetField("_failedFadeController", Own).GetValue(_game.Get<FailedUIController>());
        var panel = (Image)typeof(FadeController).GetField("_fadePanel", Own).GetValue(fade);
        Assert.Equal(1f, panel.canvasRenderer.GetAlpha());
        Play("wait 4; click FailedUI.continueBtnUIPC; wait 3");   // the failed screen's dark panel is cleared for the next try
        Assert.Equal(SceneController.GamePhase.Battle, _game.Phase);
        Assert.Equal(0f, panel.canvasRenderer.GetAlpha());
    }

    [Fact]
    public void TheSkipButtonEndsTheSlowMotion()
    {
        Play(ToBattle + "; click skillSelectBtnR; press drawBowController; move 330 300; wait 1; move 321 327; wait 0.1; release; wait 6.5");
        Assert.True(Time.timeScale < 1f);
        Assert.Contains("time runs normally", Play("click skipSlowMotionBtnController"));
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void AfterTheResultContinueGoesBackToTheBattleAndTitleLoadsTheSceneAgain()
    {
        // A miss followed by continue returns to battle with mana refilled to 100, even though the
        // first draw spent some of it.
        Play(ToBattle + "; press drawBowController; move 682 484; wait 1; release; wait 14");
        Play("click FailedUI.continueBtnUIPC; wait 3");
        Assert.Equal(SceneController.GamePhase.Battle, _game.Phase);
        Assert.Equal(100, _game.Mana);

        Play("press drawBowController; move 682 484; wait 1; release; wait 14");
        // From the failed screen, the title button reloads the whole scene and the phase goes back
        // to Title.
        Assert.Contains("the scene loads again", Play("click FailedUI.titleBtnUIPC; wait 3"));
        Assert.Equal(SceneController.GamePhase.Title, _game.Phase);

        Play(ToBattle);
        // During a battle, holding the yes button for 2.5 s reloads the scene in the same way.
        Assert.Contains("the scene loads again", Play("hold yesTiltleButton 2.5; wait 3"));
        Assert.Equal(SceneController.GamePhase.Title, _game.Phase);
    }

    [Fact]
    public void TheRankingShowsTheBestScoresAndItsResetEmptiesIt()
    {
        // Scores are saved through a separate ScoreManager before the game is built. The ranking
        // shown later proves that these scores persist beyond the instance that saved them.
        var scores = new GameObject("saved scores").AddComponent<ScoreManager>();
        foreach (var s in new[] { 41.5f, 98.25f, 73f }) scores.SaveScore(s, 1);
        _game.Build();
        var said = Play("wait 11; click showRankingBtn; wait 1");
        // The ranking lists the highest score first. Its text is cut to one decimal, so 98.25
        // appears as "98.2" and 73 as "73.0".
        Assert.True(said.IndexOf("\"98.2\"") < said.IndexOf("\"73.0\"") && said.IndexOf("\"73.0\"") < said.IndexOf("\"41.5\""));

        // Holding reset for 2.5 s opens a confirmation, and clicking yes empties the saved scores.
        Play("hold resetHoldBtn 2.5; wait 1; click yesBtn; wait 2");
        Assert.Empty(_game.BestScores);
        // Holding reset again with no scores brings up a modal with the message for an empty
        // ranking. Its ok button and the ranking's ok button close both panels.
        Assert.Contains("スコアが保存されていません", Play("hold resetHoldBtn 2.5; wait 1"));
        Play("click ModalCanvas.okBtn; wait 1; click okBtn; wait 1");

        Play(ToBattle + "; click pauseBtnCGCtrl; wait 0.5");   // in the battle the pause button brings the ranking button up
        Assert.True(Clickable("showRankingBtn"));
    }

    [Fact]
    public void VolumeSlidersAndMuteTogglesAreKeptAndAppliedOnTheNextStart()
    {
        // From the title, the settings panel is opened. Dragging the second volume slider to (375,
        // 540) sets it, and clicking the third mute toggle changes its state before the panel
        // closes.
        Play("wait 11; click showSettingsBtn; wait 1; press volumeSliders.1; move 375 540; release; click muteToggleButtons.2; wait 0.5; click closeBtn");
        // The mixer is private to SoundController, so it is read through reflection.
        var mixer = (UnityEngine.Audio.AudioMixer)typeof(SoundController).GetField("_audioMixer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(_game.Get<SoundController>());
        float bgm = _game.VolumeSlider(1).value;
        // The drag leaves the slider strictly inside its range. The same value is stored under the
        // BGMVolume key.
        Assert.InRange(bgm, 0.01f, 0.99f);
        Assert.Equal(bgm, PlayerPrefs.GetFloat("BGMVolume"));
        // A stored SFX mute state of 0 goes together with the SFX fader at or below -80 dB.
        Assert.Equal(0, PlayerPrefs.GetInt("SFXMuteState"));
        Assert.True(mixer.GetFloat("SFXFader", out float sfxDb) && sfxDb <= -80f);

        // Rebuilding creates a new SoundController, so the mixer is fetched again. The saved
        // settings are loaded back within the first second.
        _game.Build();
        Play("wait 1");
        mixer = (UnityEngine.Audio.AudioMixer)typeof(SoundController).GetField("_audioMixer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(_game.Get<SoundController>());
        Assert.Equal(bgm, _game.VolumeSlider(1).value);
        Assert.True(mixer.GetFloat("SFXFader", out sfxDb) && sfxDb <= -80f);
        // A partial BGM volume maps to a fader level between -80 dB and 0 dB, so the BGM is
        // neither silent nor at full level.
        Assert.True(mixer.GetFloat("BGMFader", out float bgmDb) && bgmDb < 0f && bgmDb > -80f);
    }

    [Fact]
    public void PointerEffectsTouchCursorWindowAndFrameRate()
    {
        // Once the game is running it targets 60 frames per second on a portrait screen 1080
        // pixels high.
        Play("wait 1; move 200 300");
        Assert.Equal(60, Application.targetFrameRate);
        Assert.Equal(1080, Screen.height);
        Assert.True(Screen.width < Screen.height);
        var cursor = (Image)typeof(TouchMouseCursor).GetField("_cursorImage", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(_game.Get<TouchMouseCursor>());
        var at = Game.ScreenCenter(cursor.rectTransform);
        // The custom cursor image is centred on the pointer, with the position compared after
        // rounding to whole pixels.
        Assert.Equal(200f, at.x, 0);
        Assert.Equal(300f, at.y, 0);
        Play("click startButton");
        // A click spawns pointer effect objects, which remove themselves within 2 s.
        Assert.NotEmpty(Object.FindObjectsOfType<PointerEffectObject>());
        Play("wait 2");
        Assert.Empty(Object.FindObjectsOfType<PointerEffectObject>());
    }
}
