/*
 * Drives a lightning-shot effect made of two VisualEffects, a rotating discharge mesh, a point
 * light and a friction aura through a sequence of phases. SetSkillLv first sets absolute per-level
 * values and enables the visuals. ChangeParamOnRising, ChangeParamOnSky and ChangeParamOnStrike
 * then pass start and target values to VFXParamChanger and ShaderPropertyChanger, and tween the
 * discharge transform in a coroutine. PlayOnCollision applies the collision values and sets
 * _canDecrease, which switches Update from spinning the discharge mesh to dimming the light.
 * ResetAtBattlePhaseStart stops the changers, restores level 0 and hides everything; OnEnable must
 * run first because it fetches the components that every other method uses.
 */
using UnityEngine;
using UnityEngine.VFX;

public class VFXLightningShot : MonoBehaviour
{
    /// <summary>
    /// Written to the playRate of both effects by SetSlowRate; for example, 0.5 runs them at half
    /// speed until SetNormalRate restores 1.
    /// </summary>
    [SerializeField] private float _slowRate = 0.5f;
    /// <summary>
    /// Target SubScaleFactor of the main effect at level 2 in ChangeParamOnStrike.
    /// </summary>
    [SerializeField] private float _subStrikeSize;
    
    //----------
    [Header("上昇時、上空時、落下時の設定")]
    [SerializeField] private float _subRisingSize = 150f;
    /// <summary>
    /// At level 2 in ChangeParamOnSky this one value is the target for both the core's BallSize and
    /// the main effect's ScaleFactor.
    /// </summary>
    [SerializeField] private float _skySize = 20f;
    [SerializeField] private float _subSkySize = 40f;
    /// <summary>
    /// Like _skySize, this is the shared BallSize and ScaleFactor target, here for level 2 in
    /// ChangeParamOnStrike.
    /// </summary>
    [SerializeField] private float _strikeSize = 10f;

    [Space]
    [SerializeField] private VisualEffect _vfxMain;
    [SerializeField] private VisualEffect _vfxCore;
    //----------
    [Header("放電エフェクトの設定")]
    [SerializeField] private float _dischargeRotationSpeed = 1f;

    /// <summary>
    /// Needs a MeshRenderer and a ShaderPropertyChanger on the same object. Every position write in
    /// this class forces local X and Y to 0 and sets only Z.
    /// </summary>
    [SerializeField] private Transform _dischargeTr;
    //----------
    [Header("ポイントライトの減衰目標値")]
    [SerializeField] private float _targetLightIntensity = 0.1f;
    [Header("ポイントライトの明滅設定値")]
    [SerializeField] private float _blinkFrequency = 6f; // 明滅周波数
    /// <summary>
    /// Amplitude of the sine added to the light, so the intensity swings ±0.02 around the damped
    /// value.
    /// </summary>
    [SerializeField] private float _blinkIntensity = 0.02f; // 明滅強度

    [SerializeField] private Light _pointLight;
    //----------
    [SerializeField] private FrictionAuraController _frictionAuraController;
    
    //----------
    private readonly int _useLightningFromSkyID = Shader.PropertyToID("UseLightningFromSky");
    private readonly int _LightningFromSkyAlphaID = Shader.PropertyToID("LightningFromSkyAlpha");
    private readonly int _intensityID = Shader.PropertyToID("Intensity");
    private readonly int _lifetimeMinID = Shader.PropertyToID("LifetimeMin");
    private readonly int _lifetimeMaxID = Shader.PropertyToID("LifetimeMax");
    private readonly int _scaleFactorID = Shader.PropertyToID("ScaleFactor");
    private readonly int _noiseAmplitudeID = Shader.PropertyToID("NoiseAmplitude");
    private readonly int _useSubLightningID = Shader.PropertyToID("UseSubLightning");
    private readonly int _subIntensityID = Shader.PropertyToID("SubIntensity");
    private readonly int _subLifetimeMinID = Shader.PropertyToID("SubLifetimeMin");
    private readonly int _subLifetimeMaxID = Shader.PropertyToID("SubLifetimeMax");
    private readonly int _subScaleFactorID = Shader.PropertyToID("SubScaleFactor");
    private readonly int _subNoiseAmplitudeID = Shader.PropertyToID("SubNoiseAmplitude");
    private readonly int _shaftNoiseAmpID = Shader.PropertyToID("ShaftNoiseAmp");
    private readonly int _ballSizeID = Shader.PropertyToID("BallSize");
    private readonly int _ballAlphaID = Shader.PropertyToID("BallAlpha");
    private readonly int _alphaOnCollisionID = Shader.PropertyToID("AlphaOnCollision");
    /// <summary>
    /// Used with the discharge ShaderPropertyChanger by ID; SetSkillLv addresses the same property
    /// by its string name instead.
    /// </summary>
    private readonly int _alphaID = Shader.PropertyToID("_Alpha");
    
