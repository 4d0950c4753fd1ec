/*
 * Drives a fire slash effect by setting parameters on a VisualEffect graph, two trail renderers, a
 * point light, two blaze meshes and a distortion mesh. SetSkillLv turns the parts on and applies
 * one of three preset levels. PlayOnCollision then starts a fade that Update runs each frame
 * through DecreaseEffect, easing each value toward its target with SmoothDamp. Update also
 * advances a distortion time value each frame, and SetSlowRate and SetNormalRate scale it.
 * ResetAtBattlePhaseStart puts back the captured initial values, applies level 0 and disables
 * everything until SetSkillLv is called again.
 */
using UnityEngine;
using UnityEngine.VFX;

/// <summary>
/// 火の斬撃処理
/// </summary>
public class VFXFireShot : MonoBehaviour

{
    [Space]
    [SerializeField]
    private VisualEffect _visualEffect; // 火や火花などのエフェクトをプレイ
    [SerializeField]
    private TrailRenderer _trail1; // 最終的なマテリアル（Unlit_Trail）のトレイルレンダラ
    [SerializeField]
    private TrailRenderer _trail2; // 上記の半分の長さ
    [SerializeField]
    private Light _pointLight; // ポイントライト
    [SerializeField]
    private float _slowRate = 0.2f; // スロー再生率
    [SerializeField]
    private float _slowRateForDistortion = 0.2f; // 歪みエフェクトの再生率
    [SerializeField]
    private FrictionAuraController _frictionAuraController; // 火の玉エフェクト
    [SerializeField]
    private MeshRenderer _outsideBlazeMR; // 半透明の炎用に
    [SerializeField]
    private MeshRenderer _insideBlazeMR; // 白色の炎用に
    [SerializeField]
    private ShaderPropertyChanger _fireDistortionSPC; // 炎の歪み用に
    [SerializeField]
    private TransformTweener _fireDistortionTrTweener; // 炎の歪みの位置・サイズ変更用に

    [Header("レベル最大時のスロー中のアルファ値")]
    [SerializeField]
    private float _blazeAlphaInSlowMotion = 0.7f;
    [SerializeField]
    private float _sparkAlphaInSlowMotion = 0.2f;

    [Header("火の玉の減衰目標値")]
    [SerializeField]
    private float _targetVelocityFac = 0.4f; // 飛翔速度
    [SerializeField]
    private float _targetLifetimeFac = 0.5f; // 先端部火の玉の寿命
    [SerializeField]
    private float _targetSizeFac = 0.4f; // 先端部火の玉のサイズ
    [SerializeField]
    private float _targetAlphaFac = 0.75f; // 軌跡火の玉のアルファ値
    [SerializeField]
    private float _targetTipSize = 0.02f; // 先端の火

    [Header("ポイントライトの減衰目標値")]
    [SerializeField]
    private float _targetLightIntensity = 0.05f; // ポイントライトの明るさ（角度によって異なる）
    [SerializeField]
    private float _targetLightRange = 0.3f; // ポイントライトの射程

    [Header("ポイントライトの明滅設定値")]
    [SerializeField]
    private float _blinkFrequency = 3f; // 明滅頻度
    [SerializeField]
    private float _blinkIntensity = 0.001f; // 明滅強度

    /// <summary>
    /// Property IDs are resolved once per instance and must match the names exposed by the VFX
    /// graph; the IDs starting with an underscore are written to the ShaderPropertyChanger
    /// materials instead.
    /// </summary>
    private readonly int _spawnRateID = Shader.PropertyToID("SpawnRate"); //大量の火の玉の出現量
    private readonly int _velocityFactorID = Shader.PropertyToID("VelocityFactor"); // 飛翔速度
    private readonly int _lifetimeFactorID = Shader.PropertyToID("LifetimeFactor"); // 先端部火の玉の寿命
    private readonly int _sizeFactorID = Shader.PropertyToID("SizeFactor"); // 先端部火の玉のサイズ
    private readonly int _alphaFactorID = Shader.PropertyToID("AlphaFactor"); // 軌跡部火の玉のアルファ値

    private readonly int _tipFireSizeID = Shader.PropertyToID("TipFireSize"); // 先端の火のサイズ

