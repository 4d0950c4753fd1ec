/*
 * Keeps one VolumeEffectTweener per VolumeComponent type found in a VolumeProfile, all sharing one
 * coroutine runner and one curve list. Tweeners are stored as object keyed by Type and cast back
 * in Get. Reflection lets the registry reach the generic members for types known only at runtime.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;
using UnityEngine;

public class VolumeEffectTweenerRegistry
{
    private VolumeProfile _profile;
    private MonoBehaviour _runner;
    private List<AnimationCurve> _curves;
    private Dictionary<Type, object> _tweeners = new();
    public VolumeEffectTweenerRegistry(VolumeProfile profile, MonoBehaviour runner, List<AnimationCurve> curves)
    {
        _profile = profile;
        _runner = runner;
        _curves = curves;
    }
    public void Register<T>() where T : VolumeComponent
    {
        var type = typeof(T);
        // A repeat registration is a no-op. A type absent from the profile registers nothing, and
        // Get then warns and returns null.
        if (_tweeners.ContainsKey(type)) return;

        if (_profile.TryGet<T>(out var component))
        {
            var tweener = new VolumeEffectTweener<T>(component, _runner, _curves);
            _tweeners[typeof(T)] = tweener;
        }
    }
    public VolumeEffectTweener<T> Get<T>() where T : VolumeComponent
    {
        if (_tweeners.TryGetValue(typeof(T), out var tweener))
            return tweener as VolumeEffectTweener<T>;

        Debug.LogWarning($"{typeof(T).Name} の Tweener が登録されていません");
        return null;
    }
    public void RegisterAllFromProfile()
    {
        foreach (var component in _profile.components)
        {
            var compType = component.GetType();
            // Register<T> is built with MakeGenericMethod because each component's type is known
            // only at runtime.
            typeof(VolumeEffectTweenerRegistry)
                .GetMethod(nameof(Register))
                .MakeGenericMethod(compType)
                .Invoke(this, null);
        }
    }

    public void RegisterAllInitialValues()
    {
        foreach (var tweener in _tweeners.Values)
        {
            // Each stored tweener is a different closed generic type, so its method is found by
            // name.
            tweener.GetType()
                .GetMethod(nameof(VolumeEffectTweener<VolumeComponent>.RegisterAllInitialValues))
                ?.Invoke(tweener, null);
        }
    }
}
