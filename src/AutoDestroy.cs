/*
 * Removes the object it is attached to as soon as its Start runs.
 */
using UnityEngine;

public class AutoDestroy : MonoBehaviour
{
    void Start()
    {
        Destroy(gameObject);
    }
}
