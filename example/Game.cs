// The host's part that Unity plays for the scripts: it builds the scenes as Unity would load them, with the
// inspector's fields filled, runs the frames, and hands the player's typed input to the scripts.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Builds, for the scripts, the objects and inspector links that a loaded level scene would give
/// them, then drives the player loop from lines of text. The constructor clears the engine, stores
/// the level number and builds the two managers and the level itself. The scene builder it installs
/// rebuilds the level on each later load of any scene but the main menu; a main-menu load sets
/// ended instead. Do turns a line into input through Apply, Press or DragWheel, then steps Engine
/// frames until ended or Engine.quit is set. wheelHeld and pointerAngle carry the on-screen drag
/// from one line to the next, and Screen reads the state back as text.
/// </summary>
public class Game
{
    public GameManager gameManager;
    public GambitAdsManager adsManager;
    public LevelManager levelManager;
    public CarController car;
    public General general;
    public SteeringWheel wheel;
    public CameraControl cameraControl;
    public GameObject obstacle;
    public GameObject[] zones;
    public bool ended;
    /// <summary>
    /// True while a pointer-down has been sent to the wheel with no pointer-up after it.
    /// </summary>
    bool wheelHeld;
    /// <summary>
    /// The pointer's angle around the wheel's centre, in degrees anticlockwise from the right, so
    /// 90 is straight above; it is never wrapped, which Cos and Sin tolerate.
    /// </summary>
    float pointerAngle = 90;

    /// <summary>Builds what the first scene leaves alive and the level scene, whose scripts start on the first frame.</summary>
    public Game(int levelNumber = 0)
    {
        // Reset must come first: it destroys every object of an earlier Game and empties
        // PlayerPrefs, which would otherwise wipe the level number stored next.
        Engine.Reset();
        Engine.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        PlayerPrefs.SetInt("LevelNumber", levelNumber);
        gameManager = new GameObject("GameManager").AddComponent<GameManager>();
        adsManager = new GameObject("GambitAdsManager").AddComponent<GambitAdsManager>();
        adsManager.admob_AppID = "ca-app-pub-0000000000000000~0000000000";
        adsManager.admob_BannerID = "ca-app-pub-0000000000000000/0000000001";
        adsManager.admob_LargeBannerID = "ca-app-pub-0000000000000000/0000000002";
        adsManager.admob_InterID = "ca-app-pub-0000000000000000/0000000003";
        adsManager.unityID = "0000000";
        adsManager.unityTestAds = true;
        // Marks the level scene as loaded, so GetActiveScene reports it although no load has gone
        // through the engine.
        Engine.activeScene = "Level";
        // Runs after a load has destroyed every root object not kept by DontDestroyOnLoad, so
        // GameManager and the ads manager, built only in this constructor, survive a reload only
        // if a script kept them.
        Engine.sceneBuilder = scene =>
        {
            if (scene == "MainMenu")
            {
                Console.WriteLine("The main menu was loaded; it is not part of this code.");
                // Ends Do's frame loop and, through ended, the example's read loop.
                ended = true;
            }
            else
            {
                // Any other scene name, such as a reload of the level, builds a fresh level and
                // repoints car, general, wheel and the other fields at the new objects.
                BuildLevel();
            }
        };
        BuildLevel();
    }

    /// <summary>
    /// An object made inactive here, or under an inactive parent, gets no Awake from a later
    /// AddComponent, because the engine sends Awake only to active objects.
    /// </summary>
    static GameObject Make(string name, Transform parent = null, bool active = true, string tag = "Untagged")
    {
        GameObject made = new GameObject(name) { tag = tag };
        made.transform.SetParent(parent);
        made.SetActive(active);
        return made;
    }

    /// <summary>
    /// Makes a child object named for the part and returns only the added component.
    /// </summary>
    static T Add<T>(string name, Transform parent) where T : Component, new() => Make(name, parent).AddComponent<T>();

