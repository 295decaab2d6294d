/*
 * Runs the main menu: panel switching, the settings panel, quitting, and starting a run. PlayGame
 * plays a confirm sound and, if a fire atmosphere is present, waits for its start flash before
 * starting. Starting uses a GameManager in the current scene when one exists. Otherwise it loads
 * the gameplay scene and sets a static flag, which the loaded scene reads once through
 * ConsumeStartGameplayAfterMainLoads. ShowMainMenu first offers a prologue the chance to play and
 * shows the menu panels only if it does not.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

[DisallowMultipleComponent]
public sealed class MainMenuController : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private GameManager gameManager;
    [SerializeField] private GameObject mainMenuPanel;
    [SerializeField] private GameObject settingsPanel;
    [SerializeField] private MainMenuFireAtmosphere fireAtmosphere;
    [SerializeField] private string gameplaySceneName = "Main";

    private PrologueController prologueController;
    private bool _playTransitionPending;
    /// <summary>
    /// Static so the flag survives the scene load that StartGameImmediately triggers.
    /// </summary>
    private static bool _startGameplayAfterMainLoads;

    public static bool ConsumeStartGameplayAfterMainLoads()
    {
        // Read-and-clear: only the first caller after the flag is set sees true.
        bool start = _startGameplayAfterMainLoads;
        _startGameplayAfterMainLoads = false;
        return start;
    }

    private void Awake()
    {
        if (fireAtmosphere == null) fireAtmosphere = GetComponent<MainMenuFireAtmosphere>();
        // Passing true also finds a PrologueController on an inactive child.
        prologueController = GetComponentInChildren<PrologueController>(true);
    }

    public void PlayGame()
    {
        // Ignores repeated clicks while the start flash is still playing.
        if (_playTransitionPending)
        {
            return;
        }

        AudioManager.PlayUiConfirm();
        if (fireAtmosphere != null)
        {
            _playTransitionPending = true;
            fireAtmosphere.PlayStartFlash(() =>
            {
                // The pending flag is cleared before starting, inside the flash completion
                // callback.
                _playTransitionPending = false;
                StartGameImmediately();
            });
            return;
        }

        StartGameImmediately();
    }

    private void StartGameImmediately()
    {
        // Looks the manager up lazily when none was assigned in the inspector.
        if (gameManager == null) gameManager = FindFirstObjectByType<GameManager>();
        if (gameManager != null)
        {
            gameManager.StartGame();
            return;
        }

        // Reloading the scene that is already active would not supply the missing manager, so the
        // start is abandoned with an error.
        if (SceneManager.GetActiveScene().name == gameplaySceneName)
        {
            Debug.LogError("MainMenuController: no GameManager was found in Main.unity. Run Game Jam > Setup Game Flow UI.", this);
            return;
        }

        // CanStreamedLevelBeLoaded is false when the scene is not in the build, which would make
        // LoadScene fail.
        if (!Application.CanStreamedLevelBeLoaded(gameplaySceneName))
        {
            Debug.LogError($"MainMenuController: gameplay scene '{gameplaySceneName}' is not in Build Settings. Add Assets/Scenes/{gameplaySceneName}.unity.", this);
            return;
        }

        // The flag is set before LoadScene, so the next scene can find it when it loads.
        _startGameplayAfterMainLoads = true;
        SceneManager.LoadScene(gameplaySceneName);
    }

    public void ShowMainMenu()
    {
        SetPanel(settingsPanel, false);
        // Both panels are hidden first, so a prologue plays over an empty menu.
        SetPanel(mainMenuPanel, false);

        if (prologueController == null) prologueController = GetComponentInChildren<PrologueController>(true);
        // When TryPlay returns true, the prologue takes over with StartGameImmediately as its
        // callback, and the menu panels stay hidden.
        if (prologueController != null && prologueController.TryPlay(StartGameImmediately)) return;

        ShowMainMenuPanels();
    }

    private void ShowMainMenuPanels()
    {
        SetPanel(settingsPanel, false);
        SetPanel(mainMenuPanel, true);
        if (fireAtmosphere != null) fireAtmosphere.SetAtmosphereVisible(true);
    }

    public void HideMainMenu()
    {
        SetPanel(settingsPanel, false);
        SetPanel(mainMenuPanel, false);
        // Hiding the menu also turns off the fire atmosphere, which ShowMainMenuPanels turns back
        // on.
        if (fireAtmosphere != null) fireAtmosphere.SetAtmosphereVisible(false);
    }

    public void OpenSettings()
    {
        SetPanel(mainMenuPanel, false);
        SetPanel(settingsPanel, true);
    }

    public void CloseSettings()
    {
        SetPanel(settingsPanel, false);
        SetPanel(mainMenuPanel, true);
    }

    public void ExitGame()
    {
        Application.Quit();
    }

    private static void SetPanel(GameObject panel, bool active)
    {
        if (panel != null && panel.activeSelf != active) panel.SetActive(active);
    }
}
