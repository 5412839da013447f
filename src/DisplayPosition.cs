using UnityEngine;
using TMPro;

public class DisplayPosition : MonoBehaviour
{
    public TextMeshProUGUI positionText;

    // Map x and y as PathMover maps them (x and -z), and the heading as VDA theta and Unity yaw.
    void Update()
    {
        Vector3 position = transform.position;
        float yaw = transform.eulerAngles.y;
        positionText.text = $"X: {position.x:F2}  Y: {-position.z:F2}  Theta: {NormalizeAngle((90f - yaw) * Mathf.Deg2Rad):F2} rad ({NormalizeEulerAngle(yaw):F1}°)";
    }

    // Normalize Euler angle to ±180
    public float NormalizeEulerAngle(float angleDeg)
    {
        angleDeg = (angleDeg % 360f + 360f) % 360f;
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
