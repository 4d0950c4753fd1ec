/*
 * Checks the smaller building blocks that the game's features depend on: geometry tests, tweens
 * and parameter changers, score text, mana drains, toggles, sound fades and arrow course building.
 * Each test resets the engine world, creates GameObjects, and sets private serialized fields
 * through TestWorld.Set, mostly between BeginSceneBuild and EndSceneBuild. EngineLoop.Run moves
 * time forward, and tweens are sampled at chosen moments to check delays, durations, time-scale
 * handling and whether they stop when a later call replaces them. Several tests start a tween from
 * a completion callback and then check that the next direct change stops that chained tween too.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Xunit;

// The rules of the first commit's own parts that the jobs rest on, run through the stand-in's player loop.
[Collection("engine")]
public class RulesTests
{
    public RulesTests() => TestWorld.Fresh();

    [Fact]
    public void PolygonalFrustumContainsOnlyPointsInsideItsFaces()
    {
        EngineLoop.BeginSceneBuild();
        var frustum = new GameObject("frustum").AddComponent<PolygonalFrustum>();
        // Creates a bare transform at the given point so it can serve as a frustum corner.
        Transform Corner(float x, float y, float z) { var t = new GameObject().transform; t.position = new Vector3(x, y, z); return t; }
        // a square base 4 wide, a square top 2 wide, 3 high (the sides lean inwards), corners wound as the faces' outward normals need
        TestWorld.Set(frustum, "_bottomVertices", new[] { Corner(-2, 0, -2), Corner(2, 0, -2), Corner(2, 0, 2), Corner(-2, 0, 2) });
        TestWorld.Set(frustum, "_topVertices", new[] { Corner(-1, 3, -1), Corner(1, 3, -1), Corner(1, 3, 1), Corner(-1, 3, 1) });
        EngineLoop.EndSceneBuild();

        Assert.True(frustum.Contains(new Vector3(0, 1, 0)));
        // The side slopes from x = 2 at y = 0 to x = 1 at y = 3. At y = 0.5 the limit is 2 - 0.5 /
        // 3 ≈ 1.83, so 1.4 is inside.
        Assert.True(frustum.Contains(new Vector3(1.4f, 0.5f, 0)));
        // At y = 2.5 the same side limit is 2 - 2.5 / 3 ≈ 1.17, so x = 1.9 lies outside.
        Assert.False(frustum.Contains(new Vector3(1.9f, 2.5f, 0)));   // inside the base's square, outside the leaning side
        Assert.False(frustum.Contains(new Vector3(0, 3.5f, 0)));      // above the top
        Assert.False(frustum.Contains(new Vector3(0, -0.5f, 0)));     // below the base
    }

    [Fact]
    public void UIParamChangerReachesItsTargetAfterDelayAndDuration()
    {
        var go = new GameObject("ui", typeof(RectTransform));
        go.AddComponent<CanvasRenderer>();
        var changer = go.AddComponent<UIParamChanger>();
        // The alpha holds at 1 through the 0.5 s delay and is somewhere between the ends halfway
        // through the 1 s change. By 1.6 s it has reached 0.
        changer.ChangeAlpha(0.5f, 0f, 1f);
        EngineLoop.Run(0.4f);
        Assert.Equal(1f, go.GetComponent<CanvasRenderer>().GetAlpha());
        EngineLoop.Run(0.6f);
        float midway = go.GetComponent<CanvasRenderer>().GetAlpha();
        Assert.InRange(midway, 0.05f, 0.95f);
        EngineLoop.Run(0.6f);
        Assert.Equal(0f, go.GetComponent<CanvasRenderer>().GetAlpha());

        // in slow motion the scaled change takes longer, the real-time one does not
        Time.timeScale = 0.5f;
        changer.ChangeLocalScale(0f, 2f, 1f, -1, UIParamChanger.Axis.X);
        // With the time scale at 0.5, 1.2 real seconds advance only 0.6 s of the 1 s change, so x
        // is still between its starting 1 and the target 2.
        EngineLoop.Run(1.2f);
        Assert.InRange(go.transform.localScale.x, 1.1f, 1.9f);
        // The real-time variant replaces the running change and finishes within 1.1 real seconds,
        // despite the slow time scale.
        changer.ChangeLocalScale(0f, 3f, 1f, -1, UIParamChanger.Axis.X, true);
        EngineLoop.Run(1.1f);
        Assert.Equal(3f, go.transform.localScale.x, 3);
        Assert.Empty(EngineLoop.Errors);
    }

    [Fact]
    public void TransformTweenerMovesAfterItsDelayAndResetsToItsStart()
    {
        var go = new GameObject("tweened");
        go.transform.localPosition = new Vector3(1, 2, 3);
        var tweener = go.AddComponent<TransformTweener>();
        bool done = false;
        // The tween waits 0.5 s and then moves y from 2 to 10 over 1 s. At 0.45 s it has not
        // moved, and by 1.65 s it has finished and run the callback.
        tweener.StartTween(TransformTweener.TransformAxis.LocalPositionY, 10f, 1f, 0.5f, 0, false, () => done = true);
        EngineLoop.Run(0.45f);
        Assert.Equal(2f, go.transform.localPosition.y, 3);
        EngineLoop.Run(1.2f);
        Assert.True(done);
        Assert.Equal(new Vector3(1, 10, 3), go.transform.localPosition);
        // ResetAll returns the transform to where it was before the tween. The test checks this
        // after one 1/60 s frame.
        tweener.ResetAll();
        EngineLoop.Step(1f / 60f);
        Assert.Equal(new Vector3(1, 2, 3), go.transform.localPosition);
    }

    [Fact]
    public void VolumeEffectTweenerReadsAndTweensAVolumeParameter()
    {
        // The TransformTweener here is only the component the volume tweener runs on, not the
        // thing being animated.
        var runner = new GameObject("runner").AddComponent<TransformTweener>();
        var blur = new MotionBlur();
        blur.intensity.value = 0.25f;
        var tweener = new VolumeEffectTweener<MotionBlur>(blur, runner, new List<AnimationCurve> { AnimationCurve.EaseInOut(0, 0, 1, 1) });
        // Records the starting intensity of 0.25, which ResetValue later returns to.
        tweener.RegisterAllInitialValues();
        bool done = false;
        // The tween aims at 1 over 0.5 s after a 0.25 s delay. At 0.2 s the value has not moved,
        // and by 0.9 s, past 0.75 s, the tween is done.
        tweener.StartSinglePropertyTween(mb => mb.intensity, 1f, 0.5f, 0.25f, 0, false, () => done = true);
        EngineLoop.Run(0.2f);
        Assert.Equal(0.25f, blur.intensity.value, 3);
        EngineLoop.Run(0.7f);
        Assert.True(done);
        Assert.Equal(1f, blur.intensity.value, 3);
        // Resetting the "intensity" key writes back the recorded 0.25 through the setter, not the
        // current value passed in.
        tweener.ResetValue("intensity", v => blur.intensity.value = v, blur.intensity.value);
        Assert.Equal(0.25f, blur.intensity.value, 3);
    }

    [Fact]
    public void FloatTextFormatterWritesTheDigitsAsSprites()
    {
        var go = new GameObject("score", typeof(RectTransform));
        var tmp = go.AddComponent<TextMeshProUGUI>();
        var formatter = go.AddComponent<FloatTextFormatter>();
        TestWorld.Set(formatter, "_tmp", tmp);
        TestWorld.Set(formatter, "_decimalPlaces", 2);
        // Builds the tag that the formatter writes for one digit sprite.
        string S(int i) => "<sprite index=" + i + " tint=1>";

        formatter.Value = 12.349f;   // cut, not rounded
        // With 2 decimal places, 12.349 becomes 12.34. The whole digits come first, then sprite 10
        // and the fraction digits, which are drawn at half size and lowered.
        Assert.Equal(S(1) + S(2) + "<size=50%><voffset=-0.4em>" + S(10) + S(3) + S(4) + "</voffset></size>", tmp.text);
        formatter.Value = 0.05f;     // the missing whole digit is a 0
        Assert.Equal(S(0) + "<size=50%><voffset=-0.4em>" + S(10) + S(0) + S(5) + "</voffset></size>", tmp.text);
        formatter.Value = 0f;
        // A zero value writes only the zero digit, with no fractional part.
        Assert.Equal(S(0), tmp.text);
    }

    [Fact]
    public void DownArrowStartingOnAPhaseBoundaryMovesOn()
    {
        var go = new GameObject("arrow", typeof(RectTransform));
        go.AddComponent<CanvasRenderer>();
        var arrow = go.AddComponent<DownArrowController>();
        // The offset is set directly on the private field before the animation starts.
        TestWorld.Set(arrow, "_offsetTime", 0.3333f);   // the second of three arrows, a third of the way in
        // PlayAnim runs on its own task with a 5 s limit, so if it never returns the test fails
        // instead of hanging.
        Assert.True(System.Threading.Tasks.Task.Run(() => arrow.PlayAnim()).Wait(5000));
        EngineLoop.Run(1f);
        Assert.InRange(((RectTransform)go.transform).anchoredPosition.y, -436f, -420f);
    }

    [Fact]
    public void RemainingManaSubtractsBothOfTwoOverlappingDrains()
    {
        var go = new GameObject("mana");
        var mana = go.AddComponent<RemainingManaController>();
        TestWorld.Set(mana, "_setNumberText", go.AddComponent<SetNumberText>());
        mana.SetManaAmount(100);
        // Each drain takes its amount over 1 s. The second drain starts 0.5 s into the first,
        // while the first is still running.
        mana.SubtractManaAmount(0f, 30, 1f);
        EngineLoop.Run(0.5f);
        mana.SubtractManaAmount(0f, 20, 1f);
        EngineLoop.Run(1.2f);
        // Both drains count in full even though they overlap: 100 - 30 - 20 = 50.
        Assert.Equal(50, mana.RemainingManaValue);
    }

    [Fact]
    public void TweenersCallBackOnceAndTrackATweenChainedFromTheirCallback()
    {
        var go = new GameObject("tweened");
        var tweener = go.AddComponent<TransformTweener>();
        int calls = 0;
        // Setting at once still calls the completion callback exactly once, synchronously.
        tweener.SetPosition(new Vector3(1, 2, 3), onComplete: () => calls++);
        Assert.Equal(1, calls);
        Assert.Equal(new Vector3(1, 2, 3), go.transform.position);

        var x = TransformTweener.TransformAxis.PositionX;
        // The first tween reaches 5 in 0.2 s, and its callback starts a 1 s tween to 9 on the same
        // axis. At 0.5 s the tweener reports that chained tween as running.
        tweener.StartTween(x, 5f, 0.2f, 0f, -1, false, () => tweener.StartTween(x, 9f, 1f));
        EngineLoop.Run(0.5f);
        Assert.True(tweener.IsTweening(x));
        // Stopping all tweens also stops the chained one, so x stays somewhere between 5 and 9
        // after another second.
        tweener.StopAllTweens();
        EngineLoop.Run(1f);
        Assert.InRange(go.transform.position.x, 5.1f, 8.9f);

        EngineLoop.BeginSceneBuild();   // the post effects' watcher in the same way: once, after all three bloom values
        var volume = go.AddComponent<UnityEngine.Rendering.Volume>();
        volume.sharedProfile = new UnityEngine.Rendering.VolumeProfile { components = { new Bloom() } };
        var post = go.AddComponent<PostFXController>();
        TestWorld.Set(post, "_volume", volume);
        EngineLoop.EndSceneBuild();
        // Setting the three bloom values at once fires the callback a single time, which raises
        // the call count from 1 to 2.
        post.SetBloom(0.5f, 2f, 0.25f, onComplete: () => calls++);
        Assert.Equal(2, calls);
    }

    [Fact]
    public void StretchOffsetSetAtOnceKeepsTheTopSideInverted()
    {
        var go = new GameObject("stretched", typeof(RectTransform));
        var rt = (RectTransform)go.transform;
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        var changer = go.AddComponent<UIStretchOffsetChanger>();
        // The Top offset is animated to 30 over 0.2 s. RectTransform keeps the top inset in
        // offsetMax, where it appears as -30.
        changer.ChangeOffset(UIStretchOffsetChanger.OffsetID.Top, 0f, 100f, 30f, 0.2f);
        EngineLoop.Run(0.3f);
        Assert.Equal(-30f, rt.offsetMax.y);
        // A zero-duration change writes the same inverted value as the animated one.
        changer.ChangeOffset(UIStretchOffsetChanger.OffsetID.Top, 0f, 100f, 30f, 0f);
        EngineLoop.Run(0.1f);
        Assert.Equal(-30f, rt.offsetMax.y);
    }

    [Fact]
    public void FadeControllerDarkensItsOwnPanelAtOnce()
    {
        EngineLoop.BeginSceneBuild();
        var fade = new GameObject("fade").AddComponent<FadeController>();
        var panel = new GameObject("panel", typeof(RectTransform)).AddComponent<UnityEngine.UI.Image>();
        TestWorld.Set(fade, "_fadePanel", panel);
        EngineLoop.EndSceneBuild();
        // With no delay and no duration, the panel is enabled and fully dark straight away.
        fade.FadeOut(0f, 0f);
        Assert.True(panel.enabled);
        Assert.Equal(1f, panel.canvasRenderer.GetAlpha());
    }

    [Fact]
    public void ToggleButtonClosedMidAnimationEndsInItsNewStateAndTakesClicksAgain()
    {
        EngineLoop.BeginSceneBuild();
        var go = new GameObject("toggle", typeof(RectTransform));
        var toggle = go.AddComponent<ToggleButton>();
        var fill = new GameObject("fill", typeof(RectTransform)).AddComponent<Image>();
        var handle = new GameObject("handle", typeof(RectTransform)).GetComponent<RectTransform>();
        TestWorld.Set(toggle, "_fillImage", fill);
        TestWorld.Set(toggle, "_handleRT", handle);
        EngineLoop.EndSceneBuild();

        // The first click starts the animation toward the other state.
        toggle.OnPointerClick(new PointerEventData(null));
        EngineLoop.Run(0.05f);
        go.SetActive(false);   // the panel closes while the toggle animates
        go.SetActive(true);
        // Deactivating and reactivating mid-animation leaves the toggle in its new state with the
        // fill and the handle in their end positions, and the toggle accepts clicks again.
        Assert.True(toggle.IsInteractable());
        Assert.Equal(1f, fill.fillAmount);
        Assert.Equal(1f, handle.anchorMin.x);
        // That state was On, since the next click turns it Off.
        toggle.OnPointerClick(new PointerEventData(null));
        Assert.Equal(ToggleButton.State.Off, toggle.CurrentState);
    }

    [Fact]
    public void ParticleMaterialChangerFollowsANewMaterialWithTheSameShader()
    {
        var go = new GameObject("particles");
        go.AddComponent<ParticleSystem>();
        var psr = go.AddComponent<ParticleSystemRenderer>();
        var changer = go.AddComponent<ParticleMaterialChanger>();
        psr.sharedMaterial = new Material { name = "Sparks" };
        // The first call applies changes to the material that was first assigned.
        changer.ApplyMaterialChanges();
        psr.sharedMaterial = new Material { name = "Embers" };   // another material, the same shader
        changer.newAlbedoColor = Color.green;
        changer.ApplyMaterialChanges();
        // After the material is swapped, a new call works on an instance of the new material and
        // writes the albedo color to its _Color property.
        Assert.Equal("Embers (Instance)", psr.sharedMaterial.name);
        Assert.Equal(Color.green, psr.sharedMaterial.GetColor("_Color"));
    }

    [Fact]
    public void VFXParamChangerStopsATweenThatACompletionCallbackStartedOnTheSameProperty()
    {
        var go = new GameObject("vfx");
        var vfx = go.AddComponent<UnityEngine.VFX.VisualEffect>();
        var changer = go.AddComponent<VFXParamChanger>();
        // each tween, once done, starts a slow one back on the same property; a later change must replace it
        changer.ChangeParam("Alpha", 0f, 0f, 1f, 0.2f, -1, false, () => changer.ChangeParam("Alpha", 0f, 1f, 0f, 1f));
        changer.MultiplyParamAndCurve("Size", 0f, 2f, 0.2f, 0, false, () => changer.ChangeParam("Size", 0f, 2f, 0f, 1f));
        changer.ChangeVetor3("Axis", 0f, Vector3.zero, Vector3.one, 0.2f, -1, false, () => changer.ChangeVetor3("Axis", 0f, Vector3.one, Vector3.zero, 1f));
        // At 0.5 s each first tween has ended and its slow return tween is running.
        EngineLoop.Run(0.5f);
        // A direct set on the same property has to stop that return tween. Otherwise the values
        // would still be moving a second later.
        changer.SetFloat("Alpha", 0.7f);
        changer.SetFloat("Size", 0.7f);
        changer.SetVector3("Axis", Vector3.up);
        EngineLoop.Run(1f);
        Assert.Equal(0.7f, vfx.GetFloat("Alpha"));
        Assert.Equal(0.7f, vfx.GetFloat("Size"));
        Assert.Equal(Vector3.up, vfx.GetVector3("Axis"));
    }

    [Fact]
    public void VolumeEffectTweenerStopsATweenThatACompletionCallbackStartedOnTheSameKey()
    {
        var runner = new GameObject("runner").AddComponent<TransformTweener>();
        var blur = new MotionBlur();
        var tweener = new VolumeEffectTweener<MotionBlur>(blur, runner, new List<AnimationCurve>());
        // The first tween goes to 1 over 0.2 s. When it finishes, it starts a 1 s fade back to 0
        // on the same intensity key.
        tweener.StartSinglePropertyTween(mb => mb.intensity, 1f, 0.2f, 0f, -1, false,
            () => tweener.StartSinglePropertyTween(mb => mb.intensity, 0f, 1f));   // a slow fade back
        EngineLoop.Run(0.5f);
        // A new tween on the same key replaces the chained fade, so the value settles at 0.5.
        tweener.StartSinglePropertyTween(mb => mb.intensity, 0.5f);
        EngineLoop.Run(1f);
        Assert.Equal(0.5f, blur.intensity.value, 3);
    }

    [Fact]
    public void NormalDissolveChangerStopsARunningPingPongOrChainedChangeForANewChange()
    {
        var go = new GameObject("text", typeof(RectTransform));
        go.AddComponent<CanvasRenderer>();
        go.AddComponent<UnityEngine.UI.Image>();
        var dissolve = go.AddComponent<NormalDissolve>();
        var changer = go.AddComponent<NormalDissolveChanger>();
        // The ping-pong dissolve is still running at 0.75 s. The new change has to stop it, or the
        // amount would not stay at 0.3.
        changer.StartPingPongDissolve(0f, 0f, 0f, 1f, 0.5f);
        EngineLoop.Run(0.75f);
        changer.ChangeDissolveAmount(0f, 0.3f);
        EngineLoop.Run(2f);
        Assert.Equal(0.3f, dissolve.DissolveAmount);

        // a change that, once done, starts a slow one back is stopped by the next change too
        changer.ChangeDissolveAmount(0f, 1f, 0.2f, -1, () => changer.ChangeDissolveAmount(0f, 0f, 1f));
        // At 0.5 s the chained slow change back to 0 is running. The next change replaces it, so
        // 0.6 holds.
        EngineLoop.Run(0.5f);
        changer.ChangeDissolveAmount(0f, 0.6f);
        EngineLoop.Run(1f);
        Assert.Equal(0.6f, dissolve.DissolveAmount);
    }

    [Fact]
    public void WindShotKeepsItsFirstLightWhenEnabledAgain()
    {
        EngineLoop.BeginSceneBuild();
        var go = new GameObject("wind");
        // The wind shot's light, effect, aura and three mesh parts are private fields. Each part
        // needs a MeshRenderer in the field named part + "MR" and a ShaderPropertyChanger in the
        // field named part + "SPC".
        var shot = go.AddComponent<VFXWindShot>();
        var light = new GameObject("light").AddComponent<Light>();
        light.intensity = 2f;
        TestWorld.Set(shot, "_pointLight", light);
        TestWorld.Set(shot, "_visualEffect", new GameObject("vfx").AddComponent<UnityEngine.VFX.VisualEffect>());
        var aura = new GameObject("aura");
        aura.AddComponent<MeshRenderer>();
        aura.AddComponent<ShaderPropertyChanger>();
        TestWorld.Set(shot, "_frictionAuraController", aura.AddComponent<FrictionAuraController>());
        foreach (var part in new[] { "_tornado", "_cyclone", "_distortion" })
        {
            var mr = new GameObject(part).AddComponent<MeshRenderer>();
            TestWorld.Set(shot, part + "MR", mr);
            TestWorld.Set(shot, part + "SPC", mr.gameObject.AddComponent<ShaderPropertyChanger>());
        }
        EngineLoop.EndSceneBuild();

        shot.SetSkillLv(0);   // a quarter of the light
        go.SetActive(false);
        go.SetActive(true);
        // After a disable and enable, the battle reset restores the light's first intensity of 2,
        // not the quartered 0.5.
        shot.ResetAtBattlePhaseStart();
        Assert.Equal(2f, light.intensity);
        // Quartering again starts from 2, so the result is 0.5 rather than 0.125.
        shot.SetSkillLv(0);
        Assert.Equal(0.5f, light.intensity);
    }

    [Fact]
    public void SoundControllerFadesAStoppedSoundInAgain()
    {
        EngineLoop.BeginSceneBuild();
        var go = new GameObject("sound");
        var sound = go.AddComponent<SoundController>();
        AudioSource Source() => go.AddComponent<AudioSource>();
        var sources = new[] { Source(), Source() };
        // The SoundController's audio sources are all private arrays and fields. Every one of them
        // is filled with a separate AudioSource on the same object.
        TestWorld.Set(sound, "_soundAudioSources", sources);
        TestWorld.Set(sound, "_bgmAudioSources", new[] { Source(), Source() });
        foreach (var f in new[] { "_subBGMAudioSource", "_uiAudioSource", "_uiOneShotAudioSource", "_arrowSFXSource", "_audioSettingAudioSource" }) TestWorld.Set(sound, f, Source());
        EngineLoop.EndSceneBuild();
        var clip = new AudioClip("loop", 3f);

        // A looping clip plays on the first sound source. Fading it out over 0.2 s stops the
        // source by 0.5 s.
        sound.PlaySound(clip, 0f, 0f, 1f, true);
        sound.FadeOutCurrentSound(0f, 0.2f);
        EngineLoop.Run(0.5f);
        Assert.False(sources[0].isPlaying);
        // The fade-in starts the stopped source again and brings its volume up to 1 within 0.5 s.
        sound.FadeInCurrentSound(1f, 0.2f);   // the stopped sound plays again
        EngineLoop.Run(0.5f);
        Assert.True(sources[0].isPlaying);
        Assert.Equal(1f, sources[0].volume);
    }

    [Fact]
    public void WindCourseAimedAtTheGroundBendsThroughItsRelaysToTheAimedPoint()
    {
        var off = new GameObject("inactive"); off.SetActive(false);   // the bow's Awake needs the whole scene; only its aim is read
        // Because the bow sits under an inactive parent, Unity does not call its Awake. Only its
        // aimed position is used.
        var draw = new GameObject("bow").AddComponent<DrawBowController>();
        draw.transform.SetParent(off.transform, false);
        var creator = off.AddComponent<ArrowCourseCreator>();
        var container = new GameObject("spline").AddComponent<UnityEngine.Splines.SplineContainer>();
        var start = new GameObject("start").transform;
        start.position = new Vector3(0f, 59.6f, 0f);
        TestWorld.Set(creator, "_splineContainer", container);
        TestWorld.Set(creator, "_drawBowController", draw);
        TestWorld.Set(creator, "_arrowStartObjTr", start);
        // Four wind relay points sit on the ground at the corners of a 1000 × 1000 square centred
        // on the origin.
        foreach (var (n, x, z) in new[] { ("A", -500f, -500f), ("B", 500f, -500f), ("C", 500f, 500f), ("D", -500f, 500f) })
            TestWorld.Set(creator, "_windSecondRelayPoint" + n, new Vector3(x, 0f, z));
        TestWorld.Set(draw, "_aimedPosition", new Vector3(40f, 0f, 150f));   // the ground: the course's end knot falls on the aimed one

        var shot = new ArrowController.ShotInfo();
        // Builds the spline for this shot and aim in the container.
        creator.CreateCourse(ref shot, 2, 0);
        var spline = container.Spline;
        Assert.Equal(5, spline.Count);   // start, the two relays, the aimed point, the end
        // Checks every knot, using the sum of x and z so that a NaN in either one fails the test
        // for that knot.
        for (int i = 0; i < spline.Count; i++) Assert.False(float.IsNaN(spline[i].Position.x + spline[i].Position.z), "knot " + i);
        // The aimed ground point becomes knot 3, just before the course's end knot.
        Assert.Equal(new Vector3(40f, 0f, 150f), (Vector3)spline[3].Position);
    }
}