    void BuildLevel()
    {
        levelManager = Make("LevelManager").AddComponent<LevelManager>();
        // Thirty inactive level roots, Level01 to Level30, since "00" pads 7 to 07; Screen reports
        // the index of the first active one, so -1 until a script activates one.
        levelManager.levels = Enumerable.Range(1, 30).Select(i => Make("Level" + i.ToString("00"), null, false)).ToArray();

        GameObject carObject = Make("Car");
        Transform carTransform = carObject.transform;
        car = carObject.AddComponent<CarController>();
        car.thisrb = carObject.AddComponent<Rigidbody>();
        car.frontWheel = Add<WheelCollider>("FrontLeft", carTransform);
        car.frontWheel2 = Add<WheelCollider>("FrontRight", carTransform);
        car.rearWheel = Add<WheelCollider>("RearLeft", carTransform);
        car.rearWheel2 = Add<WheelCollider>("RearRight", carTransform);
        car.flParent = Make("FrontLeftParent", carTransform);
        car.frParent = Make("FrontRightParent", carTransform);
        car.wheelLeft = Make("FrontLeftMesh", car.flParent.transform);
        car.wheelRight = Make("FrontRightMesh", car.frParent.transform);
        car.wheelBackLeft = Make("RearLeftMesh", carTransform);
        car.WheelBackRight = Make("RearRightMesh", carTransform);
        car.brakeLight01 = Add<Light>("BrakeLight01", carTransform);
        car.brakeLight02 = Add<Light>("BrakeLight02", carTransform);
        car.revereLight01 = Add<Light>("ReverseLight01", carTransform);
        car.reverseLight02 = Add<Light>("ReverseLight02", carTransform);
        car.engineSound = Add<AudioSource>("Engine", carTransform);
        car.engineSound.Play(); // play on awake
        car.crashSound = Add<AudioSource>("Crash", carTransform);
        car.reverseBeep = Add<AudioSource>("ReverseBeep", carTransform);

        general = Make("General").AddComponent<General>();
        general.thisCarController = car;
        // The canvas is a root with no position or turn, so its children's world positions equal
        // the local ones set below; the wheel's (-330, -150, 0) is the centre that Pointer and
        // SteeringWheel measure angles around.
        Transform canvas = Make("Canvas").transform;
        // Every control below is a child of MainControls, so hiding that one object hides them
        // all, the steering wheel included.
        general.mainControls = Make("MainControls", canvas);
        Transform controls = general.mainControls.transform;
        // These panels and images start hidden and appear in Screen's list only once a script
        // activates them.
        general.pausePanel = Make("PausePanel", canvas, false);
        general.gameoverPanel = Make("GameOverPanel", canvas, false);
        general.completePanel = Make("CompletePanel", canvas, false);
        general.quitgamePanel = Make("QuitGamePanel", canvas, false);
        general.tutorialPanel = Make("TutorialPanel", canvas, false);
        general.crashedImage = Make("CrashedImage", canvas, false);
        general.successImage = Make("SuccessImage", canvas, false);
        general.gearLever = Make("GearLever", controls);
        general.gearLever.transform.localPosition = new Vector3(-30, 54, 0);
        general.leftButton = Make("LeftButton", controls);
        general.leftButton.transform.localPosition = new Vector3(-420, -180, 0);
        general.rightButton = Make("RightButton", controls);
        general.rightButton.transform.localPosition = new Vector3(-250, -180, 0);
        general.steeringControllsButton = Make("SteeringControlsButton", controls);
        general.tiltControlsButton = Make("TiltControlsButton", controls);
        general.buttonControlsButton = Make("ButtonControlsButton", controls);
        // The same Transform as leftButton, so moving either moves both.
        general.leftButtonPosition = general.leftButton.transform;
        general.brakeButtonPosition = Make("BrakeButton", controls).transform;
        general.brakeButtonPosition.localPosition = new Vector3(250, -180, 0);
        general.touchZone = Make("TouchZone", controls).transform;
        general.steeringWheel = Add<Image>("SteeringWheel", controls);
        general.steeringWheel.transform.localPosition = new Vector3(-330, -150, 0);
        // Sits on the Image's object, which is why WheelShown checks the Image's enabled flag.
        wheel = general.steeringWheel.gameObject.AddComponent<SteeringWheel>();
        // A child of the car one unit up; CameraControl follows it, so the camera moves with the
        // car.
        general.cameraPoint = Make("CameraPoint", carTransform);
        general.cameraPoint.transform.localPosition = new Vector3(0, 1, 0);
        // Named materials let Screen tell which one the obstacle's renderer holds.
        general.originalMaterial = new Material { name = "Original" };
        general.otherMaterial = new Material { name = "Blink" };
        general.topCamera = Make("TopCamera").AddComponent<Camera>();

        GameObject mainCamera = Make("MainCamera");
        mainCamera.AddComponent<Camera>();
        cameraControl = mainCamera.AddComponent<CameraControl>();
        cameraControl.target = general.cameraPoint.transform;
        general.thisCameraController = cameraControl;

        obstacle = Make("Obstacle", null, true, "Obstacles");
        obstacle.AddComponent<MeshRenderer>().material = general.originalMaterial;
        // Four parking zones tagged Col01 to Col04; "enter 3" uses zones[2], tagged Col03.
        zones = Enumerable.Range(1, 4).Select(i => Make("ParkingZone" + i, null, true, "Col0" + i)).ToArray();
        foreach (GameObject zone in zones)
        {
            zone.AddComponent<Collider>();
        }
    }

