/*
 * Moves the object along its local back axis by speed units every physics step.
 */
using UnityEngine;

public class Boat : MonoBehaviour
{
    public float speed;

    void FixedUpdate()
    {
        transform.Translate(Vector3.back * speed);
    }
}
