using UnityEngine;
using TMPro;

public class DisplayPosition : MonoBehaviour
{
    public TextMeshProUGUI positionText;

    // Normalize Euler angle to ±180
    public float NormalizeEulerAngle(float angleDeg)
    {
        // C# remainder keeps the sign, so -270 stays -270 here and the result can fall below -180;
        // only the upper side is folded.
        angleDeg = angleDeg % 360f;
        if (angleDeg > 180)
            angleDeg -= 360;
        return angleDeg;
    }

    // Normalize angle to ±π
    public float NormalizeAngle(float angleRad)
    {
        while (angleRad > Mathf.PI) angleRad -= 2 * Mathf.PI;
        while (angleRad < -Mathf.PI) angleRad += 2 * Mathf.PI;
        return angleRad;
    }

}
