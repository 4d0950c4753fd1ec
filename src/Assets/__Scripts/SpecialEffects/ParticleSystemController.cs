/*
 * Wraps the ParticleSystem on the same object. It reads and overrides start speed, velocity over
 * lifetime and start colour, fades the start colour's alpha, and plays, stops or clears the system
 * after an optional delay. Start records the speed, velocity and colour ranges as they are at that
 * moment, and the Reset methods write those back. Every start-colour setter stops the alpha fade
 * first, so a running fade cannot overwrite the new colour on its next frame. Play, Stop, Clear
 * and StopAndClear share one coroutine slot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ParticleSystemController : MonoBehaviour
{
    /// <summary>
    /// Easing curves for ChangeStartColorAlpha, indexed by curveIndex, with the same defaults as
    /// NormalDissolveChanger; -1 or an out-of-range index means linear.
    /// </summary>
    [SerializeField] private List<AnimationCurve> _curves = new()
    {
        AnimationCurve.EaseInOut(0, 0, 1, 1),
        new(
        new Keyframe(0, 0, 0, 0),
        new Keyframe(1, 1, 2, 0)),
        new(
            new Keyframe(0, 0, 0, 2),
            new Keyframe(1, 1, 0, 0))
    };
    
    private ParticleSystem _ps;
    
    //originalの状態の記憶
    private float _originalStartSpeedMin;
    private float _originalStartSpeedMax;
    private Vector3 _originalVelocityMin;
    private Vector3 _originalVelocityMax;
    private Color _originalStartColorMin;
    private Color _originalStartColorMax;
    
    //Coroutine管理
    private Coroutine _playSwitchCoroutine;
    private Coroutine _startColorCoroutine;
    
    public bool IsPlaying
    {
        get
        {
            return _ps.isPlaying;
        }
    }

    private void Awake()
    {
        _ps = GetComponent<ParticleSystem>();
        // With zero delay, Stop runs its action during the StartCoroutine call, so the system is
        // already stopped when Awake returns.
        Stop(0);
    }

    /// <summary>
    /// The Reset methods rely on these values, which are only set once Start has run.
    /// </summary>
    private void Start()
    {
        (_originalStartSpeedMin, _originalStartSpeedMax ) = GetStartSpeedRange();        
        
        (_originalVelocityMin, _originalVelocityMax) = GetVelocityOverLifetime();
        
        (_originalStartColorMin, _originalStartColorMax) = GetStartColor();
    }
    
    public (float, float) GetOriginalStartSpeed()
    {
        return (_originalStartSpeedMin, _originalStartSpeedMax);
    }

    public (Vector3, Vector3) GetOriginalVelocityOverLifetime()
    {
        return (_originalVelocityMin, _originalVelocityMax);
    }
    
    public (Color, Color) GetOriginalStartColor()
    {
        return (_originalStartColorMin, _originalStartColorMax);
    }

    /// <summary>
    /// Curve modes are sampled at time 0 only, so in Curve mode min equals max.
    /// </summary>
    public (float, float) GetStartSpeedRange()
    {
        var main = _ps.main;
        var curve = main.startSpeed;

        float min = GetMin(curve);
        float max = GetMax(curve);
        return (min, max);
    }
    
    public (Vector3, Vector3) GetVelocityOverLifetime()
    {
        var vol = _ps.velocityOverLifetime;

        Vector3 min = new(
            GetMin(vol.x),
            GetMin(vol.y),
            GetMin(vol.z));

        Vector3 max = new(
            GetMax(vol.x),
            GetMax(vol.y),
            GetMax(vol.z));

        return (min, max);
    }
    
    /// <summary>
    /// Returns the lower value of a MinMaxCurve: the single constant, constantMin, or the (min)
    /// curve at time. Any other mode yields 0.
    /// </summary>
    private float GetMin(ParticleSystem.MinMaxCurve curve, float time = 0f)
    {
        return curve.mode switch
        {
            ParticleSystemCurveMode.Constant => curve.constant,
            ParticleSystemCurveMode.TwoConstants => curve.constantMin,
            ParticleSystemCurveMode.Curve => curve.curve.Evaluate(time),
            ParticleSystemCurveMode.TwoCurves => curve.curveMin.Evaluate(time),
            _ => 0f
        };
    }
    
    /// <summary>
    /// Mirror of GetMin for the upper value; Constant and Curve modes give the same number as
    /// GetMin.
    /// </summary>
    private float GetMax(ParticleSystem.MinMaxCurve curve, float time = 0f)
    {
        return curve.mode switch
        {
            ParticleSystemCurveMode.Constant => curve.constant,
            ParticleSystemCurveMode.TwoConstants => curve.constantMax,
            ParticleSystemCurveMode.Curve => curve.curve.Evaluate(time),
            ParticleSystemCurveMode.TwoCurves => curve.curveMax.Evaluate(time),
            _ => 0f
        };
    }
    
    /// <summary>
    /// Reduces any start-colour mode to a pair. A single colour is returned twice, and gradients
    /// give their colours at 0 and 1. Writing this pair back through SetStartColor turns a gradient
    /// into plain colours.
    /// </summary>
    public (Color, Color) GetStartColor()
    {
        var mgStartColor = _ps.main.startColor;
        switch (mgStartColor.mode)
        {
            case ParticleSystemGradientMode.Color:
                return (mgStartColor.color, mgStartColor.color);

            case ParticleSystemGradientMode.TwoColors:
                return (mgStartColor.colorMin, mgStartColor.colorMax);

            case ParticleSystemGradientMode.Gradient:
                return (
                    mgStartColor.gradient.Evaluate(0f),
                    mgStartColor.gradient.Evaluate(1f)
                );

            case ParticleSystemGradientMode.TwoGradients:
                // 0-1の間でランダム補間された値になるが、
                // 「一方のGradientの開始色」「もう一方のGradientの終了色」を返す例
                return (
                    mgStartColor.gradientMin.Evaluate(0f),
                    mgStartColor.gradientMax.Evaluate(1f)
                );

            default:
                // ここに来ることはまずないので、デフォルトを返して終わり
                return (Color.white, Color.white);
        }
    }

    public void SetStartSpeed(float speed)
    {
        var main = _ps.main;
        main.startSpeed = speed;
    }

    /// <summary>
    /// Approximately equal bounds collapse to a single constant, so a range read from a
    /// Constant-mode curve is restored as Constant rather than TwoConstants.
    /// </summary>
    public void SetStartSpeed(float min, float max)
    {
        var main = _ps.main;
        if (Mathf.Approximately(min, max)) {
            main.startSpeed = min;
        }
        else {
            main.startSpeed = new ParticleSystem.MinMaxCurve(min, max);
        }
    }
    
    /// <summary>
    /// Restores the range captured in Start; curve modes come back as constants sampled at time 0.
    /// </summary>
    public void ResetStartSpeed()
    {
        SetStartSpeed(_originalStartSpeedMin, _originalStartSpeedMax);
    }

    /// <summary>
    /// Enables the module and sets one constant per axis. The overload below makes each axis a
    /// random value between min and max.
    /// </summary>
    public void SetVelocityOverLifetime(Vector3 velocity)
    {
        var vol = _ps.velocityOverLifetime;
        vol.enabled = true;
        vol.x = new ParticleSystem.MinMaxCurve(velocity.x);
        vol.y = new ParticleSystem.MinMaxCurve(velocity.y);
        vol.z = new ParticleSystem.MinMaxCurve(velocity.z);
    }

    public void SetVelocityOverLifetime(Vector3 min, Vector3 max)
    {
        var vol = _ps.velocityOverLifetime;
        vol.enabled = true;
        vol.x = new ParticleSystem.MinMaxCurve(min.x, max.x);
        vol.y = new ParticleSystem.MinMaxCurve(min.y, max.y);
        vol.z = new ParticleSystem.MinMaxCurve(min.z, max.z);
    }
    
    /// <summary>
    /// Writes back the range captured in Start as two constants per axis and leaves the module
    /// enabled.
    /// </summary>
    public void ResetVelocitOverLifetime()
    {
        SetVelocityOverLifetime(_originalVelocityMin, _originalVelocityMax);
    }
    
    /// <summary>
    /// Stops the alpha fade first, otherwise its next frame would replace this colour.
    /// </summary>
    public void SetStartColor(Color color)
    {
        if (_startColorCoroutine != null)
        {
            StopCoroutine(_startColorCoroutine);
            _startColorCoroutine = null;
        }
        
        var main = _ps.main;
        main.startColor = new ParticleSystem.MinMaxGradient(color);
    }
    
    public void SetStartColor(Color colorMin, Color colorMax)
    {
        if (_startColorCoroutine != null)
        {
            StopCoroutine(_startColorCoroutine);
            _startColorCoroutine = null;
        }
        
        var main = _ps.main;

        // Equal colours become a single-colour value rather than a two-colour range.
        if (colorMin == colorMax) {
            main.startColor = new ParticleSystem.MinMaxGradient(colorMin);
        }
        else {
            main.startColor = new ParticleSystem.MinMaxGradient(colorMin, colorMax);
        }
    }
    
    public void SetStartColor(Gradient gradient)
    {
        if (_startColorCoroutine != null)
        {
            StopCoroutine(_startColorCoroutine);
            _startColorCoroutine = null;
        }
        
        var main = _ps.main;
        main.startColor = new ParticleSystem.MinMaxGradient(gradient);
    }
    
    public void SetStartColor(Gradient gradientMin, Gradient gradientMax)
    {
        if (_startColorCoroutine != null)
        {
            StopCoroutine(_startColorCoroutine);
            _startColorCoroutine = null;
        }
        
        var main = _ps.main;
        main.startColor = new ParticleSystem.MinMaxGradient(gradientMin, gradientMax);
    }
    public void ResetStartColor()
    {
        if (_startColorCoroutine != null)
        {
            StopCoroutine(_startColorCoroutine);
            _startColorCoroutine = null;
        }
        
        SetStartColor(_originalStartColorMin, _originalStartColorMax);
    }
    
    /// <summary>
    /// With no delay and no duration the alpha is set at once on the pair from GetStartColor;
    /// otherwise a coroutine fades it. Each call cancels any fade already running.
    /// </summary>
    public void ChangeStartColorAlpha(float delaySeconds, float targetAlpha, float duration, int curveIndex = -1, bool ignoreTimescale = false)
    {
        if (_startColorCoroutine != null)
        {
            StopCoroutine(_startColorCoroutine);
            _startColorCoroutine = null;
        }
        
        if (delaySeconds <= 0 && duration <= 0)
        {
            var (colorMin, colorMax) = GetStartColor();
            colorMin.a = targetAlpha;
            colorMax.a = targetAlpha;
            SetStartColor(colorMin, colorMax);
            
            return;
        }

        _startColorCoroutine = StartCoroutine(ChangeStartColorAlphaCoroutine(delaySeconds, targetAlpha, duration, curveIndex, ignoreTimescale));
    }
    
    /// <summary>
    /// Reads the current start colours after the delay and moves only their alpha toward
    /// targetAlpha; RGB is the same at both ends, so it stays. A single colour fades as one colour,
    /// otherwise min and max fade together as a range. Example: alpha 1 to 0 over 1 s with curve 1:
    /// at elapsed 0.5 the curve gives 0.25, so alpha is 0.75. Without a curve it is 0.5.
    /// </summary>
    private IEnumerator ChangeStartColorAlphaCoroutine(float delaySeconds, float targetAlpha, float duration, int curveIndex = -1, bool ignoreTimescale = false)
    {
        if (delaySeconds > 0)
        {
            if (ignoreTimescale)
            {
                yield return new WaitForSecondsRealtime(delaySeconds);
            }
            else
            {
                yield return new WaitForSeconds(delaySeconds);
            }
        }

        float elapsedTime = 0f;
        
        //イージングカーブ
        bool useCurve = true;
        if (curveIndex < 0f)
        {
            useCurve = false;
        }
        else if (curveIndex >= _curves.Count)
        {
            useCurve = false;
        }

        // main is a struct handle onto the live module, so assigning startColor through it changes
        // the particle system directly.
        var main = _ps.main;
        
        var (fromColorMin, fromColorMax) = GetStartColor();
        
        bool hasSameColor = fromColorMin == fromColorMax;
        if (hasSameColor)
        {
            Color toColor = fromColorMin;
            toColor.a = targetAlpha;

            while (elapsedTime < duration)
            {
                float progress = Mathf.Clamp01((elapsedTime / duration));
                
                if(useCurve)
                {
                    progress = _curves[curveIndex].Evaluate(progress);
                }
                
                Color color = Color.Lerp(fromColorMin, toColor, progress);
                main.startColor = new(color);

                float timeDelta = ignoreTimescale ? Time.unscaledDeltaTime : Time.deltaTime;
                elapsedTime += timeDelta;

                yield return null;
            }
            
            // The loop can stop short of progress 1, so the exact target colour is written after
            // it.
            main.startColor = new ParticleSystem.MinMaxGradient(toColor);

            _startColorCoroutine = null;
        }
        else
        {
            Color toColor = fromColorMin;
            Color toColorMax = fromColorMax;
            toColor.a = targetAlpha;
            toColorMax.a = targetAlpha;

            while (elapsedTime < duration)
            {
                float progress = Mathf.Clamp01((elapsedTime / duration));
                
                if(useCurve)
                {
                    progress = _curves[curveIndex].Evaluate(progress);
                }
                
                Color color = Color.Lerp(fromColorMin, toColor, progress);
                Color colorMax = Color.Lerp(fromColorMax, toColorMax, progress);

                main.startColor = new ParticleSystem.MinMaxGradient(color, colorMax);

                float timeDelta = ignoreTimescale ? Time.unscaledDeltaTime : Time.deltaTime;
                elapsedTime += timeDelta;

                yield return null;
            }
            
            main.startColor = new ParticleSystem.MinMaxGradient(toColor, toColorMax);
            
            _startColorCoroutine = null;
        }
    }

    /// <summary>
    /// A later call replaces any pending delayed action. For example, Play(2) followed by Stop()
    /// within two seconds means the play never happens.
    /// </summary>
    public void Play(float delaySeconds = 0f)
    {
        if (_playSwitchCoroutine != null)
        {
            StopCoroutine(_playSwitchCoroutine);
            _playSwitchCoroutine = null;
        }
    
        _playSwitchCoroutine = StartCoroutine(PlaySwitchCoroutine(delaySeconds, () => _ps.Play()));
    }
    
    public void Stop(float delaySeconds = 0f)
    {
        if (_playSwitchCoroutine != null)
        {
            StopCoroutine(_playSwitchCoroutine);
            _playSwitchCoroutine = null;
        }
    
        _playSwitchCoroutine = StartCoroutine(PlaySwitchCoroutine(delaySeconds, () => _ps.Stop()));
    }
    
    public void Clear(float delaySeconds = 0f)
    {
        if (_playSwitchCoroutine != null)
        {
            StopCoroutine(_playSwitchCoroutine);
            _playSwitchCoroutine = null;
        }
    
        _playSwitchCoroutine = StartCoroutine(PlaySwitchCoroutine(delaySeconds, () => _ps.Clear()));
    }
    
    public void StopAndClear(float delaySeconds = 0f)
    {
        if (_playSwitchCoroutine != null)
        {
            StopCoroutine(_playSwitchCoroutine);
            _playSwitchCoroutine = null;
        }
    
        _playSwitchCoroutine = StartCoroutine(PlaySwitchCoroutine(delaySeconds, () => {
            _ps.Stop();
            _ps.Clear();
        }));
    }

    /// <summary>
    /// Waits in scaled time when delaySeconds is positive; at zero or less the action runs during
    /// the StartCoroutine call itself.
    /// </summary>
    private IEnumerator PlaySwitchCoroutine(float delaySeconds, System.Action act)
    {
        if (delaySeconds > 0)
        {
            yield return new WaitForSeconds(delaySeconds);
        }
        
        act?.Invoke();
        
        _playSwitchCoroutine = null;
    }
}
