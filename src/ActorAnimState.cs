/// <summary>
/// Six animation states; Idle is value 0, so it is the default.
/// </summary>
public enum ActorAnimState
{
	Idle,
	Walk,
	Talk,
	PickUp,
	Special,
	Special2
}
