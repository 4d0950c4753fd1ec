/*
 * Builds a Unity spline course for an arrow shot, finds where that course first meets terrain, and
 * places forest objects at the impact point. CreateCourse runs the steps in a fixed order.
 * CreateSpline shapes the curve for the chosen skill, GetCollisionCheckRates narrows the span to
 * test using a quad in the XZ plane, and CheckCollisionOnSpline steps capsules along that span,
 * handing hits to ReCheckCollisionOnSpline for a fine sphere-and-ray search; results are written
 * into the caller's ShotInfo by reference. SetEndForest then places near and far forest objects
 * whose bark materials UpdateTreeMaterialsRadius keeps updating. AdjustSplineForLightningAim
 * re-aims the final knot at a predicted enemy position and repeats the collision and forest steps,
 * and ResetAtBattlePhaseStart destroys the forest objects and clears the shared state.
 */
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Splines;
using Random = UnityEngine.Random;

public class ArrowCourseCreator : MonoBehaviour
{
    /// <summary>
    /// Impact point from the latest CreateCourse or AdjustSplineForLightningAim call;
    /// ResetAtBattlePhaseStart sets it back to zero.
    /// </summary>
    public Vector3 ForestPosition => _forestPostion;
    
    [Header("(炎)スプラインのRelayPosition（中継地点）に関する設定")]
    [SerializeField] private float _spYRangeMin = 0.2f;
    [SerializeField] private float _spYRangeMax = 0.35f;
    /// <summary>
    /// Sideways spread of the middle knot as a fraction of the start-to-aim distance, applied as
    /// plus or minus this value; it is narrowed when the aim point is below height 100.
    /// </summary>
    [SerializeField] private float _spXRange = 0.12f;
    /// <summary>
    /// Cap on how far past the aim point the end knot may go: when reaching the ground plane y = 0
    /// would take longer than this, the end knot is placed this far from the aim point and dropped
    /// to y = 0.
    /// </summary>
    [SerializeField] private float _spEndPosDistance = 200f;

    [Header("(風)スプラインのRelayPosition（中継地点）に関する設定")] 
    [SerializeField][Range(0, 1)] private float _windRelayRateMax = 0.6f;
    [SerializeField][Range(0, 1)] private float _windRelayRateMin = 0.2f;
    /// <summary>
    /// Offsets of the first wind relay knot. It is pushed right and up by these amounts and later
    /// lowered by the adjust distance, never below height 14.
    /// </summary>
    [SerializeField] private float _windRelayRightDistance = 100f;
    [SerializeField] private float _windRelayUpDistance = 50f;
    [SerializeField] private float _windAdjustRelayDownDistance = 100f;

    /// <summary>
    /// Corners of the XZ quad in which the second wind relay knot is searched for; their positions
    /// are copied once in Start.
    /// </summary>
    [SerializeField] private Transform _windSecondRelayTrA;
    [SerializeField] private Transform _windSecondRelayTrB;
    [SerializeField] private Transform _windSecondRelayTrC;
    [SerializeField] private Transform _windSecondRelayTrD;
    
    [Header("スプライン上の当たり判定をテェックするエリアを成す4点")]
    [SerializeField] private Transform _collisionCheckTransformA;
    [SerializeField] private Transform _collisionCheckTransformB;
    [SerializeField] private Transform _collisionCheckTransformC;
    [SerializeField] private Transform _collisionCheckTransformD;
    
    [Space]
    [SerializeField] private SplineContainer _splineContainer;
    [SerializeField] private DrawBowController _drawBowController;
    
    /// <summary>
    /// Enemy position used by the flame shot to start its rise earlier and by the lightning
    /// adjustment to predict the intercept point.
    /// </summary>
    [SerializeField] private Transform _enemyTr;
    [SerializeField] private Transform _arrowStartObjTr;
    
    /// <summary>
    /// Prefabs instantiated the first time SetEndForest runs; the instances are reused until
    /// ResetAtBattlePhaseStart destroys them.
    /// </summary>
    [SerializeField] private GameObject _endPosObjNearPrefab;
    [SerializeField] private GameObject _endPosObjFarPrefab;
    private Vector3 _forestPostion;
    
    private GameObject _endPosObjNear;
    private GameObject _endPosObjFar;

    /// <summary>
    /// Surface normal of the last mountain-type impact, used to tilt the forest objects; it keeps
    /// its old value when the follow-up raycast misses.
    /// </summary>
    private Vector3 _collisionNormalOnSpline;
    
    /// <summary>
    /// Built in Start from the ground and forest layer numbers; every overlap and raycast in this
    /// class filters by it.
    /// </summary>
    private LayerMask _terrainLayerMask;

    private Vector3 _windSecondRelayPointA;
    private Vector3 _windSecondRelayPointB;
    private Vector3 _windSecondRelayPointC;
    private Vector3 _windSecondRelayPointD;
    
    private Vector3 _collisionCheckPointA;
    private Vector3 _collisionCheckPointB;
    private Vector3 _collisionCheckPointC;
    private Vector3 _collisionCheckPointD;

    private readonly int _groundLayer = 9;
    private readonly int _forestLayer = 11;
    /// <summary>
    /// Forest impacts below this height get forest objects, and it is also the upper height bound
    /// for a mountain hit in CheckCollidedWithMountain.
    /// </summary>
    private readonly float _forestGenerationHeightThreshold = 62f;

    /// <summary>
    /// First material of each child of the near forest object, collected in SetEndForest for
    /// UpdateTreeMaterialsRadius; only ResetAtBattlePhaseStart clears it.
    /// </summary>
    private List<Material> _barkMaterials = new List<Material>();
    
    
    // DEBUG　
    private Vector3 cpointStart;
    /// <summary>
    /// Capsule ends of the latest coarse check and the positions where that check found overlaps.
    /// </summary>
    private Vector3 cpointEnd;
    private List<Vector3> cpoints = new List<Vector3>();
    
    
    /// <summary>
    /// Fine-search samples plus the latest sphere hit, ray hit and nearest spline point, the last
    /// three drawn by OnDrawGizmos.
    /// </summary>
    private Vector3 reCPoint;
    private List<Vector3> reCPoints = new List<Vector3>();
    
    private Vector3 reRayHitPoint;
    private Vector3 reNearestPoint;
    
    /// <summary>
    /// Span and end positions of the last collision scan; the two positions are drawn as gizmos.
    /// </summary>
    private float debugStartRatio;
    private float debugEndRatio;
    private Vector3 checkStartPosition;
    private Vector3 checkEndPosition;
    
    private void Start()
    {
        // Layers 9 and 11 give the mask (1 << 9) | (1 << 11) = 512 + 2048 = 2560.
        _terrainLayerMask = (1 << _groundLayer) | (1 << _forestLayer);

        // Positions are copied once, so moving these transforms after Start has no effect on later
        // courses.
        _windSecondRelayPointA = _windSecondRelayTrA.position;
        _windSecondRelayPointB = _windSecondRelayTrB.position;
        _windSecondRelayPointC = _windSecondRelayTrC.position;
        _windSecondRelayPointD = _windSecondRelayTrD.position;
        
        _collisionCheckPointA = _collisionCheckTransformA.position;
        _collisionCheckPointB = _collisionCheckTransformB.position;
        _collisionCheckPointC = _collisionCheckTransformC.position;
        _collisionCheckPointD = _collisionCheckTransformD.position;
    }

