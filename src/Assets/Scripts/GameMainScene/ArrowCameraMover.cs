using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Splines;
using Random = UnityEngine.Random;

public class ArrowCameraMover : MonoBehaviour
{
    enum RelativeSide
    {
        Left,
        Right
    }
    
    
    [Header("延長線上の設定")]
    [SerializeField] private float _extensionRateFirst = 0.2f;
    [SerializeField] private float _extensionRateSecond;
    [SerializeField] private float _extensionRateForLightningFall = 0.3f;
    [SerializeField] private float _extensionSmoothTime = 1f;
    [SerializeField] private float _extensionSmoothTimeCollidedWithMountain = 0.5f;
    [SerializeField] private float _extenstionMaxSpeed = Mathf.Infinity;
    [SerializeField]
    private AnimationCurve _extensionTargetChangingCurve = new AnimationCurve(
        new Keyframe(0, 0, 0, 2), // 最初は緩やか
        new Keyframe(1, 1, 0, 0) // 最後も緩やか
    );
    
    
    
    [Header("矢が動いている最中のカメラの設定")]
    [SerializeField] private float _flightOffsetUp = 0.5f;
    [SerializeField] private float _flightOffsetBack = 0.5f;
    [SerializeField] private float _cameraToEnemyLimit = 4f;
    
    
    
    [Header("山に設置した森を表示をさせる距離")]
    [SerializeField] private float _showForestDistance = 8f;
    
    
    
    [Header("壁抜け対策で当たり判定があったときカメラを動かすsmooth time")]
    [SerializeField] private float _toSafePosSmoothTime=0.1f;
    
    
    [Space]
    [SerializeField] private Transform _arrowTr;
    [SerializeField] private PlayerLevelManager _playerLevelManager;
    [SerializeField] private TimeManager _timeManager;
    [SerializeField] private DrawBowController _drawBowController;
    [SerializeField] private Transform _enemyTr;
    [SerializeField] private SplineContainer _splineContainer;
    [SerializeField] private PerlinNoiseShaker _perlinNoiseShaker;
    [SerializeField] private PolygonalFrustum _polygonalFrustum;
    
    [Header("雷スキルの動きで使う設定")]
    [SerializeField] private float _angleThresholdOnSlowMotionStartForLightning = 5f;
    [SerializeField] private AnimationCurve _targetChangeCurveOnSlowMotionForLightning=new AnimationCurve();
    [SerializeField] private float _targetChangeDurationOnSlowMotionForLightning = 6f;
    
    [SerializeField] private AnimationCurve _angleTargetChangeCurveOnSlowMotionForLightning=new AnimationCurve();
    [SerializeField] private float _angleTargetChangeDurationOnSlowMotionForLightning = 6f;
    
    
    
    
    [Header("矢が敵を通り過ぎたときのカメラポジションの設定")]
    [SerializeField] private Vector3 _firstCameraPositionOffsetBeyondEnemy = new Vector3(1.5f, -1f, -3f);
    [SerializeField] private Vector3 _secondCameraPositionOffsetBeyondEnemy = new Vector3(0.5f, 0.4f, -0.5f);
    [SerializeField] private float _beyondEnemyMaxSpeed = Mathf.Infinity;

    
    [Header("矢が敵を通り過ぎたときのカメラアングルの設定")]
    [SerializeField] private Vector3 _firstAngleOffsetBeyondEnemy= new Vector3(0f,0f,0.3f);
    [SerializeField] private Vector3 _firstAngleOffsetAfterSlowMotion= new Vector3(0f,0f,0.2f);
    [SerializeField] private Vector3 _secondAngleOffsetBeyondEnemy=new Vector3(0.1f,0f,0.3f);
    [SerializeField] private float _angleChangingTimeBeyondEnemy = 0.5f;
    [SerializeField] private float _angleInitialCountTimeRateAfterSlowMotion=0.8f;
    [SerializeField] private AnimationCurve _cameraPositionCurveBeyondEnemy;
    [SerializeField] private AnimationCurve _firstCameraAngleCurveBeyondEnemy;
    [SerializeField] private AnimationCurve _secondCameraAngleCurveBeyondEnemy;



    [Header("矢が止まった時のカメラの設定")]
    [SerializeField] private float _stopOffsetUp=0.8f;
    [SerializeField] private float _stopOffsetBack=1f;
    [SerializeField] private float _stopSmoothTime=6f;
    [SerializeField] private float _stopMaxSpeed = Mathf.Infinity;
    
    
    [Header("矢が止まった時のカメラ揺れの設定")]
    [SerializeField] private float _shakeCameraDuration=1f;
    [SerializeField] private float _cameraStartTime=1f;
    
    [Header("Positionの揺れに関する設定")]
    [SerializeField] private Vector3 _shakePosAmpLv1 = new Vector3(0, 0, 0.1f);
    [SerializeField] private Vector3 _shakePosSpeedLv1 = new Vector3(0, 0, 20);
    [SerializeField] private Vector3 _shakePosAmpLv2 = new Vector3(0, 0, 0.5f);
    [SerializeField] private Vector3 _shakePosSpeedLv2 = new Vector3(0, 0, 30);
    [SerializeField] private Vector3 _shakePosAmpLv3 = new Vector3(0, 1f, 1f);
    [SerializeField] private Vector3 _shakePosSpeedLv3 = new Vector3(0, 40, 40);
    
    [Header("Rotationの揺れに関する設定")]
    [SerializeField] private Vector3 _shakeRotAmpLv1;
    [SerializeField] private Vector3 _shakeRotSpeedLv1;
    [SerializeField] private Vector3 _shakeRotAmpLv2;
    [SerializeField] private Vector3 _shakeRotSpeedLv2;
    [SerializeField] private Vector3 _shakeRotAmpLv3;
    [SerializeField] private Vector3 _shakeRotSpeedLv3;
    
    
    
    
    Transform _mainCameraTr;
    Vector3 _extensionTarget;
    float _currentDistRate;
    bool _isHighRayHitPos;
    Vector3 _enemyPositionOnSlowMotionStart;
    Vector3 _angleTargetOnSlowMotionStartForLightning;
    bool _isWithinAngleThresholdOnSlowMotionForLightning;
    Vector3 _flightAngleTarget;
    
