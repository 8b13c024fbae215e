/*
 * Animator state behaviour that logs the state info each time an attached state is entered.
 */
using UnityEngine;

public class DebugOutput : StateMachineBehaviour
{
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		Debug.Log(stateInfo.ToString());
	}
}