    /// <summary>
    /// Runs one shot from start to finish: shape the spline, find the impact, place the forest.
    /// skillNum 0, 1 or 2 selects the shape, and any other value leaves the spline cleared with no
    /// knots. The flame shot throws ArgumentOutOfRangeException unless playerLv is 0, 1 or 2.
    /// </summary>
    public void CreateCourse(ref ArrowController.ShotInfo shotInfo, int skillNum, int playerLv)
    {
        CreateSpline(ref shotInfo, skillNum, playerLv);
        
        // Must follow CreateSpline. It stores the new spline length in shotInfo, and every scan
        // below converts its fixed step distances into rates using that length.
        var (startRate, endRate) = GetCollisionCheckRates(ref shotInfo);
        CheckCollisionOnSpline(ref shotInfo, startRate, endRate);
        
        if (shotInfo.HasCollidedOnSpline is false)
        {
            // When the main span found nothing, the last tenth of the spline is scanned in end
            // mode. That mode records a ground rate instead of a collision and falls back to rate
            // 1 if nothing is hit.
            CheckCollisionOnSpline(ref shotInfo, 0.9f, 1f ,true);
        }
        
        // Picks the rate from whichever search succeeded; end mode leaves HasCollidedOnSpline
        // false, so GroundRate is used.
        var hitRate = shotInfo.HasCollidedOnSpline ? shotInfo.CollidedRate: shotInfo.GroundRate;
        _forestPostion = _splineContainer.EvaluatePosition(hitRate);
        

        // Mountain hits sink the forest 0.5 units along the surface normal with shadows off, then
        // hide both forest objects.
        if (shotInfo.HasCollidedWithMountainOnSpline)
        {
            SetEndForest(_forestPostion, -0.5f, _collisionNormalOnSpline, false);
            SetForestsActive(false);
        }
        else
        {
            if (shotInfo.CollidedLayer == _forestLayer && shotInfo.GoalPosition.y < _forestGenerationHeightThreshold)
            {
                // Sinks the forest 0.2 units, or only down to y = 0 when the impact is lower. For
                // example, y = 5 gives -0.2 and y = 0.1 gives -0.1, while y = -1 gives 1, which
                // Min turns into 0, so the offset is never positive.
                float offsetDistance = _forestPostion.y > 0.2f ? - 0.2f : - _forestPostion.y;
                offsetDistance = Mathf.Min(0f, offsetDistance);
                SetEndForest(_forestPostion, offsetDistance, Vector3.up, true);
            }
        }
    }
    