    private readonly int _worldSparkBaseRadiusID = Shader.PropertyToID("WorldSparkBaseRadius"); // 大量の火の玉の発生態様
    private readonly int _worldSparkTopRadiusID = Shader.PropertyToID("WorldSparkTopRadius");
    private readonly int _worldSparkLifeMinID = Shader.PropertyToID("WorldSparkLifeMin");
    private readonly int _worldSparkLifeMaxID = Shader.PropertyToID("WorldSparkLifeMax");
    private readonly int _sparkDecreaseFactorID = Shader.PropertyToID("SparkDecreaseFactor"); // 火花の減衰度合い（高いほど速く減衰する）
    private readonly int _sparkAlphaID = Shader.PropertyToID("SparkAlpha");  // 火花のアルファ値

    private readonly int _sparkGravityID = Shader.PropertyToID("SparkGravity");
    private readonly int _canDecreaseID = Shader.PropertyToID("CanDecrease"); // 減衰するかどうか
    private readonly int _fireDistortionTimeID = Shader.PropertyToID("_TimeForFireDistortion"); // 歪みエフェクトの時間
    private readonly int _alphaID = Shader.PropertyToID("_Alpha");
    private readonly int _fresnalPowerID = Shader.PropertyToID("_FresnelPower"); // 光の強度
    private readonly int _noiseScaleID = Shader.PropertyToID("_NoiseScale"); // ノイズの大きさ
    private readonly int _intensityMaxID = Shader.PropertyToID("_IntensityMax"); // 歪みの最大値

    /// <summary>
    /// Remembered so SwitchAlphaForSlowMotion can act only when the last level applied was 2.
    /// </summary>
    private int _currentPlayerLv;
    /// <summary>
    /// While true, Update calls DecreaseEffect every frame; it is set by PlayOnCollision and
    /// cleared on enable and on reset.
    /// </summary>
    private bool _canDecrease = false; // 減衰開始かどうか
    private Transform _outsideBlazeTr; // 火の玉で使用
    private Transform _insideBlazeTr;
    private ShaderPropertyChanger _outsideBlazeSPC;
    private ShaderPropertyChanger _insideBlazeSPC;
    private MeshRenderer _fireDistortionMR;

    /// <summary>
    /// Accumulated distortion time fed to the shader every frame; it is zeroed only by
    /// ResetAtBattlePhaseStart.
    /// </summary>
    private float _timeCount;
    private float _timeCountSpeed = 1f;

    private float _initialSparkGravity; // VFXGraphの火花の重力値
    private float _initialLightIntensity; // 初期状態のポイントライトの明るさ
    /// <summary>
    /// Holds the un-blinked base intensity so the sine blink added in DecreaseEffect is not fed
    /// back into the damped value frame after frame.
    /// </summary>
    private float _lightIntensityCopy; // ポイントライトの明るさの仮置き
    private float _initialLightRange; // ポイントライトの初期射程
    /// <summary>
    /// Guards the capture so re-enabling the object after a fade does not record the faded light
    /// and gravity as the initial values.
    /// </summary>
    private bool _hasInitialValues; // 上記の初期値を取得済みかどうか

    /// <summary>
    /// SmoothDamp state, one per faded parameter; each must be separate because SmoothDamp stores
    /// that parameter's current rate of change in it between frames.
    /// </summary>
    private float _currentVelVelocity;
    private float _currentLifeVelocity;
    private float _currentSizeVelocity;
    private float _currentAlphaVelocity;
    private float _currentTipSizeVelocity;
    private float _currentSpDecreaseVelocity;
    private float _currentSpGravityVelocity;
    private float _currentPLIntensityVelocity;
    private float _currentPLRangeVelocity;

    /// <summary>
    /// Hides every visual part and blocks decay each time the object is enabled, so nothing shows
    /// until SetSkillLv runs.
    /// </summary>
    private void OnEnable()
    {
        _visualEffect.enabled = false;
        _outsideBlazeTr = _outsideBlazeMR.GetComponent<Transform>();
        _insideBlazeTr = _insideBlazeMR.GetComponent<Transform>();
        _outsideBlazeSPC = _outsideBlazeMR.GetComponent<ShaderPropertyChanger>();
        _insideBlazeSPC = _insideBlazeMR.GetComponent<ShaderPropertyChanger>();
        _outsideBlazeMR.enabled = false; // 半透明の炎は最初は見せないように
        _insideBlazeMR.enabled = false; // 白色の炎も
        _trail1.enabled = false;
        _trail2.enabled = false;
        _pointLight.enabled = false; // 最初はポイントライト（輝き）を見せないように
        _canDecrease = false;
        // Keeps the graph's decay switch in step with the C# flag that gates DecreaseEffect.
        _visualEffect.SetBool(_canDecreaseID, false); // VFXGraph操作。最初は減衰できないよう
        if (!_hasInitialValues)
        {
            // Reads the inspector or graph values before any level preset changes them;
            // ResetAtBattlePhaseStart restores these.
            _initialSparkGravity = _visualEffect.GetFloat(_sparkGravityID);
            _initialLightIntensity = _pointLight.intensity;
            _initialLightRange = _pointLight.range;
            _hasInitialValues = true;
        }
        _lightIntensityCopy = _initialLightIntensity;
    }

