using UnityEngine;

public class AnimationActivator : MonoBehaviour
{
    [SerializeField]
    private Animation _anim;
    [SerializeField]
    private string _clip;
    [SerializeField]
    private bool _destroyWhenDone;
    [SerializeField]
    private bool _deactivateWhenDone = true;
    [SerializeField]
    private LevelEventListenerBase _listener;
    [SerializeField]
    private SoundClip _inSound;
    [SerializeField]
    private SoundClip _outSound;

    public delegate void EventFunc(bool playedIn);
    public event EventFunc OnAnimationDone;

    public void OnActivate(bool active)
    {
        if (active)
        {
            if (string.IsNullOrEmpty(_clip))
            {
                _anim.Play();
            }
            else
            {
                _anim.Play(_clip);
            }
        }
        else
        {
            _anim.Stop();
            _anim.Rewind();
        }
    }

    private void DoneIn()
    {
        if (OnAnimationDone != null)
        {
            OnAnimationDone(true);
        }

        if (_destroyWhenDone)
        {
            Destroy(gameObject);
        }
    }

    private void DoneOut()
    {
        if (OnAnimationDone != null)
        {
            OnAnimationDone(false);
        }
    }

    public void PlayIn()
    {
        ActiveAnimation anim = ActiveAnimation.Play(_anim, _clip, AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
        anim.callWhenFinished = "DoneIn";
        if (_inSound != null)
        {
            Services.SoundManager.CreateSound(_inSound, true);
        }
        currentAnim = anim;
    }

    public void PlayOut()
    {
        AnimationOrTween.DisableCondition disableCondition = AnimationOrTween.DisableCondition.DoNotDisable;
        if (_deactivateWhenDone)
        {
            disableCondition = AnimationOrTween.DisableCondition.DisableAfterReverse;
        }

        ActiveAnimation anim = ActiveAnimation.Play(_anim, _clip, AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.EnableThenPlay, disableCondition);
        anim.callWhenFinished = "DoneOut";
        if (_outSound != null)
        {
            Services.SoundManager.CreateSound(_outSound, true);
        }
        currentAnim = anim;
    }

    public void Stop()
    {
        _anim.Stop();
    }

    private ActiveAnimation currentAnim;

    public void FastForward()
    {
        if (currentAnim != null)
        {
            currentAnim.GoToEnd();
        }
    }

    public bool Visible
    {
        get { return gameObject.active; }
    }

    private void Awake()
    {
        if (_listener != null)
        {
            _listener.OnFire += PlayIn;
        }
    }

    private void OnDestroy()
    {
        if (_listener != null)
        {
            _listener.OnFire -= PlayIn;
        }
    }
}
