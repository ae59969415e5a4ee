/*
 * When a trigger is entered, boats and islands are marked for removal by adding AutoDestroy, which
 * destroys its object on Start.
 */
using UnityEngine;

public class Destroyer : MonoBehaviour
{
    void OnTriggerEnter(Collider col)
    {

        if (col.CompareTag("Boat"))
        {           
            // For a boat, the object removed is the grandparent of the collider's object, not the
            // collider's object itself.
            col.gameObject.transform.parent.transform.parent.gameObject.AddComponent<AutoDestroy>();
        }
        else if (col.CompareTag("Island"))
        {
            col.gameObject.AddComponent<AutoDestroy>();
        }

    }
}
