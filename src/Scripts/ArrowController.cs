/*
 * Drives one arrow shot per attack phase, from course building through flight to impact. Nothing
 * happens until the bow controller reports a shot ray. At that point the course creator builds a
 * spline into the shared ShotInfo struct, and each frame then advances a 0–1 rate along that
 * spline, adds home-made gravity, turns the arrow to face its motion, and switches slow motion on
 * near the enemy and off past it. Hits are found with an overlap sphere and scored with a sphere
 * cast. Skill 1 rises, hovers and then strikes. Every latch flag is one-shot, so
 * ResetAtBattlePhaseStart must run before the next shot.
 */
using System;
using System.Linq.Expressions;
using Const;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.Splines;

public class ArrowController : MonoBehaviour
{
    /// <summary>
    /// Seeds ShotInfo speed in Awake and in ResetAtBattlePhaseStart. Flight time is spline length
    /// divided by this speed.
    /// </summary>
    [Header("基本設定")] [SerializeField] private float _initialArrowSpeed = 100f;             // 初速度
    /// <summary>
    /// Added to speed on every frame the arrow's Y drops. The spline fixes the path, so gravity
    /// only makes the arrow cover it faster and never bends it.
    /// </summary>
    [SerializeField] private float _gravityAcceleration = 9.80665f; // 重力加速度

    /// <summary>
    /// Maps normalized rise time to a 0–1 blend between the rate at which the rise starts and
    /// RisingEndRate. The default keys start with slope 2 and end flat, so the rise eases out.
    /// </summary>
    [Header("雷スキルの動きで使う設定")] [SerializeField]
    private AnimationCurve _risingCurve = new(new Keyframe(0, 0, 0, 2), new Keyframe(1, 1, 0, 0));

    /// <summary>
    /// Seconds of rise, counted with Time.deltaTime in _risingCount.
    /// </summary>
    [SerializeField] private float _risingDuration = 1f;                                    // 空まで上昇にかける時間
    /// <summary>
    /// Hover time after the rise, measured as _risingCount minus _risingDuration; the same value is
    /// used for every player level.
    /// </summary>
    [SerializeField] private float _risingDelay = 1f;                                       // 上昇後の停滞時間
    /// <summary>
    /// Applied in full for Spaceship, at 30% for Car and not at all for People.
    /// </summary>
    [SerializeField] private float _additionalStrikeSpeed = 100f;                           // 落下時の追加初速度 
    /// <summary>
    /// Indexed by player level (People 0, Car 1, Spaceship 2) and compared against a squared
    /// distance. Aim adjustment happens only below the entry, so 6 allows about 2.45 units between
    /// the aimed point and the enemy.
    /// </summary>
    [SerializeField] private float[] _lightningAdjustThreshold = {2f, 6f, 10f};             // 空からのエイムを補正する敵とのしきい値（小さいほど補正しやすくなる）

    /// <summary>
    /// While this delay runs, Update returns early, so CheckBeyondEnemy and the camera flight
    /// update wait. At 60 fps, 0.5 is about 30 frames.
    /// </summary>
    [Header("カメラが動き始めるまでの遅延")] [SerializeField] private float _cameraStartDelay = 0.5f;       // カメラが矢を追従し始めるまでの遅延

    [Space] [SerializeField] private ArrowCameraMover _arrowCameraMover;             // 矢の移動に関わるカメラの制御担当
    [SerializeField] private ArrowCourseCreator _arrowCourseCreator;                 // 軌道生成担当
    [SerializeField] private MeshInsideChecker _meshInsideChecker;                   // 軌道ポイントがメッシュ内かを判定するマン
    [SerializeField] private SkillSelectManager _skillSelectManager;                 // スキル選択終了フラグ
    [SerializeField] private PlayerLevelManager _playerLevelManager;                 // プレイヤーレベル管理担当
    [SerializeField] private TimeManager _timeManager;                               // 時間管理担当
    [SerializeField] private ScoreManager _scoreManager;                             // スコア管理担当
    [SerializeField] private ArrowHitController _arrowHitController;                 // 敵に矢が当たったかを判定する当たり判定を持つ担当
    [SerializeField] private VFXEnemyHitController _vfxEnemyHitController;           // 敵に矢が当たったVFXを再生する担当
    [SerializeField] private DrawBowController _drawBowController;                   // 矢を置くマンを取得する
    [SerializeField] private Transform _enemyTr;                                     // 敵のTransform
    [SerializeField] private Transform _enemyEyeTr;                                  // 敵の目のTransform
    [SerializeField] private EnemyController _enemyController;                       // 敵の移動速度を取得
    [SerializeField] private SplineContainer _splineContainer;                       // 矢の軌道の曲線マン
    [SerializeField] private Transform _arrowStartObjTr;                             // 矢のスタート位置マン
    /// <summary>
    /// Hidden when the camera starts following, and shown again on an enemy hit and at reset.
    /// </summary>
    [SerializeField] private GameObject _playerGround;
    [SerializeField] private GameObject _frontWall;
    [SerializeField] private MeshRenderer _mountainMesh;                             // 山のメッシュ
    [SerializeField] private PerlinNoiseShaker _perlinNoiseShaker;                   // 横移動カメラの制御
    [SerializeField] private FrictionAuraController _frictionAuraController;         // 雷スキル時に空を覆うキラキラを制御するマン
    [SerializeField] private VFXLightningShot _vfxLightningShot;                     // 雷スキル時のVFXを制御する担当
    [SerializeField] private SaturatedLineController _saturatedLineController;       // スキル中に色が薄くなる
    [SerializeField] private Light _directionalLight;                                // メインのライトをスラレ
    [SerializeField] private PostFXController _globalPostFXController;               // 画面全体のポストエフェクト管理担当
    [SerializeField] private SoundController _soundController;                       // サウンド全般制御担当
    [SerializeField] private ElfAimParameterController _elfAimParameterController;   // 精霊がエイムを微調整するかどうかの判定担当

    
    
