/*
 * Drives post-processing on a Volume at runtime by cloning its profile, putting the clone on the
 * volume, and tweening float parameters of the clone's components through a registry of
 * per-component tweeners. OnEnable has to run first, because it builds the registry that every
 * public method looks up with Get<T>(). Each named Set/Reset method turns on overrideState for the
 * parameters it touches, then starts one tween per parameter. All tweens in a group share one
 * optional completion watcher, so a single onComplete covers the whole group.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Volume = UnityEngine.Rendering.Volume;

public class PostFXController : MonoBehaviour
{
    /// <summary>
    /// Must be assigned in the Inspector: OnEnable reads its profile with no null check, so an
    /// empty field throws there.
    /// </summary>
    [SerializeField] Volume _volume;
    /// <summary>
    /// The profile the volume held when enabled, kept apart from the clone that the tweens edit.
    /// </summary>
    VolumeProfile _originalProfile;
    /// <summary>
    /// The clone that the volume renders and that the registry's tweeners write into.
    /// </summary>
    VolumeProfile _modifiedProfile;
    /// <summary>
    /// Null until OnEnable runs, so calling any public method before then throws on _registry.Get.
    /// </summary>
    VolumeEffectTweenerRegistry _registry;

    /// <summary>
    /// Passed to the registry with callers' curveIndex values. Keyframe arguments are time, value,
    /// in tangent and out tangent. Entry 0 eases both ends. Entry 1 starts flat and arrives with
    /// slope 2, so it speeds up. Entry 2 leaves with slope 2 and ends flat, so it slows down.
    /// </summary>
    [SerializeField]
    List<AnimationCurve> _curves = new()
    {
        AnimationCurve.EaseInOut(0f,0f,1f,1f),
        new AnimationCurve(new Keyframe(0f, 0f, 0f, 0f), new Keyframe(1f, 1f, 2f, 0f)),
        new AnimationCurve(new Keyframe(0f, 0f, 0f, 2f), new Keyframe(1f, 1f, 0f, 0f)),
    };

    /// <summary>
    /// Order matters: clone, then assign, then build the registry, so the registry registers
    /// components of the profile the volume actually renders.
    /// </summary>
    void OnEnable()
    {
        _originalProfile = _volume.profile;
        // Tweens write to this copy, leaving the profile asset read above unchanged.
        _modifiedProfile = Instantiate(_originalProfile);
        _volume.profile = _modifiedProfile;
        _registry = new VolumeEffectTweenerRegistry(_modifiedProfile, this, _curves);
        // Components are registered before initial values are read, and both happen before any
        // tween, so the recorded values are the clone's untouched starting state.
        _registry.RegisterAllFromProfile();
        _registry.RegisterAllInitialValues();
    }

    /// <summary>
    /// Does nothing, with no log, when T has no registered tweener.
    /// </summary>
    public void SetComponentActive<T>(bool isActive) where T : VolumeComponent
    {
        VolumeEffectTweener<T> tweener = _registry.Get<T>();
        if (tweener == null) return;
        tweener.SetComponentActive(isActive);
    }


    /// <summary>
    /// Generic route for any float parameter, e.g. a selector like b =&gt; b.intensity with T =
    /// Bloom. Unlike the named methods, it logs when T is missing and does not set overrideState
    /// itself.
    /// </summary>
    public void SetFloatProperty<T>(
        Expression<Func<T, VolumeParameter<float>>> propertySelector,
        float endValue,
        float duration = 0f,
        float delay = 0f,
        int curveIndex = -1,
        bool ignoreTimeScale = false,
        Action onComplete = null) where T : VolumeComponent
    {
        VolumeEffectTweener<T> tweener = _registry.Get<T>();
        if (tweener == null)
        {
            // The message says the component type is not in the profile.
            Debug.LogError($"{typeof(T).Name} がプロファイルに含まれていません");
            return;
        }

        // profileの操作を要求
        tweener.StartSinglePropertyTween(propertySelector, endValue, duration, delay, curveIndex, ignoreTimeScale, onComplete);
    }


    // ========== Chromatic Aberration ==========

    public void SetChromaticAberration(
        float intensityCenter, float intensityAround,
        float positionX = 0f, float positionY = 0f,
        float duration = 0f, float delay = 0f, int curveIndex = -1,
        bool ignoreTimeScale = false, Action onComplete = null)
    {
        // Returns silently when the profile has no ChromaticAberration. The setter lambdas below
        // capture this component, so each tween frame writes straight into the cloned profile.
        VolumeEffectTweener<ChromaticAberration> tweener = _registry.Get<ChromaticAberration>();
        if (tweener == null) return;
        var chroma = tweener.Component;

        // Set at call time rather than when a tween starts, so the parameters take over at once,
        // even when delay is above 0.
        chroma.intensityCenter.overrideState = true;
        chroma.intensityAround.overrideState = true;
        chroma.positionX.overrideState = true;
        chroma.positionY.overrideState = true;

        // Without onComplete, every WrapCallback below becomes null and no watcher exists.
        TweenCompletionWatcher watcher = onComplete != null ? new TweenCompletionWatcher(onComplete) : null;
        var hold = watcher?.WrapCallback(); // 全プロパティを始めるまで完了を待たせる

        // The start value is read now, so a property still mid-tween continues from where it is.
        // For example, intensity at 0.4 on its way to 1 tweens 0.4 → 0 when this is called with 0.
        tweener.StartTween("intensityCenter", v => chroma.intensityCenter.value = v,
            chroma.intensityCenter.value, intensityCenter,
            duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());

        tweener.StartTween("intensityAround", v => chroma.intensityAround.value = v,
            chroma.intensityAround.value, intensityAround,
            duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());

        tweener.StartTween("positionX", v => chroma.positionX.value = v,
            chroma.positionX.value, positionX,
            duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());

        tweener.StartTween("positionY", v => chroma.positionY.value = v,
            chroma.positionY.value, positionY,
            duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());
        // Released only after all four tweens have been started, which is the last callback the
        // watcher handed out.
        hold?.Invoke();
    }

    /// <summary>
    /// ResetValue gets the current value as its start but no end value, so the target comes from
    /// the tweener's own records.
    /// </summary>
    public void ResetChromaticAberration(
        float duration = 0f, float delay = 0f, int curveIndex = -1,
        bool ignoreTimeScale = false, Action onComplete = null)
    {
        VolumeEffectTweener<ChromaticAberration> tweener = _registry.Get<ChromaticAberration>();
        if (tweener == null) return;
        var chroma = tweener.Component;

        // Turned on here as well, so a reset works even when Set was never called.
        chroma.intensityCenter.overrideState = true;
        chroma.intensityAround.overrideState = true;
        chroma.positionX.overrideState = true;
        chroma.positionY.overrideState = true;

        TweenCompletionWatcher watcher = onComplete != null ? new TweenCompletionWatcher(onComplete) : null;
        var hold = watcher?.WrapCallback(); // 全プロパティを始めるまで完了を待たせる

        tweener.ResetValue("intensityCenter", v => chroma.intensityCenter.value = v,
            chroma.intensityCenter.value, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());

        tweener.ResetValue("intensityAround", v => chroma.intensityAround.value = v,
            chroma.intensityAround.value, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());

        tweener.ResetValue("positionX", v => chroma.positionX.value = v,
            chroma.positionX.value, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());

        tweener.ResetValue("positionY", v => chroma.positionY.value = v,
            chroma.positionY.value, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());
        hold?.Invoke();
    }


    // ========== Bloom ==========

    public void SetBloom(
        float threshold, float intensity, float scatter,
        float duration = 0f, float delay = 0f, int curveIndex = -1,
        bool ignoreTimeScale = false, Action onComplete = null)
    {
        // With onComplete, the watcher hands out four callbacks: the hold and one per property.
        VolumeEffectTweener<Bloom> tweener = _registry.Get<Bloom>();
        if (tweener == null) return;
        var bloom = tweener.Component;

        // Threshold, intensity and scatter are the only Bloom parameters this method overrides or
        // tweens.
        bloom.threshold.overrideState = true;
        bloom.intensity.overrideState = true;
        bloom.scatter.overrideState = true;

        TweenCompletionWatcher watcher = onComplete != null ? new TweenCompletionWatcher(onComplete) : null;
        var hold = watcher?.WrapCallback(); // 全プロパティを始めるまで完了を待たせる

        tweener.StartTween("threshold", v => bloom.threshold.value = v,
            bloom.threshold.value, threshold,
            duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());

        tweener.StartTween("intensity", v => bloom.intensity.value = v,
            bloom.intensity.value, intensity,
            duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());

        tweener.StartTween("scatter", v => bloom.scatter.value = v,
            bloom.scatter.value, scatter,
            duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());
        hold?.Invoke();
    }

    public void ResetBloom(
        float duration = 0f, float delay = 0f, int curveIndex = -1,
        bool ignoreTimeScale = false, Action onComplete = null)
    {
        // Reset counterpart of SetBloom, with the same early return and the same watcher pattern.
        VolumeEffectTweener<Bloom> tweener = _registry.Get<Bloom>();
        if (tweener == null) return;
        var bloom = tweener.Component;

        bloom.threshold.overrideState = true;
        bloom.intensity.overrideState = true;
        bloom.scatter.overrideState = true;

        TweenCompletionWatcher watcher = onComplete != null ? new TweenCompletionWatcher(onComplete) : null;
        var hold = watcher?.WrapCallback(); // 全プロパティを始めるまで完了を待たせる

        tweener.ResetValue("threshold", v => bloom.threshold.value = v,
            bloom.threshold.value, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());

        tweener.ResetValue("intensity", v => bloom.intensity.value = v,
            bloom.intensity.value, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());

        tweener.ResetValue("scatter", v => bloom.scatter.value = v,
            bloom.scatter.value, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());
        hold?.Invoke();
    }


    // ========== Depth of Field（Bokeh） ==========

    public void SetDepthOfFieldBokeh(
        float focusDistance, float focalLength, float aperture,
        float duration = 0f, float delay = 0f, int curveIndex = -1,
        bool ignoreTimeScale = false, Action onComplete = null)
    {
        // Bokeh and Gaussian share one DepthOfField tweener. A later call on the same component
        // can therefore start tweens on the other mode's parameters.
        VolumeEffectTweener<DepthOfField> tweener = _registry.Get<DepthOfField>();
        if (tweener == null) return;
        DepthOfField dof = tweener.Component;

        dof.mode.overrideState = true;
        // The mode switches instantly at call time, not after the delay or over the duration. Only
        // the three floats below are tweened.
        dof.mode.value = DepthOfFieldMode.Bokeh;
        dof.focusDistance.overrideState = true;
        dof.focalLength.overrideState = true;
        dof.aperture.overrideState = true;

        TweenCompletionWatcher watcher = onComplete != null ? new TweenCompletionWatcher(onComplete) : null;
        var hold = watcher?.WrapCallback(); // 全プロパティを始めるまで完了を待たせる

        // focusDistance, focalLength and aperture are read from the component now, the same way
        // the start values are read in the other methods.
        tweener.StartTween("focusDistance", v => dof.focusDistance.value = v,
            dof.focusDistance.value, focusDistance,
            duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());

        tweener.StartTween("focalLength", v => dof.focalLength.value = v,
            dof.focalLength.value, focalLength,
            duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());

        tweener.StartTween("aperture", v => dof.aperture.value = v,
            dof.aperture.value, aperture,
            duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());
        hold?.Invoke();
    }

    public void ResetDepthOfFieldBokeh(
        float duration = 0f, float delay = 0f, int curveIndex = -1,
        bool ignoreTimeScale = false, Action onComplete = null)
    {
        // Also forces Bokeh mode, so resetting from Gaussian mode switches modes immediately.
        VolumeEffectTweener<DepthOfField> tweener = _registry.Get<DepthOfField>();
        if (tweener == null) return;
        DepthOfField dof = tweener.Component;

        dof.mode.overrideState = true;
        // The assignment happens before the float resets are queued, so the Bokeh parameters are
        // the ones being eased back.
        dof.mode.value = DepthOfFieldMode.Bokeh;
        dof.focusDistance.overrideState = true;
        dof.focalLength.overrideState = true;
        dof.aperture.overrideState = true;

        TweenCompletionWatcher watcher = onComplete != null ? new TweenCompletionWatcher(onComplete) : null;
        var hold = watcher?.WrapCallback(); // 全プロパティを始めるまで完了を待たせる

        tweener.ResetValue("focusDistance", v => dof.focusDistance.value = v,
            dof.focusDistance.value, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());

        tweener.ResetValue("focalLength", v => dof.focalLength.value = v,
            dof.focalLength.value, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());

        tweener.ResetValue("aperture", v => dof.aperture.value = v,
            dof.aperture.value, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());
        hold?.Invoke();
    }


    // ========== Depth of Field（Gaussian） ==========

    public void SetDepthOfFieldGaussian(
        float gaussianStart, float gaussianEnd, float gaussianMaxRadius,
        float duration = 0f, float delay = 0f, int curveIndex = -1,
        bool ignoreTimeScale = false, Action onComplete = null)
    {
        // Mirror of the Bokeh setter for the Gaussian parameters.
        VolumeEffectTweener<DepthOfField> tweener = _registry.Get<DepthOfField>();
        if (tweener == null) return;
        DepthOfField dof = tweener.Component;

        dof.mode.overrideState = true;
        // As in the Bokeh setter, the mode change is not tweened and takes effect before any delay
        // runs out.
        dof.mode.value = DepthOfFieldMode.Gaussian;
        dof.gaussianStart.overrideState = true;
        dof.gaussianEnd.overrideState = true;
        dof.gaussianMaxRadius.overrideState = true;

        TweenCompletionWatcher watcher = onComplete != null ? new TweenCompletionWatcher(onComplete) : null;
        var hold = watcher?.WrapCallback(); // 全プロパティを始めるまで完了を待たせる

        tweener.StartTween("gaussianStart", v => dof.gaussianStart.value = v,
            dof.gaussianStart.value, gaussianStart,
            duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());

        tweener.StartTween("gaussianEnd", v => dof.gaussianEnd.value = v,
            dof.gaussianEnd.value, gaussianEnd,
            duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());

        tweener.StartTween("gaussianMaxRadius", v => dof.gaussianMaxRadius.value = v,
            dof.gaussianMaxRadius.value, gaussianMaxRadius,
            duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());
        hold?.Invoke();
    }

    public void ResetDepthOfFieldGaussian(
        float duration = 0f, float delay = 0f, int curveIndex = -1,
        bool ignoreTimeScale = false, Action onComplete = null)
    {
        // Reset counterpart for Gaussian. It forces Gaussian mode, whichever mode was active.
        VolumeEffectTweener<DepthOfField> tweener = _registry.Get<DepthOfField>();
        if (tweener == null) return;
        DepthOfField dof = tweener.Component;

        dof.mode.overrideState = true;
        // The mode is set before the resets so the Gaussian parameters shown are the ones in use.
        dof.mode.value = DepthOfFieldMode.Gaussian;
        dof.gaussianStart.overrideState = true;
        dof.gaussianEnd.overrideState = true;
        dof.gaussianMaxRadius.overrideState = true;

        TweenCompletionWatcher watcher = onComplete != null ? new TweenCompletionWatcher(onComplete) : null;
        var hold = watcher?.WrapCallback(); // 全プロパティを始めるまで完了を待たせる

        tweener.ResetValue("gaussianStart", v => dof.gaussianStart.value = v,
            dof.gaussianStart.value, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());

        tweener.ResetValue("gaussianEnd", v => dof.gaussianEnd.value = v,
            dof.gaussianEnd.value, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());

        tweener.ResetValue("gaussianMaxRadius", v => dof.gaussianMaxRadius.value = v,
            dof.gaussianMaxRadius.value, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());
        hold?.Invoke();
    }


    // ========== Motion Blur ==========

    public void SetMotionBlur(
        float intensity, float clamp,
        float duration = 0f, float delay = 0f, int curveIndex = -1,
        bool ignoreTimeScale = false, Action onComplete = null)
    {
        // Motion blur tweens only two parameters, so the watcher hands out three callbacks when
        // onComplete is given.
        VolumeEffectTweener<MotionBlur> tweener = _registry.Get<MotionBlur>();
        if (tweener == null) return;
        var motionBlur = tweener.Component;
        // Intensity and clamp are set immediately, like every overrideState in this class.
        motionBlur.intensity.overrideState = true;
        motionBlur.clamp.overrideState = true;

        TweenCompletionWatcher watcher = onComplete != null ? new TweenCompletionWatcher(onComplete) : null;
        var hold = watcher?.WrapCallback(); // 全プロパティを始めるまで完了を待たせる

        tweener.StartTween("intensity", v => motionBlur.intensity.value = v,
            motionBlur.intensity.value, intensity,
            duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());

        // The clamp tween starts from the component's current clamp value, the same rule as every
        // other tween here.
        tweener.StartTween("clamp", v => motionBlur.clamp.value = v,
            motionBlur.clamp.value, clamp,
            duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());
        hold?.Invoke();
    }

    public void ReseetMotionBlur(
        float duration = 0f, float delay = 0f, int curveIndex = -1,
        bool ignoreTimeScale = false, Action onComplete = null)
    {
        // Same early-return and override pattern as SetMotionBlur, with ResetValue in place of
        // StartTween.
        VolumeEffectTweener<MotionBlur> tweener = _registry.Get<MotionBlur>();
        if (tweener == null) return;
        var motionBlur = tweener.Component;
        motionBlur.intensity.overrideState = true;
        motionBlur.clamp.overrideState = true;

        TweenCompletionWatcher watcher = onComplete != null ? new TweenCompletionWatcher(onComplete) : null;
        var hold = watcher?.WrapCallback(); // 全プロパティを始めるまで完了を待たせる

        // The delay, curveIndex and ignoreTimeScale values for both resets are the caller's,
        // shared unchanged across the group.
        tweener.ResetValue("intensity", v => motionBlur.intensity.value = v,
            motionBlur.intensity.value, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());

        tweener.ResetValue("clamp", v => motionBlur.clamp.value = v,
            motionBlur.clamp.value, duration, delay, curveIndex, ignoreTimeScale, watcher?.WrapCallback());
        // Invoked after both resets are queued, so onComplete cannot run while only one of them
        // has started.
        hold?.Invoke();
    }

}
