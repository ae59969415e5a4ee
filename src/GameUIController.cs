/*
 * Singleton that turns the speedometer needle sprite around Z according to a speed value.
 */
using UnityEngine;

public class GameUIController : MonoBehaviour
{
    public static GameUIController Instance;
    public Transform speedometerSprite;
    Vector3 speedometerRotation;
    public Vector2 speedometerAngles = new Vector2(-132, 132);
    public float nStep = 0.5F;

    void Awake()
    {
        Instance = this;

        speedometerRotation = new Vector3(0, 0, speedometerAngles.x);
    }

    public void UpdateSpeedometer(float value)
    {
        // The angle is the upper bound minus the value, kept inside the range: with the defaults,
        // value 32 gives 100, and value 300 gives -168, which is clamped to -132.
        float zAngle = Mathf.Clamp(speedometerAngles.y - value, speedometerAngles.x, speedometerAngles.y);
        speedometerRotation.z = zAngle;
        speedometerSprite.localRotation = Quaternion.Euler(speedometerRotation);
    }

}