    /// <summary>
    /// Rebuilds the container's spline from scratch, adding knots in world coordinates taken from
    /// the start object and the bow's aimed position. skillNum 0 builds a lifted, jittered arc, 1 a
    /// flame curve that swerves near the end, and 2 a wind curve bent through relay knots.
    /// </summary>
    private void CreateSpline(ref ArrowController.ShotInfo shotInfo,int skillNum, int playerLv)
    {
        var spline = _splineContainer.Spline;
        var startPos = _arrowStartObjTr.position;
        var aimPos = _drawBowController.AimedPosition;

        var plTr = _splineContainer.gameObject.transform;
        // Moving the container to the origin keeps the world positions written into knots from
        // being shifted by the container's own position.
        plTr.position = default;

        spline.Clear();
        spline.Closed = false;
        
        
        
        // 通常弓矢の場合にコース上に中継地点を作る
        if (skillNum is 0)
        {
            // コースの始点と終点に knot（結び目）を追加
            spline.Add(new BezierKnot(startPos));
            spline.Add(new BezierKnot(aimPos));
        
            // The spline is still a straight line here, so rate 0.6 is the point 60 percent of the
            // way to the aim point; its frame orients the offsets below.
            float rate = 0.6f;
            _splineContainer.Evaluate(rate, out float3 splinePosition, out float3 forward, out float3 up);
            spline.Insert(1, new BezierKnot(splinePosition));

            // === 新しいkont挿入処理 ===
            float minX = -_spXRange;
            float maxX = _spXRange;

            // 原点距離が近い場合はより狭い値幅でランダムXを生成したい
            if (aimPos.y < 100)
            {
                // With aimPos.y = 50 the factor is 0.5, so the default spread of ±0.12 becomes
                // ±0.06.
                float differenceRate = aimPos.y * 0.01f;
                
                minX *= differenceRate;
                maxX *= differenceRate;
            }
            
            // The sideways offset scales with shot length: a 100-unit shot with spread 0.12 moves
            // the knot up to 12 units to either side.
            float randomX = Vector3.Distance(startPos, aimPos) * Random.Range(minX, maxX);
            float upMagnitude = aimPos.y * Random.Range(_spYRangeMin, _spYRangeMax);

            // The cross of up and forward is perpendicular to both and serves as the sideways axis
            // for the offset.
            Vector3 crossXZ = Vector3.Cross(up, forward);
            Vector3 horizontalDirection = crossXZ.normalized;

            Vector3 newPosition = (Vector3)splinePosition + horizontalDirection * randomX + (Vector3)up * upMagnitude;
            BezierKnot knot = spline[1];
            knot.Position = newPosition;
            spline[1] = knot;
            
            spline.SetTangentMode(TangentMode.AutoSmooth);
            spline.SetTangentMode(0, TangentMode.Linear, BezierTangent.Out);

            // --- splinePositionからスプライン上の最も近い位置を探します ---
            // （法線や上ベクトルは、新たに挿入したknotの位置情報から取得）
            SplineUtility.GetNearestPoint(spline, newPosition, out float3 closestPoint, out float t);
            
            // 1. t位置での接線ベクトルを求める（スプラインの進行方向）
            Vector3 tangent = _splineContainer.EvaluateTangent(t);

            Vector3 upDirection = Vector3.forward * 240;
            
            // 240 squared is 57600, so a 120-unit shot gives distanceRate 14400 / 57600 = 0.25,
            // and any shot of 240 units or more gives 1.
            float sqr = upDirection.sqrMagnitude;
            
            Vector3 diff = aimPos - startPos;
            float distanceRate = Mathf.Clamp01(diff.sqrMagnitude / sqr);

            // 3. 結果のお好みのスカラー倍する（tangentの絶対値調整）
            float scalar = 0.55f;
            // EvaluateTangent returns the curve derivative rather than a unit vector, so its
            // length grows with the spline. With distanceRate 0.25 it is scaled by 0.55 × 0.25 =
            // 0.1375.
            tangent *= scalar * distanceRate;

            // 4. tangentを knot の位置に移動（平行移動）
            Vector3 shiftedKnotPosition = newPosition + tangent;
            // The end knot extends the line from the shifted knot through the aim point, so the
            // course keeps its heading past the target.
            Vector3 directionToTarget = (aimPos - shiftedKnotPosition).normalized;

            // Distance along directionToTarget from the shifted knot down to the plane y = 0; for
            // example, height 30 with a direction y of -0.3 gives 100.
            float tToTargetY = shiftedKnotPosition.y / -directionToTarget.y;

            if (tToTargetY <= _spEndPosDistance)
            {
                Vector3 posOnBorderY = shiftedKnotPosition + directionToTarget * tToTargetY;
                spline.Add(new BezierKnot(posOnBorderY));
            }
            else
            {
                // This fallback is measured from the aim point, not the shifted knot, and is then
                // flattened onto y = 0.
                Vector3 endPos = aimPos + directionToTarget * _spEndPosDistance;
                endPos.y = 0;
                spline.Add(new BezierKnot(endPos));
            }

            // 通常弓矢の曲線を滑らかにするための設定
            spline.SetTangentMode(TangentMode.AutoSmooth);
            spline.SetTangentMode(0, TangentMode.Linear, BezierTangent.Out);
            // 最後の制御点が残る問題を解消するコード
            int splineCount = SplineUtility.GetCurveCount(spline);
            // For an open spline the curve count equals the last knot's index, so this makes the
            // end knot's out-tangent linear.
            spline.SetTangentMode(splineCount, TangentMode.Linear, BezierTangent.Out);
        }
        
        // 炎属性スキルの場合に曲線を描く
        else if (skillNum is 1)
        {
            // The flame swerve happens between 80 and 85 percent of the straight start-to-aim
            // line.
            float riseStartRate = 0.8f;
            float riseEndRate = riseStartRate + 0.05f;
            
            const float flameDistanceOffset = 210f;
            var closeEnemyDistance = Vector3.Distance(startPos, _enemyTr.position);
            // Applies only when the enemy is closer than 210 units. If the enemy also lies near
            // the 0.8 point (scaled distance within 15, so an actual distance up to 18.75), the
            // swerve starts earlier, at 0.7.
            if (closeEnemyDistance < flameDistanceOffset)
            {
                Vector3 flameCenter = Vector3.Lerp(startPos, aimPos, riseStartRate);
                var distanceEnemyFromCenter = Vector3.Distance(_enemyTr.position, flameCenter) * riseStartRate;
                var flameRange = 15f;
                if(distanceEnemyFromCenter <= flameRange && distanceEnemyFromCenter >= -flameRange)
                {
                    riseStartRate = 0.7f;
                }
            }
                
            // ベジェ曲線のための中間地点を作成
            Vector3 playerPosOnLine = Vector3.Lerp(startPos, aimPos, riseStartRate);
            Vector3 playerPos2ndRelayPos = Vector3.Lerp(startPos, aimPos, riseEndRate);
            
            // コースの始点と終点に knot（結び目）を追加
            spline.Add(new BezierKnot(startPos));
            spline.Add(new BezierKnot(playerPosOnLine));
            spline.Add(new BezierKnot(playerPos2ndRelayPos));
            spline.Add(new BezierKnot(aimPos));
            
            // 水平方向に少し離した 2 点目を生成
            Vector3 diff = aimPos - startPos;
            // Mapping (x, z) to (z, -x) gives the horizontal perpendicular. For a shot along +z,
            // (0, 0, 1), it is (1, 0, 0), so subtracting it below shifts the curve point toward
            // -x.
            Vector3 horizontalDir = new Vector3(diff.z, 0f, -diff.x); // Y軸回転で90度回転
            horizontalDir.Normalize();
                
            // Swerve size by level 0, 1, 2: 10, 20, 40 units sideways and 50, 80, 120 units up;
            // any other level throws.
            switch (playerLv)
            {
                case 0:
                    horizontalDir *= 10f; // LVが低い場合は水平方向を少なくする
                    break;
                case 1:
                    horizontalDir *= 20; 
                    break;
                case 2:
                    horizontalDir *= 40; 
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            
            Vector3 verticalDir;
            switch (playerLv)
            {
                case 0:
                    verticalDir = Vector3.up * 50; 
                    break;
                case 1:
                    verticalDir = Vector3.up * 80; 
                    break;
                case 2:
                    verticalDir = Vector3.up * 120; 
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            
            // Replaces the knot at 85 percent, so the curve bends up and sideways there before
            // heading to the aim point.
            Vector3 curvePointPosition = playerPos2ndRelayPos - horizontalDir + verticalDir;
            
            // 2nd Relay Knot を set
            spline[2] = new BezierKnot(curvePointPosition);

            Vector3 curveToTargetDiff = aimPos - curvePointPosition;
            Vector3 directionToTarget = curveToTargetDiff.normalized;

            // Same ground-plane extension as the normal shot, but with no distance cap.
            float tToTargetY = curvePointPosition.y / -directionToTarget.y;
            Vector3 posOnBorderY = curvePointPosition + directionToTarget * tToTargetY;

            spline.Add(new BezierKnot(posOnBorderY));

            // There are five knots here, so the curve count is four, and the two AutoSmooth calls
            // smooth knot 3 (the aim point) and knot 2 (the curve point).
            spline.SetTangentMode(TangentMode.Linear);
            // 最後の制御点が残る問題を解消するコード
            int splineCount = SplineUtility.GetCurveCount(spline);
            spline.SetTangentMode(splineCount - 1, TangentMode.AutoSmooth, BezierTangent.Out);
            spline.SetTangentMode(splineCount - 2, TangentMode.AutoSmooth, BezierTangent.Out);
            
            // collider先の上昇修正rateを計算
            SplineUtility.GetNearestPoint(spline, curvePointPosition, out _, out float tPre);
            
            // The path from the start to the curve point, whose rate is tPre, is resampled into 50
            // jittered points.
            int detailedPointsCount = 50;
            Vector3[] detailedPoints = new Vector3[detailedPointsCount];
            
            for (int i = 0; i < detailedPointsCount; i++)
            {
                // Samples run from 0 up to tPre × 49/50, so the curve point itself is not among
                // them.
                float t1 = tPre / detailedPointsCount * i;
                
                float baseRandomX;

                // Jitter grows with level: ±0.01, ±0.05 or ±0.3 units on each of the sideways and
                // up axes.
                switch (playerLv)
                {
                    case 0:
                        baseRandomX = 0.01f;
                        break;
                    case 1:
                        baseRandomX = 0.05f;
                        break;
                    case 2:
                        baseRandomX = 0.3f;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                
                var randomX = Random.Range(-baseRandomX, baseRandomX);
                var randomY = Random.Range(-baseRandomX, baseRandomX);

                _splineContainer.Evaluate(t1, out var position, out var tangent, out var up1);
                var pos = (Vector3)position;
                var tan = (Vector3)tangent;
                var r = (Vector3)up1;

                var tanNormalized = tan.normalized;
                
                var crossDir = Vector3.Cross(up1, tanNormalized);
                var randomDir = crossDir.normalized * randomX + r * randomY;

                var newPos = pos + randomDir;

                detailedPoints[i] = newPos;
                
                // The first sample keeps its exact position, so the course still starts at the
                // bow.
                if (i == 0)
                {
                    detailedPoints[0] = pos;
                }
            }
            
            // Read before Clear, because the end point is lost once the spline is rebuilt.
            var pointLast = _splineContainer.EvaluatePosition(1);
            
            // The rebuilt spline has 52 knots: the 50 samples, the curve point and the ground end
            // point.
            spline.Clear();
            for (int i = 0; i < detailedPoints.Length; i++)
            {
                spline.Add(new BezierKnot(detailedPoints[i]));
            }

            spline.Add(new BezierKnot(curvePointPosition));

            spline.Add(new BezierKnot(pointLast));
            
            spline.SetTangentMode(TangentMode.Linear);
            splineCount = SplineUtility.GetCurveCount(spline);
            // With 52 knots the curve count is 51, so this smooths the out-tangent of knot 49, the
            // last jittered sample.
            spline.SetTangentMode(splineCount - 2, TangentMode.AutoSmooth, BezierTangent.Out);
            
            
            // 登り判定（最初に大きく上方向に伸びたノットのratioを知る）
            for (int i = 0; i < detailedPointsCount; i++)
            {
                // Checks the 50 segments leading into the curve point for the first whose unit
                // direction has a y more than 0.5 above that of the overall shot direction. That
                // segment's start rate is recorded as where the rise begins.
                var segment = (Vector3)(spline[i + 1].Position - spline[i].Position);
                var segmentNormalized = segment.normalized;
                
                if (segmentNormalized.y - diff.normalized.y > 0.5f)
                {
                    SplineUtility.GetNearestPoint(spline, spline[i].Position, out _, out var tEnt);
                    shotInfo.SetRisingStartRate(tEnt);
                    break;
                }
            }
            
            // When no segment qualified and the stored value is 0, the rise start defaults to rate
            // 0.3.
            if (shotInfo.RisingStartRate == 0)
            {
                shotInfo.SetRisingStartRate(0.3f);
            }
            
            // Nearest-point search with resolution 3 and 5 iterations; the curve point's rate
            // marks where the rise ends.
            SplineUtility.GetNearestPoint(spline, curvePointPosition, out _, out var tPos, 3, 5);
            shotInfo.SetRisingEndRate(tPos);
        }
        // 疾風属性スキルの場合
        else if (skillNum is 2)
        {
            spline.Add(new BezierKnot(startPos));
            spline.Add(new BezierKnot(aimPos));
            
            // 想定固定ベクトル
            Vector3 fixedVector = Quaternion.Euler(new Vector3(0,5.79f, 0)) * Vector3.forward;
            
            // 狙った位置に対してのベクトル
            Vector3 playerAimABVector = aimPos - startPos;
            
            // 正規化して比較できるように
            Vector2 fixedVector2 = new Vector2(fixedVector.x, fixedVector.z).normalized;
            // Headings are compared in XZ only, so the aim height does not affect the angle
            // against the reference heading (forward turned 5.79 degrees about Y).
            Vector2 playerAimABVector2 = new Vector2(playerAimABVector.x, playerAimABVector.z).normalized;
            
            // 符号付きの差分角度を求める 範囲が−180 ~ 180になってしまうので、0 ~ 10に修正する
            // fixedVector2からplayerAimABVector2へどちらに回転するかを示している
            float signedAngle = Vector2.SignedAngle(fixedVector2, playerAimABVector2);
            
            // 符号付きの差分角度が0~10の時、0~1が出力される
            float maxTriggeredAngle = Mathf.InverseLerp(0f, 10f, signedAngle);
            
            // 求めた割合を使って、ratioを求める
            float relayRate = Mathf.Lerp(_windRelayRateMax, _windRelayRateMin, maxTriggeredAngle);

            // Vector2.SignedAngle is positive for counterclockwise turns. For example, 5 degrees
            // gives 0.5 and a relay rate of Lerp(0.6, 0.2, 0.5) = 0.4; evaluated on the
            // still-straight spline, this is the point 40 percent of the way.
            _splineContainer.Evaluate(relayRate, out var plRelayP, out var plRelayTan, out var plRelayUp);
            
            spline.Insert(1, new BezierKnot(plRelayP));
            
            // The relay takes the aim point's height, and Cross(up, tangent) gives the right-hand
            // axis for the offsets below.
            Vector3 firstRelayPos = new Vector3(plRelayP.x, aimPos.y, plRelayP.z);

            Vector3 plVec = Vector3.Cross(plRelayUp, plRelayTan);
            Vector3 rightVec = plVec.normalized;
            
            // 中継地点1つ目の座標を調整
            firstRelayPos += rightVec * _windRelayRightDistance +  Vector3.up * _windRelayUpDistance;
            
            // set first relay position
            BezierKnot firstRelayPosKnot = spline[1];
            firstRelayPosKnot.Position = firstRelayPos;
            spline[1] = firstRelayPosKnot;

            spline.SetTangentMode(TangentMode.AutoSmooth);
            spline.SetTangentMode(0, TangentMode.Linear, BezierTangent.Out);

            // --- firstRelayPosからスプライン上の最も近い位置を探します ---
            SplineUtility.GetNearestPoint(spline, firstRelayPos, out _, out var t);
            // Same end-knot construction as the normal shot, but driven from the first relay
            // instead of a random middle knot.
            Vector3 tangent = _splineContainer.EvaluateTangent(t);
            
            Vector3 upDirection = Vector3.forward * 240;
            
            float sqr = upDirection.sqrMagnitude;
            
            Vector3 diff = aimPos - startPos;
            float distanceRate = Mathf.Clamp01(diff.sqrMagnitude / sqr);
            
            float scalar = 0.55f;
            tangent *= scalar * distanceRate;
            
            Vector3 shiftedKnotPosition = firstRelayPos + tangent;
            Vector3 directionToTarget = (aimPos - shiftedKnotPosition).normalized;

            float tToTargetY = shiftedKnotPosition.y / -directionToTarget.y;
            
            // スプライン先の制御点の座標を決める
            if (tToTargetY <= _spEndPosDistance)
            {
                Vector3 posOnBorderY = shiftedKnotPosition + directionToTarget * tToTargetY;
                spline.Add(new BezierKnot(posOnBorderY));
            }
            else
            {
                Vector3 endPos = aimPos + directionToTarget * _spEndPosDistance;
                endPos.y = 0;
                spline.Add(new BezierKnot(endPos));
            }

            
            // Below aim height 100, a second relay is searched for inside the wind quad, starting
            // 75 percent of the way from the first relay's rate to the aim point's rate.
            if (aimPos.y < 100)
            {
                SplineUtility.GetNearestPoint(spline, firstRelayPos, out _, out var tFirstOnSpline, 3, 5);
                SplineUtility.GetNearestPoint(spline, aimPos, out _, out var tAimPosOnSpline, 3, 5);

                var tAimPosAfterDetect = tFirstOnSpline + ((tAimPosOnSpline - tFirstOnSpline) * 0.75f); 

                // One unit of length expressed as a rate. The search steps 5 units and stops 15
                // units before the aim point; a 500-unit spline, for example, steps by 0.01.
                var checkRate1 = 1 / _splineContainer.CalculateLength();
                var checkRate5 = checkRate1 * 5;

                float colliderPos = 0;
                var tAimPosForimate = tAimPosOnSpline - (checkRate1 * 15);
                while (tAimPosAfterDetect < tAimPosForimate)
                {
                    var checkPos = _splineContainer.EvaluatePosition(tAimPosAfterDetect);
                    
                    var isInside = IsPointInQuadXZ(checkPos, _windSecondRelayPointA, _windSecondRelayPointB, _windSecondRelayPointC,_windSecondRelayPointD);
                
                    if (isInside)
                    {
                        colliderPos = tAimPosAfterDetect;
                        break;
                    }
                
                    tAimPosAfterDetect += checkRate5;
                }
                
                // colliderPos stays 0 when the quad was never entered, and this range check
                // rejects that value.
                if (colliderPos > tFirstOnSpline && colliderPos < tAimPosForimate)
                {
                    // add wind knot
                    _splineContainer.Evaluate(colliderPos, out var knotPos, out var knotTangent, out var knotUp);
                    
                    float3 fwd = math.normalize(knotTangent);
                    float3 up = math.normalize(knotUp);
                    // The new knot faces along the spline at that rate and, like the first relay,
                    // is set to the aim height.
                    quaternion rot = quaternion.LookRotationSafe(fwd, up);

                    knotPos.y = aimPos.y;
                    // BezierKnot に回転情報を持たせる場合は、構造体イニシャライザを利用します
                    var newWindKnot = new BezierKnot(knotPos)
                    {
                        Rotation = rot
                    };
                    
                    // Inserted at index 2, so the end knot becomes index 3.
                    spline.Insert(2, newWindKnot);
                    
                    // 2. Insertで置いた制御点のTangentを設計
                    spline.SetTangentMode(2, TangentMode.Continuous);

                    BezierKnot knot2 = spline[2];

                    // 2: 単位ベクトルで方向だけ
                    float3 p0 = knot2.Position;
                    float3 worldTourIn2 = math.mul(knot2.Rotation, new float3(0, 0, 1));  // 例：Z+を接線方向とする
                    float3 worldUpVec2 = math.mul(knot2.Rotation, new float3(0, 1, 0));  
                    // The cross of the knot's forward and up gives its horizontal side axis. The
                    // knot is slid in XZ along this axis until it meets the line through knot 3
                    // along knot 3's in-tangent.
                    float3 knot2PosDirection = math.normalize(math.cross(worldTourIn2, worldUpVec2));
                    
                    // 3: 終点ノットのTangentInを、ノットの向きに合わせて回転させる
                    BezierKnot knot3 = spline[3];
                    float3 p3 = knot3.Position;
                    float3 knot3TourIn = knot3.TangentIn;
                    float3 localTan = math.mul(knot3.Rotation, knot3TourIn);
                    float3 localOut = math.mul(knot3.Rotation, knot3.TangentOut);

                    // A zero in-tangent stays zero through normalizesafe, which makes the cross in
                    // LineLineIntersection zero and leaves knot 2 where it is.
                    if(math.lengthsq(localTan) < 1e-6f) 
                    { Debug.LogWarning("spline[3] の TangentIn（ワールド変換後）がゼロベクトルです。"); localTan = float3.zero; }
                    float3 knot3Direction = math.normalizesafe(localTan);
                    
                    float2 XZ_p0 = p0.xz;
                    float2 dir_p0 = knot2PosDirection.xz;
                    float2 XZ_p1 = p3.xz;
                    float2 dir_p1 = knot3Direction.xz;
                    
                    if (LineLineIntersection(XZ_p0, dir_p0, XZ_p1, dir_p1, out float2 pos2))
                    {
                        // Only the XZ position comes from the intersection; the knot keeps its own
                        // height.
                        float3 knot2Intersection = new float3(pos2.x, p0.y, pos2.y);
                        
                        knot2.Position = knot2Intersection;
                        spline[2] = knot2;
                        
                        // 交点を使って再設定をする
                    }
                    else
                    {
                        Debug.LogWarning("XZ平面上で交差しませんでした。");
                    }
                    
                    // AutoSmooth recomputes knot 2's tangents for its new position before they are
                    // read back.
                    spline.SetTangentMode(2, TangentMode.AutoSmooth);
                    
                    // ノットを参照
                    knot2 = spline[2];
                    knot3 = spline[3];
                    p0 = knot2.Position;
                    p3 = knot3.Position;

                    // ベクトルを算出
                    float3 outTangent2 = math.mul(knot2.Rotation, knot2.TangentOut);
                    float3 inTangent3 = math.mul(knot2.Rotation, knot2.TangentIn);

                    // outTangent2 の「長さ」を取得
                    float outLength = math.length(outTangent2);
                    float inLength = math.length(inTangent3);

                    // knot2 から knot3 へ向かう方向を計算（xzだけ）
                    float3 dirRaw = (p3 + math.mul(knot3.Rotation, knot3.TangentIn)) - p0;
                    // Horizontal heading from knot 2 to the tip of knot 3's in-tangent handle.
                    dirRaw.y = 0;
                    float3 horDir = math.normalizesafe(dirRaw);

                    // outTangent2 の角度を求める
                    float horiLenght = math.length(outTangent2.xz);
                    // The new out-tangent keeps the smoothed tangent's length and heads along
                    // horDir, but with its pitch sign reversed, so a tangent rising 30 degrees
                    // becomes one falling 30 degrees.
                    float pitch = math.atan2(outTangent2.y, horiLenght);

                    // 長さを保ったまま、角度を新しくする
                    float3 horDirRaw = horDir * math.cos(pitch) * outLength;
                    float verDirRaw = -math.sin(pitch) * outLength;
                    float3 raw = new float3(horDirRaw.x, verDirRaw, horDirRaw.z);
                    
                    float3 worldUpVec3 = math.mul(knot2.Rotation, new float3(0,1,0)); 
                    // Knot 2's rotation is replaced so its local forward is horDir, and both
                    // tangents are converted into that local frame before being stored.
                    quaternion rot1 = quaternion.LookRotationSafe(horDir, worldUpVec3);

                    float3 preD1 = math.mul(math.inverse(rot1), raw);
                    float3 preD2 = math.mul(math.inverse(rot1), inTangent3);

                    spline.SetTangentMode(2, TangentMode.Continuous);
                    
                    knot2.Rotation = rot1;
                    knot2.TangentOut = preD1;
                    knot2.TangentIn = preD2;
                    spline[2] = knot2;
                }
            }
            
            // Lowers the first relay. For example, an aim height of 80 plus the 50-unit lift gives
            // 130, which becomes 30; an aim height of 40 gives 90 − 100 = −10, which is raised to
            // 14.
            firstRelayPos.y = Mathf.Max(14f, firstRelayPos.y - _windAdjustRelayDownDistance);
            
            firstRelayPosKnot = spline[1];
            firstRelayPosKnot.Position = firstRelayPos;
            spline[1] = firstRelayPosKnot;
            
            firstRelayPosKnot = spline[1];
            // Lengthens the relay's handles: out by a factor of 1.3, in by 2.
            firstRelayPosKnot.TangentOut *= 1.3f;
            firstRelayPosKnot.TangentIn *= 2f;
            
            spline.SetTangentMode(1, TangentMode.Continuous);
            spline[1] = firstRelayPosKnot;

            // 疾風属性弓矢の曲線を滑らかにするための設定
            spline.SetTangentMode(0, TangentMode.Linear, BezierTangent.Out);
            // 最後の制御点が残る問題を解消するコード
            int splineCount = SplineUtility.GetCurveCount(spline);
            // The last knot's index equals the curve count, so its out-tangent is made linear,
            // like the first knot's.
            spline.SetTangentMode(splineCount, TangentMode.Linear, BezierTangent.Out);
        }
    }

    /// <summary>
    /// Finds the span of the spline to test for collisions by sampling from rate 0.3 in steps of 10
    /// units of length; a 500-unit spline, for example, steps by 0.02. startRate is one step before
    /// the first sample inside the collision quad, or 1 if none is found before rate 1. A second
    /// walk starts at the later of that sample and 0.7, and endRate is its first sample outside the
    /// quad, or 1.
    /// </summary>
    private (float, float) GetCollisionCheckRates(ref ArrowController.ShotInfo shotInfo)
    {
        // Stores the length in shotInfo; both collision scans divide their step distances by it.
        shotInfo.SetSplineLength(_splineContainer.CalculateLength());
        float checkDistanceNoRateMode = 10f;
        float rateCheckDistance = checkDistanceNoRateMode / shotInfo.SplineLength;
        
        float sampleRate = 0.3f; 
        
        int loopCount = 1;
        float startRate;
        float endRate;

        do
        {
            loopCount += 1;

            var position = (Vector3)_splineContainer.EvaluatePosition(sampleRate);

            var isInside = IsPointInQuadXZ(position, _collisionCheckPointA, _collisionCheckPointB, _collisionCheckPointC,_collisionCheckPointD);
                
            if (isInside)
            {
                startRate = sampleRate - rateCheckDistance;
                break; 
            }

            sampleRate += rateCheckDistance;
            
            if (sampleRate < 1)
            {
                continue;
            }

            startRate = 1;
            break;
        } while (true);

        sampleRate = Mathf.Max(0.7f, sampleRate);
        
        loopCount = 1;
        
        do
        {
            loopCount += 1;

            var position = (Vector3)_splineContainer.EvaluatePosition(sampleRate);

            var isInside = IsPointInQuadXZ(position, _collisionCheckPointA, _collisionCheckPointB, _collisionCheckPointC,_collisionCheckPointD);
                
            if (!isInside)
            {
                endRate = sampleRate;
                break; 
            }

            sampleRate += rateCheckDistance;
            
            if (sampleRate < 1)
            {
                continue;
            }

            endRate = 1;
            break;
        } while (true);
        
        // Kept only for gizmo drawing.
        checkStartPosition = _splineContainer.EvaluatePosition(startRate);
        checkEndPosition = _splineContainer.EvaluatePosition(endRate);
        
        return (startRate, endRate);
    }
    
    /// <summary>
    /// Coarse scan from startRate to endRate in steps of 3 units, using a capsule of radius 0.02
    /// laid along the tangent. The capsule's half-length is 1.5 − 0.02 = 1.48, so with its end caps
    /// it spans exactly 3 units and consecutive capsules meet without gaps. On an overlap, the fine
    /// search covers ±15 steps of 0.1 units, that is ±1.5 units around the sample, and the scan
    /// stops at the first success.
    /// </summary>
    private void CheckCollisionOnSpline(ref ArrowController.ShotInfo shotInfo, float startRate, float endRate, bool isEndPos = false)
    {
        float checkDistanceNoRateMode = 3f;
        float halfFloatBase = checkDistanceNoRateMode * 0.5f;
        float headCenter = 0.02f;
        float checkBase = halfFloatBase - headCenter; 
            
        float rateCheckDistance = checkDistanceNoRateMode / shotInfo.SplineLength;
        float reCheckDistance = 0.1f / shotInfo.SplineLength;

        float sampleRate = startRate;
        // Holds up to three overlaps; here only whether any exist matters.
        Collider[] results = new Collider[3];

        cpoints.Clear();
        reCPoints.Clear();
        
        int debugLoopCount = 0;
        debugStartRatio = startRate;
        debugEndRatio = endRate;
        
        do
        {
            debugLoopCount += 1;

            Vector3 position = _splineContainer.EvaluatePosition(sampleRate);
            Vector3 tan = _splineContainer.EvaluateTangent(sampleRate);
            
            var tanNormalized = tan.normalized;
            
            Vector3 point1 = position - tanNormalized * checkBase;
            Vector3 point2 = position + tanNormalized * checkBase;
            
            int hitCount = Physics.OverlapCapsuleNonAlloc(point1, point2, headCenter, results, _terrainLayerMask);

            cpointStart = point1;
            cpointEnd = point2;

            if (hitCount > 0)
            {
                foreach (var hitCollider in results)
                {
                    if (hitCollider != null)
                    {
                        cpoints.Add(position);
                    }
                }
                
                // 見つかった場合、さらに細かい精度で再走査
                var reCheckStartRate = sampleRate - reCheckDistance * 15;
                var reCheckEndRate = sampleRate + reCheckDistance * 15;

               
                var isReCheckFinished = ReCheckCollisionOnSpline(ref shotInfo, reCheckStartRate, reCheckEndRate, isEndPos);
                if (isReCheckFinished)
                {
                    return; // RayCheckが成功したら以降の処理はいらない
                }
            }

            sampleRate += rateCheckDistance;
        } while (sampleRate <= endRate);

        // End mode: if the coarse scan found nothing, the last 5 percent is searched finely, and
        // failing that the shot lands at the spline's end with ground rate 1.
        if (isEndPos)
        {
            var isReCheckFinished =  ReCheckCollisionOnSpline(ref shotInfo, 0.95f, 1f, isEndPos);
            if (isReCheckFinished)
            {
                return; // RayCheckが成功したら以降の処理はいらない
            }
            
            shotInfo.SetGroundRate(1);
            shotInfo.SetGoalPosition(_splineContainer.EvaluatePosition(1));
        }
    }

    /// <summary>
    /// Fine search in steps of 0.1 units with a sphere of radius 0.075, walking forward when
    /// startRate &lt; endRate and backward otherwise. The first overlap is refined with a 2-unit
    /// ray along the tangent, and the ray hit's spline rate, clamped to the search range, becomes
    /// the result. Results go into shotInfo and the method returns true; false means nothing
    /// overlapped.
    /// </summary>
    bool ReCheckCollisionOnSpline(ref ArrowController.ShotInfo shotInfo, float startRate, float endRate, bool isEndPos = false)
    {
        int loopCount = 0;
        float sampleRate = startRate;
        float reCheckDistance = 0.1f / shotInfo.SplineLength;
        Collider[] results = new Collider[3];

        do
        {
            loopCount += 1;
            
            Vector3 position = _splineContainer.EvaluatePosition(sampleRate);
            reCPoints.Add(position);
            
            // results[0] of this overlap supplies the layer recorded below.
            int hitCount = Physics.OverlapSphereNonAlloc(position, 0.075f, results, _terrainLayerMask);

            if (hitCount > 0)
            {
                reCPoint = position;
                
                _splineContainer.Evaluate(sampleRate, out var localPosition, out var localTangent, out var localUp);
                float3 localTanNormalized = math.normalize(localTangent);

                float rayCheckDistance = 2f;
                
                // Starting one unit behind the sample lets the ray approach the overlapped surface
                // from outside and reach one unit past the sample.
                if (Physics.Raycast(localPosition - localTanNormalized, localTanNormalized, out RaycastHit hit, rayCheckDistance, _terrainLayerMask))
                {
                    SplineUtility.GetNearestPoint(_splineContainer.Spline, hit.point, out float3 pos, out float t, 3, 5);
                    reRayHitPoint = hit.point;
                    reNearestPoint = pos;
                    
                    // 一応かなりレアケースがあるから保険で値を制限してる
                    t = Mathf.Clamp(t, startRate, endRate);
                    
                    sampleRate = t;
                }
                
                // layerの取得
                if (isEndPos)
                {
                    // End mode records a ground rate and leaves the collision flag false;
                    // otherwise a collision rate is recorded.
                    shotInfo.SetGroundRate(sampleRate);
                    shotInfo.SetHasCollidedOnSpline(false);
                }
                else
                {
                    shotInfo.SetCollidedRate(sampleRate);
                    shotInfo.SetHasCollidedOnSpline(true);
                }

                var goalPos = _splineContainer.EvaluatePosition(sampleRate);
                shotInfo.SetGoalPosition(goalPos);

                var collidedLayer = results[0].gameObject.layer;
                shotInfo.SetCollidedLayer(collidedLayer);
                
                // 矢が木にめり込んだ状態だとうまく止まらないことへの対応
                var isCollidedWithMountain = CheckCollidedWithMountain(sampleRate, collidedLayer);
                shotInfo.SetHasCollidedWithMountainOnSpline(isCollidedWithMountain);

                // For mountain hits, the surface normal comes from a ray cast toward the goal from
                // the point 0.05 earlier in rate, lengthened by one unit so it reaches the
                // surface.
                if (isCollidedWithMountain)
                {
                    Vector3 posBeforeGoal = _splineContainer.EvaluatePosition(sampleRate - 0.05f);
                    Vector3 goalPos1 = _splineContainer.EvaluatePosition(sampleRate);
                    var dir = (goalPos1 - posBeforeGoal).normalized;
                    
                    var distance = Vector3.Distance(posBeforeGoal, goalPos1) + 1;
                    
                    if (Physics.Raycast(posBeforeGoal, dir, out RaycastHit hit1, distance, _terrainLayerMask))
                    {
                        _collisionNormalOnSpline = hit1.normal;
                    }
                }
                
                return true;
            }

            if (startRate < endRate)
            {
                sampleRate += reCheckDistance;

                if (sampleRate <= endRate) continue; 
                
                return false;
            }
            
            sampleRate -= reCheckDistance;
            
            if (sampleRate >= endRate) continue;
            
            break;
        } while (true);
        
        return false;
    }

    /// <summary>
    /// A hit counts as a mountain only on the forest layer and strictly between heights 2 and 62.
    /// </summary>
    private bool CheckCollidedWithMountain(float rateOnSpline, int layer)
    {
        var goalPosOnSpline = _splineContainer.EvaluatePosition(rateOnSpline); 
       
        var yThreshold1 = _forestGenerationHeightThreshold;

        var yThreshold0 = 2;
        
        return layer == _forestLayer && goalPosOnSpline.y < yThreshold1 && goalPosOnSpline.y > yThreshold0;
    }

    /// <summary>
    /// Places the near and far forest objects at an impact point. The near object's up axis follows
    /// direction, and each child is tilted toward a direction 60 percent of the way from direction
    /// to world up, moved by offsetDistance along it, and given a random yaw. The far object is
    /// moved by offsetDistance along direction itself. A zero direction is treated as world up.
    /// </summary>
    public void SetEndForest(Vector3 collisionPos, float offsetDistance = 0f, Vector3 direction = default, bool castShadow = true)
    {
        if (direction == Vector3.zero)
        {
            direction = Vector3.up;
        }
        
        // A plain reference check, so a new instance is created only after ResetAtBattlePhaseStart
        // sets the field to null.
        if (_endPosObjNear is null)
        {
            _endPosObjNear = Instantiate(_endPosObjNearPrefab);
        }

        _endPosObjNear.transform.position = collisionPos;
        
        AlignUp(_endPosObjNear.transform, direction); // 親はそのまま direction に揃える
        
        Vector3 midDir = Vector3.Slerp(direction, Vector3.up, 0.6f).normalized;
        
        Vector3 offsetForChildren = midDir * offsetDistance;

        // 3) 子どもは "中間方向" に沿わせて姿勢だけ整える（位置はワールド位置を計算してから親に代入）
        var plTr = _endPosObjNear.transform;
        for (int i = 0; i < plTr.childCount; ++i)
        {
            var c = plTr.GetChild(i);

            var meshRenderer = c.GetComponent<MeshRenderer>();
            // Every call adds the children's first materials, which UpdateTreeMaterialsRadius then
            // updates.
            _barkMaterials.Add(meshRenderer.materials[0]);
            
            // AlignUp で子だけ midDir に向けて回転（子の現在位置を基に回転するだけ）
            AlignUp(c, midDir);

            // まずは「向きを midDir に向けて回した後のローカル座標」を計算して offset を加える
            
            // 方向を altDir に向けた後 の "ワールド上の最終位置" を正確に得たい場合は、
            // 最も簡単なのは AlignUp 後にワールド位置へオフセットを足す方法（子が回転しても変化しない）
            c.position += offsetForChildren;
            
            c.Rotate(Vector3.up, Random.Range(0f, 360f), Space.Self);

            if (castShadow is false)
            {
                meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
        }

        if (_endPosObjFar is null)
        {
            _endPosObjFar = Instantiate(_endPosObjFarPrefab);
        }
        
        Vector3 offset = direction * offsetDistance;
        _endPosObjFar.transform.position = collisionPos + offset;
            
        // もう少し正確。回転させてからオフセットキしているから
        AlignUp(_endPosObjFar.transform, direction);
        // Called last, once the far object's position and rotation are final.
        _endPosObjFar.GetComponent<DrawChildrenMeshInstanced>().SetChildTransform();
    }

    /// <summary>
    /// Rotates tr so its up axis points along direction, with forward set to right × direction,
    /// which is perpendicular to it; for example, direction up gives forward (0, 0, 1) and no
    /// rotation. When direction is nearly parallel to world right the cross is almost zero, so
    /// forward × direction is used instead.
    /// </summary>
    private void AlignUp(Transform tr, Vector3 direction)
    {
        if (direction == Vector3.zero)
        {
            return;
        }
        
        Vector3 cross = Vector3.Cross(Vector3.right, direction);
        if (cross.sqrMagnitude < 0.001f)
        {
            cross = Vector3.Cross(Vector3.forward, direction);
        }
        tr.rotation = Quaternion.LookRotation(cross.normalized, direction.normalized);
    }
    
    /// <summary>
    /// Null-conditional calls skip objects that have not been created yet.
    /// </summary>
    public void SetForestsActive(bool isActive)
    {
        _endPosObjNear?.SetActive(isActive);
        _endPosObjFar?.SetActive(isActive);
    }
    
    /// <summary>
    /// Sets the float _Radius on every collected bark material to the current arrow-to-camera
    /// distance; does nothing until the near forest object exists.
    /// </summary>
    public void UpdateTreeMaterialsRadius(Transform arrowTr, Transform cameraTr)
    {
        if (_endPosObjNear == null) return;
        
        // カメラと矢の距離を、シェーダーで指定できるようにUpdate関数内で調整し続ける
        var distance = Vector3.Distance(arrowTr.position, cameraTr.position);

        foreach (var barkMaterial in _barkMaterials)
        {
            barkMaterial.SetFloat("_Radius", distance);
        }
    }
    
    /// <summary>
    /// Re-aims the end of the course at the enemy's predicted position. lastIndex is the curve
    /// count, which is the final knot's index, so the knot before it serves as the anchor. The
    /// flight time is the anchor-to-enemy distance divided by ArrowSpeed: 60 units at speed 30
    /// takes 2, moving an enemy with velocity (5, 0, 0) 10 units along x. The final knot then goes
    /// where the line from the anchor through that point meets y = 0.
    /// </summary>
    public void AdjustSplineForLightningAim(ref ArrowController.ShotInfo shotInfo, Vector3 enemyVelocity)
    {
        // 1) スプラインの末尾ノットを取得
        var spline = _splineContainer.Spline;
        int lastIndex = SplineUtility.GetCurveCount(spline);  // 末尾ノットのインデックスは .Count - 1
        Vector3 lastPos = (Vector3)spline[lastIndex-1].Position;
        
        // 2) 迎撃にかかる時間を算出
        //    （矢の速さは shotInfo のプロパティを使う前提。ArrowSpeed）
        float distanceToEnemy = Vector3.Distance(lastPos, _enemyTr.position);
        float timeToIntercept = distanceToEnemy / shotInfo.ArrowSpeed;
            
        // 3) 迎撃後の敵位置を予測
        //    （ここは shotInfo.cs に格納されている敵の velocity か、GetRelativePosition() した後の差分を使う）
        //    例：rigidbody.velocity を 引数で受け取る場合はそれを使う
        Vector3 finalEnemyPos = _enemyTr.position + enemyVelocity * timeToIntercept;
        
        var lastNormalized = (finalEnemyPos - lastPos).normalized;
        
        var tToTargetY = lastPos.y / -lastNormalized.y;
        
        Vector3 posOnBorderY = lastPos + lastNormalized * tToTargetY;

        spline[lastIndex] = new BezierKnot(posOnBorderY);

        // 6) スプライン長を再計算

        shotInfo.SetSplineLength(_splineContainer.CalculateLength());
        
        // The anchor's rate becomes both the current rate and the rise end, and collision scanning
        // restarts from there with the collision flag cleared.
        SplineUtility.GetNearestPoint(spline, lastPos, out _, out var tPos, 3, 5);
        
        shotInfo.SetCurrentSplineRate(tPos);
        shotInfo.SetRisingEndRate(tPos);
        
        shotInfo.SetHasCollidedOnSpline(false);
        
        CheckCollisionOnSpline(ref shotInfo, tPos, 1, false);
        if (shotInfo.HasCollidedOnSpline is false)
        {
            CheckCollisionOnSpline(ref shotInfo, 0.9f, 1f ,true);
        }
        
        float hitRate = shotInfo.HasCollidedOnSpline ? shotInfo.CollidedRate : shotInfo.GroundRate;
        _forestPostion = _splineContainer.EvaluatePosition(hitRate);
        
        // Same placement as in CreateCourse, except that a mountain hit does not hide the forest
        // objects here.
        if (shotInfo.HasCollidedWithMountainOnSpline)
        {
            SetEndForest(_forestPostion, -0.5f, _collisionNormalOnSpline, false);
        }
        else
        {
            
            if (shotInfo.CollidedLayer == _forestLayer && shotInfo.GoalPosition.y < _forestGenerationHeightThreshold)
            {
                float offsetDistance = _forestPostion.y > 0.2f ? - 0.2f : - _forestPostion.y;
                offsetDistance = Mathf.Min(0f, offsetDistance);
                SetEndForest(_forestPostion, offsetDistance, Vector3.up, true);
            }
        }
    }
    
    // 四角形の各頂点の座標をXZ平面に投影してVector2に変換する
    public static bool IsPointInQuadXZ(Vector3 point, Vector3 a, Vector3 b, Vector3 c, Vector3 d)
    {
        // For a counterclockwise quad, the point is inside when it lies left of or on every edge.
        // With the square (0,0), (1,0), (1,1), (0,1), the point (0.5, 0.5) gives cross 0.5 on the
        // first edge, while (0.5, −1) gives −1 and is rejected; points exactly on an edge count as
        // inside.
        Vector2 p = ToXZ(point);
        Vector2[] poly = { ToXZ(a), ToXZ(b), ToXZ(c), ToXZ(d) };

        for (int i = 0; i < 4; ++i)
        {
            Vector2 v0 = poly[i];
            Vector2 edge = poly[(i + 1) % 4] - v0;
            Vector2 toPoint = p - v0;

            // 2Dクロス積（反時計回りが前提）
            if (edge.x * toPoint.y - edge.y * toPoint.x < 0f)
                return false; // 外側にある
        }

        return true; // すべての辺に対して内側だった
    }
    
    private static Vector2 ToXZ(Vector3 v)
    {
        return new Vector2(v.x, v.z);
    }
    
    /// <summary>
    /// Intersects two 2D lines given as a point plus a direction, solving p1 + t·d1 = p2 + s·d2 for
    /// t with 2D cross products. For example, p1 (0,0), d1 (1,0), p2 (2,1), d2 (0,1) give cross 1,
    /// t = 2 and intersection (2,0). Near-parallel lines (|cross| &lt; 1e-5) return false with a
    /// zero point.
    /// </summary>
    private bool LineLineIntersection(float2 p1, float2 d1, float2 p2, float2 d2, out float2 intersection)
    {
        float2 diff = p2 - p1;
        float cross = d1.x * d2.y - d1.y * d2.x;

        // 平行 or ほぼ重なっている
        if (math.abs(cross) < 1e-5f)
        {
            intersection = float2.zero;
            return false;
        }

        float t = (diff.x * d2.y - diff.y * d2.x) / cross;
        intersection = p1 + t * d1;
        return true;
    }
    
    // DEBUG
    private void OnDrawGizmos()
    {
        // The previous gizmo color is saved here and restored at the end.
        var color = Gizmos.color;
        
        Gizmos.color = new Color(0, 1, 1, 0.5f);
        Gizmos.DrawSphere(reCPoint, 0.075f);

        Gizmos.color = new Color(1, 0, 1, 0.5f);
        Gizmos.DrawSphere(reRayHitPoint, 0.075f);

        Gizmos.color = new Color(1, 1, 0, 0.5f);
        Gizmos.DrawSphere(reNearestPoint, 0.05f);
        
        Gizmos.color = new Color(1, 0, 0, 1);
        Gizmos.DrawSphere(checkStartPosition, 4f);
        
        Gizmos.color = new Color(0, 0, 1, 1);
        Gizmos.DrawSphere(checkEndPosition, 4f);
        
        Gizmos.color = color;
    }

    /// <summary>
    /// Destroys the forest objects and clears the impact point, normal and collected materials, so
    /// the next SetEndForest creates fresh objects.
    /// </summary>
    public void ResetAtBattlePhaseStart()
    {
        if (_endPosObjNear != null)
        {
            Destroy(_endPosObjNear);
            // Setting the field to null matters because SetEndForest tests it with `is null`.
            _endPosObjNear = null;
        }

        if (_endPosObjFar != null)
        {
            Destroy(_endPosObjFar);
            _endPosObjFar = null;
        }

        _forestPostion = Vector3.zero;
        _collisionNormalOnSpline = Vector3.zero;
        _barkMaterials.Clear();
    }
}
