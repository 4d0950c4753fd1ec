/*
 * Oscillates a RectTransform's anchored position back and forth along one axis around the position
 * it had in Awake. Start runs as a coroutine that advances a phase each frame, folds it into 0..1
 * with PingPong, shapes it with the curve and scales it by the amplitude. Stop ends that loop by
 * clearing _canMove and snaps the element back to its start position.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// UIをピンポンで動かす
/// </summary>
public class UIPingPongMover : MonoBehaviour
{
    private void Awake()
    {
        _rt          = GetComponent<RectTransform>();
        // Captured once here; every frame's offset is added to this, and Stop restores it.
        _initPos     = _rt.anchoredPosition;
        _canMove     = true;

    }

    public void Play()
    {
        if (_coroutine != null)
        {
            StopCoroutine(_coroutine);
        }
    }

    private IEnumerator Start()
    {
        _canMove = true;
        float time = _phase;
        while(_canMove)
        {
            time += Time.deltaTime * _speed;
            // Example: with phase 0.3 and speed 1, after 1 s time is 1.3 and PingPong gives 0.7,
            // so the curve is sampled on its way back down.
            float t = Mathf.PingPong(time, 1.0f);
            float val                   = _curve.Evaluate(t) * _amplitude;
            Vector2 target;
            switch(_direction)
            {
                case Direction.X: target = _initPos + new Vector2(val, 0); break;
                case Direction.Y: target = _initPos + new Vector2(0, val); break;
                default: throw new ArgumentOutOfRangeException();
            }
            _rt.anchoredPosition = target;
            yield return null;
        }

        _coroutine = null;
    }

    public void Stop()
    {
        if (_coroutine != null)
        { 
            StopCoroutine(_coroutine);
            _coroutine           = null;
        }
        
        // The loop checks _canMove only after its yield, so it exits without writing again and
        // this reset is not overwritten.
        _canMove             = false;
        _rt.anchoredPosition = _initPos;
    }
        
    enum Direction
    {
        X,
        Y,
    }
    [SerializeField]                                private Direction       _direction;
    [SerializeField]                                private float           _amplitude = 10f; //振幅
    [SerializeField]    [Min(0)]                    private float           _speed = 1f; //速度
    [SerializeField]    [Range(0,1)]                private float           _phase; //開始位相
    [SerializeField]                                private AnimationCurve  _curve = AnimationCurve.EaseInOut(0, 0, 1, 1); //かかるカーブ

    private RectTransform _rt;
    private Vector2 _initPos;
    private Coroutine _coroutine;
    private bool _canMove;
}