    private void Start()
    {
        // SetSkillLv and ResetAtBattlePhaseStart use this renderer, so Start must have run before
        // either is called.
        _fireDistortionMR = _fireDistortionSPC.GetComponent<MeshRenderer>();
        _fireDistortionMR.enabled = false;
    }

    private void Update()
    {
        if (_canDecrease)
        {
            // A smoothTime of 1 with no speed cap moves each value most of the way to its target
            // in about a second, then ever more slowly.
            DecreaseEffect(1, Mathf.Infinity);
        }

        // Unscaled delta time keeps the distortion moving even when Time.timeScale is lowered; the
        // slow rate shrinks the step instead, e.g. 0.2 × 0.016 s = 0.0032 s per frame.
        _timeCount += Time.unscaledDeltaTime * _timeCountSpeed;
        _fireDistortionSPC.SetFloat(_fireDistortionTimeID, _timeCount);
    }

    /// <summary>
    /// Reads each current value back from the graph or light, damps it one frame toward its target
    /// and writes it back. For example, a level 2 VelocityFactor of 1 drifts toward 0.4.
    /// </summary>
    private void DecreaseEffect(float smoothTime, float maxSpeed)
    {
        // 火の玉を徐々に小さく
        float velocityFac = _visualEffect.GetFloat(_velocityFactorID);
        velocityFac = Mathf.SmoothDamp(velocityFac, _targetVelocityFac,
            ref _currentVelVelocity, smoothTime, maxSpeed);
        _visualEffect.SetFloat(_velocityFactorID, velocityFac);

        float lifeTime = _visualEffect.GetFloat(_lifetimeFactorID);
        lifeTime = Mathf.SmoothDamp(lifeTime, _targetLifetimeFac,
            ref _currentLifeVelocity, smoothTime, maxSpeed);
        _visualEffect.SetFloat(_lifetimeFactorID, lifeTime);

        float size = _visualEffect.GetFloat(_sizeFactorID);
        size = Mathf.SmoothDamp(size, _targetSizeFac, ref _currentSizeVelocity,
            smoothTime, maxSpeed);
        _visualEffect.SetFloat(_sizeFactorID, size);

        float alpha = _visualEffect.GetFloat(_alphaFactorID);
        alpha = Mathf.SmoothDamp(alpha, _targetAlphaFac, ref _currentAlphaVelocity,
            smoothTime, maxSpeed);
        _visualEffect.SetFloat(_alphaFactorID, alpha);

        float tipSize = _visualEffect.GetFloat(_tipFireSizeID);
        tipSize = Mathf.SmoothDamp(tipSize, _targetTipSize, ref _currentTipSizeVelocity,
            smoothTime, maxSpeed);
        _visualEffect.SetFloat(_tipFireSizeID, tipSize);

        // 火花を徐々に消していく
        float sparkDecrease = _visualEffect.GetFloat(_sparkDecreaseFactorID);
        // Eases the spark decrease factor toward 0 and the spark gravity toward -2.
        sparkDecrease = Mathf.SmoothDamp(sparkDecrease, 0, ref _currentSpDecreaseVelocity,
            smoothTime, maxSpeed);
        _visualEffect.SetFloat(_sparkDecreaseFactorID, sparkDecrease);

        float sparkGravity = _visualEffect.GetFloat(_sparkGravityID);
        sparkGravity = Mathf.SmoothDamp(sparkGravity, -2, ref _currentSpGravityVelocity,
            smoothTime, maxSpeed);
        _visualEffect.SetFloat(_sparkGravityID, sparkGravity);

        //ポイントライトを弱く
        float lightRange = _pointLight.range;
        lightRange = Mathf.SmoothDamp(lightRange, _targetLightRange,
            ref _currentPLRangeVelocity, smoothTime, maxSpeed);
        _pointLight.range = lightRange;

        // Damps the stored base rather than _pointLight.intensity, which carries last frame's
        // blink offset.
        float lightIntensity = _lightIntensityCopy;
        lightIntensity = Mathf.SmoothDamp(lightIntensity, _targetLightIntensity,
            ref _currentPLIntensityVelocity, smoothTime, maxSpeed);
        _lightIntensityCopy = lightIntensity;

        // 明滅
        float blink = Mathf.Sin(2f * Mathf.PI * Time.time * _blinkFrequency) * _blinkIntensity;
        _pointLight.intensity = _lightIntensityCopy + blink;
    }