    // 矢の飛翔経路情報を保持する構造体
    public struct ShotInfo
    {
        // ----------------------- 矢 -----------------------
        private float _arrowSpeed;                              // 現在の矢の速度      
        public float ArrowSpeed => _arrowSpeed;

        public void SetArrowSpeed(float value)
        {
            // Negative input is stored as 0, so speed is never negative.
            _arrowSpeed = Mathf.Max(0f, value);
        }

        
        // ----------------------- Bézierカーブ関連 -----------------------   
        private float _splineLength;                            // Bézierカーブの全長
        public float SplineLength => _splineLength;     
        
        public void SetSplineLength(float value)
        {
            _splineLength = value;
        }


        private Vector3 _goalPosition;
        public Vector3 GoalPosition => _goalPosition;
        
        public void SetGoalPosition(Vector3 value)
        {
            _goalPosition = value;
        }


        private float _currentSplineRate;                       // 曲線上での飛翔位置割合（0.0～1.0）
        public float CurrentSplineRate => _currentSplineRate;

        public void SetCurrentSplineRate(float value)
        {
            _currentSplineRate = value;
        }
        
        
        /// <summary>
        /// Once CurrentSplineRate passes this on skill 1, progress stops being speed-driven and is
        /// driven by rise time up to RisingEndRate.
        /// </summary>
        private float _risingStartRate;
        public float RisingStartRate => _risingStartRate;
        
        public void SetRisingStartRate(float value)
        {
            _risingStartRate = value;
        }
        
        
        private float _risingEndRate;
        public float RisingEndRate => _risingEndRate;
        
        public void SetRisingEndRate(float value)
        {
            _risingEndRate = value;
        }
        
        
        /// <summary>
        /// Set when the skill-1 strike begins; ShowMountainForests waits for it on that skill.
        /// </summary>
        private bool _isFalling;
        public bool IsFalling => _isFalling;

        public void SetIsFalling(bool value)
        {
            _isFalling = value;
        }
        
        
        // ----------------------- Bézierカーブ上の衝突判定 -----------------------
        private bool _hasCollidedOnSpline;
        public bool HasCollidedOnSpline => _hasCollidedOnSpline;

        public void SetHasCollidedOnSpline(bool value)
        {
            _hasCollidedOnSpline = value;
        }


        /// <summary>
        /// Required by ShowMountainForests before it will ever activate forests.
        /// </summary>
        private bool _hasCollidedWithMountainOnSpline;
        public bool HasCollidedWithMountainOnSpline => _hasCollidedWithMountainOnSpline;

        public void SetHasCollidedWithMountainOnSpline(bool value)
        {
            _hasCollidedWithMountainOnSpline = value;
        }
        
        
        /// <summary>
        /// Compared against the ground (9) and forest (11) layers.
        /// </summary>
        private int _collidedLayer;
        public int CollidedLayer => _collidedLayer;
        
        public void SetCollidedLayer(int value)
        {
            _collidedLayer = value;
        }
        
        
        /// <summary>
        /// Used as the stop rate only when HasCollidedOnSpline is true; otherwise GroundRate is
        /// used. Both reset to 1, so by default the arrow runs the whole spline.
        /// </summary>
        private float _collidedRate;
        public float CollidedRate => _collidedRate;

        public void SetCollidedRate(float value)
        {
            _collidedRate = value;
        }
        
        
        private float _groundRate;
        public float GroundRate => _groundRate;

        public void SetGroundRate(float value)
        {
            _groundRate = value;
        }
        

        /// <summary>
        /// Latched by CheckBeyondEnemy and cleared only at reset.
        /// </summary>
        private bool _isBeyondEnemy;
        public bool IsBeyondEnemy => _isBeyondEnemy;
        
        public void SetIsBeyondEnemy(bool value)
        {
            _isBeyondEnemy = value;
        }
        
        
        /// <summary>
        /// Switches ChangeTimeScale from its enter-slow-motion branch to its leave-slow-motion
        /// branch.
        /// </summary>
        private bool _hasChangedTimeScale;
        public bool HasChangedTimeScale => _hasChangedTimeScale;

        public void SetHasChangedTimeScale(bool value)
        {
            _hasChangedTimeScale = value;
        }
        
        
        /// <summary>
        /// Once set, MoveArrow does nothing and Update takes its post-impact branch.
        /// </summary>
        private bool _hasCompletedMove;
        public bool HasCompletedMove => _hasCompletedMove;

        public void SetHasCompletedMove(bool value)
        {
            _hasCompletedMove = value;
        }
    }
    
    /// <summary>
    /// ShotInfo is a struct held by value. CreateCourse and AdjustSplineForLightningAim take it by
    /// ref so their writes land here. The camera mover takes it by in, a read-only reference.
    /// </summary>
    private ShotInfo _shotInfo;

    /// <summary>
    /// Read-only mirrors, so other components can read shot state without the setters.
    /// </summary>
    public float ArrowSpeed => _shotInfo.ArrowSpeed;
    public float SplineLength => _shotInfo.SplineLength;
    public Vector3 GoalPosition => _shotInfo.GoalPosition;
    public float CurrentSplineRate => _shotInfo.CurrentSplineRate;
    public float RisingStartRate => _shotInfo.RisingStartRate;
    public float RisingEndRate => _shotInfo.RisingEndRate;
    public bool IsFalling => _shotInfo.IsFalling;
    public bool HasCollidedOnSpline => _shotInfo.HasCollidedOnSpline;
    public bool HasCollidedWithMountainOnSpline => _shotInfo.HasCollidedWithMountainOnSpline;
    public int CollidedLayer => _shotInfo.CollidedLayer;
    public float CollidedRate => _shotInfo.CollidedRate;
    public float GroundRate => _shotInfo.GroundRate;
    public bool IsBeyondEnemy => _shotInfo.IsBeyondEnemy;
    public bool HasChangedTimeScale => _shotInfo.HasChangedTimeScale;
    public bool HasCompletedMove => _shotInfo.HasCompletedMove;
    public float RisingDuration => _risingDuration;
    public bool HasCalledOnEnemyHit => _hasCalledOnEnemyHit;
    

