/*
 * Publishes the robot's pose and motion as JSON over MQTT for a given transform and serial number.
 * SendVisualization sends position and heading to AMR_Isaac_pose. SendState sends the velocities
 * last stored by SetVelocity to AMR_Isaac_visualization. Both are async void, so callers cannot
 * await them, and publish errors are logged inside PublishAsync.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

public class VisualizationSender
{
    public readonly Transform transform;
    public readonly string serialNumber;
    public Vector3 velocity;
    public float angularVelocity;
    private readonly MqttClientManager mqttClientManager = new MqttClientManager();

    public VisualizationSender(Transform transform, string serialNumber)
    {
        this.transform = transform;
        this.serialNumber = serialNumber;
    }

    public void SetVelocity(Vector3 velocity, float angularVelocity)
    {
        this.velocity = velocity;
        this.angularVelocity = angularVelocity;
    }

    /// <summary>
    /// Wraps to the range from -π to π; for example, 4 rad becomes 4 - 2π, about -2.28.
    /// </summary>
    public float NormalizeAngle(float angleRad)
    {
        while (angleRad > Mathf.PI) angleRad -= 2 * Mathf.PI;
        while (angleRad < -Mathf.PI) angleRad += 2 * Mathf.PI;
        return angleRad;
    }

    /// <summary>
    /// Wraps to the range (-180, 180]; for example, 270 becomes -90 and -180 becomes 180.
    /// </summary>
    public float NormalizeEulerAngle(float angleDeg)
    {
        while (angleDeg > 180f) angleDeg -= 360f;
        while (angleDeg <= -180f) angleDeg += 360f;
        return angleDeg;
    }

    public async void SendVisualization()
    {
        // X and Y take Unity x and z, each shifted by a random offset between -0.5 and 0.501.
        // Theta is Unity's yaw converted to radians, from 0 up to 2π.
        var state = new LocalizationData
        {
            SerialNumber = serialNumber,
            X = transform.position.x + UnityEngine.Random.Range(-0.5f, 0.501f),
            Y = transform.position.z + UnityEngine.Random.Range(-0.5f, 0.501f),
            Theta = transform.rotation.eulerAngles.y * Mathf.Deg2Rad
        };
        var json = JsonConvert.SerializeObject(state);
        await mqttClientManager.PublishAsync(
            "AMR_Isaac_pose",
            json
        );

    }

    public async void SendState()
    {
        var state = new RobotState
        {
            SerialNumber = serialNumber,
            Velocity = velocity,
            AngularVelocity = angularVelocity
        };

        var json = JsonConvert.SerializeObject(state);
        await mqttClientManager.PublishAsync(
            "AMR_Isaac_visualization",
            json
        );
    }
}