    /// <summary>
    /// _vfxPCMain is taken from this GameObject, while _vfxPCCore is taken from the core effect's
    /// GameObject.
    /// </summary>
    private VFXParamChanger _vfxPCMain;
    private VFXParamChanger _vfxPCCore;

    private MeshRenderer _dischargeMR;
    private ShaderPropertyChanger _dischargeShaderPC;

    /// <summary>
    /// PlayOnCollision sets this to true; OnEnable and ResetAtBattlePhaseStart set it back to
    /// false. It selects which branch Update runs.
    /// </summary>
    private bool _canDecrease;
    
    /// <summary>
    /// Holds the running discharge tween so that a new SetDischargePosAndScale call can stop it
    /// before starting another.
    /// </summary>
    private Coroutine _dischargeCoroutine;

    /// <summary>
    /// Captured only on the first OnEnable, guarded by _hasInitialLight. A later enable therefore
    /// cannot capture an intensity that a level has already scaled down.
    /// </summary>
    private float _initialLightIntensity;
    /// <summary>
    /// Damped brightness without the blink. Decay continues from this value, so the sine offset is
    /// never fed back into SmoothDamp.
    /// </summary>
    private float _lightIntensityCopy;
    private bool _hasInitialLight;
    /// <summary>
    /// SmoothDamp's velocity state, carried between frames through the ref argument.
    /// </summary>
    private float _currentPLIntensityVelocity;

    /// <summary>
    /// Looks up the components and starts with every visual hidden; _vfxCore, _dischargeTr and
    /// _pointLight must be assigned in the inspector.
    /// </summary>
    private void OnEnable()
    {
        _vfxPCMain = GetComponent<VFXParamChanger>();
        _vfxPCCore = _vfxCore.gameObject.GetComponent<VFXParamChanger>();

        _vfxMain.enabled = false;
        _vfxCore.enabled = false;

        _dischargeMR = _dischargeTr.GetComponent<MeshRenderer>();
        _dischargeShaderPC = _dischargeTr.GetComponent<ShaderPropertyChanger>();
        _dischargeMR.enabled = false;
        
        _pointLight.enabled = false;
        _canDecrease = false;
        
        if (!_hasInitialLight)
        {
            _initialLightIntensity = _pointLight.intensity;
            _hasInitialLight = true;
        }
        _lightIntensityCopy = _initialLightIntensity;
    }

    /// <summary>
    /// Before a collision, and only while the main effect is enabled, this spins the discharge mesh
    /// about its local Z axis at _dischargeRotationSpeed degrees per second. After a collision it
    /// only dims the light.
    /// </summary>
    private void Update()
    {
        if (_canDecrease)
        {
            // Uses a 5-second smooth time with no speed cap.
            DecreaseIntensity(5f, Mathf.Infinity);
        }
        else
        {
            if (_vfxMain.enabled)
            {
                _dischargeTr.Rotate(Vector3.forward * _dischargeRotationSpeed * Time.deltaTime);
            }
        }
    }
    
