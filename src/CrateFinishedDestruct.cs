/*
 * Plays the animated object's AudioSource, if it has one, whenever this animator state is entered.
 */
using UnityEngine;

public class CrateFinishedDestruct : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        AudioSource audio = animator.GetComponent<AudioSource>();
        if (audio != null)
            audio.Play();
    }
}