    // 定数
    private readonly int _groundLayer = 9;                          // 地面のレイヤー番号
    /// <summary>
    /// These numbers are compared with the bow's ray hit layer and with CollidedLayer.
    /// </summary>
    private readonly int _forestLayer = 11;                         // 森のレイヤー番号

    
    // 各種フラグ
    private bool _hasCalledOnEnemyHit;                              // 敵の当たった処理を呼んだかどうか
    /// <summary>
    /// Makes the course-building block in Update run once per shot; only the reset clears it.
    /// </summary>
    private bool _hasSetCourse;                                     // 曲線を生成したかどうか
    private bool _hasCameraStarted;                                 // カメラの動作が始まったかどうか
    private bool _hasHandledAfterMove;                              // 移動  完了後の処理を呼んだかどうか
    private bool _hasSetRisingData;                                 // 空に向かって上昇するときのデータを設定したかどうか
    /// <summary>
    /// Makes the aim-adjust decision once, at the end of the rise.
    /// </summary>
    private bool _hasSetAdjustAimFlagForLightning;                  // 雷スキルのエイム調整の判定を設定したかどうか
    private bool _shouldAdjustAimForLightning;                      // 空からのエイムを補正するかどうか
    /// <summary>
    /// When true, skill 1 falls through to normal rate progression and hit checks.
    /// </summary>
    private bool _hasRisedAndWaitDoneLightning;                     // 雷の上昇から振り下ろしまでの動作が完了したかどうか
    private bool _hasCalledFrictionAuraSetting;                     // 雷の光の設定関数を呼んだかどうか
    /// <summary>
    /// Latch so SetForestsActive(true) is called once per shot.
    /// </summary>
    private bool _isActiveForest;                                   // 森を表示しているかどうか
    
    
    // 矢に関する情報
    private float _shotScore;
    /// <summary>
    /// Written by CalculateShotScore and passed to OnEnemyHit.
    /// </summary>
    public float ShotScore
    {
        get => _shotScore;
        set => _shotScore = value;
    }
    
    
    // var
    private Transform _arrowTr;                                     // 矢のTransform
    private MeshRenderer _meshRenderer;                             // メッシュレンダラー
    /// <summary>
    /// Previous frame's Y, used by AddGravityForce. It starts at 0 and is reset to 0, so the first
    /// comparison is against 0 rather than the spawn height.
    /// </summary>
    private float _latestPosY;                                      // 最新のY座標
    private Vector3 _latestPosition;                                // 最後に記録した座標
    /// <summary>
    /// Seconds needed to cover the whole spline at the current speed. Each frame adds deltaTime
    /// divided by this; with length 200 and speed 100 it is 2 s, so a 0.02 s frame adds 0.01.
    /// </summary>
    private float _targetFlightTime;                                // 目標の飛行時間
    private Vector3 _initialPos;                                    // 矢の初期位置
    private Transform _mainCameraTr;                                // メインカメラのTransform
    private float _cameraStartElapsedTime;                          // カメラの開始までの経過時間
    private float _risingCount;                                     // 上昇した時間のカウンタ
    /// <summary>
    /// Rate at which the rise began; the rise lerps from it to RisingEndRate.
    /// </summary>
    private float _risingInitialPercentage;                         // 上昇を始めた時点の矢の軌道割合
    
    
    private void Awake()
    {
        // Caches the arrow, seeds speed and a full-length GroundRate, and hides the mesh until a
        // course exists.
        _arrowTr = GetComponent<Transform>();
        
        _shotInfo.SetArrowSpeed(_initialArrowSpeed);
        _shotInfo.SetGroundRate(1f);
        
        _meshRenderer = gameObject.GetComponent<MeshRenderer>();
        _latestPosition = transform.position;
        _initialPos = transform.position;
        
        // Requires a camera tagged MainCamera when Awake runs.
        _mainCameraTr = Camera.main.transform;
        
        if (_meshRenderer.enabled)
        {
            _meshRenderer.enabled = false;
        }
    }

