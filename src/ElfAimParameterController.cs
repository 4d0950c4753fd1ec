/*
 * Poses a Live2D elf model for aiming. Start looks up the body, head and arm parameters and three
 * groups of parts (aim, release and success) by ID, then hides the aim object. Callers feed in
 * state: SetParamsValue turns the mouse position into body and head angles, and SetIsAim and
 * SetIsSuccess choose the pose. Each LateUpdate, while the object is active, writes the cached
 * angles and makes one group visible by opacity. Success wins over aim, and the release pose shows
 * when neither flag is set; clearing aim also starts a coroutine that animates the release-arm
 * parameter.
 */
using Live2D.Cubism.Core;
using System.Collections;
using UnityEngine;

/// <summary>
/// エルフのLive2Dモデル パラメータ設定用クラス
/// 呼び出し元：(エルフCS)Set～Param
/// 呼び出し先：各パーツ・パラメータ
/// </summary>
public class ElfAimParameterController : MonoBehaviour {
    [Space]
    [SerializeField] private CubismModel _model;
    [SerializeField] private GameObject _elfAimObj;
    
    [SerializeField] private float _releaseAnimDuration = 0.5f;
    [SerializeField] [Range(0, 1)] private float _releaseAnimIntensity = 1.0f;
    [SerializeField] private AnimationCurve _releaseCurve;

    // Parameters
    private CubismParameter _paramBodyX;
    private CubismParameter _paramBodyY;
    private CubismParameter _paramHeadX;
    private CubismParameter _paramHeadY;
    private CubismParameter _paramLeftArmAngle;
    private CubismParameter _paramReleaseRightArm;

    /// <summary>
    /// Cached values written by SetParamsValue and the release coroutine; they reach the model only
    /// in LateUpdate.
    /// </summary>
    private float _bodyX;
    private float _bodyY;
    private float _headX;
    private float _headY;
    private float _releaseRightArm;
    
    // Parts
    private CubismPart _partRightArm;
    private CubismPart _partRightDeltoid;
    private CubismPart _partRightCape;
    private CubismPart _partBowStringPull;
    private CubismPart _partArrow;

    private CubismPart _partReleaseArm;
    private CubismPart _partReleaseUpperArm;
    private CubismPart _partBowStringStraight;

    private CubismPart _partSuccessArm;
    private CubismPart _partSuccessCape;
    private CubismPart _partSuccessBowString;
    
    /// <summary>
    /// Pose selectors read in LateUpdate: success outranks aim, and neither set means release.
    /// </summary>
    private bool _isAim;
    private bool _isSuccess;
    
    private Coroutine _releaseCoroutine;
    
    private void Start () {
        _paramBodyX = _model.Parameters.FindById("ParamBodyAngleX");
        _paramBodyY = _model.Parameters.FindById("ParamBodyAngleY");
        _paramHeadX = _model.Parameters.FindById("ParamHeadX");
        _paramHeadY = _model.Parameters.FindById("ParamHeadY");
        _paramLeftArmAngle = _model.Parameters.FindById("ParamLeftArmAngleY");
        _paramReleaseRightArm = _model.Parameters.FindById("ParamRelease");
        
        _partRightArm = _model.Parts.FindById("RightArm");
        _partRightDeltoid = _model.Parts.FindById("PartRightDeltoid");
        _partRightCape = _model.Parts.FindById("PartRightCape");
        _partBowStringPull = _model.Parts.FindById("PartBowStringPull");
        _partArrow = _model.Parts.FindById("ArrowPart");
        
        _partReleaseArm = _model.Parts.FindById("RightArmRelease");
        _partReleaseUpperArm = _model.Parts.FindById("PartReleaseUpperArm");
        _partBowStringStraight = _model.Parts.FindById("PartBowStringStraight");
            
        _partSuccessArm = _model.Parts.FindById("RightArmSuccess");
        _partSuccessCape = _model.Parts.FindById("PartSuccessRightCape");
        _partSuccessBowString = _model.Parts.FindById("PartBowStringStraightSuccess");

        // Starts hidden until SetObjectActive(true); LateUpdate does nothing while the object is
        // inactive.
        _elfAimObj.SetActive(false);
    }
    
    private void LateUpdate () {
        if(!_elfAimObj.activeInHierarchy) return;
        
        _paramBodyX.Value = _bodyX;
        _paramBodyY.Value = _bodyY;
        _paramHeadX.Value = _headX;
        _paramHeadY.Value = _headY;

        if(_isSuccess) {
            // Set to 1 on success, and only ResetAtBattlePhaseStart sets it back to 0.
            _paramLeftArmAngle.Value = 1;
            SetSuccessParts();
        }
        else if(_isAim) {
            SetAimParts();
		}
        else {
            SetReleaseParts();
            // The release-arm parameter is written only in the release pose, so the coroutine's
            // values have no effect while aim or success is showing.
            _paramReleaseRightArm.Value = _releaseRightArm;
        }
    }

    public void SetObjectActive (bool value) {
        _elfAimObj.SetActive(value);
    }

