/*
 * Reports whether the given object has an Animator, using Unity's implicit bool conversion of the
 * component.
 */
using UnityEngine;

public class CheckAnimation : MonoBehaviour
{
    public bool HasAnimation(GameObject targetObject)
    {
        return targetObject.GetComponent<Animator>();
    }
}
