/*
 * Drives a wind-shot effect made of a VFX graph, a point light, trail renderers, three mesh layers
 * (tornado, cyclone, distortion) and a friction aura, all preset by a skill level and faded out
 * after a hit. OnEnable and ResetAtBattlePhaseStart switch every part off. SetSkillLv then
 * switches parts on and writes one of three presets (levels 0, 1, 2). While the graph is enabled,
 * Update spins the trail containers and feeds the arrow's forward axis into the graph. After
 * PlayOnCollision, Update instead eases the graph alpha and the light toward target values every
 * frame. The light's first observed intensity and range serve as the baseline for every level and
 * reset.
 */
using System.Collections.Generic;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.VFX;

public class VFXWindShot : MonoBehaviour
{
    [SpaceAttribute]
    [SerializeField] private VisualEffect _visualEffect;
    [SerializeField] private Light _pointLight;
    [SerializeField] private FrictionAuraController _frictionAuraController;
    [SerializeField] private Transform _arrowTr;
    [SerializeField] private Transform _trailContainer1, _trailContainer2;
    [SerializeField] private MeshRenderer _tornadoMR;
    [SerializeField] private ShaderPropertyChanger _tornadoSPC;
    [SerializeField] private MeshRenderer _cycloneMR;
    [SerializeField] private ShaderPropertyChanger _cycloneSPC;
    [SerializeField] private MeshRenderer _distortionMR;
    [SerializeField] private ShaderPropertyChanger _distortionSPC;
    /// <summary>
    /// Used twice in SetSlowRate: as the graph's playRate multiplier, and as the SlowRate property
    /// sent into the graph.
    /// </summary>
    [SerializeField] private float _slowRate = 0.3f;
    /// <summary>
    /// Values that DecreaseEffect eases the light's intensity and range toward after a hit.
    /// </summary>
    [Header("ポイントライトの減衰目標値")]
    [SerializeField] private float _targetLightIntensity = 0.05f;
    [SerializeField] private float _targetLightRange = 0.3f;
    /// <summary>
    /// Sine blink added on top of the eased intensity: with 3.0 and 0.001, the intensity wobbles by
    /// ±0.001 three times per second.
    /// </summary>
    [Header("ポイントライトの明滅設定値")]
    [SerializeField] private float _blinkFrequency = 3.0f;
    [SerializeField] private float _blinkIntensity = 0.001f;
    [Header("トレイルの設定")]
    [SerializeField] private float _trailRotationSpeed = 1.0f;
    /// <summary>
    /// SetSkillLv indexes the matching transforms directly: level 1 needs at least two entries and
    /// level 2 at least four.
    /// </summary>
    [SerializeField] private List<TrailRenderer> _trails = new List<TrailRenderer>();