    /// <summary>
    /// Hands one line of input to the scripts and runs a frame, or the frames that a number asks for.
    /// Returns false, with a line of answer, for a line it can't read.
    /// </summary>
    public bool Do(string line)
    {
        // Runs of spaces give no empty words; a blank line gives none and is refused below.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        int frames = 1;
        // Only one or two words are taken; Apply may change frames, which stays 1 for every line
        // but a bare integer.
        if (words.Length == 0 || words.Length > 2 || !Apply(words[0], words.Length == 2 ? words[1] : null, ref frames))
        {
            Console.WriteLine($"Can't read \"{line}\"; the README lists the lines this takes.");
            return false;
        }
        // Stops early once a script loads the main menu or quits, leaving the remaining frames
        // unrun.
        for (int i = 0; i < frames && !ended && !Engine.quit; i++)
        {
            Engine.Frame();
        }
        // Held keys last only for the frames of the line that set them, so escape is a press
        // lasting one frame.
        Engine.keysHeld.Clear();
        return true;
    }

    bool Apply(string verb, string argument, ref int frames)
    {
        // The parse fails on a null argument, so number is false for one-word lines; "wheel 45"
        // gives value 45.
        bool number = float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out float value);
        switch (verb)
        {
            case "escape" when argument == null:
                Engine.keysHeld.Add(KeyCode.Escape);
                return true;
            case "crash" when argument == null:
                car.gameObject.SendMessage("OnCollisionEnter", new Collision(obstacle));
                return true;
            // The digit picks the zone: "2" gives argument[0] - '1' = 1, the second zone; the
            // guard keeps the index within 0 to 3.
            case "enter" or "leave" when argument is "1" or "2" or "3" or "4":
                car.gameObject.SendMessage(verb == "enter" ? "OnTriggerEnter" : "OnTriggerExit", zones[argument[0] - '1'].GetComponent<Collider>());
                return true;
            // Placed before the numeric case; a release with no held wheel sends nothing, so
            // repeated releases give one pointer-up.
            case "wheel" when argument == "release":
                if (wheelHeld)
                {
                    wheelHeld = false;
                    wheel.OnPointerUp(Pointer());
                }
                return true;
            case "wheel" when number:
                DragWheel(value);
                return true;
            case "tilt" when number:
                // Only the x axis of the device's tilt is set; y and z read 0.
                Engine.acceleration = new Vector3(value, 0, 0);
                return true;
            case "speed" when number:
                // What physics would give for a car moving straight ahead on wheels of 0.35 m radius.
                car.thisrb.velocity = new Vector3(0, 0, value);
                foreach (WheelCollider w in Wheels())
                {
                    // Metres per second to turns per minute: 10 m/s gives 600 / (2π × 0.35) ≈
                    // 272.8 rpm on each wheel.
                    w.rpm = value * 60 / (2 * MathF.PI * 0.35f);
                }
                return true;
        }
        // Reached only when no case matched: a bare integer is a frame count, 0 runs no frames but
        // still clears held keys, and a negative count is refused.
        if (argument == null && int.TryParse(verb, out int count))
        {
            frames = count;
            return count >= 0;
        }
        // Any other line is tried as a button name and refused when no matching method exists.
        return Press(verb, argument);
    }

    /// <summary>A UI button, wired as in the scene to a public method of General or of the ads manager;
    /// the pedals and turn buttons take down or up, as their EventTrigger passes true or false.</summary>
    bool Press(string name, string argument)
    {
        // DeclaredOnly keeps inherited members such as StartCoroutine from being called as
        // buttons.
        const BindingFlags declared = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
        MethodInfo method = typeof(General).GetMethod(name, declared);
        object target = general;
        // General is searched first, so a name both classes declare reaches General.
        if (method == null)
        {
            method = typeof(GambitAdsManager).GetMethod(name, declared);
            target = adsManager;
        }
        // parameters stays null when neither class has the method; each check below tests method
        // first, so it is never read then.
        Type[] parameters = method?.GetParameters().Select(p => p.ParameterType).ToArray();
        if (method != null && argument == null && parameters.Length == 0)
        {
            method.Invoke(target, null);
        }
        else if (method != null && argument is "down" or "up" && parameters.SequenceEqual(new[] { typeof(bool) }))
        {
            method.Invoke(target, new object[] { argument == "down" });
        }
        else
        {
            return false;
        }
        return true;
    }

    /// <summary>As Unity's event system, only a wheel that is shown takes the touch. The pointer moves
    /// around the wheel's centre in steps of at most 30 degrees, clockwise for a turn to the right.</summary>
    void DragWheel(float degrees)
    {
        // A hidden wheel ignores the whole line: no pointer-down is sent and pointerAngle does not
        // move.
        if (!WheelShown())
        {
            return;
        }
        // The first drag presses at the current pointerAngle, so the wheel has a starting angle
        // before any sweep.
        if (!wheelHeld)
        {
            wheelHeld = true;
            wheel.OnPointerDown(Pointer());
        }
        // Dragging 75 degrees sends sweeps of 30, 30 and 15, lowering pointerAngle from 90 to 15;
        // keeping each sweep far under 180 lets SteeringWheel's shortest-turn delta read its
        // direction, and the last step equals the remainder, so degrees reaches exactly 0.
        while (degrees != 0)
        {
            float step = Mathf.Clamp(degrees, -30, 30);
            degrees -= step;
            pointerAngle -= step;
            wheel.OnDrag(Pointer());
        }
    }

    /// <summary>
    /// A point 100 units from the wheel's centre at pointerAngle, so lowering the angle moves it
    /// clockwise.
    /// </summary>
    PointerEventData Pointer() => new PointerEventData
    {
        position = (Vector2)wheel.transform.position + new Vector2(Mathf.Cos(pointerAngle * Mathf.Deg2Rad), Mathf.Sin(pointerAngle * Mathf.Deg2Rad)) * 100
    };

    /// <summary>
    /// The Image can be disabled while its object stays active, and the object can be hidden
    /// through a parent, so both are checked.
    /// </summary>
    bool WheelShown() => general.steeringWheel.enabled && general.steeringWheel.gameObject.activeInHierarchy;

    /// <summary>
    /// Front left, front right, rear left, rear right: the order Screen prints them in.
    /// </summary>
    public WheelCollider[] Wheels() => new[] { car.frontWheel, car.frontWheel2, car.rearWheel, car.rearWheel2 };

    /// <summary>What the screen would show.</summary>
    public string Screen()
    {
        GameObject[] shown = { general.mainControls, general.tutorialPanel, general.pausePanel, general.quitgamePanel, general.crashedImage,
            general.gameoverPanel, general.successImage, general.completePanel, general.leftButton, general.rightButton,
            general.steeringControllsButton, general.tiltControlsButton, general.buttonControlsButton, general.steeringWheel.gameObject };
        // The wheel's object is judged by WheelShown and the rest by activeInHierarchy, so
        // anything under a hidden MainControls is left out; the level reads -1 when no level root
        // is active.
        string screen = "shown: " + string.Join(" ", shown.Where(o => o == general.steeringWheel.gameObject ? WheelShown() : o.activeInHierarchy).Select(o => o.name))
            + $" | level {Array.FindIndex(levelManager.levels, l => l.activeSelf)} | time scale {Time.timeScale}\n";
        screen += "wheels: " + string.Join(" | ", Wheels().Select(w => $"{w.name} motor {w.motorTorque} brake {w.brakeTorque} steer {w.steerAngle:F1}")) + "\n";
        // Lists the sources between Play and Stop, or "nothing" when there are none.
        string playing = string.Join(" ", new[] { car.engineSound, car.crashSound, car.reverseBeep }.Where(s => s.isPlaying).Select(s => s.name));
        screen += $"brake lights {(car.brakeLight01.enabled ? "on" : "off")}, reverse lights {(car.revereLight01.enabled ? "on" : "off")}"
            + $" | engine pitch {car.engineSound.pitch:F2} | playing: {(playing == "" ? "nothing" : playing)} | gear lever at y {general.gearLever.transform.localPosition.y}\n";
        Transform view = cameraControl.transform;
        return screen + $"camera at {view.position} facing {view.localEulerAngles}{(CameraControl.TopCamera ? " (top view)" : "")}"
            + $" | steering wheel at {SteeringWheel.wheelAngle:F0} degrees | obstacle {obstacle.GetComponent<MeshRenderer>().material.name}";
    }
}