    /// <summary>
    /// Starts the fade driven by Update and sends the FireOnCollision event to the graph. It also
    /// shrinks the distortion mesh toward the level 0 pose over changeTime.
    /// </summary>
    public void PlayOnCollision(int playerLv)
    {
        _canDecrease = true;
        _visualEffect.SetBool(_canDecreaseID, true);
        _visualEffect.SendEvent("FireOnCollision");

        // For level 2, snaps the distortion transform to the level 1 pose before starting the
        // tween, so the shrink begins from that pose instead of the larger level 2 one.
        if (playerLv == 2)
        {
            _fireDistortionTrTweener.SetLocalPosition(new Vector3(0, 0, 0.5f));
            _fireDistortionTrTweener.SetLocalScale(Vector3.one);
        }

        // Four seconds, shared by the transform tweens and the shader float changes below.
        float changeTime = 4f;

        _fireDistortionTrTweener.SetLocalPosition(new Vector3(0, 0, 0.16f), changeTime, 0f, 0);
        _fireDistortionTrTweener.SetLocalScale(new Vector3(0.15f, 0.15f, 0.08f), changeTime, 0f, 0);

    // 歪みの減衰
        float startNoiseScale = _fireDistortionSPC.GetFloat(_noiseScaleID);
        _fireDistortionSPC.ChangeFloat(_noiseScaleID, 0, startNoiseScale, 150f, changeTime);
        float startIntensity = _fireDistortionSPC.GetFloat(_intensityMaxID);
        _fireDistortionSPC.ChangeFloat(_intensityMaxID, 0f, startIntensity, 0.8f, changeTime);
    }

    /// <summary>
    /// Only hides the two blaze meshes; the trails, light and VFX keep playing.
    /// </summary>
    public void HideBlaze()
    {
        _outsideBlazeMR.enabled = false;
        _insideBlazeMR.enabled = false;
    }

