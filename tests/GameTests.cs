/*
 * Plays a level through the Game harness by feeding it text commands, then checks the scene's
 * panels, wheels, lights, sounds, camera, PlayerPrefs keys, Time.timeScale and console output.
 * Commands include button names, "down"/"up" presses, bare frame counts, speed, wheel drag, tilt,
 * zone and crash events. Console output goes into a per-test StringWriter, so analytics, ad and
 * scene-load messages can be searched afterwards. Start opens a level with the tutorial marked as
 * seen, and Do fails the test at the first command Game.Do rejects. Tests run one at a time
 * because they share static state such as Time.timeScale, PlayerPrefs, SteeringWheel.wheelAngle,
 * CameraControl.TopCamera and GameManager.instance.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test plays the scene that the example builds, through the scripts as the game joins them.</summary>
public class GameTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets an empty writer and searches
    /// of the log see only its own output.
    /// </summary>
    readonly StringWriter log = new StringWriter();

    /// <summary>
    /// Console.SetOut is process-wide, which is why the assembly turns off test parallelisation:
    /// two tests running at once would write into each other's logs.
    /// </summary>
    public GameTests() => Console.SetOut(log);

    /// <summary>A level as the main menu starts it, with the tutorial already seen, after its first frame.</summary>
    static Game Start(int level = 0)
    {
        Game game = new Game(level);
        // The flag is set after the Game is built but before the first frame, and that frame is
        // where the tutorial check takes effect; TutorialShowsOnFirstPlayUntilClosed skips this
        // step and gets the tutorial.
        PlayerPrefs.SetInt("Tutorial", 1);
        Do(game, "1");
        return game;
    }

    /// <summary>
    /// Each command must be accepted. The command itself is the assertion message, so a failure
    /// names the step that was refused.
    /// </summary>
    static void Do(Game game, params string[] lines)
    {
        foreach (string line in lines)
        {
            Assert.True(game.Do(line), line);
        }
    }

    [Fact]
    public void LevelStartShowsTheStoredLevelAndSendsLevelStart()
    {
        Game game = Start(3);
        // Exactly one of the 30 level objects is active, and it is the one at the index passed to
        // Start.
        Assert.Equal(new[] { 3 }, Enumerable.Range(0, 30).Where(i => game.levelManager.levels[i].activeSelf));
        Assert.Contains("Analytics: level_start level_index=3", log.ToString());
    }

    [Fact]
    public void PauseFreezesTheGameAndResumeBringsTheEngineSoundBack()
    {
        Game game = Start();
        Do(game, "PauseGameButton");
        Assert.True(game.general.pausePanel.activeSelf);
        Assert.False(game.general.mainControls.activeSelf);
        Assert.Equal(0, Time.timeScale);
        Assert.False(game.car.engineSound.isPlaying);
        // Only the last "medium rectangle" line counts, because the banner logs every show, hide
        // and destroy in order. TrimEnd in Lines lets EndsWith match whatever line ending the
        // output uses.
        Assert.EndsWith("BottomLeft shown", Lines("medium rectangle").Last());
        Do(game, "ResumeGameButton");
        Assert.False(game.general.pausePanel.activeSelf);
        Assert.True(game.general.mainControls.activeSelf);
        Assert.Equal(1, Time.timeScale);
        Assert.True(game.car.engineSound.isPlaying);
        Assert.EndsWith("BottomLeft hidden", Lines("medium rectangle").Last());
    }

    [Fact]
    public void DestroyLargeBannerRemovesIt()
    {
        Game game = Start();
        // The pause after the destroy checks that pausing no longer brings the banner back: the
        // last banner line stays "destroyed".
        Do(game, "DestroyLargeBanner", "PauseGameButton");
        Assert.EndsWith("BottomLeft destroyed", Lines("medium rectangle").Last());
    }

    [Fact]
    public void TutorialShowsOnFirstPlayUntilClosed()
    {
        Game game = new Game();
        Do(game, "1");
        Assert.True(game.general.tutorialPanel.activeSelf);
        Assert.False(game.general.mainControls.activeSelf);
        Assert.Equal(game.general.tutorialPanel.transform, game.general.touchZone.parent);
        Do(game, "CloseTutorial");
        Assert.False(game.general.tutorialPanel.activeSelf);
        Assert.True(game.general.mainControls.activeSelf);
        Assert.Equal(game.general.mainControls.transform, game.general.touchZone.parent);
        Do(game, "RestartButton");
        Assert.False(game.general.tutorialPanel.activeSelf);
        Assert.True(game.general.mainControls.activeSelf);
    }

    [Fact]
    public void AcceleratingDrivesAllFourWheelsAndReleasingCoasts()
    {
        Game game = Start();
        // "speed 10" sets the car's speed for the pitch check. With that speed the expected pitch
        // is 10 * 3.6 / 10 + 0.25 = 3.85.
        Do(game, "ToogleAccelerate down", "speed 10");
        Assert.All(game.Wheels(), w => Assert.Equal(1200, w.motorTorque));
        Assert.Equal(10 * 3.6 / 10 + .25, game.car.engineSound.pitch, 3);
        Do(game, "ToogleAccelerate up");
        Assert.All(game.Wheels(), w => Assert.Equal(0, w.motorTorque));
        // When the car coasts, only the last two wheels that Game.Wheels returns keep a 300 brake
        // torque, and the pitch drops to 0.2.
        Assert.Equal(new float[] { 0, 0, 300, 300 }, game.Wheels().Select(w => w.brakeTorque));
        Assert.Equal(0.2, game.car.engineSound.pitch, 3);
    }

    [Fact]
    public void BrakingBrakesAllFourWheelsWithTheBrakeLightsOn()
    {
        Game game = Start();
        Do(game, "ToogleBrake down");
        Assert.All(game.Wheels(), w => Assert.Equal(5000, w.brakeTorque));
        Assert.True(game.car.brakeLight01.enabled && game.car.brakeLight02.enabled);
        Do(game, "ToogleBrake up");
        Assert.False(game.car.brakeLight01.enabled || game.car.brakeLight02.enabled);
    }

    [Fact]
    public void ReverseGearDrivesBackwardsAndTurnsTheCameraAround()
    {
        Game game = Start();
        // Five frames after the gear change are enough for the torque sign, the lights, the beep
        // and the camera to follow.
        Do(game, "ReverseButton", "ToogleAccelerate down", "5");
        Assert.All(game.Wheels(), w => Assert.Equal(-1200, w.motorTorque));
        // The gear lever moves between y = 54 (forward) and y = -54 (reverse), and x stays at -30.
        Assert.Equal(new Vector3(-30, -54, 0), game.general.gearLever.transform.localPosition);
        Assert.True(game.car.revereLight01.enabled && game.car.reverseLight02.enabled);
        Assert.True(game.car.reverseBeep.isPlaying);
        // In reverse the camera sits in front of the car along z. In forward gear it sits behind.
        Assert.True(game.cameraControl.transform.position.z > game.car.transform.position.z);
        Do(game, "ReverseButton", "5");
        Assert.All(game.Wheels(), w => Assert.Equal(1200, w.motorTorque));
        Assert.Equal(new Vector3(-30, 54, 0), game.general.gearLever.transform.localPosition);
        Assert.False(game.car.revereLight01.enabled || game.car.reverseBeep.isPlaying);
        Assert.True(game.cameraControl.transform.position.z < game.car.transform.position.z);
    }

    [Fact]
    public void TurnButtonsSteerTheFrontWheelsAtTheirRates()
    {
        Game game = Start();
        Do(game, "ToogleRight down", "9");
        // Expected angle is 10 * 80 * 0.02 = 16 degrees. Both front wheels must match.
        Assert.Equal(10 * 80 * 0.02, game.car.frontWheel.steerAngle, 3);
        Assert.Equal(game.car.frontWheel.steerAngle, game.car.frontWheel2.steerAngle);
        Do(game, "40");
        // After 40 more frames the angle stops at 40 instead of growing.
        Assert.Equal(40, game.car.frontWheel.steerAngle);
        Do(game, "ToogleRight up");
        // Releasing the button moves the angle back by 150 * 0.02 = 3, from 40 to 37. Holding left
        // for 60 frames then reaches the other limit, -40.
        Assert.Equal(40 - 150 * 0.02, game.car.frontWheel.steerAngle, 3);
        Do(game, "Toogleft down", "60");
        Assert.Equal(-40, game.car.frontWheel2.steerAngle);
    }

    [Fact]
    public void SteeringWheelDragSteersAndReturnsWhenReleased()
    {
        Game game = Start();
        // The steering scheme must be selected first: TheHiddenSteeringWheelTakesNoDrag shows that
        // a drag on the default scheme leaves the angle at 0.
        Do(game, "ControllerChangeSteering", "wheel 270", "10");
        Assert.Equal(270, SteeringWheel.wheelAngle, 3);
        // The wheel graphic turns by the negative of wheelAngle, and 270 degrees of wheel gives 20
        // degrees of steer angle after 10 frames.
        Assert.Equal(-270, game.wheel.transform.localEulerAngles.z, 3);
        Assert.Equal(20, game.car.frontWheel.steerAngle, 3);
        Do(game, "wheel -1200");
        // A drag of -1200 from 270 stops at -540, so the wheel's range ends there. Releasing it
        // and running 40 frames brings both the wheel and the steer angle back to 0.
        Assert.Equal(-540, SteeringWheel.wheelAngle, 3);
        Do(game, "wheel release", "40");
        Assert.Equal(0, SteeringWheel.wheelAngle);
        Assert.Equal(0, game.car.frontWheel.steerAngle);
    }

    [Fact]
    public void TiltSteersFromTheAccelerometer()
    {
        Game game = Start();
        // A tilt reading of 0.5 held for 20 frames gives 25 degrees on both front wheels.
        Do(game, "ControllerChangeTilt", "tilt 0.5", "20");
        Assert.Equal(25, game.car.frontWheel.steerAngle, 3);
        Assert.Equal(25, game.car.frontWheel2.steerAngle, 3);
    }

    [Fact]
    public void ControlSchemeSwapsTheControlsAndIsKeptForTheNextLoad()
    {
        Game game = Start();
        General general = game.general;
        // The brake button's place is kept so the test can check that the button scheme puts it
        // back.
        Vector3 brakePlace = general.brakeButtonPosition.localPosition;
        Do(game, "ControllerChangeSteering");
        // The stored scheme numbers are 1 for buttons, 2 for the steering wheel and 3 for tilt.
        // Each scheme hides its own switch button and shows the others.
        Assert.Equal(2, PlayerPrefs.GetInt("Controller"));
        Assert.True(general.steeringWheel.enabled && general.tiltControlsButton.activeSelf);
        Assert.False(general.leftButton.activeSelf || general.rightButton.activeSelf || general.steeringControllsButton.activeSelf);
        Do(game, "ControllerChangeTilt");
        Assert.Equal(3, PlayerPrefs.GetInt("Controller"));
        Assert.True(general.buttonControlsButton.activeSelf);
        Assert.False(general.steeringWheel.enabled || general.tiltControlsButton.activeSelf);
        // Under tilt the brake moves to where the left button sits. Switching to buttons puts it
        // back where it started.
        Assert.Equal(general.leftButtonPosition.localPosition, general.brakeButtonPosition.localPosition);
        Do(game, "ControllerChangeButtons");
        Assert.Equal(1, PlayerPrefs.GetInt("Controller"));
        Assert.True(general.leftButton.activeSelf && general.rightButton.activeSelf && general.steeringControllsButton.activeSelf);
        Assert.Equal(brakePlace, general.brakeButtonPosition.localPosition);
        // After a restart the stored steering scheme is applied again to the car and the controls.
        Do(game, "ControllerChangeSteering", "RestartButton");
        Assert.Equal(CarController.ControllerType.steering, game.car.thisController);
        Assert.True(game.general.steeringWheel.enabled);
        Assert.False(game.general.leftButton.activeSelf);
    }

    [Fact]
    public void CrashShowsTheCrashThenGameOverAndFreezes()
    {
        Game game = Start();
        Do(game, "crash");
        Assert.True(game.general.crashedImage.activeSelf);
        Assert.False(game.general.mainControls.activeSelf);
        Assert.True(game.car.crashSound.isPlaying);
        // The obstacle's material alternates between "Blink" and "Original" every 13 frames. After
        // 26 frames the crash image gives way to the game-over panel and the banner.
        Assert.Equal("Blink", game.obstacle.GetComponent<MeshRenderer>().material.name);
        Do(game, "13");
        Assert.Equal("Original", game.obstacle.GetComponent<MeshRenderer>().material.name);
        Do(game, "13");
        Assert.Equal("Blink", game.obstacle.GetComponent<MeshRenderer>().material.name);
        Assert.False(game.general.crashedImage.activeSelf);
        Assert.True(game.general.gameoverPanel.activeSelf);
        Assert.EndsWith("BottomLeft shown", Lines("medium rectangle").Last());
        Do(game, "50");
        Assert.Equal(0, Time.timeScale);
        // 50 more frames leave the game frozen, and the end screen has added one to the ad
        // counter.
        Assert.Equal(1, game.gameManager.adsCounter);
    }

    [Fact]
    public void ParkingInAllFourZonesAtOnceCompletesTheLevel()
    {
        Game game = Start(4);
        // Zone 3 is left before zone 4 is entered, so 30 frames with only three zones occupied
        // must not complete the level. Re-entering zone 3 does.
        Do(game, "enter 1", "enter 2", "enter 3", "leave 3", "enter 4", "30");
        Assert.False(game.general.successImage.activeSelf || game.general.completePanel.activeSelf);
        Do(game, "enter 3");
        Assert.True(game.general.successImage.activeSelf);
        // Completing level index 4 sets LEVEL05, the key numbered one past the index, to 1. The
        // complete panel follows the success image within 90 frames.
        Assert.Equal(1, PlayerPrefs.GetInt("LEVEL05"));
        Assert.Contains("Analytics: level_complete level_index=4", log.ToString());
        Do(game, "90");
        Assert.True(game.general.completePanel.activeSelf);
        Assert.Equal(0, Time.timeScale);
    }

    [Fact]
    public void EscapeAsksBeforeQuitting()
    {
        Game game = Start();
        Do(game, "escape");
        Assert.True(game.general.quitgamePanel.activeSelf);
        Assert.False(game.general.mainControls.activeSelf);
        Assert.Equal(0, Time.timeScale);
        Do(game, "QuitGameNo");
        Assert.False(game.general.quitgamePanel.activeSelf);
        Assert.True(game.general.mainControls.activeSelf);
        Assert.Equal(1, Time.timeScale);
        Do(game, "escape", "QuitGameYes");
        // Engine.quit records the quit request, so the test process keeps running.
        Assert.True(Engine.quit);
    }

    [Fact]
    public void RestartNextLevelAndMainMenuLoadTheirScenes()
    {
        Game game = Start(5);
        General first = game.general;
        Do(game, "crash", "90", "RestartButton");
        // Unity's object-to-bool conversion gives false for a destroyed object, so this shows the
        // restart replaced the old General.
        Assert.False(first);
        Assert.Equal(1, Time.timeScale);
        Assert.True(game.general.mainControls.activeSelf && game.levelManager.levels[5].activeSelf);
        Do(game, "NextLevelButton");
        Assert.Equal(6, PlayerPrefs.GetInt("LevelNumber"));
        Assert.True(game.levelManager.levels[6].activeSelf);
        Assert.Contains("Analytics: level_start level_index=6", log.ToString());
        // From the last level, index 29, the next-level button loads MainMenu instead of a level.
        Do(Start(29), "NextLevelButton");
        Assert.Contains("Scene loaded: MainMenu", log.ToString());
        Game menu = Start();
        Do(menu, "MainMenuButton");
        Assert.True(menu.ended);
    }

    [Fact]
    public void CameraFollowsFromBehindOrLooksDownFromTheTop()
    {
        Game game = Start();
        Vector3 point = game.general.cameraPoint.transform.position;
        // The follow camera sits at the camera point plus (0, height, -distance). The top view
        // sits topHeight above it, looking straight down at 90 degrees.
        Assert.Equal(point + new Vector3(0, game.cameraControl.height, -game.cameraControl.distance), game.cameraControl.transform.position);
        Do(game, "ChangeCamera");
        Assert.Equal(point + new Vector3(0, game.cameraControl.topHeight, 0), game.cameraControl.transform.position);
        Assert.Equal(90, game.cameraControl.transform.localEulerAngles.x, 3);
        Do(game, "ChangeCamera");
        Assert.False(CameraControl.TopCamera);
    }

    [Fact]
    public void AnAdRunsOnEveryOtherEndScreenAlternatingTheOrder()
    {
        Game game = Start();
        string[] ads = new string[3];
        for (int i = 0; i < 3; i++)
        {
            // The log's length before each round marks where that round's output starts, so only
            // ad lines from that crash and restart are collected.
            int before = log.ToString().Length;
            Do(game, "crash", "90", "RestartButton");
            ads[i] = string.Join(",", log.ToString().Substring(before).Split('\n').Where(l => l.Contains("video ad shown") || l.Contains("interstitial")));
        }
        // An ad runs on the first and third end screens but not on the second. The first and third
        // differ, because the video ad and the interstitial swap order.
        Assert.NotEqual("", ads[0]);
        Assert.Equal("", ads[1]);
        Assert.NotEqual("", ads[2]);
        Assert.NotEqual(ads[0], ads[2]);
    }

    [Fact]
    public void NoBannerOrInterstitialWhileRemoveAdsIsSet()
    {
        Game game = new Game();
        PlayerPrefs.SetInt("remove_ads", 1);
        PlayerPrefs.SetInt("Tutorial", 1);
        // adsSwitch is static, so it is set here before the first frame along with the PlayerPrefs
        // flags.
        General.adsSwitch = false;
        Do(game, "1", "PauseGameButton", "ResumeGameButton", "ShowInterstitial", "crash", "90");
        // No ad of any kind is shown, yet the end screen still freezes the game and the ad counter
        // still counts.
        Assert.DoesNotContain("shown", log.ToString());
        Assert.Equal(0, Time.timeScale);
        Assert.Equal(1, game.gameManager.adsCounter);
    }

    [Fact]
    public void AdsWaitForTheInternetUntilALaterCheckInitialises()
    {
        Game game = new Game();
        // With no connection, nothing logs "AdMob". Once the connection returns, the next pause
        // initialises it, but that pause leaves the banner hidden; only the following pause shows
        // it.
        Engine.internetReachability = NetworkReachability.NotReachable;
        PlayerPrefs.SetInt("Tutorial", 1);
        Do(game, "1", "PauseGameButton", "ResumeGameButton");
        Assert.DoesNotContain("AdMob", log.ToString());
        Engine.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
        Do(game, "PauseGameButton");
        Assert.Contains("AdMob: initialised", log.ToString());
        Assert.EndsWith("BottomLeft hidden", Lines("medium rectangle").Last());
        Do(game, "ResumeGameButton", "PauseGameButton");
        Assert.EndsWith("BottomLeft shown", Lines("medium rectangle").Last());
    }

    [Fact]
    public void OneGameManagerIsKeptAcrossLoads()
    {
        Game game = Start();
        Do(game, "RestartButton");
        Assert.True(game.gameManager);
        Assert.Same(game.gameManager, GameManager.instance);
        // A second GameManager destroys its own object and leaves the first as the instance.
        GameManager second = new GameObject("GameManager").AddComponent<GameManager>();
        Assert.False(second.gameObject);
        Assert.Same(game.gameManager, GameManager.instance);
    }

    [Fact]
    public void TheFirstEndScreenWins()
    {
        Game parked = Start();
        // Once all four zones are occupied, a later crash shows no crash image, game-over panel or
        // crash sound.
        Do(parked, "enter 1", "enter 2", "enter 3", "enter 4", "crash", "90");
        Assert.True(parked.general.completePanel.activeSelf);
        Assert.False(parked.general.crashedImage.activeSelf || parked.general.gameoverPanel.activeSelf || parked.car.crashSound.isPlaying);
        Game crashed = Start();
        Do(crashed, "crash", "enter 1", "enter 2", "enter 3", "enter 4", "90");
        Assert.True(crashed.general.gameoverPanel.activeSelf);
        Assert.False(crashed.general.successImage.activeSelf || crashed.general.completePanel.activeSelf);
        // When the crash comes first, parking afterwards neither shows success nor stores LEVEL01
        // for level index 0.
        Assert.False(PlayerPrefs.HasKey("LEVEL01"));
    }

    [Fact]
    public void EscapeDoesNothingOnceAnEndScreenStarted()
    {
        Game game = Start();
        // The crash starts an end screen, and after that escape no longer opens the quit panel.
        Do(game, "crash", "escape");
        Assert.False(game.general.quitgamePanel.activeSelf);
    }

    [Fact]
    public void AStoredControllerOtherThanOneToThreeAppliesNoScheme()
    {
        Game game = new Game();
        PlayerPrefs.SetInt("Tutorial", 1);
        // An out-of-range value is kept as stored. No scheme hides its switch button, so all three
        // stay visible.
        PlayerPrefs.SetInt("Controller", 7);
        Do(game, "1");
        Assert.Equal(7, PlayerPrefs.GetInt("Controller"));
        General general = game.general;
        Assert.True(general.steeringControllsButton.activeSelf && general.tiltControlsButton.activeSelf && general.buttonControlsButton.activeSelf);
    }

    [Fact]
    public void TheHiddenSteeringWheelTakesNoDrag()
    {
        Game game = Start();
        // Under the default button scheme, the 40 frames leave the wheel hidden, and a later drag
        // does not change wheelAngle.
        Do(game, "40", "wheel 270");
        Assert.Equal(0, SteeringWheel.wheelAngle);
    }

    /// <summary>
    /// Each line is split on '\n' and trimmed at the end to drop a trailing '\r', so the EndsWith
    /// checks work with either line ending.
    /// </summary>
    string[] Lines(string containing) => log.ToString().Split('\n').Where(l => l.Contains(containing)).Select(l => l.TrimEnd()).ToArray();
}