    /// <summary>
    /// Collision values are applied with no delay and tweened over 3 seconds.
    /// </summary>
    public void PlayOnCollision(int playerLv)
    {
        _canDecrease = true;
        ChangeParamOnCollision(0f, 3f, playerLv);
    }

    public void HideDischarge()
    {
        _dischargeMR.enabled = false;
    }
    
    // 放電エフェクトのZ位置と大きさを変える
    private void SetDischargePosAndScale(float delaySeconds, float posZ, Vector3 scale, float duration)
    {
        // 既にコルーチンが実行中であれば停止する
        if (_dischargeCoroutine != null)
        {
            // Stopping the old tween prevents two coroutines from writing the transform at once.
            StopCoroutine(_dischargeCoroutine);
            _dischargeCoroutine = null;
        }
        
        // delaySecondsとdurationが0の場合はコルーチンを使わずにすぐに値を変更する
        if (delaySeconds == 0f && duration == 0f)
        {
            // Only the case where both delay and duration are 0 is applied at once. A zero delay
            // with a positive duration still goes through the coroutine.
            _dischargeTr.localPosition = new Vector3(0f, 0f, posZ);
            _dischargeTr.localScale = scale;
            return;
        }
        
        _dischargeCoroutine = StartCoroutine(SetDischargeCoroutine(delaySeconds, posZ, scale, duration));
    }
    
    // SetDischargePosAndScaleで呼び出すコルーチン
    private System.Collections.IEnumerator SetDischargeCoroutine(float delaySeconds, float posZ, Vector3 scale, float duration)
    {
        // 指定秒数経過するまで待機
        if (delaySeconds > 0f)
        {
            // Skipped entirely when the delay is 0, so the tween starts on the same frame.
            yield return new WaitForSeconds(delaySeconds);
        }
        
        float elapsedTime = 0f;
        // Start values are read after the delay, so the tween begins from wherever the transform
        // is at that moment.
        float startPosZ = _dischargeTr.localPosition.z;
        Vector3 startScale = _dischargeTr.localScale;

        // posZの変更が始まってからdurationが経過するまでループする
        while (elapsedTime < duration)
        {
            // 経過時間が0になってからdurationだけ時間が経過した際に1が代入されるように調整する
            var t = Mathf.Clamp01(elapsedTime / duration);
            
            // 始まりとなるposZ成分と目標となるposZ成分が異なる場合は線形補間を利用して位置を変更する
            if (startPosZ != posZ)
            {
                var newPosZ = Mathf.Lerp(startPosZ, posZ, t);
                _dischargeTr.localPosition = new Vector3(0f, 0f, newPosZ);
            }

            // 始まりとなるスケールと目標となるスケールが異なる場合は線形補完を利用して大きさを変更する
            if (startScale != scale)
            {
                var newScale = Vector3.Lerp(startScale, scale, t);
                _dischargeTr.localScale = newScale;
            }
            
            // 前フレームからの経過時間をelapsedTimeに加える
            elapsedTime += Time.deltaTime;
            
            // 次のフレームまで待つ
            yield return null;
        }

        // The loop exits with t still below 1, so this final write lands exactly on the target.
        _dischargeTr.localPosition = new Vector3(0f, 0f, posZ);
        _dischargeTr.localScale = scale;

        // Clearing the handle tells the next SetDischargePosAndScale call that nothing needs
        // stopping.
        _dischargeCoroutine = null;
    }

    private void DecreaseIntensity(float smoothTime, float maxSpeed)
    {
        // 現在の明るさをSmoothDampで目標明るさへ滑らかに近づける
        float newIntensity = _lightIntensityCopy;
        // Each call moves the stored copy closer to _targetLightIntensity, so the light keeps
        // approaching it every frame that _canDecrease is true.
        newIntensity = Mathf.SmoothDamp(
            newIntensity,
            _targetLightIntensity,
            ref _currentPLIntensityVelocity,
            smoothTime,
            maxSpeed
        );
        
        // 明滅は減衰後の明るさを維持したまま付加する
        float blink = Mathf.Sin(2f * Mathf.PI * Time.time * _blinkFrequency) * _blinkIntensity;
        _pointLight.intensity = newIntensity + blink;
        // Only the unblinked value is stored. Storing intensity plus blink would make the sine
        // drift the base value over time.
        _lightIntensityCopy = newIntensity;
    }

