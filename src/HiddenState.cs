using UnityEngine;

public class HiddenState : StateMachineBehaviour {

	/// <summary>
	/// Empties the ContainerCascade under this Animator each time the state is entered, so the list
	/// starts blank.
	/// </summary>
	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.GetComponentInChildren<ContainerCascade>().Clear();
    }

    // OnStateExit is called when a transition ends and the state machine finishes evaluating this state
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
    }
}