    /// <summary>
    /// Property IDs are resolved once per instance so the per-level presets and the per-frame sets
    /// avoid string lookups.
    /// </summary>
    private readonly int _localRateID = Shader.PropertyToID("LocalRate");
    private readonly int _worldRateID = Shader.PropertyToID("WorldRate");
    private readonly int _tornadoPosZID = Shader.PropertyToID("TornadoPosZ");
    private readonly int _tornadoRadiusID = Shader.PropertyToID("TornadoRadius");
    private readonly int _localVelocityID = Shader.PropertyToID("LocalVelocity");
    private readonly int _tornadoLifetimeMaxID = Shader.PropertyToID("TornadoLifetimeMax");
    private readonly int _tornadoRotateAngleID = Shader.PropertyToID("TornadoRotateAngle");
    private readonly int _stripSizeFactorID = Shader.PropertyToID("StripSizeFactor");
    private readonly int _particleRateID = Shader.PropertyToID("ParticleRate");
    private readonly int _particleRadiusID = Shader.PropertyToID("ParticleRadius");
    private readonly int _particleVelocityID = Shader.PropertyToID("ParticleVelocity");
    private readonly int _particleSizeID = Shader.PropertyToID("ParticleSize");
    private readonly int _alphaFactorID = Shader.PropertyToID("AlphaFactor");
    private readonly int _tipRadiusID = Shader.PropertyToID("TipRadius");
    private readonly int _tipHeightID = Shader.PropertyToID("TipHeight");
    private readonly int _tipLifetimeMinID = Shader.PropertyToID("TipLifetimeMin");
    private readonly int _tipLifetimeMaxID = Shader.PropertyToID("TipLifetimeMax");
    private readonly int _tipScaleFactorID = Shader.PropertyToID("TipScaleFactor");
    private readonly int _tipAlphaID = Shader.PropertyToID("TipAlpha");
    private readonly int _endParticleSIzeID = Shader.PropertyToID("EndParticleSIze");
    private readonly int _endTornadoSpeedID = Shader.PropertyToID("EndTornadoSpeed");
    private readonly int _endTornadoVelocityID = Shader.PropertyToID("EndTornadoVelocity");
    private readonly int _slowRateID = Shader.PropertyToID("SlowRate");
    private readonly int _isSlowMotionID = Shader.PropertyToID("IsSlowMotion");
    private readonly int _tornadoAxisID = Shader.PropertyToID("TornadoAxis");
    private readonly int _alphaID = Shader.PropertyToID("_Alpha");
    private readonly int _chromaHueID = Shader.PropertyToID("_ChromaHue");
    private readonly int _saturationID = Shader.PropertyToID("_Saturation");
    private readonly int _intensityID = Shader.PropertyToID("_Intensity");
    private readonly int _noiseEdgeID = Shader.PropertyToID("_NoiseEdge");