    Vector3 _currentFirstCameraPositionOffsetBeyondEnemy;
    float _landingTargetTime;
    float _landingElapsedTime;
    
    Vector3 _extensionTargetVelocity;
    
    Vector3 _currentSafePosVelosity;
    float _currentToSafePosSmoothTime;
    
    float _cameraPosCountBeyondEnemy;
    float _cameraAngleCountTimeBeyondEnemy;
    float _secondCameraAngleCountTimeBeyondEnemy;
    RelativeSide _cameraSideRelativeToArrow = RelativeSide.Right;
    Vector3 _currentFirstCameraAngleOffsetBeyondEnemy;
    Vector3 _cameraAngleTargetPosInSlow;
    bool _hasConfiguredPositionBeyondEnemy;
    bool _hasConfiguredPositionAtFallStart;
    bool _hasConfiguredPositionAfterSlowMotion;
    bool _hasConfiguredAngleAfterCollidedThreshold;
    bool _hasGottenCameraAngleTargetInSlow;
    bool _hasConfiguredCameraAngleBeyondEnemy;
    bool _hasCompletedSwitchingCameraAngleBeyondEnemy;
    bool _hasConfiguredPositionAtSlowMotionStart;
    
    
    Vector3 _initialExtensionTargetPos;
    Vector3 _angleTargetAtSlowEnd;
    
    readonly int _groundLayer = 9;
    readonly int _forestLayer = 11;
    LayerMask _terrainLayerMask;
    List<Vector3> safePointList = new List<Vector3>();
    
    Vector3 _currentMoveCameraVelocity;
    Vector3 _currentMoveCameraAngleVelocity;
    float _currentExtensionCameraVelocity;
    Vector3 _currentStopCameraVelocity;


    private void Awake()
    {
        _mainCameraTr = Camera.main.transform;
    }

    private void Start()
    {
        _terrainLayerMask = (1 << _groundLayer ) | (1 << _forestLayer);
    }

    
    
    public void SetCameraTarget(in ArrowController.ShotInfo shotInfo)
    {
        if (_drawBowController.AimedPosition.y > 70)
        {
            //上の方を狙ったらカメラは自由が利かない
            _extensionTarget = _enemyTr.position;
            _isHighRayHitPos = true;
            return;
        }
        else
        {
            if (!_drawBowController.IsFarRayHitPos)
            {
                //これ、上を狙った時や山は当たらなかった時もここに来る。そうなったらエネミーをターゲットに。
                _extensionTarget = _enemyTr.position;
                _isHighRayHitPos = true;
                return;
            }
        }


        //スプラインに対しての割合から延長したときの矢がどこを通るか求める、ターゲットをその地点にする。
        float param;
        param = (!shotInfo.HasCollidedOnSpline) ? shotInfo.GroundRate : shotInfo.CollidedRate;
        _extensionTarget = _splineContainer.EvaluatePosition(param);
    }

