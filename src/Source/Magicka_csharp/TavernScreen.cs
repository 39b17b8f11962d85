/*
 * Base for tavern screens. The Tavern passes itself in through Initialize and calls StartIntro and
 * StartOutro around state changes, which forward to hooks that subclasses override. Screens begin
 * hidden, and their animation is scrubbed by hand to a normalized time.
 */
using UnityEngine;

[RequireComponent(typeof(Animation))]
public abstract class TavernScreen : MonoBehaviour
{
	[SerializeField]
	private Transform _root;

	private AnimationState currentAnimation;

	public abstract TavernState StateType { get; }

	protected Tavern Tavern { get; private set; }

	public Transform Root
	{
		get
		{
			return _root;
		}
	}

	private void Awake()
	{
		Hide();
	}

	public void Initialize(Tavern tavern)
	{
		Tavern = tavern;
	}

	public void Hide()
	{
		NGUITools.SetActive(base.gameObject, false);
	}

	public void Show()
	{
		NGUITools.SetActive(base.gameObject, true);
	}

	public void StartIntro(TavernScreen previousState)
	{
		IntroStarted(previousState);
	}

	public void StartOutro(TavernScreen nextState)
	{
		OutroStarted(nextState);
	}

	protected virtual void IntroStarted(TavernScreen previousState)
	{
	}

	protected virtual void OutroStarted(TavernScreen nextState)
	{
	}

	private void ChangeAnimation(string animationName)
	{
		if (currentAnimation != null)
		{
			currentAnimation.enabled = false;
		}
		// The chosen state starts at time zero with full weight and is sampled at once, so its
		// first pose applies without waiting for playback.
		currentAnimation = base.animation[animationName];
		currentAnimation.enabled = true;
		currentAnimation.normalizedTime = 0f;
		currentAnimation.weight = 1f;
		base.animation.Sample();
	}

	public void UpdateAnimation(float normalizedTime)
	{
		// No effect until ChangeAnimation has chosen a state.
		if ((bool)currentAnimation)
		{
			currentAnimation.normalizedTime = normalizedTime;
			base.animation.Sample();
		}
	}

	public abstract void Back();
}
