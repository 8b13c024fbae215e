/*
 * Interactable whose animation state and facing are stored as integer parameters on its Animator.
 */
using UnityEngine;

public class Character : Interactable
{
	[SerializeField]
	protected float _animationHack = -1;
	
	protected Animator _animator;

	public ActorAnimState AnimState
	{
		get { return (ActorAnimState) _animator.GetInteger("AnimState"); }
		set { _animator.SetInteger("AnimState", (int) value); }
	}

	public FaceDirection Facing
	{
		get { return (FaceDirection) _animator.GetInteger("Facing"); }
		set
		{
			_animator.SetInteger("Facing", (int) value);
			// Blend is the facing divided by three, so facing 3 gives 1.0 and facing 0 gives 0.
			_animator.SetFloat("Blend", (int) value / 3.0f);
		}
	}

	protected void Awake()
	{
		_animator = GetComponent<Animator>();
	}
	
	void Update()
	{
		// A positive _animationHack forces AnimState to its truncated value every frame; zero or
		// below leaves the animator alone.
		if (_animationHack > 0 && (int) _animationHack != (int) AnimState)
		{
			AnimState = (ActorAnimState) (int) _animationHack;
		}
	}
}