    public void UpdateFlightPositionAndLookAngle(in ArrowController.ShotInfo shotInfo, int skillNum)
    {
        switch (skillNum)
        {
            case 0:
                UpdateFlightPosition(shotInfo,skillNum);
                UpdateFlightLookAngle(shotInfo);
                break;
            
            case 1:
                UpdateFlightPositionForLightning(shotInfo,skillNum);
                UpdateFlightLookAngleForLightning(shotInfo);
                break;
            
            case 2:
                UpdateFlightPosition(shotInfo,skillNum);
                UpdateFlightLookAngle(shotInfo);
                break;
            
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    void UpdateFlightPosition(in ArrowController.ShotInfo shotInfo,int skillNum)
    {
        if (!_isHighRayHitPos)
        {
            //LaunchArrowで上の方を狙っていた時以外はオーバーヒートは必ず起こるのでそうなったらカメラは上を向くようにする。
            //(Enemyが見えなくなる)それまでは、(最終的にPlayerのすぐ近くにターゲットを)手前に伸ばしたラインを目指す。
            if (shotInfo.HasChangedTimeScale)
            {
                _isHighRayHitPos = true;
            }
        }

        if (_isHighRayHitPos)
        {
            //hit pos 狙いの場合
            if (!shotInfo.IsBeyondEnemy)
            {
                //冒頭以外不可能
                _extensionTarget = _enemyTr.position;
            }
        }


        #region 矢が敵を通り過ぎたときのカメラポジションの更新（スプライン対応）

        if (!_timeManager.IsSlowDown && shotInfo.IsBeyondEnemy && _isHighRayHitPos && !shotInfo.HasCollidedOnSpline)
        {
            if (!_hasConfiguredPositionBeyondEnemy)
            {
                
                _hasConfiguredPositionBeyondEnemy = true;
                _mainCameraTr.parent = _arrowTr;
                CalculateLandingTargetTime(shotInfo);

                if (shotInfo.HasChangedTimeScale)
                {
                    _currentFirstCameraPositionOffsetBeyondEnemy = _firstCameraPositionOffsetBeyondEnemy;
                }
                else
                {
                    float offsetX = Random.Range(_firstCameraPositionOffsetBeyondEnemy.x,
                        _secondCameraPositionOffsetBeyondEnemy.x);
                    float offsetY = Random.Range(_firstCameraPositionOffsetBeyondEnemy.y,
                        _secondCameraPositionOffsetBeyondEnemy.y);
                    float offsetZ = Random.Range(_firstCameraPositionOffsetBeyondEnemy.z,
                        _secondCameraPositionOffsetBeyondEnemy.z);
                    _currentFirstCameraPositionOffsetBeyondEnemy = new Vector3(offsetX, offsetY, offsetZ);
                }

                
                
                SetRelativeSide();
                SetOffsetSide();

            }

            if (shotInfo.HasChangedTimeScale || _hasCompletedSwitchingCameraAngleBeyondEnemy)
            {
                UpdateFlightPositionBeyondEnemy(shotInfo,skillNum);
                return;
            }
        }

        #endregion

        #region 矢が敵を通り過ぎたときのカメラポジションの更新（コリジョンに当たり済み）
        
        if (!_timeManager.IsSlowDown && shotInfo.IsBeyondEnemy && shotInfo.HasCollidedOnSpline)
        {
            if (!_hasConfiguredPositionBeyondEnemy)
            {
                _hasConfiguredPositionBeyondEnemy = true;
                _mainCameraTr.parent = _arrowTr;
                CalculateLandingTargetTime(shotInfo);
            }
            
            if (_landingTargetTime > Mathf.Epsilon)
            {
                //delayTimeにかかる時間を決める
                float param=Mathf.Clamp01(_landingElapsedTime / _landingTargetTime);
                param *= 0.3f;
                param = _extensionTargetChangingCurve.Evaluate(param);

                float3 nextExtensionTarget = _splineContainer.EvaluatePosition(shotInfo.CollidedRate);
                    _extensionTarget = Vector3.Lerp(_extensionTarget,
                        (Vector3)nextExtensionTarget,
                        param);

                _landingElapsedTime += Time.deltaTime;
            }
        }
        
        #endregion
        
        
        Vector3 nextPos =GetNextPosition(shotInfo, skillNum);

        const float safeThreshold = 0.3f;

        if (shotInfo.CurrentSplineRate > safeThreshold)
        {
            //当たり判定確認
            Vector3 safePos = GetSafePosition(nextPos, 1f, 0.01f);

            if (!shotInfo.HasCompletedMove)
            {
                //安全地帯移動だけフレームレートと紐づける
                SmoothMoveToSafePos(nextPos, safePos);
                return;
            }
            else
            {
                nextPos = safePos;
            }
        }

        
        _mainCameraTr.position = nextPos;

    }

    void UpdateFlightPositionForLightning(in ArrowController.ShotInfo shotInfo, int skillNum)
    {
        #region スローが始まったらターゲットを補正する
        
        if (_timeManager.IsSlowDown)
        {
            if (!_hasConfiguredPositionAtSlowMotionStart)
            {
                _hasConfiguredPositionAtSlowMotionStart = true;
                _initialExtensionTargetPos = _extensionTarget;
                _enemyPositionOnSlowMotionStart = _enemyTr.position;
                Vector3 calculatedTargetVec = _initialExtensionTargetPos - _mainCameraTr.position;
                Vector3 calculatedEnemyVec = _enemyTr.position - _mainCameraTr.position;
                float calculatedTargetAngle = Vector3.Angle(calculatedTargetVec, calculatedEnemyVec);
                _isWithinAngleThresholdOnSlowMotionForLightning
                    = (calculatedTargetAngle <= _angleThresholdOnSlowMotionStartForLightning);
            }
            
            if (!_isWithinAngleThresholdOnSlowMotionForLightning)
            {
                float curveDuration = _targetChangeDurationOnSlowMotionForLightning;
                float rate = (Mathf.Clamp01(_timeManager.ElapsedSlowTime / curveDuration));
                rate = _targetChangeCurveOnSlowMotionForLightning.Evaluate(rate);

                _extensionTarget = Vector3.Lerp(_initialExtensionTargetPos, _enemyPositionOnSlowMotionStart, rate);
            }
        }
        
        #endregion

        if (!_isHighRayHitPos && !_timeManager.IsSlowDown)
        {
            //LaunchArrowで上の方を狙っていた時以外はオーバーヒートは必ず起こるのでそうなったらカメラは上を向くようにする。
            //(Enemyが見えなくなる)それまでは、(最終的にPlayerのすぐ近くにターゲットを)手前に伸ばしたラインを目指す。
            if (shotInfo.HasChangedTimeScale)
            {
                _isHighRayHitPos = true;
            }
        }
                
        if (_isHighRayHitPos)
        {
            if (!shotInfo.IsFalling && !_timeManager.IsSlowDown)
            {
                //hit pos 狙いの場合
                _extensionTarget = _enemyTr.position;
            }
        }

        #region 雷スキル特有の対応 1 スローから戻って落下を始めてスローではなく落下中かつNotCollided
        
        if (_isHighRayHitPos && shotInfo.IsFalling && !shotInfo.HasChangedTimeScale && !_timeManager.IsSlowDown)
        {
            if (!_hasConfiguredPositionAtFallStart)
            {
                _hasConfiguredPositionAtFallStart = true;
                _mainCameraTr.parent = _arrowTr;
                CalculateLandingTargetTime(shotInfo);
            }

            float calculationParam = (!shotInfo.HasCollidedOnSpline) ? shotInfo.GroundRate : shotInfo.CollidedRate;
            float3 nextExtensionTarget = _splineContainer.EvaluatePosition(calculationParam);
            _extensionTarget = Vector3.SmoothDamp(current: _extensionTarget,
                (Vector3)nextExtensionTarget,
                ref _extensionTargetVelocity,
                _landingTargetTime * 0.3f
            );
        }
        
        #endregion

        if (_isHighRayHitPos && shotInfo.IsFalling && shotInfo.HasChangedTimeScale && !_timeManager.IsSlowDown)
        {
            if (!_hasConfiguredPositionAfterSlowMotion)
            {
                _hasConfiguredPositionAfterSlowMotion = true;
                if (!shotInfo.HasCompletedMove)
                {
                    _mainCameraTr.parent = _arrowTr;
                }
                _currentFirstCameraPositionOffsetBeyondEnemy = _firstCameraPositionOffsetBeyondEnemy;
                SetRelativeSide();
                SetOffsetSide();
                CalculateLandingTargetTime(shotInfo);
            }
            UpdateFlightPositionBeyondEnemy(shotInfo,skillNum);
            return;
        }
        
        Vector3 nextPos = GetNextPosition(shotInfo, skillNum);
        if (shotInfo.IsFalling)
        {
            Vector3 safePos = GetSafePosition(nextPos, 1f, 0.01f);
            if (!shotInfo.HasCompletedMove)
            {
                SmoothMoveToSafePos(nextPos, safePos);
                return;
            }
            else
            {
                nextPos = safePos;
            }
        }

        _mainCameraTr.position = nextPos;
    }
    void CalculateLandingTargetTime(in ArrowController.ShotInfo shotInfo)
    {
        float calculatedDistToRate /*矢の現状に合わせて変化*/ =
            shotInfo.SplineLength * shotInfo.CurrentSplineRate;
        
        
        
        float calculatedTargetRate = (!shotInfo.HasCollidedOnSpline) ? shotInfo.GroundRate : shotInfo.CollidedRate;
            //地面の割合と衝突位置の割合どちらを参照するか
        
        float calculatedDistToTarget /*矢のどこに合わせて変化、ドリフトだ*/ =
            shotInfo.SplineLength * calculatedTargetRate - calculatedDistToRate;


        if (Mathf.Abs(shotInfo.ArrowSpeed) > Mathf.Epsilon)
        {
            _landingTargetTime = calculatedDistToTarget / shotInfo.ArrowSpeed;
        }
        else
        {
            _landingTargetTime = 0;
        }
        
    }
    void SetRelativeSide()
    {
        var cameraToArrow = (_mainCameraTr.position) - (_arrowTr.position); //カメラはArrowから見てどこにいるか
        //外積利用
        Vector3 cross = Vector3.Cross(_arrowTr.forward, cameraToArrow);

        //Y座標のプラスマイナスで左右を判定
        _cameraSideRelativeToArrow = (cross.y < 0) ? RelativeSide.Left : RelativeSide.Right;
    }

    void SetOffsetSide()
    {
        //矢印から見てどっち側にいるかによって位置オフセットを設定
        
        _currentFirstCameraPositionOffsetBeyondEnemy.x 
            = (_cameraSideRelativeToArrow == RelativeSide.Right) 
                ? Mathf.Abs(_currentFirstCameraPositionOffsetBeyondEnemy.x) 
                : Mathf.Abs(_currentFirstCameraPositionOffsetBeyondEnemy.x) * -1;
        
        _secondCameraPositionOffsetBeyondEnemy.x 
            = (_cameraSideRelativeToArrow == RelativeSide.Right) 
            ? Mathf.Abs(_secondCameraPositionOffsetBeyondEnemy.x) 
            : Mathf.Abs(_secondCameraPositionOffsetBeyondEnemy.x) * -1;
    }
    
    Vector3 GetNextPosition(in ArrowController.ShotInfo shotInfo, int skillNum)
    {
        // 1. 保存用変数
        float calculatedTargetRate = _extensionRateFirst;
        float calculatedSmoothTime = _extensionSmoothTime;
        
        //大前提としてhit pos狙いの場合は見やすさで_extensionRateFirstを適応したい
        if (skillNum == 0 || skillNum == 2)
        {
            if (shotInfo.HasCollidedOnSpline
                && shotInfo.CurrentSplineRate > shotInfo.CollidedRate * 0.5f)
            {
                calculatedTargetRate = _extensionRateSecond;
                if (shotInfo.HasCollidedWithMountainOnSpline)
                {
                    calculatedSmoothTime = _extensionSmoothTimeCollidedWithMountain;
                }
            }
        }else if (skillNum == 1)
        {
            if (shotInfo.CurrentSplineRate > shotInfo.RisingStartRate && !shotInfo.IsFalling)
            {
                calculatedTargetRate = 0; //ゼロ固定
            }else if (shotInfo.IsFalling)
            {
                calculatedTargetRate = _extensionRateForLightningFall; //ただ追うだけにする
            }

        }

        _currentDistRate = Mathf.SmoothDamp(
            _currentDistRate,
            calculatedTargetRate,
            ref _currentExtensionCameraVelocity,
            calculatedSmoothTime,
            _extenstionMaxSpeed
        );
                
        // 2. targetを起点とした割合 (0〜1の値だが今回は計算を工夫して0.0〜0.5の値になっている)から播物の座標を算出。
        var cameraToExtensionTarget = _arrowTr.position - _extensionTarget; //これはターゲットから矢
        Vector3 baseNextPos = cameraToExtensionTarget * _currentDistRate;

        // 3. カメラ高さ制限時は「カメラではなく延長線上の点（nextPos）」が高さ以下になるよう補正
        //     （山のraycastに当たる最終手前の位置で算出したくもないので作ったくだり）
        Vector3 simulatedPos = _arrowTr.position + baseNextPos;
        const float heightLimit = 8f;
        
        if (simulatedPos.y < heightLimit && !shotInfo.IsBeyondEnemy)
        {
            if (Mathf.Abs(cameraToExtensionTarget.y) > Mathf.Epsilon)
            {
                float t = (heightLimit - _arrowTr.position.y) / cameraToExtensionTarget.y;
                baseNextPos = cameraToExtensionTarget * t;
                //これでカメラが8mの高さにいるならばt=1になる。
            }
        }

        // 4. 条件付きで 延長線の先 に上限を設定
        //    「hit pos狙い」「spline終端に達していない」時のみ有効
        bool shouldExtendOnSpline = false;
        if (skillNum == 0 || skillNum == 2)
        {
            if (!shotInfo.HasChangedTimeScale
                && !shotInfo.IsBeyondEnemy)
            {
                shouldExtendOnSpline = true;
            }
        }

        if (shotInfo.HasCollidedWithMountainOnSpline) //zoomが辛くなる
        {
            shouldExtendOnSpline = false;
        }

        if (_timeManager.IsSlowDown) //動けるようにする
        {
            shouldExtendOnSpline = true;
        }

        if(shotInfo.HasCompletedMove)
        {
            shouldExtendOnSpline = false;
        }


        if (shouldExtendOnSpline)
        {
            float zoomLimitRate;

            if(!shotInfo.HasCollidedOnSpline)
            //ターゲットに当たったならいらない
            {
                zoomLimitRate = 0.4f;
            }else
            {
                zoomLimitRate=shotInfo.CollidedRate * 0.5f;
            }

            
            if (shotInfo.CurrentSplineRate > zoomLimitRate)
            {
                Vector3 maxExtension = cameraToExtensionTarget.normalized * _cameraToEnemyLimit;
                float maxSq = maxExtension.sqrMagnitude;

                // baseNextPos は既に3で高さ補正済みなので再計算しない
                if (baseNextPos.sqrMagnitude < maxSq)
                    baseNextPos = maxExtension;
            }
        }


        // 5. 通常位置 = Player座標（arrowTr追従） + 補正後ベース
        Vector3 offsetVector = (-_arrowTr.forward * _flightOffsetBack + new Vector3(0, _flightOffsetUp, 0));
        return _arrowTr.position + baseNextPos + offsetVector;
    }

    void UpdateFlightPositionBeyondEnemy(in ArrowController.ShotInfo shotInfo, int skillNum)
    {
        //手前に近づくだけにする
        
        float threshold = _landingTargetTime * 0.5f;
        Vector3 nextPos;

        // 弧が崩れる直前までは固定アングルで第一フェーズのオフセットに戻す
        
        #region 着弾までの前半は第一フェーズのオフセットへ、後半は最終的なオフセットへ
        if (_landingTargetTime > Mathf.Epsilon)
        {
            if (_cameraPosCountBeyondEnemy < threshold)
            {

                //弧が崩れるまでは最初のオフセットにスムーズに移動
                Vector3 calculatedPos 
                    = _arrowTr.TransformPoint(_currentFirstCameraPositionOffsetBeyondEnemy);
                var secondThreshold = threshold * 0.5f; 
                nextPos = Vector3.SmoothDamp(
                    current:_mainCameraTr.position, 
                    target:calculatedPos, 
                    ref _currentMoveCameraVelocity,
                    secondThreshold,_beyondEnemyMaxSpeed,
                    Time.deltaTime
                );
                _cameraPosCountBeyondEnemy += Time.deltaTime;
            }
            else
            {

                //弧の崩壊が終わる前に最終的なオフセットにする
                
                Vector3 calculatedPos 
                    = _arrowTr.TransformPoint(_secondCameraPositionOffsetBeyondEnemy);
                
                float cameraPosCountForCurve = _cameraPosCountBeyondEnemy - threshold;

                float t = _landingTargetTime - threshold;

                float rate = Mathf.Clamp01(cameraPosCountForCurve / t);

                rate = _cameraPositionCurveBeyondEnemy.Evaluate(rate);
                
                nextPos = Vector3.Lerp(_mainCameraTr.position, 
                                    calculatedPos, 
                                    rate);
                
                _cameraPosCountBeyondEnemy += Time.deltaTime;
            }
        }
        else
        {
            // landingTargetTimeが0だったら動かさないという処理にする
            nextPos = _mainCameraTr.position;
        }

        #endregion

        #region 弧が崩れる際に移動を挟んでいいが地形には映さない
        bool needsSafeCheck = false;
        if (skillNum == 0||skillNum == 2)
        {
            float safeThreshold = 0.3f;
            needsSafeCheck = shotInfo.CurrentSplineRate > safeThreshold;
        }
        else if (skillNum == 1)
        {
            needsSafeCheck = shotInfo.IsFalling;
        }
        
        if (needsSafeCheck)
        {
            Vector3 safePos = GetSafePosition(nextPos, 1f, 0.01f);
            if (!shotInfo.HasCompletedMove)
            {
                SmoothMoveToSafePos(nextPos, safePos);
                return;

            }
            nextPos = safePos;
        }

        #endregion
        
        _mainCameraTr.position = nextPos;
    }

    Vector3 GetSafePosition(Vector3 nextPos, float castStartDistance = 1f, float radius = 0.01f)
    {
        // カメラ位置から延長線先までをレイ判定し、障害物から少し手前を安全点として返す
        Collider[] tmpHitcols = new Collider[1];
        Vector3 rayStartPoint = _arrowTr.position - _arrowTr.forward * castStartDistance;
        
        if (Physics.OverlapCapsuleNonAlloc(rayStartPoint, nextPos, radius, tmpHitcols, _terrainLayerMask) > 0)
        {
            Vector3 normalizedDir = (nextPos - rayStartPoint).normalized; //方向レイ(...)
            float distance = (nextPos - rayStartPoint).magnitude;

            RaycastHit[] tmpSafePos = new RaycastHit[1];
            if (Physics.SphereCastNonAlloc(rayStartPoint,
                    radius,
                    normalizedDir,
                    tmpSafePos,
                    distance, 
                    _terrainLayerMask
                #if UNITY_EDITOR
                    ,QueryTriggerInteraction.Ignore
                    
                #endif
                    ) > 0)
            {
                if (tmpSafePos[0].point != Vector3.zero)
                {
                    Vector3 safePoint = tmpSafePos[0].point - normalizedDir * 0.2f;
                    safePointList.Add(safePoint);
                    return safePoint;
                    //当たった場所の手前が安全地帯
                }
                
                //spherecast命中時も、マイナスPointだけ返ってきて肝心の触れた面の座標のPointが0になるケースがあるのでその場合はRayで算出
                tmpSafePos[0] = new RaycastHit();
                if (Physics.RaycastNonAlloc(rayStartPoint, normalizedDir,tmpSafePos,distance,_terrainLayerMask) > 0)
                {

                    Vector3 safePoint = tmpSafePos[0].point - normalizedDir * 0.2f;
                    
                    safePointList.Add(safePoint);
                    return safePoint;
                }
                
            }
        }

        return nextPos; //返ってきたポイントが0の時は補正しない
    }
    
    
    void SmoothMoveToSafePos(Vector3 nextPos, Vector3 safePos)
    {
        //狙いの位置への移動は安全地帯認定されたらその座標に向かうのだが（ガタガタしないように）弧が崩れて少しへこんだタイミングの点と、狙い座標のピッタリ線上が安全地帯だと別判定になり（証明優先弧の崩れはこっちに頑張ってもらう）あ次の安全地帯へ瞬間移動してしまう瞬間があるのでraycastでの当たり判定のキャストスピードがやたら遅い時にここでカメラ移動のスムージングをかけるようにした。
        
        
        float threshold = 0.001f;
        if ((nextPos - safePos).sqrMagnitude < threshold * threshold)
        {
            //当たり判定確認地帯に狙いの点が被ったらタイマーを減らす、狙いの点と重なってないならタイマーリセット
            _currentToSafePosSmoothTime -= Time.unscaledDeltaTime * 0.05f;
            _currentToSafePosSmoothTime = Mathf.Max(0, _currentToSafePosSmoothTime);
        }
        else
        {
            _currentToSafePosSmoothTime = _toSafePosSmoothTime;
        }

        if (_currentToSafePosSmoothTime > 0)
        {
            _mainCameraTr.position = Vector3.SmoothDamp(
                current: _mainCameraTr.position,
                target: safePos,
                ref _currentSafePosVelosity, 
                smoothTime: _currentToSafePosSmoothTime,
                maxSpeed:Mathf.Infinity,
                deltaTime: Time.unscaledDeltaTime
            );
        }
        else
        {
            _mainCameraTr.position = safePos;
        }
    }
    
    public void UpdateFlightLookAngle(in ArrowController.ShotInfo shotInfo)
    {
        if (_timeManager.IsSlowDown)
        {
            if (!_hasGottenCameraAngleTargetInSlow)
            {

                _hasGottenCameraAngleTargetInSlow = true;
                if (shotInfo.IsBeyondEnemy)
                {
                    _flightAngleTarget = _enemyTr.position;
                    _cameraAngleTargetPosInSlow = _arrowTr.position;
                }
                else
                {
                    float nowSplineRate = shotInfo.CurrentSplineRate; //スローに入った時点のSplineの の矢の進行割合計算
                    float nowSplineLength = shotInfo.SplineLength * nowSplineRate;
                    float arrowSpeedIn15perSeconds = shotInfo.ArrowSpeed * 0.15f;
                    float nextSplineLength = nowSplineLength + arrowSpeedIn15perSeconds;
                    float nextSplineRate = nextSplineLength / shotInfo.SplineLength;
                
                
                    _cameraAngleTargetPosInSlow= _splineContainer.EvaluatePosition(nextSplineRate);
                    
                }


            }

            float delayTimestamp = 2f;

            if (_timeManager.ElapsedSlowTime > delayTimestamp)
            {

                float param= ((_timeManager.ElapsedSlowTime - delayTimestamp)) * 0.00018f;
                _flightAngleTarget = Vector3.Lerp(_flightAngleTarget, _cameraAngleTargetPosInSlow, param);
            }

            _mainCameraTr.LookAt(_flightAngleTarget);
            return;
        }
        

        if (!_isHighRayHitPos)
        {
            _flightAngleTarget = _arrowTr.position + _arrowTr.forward;
            _mainCameraTr.LookAt(_flightAngleTarget);
            return;
        }
        

        //杓子定規じゃなく、当たり判定スピードが遅くて安全地帯に巻き戻された時に延長線を参照してしまうのを防ぐ。
        if (!shotInfo.IsBeyondEnemy && shotInfo.HasCollidedOnSpline)
        {
            if (shotInfo.CurrentSplineRate > shotInfo.CollidedRate * 0.95f)
            {
                if (!_hasConfiguredAngleAfterCollidedThreshold)
                {

                    _hasConfiguredAngleAfterCollidedThreshold = true;
                    _mainCameraTr.parent = _arrowTr;
                    CalculateLandingTargetTime(shotInfo);
                }
                _flightAngleTarget = Vector3.SmoothDamp(_flightAngleTarget, _splineContainer.EvaluatePosition(shotInfo.CollidedRate), ref _currentMoveCameraAngleVelocity, _landingTargetTime);
            }
            else
            {
                _flightAngleTarget = _enemyTr.position;
            }
            _mainCameraTr.LookAt(_flightAngleTarget);
            return;
        }
        
        if (!shotInfo.IsBeyondEnemy && !shotInfo.HasCollidedOnSpline)
        {

            _flightAngleTarget = _enemyTr.position;
            _mainCameraTr.LookAt(_flightAngleTarget);
            return;
        }




        //矢が貫通した時に手前にだんだんと戻ってくる
        
        
        //ターゲットを手前に前もって置いても、ターゲットの方がdroneTrに近くて、弧を描いているのでその間だdroneTrが追い越してしまっていた
        if (shotInfo.IsBeyondEnemy && shotInfo.HasCollidedOnSpline)
        {
            //第一段階
            if (!_hasConfiguredCameraAngleBeyondEnemy)
            {
                _cameraAngleCountTimeBeyondEnemy = 0.8f;
                _hasConfiguredCameraAngleBeyondEnemy = true;
            }
            _cameraAngleCountTimeBeyondEnemy += Time.deltaTime * 2f;
            
            
            _flightAngleTarget = Vector3.Lerp(_flightAngleTarget, _arrowTr.position, _cameraAngleCountTimeBeyondEnemy);
            _mainCameraTr.LookAt(_flightAngleTarget);
            return;
        }
        
        
        
        if (shotInfo.IsBeyondEnemy && !shotInfo.HasCollidedOnSpline)
        {
            if (_landingTargetTime <= Mathf.Epsilon)
            {
                return;
            }

            if (!_hasConfiguredCameraAngleBeyondEnemy)
            {
                if (shotInfo.HasChangedTimeScale)
                {
                    _cameraAngleCountTimeBeyondEnemy = _angleChangingTimeBeyondEnemy * _angleInitialCountTimeRateAfterSlowMotion;
                    _currentFirstCameraAngleOffsetBeyondEnemy = _firstAngleOffsetAfterSlowMotion;
                }
                else
                {
                    _cameraAngleCountTimeBeyondEnemy = 0;
                    _currentFirstCameraAngleOffsetBeyondEnemy = _firstAngleOffsetBeyondEnemy;
                }
                
                _currentFirstCameraAngleOffsetBeyondEnemy.x
                    = (_cameraSideRelativeToArrow == RelativeSide.Right) 
                        ? Mathf.Abs(_currentFirstCameraAngleOffsetBeyondEnemy.x) 
                        : Mathf.Abs(_currentFirstCameraAngleOffsetBeyondEnemy.x) * -1;
        
                _secondAngleOffsetBeyondEnemy.x 
                    = (_cameraSideRelativeToArrow == RelativeSide.Right) 
                                    ? Mathf.Abs(_secondAngleOffsetBeyondEnemy.x) 
                                    : Mathf.Abs(_secondAngleOffsetBeyondEnemy.x) * -1;
                
                
                
                _hasConfiguredCameraAngleBeyondEnemy = true;
            }

            float firstThreshold = _angleChangingTimeBeyondEnemy;
            
            if (_cameraAngleCountTimeBeyondEnemy < firstThreshold)
            {
                _cameraAngleCountTimeBeyondEnemy += Time.deltaTime;
                float param = Mathf.Clamp01(_cameraAngleCountTimeBeyondEnemy / firstThreshold);
                param = _firstCameraAngleCurveBeyondEnemy.Evaluate(param);
                Vector3 calculatedTarget = _arrowTr.TransformPoint(_currentFirstCameraAngleOffsetBeyondEnemy);
                _flightAngleTarget = Vector3.Lerp(_extensionTarget, calculatedTarget, param);
                
                if (!shotInfo.HasChangedTimeScale && param >= 1f)
                {
                    _hasCompletedSwitchingCameraAngleBeyondEnemy = true;
                }

            }
            else
            {

                float timeDiff = _landingTargetTime - _cameraAngleCountTimeBeyondEnemy;
                float param = Mathf.Clamp01(_secondCameraAngleCountTimeBeyondEnemy / timeDiff);
                
                param = _secondCameraAngleCurveBeyondEnemy.Evaluate(param);
                
                Vector3 offset = Vector3.Lerp(
                    _currentFirstCameraAngleOffsetBeyondEnemy,
                    _secondAngleOffsetBeyondEnemy,
                    param);
                Vector3 calculatedTarget = _arrowTr.TransformPoint(offset);
                _flightAngleTarget = calculatedTarget;
                _secondCameraAngleCountTimeBeyondEnemy += Time.deltaTime;
            }

            _mainCameraTr.LookAt(_flightAngleTarget);
            return;
        }
    }

    public void UpdateFlightLookAngleForLightning(in ArrowController.ShotInfo shotInfo)
    {
        if (_timeManager.IsSlowDown)
        {
            if (!_hasGottenCameraAngleTargetInSlow)
            {

                _angleTargetOnSlowMotionStartForLightning = _flightAngleTarget;
                
                
                _hasGottenCameraAngleTargetInSlow = true;
            }

            if (!_isWithinAngleThresholdOnSlowMotionForLightning)
            {
                float curveDuration = _angleTargetChangeDurationOnSlowMotionForLightning;
                if (_timeManager.ElapsedSlowTime < curveDuration)
                {
                    float rate = (Mathf.Clamp01(_timeManager.ElapsedSlowTime / curveDuration));
                    rate = _angleTargetChangeCurveOnSlowMotionForLightning.Evaluate(rate);

                    _flightAngleTarget = Vector3.Lerp(_angleTargetOnSlowMotionStartForLightning, _enemyPositionOnSlowMotionStart, rate);
                }
            }

 
            _mainCameraTr.LookAt(_flightAngleTarget);
            return;
        }

        if (!shotInfo.IsFalling)
        {
            _flightAngleTarget = _extensionTarget;
            _mainCameraTr.LookAt(_flightAngleTarget);
            return;
        }

        if (shotInfo.IsFalling && !shotInfo.HasChangedTimeScale)
        {
            _flightAngleTarget = _extensionTarget;
            _mainCameraTr.LookAt(_flightAngleTarget);
            return;
        }

        
        
        if (shotInfo.IsFalling && shotInfo.HasCollidedOnSpline && shotInfo.HasChangedTimeScale)
        {
            if (!_hasConfiguredCameraAngleBeyondEnemy)
            {
                _cameraAngleCountTimeBeyondEnemy = 0.8f;
                _angleTargetAtSlowEnd = _flightAngleTarget;
                _hasConfiguredCameraAngleBeyondEnemy = true;
            }

            _cameraAngleCountTimeBeyondEnemy += Time.deltaTime * 2;
            
            float param = _cameraAngleCountTimeBeyondEnemy;
            Vector3 next = _arrowTr.position;
            
            _flightAngleTarget = Vector3.Lerp(_angleTargetAtSlowEnd, next, param);
            _mainCameraTr.LookAt(_flightAngleTarget);
            return;
        }


        if (shotInfo.IsFalling && !shotInfo.HasCollidedOnSpline && shotInfo.HasChangedTimeScale)
        {
            
            float firstThreshold = 1f;
            if (!_hasConfiguredCameraAngleBeyondEnemy)
            {
                _cameraAngleCountTimeBeyondEnemy = 0.8f;
                _hasConfiguredCameraAngleBeyondEnemy = true;
            }

            if (_cameraAngleCountTimeBeyondEnemy < firstThreshold)
            {
                float speedModifier = 2f;
                _cameraAngleCountTimeBeyondEnemy += Time.deltaTime * speedModifier;
                float param = _cameraAngleCountTimeBeyondEnemy;
                Vector3 calculatedTarget = _arrowTr.position;
                _flightAngleTarget = Vector3.Lerp(_extensionTarget, calculatedTarget, param);

                

            }
            else
            {
                float speedModifier = 0.5f;
                _cameraAngleCountTimeBeyondEnemy += Time.deltaTime * speedModifier;
                float param = _cameraAngleCountTimeBeyondEnemy - firstThreshold;
                
                param = _secondCameraAngleCurveBeyondEnemy.Evaluate(param);

                Vector3 calculatedTarget = _arrowTr.position
                                           + _arrowTr.right *
                                           _firstCameraPositionOffsetBeyondEnemy.x * 0.25f;
                _flightAngleTarget = Vector3.Lerp(_arrowTr.position, calculatedTarget, param);

                
            }

            _mainCameraTr.LookAt(_flightAngleTarget);
            return;
        }
    }
    
    
    public void ShakeCamera()
    {
        //上下に揺れた時に収まりが悪くなる
        _mainCameraTr.LookAt(_arrowTr.position);
        
        
        Vector3 posAmp;
        switch (_playerLevelManager.PlayerLevel)
        {
            case 0:
                posAmp = _shakePosAmpLv1;
                break;
            case 1:
                posAmp = _shakePosAmpLv2;
                break;
            case 2:
                posAmp = _shakePosAmpLv3;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        Vector3 posSpeed;
        switch (_playerLevelManager.PlayerLevel)
        {
            case 0:
                posSpeed = _shakePosSpeedLv1;
                break;
            case 1:
                posSpeed = _shakePosSpeedLv2;
                break;
            case 2:
                posSpeed = _shakePosSpeedLv3;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        Vector3 rotAmp;
        switch (_playerLevelManager.PlayerLevel)
        {
            case 0:
                rotAmp = _shakeRotAmpLv1;
                break;
            case 1:
                rotAmp = _shakeRotAmpLv2;
                break;
            case 2:
                rotAmp = _shakeRotAmpLv3;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        
        Vector3 rotSpeed;
        switch (_playerLevelManager.PlayerLevel)
        {
            case 0:
                rotSpeed = _shakeRotSpeedLv1;
                break;
            case 1:
                rotSpeed = _shakeRotSpeedLv2;
                break;
            case 2:
                rotSpeed = _shakeRotSpeedLv3;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        _perlinNoiseShaker.StartShake(
            _shakeCameraDuration,
            _cameraStartTime,
            posAmp.x,
            posSpeed.x,
            posAmp.y,
            posSpeed.y,
            posAmp.z,
            posSpeed.z,
            rotAmp.x,
            rotSpeed.x,
            rotAmp.y,
            rotSpeed.y,
            rotAmp.z,
            rotSpeed.z
        );
    }

    public void UpdatePositionAndLookAngleAfterImpact()
    {
        Vector3 offsetVector = (-_arrowTr.forward * _stopOffsetBack + new Vector3(0, _stopOffsetUp, 0));
        Vector3 nextPos = _arrowTr.position + offsetVector;

        //矢の後ろに移動、矢を見つめる

        Vector3 position = _mainCameraTr.position;
        position = Vector3.SmoothDamp(position, nextPos,ref _currentStopCameraVelocity, _stopSmoothTime,_stopMaxSpeed,Time.deltaTime);
        _mainCameraTr.position = position;

        _mainCameraTr.LookAt(_arrowTr.position);
    }

    public bool IsTargetNearCamera(Vector3 position)
    {
        var sqtDist = (position - _mainCameraTr.position).sqrMagnitude;
        float distThreshold = _showForestDistance * _showForestDistance;
        if (sqtDist < distThreshold)
        {
            return true;
        }

        return false;
    }

    public bool IsFrastumContainsCamera()
    {
        return _polygonalFrustum.Contains(_mainCameraTr.position);
    }

    private void OnDrawGizmos()
    {
        var color = Gizmos.color;
        foreach (var point in safePointList)
        {
            Gizmos.color = new Color(1,1,0,0.9f);
            Gizmos.DrawSphere(point, 0.1f);
        }
        Gizmos.color = color;
    }


    public void ResetAtBattlePhaseStart()
    {
        safePointList.Clear();
        _currentDistRate = 0;
        _currentToSafePosSmoothTime = 0;
        _currentMoveCameraVelocity = Vector3.zero;
        _currentMoveCameraAngleVelocity = Vector3.zero;
        _currentExtensionCameraVelocity = 0;
        _currentStopCameraVelocity = Vector3.zero;
        _isHighRayHitPos = false;
        _cameraPosCountBeyondEnemy = 0;
        _hasConfiguredPositionBeyondEnemy = false;
        _currentFirstCameraPositionOffsetBeyondEnemy = Vector3.zero;
        _currentFirstCameraAngleOffsetBeyondEnemy = Vector3.zero;
        _hasConfiguredPositionAtFallStart = false;
        _hasConfiguredPositionAfterSlowMotion = false;
        _landingTargetTime = 0;
        _landingElapsedTime = 0;
        _cameraAngleCountTimeBeyondEnemy = 0;
        _secondCameraAngleCountTimeBeyondEnemy = 0;
        _hasConfiguredAngleAfterCollidedThreshold = false;
        _extensionTargetVelocity = Vector3.zero;
        _cameraAngleTargetPosInSlow = Vector3.zero;
        _hasGottenCameraAngleTargetInSlow = false;
        _hasConfiguredCameraAngleBeyondEnemy = false;
        _hasCompletedSwitchingCameraAngleBeyondEnemy = false;
        _initialExtensionTargetPos = Vector3.zero;
        _hasConfiguredPositionAtSlowMotionStart = false;
        _isWithinAngleThresholdOnSlowMotionForLightning = false;
        _currentSafePosVelosity = Vector3.zero;
        
    }



}