    // スキルLvによって演出を変える
    public void SetSkillLv(int playerLv)
    {
        // Sets absolute starting values for levels 0, 1 and 2. Any other level only enables the
        // visuals and sets the flags shown before the switch. Light intensity is 0.25×, 0.5× or 1×
        // the captured initial value; an initial 4 gives 1, 2 or 4.
        _vfxMain.enabled = true;
        _vfxCore.enabled = true;

        _pointLight.enabled = true;
        
        // Reset to 1 here because ChangeParamOnCollision sets it to 0.
        _vfxCore.SetFloat(_alphaOnCollisionID, 1f);

        _vfxMain.SetBool(_useLightningFromSkyID, true);

        switch (playerLv)
        {
            case 0:
                _vfxMain.SetFloat(_LightningFromSkyAlphaID, 0f);
                _vfxMain.SetFloat(_intensityID, 0f);
                _vfxMain.SetFloat(_lifetimeMinID, 0.01f);
                _vfxMain.SetFloat(_lifetimeMaxID, 0.05f);
                _vfxMain.SetFloat(_scaleFactorID, 0f);
                _vfxMain.SetFloat(_noiseAmplitudeID, 0.05f);
                _vfxMain.SetBool(_useSubLightningID, false);
                
                _vfxCore.SetFloat(_intensityID, 0.8f);
                _vfxCore.SetFloat(_noiseAmplitudeID, 0.015f);
                _vfxCore.SetFloat(_shaftNoiseAmpID, 0.15f);
                _vfxCore.SetFloat(_ballSizeID, 1f);
                _vfxCore.SetFloat(_ballAlphaID, 0.3f);
                
                _frictionAuraController.SetTransform(1);
                _frictionAuraController.Hide();
                
                // Level 0 hides the discharge mesh. Levels 1 and 2 snap it into place through the
                // zero-delay, zero-duration path and then show it.
                _dischargeMR.enabled = false;
                
                _pointLight.intensity = _initialLightIntensity * 0.25f;
                // Keeping the copy in step means any later decay starts from this level's
                // brightness.
                _lightIntensityCopy = _pointLight.intensity;

                break;
            case 1:
                _vfxMain.SetFloat(_LightningFromSkyAlphaID, 0f);
                _vfxMain.SetFloat(_intensityID, 0.8f);
                _vfxMain.SetFloat(_lifetimeMinID, 0.05f);
                _vfxMain.SetFloat(_lifetimeMaxID, 0.2f);
                _vfxMain.SetFloat(_scaleFactorID, 2.5f);
                _vfxMain.SetFloat(_noiseAmplitudeID, 0.12f);
                _vfxMain.SetBool(_useSubLightningID, true);
                _vfxMain.SetFloat(_subIntensityID, 0.2f);
                _vfxMain.SetFloat(_subLifetimeMinID, 0.1f);
                _vfxMain.SetFloat(_subLifetimeMaxID, 0.2f);
                _vfxMain.SetFloat(_subScaleFactorID, 0f);
                _vfxMain.SetFloat(_subNoiseAmplitudeID, 0.01f);
                
                _vfxCore.SetFloat(_intensityID, 0.8f);
                _vfxCore.SetFloat(_noiseAmplitudeID, 0.015f);
                _vfxCore.SetFloat(_shaftNoiseAmpID, 0.12f);
                _vfxCore.SetFloat(_ballSizeID, 4f);
                _vfxCore.SetFloat(_ballAlphaID, 0.3f);
                
                _frictionAuraController.SetTransform(1);
                _frictionAuraController.Hide();
                
                // Snaps the mesh to Z 0.21 at scale 0.4.
                SetDischargePosAndScale(0f, 0.21f, new Vector3(0.4f, 0.4f, 0.4f), 0f);
                _dischargeShaderPC.ChangeFloat("_Alpha", 0f, 1f, 1f, 0f);
                _dischargeMR.enabled = true;
                
                _pointLight.intensity = _initialLightIntensity * 0.5f;
                _lightIntensityCopy = _pointLight.intensity;
                
                break;
            case 2:
                _vfxMain.SetFloat(_LightningFromSkyAlphaID, 1f);
                _vfxMain.SetFloat(_intensityID, 1f);
                _vfxMain.SetFloat(_lifetimeMinID, 0.2f);
                _vfxMain.SetFloat(_lifetimeMaxID, 0.8f);
                _vfxMain.SetFloat(_scaleFactorID, 4f);
                _vfxMain.SetFloat(_noiseAmplitudeID, 0.2f);
                _vfxMain.SetBool(_useSubLightningID, true);
                _vfxMain.SetFloat(_subIntensityID, 1f);
                _vfxMain.SetFloat(_subLifetimeMinID, 0.2f);
                _vfxMain.SetFloat(_subLifetimeMaxID, 0.8f);
                _vfxMain.SetFloat(_subScaleFactorID, 80f);
                _vfxMain.SetFloat(_subNoiseAmplitudeID, 0.05f);
                
                _vfxCore.SetFloat(_intensityID, 1f);
                _vfxCore.SetFloat(_noiseAmplitudeID, 0.015f);
                _vfxCore.SetFloat(_shaftNoiseAmpID, 0.03f);
                _vfxCore.SetFloat(_ballSizeID, 5f);
                _vfxCore.SetFloat(_ballAlphaID, 0.3f);
                
                _frictionAuraController.SetTransform(1);
                _frictionAuraController.Hide();
                
                // Level 2 uses a larger discharge: Z 0.4 at unit scale.
                SetDischargePosAndScale(0f, 0.4f, new Vector3(1f, 1f, 1f), 0f);
                _dischargeShaderPC.ChangeFloat("_Alpha", 0f, 1f, 1f, 0f);
                _dischargeMR.enabled = true;
                
                _pointLight.intensity = _initialLightIntensity;
                _lightIntensityCopy = _pointLight.intensity;
                
                break;
        }
    }

