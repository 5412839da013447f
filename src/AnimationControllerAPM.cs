/*
 * Unity component that plays the BarU and BarD lift animations on its Animator and moves its
 * pallet between the fork and the scene root. It also forwards animation start and end to
 * OnAnimationStateChanged together with the pallet's current name, which ActionExecutor matches
 * against pending action ids.
 */
using System;
using UnityEngine;

public class AnimationControllerAPM : MonoBehaviour
{
    public Transform pallet;
    public Transform fork;

    public float AnimationUDuration => GetAnimationDuration("BarU");
    public float AnimationDDuration => GetAnimationDuration("BarD");

    public Action<string, string> OnAnimationStateChanged { get; set; }
 
    public void OnKey1(){
        GetComponent<Animator>().Play("BarU");
    }
    public void OnKey2(){
        GetComponent<Animator>().Play("BarD");
    }

    public void AttachPalletToFork() => pallet.SetParent(fork);
    /// <summary>
    /// Parents the pallet to the root of this object's hierarchy.
    /// </summary>
    public void DetachPallet() => pallet.SetParent(transform.root);

    public float GetAnimationDuration(string actionType)
    {
        Animator animator = GetComponent<Animator>();
        if (animator == null) return 0f;
        // Returns fixed durations in seconds rather than clip lengths. Any other name, or a
        // missing Animator, gives 0, which callers treat as "no animation".
        return actionType == "BarU" ? 3f :
               actionType == "BarD" ? 4.199f : 0f;
    }

    public void OnAnimationStart()
    {
        OnAnimationStateChanged?.Invoke("START", pallet.name);
    }

    public void OnAnimationEnd()
    {
        OnAnimationStateChanged?.Invoke("END", pallet.name);
    }

}