    private void Update()
    {
        // The whole shot sequence is keyed on this flag; until it is set, the arrow idles.
        if (!_drawBowController.HasShotRay) return;
        
        // 曲線軌道の生成
        if (!_hasSetCourse)
        {
            // The latch is set first, so this block runs once per shot.
            _hasSetCourse = true;

            var rayHitLayer = _drawBowController.RayHitLayer;
            // A ray that hits ground or forest marks a spline collision before CreateCourse runs,
            // so the course creator receives these values in the same struct it fills.
            if (rayHitLayer == _groundLayer || rayHitLayer == _forestLayer)
            {
                _shotInfo.SetHasCollidedOnSpline(true);
                _shotInfo.SetCollidedLayer(_drawBowController.RayHitLayer);
            }
            
            // 曲線軌道を生成
            _arrowCourseCreator.CreateCourse(ref _shotInfo, _skillSelectManager.SelectedSkillNum, _playerLevelManager.PlayerLevel);
            
            // 矢の飛行パラメータを設定
            SetFlightInfo();
            
            // Runs after the course and flight time exist, so the camera gets a filled ShotInfo.
            _arrowCameraMover.SetCameraTarget(in _shotInfo);
            
            // Shown in the same frame that MoveArrow first places the arrow on the spline.
            _meshRenderer.enabled = true;
        }

        
        // 矢の軌道に従って矢を移動
        MoveArrow();
        
        // 矢の回転
        RotateArrowToMovementDirection();

        // 敵の後方に到達した時、敵に当たった後に時間を元に戻す
        ChangeTimeScale();

        // Once hit counting is done, only the camera and forest logic below stops. Movement,
        // rotation and time scale above keep running.
        if (_arrowHitController.IsHitCountDone) return;

        
        // 最後まで移動したときの処理
        if (!HasCompletedMove)
        {
            // 矢の初動に合わせてカメラを追従
            if (!_hasCameraStarted && _cameraStartElapsedTime < _cameraStartDelay)
            {
                // With a delay of 0 this block never runs, and the effect toggles here are
                // skipped.
                _cameraStartElapsedTime += Time.deltaTime;
                if (_cameraStartElapsedTime >= _cameraStartDelay)
                {
                    _hasCameraStarted = true;
                    
                    _saturatedLineController.SetEffectEnabled(true);
                    
                    _playerGround.SetActive(false);
                    _frontWall.SetActive(false);
                }

                return;
            }

            // 敵を超えたかどうかをチェック
            CheckBeyondEnemy();
            
            // カメラの移動
            _arrowCameraMover.UpdateFlightPositionAndLookAngle(in _shotInfo, _skillSelectManager.SelectedSkillNum);
            
            // 木の表示
            ShowMountainForests();
        }
        else
        {
            // After an enemy hit, the whole post-impact branch is skipped.
            if (_hasCalledOnEnemyHit) return;
            
            // 移動後の各種セットアップを一回だけ実行
#region 移動後の各種セットアップ
            if (!_hasHandledAfterMove)
            {
                _hasHandledAfterMove = true;
                
                // A forest impact forces forests on (the arrow has completed its move) and
                // brightens the light to 3; the reset restores 0.88.
                if (CollidedLayer == _forestLayer)
                {
                    ShowMountainForests();
                    
                    _directionalLight.intensity = 3;
                }
                
                // One last camera update at the final stop position before detaching.
                _arrowCameraMover.UpdateFlightPositionAndLookAngle(in _shotInfo, _skillSelectManager.SelectedSkillNum);
            
                // Cameraの親子関係を解除する
                if (_mainCameraTr.parent != null)
                {
                    // Detached so that later movement of the former parent no longer moves the
                    // camera.
                    _mainCameraTr.parent = null;
                }
                
                _arrowCameraMover.ShakeCamera();
            }
#endregion 


            // The post-impact camera motion starts only after the shaker reports its time was
            // counted.
            if (_perlinNoiseShaker.HasCountedCameraTime)
            {
                // 着弾後のカメラ演出
                _arrowCameraMover.UpdatePositionAndLookAngleAfterImpact();
            }
            
            // 矢の位置に応じて何か倍率をかけて木のシェーダーに適用。
            _arrowCourseCreator.UpdateTreeMaterialsRadius(_arrowTr, _mainCameraTr);
        }
    }
    
    
    // 弓を引いてから飛行するまでの間に使うパラメータのセットアップ
    private void SetFlightInfo()
    {
        // 目標の飛行時間を算出
        _targetFlightTime = SplineLength / ArrowSpeed;
    }

    
    // 矢を飛翔させる
    private void MoveArrow()
    {
        // 移動が完了している場合、以降の計算を行わない
        if (HasCompletedMove) return;
        
        
        // 落下中なら、その分速度を落とす
        AddGravityForce();

        
#region 曲線軌道上での矢の動きを制御
        var selectedSkillNum = _skillSelectManager.SelectedSkillNum;
        // The first case (not 1) takes every skill number except 1, including unknown ones, so the
        // default branch only ever sees skill 1.
        switch (selectedSkillNum)
        {
            // 火スキル
            // 雷スキル以外では、当たり判定を行う
            case not 1: 
                // 矢が地面に到達する前にヒットチェック判定
                if (_timeManager.IsSlowDown && !_arrowHitController.HasHitEnemy && !_hasCalledOnEnemyHit && CheckEnemyHit())
                {
                    // 敵のスコアを取得
                    _arrowHitController.OnEnemyHit(_shotScore);
                    // ヒットチェックを行ったフラグをセット
                    _hasCalledOnEnemyHit = true;
                }
            
                // 経過割合を速度と時間から割合で取得
                var rate = CurrentSplineRate + (1 / _targetFlightTime) * Time.deltaTime;
                // Hit checks happen before the advance, and CheckEnemyHit probes one step ahead.
                // Hits are only tested during slow motion and only until the first one.
                _shotInfo.SetCurrentSplineRate(rate);
                break;
            
            
            // 雷スキル時
            // 上昇しきっていない場合
            // 進行曲線に応じて上昇する
            // 上昇しきっている場合
            // 当たり判定を行う
            default:
                // 雷スキルならば、上昇が完了してから振り下ろしが始まるまでの間は進ませず、当たり判定はしない
                if (!_hasRisedAndWaitDoneLightning && CurrentSplineRate > RisingStartRate)
                {
                    var playerLv = _playerLevelManager.PlayerLevel;

                    // On the first frame past RisingStartRate, records the starting rate, zeroes
                    // the counter and fires the rising VFX and sound once.
                    if (!_hasSetRisingData)
                    {
                        _risingInitialPercentage = CurrentSplineRate;
                        _risingCount = 0;

                        _hasSetRisingData = true;

                        _vfxLightningShot.ChangeParamOnRising(0, 0.1f, playerLv);
                        _soundController.PlayShortLightningSound(playerLv, 0);
                    }

                    
                    // 上昇にあてる時間分をカウントする
                    _risingCount += Time.deltaTime;

                    // 上昇中の処理
                    // 現在の曲線割合をCountから計算して求めている
                    if (_risingCount < _risingDuration)
                    {
                        // Example: with duration 1 and a count of 0.5, the curve is sampled at 0.5
                        // and the rate is lerped that far from the starting rate toward
                        // RisingEndRate.
                        var normalizedRising = Mathf.Clamp01(_risingCount / _risingDuration);
                        normalizedRising = _risingCurve.Evaluate(normalizedRising);

                        _shotInfo.SetCurrentSplineRate(Mathf.Lerp(_risingInitialPercentage, RisingEndRate, normalizedRising));

                        
                        // 上昇が終わる直前から、精霊のキラキラを見せる
                        if (normalizedRising > 0.9f && !_hasCalledFrictionAuraSetting)
                        {
                            // Runs once, when the curve output passes 0.9. Sky effects start near
                            // the top of the rise, and the aura fade applies only to Spaceship.
                            if (playerLv == (int)TravelMode.Spaceship)
                            {
                                _frictionAuraController.DecreaseAlpha(0.5f);
                            }
                            
                            _vfxLightningShot.ChangeParamOnSky(0f, 0.5f, playerLv);
                            _saturatedLineController.ChangeAlpha(0f, 0f, 0.5f);

                            _soundController.PlayMiddleLightningSound(playerLv, 0.4f, 1f);
                            
                            _hasCalledFrictionAuraSetting = true;
                        }
                    }
                    // 上昇完了時点での位置と敵の位置で精霊がエイムを補正するかを判定する
                    else
                    {
                        // The decision uses the bow's aimed position, not the arrow's current
                        // position.
                        if (!_hasSetAdjustAimFlagForLightning)
                        {
                            _hasSetAdjustAimFlagForLightning = true;
                            
                            var aimPos = _drawBowController.AimedPosition;
                            var distance = _enemyTr.position - aimPos;
                            var sqrDistance = distance.sqrMagnitude;

                            // Any player level outside the three handled throws here.
                            var threshold = playerLv switch
                            {
                                (int)TravelMode.People => _lightningAdjustThreshold[0],
                                (int)TravelMode.Car => _lightningAdjustThreshold[1],
                                (int)TravelMode.Spaceship => _lightningAdjustThreshold[2],
                                _ => throw new ArgumentOutOfRangeException()
                            };
                            
                            _shouldAdjustAimForLightning = sqrDistance < threshold;
                        }

                        
                        // 上昇後、振り下ろし開始までのディレイ
                        var waitRisingDelay = playerLv switch
                        {
                            (int)TravelMode.People => _risingDelay,
                            (int)TravelMode.Car => _risingDelay,
                            _ => _risingDelay,
                        };
                        
                        // ディレイを終えていないならば、ここで終了
                        if (_risingCount - _risingDuration < waitRisingDelay)
                        {
                            // During the hover, enemy velocity is sampled each frame. The return
                            // also skips the stop check and the position write below, so the arrow
                            // holds its place. With duration 1 and delay 1, the strike begins once
                            // the count reaches 2 s.
                            _enemyController.SampleVelocity();
                            return;
                        }
                        
                        // From the next frame on, skill 1 takes the else branch and advances
                        // normally.
                        _hasRisedAndWaitDoneLightning = true;
                        
                        if (playerLv == (int)TravelMode.Spaceship)
                        {
                            _frictionAuraController.IncreaseAlpha(0.2f);
                        }
                            
                        _vfxLightningShot.ChangeParamOnStrike(0, 0.1f, playerLv);
                        _saturatedLineController.ChangeAlpha(0f, 1f, 0.2f);
                        
                        _soundController.PlayLightningStrikeSound(playerLv);
                        
                        _shotInfo.SetIsFalling(true);
                        
                        // 矢のスピードを上げる
                        var additionalSpeed = playerLv switch
                        {
                            // ここでは追加スピードを出さないでもらう
                            (int)TravelMode.People => 0,
                            (int)TravelMode.Car => _additionalStrikeSpeed * 0.3f,
                            (int)TravelMode.Spaceship => _additionalStrikeSpeed,
                            _ => throw new ArgumentOutOfRangeException()
                        };
                            
                        // Example: with 100 extra, Car gains 30 and a base speed of 100 becomes
                        // 130.
                        _shotInfo.SetArrowSpeed(ArrowSpeed + additionalSpeed);
                        
                        // Flight time is recomputed so the faster speed shortens every later rate
                        // step.
                        _targetFlightTime = SplineLength / ArrowSpeed;
                    

                        // 敵の動いた方向ベクトルN秒分が大外れなら、補正しない
                        if (!_shouldAdjustAimForLightning) return;
                        
                        // 敵の動いた方向ベクトルでBézierカーブを生成して、経過割合を算出
                        _enemyController.SwitchTracking(true);
                        // Tracking is switched on and the spline is rebuilt by ref from the
                        // smoothed enemy velocity. OnMoveComplete switches tracking off again.
                        _arrowCourseCreator.AdjustSplineForLightningAim(ref _shotInfo, _enemyController.GetSmoothedVelocity());
                    }
                }
                else
                {
                    // 矢が地面に到達する前にヒットチェック判定
                    if (_timeManager.IsSlowDown && !_arrowHitController.HasHitEnemy && !_hasCalledOnEnemyHit && CheckEnemyHit())
                    {
                        // 敵のスコアを取得
                        _arrowHitController.OnEnemyHit(_shotScore);
                        // ヒットチェックを行ったフラグをセット
                        _hasCalledOnEnemyHit = true;
                    }
                
                    // 経過割合を速度と時間から割合で取得
                    rate = CurrentSplineRate + (1 / _targetFlightTime) * Time.deltaTime;
                    // Reuses rate from the first case, which is legal because all switch sections
                    // share one scope.
                    _shotInfo.SetCurrentSplineRate(rate);
                }

                break;
        }
        
        
        // Example: a CollidedRate of 0.8 stops the arrow at 80% of the spline.
        var arrowStopRate = HasCollidedOnSpline ? CollidedRate : GroundRate; 
        
        // 最終的な位置を計算して、矢を移動
        if (CurrentSplineRate > arrowStopRate)
        {
            // Clamping puts the final position exactly at the stop point. The completion flag
            // makes OnMoveComplete run once, because MoveArrow returns early afterwards.
            _shotInfo.SetCurrentSplineRate(arrowStopRate);
            _shotInfo.SetHasCompletedMove(true);
            
            OnMoveComplete();
        }
        
        _arrowTr.position = _splineContainer.EvaluatePosition(CurrentSplineRate);
#endregion
    }
    
    
    
