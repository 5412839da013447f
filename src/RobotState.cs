using UnityEngine;

public class RobotState
{
    public string SerialNumber { get; set; }
    public Velocity3 Velocity { get; set; }
    public float AngularVelocity { get; set; }

    /// <summary>
    /// The velocity's x, y and z: Json.NET can't write a Vector3 itself, whose normalized property
    /// is a Vector3 again.
    /// </summary>
    public class Velocity3
    {
        public float x, y, z;

        public static implicit operator Velocity3(Vector3 v) => new Velocity3 { x = v.x, y = v.y, z = v.z };
    }
}
