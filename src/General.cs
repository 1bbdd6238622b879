/*
 * Runs the in-level driving HUD, plus the pause, quit, crash and level-complete screens. Start
 * restores the saved control scheme and tutorial state from PlayerPrefs, and UI buttons feed input
 * flags and mode switches. Update watches the static gameOver and levelComplete flags and starts
 * the matching end-screen coroutine once. Each end screen records progress, counts toward
 * alternating interstitial ads, and then freezes time with Time.timeScale = 0. The scene-changing
 * buttons reload the level or menu and shrink the banner.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Analytics;

public class General : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start, so it is null until this component's Start has run.
    /// </summary>
    public static General Instance;

    [HideInInspector]
    public bool Accelerate, Brake, Left, Right;
    public CarController thisCarController;
    public CameraControl thisCameraController;

    //Controll Menu Stuff
    public GameObject mainControls;
    public GameObject pausePanel;
    public GameObject gameoverPanel;
    public GameObject completePanel;
    public GameObject quitgamePanel;
    public GameObject tutorialPanel;
    public GameObject gearLever;
    public GameObject leftButton;
    public GameObject rightButton;
    public GameObject steeringControllsButton;
    public GameObject tiltControlsButton;
    public GameObject buttonControlsButton;
    public GameObject crashedImage;
    public GameObject successImage;
    public GameObject cameraPoint;
    public Image steeringWheel;
    /// <summary>
    /// Mirrors CarController.reverse; the two are flipped together in ReverseButton, and this one
    /// drives the gear lever animation in Update.
    /// </summary>
    public bool reverseGear;
    public Transform leftButtonPosition, brakeButtonPosition;
    Vector3 brakeButtonPositionOriginal;

    /// <summary>
    /// Raised outside this class and cleared by Update on the frame after it is seen; being static,
    /// the values are shared and survive scene reloads.
    /// </summary>
    public static bool gameOver, levelComplete;
    /// <summary>
    /// once stays true after the first end screen starts, so a later gameOver or levelComplete in
    /// the same scene is consumed without effect.
    /// </summary>
    bool startRotation, once;
    public static bool adsSwitch, soundsOff, levelDone;

    public Material originalMaterial, otherMaterial;

    public Transform touchZone;
    bool backdisable;
    public Camera topCamera;

    public void Start()
    {
        Instance = this;

        Time.timeScale = 1;
        levelDone = false;
        soundsOff = false;

        // On first play the tutorial is shown instead of the controls. The touch zone is moved
        // under it so it stays active, and it is placed first so it draws behind the other
        // children.
        if (!PlayerPrefs.HasKey("Tutorial"))
        {
            mainControls.SetActive(false);
            tutorialPanel.SetActive(true);
            touchZone.SetParent(tutorialPanel.transform);
            touchZone.SetAsFirstSibling();
        }

        // Captured before the controller setup below, because tilt mode moves the brake button and
        // buttons mode must later put it back here.
        brakeButtonPositionOriginal = brakeButtonPosition.localPosition;
        gameOver = false;
        levelComplete = false;

        // A missing preference defaults to 1 (buttons). Values other than 1, 2 or 3 leave the
        // inspector layout untouched.
        if (!PlayerPrefs.HasKey("Controller"))
        {
            PlayerPrefs.SetInt("Controller", 1);
        }
        if (PlayerPrefs.GetInt("Controller") == 1)
        {
            ControllerChangeButtons();
        }
        else if (PlayerPrefs.GetInt("Controller") == 2)
        {
            ControllerChangeSteering();
        }
        else if (PlayerPrefs.GetInt("Controller") == 3)
        {
            ControllerChangeTilt();
        }

        //== UnityAnalaytics
        AnalyticsEvent.Custom("level_start", new Dictionary<string, object> {{
                                  "level_index", (PlayerPrefs.GetInt("LevelNumber"))    }});
    }

    public void ToogleAccelerate(bool flag)
    {
        Accelerate = flag;
    }
    public void ToogleBrake(bool flag)
    {
        Brake = flag;
    }
    public void Toogleft(bool flag)
    {
        Left = flag;
    }
    public void ToogleRight(bool flag)
    {
        Right = flag;
    }

    private void Update()
    {
        // MoveTowards steps up to 25 units per frame, not per second. Going from y 54 to y -54
        // (108 units) takes 5 frames: 25×4 = 100, then the last 8.
        if (reverseGear)
        {
            gearLever.transform.localPosition = Vector3.MoveTowards(gearLever.transform.localPosition, new Vector3(-30, -54, 0), 25);
        }
        else
        {
            gearLever.transform.localPosition = Vector3.MoveTowards(gearLever.transform.localPosition, new Vector3(-30, 54, 0), 25);
        }

        if (gameOver)
        {
            // Blink and GameOverScreen start only for the first outcome seen. backdisable blocks
            // the Escape quit panel from then on.
            if (!once)
            {
                StartCoroutine(Blink());
                soundsOff = true;
                StartCoroutine(GameOverScreen());
                once = true;
                backdisable = true;
            }
            gameOver = false;
        }
        if (levelComplete)
        {
            if (!once)
            {
                soundsOff = true;
                levelDone = true;
                StartCoroutine(LevelCompleteScreen());
                once = true;
                backdisable = true;
            }
            levelComplete = false;
        }

        // GetKey stays true while the key is held, so this runs on every frame of the hold; it
        // also pauses time.
        if (Input.GetKey(KeyCode.Escape) && !backdisable)
        {
            Time.timeScale = 0;
            mainControls.SetActive(false);
            quitgamePanel.SetActive(true);
            GambitAdsManager.Instance.ShowLargeAdmobBanner();
        }

        if (startRotation)
        {
            // This scales with deltaTime at 75 degrees per second. The orbit stops once an end
            // screen sets timeScale to 0, because deltaTime then reads 0.
            cameraPoint.transform.localEulerAngles = new Vector3(0, cameraPoint.transform.localEulerAngles.y + Time.deltaTime * 75, 0);
        }
    }

    public void CloseTutorial()
    {
        mainControls.SetActive(true);
        tutorialPanel.SetActive(false);
        PlayerPrefs.SetInt("Tutorial", 1);
        touchZone.SetParent(mainControls.transform);
        touchZone.SetAsFirstSibling();
    }
    
    /// <summary>
    /// The crash image shows for 0.5 real seconds, then the panel shows for 1 scaled second before
    /// time freezes. adsCounter drives the ad cadence: counts 0, 2, 4… play an ad and 1, 3… skip.
    /// adsSwitch alternates which ad call is used.
    /// </summary>
    IEnumerator GameOverScreen()
    {
        mainControls.SetActive(false);
        crashedImage.SetActive(true);
        steeringWheel.enabled = false;
        startRotation = true;
        yield return new WaitForSecondsRealtime(.5f);
        crashedImage.SetActive(false);
        gameoverPanel.SetActive(true);
        ShowLargeBanner();
        yield return new WaitForSeconds(1);

        if (GameManager.instance.adsCounter % 2 == 0)
        {
            Debug.Log("AD");
            if (adsSwitch)
            {
                GambitAdsManager.Instance.UnityAdmob();
            }
            else
            {
                GambitAdsManager.Instance.AdmobUnity();
            }
            adsSwitch = !adsSwitch;
        }

        Time.timeScale = 0;
        GameManager.instance.adsCounter++;
    }

    void ShowLargeBanner()
    {
        GambitAdsManager.Instance.ShowLargeAdmobBanner();
    }
    void ShowSmallBanner()
    {
        GambitAdsManager.Instance.HideLargeAdmobBanner();
    }

    IEnumerator LevelCompleteScreen()
    {
        //== Unity Analytics
        AnalyticsEvent.Custom("level_complete", new Dictionary<string, object> {{
                                  "level_index", (PlayerPrefs.GetInt("LevelNumber"))    }});

        mainControls.SetActive(false);
        successImage.SetActive(true);
        steeringWheel.enabled = false;
        startRotation = true;

        // LevelNumber n unlocks key LEVEL(n+1) with two digits, e.g. 4 sets LEVEL05. Only values
        // 0–29 set a key.
        if (PlayerPrefs.GetInt("LevelNumber") == 0) { PlayerPrefs.SetInt("LEVEL01", 1); }
        if (PlayerPrefs.GetInt("LevelNumber") == 1) { PlayerPrefs.SetInt("LEVEL02", 1); }
        if (PlayerPrefs.GetInt("LevelNumber") == 2) { PlayerPrefs.SetInt("LEVEL03", 1); }
        if (PlayerPrefs.GetInt("LevelNumber") == 3) { PlayerPrefs.SetInt("LEVEL04", 1); }
        if (PlayerPrefs.GetInt("LevelNumber") == 4) { PlayerPrefs.SetInt("LEVEL05", 1); }
        if (PlayerPrefs.GetInt("LevelNumber") == 5) { PlayerPrefs.SetInt("LEVEL06", 1); }
        if (PlayerPrefs.GetInt("LevelNumber") == 6) { PlayerPrefs.SetInt("LEVEL07", 1); }
        if (PlayerPrefs.GetInt("LevelNumber") == 7) { PlayerPrefs.SetInt("LEVEL08", 1); }
        if (PlayerPrefs.GetInt("LevelNumber") == 8) { PlayerPrefs.SetInt("LEVEL09", 1); }
        if (PlayerPrefs.GetInt("LevelNumber") == 9) { PlayerPrefs.SetInt("LEVEL10", 1); }
        if (PlayerPrefs.GetInt("LevelNumber") == 10) { PlayerPrefs.SetInt("LEVEL11", 1); }
        if (PlayerPrefs.GetInt("LevelNumber") == 11) { PlayerPrefs.SetInt("LEVEL12", 1); }
        if (PlayerPrefs.GetInt("LevelNumber") == 12) { PlayerPrefs.SetInt("LEVEL13", 1); }
        if (PlayerPrefs.GetInt("LevelNumber") == 13) { PlayerPrefs.SetInt("LEVEL14", 1); }
        if (PlayerPrefs.GetInt("LevelNumber") == 14) { PlayerPrefs.SetInt("LEVEL15", 1); }
        if (PlayerPrefs.GetInt("LevelNumber") == 15) { PlayerPrefs.SetInt("LEVEL16", 1); }
        if (PlayerPrefs.GetInt("LevelNumber") == 16) { PlayerPrefs.SetInt("LEVEL17", 1); }
        if (PlayerPrefs.GetInt("LevelNumber") == 17) { PlayerPrefs.SetInt("LEVEL18", 1); }
        if (PlayerPrefs.GetInt("LevelNumber") == 18) { PlayerPrefs.SetInt("LEVEL19", 1); }
        if (PlayerPrefs.GetInt("LevelNumber") == 19) { PlayerPrefs.SetInt("LEVEL20", 1); }
        if (PlayerPrefs.GetInt("LevelNumber") == 20) { PlayerPrefs.SetInt("LEVEL21", 1); }
        if (PlayerPrefs.GetInt("LevelNumber") == 21) { PlayerPrefs.SetInt("LEVEL22", 1); }
        if (PlayerPrefs.GetInt("LevelNumber") == 22) { PlayerPrefs.SetInt("LEVEL23", 1); }
        if (PlayerPrefs.GetInt("LevelNumber") == 23) { PlayerPrefs.SetInt("LEVEL24", 1); }
        if (PlayerPrefs.GetInt("LevelNumber") == 24) { PlayerPrefs.SetInt("LEVEL25", 1); }
        if (PlayerPrefs.GetInt("LevelNumber") == 25) { PlayerPrefs.SetInt("LEVEL26", 1); }
        if (PlayerPrefs.GetInt("LevelNumber") == 26) { PlayerPrefs.SetInt("LEVEL27", 1); }
        if (PlayerPrefs.GetInt("LevelNumber") == 27) { PlayerPrefs.SetInt("LEVEL28", 1); }
        if (PlayerPrefs.GetInt("LevelNumber") == 28) { PlayerPrefs.SetInt("LEVEL29", 1); }
        if (PlayerPrefs.GetInt("LevelNumber") == 29) { PlayerPrefs.SetInt("LEVEL30", 1); }

        yield return new WaitForSecondsRealtime(.5f);
        successImage.SetActive(false);
        completePanel.SetActive(true);
        // This repeats the hide from two lines above.
        successImage.SetActive(false);
        ShowLargeBanner();
        yield return new WaitForSeconds(1);

        if (GameManager.instance.adsCounter % 2 == 0)
        {
            Debug.Log("AD");
            if (adsSwitch)
            {
                GambitAdsManager.Instance.UnityAdmob();
            }
            else
            {
                GambitAdsManager.Instance.AdmobUnity();
            }
            adsSwitch = !adsSwitch;
        }

        Time.timeScale = 0;
        GameManager.instance.adsCounter++;
    }

    /// <summary>
    /// This restarts itself after each cycle, flashing the collision object's material every 0.25
    /// s. Its waits are scaled, so it stalls once time is frozen, and it ends when the scene
    /// unloads.
    /// </summary>
    public IEnumerator Blink()
    {
        CarController.collisionObject.material = otherMaterial;
        yield return new WaitForSeconds(.25f);
        CarController.collisionObject.material = originalMaterial;
        yield return new WaitForSeconds(.25f);
        StartCoroutine(Blink());
    }

    /// <summary>
    /// The car's reverse flag and the gear lever toggle together. The camera target turns to face
    /// backwards (180) in reverse and forwards (0) otherwise.
    /// </summary>
    public void ReverseButton()
    {
        CarController.reverse = !CarController.reverse;
        reverseGear = !reverseGear;
        if (CarController.reverse)
        {
            thisCameraController.target.localEulerAngles = new Vector3(0, 180, 0);
            CameraControl.instance.rotVal = 180;
        }
        else
        {
            thisCameraController.target.localEulerAngles = new Vector3(0, 0, 0);
            CameraControl.instance.rotVal = 0;
        }
    }

    /// <summary>
    /// Each mode hides its own switch button and shows the next one, cycling buttons → steering →
    /// tilt → buttons.
    /// </summary>
    public void ControllerChangeSteering()
    {
        PlayerPrefs.SetInt("Controller", 2);
        leftButton.SetActive(false);
        rightButton.SetActive(false);
        steeringWheel.enabled = true;
        thisCarController.thisController = CarController.ControllerType.steering;
        tiltControlsButton.SetActive(true);
        steeringControllsButton.SetActive(false);
        buttonControlsButton.SetActive(false);
    }
    public void ControllerChangeTilt()
    {
        PlayerPrefs.SetInt("Controller", 3);
        thisCarController.thisController = CarController.ControllerType.tilt;
        tiltControlsButton.SetActive(false);
        steeringControllsButton.SetActive(false);
        buttonControlsButton.SetActive(true);
        leftButton.SetActive(false);
        rightButton.SetActive(false);
        steeringWheel.enabled = false;
        // Left and right buttons are hidden in tilt mode, so the brake takes the left button's
        // place.
        brakeButtonPosition.localPosition = leftButtonPosition.localPosition;
    }
    public void ControllerChangeButtons()
    {
        PlayerPrefs.SetInt("Controller", 1);
        thisCarController.thisController = CarController.ControllerType.buttons;
        tiltControlsButton.SetActive(false);
        steeringControllsButton.SetActive(true);
        buttonControlsButton.SetActive(false);
        leftButton.SetActive(true);
        rightButton.SetActive(true);
        steeringWheel.enabled = false;
        brakeButtonPosition.localPosition = brakeButtonPositionOriginal;
    }

    public void PauseGameButton()
    {
        Time.timeScale = 0;
        soundsOff = true;
        mainControls.SetActive(false);
        pausePanel.SetActive(true);
        steeringWheel.enabled = false;
        ShowLargeBanner();
    }

    public void ResumeGameButton()
    {
        Time.timeScale = 1;
        soundsOff = false;
        mainControls.SetActive(true);
        pausePanel.SetActive(false);
        // The steering wheel comes back only in steering mode (2), because PauseGameButton
        // disables it in every mode.
        if (PlayerPrefs.GetInt("Controller") == 2)
        {
            steeringWheel.enabled = true;
        }
        ShowSmallBanner();
    }

    /// <summary>
    /// LoadScene completes after the current frame, so the banner call below still runs.
    /// </summary>
    public void MainMenuButton()
    {
        SceneManager.LoadScene("MainMenu");
        ShowSmallBanner();
    }

    public void RestartButton()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        ShowSmallBanner();
    }

    public void QuitGameYes()
    {
        Application.Quit();
    }
    /// <summary>
    /// When the quit panel was opened over the pause panel, time stays frozen and the controls stay
    /// hidden. Otherwise play resumes, with the controls shown unless the tutorial is up.
    /// </summary>
    public void QuitGameNo()
    {
        if (!pausePanel.activeSelf)
        {
            Time.timeScale = 1;
            mainControls.SetActive(!tutorialPanel.activeSelf);
        }
        quitgamePanel.SetActive(false);
        ShowSmallBanner();
    }

    public void NextLevelButton()
    {
        // 29 is the last index handled by LevelCompleteScreen, so that level returns to the menu.
        if (PlayerPrefs.GetInt("LevelNumber") == 29)
        {
            MainMenuButton();
        }
        else
        {
            RestartButton();
            // This runs after the reload is requested but before the new scene starts.
            // LevelManager in the reloaded scene therefore reads the incremented number.
            PlayerPrefs.SetInt("LevelNumber", PlayerPrefs.GetInt("LevelNumber") + 1);
        }
        ShowSmallBanner();
    }

    public void ChangeCamera()
    {
        CameraControl.TopCamera = !CameraControl.TopCamera;
    }
}