    /// <summary>
    /// Turns on every part except the blazes, which each case sets for itself. It then applies the
    /// preset for level 0, 1 or 2. Any other value leaves the graph, trails and light as the last
    /// call set them.
    /// </summary>
    public void SetSkillLv(int playerLv)
    {
        _visualEffect.enabled = true;
        _trail1.enabled = true;
        _trail2.enabled = true;
        _pointLight.enabled = true;

        _currentPlayerLv = playerLv;
        _fireDistortionMR.enabled = true;
        // Alpha is set to full here; ResetAtBattlePhaseStart sets it to 0 after disabling the
        // renderer.
        _fireDistortionSPC.SetFloat(_alphaID, 1.0f); // 起動時は変化させず全開にする

        switch (playerLv)
        {
            default:
                break;

            case 0:
                _visualEffect.SetFloat(_spawnRateID, 15f);
                _visualEffect.SetFloat(_velocityFactorID, 0.15f);
                _visualEffect.SetFloat(_lifetimeFactorID, 1f);
                _visualEffect.SetFloat(_sizeFactorID, 0.1f);
                _visualEffect.SetFloat(_alphaFactorID, 10f);

                _visualEffect.SetFloat(_tipFireSizeID, 0.02f);

                // Spark alpha 0 hides the sparks at level 0. The world spark radius and lifetime
                // are not written in this case, so they keep their earlier values.
                _visualEffect.SetFloat(_sparkDecreaseFactorID, 0f);
                _visualEffect.SetFloat(_sparkAlphaID, 0f);

                _trail1.time = 0.004f;
                _trail2.time = 0.008f;
                // The keys array is edited and then a new curve is assigned back, because editing
                // the returned keys alone does not change the renderer's curve. No other case
                // rewrites this curve.
                Keyframe[] widthKeys = _trail1.widthCurve.keys;
                widthKeys[0].value = 1f;
                _trail1.widthCurve = new AnimationCurve(widthKeys);
                _trail1.widthMultiplier = 0.1f;
                _trail2.widthMultiplier = 0.1f;

                _frictionAuraController.Hide();
                _outsideBlazeMR.enabled = true;
                _outsideBlazeTr.localPosition = new Vector3(0, 0, 0.14f);
                _outsideBlazeTr.localScale = new Vector3(0.03f, 0.03f, 0.03f);

                _insideBlazeMR.enabled = false;

              _fireDistortionTrTweener.SetLocalPosition(new Vector3(0, 0, 0.16f));
              _fireDistortionTrTweener.SetLocalScale(new Vector3(0.15f, 0.15f, 0.08f));
              _fireDistortionSPC.SetFloat(_noiseScaleID, 100f);
                _fireDistortionSPC.SetFloat(_intensityMaxID, 2f);

                // The level sets the light's base brightness as a fraction of the captured initial
                // intensity, e.g. 4 × 0.25 = 1. The copy is updated so the next damping step
                // starts from that value.
                _pointLight.intensity = _initialLightIntensity * 0.25f;
                _lightIntensityCopy = _pointLight.intensity;
                break;

            case 1:
                _visualEffect.SetFloat(_spawnRateID, 6f);
                _visualEffect.SetFloat(_velocityFactorID, 0.15f);
                _visualEffect.SetFloat(_lifetimeFactorID, 1f);
                _visualEffect.SetFloat(_sizeFactorID, 0.7f);
                _visualEffect.SetFloat(_alphaFactorID, 1f);

                _visualEffect.SetFloat(_tipFireSizeID, 0.08f);

                // Level 1 uses small, short-lived world sparks with alpha 10. Level 2 uses larger
                // radii and lifetimes up to 2 with alpha 1.
                _visualEffect.SetFloat(_worldSparkBaseRadiusID, 0.05f);
                _visualEffect.SetFloat(_worldSparkTopRadiusID, 0.05f);
                _visualEffect.SetFloat(_worldSparkLifeMinID, 0.04f);
                _visualEffect.SetFloat(_worldSparkLifeMaxID, 0.1f);
                _visualEffect.SetFloat(_sparkDecreaseFactorID, 0.3f);
                _visualEffect.SetFloat(_sparkAlphaID, 10f);

                _trail1.time = 0.08f;
                _trail2.time = 0.12f;
                _trail1.widthMultiplier = 0.6f;
                _trail2.widthMultiplier = 0.6f;

                _frictionAuraController.Hide();
                _outsideBlazeMR.enabled = true;
                _outsideBlazeTr.localPosition = new Vector3(0, 0, 0.33f);
                _outsideBlazeTr.localScale = new Vector3(0.3f, 0.3f, 0.55f);
                _outsideBlazeSPC.SetFloat(_alphaID, 1f);
                _outsideBlazeSPC.SetFloat(_fresnalPowerID, 1.8f);

                _insideBlazeMR.enabled = true;
                _insideBlazeTr.localPosition = new Vector3(0, 0, 0.33f);
                _insideBlazeTr.localScale = new Vector3(0.12f, 0.12f, 0.45f);
                _insideBlazeSPC.SetFloat(_alphaID, 0.5f);
                _insideBlazeSPC.SetFloat(_fresnalPowerID, 0.2f);

                _fireDistortionTrTweener.SetLocalPosition(new Vector3(0, 0, 0.5f));
                _fireDistortionTrTweener.SetLocalScale(Vector3.one);
                _fireDistortionSPC.SetFloat(_noiseScaleID, 300f);
                _fireDistortionSPC.SetFloat(_intensityMaxID, 5f);

                _pointLight.intensity = _initialLightIntensity * 0.5f;
                _lightIntensityCopy = _pointLight.intensity;
                break;

            case 2:
                _visualEffect.SetFloat(_spawnRateID, 6f);
                _visualEffect.SetFloat(_velocityFactorID, 1f);
                _visualEffect.SetFloat(_lifetimeFactorID, 1f);
                _visualEffect.SetFloat(_sizeFactorID, 1f);
                _visualEffect.SetFloat(_alphaFactorID, 1f);

                _visualEffect.SetFloat(_tipFireSizeID, 0.12f);

                _visualEffect.SetFloat(_worldSparkBaseRadiusID, 0.28f);
                _visualEffect.SetFloat(_worldSparkTopRadiusID, 0.5f);
                _visualEffect.SetFloat(_worldSparkLifeMinID, 0.2f);
                _visualEffect.SetFloat(_worldSparkLifeMaxID, 2f);
                _visualEffect.SetFloat(_sparkDecreaseFactorID, 2.8f);
                _visualEffect.SetFloat(_sparkAlphaID, 1f);

                _trail1.time = 0.2f;
                _trail2.time = 0.3f;
                _trail1.widthMultiplier = 1f;
                _trail2.widthMultiplier = 1f;

                // Only level 2 shows the friction aura, after placing it with SetTransform(0);
                // levels 0 and 1 hide it.
                _frictionAuraController.SetTransform(0);
                _frictionAuraController.Show();
                _outsideBlazeMR.enabled = true;
                _outsideBlazeTr.localPosition = new Vector3(0, 0, 0.33f);
                _outsideBlazeTr.localScale = new Vector3(1.5f, 1.5f, 1f);
                _outsideBlazeSPC.SetFloat(_alphaID, 1f);
                _outsideBlazeSPC.SetFloat(_fresnalPowerID, 1.8f);

                _insideBlazeMR.enabled = true;
                _insideBlazeTr.localPosition = new Vector3(0, 0, 0.33f);
                _insideBlazeTr.localScale = new Vector3(0.26f, 0.26f, 0.95f);
                _insideBlazeSPC.SetFloat(_alphaID, 0.5f);
                _insideBlazeSPC.SetFloat(_fresnalPowerID, 0.5f);

                _fireDistortionTrTweener.SetLocalPosition(new Vector3(0, 0, 0.4f));
                _fireDistortionTrTweener.SetLocalScale(new Vector3(3.5f, 3.5f, 1f));
                _fireDistortionSPC.SetFloat(_noiseScaleID, 500f);
                _fireDistortionSPC.SetFloat(_intensityMaxID, 10f);

                // Level 2 uses the full captured intensity, which matches the value restored on
                // reset.
                _pointLight.intensity = _initialLightIntensity * 1f;
                _lightIntensityCopy = _pointLight.intensity;
                break;
        }
    }