    /// <summary>
    /// Flattens the discharge mesh by scaling only its Z scale: ×0.1 at level 0, ×0.5 at level 1
    /// and 0 at level 2 (for example 0.4 becomes 0.2 at level 1). Position and X/Y stay unchanged.
    /// The tween always lasts 1 second with no delay, whatever delaySeconds and duration are. Other
    /// levels throw before anything is changed.
    /// </summary>
    public void ChangeParamOnRising(float delaySeconds, float duration, int playerLv, int curveIndex = -1)
    {
        float x = _dischargeTr.localScale.x;
        float y = _dischargeTr.localScale.y;
        float z;
        switch (playerLv)
        {
            case 0:
                z = _dischargeTr.localScale.z * 0.1f;
                break;
            case 1:
                z = _dischargeTr.localScale.z * 0.5f;
                break;
            case 2:
                z = 0f;
                break;
            default:
                throw new System.ArgumentOutOfRangeException();
        }
        float posZ = _dischargeTr.localPosition.z;
        
        SetDischargePosAndScale(0f, posZ, new Vector3(x, y, z), 1f);

        switch (playerLv)
        {
            case 0:
                break;
            case 1:
                // Level 1 tweens the discharge alpha from its current value toward 0. Level 2
                // leaves the mesh alone and grows the sub-lightning instead.
                float oldMeshAlpha = _dischargeShaderPC.GetFloat(_alphaID);
                _dischargeShaderPC.ChangeFloat(_alphaID, delaySeconds, oldMeshAlpha, 0f, 0.8f, curveIndex);
                break;
            case 2:
                float oldPartialScaleFactor = _vfxPCMain.GetFloat(_subScaleFactorID);
                float newPartialScaleFactor = _subRisingSize;
                _vfxPCMain.ChangeParam(_subScaleFactorID, delaySeconds, oldPartialScaleFactor, newPartialScaleFactor, duration, curveIndex);
                break;
        }
    }

