/// <summary>
/// Four facings valued 0 to 3 in declared order; Down is the default.
/// </summary>
public enum FaceDirection
{
	Down,
	Right,
	Up,
	Left
}
