using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The on-screen steering wheel, on the Image that General shows for controller scheme 2.
/// wheelAngle is the wheel's turn in degrees, positive to the right; CarController takes 540 as full
/// lock.
/// </summary>
public class SteeringWheel : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
    public static float wheelAngle;
    public float maxAngle = 540;
    // Degrees per second at which the released wheel turns back to 0.
    public float returnSpeed = 720;
    bool held;
    float lastPointerAngle;

    public void OnPointerDown(PointerEventData eventData)
    {
        held = true;
        lastPointerAngle = PointerAngle(eventData.position);
    }

    /// <summary>
    /// The wheel turns by the angle that the pointer sweeps around its centre. Screen angles grow
    /// anticlockwise, so a sweep to the right lowers the pointer's angle and raises wheelAngle.
    /// </summary>
    public void OnDrag(PointerEventData eventData)
    {
        float pointerAngle = PointerAngle(eventData.position);
        wheelAngle = Mathf.Clamp(wheelAngle - Mathf.DeltaAngle(lastPointerAngle, pointerAngle), -maxAngle, maxAngle);
        lastPointerAngle = pointerAngle;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        held = false;
    }

    void Update()
    {
        if (!held)
        {
            wheelAngle = Mathf.MoveTowards(wheelAngle, 0, Time.deltaTime * returnSpeed);
        }
        transform.localEulerAngles = new Vector3(0, 0, -wheelAngle);
    }

    float PointerAngle(Vector2 position)
    {
        Vector2 fromCentre = position - (Vector2)transform.position;
        return Mathf.Atan2(fromCentre.y, fromCentre.x) * Mathf.Rad2Deg;
    }
}