    /// <summary>
    /// Level 1 has no case here, so it is left unchanged in this phase. Level 0 changes only the
    /// core's noise; level 2 enlarges the core ball and the main bolts and fades the discharge
    /// mesh.
    /// </summary>
    public void ChangeParamOnSky(float delaySeconds, float duration, int playerLv, int curveIndex = -1)
    {
        switch (playerLv)
        {
            case 0:
            {
                float newNoiseAmplitude = 0.15f;
                // Target value for ShaftNoiseAmp on the core.
                float newShoftNoiseAmp = 0.015f;
                
                float oldNoiseAmplitude = _vfxPCCore.GetFloat(_noiseAmplitudeID);
                _vfxPCCore.ChangeParam(_noiseAmplitudeID, delaySeconds, oldNoiseAmplitude, newNoiseAmplitude, duration, curveIndex);
                float oldShaftNoiseAmp= _vfxPCCore.GetFloat(_shaftNoiseAmpID);
                _vfxPCCore.ChangeParam(_shaftNoiseAmpID, delaySeconds, oldShaftNoiseAmp, newShoftNoiseAmp, duration, curveIndex);
                    
                break;
            }
            case 2:
            {
                float newMainBallSize = _skySize;
                float newMainScaleFactor = _skySize;
                float newPartialScaleFactor = _subSkySize;

                float oldMainBallSize = _vfxPCCore.GetFloat(_ballSizeID);
                _vfxPCCore.ChangeParam(_ballSizeID, delaySeconds, oldMainBallSize, newMainBallSize, duration, curveIndex);
                float oldMainScaleFactor= _vfxPCMain.GetFloat(_scaleFactorID);
                _vfxPCMain.ChangeParam(_scaleFactorID, delaySeconds, oldMainScaleFactor, newMainScaleFactor, duration, curveIndex);
                float oldPartialScaleFactor = _vfxPCMain.GetFloat(_subScaleFactorID);
                _vfxPCMain.ChangeParam(_subScaleFactorID, delaySeconds, oldPartialScaleFactor, newPartialScaleFactor, duration, curveIndex);

                float oldMeshAlpha = _dischargeShaderPC.GetFloat(_alphaID);
                _dischargeShaderPC.ChangeFloat(_alphaID, delaySeconds, oldMeshAlpha, 0, duration, curveIndex);
                break;
            }
        }
    }

    /// <summary>
    /// Level 0 does nothing here. Level 1 moves the discharge to Z 0.3 and squashes its Z scale to
    /// 0.1 over duration with no delay, while its alpha fade does honour delaySeconds. Level 2
    /// shrinks the sizes toward the strike values and shows the friction aura.
    /// </summary>
    public void ChangeParamOnStrike(float delaySeconds, float duration, int playerLv, int curveIndex = -1)
    {
        switch (playerLv)
        {
            case 0:
                break;
            case 1:
            {
                Vector3 newDischargeScale = new Vector3(0.4f, 0.4f, 0.1f);

                // Starts from whatever position and scale the rising phase left behind.
                SetDischargePosAndScale(0f, 0.3f, newDischargeScale, duration);
                
                float oldMeshAlpha = _dischargeShaderPC.GetFloat(_alphaID);
                _dischargeShaderPC.ChangeFloat(_alphaID, delaySeconds, oldMeshAlpha, 0.05f, duration, curveIndex);

                break;
            }
            case 2:
            {
                float newMainBallSize = _strikeSize;
                float newMainScaleFactor = _strikeSize;
                float newPartialScaleFactor = _subStrikeSize;
                
                float oldMainBallSize = _vfxPCCore.GetFloat(_ballSizeID);
                _vfxPCCore.ChangeParam(_ballSizeID, delaySeconds, oldMainBallSize, newMainBallSize, duration, curveIndex);
                float oldMainScaleFactor= _vfxPCMain.GetFloat(_scaleFactorID);
                _vfxPCMain.ChangeParam(_scaleFactorID, delaySeconds, oldMainScaleFactor, newMainScaleFactor, duration, curveIndex);
                float oldPartialScaleFactor = _vfxPCMain.GetFloat(_subScaleFactorID);
                _vfxPCMain.ChangeParam(_subScaleFactorID, delaySeconds, oldPartialScaleFactor, newPartialScaleFactor, duration, curveIndex);
                
                // Shown at once, even when the size tweens are delayed.
                _frictionAuraController.Show();
                break;
            }
        }
    }

