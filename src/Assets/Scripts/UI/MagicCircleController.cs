/*
 * Animates a UI circle. In the title phase it spins slowly and pulses its dissolve value; later an
 * Animator takes over and plays a clip chosen from the player's level and selected skill.
 * SetAnimator switches from the title behaviour to the Animator by stopping the spin, zeroing the
 * rotation and setting the dissolve. PlayAnim then reads the level and skill and sends the
 * matching trigger.
 */
using UnityEngine;

public class MagicCircleController : MonoBehaviour
{
    [SerializeField] private float _rotationSpeed = 1.5f; // 1秒あたりの回転速度（度/秒）
    [SerializeField] private float _lowerDissolve = 0.6f; // ディゾルブの下限
    [SerializeField] private float _upperDissolve = 0.7f; // ディゾルブの上限
    [SerializeField] private float _pingPongInterval = 1f; // 明滅の間隔（秒）
    [SerializeField] private float _pingPongDuration = 2f; // 明滅は1回あたり2秒

    [SerializeField][ColorUsage(false, true)] private Color _titleColor;

    [Space][SerializeField] private SkillSelectManager _skillSelectManager; 
    [SerializeField] private PlayerLevelManager _playerLevelManager; 

    private RectTransform _rt;

    private Animator _animator; // アニメーター

    private NormalDissolveChanger _ndc; // 通常のDissolveEffect

    private bool _shouldRotate = false; // 回転できるかどうか

    void Awake()
    {
        _rt = GetComponent<RectTransform>();
        _animator = GetComponent<Animator>();
        _ndc = GetComponent<NormalDissolveChanger>();
    }

    void Start()
    {
        SetOnTitlePhase();
    }

    void Update()
    {
        if (_shouldRotate)
        {
            // Uses scaled time, so the spin pauses when timeScale is 0. At 1.5 degrees per second,
            // a full turn takes 240 s.
            float rotationAmount = _rotationSpeed * Time.deltaTime; // 時間と速度に基づいて回転量を計算
            Vector3 rotation = _rt.localEulerAngles;
            rotation.z += rotationAmount; // Z軸を回転
            _rt.localEulerAngles = rotation; // 回転を設定
        }
    }

    private void SetOnTitlePhase(){
        // The Animator is kept off so it does not overwrite the rotation or dissolve driven here.
        _animator.enabled = false;
        _shouldRotate = true;
        _ndc.ChangeGlowColor(0f, _titleColor);
        // Starts at the upper dissolve value, then ping-pongs between the upper and lower values
        // using the interval and duration fields.
        _ndc.ChangeDissolveAmount(0f, _upperDissolve);
        _ndc.StartPingPongDissolve(0f, _pingPongInterval, _upperDissolve, _lowerDissolve, _pingPongDuration);
    }

    public void SetAnimator(){
        _rt.localEulerAngles = Vector3.zero;
        // The dissolve is set to 1 before the Animator is enabled.
        _ndc.ChangeDissolveAmount(0f, 1f);
        _animator.enabled = true;
        _shouldRotate = false;
    }

    public void PlayAnim(){
        SetAnim(_playerLevelManager.PlayerLevel, _skillSelectManager.SelectedSkillNum);
    }

    private void SetAnim(int lv, int skillNum){
        // Only levels 1 and 2 with skill 0, 1 or 2 set a trigger, named after the element and
        // level; for example, level 2 with skill 1 gives "LightningLv2". Any other combination
        // leaves the Animator untouched.
        switch (lv)
        {
            case 1:
                switch (skillNum)
                {
                    case 0:
                        _animator.SetTrigger("FireLv1");
                        break;
                    case 1:
                        _animator.SetTrigger("LightningLv1");
                        break;
                    case 2:
                        _animator.SetTrigger("WindLv1");
                        break;
                }
                break;
            case 2:
                switch (skillNum)
                {
                    case 0:
                        _animator.SetTrigger("FireLv2");
                        break;
                    case 1:
                        _animator.SetTrigger("LightningLv2");
                        break;
                    case 2:
                        _animator.SetTrigger("WindLv2");
                        break;
                    default:
                        break;
                }
                break;
        }
    }
}
