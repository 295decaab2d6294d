/*
 * Runs the pause menu's two panels and turns the cancel input into pause, back and resume actions.
 * Awake checks the required references, wires the buttons and hides both panels. Update reads the
 * cancel action and acts on the game manager's State. Every button handler except Resume acts only
 * while the state is Paused. The optional menu button is wired only when it is assigned.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Controls the in-game pause menu and its settings panel.
/// </summary>
[DisallowMultipleComponent]
public sealed class PauseMenuController : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private GameManager gameManager;
    [SerializeField] private GameObject pauseRoot;
    [SerializeField] private GameObject settingsRoot;
    [SerializeField] private Button resumeButton;
    [SerializeField] private Button settingsButton;
    [SerializeField] private Button restartButton;
    [SerializeField] private Button menuButton;
    [SerializeField] private Button settingsBackButton;
    [SerializeField] private InputActionReference cancelAction;

    /// <summary>
    /// Records whether OnEnable enabled the cancel action, so OnDisable disables it only in that
    /// case and leaves an action enabled elsewhere as it was.
    /// </summary>
    private bool ownsCancelAction;

    private void Awake()
    {
        string missingReferences = string.Empty;
        if (gameManager == null)
            missingReferences += "GameManager, ";
        if (pauseRoot == null)
            missingReferences += "Pause Root, ";
        if (settingsRoot == null)
            missingReferences += "Settings Root, ";
        if (resumeButton == null)
            missingReferences += "Resume button, ";
        if (settingsButton == null)
            missingReferences += "Settings button, ";
        if (restartButton == null)
            missingReferences += "Restart button, ";
        if (settingsBackButton == null)
            missingReferences += "Settings Back button, ";

        // Any missing required reference disables the component before listeners are added, so
        // Update never runs against null panels or buttons.
        if (!string.IsNullOrEmpty(missingReferences))
        {
            Debug.LogError($"PauseMenuController: assign references in the Inspector: {missingReferences.TrimEnd(' ', ',')}", this);
            enabled = false;
            return;
        }

        resumeButton.onClick.AddListener(Resume);
        settingsButton.onClick.AddListener(OpenSettings);
        restartButton.onClick.AddListener(Restart);
        settingsBackButton.onClick.AddListener(ReturnToPause);
        if (menuButton != null)
            menuButton.onClick.AddListener(ReturnToMainMenu);

        HidePanels();
    }

    private void OnEnable()
    {
        InputAction pause = cancelAction != null ? cancelAction.action : null;
        if (pause != null && !pause.enabled)
        {
            pause.Enable();
            ownsCancelAction = true;
        }
    }

    private void Update()
    {
        InputAction pause = cancelAction != null ? cancelAction.action : null;
        // If no enabled cancel action is available, the Escape key on the current keyboard is used
        // instead.
        bool pressed = pause != null && pause.enabled
            ? pause.WasPressedThisFrame()
            : Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame;
        if (!pressed || gameManager == null)
            return;

        if (gameManager.State == GameManager.GameState.Playing)
        {
            gameManager.PauseGame();
        }
        else if (gameManager.State == GameManager.GameState.Paused)
        {
            // While paused, cancel first closes the settings panel back to the pause panel, and
            // only from the pause panel does it resume the game.
            if (settingsRoot.activeSelf)
                ShowPause();
            else
                gameManager.ResumeGame();
        }
    }

    public void ShowPause()
    {
        // A null gameManager does not block this, but a manager in any state other than Paused
        // does.
        if (gameManager != null && gameManager.State != GameManager.GameState.Paused)
            return;

        SetPanel(settingsRoot, false);
        SetPanel(pauseRoot, true);
    }

    public void HidePanels()
    {
        SetPanel(settingsRoot, false);
        SetPanel(pauseRoot, false);
    }

    private void Resume()
    {
        if (gameManager != null)
            gameManager.ResumeGame();
    }

    private void OpenSettings()
    {
        if (gameManager == null || gameManager.State != GameManager.GameState.Paused)
            return;

        SetPanel(pauseRoot, false);
        SetPanel(settingsRoot, true);
    }

    private void ReturnToPause()
    {
        if (gameManager == null || gameManager.State != GameManager.GameState.Paused)
            return;

        ShowPause();
    }

    private void Restart()
    {
        if (gameManager != null && gameManager.State == GameManager.GameState.Paused)
            gameManager.Retry();
    }

    private void ReturnToMainMenu()
    {
        if (gameManager != null && gameManager.State == GameManager.GameState.Paused)
            gameManager.ReturnToMainMenu();
    }

    private static void SetPanel(GameObject panel, bool active)
    {
        // Calls SetActive only when the active state actually changes.
        if (panel != null && panel.activeSelf != active)
            panel.SetActive(active);
    }

    private void OnDisable()
    {
        if (ownsCancelAction && cancelAction != null && cancelAction.action != null)
            cancelAction.action.Disable();
        ownsCancelAction = false;
    }

    private void OnDestroy()
    {
        // Removes the listeners added in Awake; each removal checks its button for null.
        if (resumeButton != null)
            resumeButton.onClick.RemoveListener(Resume);
        if (settingsButton != null)
            settingsButton.onClick.RemoveListener(OpenSettings);
        if (restartButton != null)
            restartButton.onClick.RemoveListener(Restart);
        if (settingsBackButton != null)
            settingsBackButton.onClick.RemoveListener(ReturnToPause);
        if (menuButton != null)
            menuButton.onClick.RemoveListener(ReturnToMainMenu);
    }
}
