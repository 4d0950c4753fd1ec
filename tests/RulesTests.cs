using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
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
        Transform Corner(float x, float y, float z) { var t = new GameObject().transform; t.position = new Vector3(x, y, z); return t; }
        // a square base 4 wide, a square top 2 wide, 3 high (the sides lean inwards), corners wound as the faces' outward normals need
        TestWorld.Set(frustum, "_bottomVertices", new[] { Corner(-2, 0, -2), Corner(2, 0, -2), Corner(2, 0, 2), Corner(-2, 0, 2) });
        TestWorld.Set(frustum, "_topVertices", new[] { Corner(-1, 3, -1), Corner(1, 3, -1), Corner(1, 3, 1), Corner(-1, 3, 1) });
        EngineLoop.EndSceneBuild();

        Assert.True(frustum.Contains(new Vector3(0, 1, 0)));
        Assert.True(frustum.Contains(new Vector3(1.4f, 0.5f, 0)));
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
        EngineLoop.Run(1.2f);
        Assert.InRange(go.transform.localScale.x, 1.1f, 1.9f);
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
        tweener.StartTween(TransformTweener.TransformAxis.LocalPositionY, 10f, 1f, 0.5f, 0, false, () => done = true);
        EngineLoop.Run(0.45f);
        Assert.Equal(2f, go.transform.localPosition.y, 3);
        EngineLoop.Run(1.2f);
        Assert.True(done);
        Assert.Equal(new Vector3(1, 10, 3), go.transform.localPosition);
        tweener.ResetAll();
        EngineLoop.Step(1f / 60f);
        Assert.Equal(new Vector3(1, 2, 3), go.transform.localPosition);
    }

    [Fact]
    public void VolumeEffectTweenerReadsAndTweensAVolumeParameter()
    {
        var runner = new GameObject("runner").AddComponent<TransformTweener>();
        var blur = new MotionBlur();
        blur.intensity.value = 0.25f;
        var tweener = new VolumeEffectTweener<MotionBlur>(blur, runner, new List<AnimationCurve> { AnimationCurve.EaseInOut(0, 0, 1, 1) });
        tweener.RegisterAllInitialValues();
        bool done = false;
        tweener.StartSinglePropertyTween(mb => mb.intensity, 1f, 0.5f, 0.25f, 0, false, () => done = true);
        EngineLoop.Run(0.2f);
        Assert.Equal(0.25f, blur.intensity.value, 3);
        EngineLoop.Run(0.7f);
        Assert.True(done);
        Assert.Equal(1f, blur.intensity.value, 3);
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
        string S(int i) => "<sprite index=" + i + " tint=1>";

        formatter.Value = 12.349f;   // cut, not rounded
        Assert.Equal(S(1) + S(2) + "<size=50%><voffset=-0.4em>" + S(10) + S(3) + S(4) + "</voffset></size>", tmp.text);
        formatter.Value = 0.05f;     // the missing whole digit is a 0
        Assert.Equal(S(0) + "<size=50%><voffset=-0.4em>" + S(10) + S(0) + S(5) + "</voffset></size>", tmp.text);
        formatter.Value = 0f;
        Assert.Equal(S(0), tmp.text);
    }

    [Fact]
    public void WindCourseAimedAtTheGroundBendsThroughItsRelaysToTheAimedPoint()
    {
        var off = new GameObject("inactive"); off.SetActive(false);   // the bow's Awake needs the whole scene; only its aim is read
        var draw = new GameObject("bow").AddComponent<DrawBowController>();
        draw.transform.SetParent(off.transform, false);
        var creator = off.AddComponent<ArrowCourseCreator>();
        var container = new GameObject("spline").AddComponent<UnityEngine.Splines.SplineContainer>();
        var start = new GameObject("start").transform;
        start.position = new Vector3(0f, 59.6f, 0f);
        TestWorld.Set(creator, "_splineContainer", container);
        TestWorld.Set(creator, "_drawBowController", draw);
        TestWorld.Set(creator, "_arrowStartObjTr", start);
        foreach (var (n, x, z) in new[] { ("A", -500f, -500f), ("B", 500f, -500f), ("C", 500f, 500f), ("D", -500f, 500f) })
            TestWorld.Set(creator, "_windSecondRelayPoint" + n, new Vector3(x, 0f, z));
        TestWorld.Set(draw, "_aimedPosition", new Vector3(40f, 0f, 150f));   // the ground: the course's end knot falls on the aimed one

        var shot = new ArrowController.ShotInfo();
        creator.CreateCourse(ref shot, 2, 0);
        var spline = container.Spline;
        Assert.Equal(5, spline.Count);   // start, the two relays, the aimed point, the end
        for (int i = 0; i < spline.Count; i++) Assert.False(float.IsNaN(spline[i].Position.x + spline[i].Position.z), "knot " + i);
        Assert.Equal(new Vector3(40f, 0f, 150f), (Vector3)spline[3].Position);
    }
}
