/*
 * Adds a fading Perlin-noise offset to the camera's position and rotation on each LateUpdate for a
 * set time, and separately reports when a second timer has run out. StartShake records the
 * starting pose and the parameters. LateUpdate first takes any pose another script set this frame
 * as the new base, then writes the base plus damped noise and stores the result, so on the next
 * frame it can tell its own change from others'. When the time is up, RemoveShake restores the
 * base pose unless something else has moved the camera since.
 */
using UnityEngine;

/// <summary>
/// パーリンノイズでメインカメラを揺らすクラス（MainCameraController と同じオブジェクトに付ける）
/// 揺れは他のスクリプトが決めた位置・回転の上に、カメラのローカル軸で足し込む
/// </summary>
public class PerlinNoiseShaker : MonoBehaviour
{
    #region 変数一覧

    // 軸ごとにノイズの読み出し位置をずらす値 (位置XYZ, 回転XYZ)
    private static readonly float[] NoiseSeeds = { 0.13f, 1.37f, 2.71f, 3.91f, 5.23f, 6.67f };

    private Transform _tr;
    private float _duration;
    private float _cameraStartTime;
    private float _elapsedTime;
    private bool _isShaking;
    private bool _isCounting;
    private bool _hasCountedCameraTime;
    /// <summary>
    /// Amplitudes and noise scroll speeds per axis; the rotation values are Euler degrees passed to
    /// Quaternion.Euler.
    /// </summary>
    private Vector3 _posAmp, _posSpeed, _rotAmp, _rotSpeed;

    // 揺れを足す前の姿勢と、揺れを足した後の姿勢
    private Vector3 _basePos, _shakenPos;
    private Quaternion _baseRot, _shakenRot;

    #endregion

    /// <summary>
    /// 揺れ始めてから cameraStartTime が経過したか（着弾後のカメラ演出の開始合図）
    /// </summary>
    public bool HasCountedCameraTime => _hasCountedCameraTime;

    private void Awake()
    {
        _tr = transform;
    }

    /// <summary>
    /// duration の間、各軸を振幅 amp・速さ speed のパーリンノイズで揺らす。揺れは終わりに向けて弱まる
    /// </summary>
    public void StartShake(
        float duration, float cameraStartTime,
        float ampPosX, float speedPosX, float ampPosY, float speedPosY, float ampPosZ, float speedPosZ,
        float ampRotX, float speedRotX, float ampRotY, float speedRotY, float ampRotZ, float speedRotZ)
    {
        // Restores the pre-shake pose first, so a new shake starts from the real pose and not from
        // a shaken one.
        if (_isShaking) RemoveShake();

        _duration = duration;
        _cameraStartTime = cameraStartTime;
        _posAmp = new Vector3(ampPosX, ampPosY, ampPosZ);
        _posSpeed = new Vector3(speedPosX, speedPosY, speedPosZ);
        _rotAmp = new Vector3(ampRotX, ampRotY, ampRotZ);
        _rotSpeed = new Vector3(speedRotX, speedRotY, speedRotZ);
        _elapsedTime = 0f;
        _hasCountedCameraTime = false;
        _isCounting = true;
        // A zero or negative duration shakes nothing but still counts toward cameraStartTime.
        _isShaking = duration > 0f;
        _basePos = _shakenPos = _tr.position;
        _baseRot = _shakenRot = _tr.rotation;
    }

    private void LateUpdate()
    {
        if (!_isCounting) return;

        _elapsedTime += Time.deltaTime;
        if (_elapsedTime >= _cameraStartTime) _hasCountedCameraTime = true;

        if (_isShaking)
        {
            // 他のスクリプトが動かしていなければ、前フレームの揺れを取り除いた姿勢を基準にする
            if (_tr.position != _shakenPos) _basePos = _tr.position;
            if (_tr.rotation != _shakenRot) _baseRot = _tr.rotation;

            if (_elapsedTime >= _duration)
            {
                RemoveShake();
            }
            else
            {
                // Linear fade: with a duration of 2 s and 0.5 s elapsed, the noise is scaled by
                // 0.75, and it reaches 0 at the end.
                float damping = 1f - _elapsedTime / _duration;
                Vector3 posOffset = Noise(_posAmp, _posSpeed, 0) * damping;
                Vector3 rotOffset = Noise(_rotAmp, _rotSpeed, 3) * damping;
                // Rotating the offset by the base rotation applies it along the camera's own axes.
                _tr.position = _basePos + _baseRot * posOffset;
                _tr.rotation = _baseRot * Quaternion.Euler(rotOffset);
                _shakenPos = _tr.position;
                _shakenRot = _tr.rotation;
            }
        }

        // Counting keeps running after the shake ends until cameraStartTime is reached; after
        // that, LateUpdate returns early.
        _isCounting = _isShaking || !_hasCountedCameraTime;
    }

    // -amp ~ amp の範囲のノイズを3軸分返す
    private Vector3 Noise(Vector3 amp, Vector3 speed, int seedIndex)
    {
        // PerlinNoise gives roughly 0..1, which is mapped to roughly -1..1; seeds 0–2 are for
        // position and 3–5 for rotation, so each axis reads a different row.
        return new Vector3(
            amp.x * (Mathf.PerlinNoise(_elapsedTime * speed.x, NoiseSeeds[seedIndex]) * 2f - 1f),
            amp.y * (Mathf.PerlinNoise(_elapsedTime * speed.y, NoiseSeeds[seedIndex + 1]) * 2f - 1f),
            amp.z * (Mathf.PerlinNoise(_elapsedTime * speed.z, NoiseSeeds[seedIndex + 2]) * 2f - 1f));
    }

    // 揺れを止め、他のスクリプトが動かしていなければ揺れる前の姿勢に戻す
    private void RemoveShake()
    {
        if (_tr.position == _shakenPos) _tr.position = _basePos;
        if (_tr.rotation == _shakenRot) _tr.rotation = _baseRot;
        _isShaking = false;
    }

    /// <summary>
    /// バトルフェーズ開始時に揺れとカウントを止める（カメラの姿勢は MainCameraController が戻す）
    /// </summary>
    public void ResetAtBattlePhaseStart()
    {
        _isShaking = false;
        _isCounting = false;
        _hasCountedCameraTime = false;
        _elapsedTime = 0f;
    }
}
