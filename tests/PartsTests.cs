/*
 * Exercises single game components directly, without building the whole game: the canvas group
 * fade, the on-screen corner checks, the camera shake, and saving and ranking scores. Each test
 * starts from a reset engine world and adds the components it needs to new GameObjects. Timing is
 * driven by EngineLoop.Run, which advances the frame loop by the given number of seconds.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The rules of the game's parts that were missing from the first commit (fades, corner checks, shake, scores).
[Collection("engine")]
public class PartsTests
{
    public PartsTests() => TestWorld.Fresh();

    [Fact]
    public void CanvasGroupFadeReachesItsAlphaAfterDelayAndDurationAndANewCallReplacesIt()
    {
        var go = new GameObject("panel", typeof(RectTransform));
        var group = go.AddComponent<CanvasGroup>();
        var fader = go.AddComponent<CanvasGroupController>();
        // Before the 0.5 s delay ends, the alpha stays at the CanvasGroup's initial 1. By 1.55 s,
        // past the delay plus the 1 s duration, it has reached 0.
        fader.ChangeAlpha(0.5f, 0f, 1f);
        EngineLoop.Run(0.45f);
        Assert.Equal(1f, group.alpha);
        EngineLoop.Run(1.1f);
        Assert.Equal(0f, group.alpha);

        fader.ChangeAlpha(0f, 1f, 2f);
        EngineLoop.Run(0.5f);
        // A zero-duration call sets the value at once and also stops the 2 s fade that was still
        // running.
        fader.ChangeAlpha(0f, 0.25f, 0f);   // the running fade stops: the new value stays
        EngineLoop.Run(2f);
        Assert.Equal(0.25f, group.alpha);

        Time.timeScale = 0.1f;              // slow motion: a fade that ignores the time scale still ends on time
        fader.ChangeAlpha(0f, 1f, 0.5f, -1, true);
        EngineLoop.Run(0.6f);
        // 0.6 real seconds finish the 0.5 s fade. Had the fade followed the 0.1 time scale, it
        // would have covered only 0.06 s of its duration.
        Assert.Equal(1f, group.alpha);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void VisibilityCheckerNeedsAllFourCornersInside()
    {
        EngineLoop.BeginSceneBuild();
        var canvas = new GameObject("canvas", typeof(RectTransform)).AddComponent<Canvas>();
        var icon = new GameObject("icon", typeof(RectTransform));
        icon.transform.SetParent(canvas.transform, false);
        var rt = (RectTransform)icon.transform;
        // A 100 × 100 rect at the canvas centre has all four corners inside both the canvas and
        // the safe area.
        rt.sizeDelta = new Vector2(100, 100);
        var checker = icon.AddComponent<UIElementVisibilityChecker>();
        // The checker's canvas is a private field, so it is set while the scene is being built.
        TestWorld.Set(checker, "_canvas", canvas);
        EngineLoop.EndSceneBuild();
        Canvas.ForceUpdateCanvases();

        Assert.True(checker.IsRectTransformFullyInsideCanvas());
        Assert.True(checker.IsRectTransformFullyInsideSafeArea());
        // With the rect centred on x = width / 2 - 20, its right edge is 50 - 20 = 30 pixels past
        // the canvas edge. One corner outside is enough to fail both checks.
        rt.anchoredPosition = new Vector2(Screen.width / 2f - 20f, 0);   // the right edge sticks out
        Assert.False(checker.IsRectTransformFullyInsideCanvas());
        Assert.False(checker.IsRectTransformFullyInsideSafeArea());
    }

    [Fact]
    public void ShakeCountsItsCameraStartTimeAndPutsTheCameraBack()
    {
        var cam = new GameObject("camera");
        cam.transform.position = new Vector3(0, 60, -1);
        var shaker = cam.AddComponent<PerlinNoiseShaker>();
        // The camera starts moving right away. The camera-time flag is still off at 0.4 s and on
        // by 0.6 s, and at 1.1 s the camera is back exactly at its starting position.
        shaker.StartShake(1f, 0.5f, 0.2f, 10f, 0.2f, 10f, 0.2f, 10f, 2f, 10f, 2f, 10f, 2f, 10f);
        EngineLoop.Run(0.4f);
        Assert.False(shaker.HasCountedCameraTime);
        Assert.NotEqual(new Vector3(0, 60, -1), cam.transform.position);
        EngineLoop.Run(0.2f);
        Assert.True(shaker.HasCountedCameraTime);
        EngineLoop.Run(0.5f);
        Assert.Equal(new Vector3(0, 60, -1), cam.transform.position);
        // Resetting for a new battle clears the flag so the next shake counts its time again.
        shaker.ResetAtBattlePhaseStart();
        Assert.False(shaker.HasCountedCameraTime);
    }

    [Fact]
    public void BestScoresComeBestFirstCutToTheRowsAndLastUntilDeleted()
    {
        var scores = new GameObject("scores").AddComponent<ScoreManager>();
        Assert.True(scores.IsRankingEmpty());
        // i * 7 % 13 takes each value from 1 to 12 once for i = 1 to 12. For example, i = 11 gives
        // 77 % 13 = 12. The scores are therefore 1.5 to 12.5, all different.
        for (int i = 1; i <= 12; i++) scores.SaveScore(i * 7 % 13 + 0.5f, i % 3);

        // A new ScoreManager reads the scores that the first one saved. Only the top 10 are kept,
        // from 12.5 down to 3.5, so 2.5 and 1.5 drop out.
        var again = new GameObject("next start").AddComponent<ScoreManager>();
        var best = again.GetBestScores();
        Assert.Equal(10, best.Count);
        Assert.Equal(best.OrderByDescending(e => e.score).Select(e => e.score), best.Select(e => e.score));
        Assert.Equal(12.5f, best[0].score);
        Assert.Equal(3.5f, best[9].score);

        // Deleting through one instance also empties the ranking seen by the other, so both read
        // the same stored data.
        again.DeleteAllScores();
        Assert.True(scores.IsRankingEmpty());
        Assert.Empty(scores.GetBestScores());
    }
}