    /// <summary>
    /// LightningFromSkyAlpha, ShaftNoiseAmp, BallSize and AlphaOnCollision are set at once. The
    /// main bolt values are tweened over duration, and the sub-lightning values are applied with
    /// zero delay and zero duration. Level 1, for example, targets intensity 0.8, scale 5, noise
    /// 0.05 and sub noise 0.08.
    /// </summary>
    private void ChangeParamOnCollision(float delaySeconds, float duration, int playerLv, int curveIndex = -1)
    {
        _vfxMain.SetFloat(_LightningFromSkyAlphaID, 0f);

        float newShaftNoiseAmp;
        // An unknown level throws here, after LightningFromSkyAlpha has already been cleared and
        // PlayOnCollision has already set _canDecrease.
        switch (playerLv)
        {
            case 0:
                newShaftNoiseAmp = 0.015f;
                break;
            case 1:
                newShaftNoiseAmp = 0.02f;
                break;
            case 2:
                newShaftNoiseAmp = 0.03f;
                break;
            default:
                throw new System.ArgumentOutOfRangeException();
        }
        _vfxCore.SetFloat(_shaftNoiseAmpID, newShaftNoiseAmp);
        _vfxCore.SetFloat(_ballSizeID, 1f);
        _vfxCore.SetFloat(_alphaOnCollisionID, 0f);
            
        float newIntensity;
        switch (playerLv)
        {
            case 0:
                newIntensity = 0.5f;
                break;
            case 1:
                newIntensity = 0.8f;
                break;
            case 2:
                newIntensity = 1f;
                break;
            default:
                throw new System.ArgumentOutOfRangeException();
        }
        // Lifetimes are the same at every level; only intensity, scale and noise depend on the
        // level.
        float newLifeTimeMin = 0.1f;
        float newLifeTimeMax = 0.2f;
        float newScaleFactor;
        float newNoiseAmplitude;

        switch (playerLv)
        {
            case 0:
                newScaleFactor = 3.0f;
                break;
            case 1:
                newScaleFactor = 5f;
                break;
            case 2:
                newScaleFactor = 6.0f;
                break;
            default:
                throw new System.ArgumentOutOfRangeException();
        }

        switch (playerLv)
        {
            case 0:
                newNoiseAmplitude = 0.03f;
                break;
            case 1:
                newNoiseAmplitude = 0.05f;
                break;
            case 2:
                newNoiseAmplitude = 0.06f;
                break;
            default:
                throw new System.ArgumentOutOfRangeException();
        }

        float oldIntensity = _vfxPCMain.GetFloat(_intensityID);
        _vfxPCMain.ChangeParam(_intensityID, delaySeconds, oldIntensity, newIntensity, duration, curveIndex);
        float oldLifeTimeMin = _vfxPCMain.GetFloat(_lifetimeMinID);
        _vfxPCMain.ChangeParam(_lifetimeMinID, delaySeconds, oldLifeTimeMin, newLifeTimeMin, duration, curveIndex);
        float oldLifeTimeMax = _vfxPCMain.GetFloat(_lifetimeMaxID);
        _vfxPCMain.ChangeParam(_lifetimeMaxID, delaySeconds, oldLifeTimeMax,  newLifeTimeMax, duration, curveIndex);
        float oldScaleFactor = _vfxPCMain.GetFloat(_scaleFactorID);
        _vfxPCMain.ChangeParam(_scaleFactorID, delaySeconds, oldScaleFactor, newScaleFactor, duration, curveIndex);
        float oldNoiseAmplitude = _vfxPCMain.GetFloat(_noiseAmplitudeID);
        _vfxPCMain.ChangeParam(_noiseAmplitudeID, delaySeconds, oldNoiseAmplitude, newNoiseAmplitude, duration, curveIndex);
            
        _vfxMain.SetBool(_useSubLightningID, true);
        float newSubIntensity = 1f;
        float newSubLifeTimeMin = 0.1f;
        float newSubLifeTimeMax = 0.2f;
        float newSubScaleFactor = 0.1f;

        float newSubNoiseAmplitude;
            
        switch (playerLv)
        {
            case 0:
                newSubNoiseAmplitude = 0.05f;
                break;
            case 1:
                newSubNoiseAmplitude = 0.08f;
                break;
            case 2:
                newSubNoiseAmplitude = 0.1f;
                break;
            default:
                throw new System.ArgumentOutOfRangeException();
        }
            
        float oldSubIntensity = _vfxPCMain.GetFloat(_subIntensityID);
        // Zero delay and zero duration, so the sub-lightning takes its collision values
        // immediately rather than over the 3 seconds used for the main values.
        _vfxPCMain.ChangeParam(_subIntensityID, 0f, oldSubIntensity, newSubIntensity, 0f, curveIndex);
        float oldSubLifeTimeMin = _vfxPCMain.GetFloat(_subLifetimeMinID);
        _vfxPCMain.ChangeParam(_subLifetimeMinID, 0f, oldSubLifeTimeMin, newSubLifeTimeMin, 0f, curveIndex);
        float oldSubLifeTimeMax = _vfxPCMain.GetFloat(_subLifetimeMaxID);
        _vfxPCMain.ChangeParam(_subLifetimeMaxID, 0f, oldSubLifeTimeMax, newSubLifeTimeMax, 0f, curveIndex);
        float oldSubScaleFactor = _vfxPCMain.GetFloat(_subScaleFactorID);
        _vfxPCMain.ChangeParam(_subScaleFactorID, 0f, oldSubScaleFactor, newSubScaleFactor, 0f, curveIndex);
        float oldSubNoiseAmplitude = _vfxPCMain.GetFloat(_subNoiseAmplitudeID);
        _vfxPCMain.ChangeParam(_subNoiseAmplitudeID, 0f, oldSubNoiseAmplitude, newSubNoiseAmplitude, 0f, curveIndex);
    }