    /// <summary>
    /// Slows only the VFX graph playback and the distortion clock. The trails, light blink and
    /// DecreaseEffect damping keep normal time.
    /// </summary>
    public void SetSlowRate()
    {
        _visualEffect.playRate = _slowRate; // 再生スピード調整
        _timeCountSpeed = _slowRateForDistortion;
    }

    public void SetNormalRate()
    {
        _visualEffect.playRate = 1f; // 再生スピード調整
        _timeCountSpeed = 1f;
    }

    /// <summary>
    /// Lowers the level 2 spark and outer blaze alpha during slow motion. Both alphas are set back
    /// to 1 afterwards, matching the level 2 preset.
    /// </summary>
    public void SwitchAlphaForSlowMotion(bool isSlowMotion)
    {
        // Lv2のみ実行
        if(_currentPlayerLv != 2)
        {
            return;
        }

        if(isSlowMotion)
        {
            _visualEffect.SetFloat(_sparkAlphaID, _sparkAlphaInSlowMotion); 
            _outsideBlazeSPC.SetFloat(_alphaID, _blazeAlphaInSlowMotion);
        }
        else
        {
            _visualEffect.SetFloat(_sparkAlphaID, 1f);
            _outsideBlazeSPC.SetFloat(_alphaID, 1f);
        }
    }

    public void ResetAtBattlePhaseStart()
    {
        // The light and spark gravity are restored before SetSkillLv(0) runs. That call then sets
        // the intensity and its copy to a quarter of the initial value.
        _visualEffect.SetBool(_canDecreaseID, false);
        _visualEffect.SetFloat(_sparkGravityID, _initialSparkGravity);
        _pointLight.intensity = _initialLightIntensity;
        _lightIntensityCopy = _initialLightIntensity;
        _pointLight.range = _initialLightRange;
        _canDecrease = false;
        _timeCount = 0f;
        _timeCountSpeed = 1f;

        // Applies the level 0 parameters while the parts are enabled, then everything is disabled.
        // The next SetSkillLv call therefore starts from level 0 state.
        SetSkillLv(0);

        _trail1.enabled = false;
        _trail2.enabled = false;
        _pointLight.enabled = false;
        _visualEffect.enabled = false;
        _outsideBlazeMR.enabled = false;
        _insideBlazeMR.enabled = false;
        _fireDistortionMR.enabled = false;
        // Zeroes the distortion alpha so the mesh is fully transparent even before its renderer is
        // enabled again.
        _fireDistortionSPC.SetFloat(_alphaID, 0f);
    }
}