    public void SetParamsValue () {
        Vector2 mousePos = Input.mousePosition;
        
        float centerX = Screen.width * 0.5f;
        // The horizontal range is scaled by screen height, not width: on 1920x1080 the centre is
        // 960 and the half range 270, so x from 690 to 1230 maps to 0..1, and InverseLerp clamps
        // anything outside.
        float halfRangeX = Screen.height * 0.25f;
        float minX = centerX - halfRangeX;
        float maxX = centerX + halfRangeX;
        float normalizedX = Mathf.InverseLerp(minX, maxX, mousePos.x);
        
        float minY = Screen.height * 0.1f;
        float maxY = Screen.height * 0.5f;
        // Vertical range is 10%..50% of the height, measured from the bottom
        // (Input.mousePosition's origin); on 1080 that is y 108..540.
        float normalizedYFlip = Mathf.InverseLerp(minY, maxY, mousePos.y);
        
        // Example: normalizedX 0.75 gives bodyX 5 and headX -0.5; normalizedYFlip 0.25 gives bodyY
        // 5 and headY 0.5, because the negation flips the mapped -5 and -0.5.
        _bodyX = Map01(normalizedX, -10f, 10f);
        _bodyY = -Map01(normalizedYFlip, -10f, 10f);
        _headX = -Map01(normalizedX, -1f, 1f);
        _headY = -Map01(normalizedYFlip, -1f, 1f);
    }
    
    private float Map01 (float value, float min, float max) {
        return min + (max - min) * value;
    }
    
    public void SetIsAim (bool value) {
        _isAim = value;
        // Only clearing aim starts the release animation; setting aim again does not stop a
        // running one.
        if(!value) SetReleaseRightArmValue();
    }
    
    public void SetIsSuccess (bool value) {
        _isSuccess = value;
    }
    
    private void SetAimParts () {
        _partRightArm.Opacity = 1;
        _partRightDeltoid.Opacity = 1;
        _partBowStringPull.Opacity = 1;
        _partArrow.Opacity = 1;
        _partRightCape.Opacity = 1;
        
        _partReleaseArm.Opacity = 0;
        _partReleaseUpperArm.Opacity = 0;
        _partBowStringStraight.Opacity = 0;
            
        _partSuccessArm.Opacity = 0;
        _partSuccessCape.Opacity = 0;
        _partSuccessBowString.Opacity = 0;
	}
    
    private void SetReleaseParts () {
        _partReleaseArm.Opacity = 1;
        _partReleaseUpperArm.Opacity = 1;
        _partBowStringStraight.Opacity = 1;
        _partRightCape.Opacity = 1;
        
        _partRightArm.Opacity = 0;
        _partRightDeltoid.Opacity = 0;
        _partBowStringPull.Opacity = 0;
        _partArrow.Opacity = 0;
            
        _partSuccessArm.Opacity = 0;
        _partSuccessCape.Opacity = 0;
        _partSuccessBowString.Opacity = 0;
	}
    
    private void SetSuccessParts () {
        _partSuccessArm.Opacity = 1;
        _partSuccessCape.Opacity = 1;
        _partSuccessBowString.Opacity = 1;
        
        _partRightArm.Opacity = 0;
        _partRightDeltoid.Opacity = 0;
        _partRightCape.Opacity = 0;
        _partBowStringPull.Opacity = 0;
        _partArrow.Opacity = 0;
        
        _partReleaseArm.Opacity = 0;
        _partReleaseUpperArm.Opacity = 0;
        _partBowStringStraight.Opacity = 0;
	}

    private void SetReleaseRightArmValue () {
        // Restarts cleanly by stopping any previous run, so only one coroutine writes
        // _releaseRightArm.
        if(_releaseCoroutine != null) {
            StopCoroutine(_releaseCoroutine);
		}
        
        _releaseCoroutine = StartCoroutine(SetReleaseRightArmValueCoroutine(_releaseAnimDuration));
    }
    
    private IEnumerator SetReleaseRightArmValueCoroutine (float duration) {
        var elapsed = 0f;
        var curve = _releaseCurve;

        while(elapsed < duration) {
            // Time is advanced before t is computed, so the first frame already has t above 0 and
            // the last pass of the loop reaches t = 1.
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / duration);

            // The curve is optional; without one t stays linear. Example: duration 0.5, intensity
            // 1, elapsed 0.25 with no curve gives 0.5.
            if(curve != null) t = curve.Evaluate(t);

            float value = Mathf.Lerp(0f, 1f, t);
            _releaseRightArm = value * _releaseAnimIntensity;

            yield return null;
        }
        
        // After the ramp the value snaps to 0, so the arm rises to _releaseAnimIntensity and then
        // drops back at once.
        _releaseRightArm = 0;
        _releaseCoroutine = null;
    }
    
    public void ResetAtBattlePhaseStart () {
        _elfAimObj.SetActive(false);
        
        _isAim = true;
        _isSuccess = false;
        
        // Written directly because LateUpdate skips its writes while the aim object is hidden.
        _paramLeftArmAngle.Value = 0f;
        _paramReleaseRightArm.Value = 0f;
        if(_releaseCoroutine != null) StopCoroutine(_releaseCoroutine);
        _releaseCoroutine = null;
	}
}