    public void SetSlowRate()
    {
        // Both effects share one rate so that they stay in sync.
        _vfxMain.playRate = _slowRate;
        _vfxCore.playRate = _slowRate;
    }

    public void SetNormalRate()
    {
        _vfxMain.playRate = 1f;
        _vfxCore.playRate = 1f;
    }
    
    // 処理リセット用
    public void ResetAtBattlePhaseStart()
    {
        // ポイントライトの明るさを初期値に戻す
        _pointLight.intensity = _initialLightIntensity;
        // The copy is reset together with the light so that a later decay does not start from a
        // stale value.
        _lightIntensityCopy = _initialLightIntensity;
        _canDecrease = false;
        
        // VFXParamChangerの処理をすべて停止
        _vfxPCMain.ClearAllCoroutines();
        // Stopped before SetSkillLv(0) so that a running tween cannot overwrite the level-0 values
        // afterwards.
        _vfxPCCore.ClearAllCoroutines();
        
        // 各パラメータをLv0の値にセット
        SetSkillLv(0);
        
        // SetSkillLv enables both effects and the light, so they are switched off again here. The
        // light keeps the 0.25× intensity that level 0 assigned, not the initial value set just
        // above.
        _vfxMain.enabled = false;
        _vfxCore.enabled = false;

        _dischargeMR.enabled = false;
        
        _pointLight.enabled = false;
    }
}
