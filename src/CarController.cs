/*
 * Drives a wheel-collider car from input flags each physics step and keeps its lights, sounds and
 * level state in step each frame. FixedUpdate reads accelerate, brake and steer flags from
 * General.Instance plus the static reverse flag, sets torque and steer angle on all four
 * WheelColliders, then copies the front steer angle and rpm onto the visible wheel meshes. Update
 * turns the reverse flag, speed and four checkpoint flags into lights, the beep, engine pitch and
 * levelComplete. The collision callback sets gameOver and the trigger callbacks maintain the
 * checkpoint flags.
 */
using UnityEngine;
using UnityEngine.UI;

public class CarController : MonoBehaviour
{

    public AudioSource engineSound;
    public AudioSource crashSound;
    public AudioSource reverseBeep;
    public enum ControllerType
    {
        buttons,
        steering,
        tilt,
    }
    /// <summary>
    /// Static, so other scripts can switch reverse without a reference to this car; a static value
    /// also outlives scene loads, which is why Start clears it.
    /// </summary>
    public static bool reverse = false;
    public Rigidbody thisrb;
    /// <summary>
    /// Chooses which of the three steering branches FixedUpdate runs.
    /// </summary>
    public ControllerType thisController;
    public GameObject frParent;
    public GameObject flParent;
    public GameObject wheelRight;
    public GameObject wheelLeft;
    public GameObject WheelBackRight;
    public GameObject wheelBackLeft;
    public WheelCollider frontWheel;
    public WheelCollider frontWheel2;
    public WheelCollider rearWheel;
    public WheelCollider rearWheel2;
    public Light brakeLight01;
    public Light brakeLight02;
    public Light revereLight01;
    public Light reverseLight02;
    /// <summary>
    /// Checkpoint flags, each true only while the car is inside a trigger with the matching tag,
    /// Col01 to Col04.
    /// </summary>
    private bool col01;
    private bool col02;
    private bool col03;
    private bool col04;
    private float currentSpeed;
    private float engineSoundPitch;
    /// <summary>
    /// Set on an obstacle hit to that obstacle's renderer, so other code can reach what the car
    /// struck.
    /// </summary>
    public static MeshRenderer collisionObject;
    void Start()
    {
        reverse = false;
    }

    void FixedUpdate()
    {
        // All four wheels are driven, and reverse only flips the sign of the same 1200 torque, so
        // the car pulls equally hard forward and backward.
        if (General.Instance.Accelerate)
        {

            if (!reverse)
            {
                frontWheel.motorTorque = 1200;
                frontWheel2.motorTorque = 1200;
                rearWheel.motorTorque = 1200;
                rearWheel2.motorTorque = 1200;

            }
            else
            {
                frontWheel.motorTorque = -1200;
                frontWheel2.motorTorque = -1200;
                rearWheel.motorTorque = -1200;
                rearWheel2.motorTorque = -1200;
            }
        }
        else
        {
            // Releasing the accelerator removes drive torque; any slowing comes from the brake
            // section below.
            frontWheel.motorTorque = 0;
            frontWheel2.motorTorque = 0;
            rearWheel.motorTorque = 0;
            rearWheel2.motorTorque = 0;
        }

        // direction
        if (thisController == ControllerType.buttons)
        {
            if (General.Instance.Right)
            {
                // Inside FixedUpdate Time.deltaTime is the fixed step, so the front wheels turn at
                // 80 degrees per second: with a 0.02 s step that is 1.6 degrees per step, and full
                // 40 degree lock takes half a second.
                frontWheel.steerAngle = Mathf.MoveTowards(frontWheel.steerAngle, 40, Time.deltaTime * 80);
                frontWheel2.steerAngle = Mathf.MoveTowards(frontWheel2.steerAngle, 40, Time.deltaTime * 80);


            }
            else if (General.Instance.Left)
            {
                frontWheel.steerAngle = Mathf.MoveTowards(frontWheel.steerAngle, -40, Time.deltaTime * 80);
                frontWheel2.steerAngle = Mathf.MoveTowards(frontWheel2.steerAngle, -40, Time.deltaTime * 80);

            }
            else
            {
                // Centring is faster than turning, at 150 degrees per second, so letting go of
                // both buttons straightens the wheels from full lock in about 0.27 s.
                frontWheel.steerAngle = Mathf.MoveTowards(frontWheel.steerAngle, 0, Time.deltaTime * 150);
                frontWheel2.steerAngle = Mathf.MoveTowards(frontWheel2.steerAngle, 0, Time.deltaTime * 150);

            }
        }
        else if (thisController == ControllerType.steering)
        {
            // Maps the on-screen wheel angle linearly to steer: an angle of 540 gives the full 40
            // degree target, and 270 gives 0.5, a 20 degree target.
            float direction = SteeringWheel.wheelAngle / 540;
            frontWheel.steerAngle = Mathf.MoveTowards(frontWheel.steerAngle, direction * 40, Time.deltaTime * 150);
            frontWheel2.steerAngle = Mathf.MoveTowards(frontWheel2.steerAngle, direction * 40, Time.deltaTime * 150);
        }
        else
        {
            // Tilt scales the device's sideways acceleration by 50 with no clamp, so an x reading
            // of 0.4 targets 20 degrees and readings above 0.8 pass the 40 degrees used by the
            // other modes.
            frontWheel.steerAngle = Mathf.MoveTowards(frontWheel.steerAngle, Input.acceleration.x * 50, Time.deltaTime * 100);
            frontWheel2.steerAngle = Mathf.MoveTowards(frontWheel2.steerAngle, Input.acceleration.x * 50, Time.deltaTime * 100);
        }

        // brake
        if (General.Instance.Brake)
        {
            // Brake torque of 5000 on every wheel outweighs the 1200 drive torque, which is still
            // applied if accelerate is held at the same time.
            frontWheel.brakeTorque = 5000;
            frontWheel2.brakeTorque = 5000;
            rearWheel.brakeTorque = 5000;
            rearWheel2.brakeTorque = 5000;

            brakeLight01.enabled = true;
            brakeLight02.enabled = true;
        }
        else
        {
            // With neither brake nor accelerate held, only the rear wheels get a light 300 brake
            // to slow coasting.
            if (General.Instance.Accelerate)
            {
                frontWheel.brakeTorque = 0;
                frontWheel2.brakeTorque = 0;
                rearWheel.brakeTorque = 0;
                rearWheel2.brakeTorque = 0;

            }
            else
            {
                frontWheel.brakeTorque = 0;
                frontWheel2.brakeTorque = 0;
                rearWheel.brakeTorque = 300;
                rearWheel2.brakeTorque =300;
            }
            brakeLight01.enabled = false ;
            brakeLight02.enabled = false ;
        }
        //  direction angle of wheel 
        flParent.transform.localEulerAngles = new Vector3(0, frontWheel.steerAngle, 0);
        frParent.transform.localEulerAngles = new Vector3(0, frontWheel.steerAngle, 0);
        // rotation of wheel
        wheelLeft.transform.Rotate(frontWheel.rpm * Time.deltaTime * 2f, 0, 0);
        wheelRight.transform.Rotate(frontWheel.rpm * Time.deltaTime * 2f, 0, 0);

        wheelBackLeft.transform.Rotate(frontWheel.rpm * Time.deltaTime * 2f, 0, 0);
        WheelBackRight.transform.Rotate(frontWheel.rpm * Time.deltaTime * 2f, 0, 0);
    }


