using UnityEngine;

/// <summary>
/// The main camera. It follows the car's camera point, a fixed distance behind and above it, or
/// looks straight down on it while TopCamera is set.
/// </summary>
public class CameraControl : MonoBehaviour
{
    public static CameraControl instance;
    public static bool TopCamera;
    public Transform target;
    /// <summary>
    /// The view's angle around the car: 0 looks forward, 180 looks back while reversing. General sets
    /// it together with the same turn of target, whose rotation places the camera.
    /// </summary>
    public float rotVal;
    public float distance = 6, height = 2.5f, topHeight = 15;

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Placing the camera by the target's rotation also lets the end screens' spin of the camera point
    /// swing the camera around the car.
    /// </summary>
    void LateUpdate()
    {
        if (TopCamera)
        {
            transform.position = target.position + new Vector3(0, topHeight, 0);
        }
        else
        {
            transform.position = target.position + target.rotation * new Vector3(0, height, -distance);
        }
        transform.LookAt(target);
    }
}