    // 矢の動き終了時の各種処理
    private void OnMoveComplete()
    {
        // Restores normal time if the arrow stopped while still slowed.
        if (_timeManager.IsSlowDown)
        {
            _timeManager.SetNormalTime();
        }
        
        _globalPostFXController.SetComponentActive<DepthOfField>(false);
        _globalPostFXController.SetComponentActive<MotionBlur>(false);
        
        _arrowHitController.PlayCollisionEffects();
        _enemyController.SwitchTracking(false);
        _saturatedLineController.SetEffectEnabled(false);

        // An arrow stuck in the forest without an enemy hit hides the mountain mesh; the reset
        // re-enables it.
        if (!_hasCalledOnEnemyHit && CollidedLayer == _forestLayer)
        {
            _mountainMesh.enabled = false;
        }
    }
    
    
    // 敵に衝突しているかどうかを判定
    private bool CheckEnemyHit()
    {
        // The probe sphere sits one frame step ahead on the spline, pushed along the arrow's
        // facing by forwardOffset. For skill 0 at People level, the offset is 0.13 and the radius
        // 0.02.
        var forwardOffset = GetEnemyCheckCollider(_skillSelectManager.SelectedSkillNum, _playerLevelManager.PlayerLevel)
            .forwardOffset;

        var offset = _arrowTr.forward * forwardOffset;
        
        
        var radius = GetEnemyCheckCollider(_skillSelectManager.SelectedSkillNum, _playerLevelManager.PlayerLevel)
            .radius;
        
        var splinePos = CurrentSplineRate + (1 / _targetFlightTime) * Time.deltaTime;
        var splineLocalPos = _splineContainer.EvaluatePosition(splinePos);

        var offsetSplinePos = (Vector3)splineLocalPos + offset;
        
        // A one-slot buffer is enough because only the hit count matters.
        var hitColliders = new Collider[1];
        var layerMask = 1 << LayerMask.NameToLayer("Enemy");
        var hasHit = Physics.OverlapSphereNonAlloc(offsetSplinePos, radius, hitColliders, layerMask) > 0;

        // On a hit, plays the VFX at the probe point, scores, shows the ground and wall again, and
        // marks the aim a success.
        if (hasHit)
        {
            _vfxEnemyHitController.Play(offsetSplinePos);
            CalculateShotScore();
            
            _playerGround.SetActive(true);
            _frontWall.SetActive(true);
            
            _elfAimParameterController.SetIsSuccess(true);
        }
        
        return hasHit;
    }
    
    
    // エイムスコアの計算
    // 当たり判定での隙間が点数に換算されにくくなるように調整
    private void CalculateShotScore()
    {
        var radius = GetEnemyCheckCollider(_skillSelectManager.SelectedSkillNum, _playerLevelManager.PlayerLevel)
            .radius;
        
        var maxDistance = 5f;
        // The cast starts 2 units behind the arrow and reaches 5 units forward, so it covers from
        // 2 behind to 3 ahead.
        var originPos = _arrowTr.position - _arrowTr.forward * 2;
        var direction = _arrowTr.forward;
        var layerMask = 1 << LayerMask.NameToLayer("Enemy");
        if (Physics.SphereCast(originPos, radius, direction, out var hit, maxDistance, layerMask))
        {
            var hitNormal = hit.normal;
            // The angle is 0 for a head-on hit and 90 for a grazing one. penaltyRate falls from 1
            // at 0 to 0 at 90 or more.
            var angleFromNormal = Vector3.Angle(direction, -hitNormal);
            var penaltyRate = Mathf.InverseLerp(90, 0, angleFromNormal); // 90度以上ならrate = 0
            
            var forward = _enemyEyeTr.forward;
            var dirEye = (hit.point - _enemyEyeTr.position).normalized;
            var eyeAngle = Vector3.Angle(forward, dirEye);
            // eyeRate is 1 when the hit point lies straight along the eye's forward and 0 at 60
            // degrees or more.
            var eyeRate = Mathf.InverseLerp(60, 0, eyeAngle);
            
            // A head-on hit scores 1 whatever eyeRate is, and a grazing hit scores eyeRate.
            // Example: 45 degrees gives 0.5, an eye angle of 30 gives 0.5, and Lerp(0.5, 1, 0.5)
            // is 0.75, so 75.
            var hitPosRate = Mathf.Lerp(eyeRate, 1, penaltyRate);
            _shotScore = hitPosRate * 100;
        }
        else
        {
            var desiredDir = (_enemyTr.position - _arrowTr.position).normalized;
            var angleToEnemy = Vector3.Angle(_arrowTr.forward, desiredDir);

            if (angleToEnemy > 90)
            {
                // Folds the angle so that facing directly away scores like facing directly at the
                // enemy.
                angleToEnemy = 180 - angleToEnemy;
            }

            var score = Mathf.InverseLerp(90, 0, angleToEnemy);
            // Example: 30 degrees gives 0.6667, rounded to 0.667, so 66.7.
            _shotScore = (float)Math.Round(score, 3) * 100;
        }

        // Saved under the current skill number.
        _scoreManager.SaveScore(_shotScore, _skillSelectManager.SelectedSkillNum);
    }
    
    
    // 重力を自前実装
    private void AddGravityForce()
    {
        var currentPosY = _arrowTr.position.y;

        // Gravity applies only on frames where Y fell since the previous call. With g = 9.80665
        // and dt = 0.02, speed grows by about 0.196 per frame, and the flight time shrinks to
        // match.
        if (currentPosY - _latestPosY < 0)
        {
            _shotInfo.SetArrowSpeed(ArrowSpeed + _gravityAcceleration * Time.deltaTime);
            
            // 目標の飛行時間を更新
            _targetFlightTime = SplineLength / ArrowSpeed;
        }
        
        _latestPosY = currentPosY;
    }
    

