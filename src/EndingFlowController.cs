/*
 * Runs the end-of-run screens. A win or loss plays an outcome prelude from EndingSequenceView
 * inside a coroutine; Space or a left click skips it once 0.3 s have passed, and a 20 s unscaled
 * timeout ends it if it stalls. After a win the choice screen appears, and a choice is recorded in
 * EndingStatistics before the matching ending plays. After a loss the caller's callback runs. Bind
 * must supply the GameManager first, because every entry point checks its State against Won or
 * Lost. Calls in the wrong state are dropped, although a defeat callback still fires.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public sealed class EndingFlowController : MonoBehaviour
{
    [Header("Экран выбора")]
    [SerializeField] private GameObject choiceRoot;
    [SerializeField] private Text choiceDescriptionText;
    [SerializeField] private Button rekindleWorldButton;
    [SerializeField] private Button keepEmberButton;

    [Header("Экран концовки")]
    [SerializeField] private GameObject sequenceRoot;
    [SerializeField] private Button mainMenuButton;
    [SerializeField] private EndingSequenceView sequenceView;

    private GameManager gameManager;
    /// <summary>
    /// Set when a choice is committed, so a second button press cannot record another choice or
    /// start a second ending.
    /// </summary>
    private bool choiceCommitted;
    private bool outcomePreludeActive;
    /// <summary>
    /// Remains true after a prelude ends, so later Show*Prelude calls are ignored until Hide clears
    /// it.
    /// </summary>
    private bool outcomePreludeCompleted;
    private bool outcomeWasVictory;
    private float outcomeSurvivedSeconds;
    /// <summary>
    /// Compared against unscaled time, so the skip delay still elapses while Time.timeScale is 0.
    /// </summary>
    private float skipInputEnabledAt;
    /// <summary>
    /// Two handles are kept: the outer routine watches for completion or timeout, and the inner one
    /// runs the view's playback. A skip must stop both of them.
    /// </summary>
    private Coroutine outcomeRoutine;
    private Coroutine outcomePlaybackRoutine;
    /// <summary>
    /// Held until the defeat prelude ends. It is cleared before it is invoked, so it runs at most
    /// once.
    /// </summary>
    private System.Action defeatPreludeCompleted;

    private void Update()
    {
        if (!outcomePreludeActive || Time.unscaledTime < skipInputEnabledAt)
        {
            return;
        }

        if (WasAdvancePressedThisFrame())
        {
            SkipOutcomePrelude();
        }
    }

    private static bool WasAdvancePressedThisFrame()
    {
        var keyboard = UnityEngine.InputSystem.Keyboard.current;
        var mouse = UnityEngine.InputSystem.Mouse.current;
        // Either the Input System devices or the legacy Input API counts as a press. The
        // non-short-circuit | evaluates both sides.
        var inputSystemPressed = (keyboard != null && keyboard.spaceKey.wasPressedThisFrame)
                                 || (mouse != null && mouse.leftButton.wasPressedThisFrame);
        var legacyInputPressed = Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.Space);
        return inputSystemPressed | legacyInputPressed;
    }

    public void Bind(GameManager manager)
    {
        // Binding the same manager again returns early so listeners are not added twice. A
        // different manager first has the old listeners removed.
        if (gameManager == manager)
        {
            return;
        }

        UnbindButtons();
        gameManager = manager;

        if (rekindleWorldButton != null)
        {
            rekindleWorldButton.onClick.AddListener(ChooseRekindleWorld);
        }

        if (keepEmberButton != null)
        {
            keepEmberButton.onClick.AddListener(ChooseKeepEmber);
        }

        if (mainMenuButton != null)
        {
            mainMenuButton.onClick.AddListener(ReturnToMainMenu);
        }
    }

    public void ShowVictoryPrelude(float survivedSeconds)
    {
        BeginOutcomePrelude(true, survivedSeconds, null);
    }

    public void ShowDefeatPrelude(float survivedSeconds, System.Action onCompleted)
    {
        BeginOutcomePrelude(false, survivedSeconds, onCompleted);
    }

    private void BeginOutcomePrelude(bool didWin, float survivedSeconds, System.Action onCompleted)
    {
        var expectedState = didWin ? GameManager.GameState.Won : GameManager.GameState.Lost;
        // A call in the wrong state still runs the defeat callback immediately, so the caller's
        // flow continues. A victory call is simply dropped.
        if (gameManager == null || gameManager.State != expectedState)
        {
            if (!didWin && onCompleted != null)
            {
                onCompleted();
            }

            return;
        }

        // A second call during or after a prelude returns here, and its own onCompleted is never
        // invoked.
        if (outcomePreludeActive || outcomePreludeCompleted)
        {
            return;
        }

        // Cancels any coroutine this component is still running, including an ending started by
        // SelectChoice.
        StopAllCoroutines();
        outcomeRoutine = null;
        outcomePlaybackRoutine = null;
        choiceCommitted = false;
        outcomeWasVictory = didWin;
        outcomeSurvivedSeconds = survivedSeconds;
        defeatPreludeCompleted = onCompleted;
        outcomePreludeActive = true;
        // A prelude starting at unscaled time 12.0 s accepts skips from 12.3 s onward.
        skipInputEnabledAt = Time.unscaledTime + 0.3f;

        SetActive(choiceRoot, false);
        SetActive(sequenceRoot, true);
        if (mainMenuButton != null)
        {
            mainMenuButton.gameObject.SetActive(false);
        }

        // Without a view there is nothing to play, so the prelude is marked finished at once and
        // control goes straight to the choice or the callback.
        if (sequenceView == null)
        {
            outcomePreludeActive = false;
            outcomePreludeCompleted = true;
            SetActive(sequenceRoot, false);

            if (didWin)
            {
                ShowChoice(survivedSeconds);
            }
            else
            {
                var callback = defeatPreludeCompleted;
                defeatPreludeCompleted = null;
                callback?.Invoke();
            }

            return;
        }

        outcomeRoutine = StartCoroutine(PlayOutcomePreludeRoutine(didWin));
    }

    private IEnumerator PlayOutcomePreludeRoutine(bool didWin)
    {
        var sequenceCompleted = false;
        // The inner playback runs as its own coroutine so this routine can stop it on timeout. The
        // lambda flips the local flag when playback ends.
        outcomePlaybackRoutine = StartCoroutine(RunOutcomeView(didWin, () => sequenceCompleted = true));

        const float fallbackTimeout = 20f;
        var elapsed = 0f;
        while (!sequenceCompleted && elapsed < fallbackTimeout)
        {
            // Unscaled delta time lets the timeout advance even when the game is paused through
            // timeScale.
            elapsed += Time.unscaledDeltaTime;
            yield return null;
        }

        if (!sequenceCompleted)
        {
            Debug.LogWarning("EndingFlowController: outcome prelude reached its safety timeout; continuing to the result flow.", this);

            if (outcomePlaybackRoutine != null)
            {
                StopCoroutine(outcomePlaybackRoutine);
            }

            if (sequenceView != null)
            {
                sequenceView.StopOutcomeAmbience();
                sequenceView.ResetVisuals();
            }
        }

        // Both handles are cleared before completion, so a later Skip does not try to stop
        // finished coroutines.
        outcomePlaybackRoutine = null;
        outcomeRoutine = null;
        CompleteOutcomePrelude();
    }

    private IEnumerator RunOutcomeView(bool didWin, System.Action onCompleted)
    {
        yield return sequenceView.PlayOutcomePrelude(didWin);
        onCompleted?.Invoke();
    }

    private void SkipOutcomePrelude()
    {
        if (!outcomePreludeActive)
        {
            return;
        }

        if (outcomeRoutine != null)
        {
            // The outer routine is stopped first so it cannot reach CompleteOutcomePrelude on its
            // own afterwards.
            StopCoroutine(outcomeRoutine);
            outcomeRoutine = null;
        }

        if (outcomePlaybackRoutine != null)
        {
            StopCoroutine(outcomePlaybackRoutine);
            outcomePlaybackRoutine = null;
        }

        if (sequenceView != null)
        {
            sequenceView.StopOutcomeAmbience();
            sequenceView.ResetVisuals();
        }

        CompleteOutcomePrelude();
    }

    private void CompleteOutcomePrelude()
    {
        // This guard makes completion happen once, whether it is reached by a normal end, the
        // timeout or a skip.
        if (!outcomePreludeActive)
        {
            return;
        }

        outcomePreludeActive = false;
        outcomePreludeCompleted = true;
        SetActive(sequenceRoot, false);
        if (mainMenuButton != null)
        {
            mainMenuButton.gameObject.SetActive(true);
        }

        if (outcomeWasVictory)
        {
            ShowChoice(outcomeSurvivedSeconds);
            return;
        }

        var callback = defeatPreludeCompleted;
        defeatPreludeCompleted = null;
        // The callback is consumed in every case, but it runs only if the state is still Lost. If
        // the state changed during the prelude, it is discarded.
        if (gameManager != null && gameManager.State == GameManager.GameState.Lost)
        {
            callback?.Invoke();
        }
    }

    public void ShowChoice(float survivedSeconds)
    {
        if (gameManager == null || gameManager.State != GameManager.GameState.Won)
        {
            return;
        }

        // ShowChoice is public and may interrupt a prelude directly. It clears
        // outcomePreludeActive but leaves outcomePreludeCompleted as it was.
        StopAllCoroutines();
        outcomeRoutine = null;
        outcomePlaybackRoutine = null;
        outcomePreludeActive = false;
        choiceCommitted = false;
        SetActive(sequenceRoot, false);

        if (sequenceView != null)
        {
            sequenceView.ResetVisuals();
        }

        if (mainMenuButton != null)
        {
            mainMenuButton.gameObject.SetActive(true);
        }

        if (choiceDescriptionText != null)
        {
            choiceDescriptionText.text =
                "Ты выдержал " + FormatTime(survivedSeconds) + " и разбудил древний маяк.\n\n" +
                "Но маяк не создаёт огонь. Он посылает зов другим источникам пламени. Вдали кто-то всё ещё хранит свет.\n\n" +
                "Что станет с последней искрой?";
        }

        SetActive(choiceRoot, true);
    }

    public void Hide()
    {
        StopAllCoroutines();
        outcomeRoutine = null;
        outcomePlaybackRoutine = null;
        outcomePreludeActive = false;
        // Hide is the only place that resets outcomePreludeCompleted, which allows a new prelude
        // to run.
        outcomePreludeCompleted = false;
        defeatPreludeCompleted = null;

        if (sequenceView != null)
        {
            sequenceView.StopOutcomeAmbience();
            sequenceView.ResetVisuals();
        }

        if (mainMenuButton != null)
        {
            mainMenuButton.gameObject.SetActive(true);
        }

        choiceCommitted = false;
        SetActive(choiceRoot, false);
        SetActive(sequenceRoot, false);
    }

    private void ChooseRekindleWorld()
    {
        SelectChoice(EndingStatistics.Choice.RekindleWorld);
    }

    private void ChooseKeepEmber()
    {
        SelectChoice(EndingStatistics.Choice.KeepEmber);
    }

    private void SelectChoice(EndingStatistics.Choice choice)
    {
        if (choiceCommitted || gameManager == null || gameManager.State != GameManager.GameState.Won)
        {
            return;
        }

        // choiceCommitted is still false at this point, so the choice can be retried once a view
        // is assigned.
        if (sequenceView == null)
        {
            Debug.LogError("EndingFlowController: EndingSequenceView is not assigned.", this);
            return;
        }

        // The flag is set before recording so that repeated clicks in the same frame are ignored.
        choiceCommitted = true;
        EndingStatistics.RecordChoice(choice);

        if (mainMenuButton != null)
        {
            mainMenuButton.gameObject.SetActive(true);
        }

        SetActive(choiceRoot, false);
        SetActive(sequenceRoot, true);
        StartCoroutine(PlaySelectedEnding(choice));
    }

    private IEnumerator PlaySelectedEnding(EndingStatistics.Choice choice)
    {
        // The summary is built after RecordChoice in SelectChoice has run.
        yield return sequenceView.PlayEnding(choice, EndingStatistics.FormatSummary());
    }

    private void ReturnToMainMenu()
    {
        if (gameManager != null)
        {
            gameManager.ReturnToMainMenu();
        }
    }

    private void UnbindButtons()
    {
        if (rekindleWorldButton != null)
        {
            rekindleWorldButton.onClick.RemoveListener(ChooseRekindleWorld);
        }

        if (keepEmberButton != null)
        {
            keepEmberButton.onClick.RemoveListener(ChooseKeepEmber);
        }

        if (mainMenuButton != null)
        {
            mainMenuButton.onClick.RemoveListener(ReturnToMainMenu);
        }
    }

    private static string FormatTime(float seconds)
    {
        // Seconds round up and negatives become 0: 125.2 gives 126, which is "02:06", and -3 gives
        // "00:00". Minutes above 99 print with three digits.
        var whole = Mathf.Max(0, Mathf.CeilToInt(seconds));
        return (whole / 60).ToString("00") + ":" + (whole % 60).ToString("00");
    }

    private static void SetActive(GameObject target, bool active)
    {
        // Null targets are skipped, and SetActive is called only when the state actually differs.
        if (target != null && target.activeSelf != active)
        {
            target.SetActive(active);
        }
    }

    private void OnDestroy()
    {
        // Ambience is stopped so its sound does not outlive this component. Unbinding removes the
        // listeners from buttons that may still exist.
        StopAllCoroutines();
        outcomeRoutine = null;
        outcomePlaybackRoutine = null;
        if (sequenceView != null)
        {
            sequenceView.StopOutcomeAmbience();
        }

        UnbindButtons();
    }
}
