/*
 * On TV platforms, when the object is enabled while the event system already has it selected, it
 * fires the Animator's Highlighted trigger; on other platforms, enabling does nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
public class TransitionChangerForTouch : MonoBehaviour
{
    public bool isAchBtn = false; 
    void Start()
    {
    }

    void OnEnable()
    {
        if (!GamePlatform.IsTV)
        {
            return;
        }

        if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == this.gameObject)
        {
            Animator _anim = GetComponent<Animator>();
            if (_anim != null)
            {
                _anim.SetTrigger("Highlighted");
            }
        }
            
        
    }

    void OnDisable()
    {

    }
}