    // スキルとプレイヤーLVに応じて、当たり判定の前後位置と半径を変更
    private (float forwardOffset, float radius) GetEnemyCheckCollider(int skillNum, int playerLv)
    {
        // 火スキルの場合
        if (skillNum == 0)
        {
            // Any player level outside the three handled throws in these tables.
            var forwardOffset = playerLv switch
            {
                // 前から後ろに向かって削る感じ
                // 半径を大きくした時は、削らないと矢が敵に食い込む
                (int)TravelMode.People => 0.13f,
                (int)TravelMode.Car => 0.28f,
                (int)TravelMode.Spaceship => 0,
                _ => throw new ArgumentOutOfRangeException()
            };
            
            // 半径を小さくするスケールを変更した時は、ここの数値で納得させる
            var radius = playerLv switch
            {
                (int)TravelMode.People => 0.02f,
                (int)TravelMode.Car => 0.04f,
                (int)TravelMode.Spaceship => 0.3f,
                _ => throw new ArgumentOutOfRangeException()
            };
            
            return (forwardOffset, radius);
        }
        // 雷の時
        else if (skillNum == 1)
        {
            // Skill 1 uses one offset for all levels; only the radius varies.
            var forwardOffset = 0.115f; // SE再生ディレイ中に矢が飛行している速度*時間*0.01


            var radius = playerLv switch
            {
                (int)TravelMode.People => 0.03f,
                (int)TravelMode.Car => 0.12f,
                (int)TravelMode.Spaceship => 0.3f,
                _ => throw new ArgumentOutOfRangeException()
            };
            
            return (forwardOffset, radius);
        }
        // 風スキルの場合
        else if (skillNum == 2)
        {
            var forwardOffset = playerLv switch
            {
                (int)TravelMode.People => 0.14f,
                (int)TravelMode.Car => 0.12f,
                (int)TravelMode.Spaceship => 0,
                _ => throw new ArgumentOutOfRangeException()
            };
            
            var radius = playerLv switch
            {
                (int)TravelMode.People => 0.01f,
                (int)TravelMode.Car => 0.06f,
                (int)TravelMode.Spaceship => 0.2f,
                _ => throw new ArgumentOutOfRangeException()
            };
            
            return (forwardOffset, radius);
        }
        else
        {
            // Skill numbers other than 0, 1 and 2 get no offset and radius 0.02, and the player
            // level is not checked.
            var forwardOffset = 0f;
            
            var radius = 0.02f;
            return (forwardOffset, radius);
        }
    }
    
    
    // 矢の向いているベクトルを飛行方向に合わせる
    private void RotateArrowToMovementDirection()
    {
        var currentPosition = _arrowTr.position;
        // Uses the displacement since the last call. The last position is updated before the zero
        // check, so a frame without movement keeps the current rotation, as during the skill-1
        // hover.
        var movementDirection = currentPosition - _latestPosition;
        _latestPosition = currentPosition;

        // 移動していない場合は回転しない
        if (movementDirection == Vector3.zero) return;
        
        var rotation = Quaternion.LookRotation(movementDirection, Vector3.up);
        _arrowTr.rotation = rotation;
    }
    
    
    // 敵より遠くに到達したかどうか
    // スロー中なら移動方向を使い割合で、時間通常なら距離を使った方法でチェック
    private void CheckBeyondEnemy()
    {
        // 既に敵を超えていれば終了
        if (IsBeyondEnemy)
        {
            return;
        }
        
        // While slowed, only the facing test is used.
        if (_timeManager.IsSlowDown)
        {
            if (HasPassedEnemy())
            {
                _shotInfo.SetIsBeyondEnemy(true);
            }
        }
        else
        {
            // 基準点から敵までの距離
            var directionToEnemy = new Vector2(_enemyTr.position.x, _enemyTr.position.z) - 
                                   new Vector2(_arrowStartObjTr.position.x, _arrowStartObjTr.position.z);

            // Both distances are squared and measured on the XZ plane from the arrow start object,
            // so height is ignored.
            var distanceToEnemy = directionToEnemy.sqrMagnitude;
            
            
            // 基準点から矢までの距離
            var directionToArrow = new Vector2(_arrowTr.position.x, _arrowTr.position.z) - 
                                   new Vector2(_arrowStartObjTr.position.x, _arrowStartObjTr.position.z);

            var distanceToArrow = directionToArrow.sqrMagnitude;


            // 矢より敵が近くなったら
            if (distanceToEnemy < distanceToArrow && HasPassedEnemy())
            {
                _globalPostFXController.SetComponentActive<MotionBlur>(true);
                _globalPostFXController.SetFloatProperty<MotionBlur>(mb => mb.intensity, 1f, 0.05f, 0, onComplete: () =>
                {
                    _globalPostFXController.SetFloatProperty<MotionBlur>(mb => mb.intensity, 0f, 1f, onComplete: () =>
                    {
                        _globalPostFXController.SetComponentActive<MotionBlur>(false);
                    });
                });

                _shotInfo.SetIsBeyondEnemy(true);
            }
        }
    }
    private bool HasPassedEnemy()
    {
        var fwd = _arrowTr.forward;
        var toEnemy =_enemyTr.position - _arrowTr.position;

        // A negative dot product means the enemy lies behind the plane the arrow faces.
        return Vector3.Dot(fwd, toEnemy) < 0;
    }
    
    
    // 敵に到達したら（ヒット/スカに限らず）時間を戻す
    private void ChangeTimeScale()
    {
        if (!HasChangedTimeScale)
        {
            // Slow motion is never entered after the arrow has stopped.
            if (HasCompletedMove) return;

            var vec = _arrowTr.position - _enemyTr.position;
            var sqrMag = vec.sqrMagnitude;

            var slowFlagDist = _timeManager.SlowFlagDistance;

            // 雷スキル使用時は、スロー状態にする距離が違う
            if (_skillSelectManager.SelectedSkillNum == 1)
            {
                // Skill 1 overrides the time manager's trigger distance by player level.
                slowFlagDist = _playerLevelManager.PlayerLevel switch
                {
                    (int)TravelMode.People => 6,
                    (int)TravelMode.Car => 8,
                    (int)TravelMode.Spaceship => 10,
                    _ => throw new ArgumentOutOfRangeException()
                };
            }
            
            // Squared compare: a distance of 8 triggers below 64.
            if (sqrMag < slowFlagDist * slowFlagDist)
            {
                _timeManager.SlowDown();
                _shotInfo.SetHasChangedTimeScale(true);
            }
        }
        else
        {
            // The leave branch runs only while slowed; afterward this method does nothing for the
            // rest of the shot.
            if (!_timeManager.IsSlowDown) return;
            
            // Extra distance past the enemy before normal time returns. Unknown skill numbers
            // throw on every slowed frame.
            var additionalDist = _skillSelectManager.SelectedSkillNum switch
            {
                0 => 5f,
                1 => 7f,
                2 => 5f,
                _ => throw new ArgumentOutOfRangeException()
            };
            
            if (CompareDistance(additionalDist))
            {
                _timeManager.SetNormalTime();
                
                _globalPostFXController.SetChromaticAberration(0f, .2f, 0f, 0f);
                _globalPostFXController.SetComponentActive<DepthOfField>(false);

                // Only a miss gets the motion-blur pulse and the sound fade.
                if (!_arrowHitController.HasHitEnemy)
                {
                    _globalPostFXController.SetComponentActive<MotionBlur>(true);
                    _globalPostFXController.SetFloatProperty<MotionBlur>(mb => mb.intensity, 1f, 0.05f, 0, onComplete: () =>
                    {
                        _globalPostFXController.SetFloatProperty<MotionBlur>(mb => mb.intensity, 0f, 1f, onComplete: () =>
                        {
                            _globalPostFXController.SetComponentActive<MotionBlur>(false);
                        });
                    });
                    
                    _soundController.FadeOutCurrentSound(1f, 0f);
                }
            }
        }
    }
    
    
    private bool CompareDistance(float additionalDist)
    {
        // Builds a point additionalDist beyond the enemy on the line from the start object and
        // compares squared 3D distances from that start. Example: enemy at 20 plus 5 gives 625,
        // and an arrow at 26 gives 676, so the result is true.
        var digOutDist = _enemyTr.position - _arrowStartObjTr.position;
        var digDist = digOutDist.normalized * additionalDist;

        var totalDist = digOutDist + digDist;
        var enemyDistSqr = totalDist.sqrMagnitude;

        var vector = _arrowTr.position - _arrowStartObjTr.position;
        var arrowDistSqr = vector.sqrMagnitude;

        return arrowDistSqr > enemyDistSqr;
    }

    
    // 矢が落下またはカメラとメッシュが衝突したときに、木々のPrefabを動かす
    private void ShowMountainForests()
    {
        // No forests after an enemy hit, or without a mountain collision on the spline.
        if (_isActiveForest || _hasCalledOnEnemyHit || !HasCollidedWithMountainOnSpline) return;

        // For goals higher than 40, activation waits on the camera mover's frustum check.
        if (GoalPosition.y > 40)
        {
            if (_arrowCameraMover.IsFrastumContainsCamera())
            {
                _isActiveForest = true;
                _arrowCourseCreator.SetForestsActive(true);
            }
        }
        else
        {
            // Skills 0 and 2 wait for a rate of 0.2, skill 1 waits for the strike, and other
            // skills throw.
            switch (_skillSelectManager.SelectedSkillNum)
            {
                case 0:
                case 2:
                    if (CurrentSplineRate < 0.2f) return;
                    break;
                case 1:
                    if (!IsFalling) return;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            if (_meshInsideChecker.IsInside())
            {
                _isActiveForest = true;
                _arrowCourseCreator.SetForestsActive(true);
            }
        }

        // Once the arrow has stopped, forests are forced on if nothing above activated them.
        if (HasCompletedMove && !_isActiveForest)
        {
            _isActiveForest = true;
            _arrowCourseCreator.SetForestsActive(true);
        }
    }
    
    
    // 攻撃フェーズ開始時に矢の情報を初期化
    public void ResetAtBattlePhaseStart()
    {
        // Must run before each new shot, because every latch above stays set until cleared here.
        _arrowTr.position = _initialPos;
        _latestPosition = _arrowTr.position;
        _latestPosY = 0;

        _shotInfo.SetArrowSpeed(_initialArrowSpeed);
        _shotInfo.SetCurrentSplineRate(0);
        _shotInfo.SetSplineLength(0);
        _shotInfo.SetHasCollidedOnSpline(false);
        _shotInfo.SetHasCollidedWithMountainOnSpline(false);
        _shotInfo.SetCollidedLayer(0);
        // Both stop rates go back to 1, so the next spline runs full length unless the course
        // creator changes them.
        _shotInfo.SetCollidedRate(1);
        _shotInfo.SetGroundRate(1);
        _shotInfo.SetHasChangedTimeScale(false);
        _shotInfo.SetIsBeyondEnemy(false);
        _shotInfo.SetRisingStartRate(0);
        _shotInfo.SetRisingEndRate(0);
        _shotInfo.SetIsFalling(false);
        _shotInfo.SetHasCompletedMove(false);

        _targetFlightTime = 0f;
        
        _hasSetCourse = false;
        _hasCameraStarted = false;
        // Hidden until the next course is built in Update.
        _meshRenderer.enabled = false;
        _cameraStartElapsedTime = 0f;
        _hasHandledAfterMove = false;
        _hasSetRisingData = false;
        _hasSetAdjustAimFlagForLightning = false;
        _shouldAdjustAimForLightning = false;
        _hasRisedAndWaitDoneLightning = false;
        _risingCount = 0;
        _hasCalledOnEnemyHit = false;
        _hasCalledFrictionAuraSetting = false;
        
        _shotScore = 0;
        _isActiveForest = false;

        _playerGround.SetActive(true);
        _frontWall.SetActive(true);

        _mountainMesh.enabled = true;

        // Undoes the intensity of 3 set on a forest impact.
        _directionalLight.intensity = 0.88f;
    }
}