    public void Update()
    {
        // All four flags must be true in the same frame, which means the car overlaps all four
        // checkpoint triggers at once; levelComplete is only ever set here, never cleared.
        if (col01 && col02 && col03 && col04)
        {
            General.levelComplete = true;
        }

        if (reverse)
        {
            // While sounds are off the beep is stopped every frame, so muting in the middle of
            // reversing silences it at once.
            if (!General.soundsOff)
            {
                if (!reverseBeep.isPlaying)
                {
                    reverseBeep.Play();
                }
            }
            else
            {
                reverseBeep.Stop();
            }

            revereLight01.enabled = true;
            reverseLight02.enabled = true;
        }
        else
        {
            if (reverseBeep.isPlaying)
            {
                reverseBeep.Stop();
            }

            revereLight01.enabled = false;
            reverseLight02.enabled = false;
        }
        // Rigidbody speed in metres per second times 3.6 gives km/h.
        currentSpeed = thisrb.velocity.magnitude * 3.6f;

        if (!General.soundsOff)
        {
            // Started again here when sounds come back on, as the reverse beep is.
            if (!engineSound.isPlaying)
            {
                engineSound.Play();
            }
            if (General.Instance.Accelerate)
            {
                // Pitch rises with speed: at 36 km/h it is 3.6 plus 0.25, so 3.85; at a standstill
                // with the pedal down it is 0.25, and with the pedal up it drops to a fixed 0.2.
                engineSoundPitch = currentSpeed / 10;
                engineSound.pitch = engineSoundPitch + .25f;
            }
            else
            {
                engineSound.pitch = 0.2f;
            }
        }

        else
        {
            // Stop is called every frame while sounds are off; the branch above starts the engine
            // sound again once they are back on.
            engineSound.Stop();
        }
    }
    void OnCollisionEnter(Collision other)
    {
        // Obstacle hits count only until the level is done, so a crash after completion neither
        // plays the sound nor ends the game.
        if(other.gameObject.CompareTag("Obstacles") && !General.levelDone)
        {
            // The renderer comes from the obstacle itself when it has one, otherwise from the
            // first renderer among its children.
            if (other.gameObject.GetComponent<MeshRenderer>())
            {
                collisionObject = other.gameObject.GetComponent<MeshRenderer>();
            }
            else
            {
                collisionObject = other.gameObject.GetComponentInChildren<MeshRenderer>();
            }
            // Each new obstacle contact plays the crash sound again and sets gameOver again.
            crashSound.Play();
            General.gameOver = true;
        }
    }

    /// <summary>
    /// Each tag is checked on its own, so a trigger sets only the flag that matches its tag.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag("Col01"))
        {
            col01 = true;
        }
        if (other.gameObject.CompareTag("Col02"))
        {
            col02 = true;
        }
        if (other.gameObject.CompareTag("Col03"))
        {
            col03 = true;
        }
        if (other.gameObject.CompareTag("Col04"))
        {
            col04 = true;
        }
    }
    /// <summary>
    /// Leaving a checkpoint clears its flag, so a checkpoint counts only while the car is still
    /// inside it.
    /// </summary>
    void OnTriggerExit(Collider other)
    {
        if (other.gameObject.CompareTag("Col01"))
        {
            col01 = false;
        }
        if (other.gameObject.CompareTag("Col02"))
        {
            col02 = false;
        }
        if (other.gameObject.CompareTag("Col03"))
        {
            col03 = false;
        }
        if (other.gameObject.CompareTag("Col04"))
        {
            col04 = false;
        }

    }
}