    /// <summary>
    /// Filled in OnEnable in the same order as _trails, so index i here is the transform of
    /// _trails[i].
    /// </summary>
    private List<Transform> _trailTrList = new List<Transform>();
    private Transform _frictionTr;
    /// <summary>
    /// Level 2 is the only value Update reacts to, by spinning the friction aura.
    /// </summary>
    private int _playerLv;
    /// <summary>
    /// Set by PlayOnCollision and cleared on reset; while it is true, Update fades the effect
    /// instead of animating it.
    /// </summary>
    private bool _canDecrease;
    private float _initialLightIntensity;
    /// <summary>
    /// Light intensity without the blink; DecreaseEffect eases this value and adds the blink only
    /// when writing to the light, so the sine never feeds back into the smoothing.
    /// </summary>
    private float _lightIntensityCopy;
    private float _initialLightRange;
    /// <summary>
    /// Ensures the baseline is captured only on the first enable, so a later enable after a fade
    /// doesn't take a dimmed light as its baseline.
    /// </summary>
    private bool _hasInitialLight;
    /// <summary>
    /// SmoothDamp state passed by ref, so the easing keeps its momentum from one frame to the next.
    /// </summary>
    private float _currentAlphaVelocity = 0;
    private float _currentPLIntensityVelocity = 0;
    private float _currentPLRangeVelocity = 0;
    private void OnEnable()
    {
        // Cleared first so that repeated enables don't append duplicate transforms and shift the
        // indexes SetSkillLv relies on.
        _trailTrList.Clear();
        foreach (var trail in _trails)
        {
            _trailTrList.Add(trail.GetComponent<Transform>());
        }
        foreach (var trail in _trails)
        {
            trail.enabled = false;
        }
        // Cached here, so Update at level 2 and ResetAtBattlePhaseStart need OnEnable to have run
        // first.
        _frictionTr = _frictionAuraController.GetComponent<Transform>();
        _visualEffect.enabled = false;
        _tornadoMR.enabled = false;
        _cycloneMR.enabled = false;
        _distortionMR.enabled = false;
        _pointLight.enabled = false;
        _canDecrease = false;
        if (!_hasInitialLight)
        {
            _initialLightIntensity = _pointLight.intensity;
            _initialLightRange = _pointLight.range;
            _hasInitialLight = true;
        }
        // The unblinked copy starts from the baseline until SetSkillLv scales it.
        _lightIntensityCopy = _initialLightIntensity;
    }
    private void Update()
    {
        // The fade branch takes priority, so after a hit the trails and aura stop spinning and the
        // tornado axis is no longer updated.
        if (_canDecrease)
        {
            // A smooth time of one second with no speed cap; an infinite maxSpeed means SmoothDamp
            // never clamps the change.
            DecreaseEffect(1.0f, float.PositiveInfinity);
        }
        else if (_visualEffect.enabled)
        {
            // Rotate uses local space by default, so each container turns about its own forward
            // axis; with speed 1.0 that is one degree per second.
            _trailContainer1.Rotate(Vector3.forward * _trailRotationSpeed * Time.deltaTime);
            _trailContainer2.Rotate(Vector3.forward * -_trailRotationSpeed * Time.deltaTime);
            // Sends the arrow's current facing every frame, so the tornado in the graph follows
            // the arrow as it turns.
            _visualEffect.SetVector3(_tornadoAxisID, _arrowTr.forward);
            if (_playerLv == 2)
            {
                // 1440 degrees per second is four full turns per second.
                _frictionTr.Rotate(Vector3.forward * 1440.0f * Time.deltaTime);
            }
        }
    }
    /// <summary>
    /// Run each frame after a hit. The graph alpha, light range and unblinked intensity each move
    /// toward their targets through SmoothDamp, which uses Time.deltaTime. The blink is then added
    /// to the intensity.
    /// </summary>
    private void DecreaseEffect(float smoothTime, float maxSpeed)
    {
        float alpha = _visualEffect.GetFloat(_alphaFactorID);
        // The alpha uses a fixed 0.25 s smooth time instead of smoothTime, so with the 1 s passed
        // from Update the alpha is nearly gone well before the light settles.
        alpha = Mathf.SmoothDamp(alpha, 0.0f, ref _currentAlphaVelocity, 0.25f, maxSpeed);
        _visualEffect.SetFloat(_alphaFactorID, alpha);
        float pointRange = _pointLight.range;
        pointRange = Mathf.SmoothDamp(pointRange, _targetLightRange, ref _currentPLRangeVelocity, smoothTime, maxSpeed);
        _pointLight.range = pointRange;
        // The intensity is read from the copy rather than the light, because the light's current
        // value includes the previous frame's blink.
        float pointIntensity = _lightIntensityCopy;
        pointIntensity = Mathf.SmoothDamp(pointIntensity, _targetLightIntensity, ref _currentPLIntensityVelocity, smoothTime, maxSpeed);
        _lightIntensityCopy = pointIntensity;
        // Driven by Time.time, so the blink phase is continuous across frames. Example: at
        // Time.time = 1/12 with frequency 3, the sine is sin(π/2) = 1, adding +_blinkIntensity.
        float blink = Mathf.Sin(2.0f * Mathf.PI * Time.time * _blinkFrequency) * _blinkIntensity;
        _pointLight.intensity = _lightIntensityCopy + blink;
    }
    /// <summary>
    /// Starts the post-hit fade. Update picks it up on the next frame because _canDecrease is now
    /// set.
    /// </summary>
    public void PlayOnCollision()
    {
        _canDecrease = true;
        _visualEffect.SendEvent("TornadoOnPlay");
        // Tip alpha is zeroed immediately rather than faded with AlphaFactor.
        _visualEffect.SetFloat(_tipAlphaID, 0.0f);
    }
    /// <summary>
    /// Disables only the three mesh layers; the graph, light and trails stay as they are.
    /// </summary>
    public void HideTornado()
    {
        _tornadoMR.enabled = false;
        _cycloneMR.enabled = false;
        _distortionMR.enabled = false;
    }
    /// <summary>
    /// The position is placed on the local z axis only; the scale is in the parent's local space.
    /// </summary>
    private void SetTornadoPosAndScale(float posZ, float scaleX, float scaleY, float scaleZ)
    {
        var trTr = _tornadoMR.GetComponent<Transform>();
        trTr.localPosition = new Vector3(0, 0, posZ);
        trTr.localScale = new Vector3(scaleX, scaleY, scaleZ);
    }
    private void SetTornadoShaderProperty(float chromaHue, float saturation, float alpha)
    {
        _tornadoSPC.SetFloat(_chromaHueID, chromaHue);
        _tornadoSPC.SetFloat(_saturationID, saturation);
        _tornadoSPC.SetFloat(_alphaID, alpha);
    }
    private void SetCyclonePosAndScale(float posZ, float scaleX, float scaleY, float scaleZ)
    {
        var trTr = _cycloneMR.GetComponent<Transform>();
        trTr.localPosition = new Vector3(0, 0, posZ);
        trTr.localScale = new Vector3(scaleX, scaleY, scaleZ);
    }
    private void SetDistortionPosAndScale(float posZ, float scaleX, float scaleY, float scaleZ)
    {
        var trTr = _distortionMR.GetComponent<Transform>();
        trTr.localPosition = new Vector3(0, 0, posZ);
        trTr.localScale = new Vector3(scaleX, scaleY, scaleZ);
    }
    private void SettDistortionShaderProperty(float chromaHue, float saturation, float alpha)
    {
        
    }
    /// <summary>
    /// Must follow OnEnable, because levels 1 and 2 use _trailTrList and level 2 later relies on
    /// _frictionTr in Update. Any level first enables the graph and light and starts the distortion
    /// intensity change.
    /// </summary>
    public void SetSkillLv(int playerLv)
    {
        _visualEffect.enabled = true;
        _pointLight.enabled = true;
        _playerLv = playerLv;
        _distortionSPC.ChangeFloat(_intensityID, 1.0f, 0.0f, 1.0f, 0.5f, -1);
        switch (playerLv)
        {
            // A level outside 0–2 gets only the enabling and the distortion change above; every
            // graph property, mesh and trail keeps its previous state.
            default:
                break;
            case 0:
                //VisualEffect
                _visualEffect.SetFloat(_localRateID, 0);
                _visualEffect.SetFloat(_worldRateID, 0);
                _visualEffect.SetFloat(_particleRateID, 0.0f);
                _visualEffect.SetFloat(_alphaFactorID, 0.5f);
                _visualEffect.SetFloat(_tipRadiusID, 0.1f);
                _visualEffect.SetFloat(_tipHeightID, 0.5f);
                _visualEffect.SetFloat(_tipLifetimeMinID, 0.01f);
                _visualEffect.SetFloat(_tipLifetimeMaxID, 0.3f);
                _visualEffect.SetVector2(_tipScaleFactorID, new Vector2(0.25f, 10.0f));
                _visualEffect.SetFloat(_tipAlphaID, 0.2f);
                _visualEffect.SetFloat(_endParticleSIzeID, 0.00f);                 //消滅時パーティクルサイズ
                _visualEffect.SetFloat(_endTornadoSpeedID, -2.0f);                 //消滅時自身の回転速度
                _visualEffect.SetFloat(_endTornadoVelocityID, -1.2f);              //消滅時回転する半径
                //AuraとTrail
                foreach (var t in _trails)
                {
                    t.enabled = false;
                }
                _frictionAuraController.Hide();
                //Mesh
                SetTornadoPosAndScale(0.1f, 0.03f, 0.03f, 0.13f);
                SetTornadoShaderProperty(220.0f, 0.9f, 0.5f);
                _tornadoMR.enabled = true;
                SetCyclonePosAndScale(0.1f, 0.07f, 0.07f, 0.17f);
                _cycloneSPC.SetFloat(_alphaID, 1.0f);
                _cycloneMR.enabled = true;
                SetDistortionPosAndScale(0.1f, 0.2f, 0.2f, 0.2f);
                _distortionSPC.SetFloat(_noiseEdgeID, -0.1f);
                _distortionMR.enabled = true;
                //Light
                _pointLight.intensity = _initialLightIntensity * 0.25f;
                _lightIntensityCopy = _pointLight.intensity;
                break;
            case 1:
                //VisualEffect
                _visualEffect.SetFloat(_localRateID, 50.0f);
                _visualEffect.SetFloat(_worldRateID, 20.0f);
                _visualEffect.SetFloat(_tornadoPosZID, 0.2f);
                _visualEffect.SetFloat(_tornadoRadiusID, 0.1f);
                _visualEffect.SetFloat(_localVelocityID, 4.5f);
                _visualEffect.SetFloat(_tornadoLifetimeMaxID, 0.7f);
                _visualEffect.SetFloat(_tornadoRotateAngleID, -0.4f);
                _visualEffect.SetFloat(_stripSizeFactorID, 0.6f);
                _visualEffect.SetFloat(_particleRateID, 30.0f);
                _visualEffect.SetFloat(_particleRadiusID, 0.15f);
                _visualEffect.SetFloat(_particleVelocityID, 2.0f);
                _visualEffect.SetFloat(_particleSizeID, 0.005f);
                _visualEffect.SetFloat(_alphaFactorID, 1.0f);
                _visualEffect.SetFloat(_tipRadiusID, 0.14f);
                _visualEffect.SetFloat(_tipHeightID, 1.0f);
                _visualEffect.SetFloat(_tipLifetimeMinID, 0.1f);
                _visualEffect.SetFloat(_tipLifetimeMaxID, 0.3f);
                _visualEffect.SetVector2(_tipScaleFactorID, new Vector2(0.25f, 20.0f));
                _visualEffect.SetFloat(_tipAlphaID, 0.2f);
                _visualEffect.SetFloat(_endParticleSIzeID, 0.01f);
                _visualEffect.SetFloat(_endTornadoSpeedID, -4.0f);
                _visualEffect.SetFloat(_endTornadoVelocityID, -1.5f);
                //AuraとTrail
                int i = 0;
                // Only the first two trails are used at level 1, each with a 0.1 s trail time and
                // half width. All remaining trails are turned off.
                foreach (var aTr in _trails)
                {
                    if (i < 2)
                    {
                        aTr.time = 0.1f;
                        aTr.widthMultiplier = 0.5f;
                        aTr.enabled = true;
                    }
                    else
                    {
                        aTr.enabled = false;
                    }
                    i++;
                }
                // The two active trails sit 0.05 units to either side of the container's x axis.
                _trailTrList[0].localPosition = new Vector3(0.05f, 0, 0);
                _trailTrList[1].localPosition = new Vector3(-0.05f, 0, 0);
                _frictionAuraController.Hide();
                //Mesh
                SetTornadoPosAndScale(0.2f, 0.2f, 0.2f, 0.2f);
                SetTornadoShaderProperty(165.0f, 1.0f, 0.5f);
                _tornadoMR.enabled = true;
                SetCyclonePosAndScale(0.24f, 0.28f, 0.28f, 0.4f);
                _cycloneSPC.SetFloat(_alphaID, 0.25f);
                _cycloneMR.enabled = true;
                SetDistortionPosAndScale(0.24f, 0.4f, 0.4f, 0.4f);
                _distortionSPC.SetFloat(_noiseEdgeID, -0.08f);
                _distortionMR.enabled = true;
                //Light
                _pointLight.intensity = _initialLightIntensity * 0.5f;
                _lightIntensityCopy = _pointLight.intensity;
                break;
            case 2:
                //VisualEffect
                _visualEffect.SetFloat(_localRateID, 50.0f);
                _visualEffect.SetFloat(_worldRateID, 20.0f);
                _visualEffect.SetFloat(_tornadoPosZID, 0.45f);
                _visualEffect.SetFloat(_tornadoRadiusID, 0.35f);
                _visualEffect.SetFloat(_localVelocityID, 7.6f);
                _visualEffect.SetFloat(_tornadoLifetimeMaxID, 0.7f);
                _visualEffect.SetFloat(_tornadoRotateAngleID, -0.2f);
                _visualEffect.SetFloat(_stripSizeFactorID, 1.0f);
                _visualEffect.SetFloat(_particleRateID, 30.0f);
                _visualEffect.SetFloat(_particleRadiusID, 0.4f);
                _visualEffect.SetFloat(_particleVelocityID, 3.6f);
                _visualEffect.SetFloat(_particleSizeID, 0.01f);
                _visualEffect.SetFloat(_alphaFactorID, 1.0f);
                _visualEffect.SetFloat(_tipRadiusID, 0.35f);
                _visualEffect.SetFloat(_tipHeightID, 1.0f);
                _visualEffect.SetFloat(_tipLifetimeMinID, 0.1f);
                _visualEffect.SetFloat(_tipLifetimeMaxID, 0.4f);
                _visualEffect.SetVector2(_tipScaleFactorID, new Vector2(0.25f, 30.0f));
                _visualEffect.SetFloat(_tipAlphaID, 0.5f);
                _visualEffect.SetFloat(_endParticleSIzeID, 0.03f);
                _visualEffect.SetFloat(_endTornadoSpeedID, -6.0f);
                _visualEffect.SetFloat(_endTornadoVelocityID, -2.0f);
                //AuraとTrail
                foreach (var aTr in _trails)
                {
                    aTr.time = 0.1f;
                    aTr.widthMultiplier = 1.0f;
                    aTr.enabled = true;
                }
                // Pairs are offset ±0.1 on x; indexes 0/1 and 2/3 share offsets, and the two pairs
                // live under the counter-rotating containers.
                _trailTrList[0].localPosition = new Vector3(0.1f, 0, 0);
                _trailTrList[1].localPosition = new Vector3(-0.1f, 0, 0);
                _trailTrList[2].localPosition = new Vector3(0.1f, 0, 0);
                _trailTrList[3].localPosition = new Vector3(-0.1f, 0, 0);
                // The aura is configured for level 2 before being shown. Update then spins its
                // transform each frame.
                _frictionAuraController.SetTransform(2);
                _frictionAuraController.Show();
                //MeshRenderer
                SetTornadoPosAndScale(0.33f, 0.55f, 0.55f, 0.55f);
                SetTornadoShaderProperty(0.0f, 1.0f, 1.0f);
                _tornadoMR.enabled = true;
                SetCyclonePosAndScale(0.53f, 1.0f, 1.0f, 1.0f);
                _cycloneSPC.SetFloat(_alphaID, 1.0f);
                _cycloneMR.enabled = true;
                SetDistortionPosAndScale(0.53f, 1.1f, 1.1f, 1.1f);
                _distortionSPC.SetFloat(_noiseEdgeID, -0.05f);
                _distortionMR.enabled = true;
                //Light
                _pointLight.intensity = _initialLightIntensity;
                _lightIntensityCopy = _pointLight.intensity;
                break;
        }
    }
    public void SetSlowRate()
    {
        // Slows the graph's simulation and also passes the same rate and a flag into the graph for
        // any logic that reads them.
        _visualEffect.playRate = _slowRate;
        _visualEffect.SetFloat(_slowRateID, _slowRate);
        _visualEffect.SetBool(_isSlowMotionID, true);
    }
    /// <summary>
    /// Restores normal playback speed and clears the flag; the SlowRate property is left at its
    /// last value.
    /// </summary>
    public void SetNormalRate()
    {
        _visualEffect.playRate = 1.0f;
        _visualEffect.SetBool(_isSlowMotionID, false);
    }
    public void ResetAtBattlePhaseStart()
    {
        // Restores the light's baseline values and clears the fade flag, so the next SetSkillLv
        // starts from a clean state.
        _pointLight.intensity = _initialLightIntensity;
        _lightIntensityCopy = _initialLightIntensity;
        _pointLight.range = _initialLightRange;
        _canDecrease = false;
        foreach (var trail in _trails)
        {
            trail.enabled = false;
        }
        _pointLight.enabled = false;
        _visualEffect.enabled = false;
        //Mesh
        _tornadoMR.enabled = false;
        _cycloneMR.enabled = false;
        _distortionMR.enabled = false;
        // Zeroes distortion intensity directly, the counterpart of the change SetSkillLv starts.
        _distortionSPC.SetFloat(_intensityID, 0.0f);
        //AuraFriction
        _frictionTr.localRotation = quaternion.Euler(Vector3.zero);
    }
}
