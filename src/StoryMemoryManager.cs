/*
 * Tracks collected story fragments, saves them to PlayerPrefs, and shows them through a discovery
 * toast, a progress label and a journal panel. Progress loads lazily the first time Awake or any
 * public member calls EnsureProgressLoaded. TryCollect checks the id against the catalog, records
 * and saves it, refreshes the label and journal, then plays the chime and starts the toast
 * coroutine. Toast and journal share the dim overlay. ApplyDim uses a fixed alpha while the
 * journal is open and the toast's animated alpha otherwise.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public sealed class StoryMemoryManager : MonoBehaviour
{
    /// <summary>
    /// The stored value is the collected ids joined with '|'.
    /// </summary>
    public const string PlayerPrefsKey = "LastEmber.StoryMemoryFragments.v1";

    [Header("Story data")]
    [SerializeField] private StoryMemoryCatalog catalog;

    [Header("Discovery notification")]
    [SerializeField] private CanvasGroup toastCanvasGroup;
    [SerializeField] private Image dimOverlay;
    [SerializeField] private Text toastSymbol;
    [SerializeField] private Text toastTitle;
    [SerializeField] private Text toastBody;
    [SerializeField, Min(0f)] private float fadeDuration = 0.35f;
    [SerializeField, Min(0f)] private float holdDuration = 2.25f;
    [SerializeField, Range(0f, 0.5f)] private float dimAmount = 0.18f;

    [Header("Memory journal")]
    [SerializeField] private Button openJournalButton;
    [SerializeField] private Text progressLabel;
    [SerializeField] private GameObject journalRoot;
    [SerializeField] private CanvasGroup journalCanvasGroup;
    [SerializeField] private Text journalContent;
    [SerializeField] private Button closeJournalButton;

    [Header("Audio")]
    [SerializeField] private AudioSource memoryAudioSource;
    [SerializeField] private AudioClip memoryChime;

    /// <summary>
    /// A set, so repeated ids are ignored; the order of the ids is not kept in the save.
    /// </summary>
    private readonly HashSet<string> collectedIds = new HashSet<string>();
    private bool progressLoaded;
    private bool journalIsOpen;
    /// <summary>
    /// The toast's share of the overlay alpha, which is overridden while the journal is open.
    /// </summary>
    private float toastDimAlpha;
    /// <summary>
    /// Kept so a new discovery can stop a toast that is still playing.
    /// </summary>
    private Coroutine toastRoutine;

    public int CollectedCount
    {
        get
        {
            EnsureProgressLoaded();
            return collectedIds.Count;
        }
    }

    private void Awake()
    {
        EnsureProgressLoaded();

        if (openJournalButton != null)
        {
            openJournalButton.onClick.AddListener(OpenJournal);
        }

        if (closeJournalButton != null)
        {
            closeJournalButton.onClick.AddListener(CloseJournal);
        }

        if (toastCanvasGroup != null)
        {
            toastCanvasGroup.alpha = 0f;
            toastCanvasGroup.interactable = false;
            toastCanvasGroup.blocksRaycasts = false;
        }

        if (journalRoot != null)
        {
            journalRoot.SetActive(false);
        }

        if (journalCanvasGroup != null)
        {
            // Set now but only effective once OpenJournal activates the hidden root.
            journalCanvasGroup.interactable = true;
            journalCanvasGroup.blocksRaycasts = true;
        }

        UpdateJournal();
        UpdateProgressLabel();
        ApplyDim();
    }

    public bool HasFragment(string fragmentId)
    {
        EnsureProgressLoaded();
        return !string.IsNullOrEmpty(fragmentId) && collectedIds.Contains(fragmentId);
    }

    public bool TryCollect(string fragmentId)
    {
        EnsureProgressLoaded();

        // Ids missing from the catalog are logged and never recorded, so the save only gains
        // catalog ids.
        if (catalog == null || !catalog.TryGetFragment(fragmentId, out StoryMemoryEntry entry))
        {
            Debug.LogWarning($"StoryMemoryManager: fragment '{fragmentId}' is missing from the catalog.", this);
            return false;
        }

        // An id that is already collected returns false with no save, sound or toast.
        if (!collectedIds.Add(fragmentId))
        {
            return false;
        }

        SaveProgress();
        UpdateProgressLabel();
        UpdateJournal();

        if (toastRoutine != null)
        {
            // A toast in progress is cut off; the new one restarts from alpha 0.
            StopCoroutine(toastRoutine);
        }

        if (toastSymbol != null)
        {
            toastSymbol.text = entry.Symbol;
        }

        if (toastTitle != null)
        {
            toastTitle.text = entry.Title;
        }

        if (toastBody != null)
        {
            toastBody.text = entry.Body;
        }

        if (memoryAudioSource != null && memoryChime != null)
        {
            memoryAudioSource.PlayOneShot(memoryChime);
        }

        // Without both references, the text fields are still filled but no fade runs.
        if (toastCanvasGroup != null && dimOverlay != null)
        {
            toastRoutine = StartCoroutine(ShowDiscoveryToast());
        }

        return true;
    }

    public void OpenJournal()
    {
        if (journalRoot == null)
        {
            return;
        }

        journalIsOpen = true;
        UpdateJournal();
        journalRoot.SetActive(true);

        if (journalCanvasGroup != null)
        {
            journalCanvasGroup.alpha = 1f;
            journalCanvasGroup.interactable = true;
            journalCanvasGroup.blocksRaycasts = true;
        }

        if (dimOverlay != null)
        {
            // While the journal is open, the overlay catches clicks meant for UI beneath it;
            // CloseJournal turns this off.
            dimOverlay.raycastTarget = true;
        }

        ApplyDim();
    }

    public void CloseJournal()
    {
        journalIsOpen = false;
        if (journalRoot != null)
        {
            journalRoot.SetActive(false);
        }

        if (dimOverlay != null)
        {
            dimOverlay.raycastTarget = false;
        }

        ApplyDim();
    }

    private IEnumerator ShowDiscoveryToast()
    {
        toastCanvasGroup.alpha = 0f;
        toastDimAlpha = 0f;
        ApplyDim();

        float elapsed = 0f;
        while (elapsed < fadeDuration)
        {
            // Unscaled time keeps the toast animating when Time.timeScale is 0.
            elapsed += Time.unscaledDeltaTime;
            // Example: fade 0.35 and elapsed 0.175 give 0.5, so the toast alpha is 0.5 and the dim
            // is 0.18 × 0.5 = 0.09. A zero fade jumps straight to 1.
            float normalized = fadeDuration > 0f ? Mathf.Clamp01(elapsed / fadeDuration) : 1f;
            toastCanvasGroup.alpha = normalized;
            toastDimAlpha = dimAmount * normalized;
            ApplyDim();
            yield return null;
        }

        // Sets the end values explicitly, which also covers a zero fadeDuration where the loop
        // body never runs.
        toastCanvasGroup.alpha = 1f;
        toastDimAlpha = dimAmount;
        ApplyDim();

        elapsed = 0f;
        while (elapsed < holdDuration)
        {
            elapsed += Time.unscaledDeltaTime;
            yield return null;
        }

        elapsed = 0f;
        while (elapsed < fadeDuration)
        {
            elapsed += Time.unscaledDeltaTime;
            float normalized = fadeDuration > 0f ? Mathf.Clamp01(elapsed / fadeDuration) : 1f;
            toastCanvasGroup.alpha = 1f - normalized;
            toastDimAlpha = dimAmount * (1f - normalized);
            ApplyDim();
            yield return null;
        }

        toastCanvasGroup.alpha = 0f;
        toastDimAlpha = 0f;
        ApplyDim();
        // Clears the handle so a later TryCollect does not stop a finished routine.
        toastRoutine = null;
    }

    private void EnsureProgressLoaded()
    {
        if (progressLoaded)
        {
            return;
        }

        // The flag is set before reading, so the load happens once; later calls never reread
        // PlayerPrefs.
        progressLoaded = true;
        collectedIds.Clear();

        string saved = PlayerPrefs.GetString(PlayerPrefsKey, string.Empty);
        if (string.IsNullOrEmpty(saved))
        {
            return;
        }

        // Skips empty or blank pieces, such as those from consecutive separators.
        string[] ids = saved.Split('|');
        for (int i = 0; i < ids.Length; i++)
        {
            if (!string.IsNullOrWhiteSpace(ids[i]))
            {
                collectedIds.Add(ids[i]);
            }
        }
    }

    private void SaveProgress()
    {
        PlayerPrefs.SetString(PlayerPrefsKey, string.Join("|", collectedIds));
        // Writes to disk right after each new fragment rather than waiting for quit.
        PlayerPrefs.Save();
    }

    private void UpdateProgressLabel()
    {
        if (progressLabel == null)
        {
            return;
        }

        // The total counts every array slot, including null ones that the journal skips.
        int total = catalog != null ? catalog.Count : 0;
        progressLabel.text = $"✦ ПАМЯТЬ  {CollectedCount}/{total}";
    }

    private void UpdateJournal()
    {
        if (journalContent == null || catalog == null)
        {
            return;
        }

        StringBuilder text = new StringBuilder();
        // Saved ids no longer in the catalog still count toward the found number.
        text.Append("НАЙДЕНО: ").Append(CollectedCount).Append(" / ").Append(catalog.Count);
        text.Append("\n\n");

        StoryMemoryEntry[] entries = catalog.Entries;
        if (entries == null)
        {
            journalContent.text = text.ToString();
            return;
        }

        for (int i = 0; i < entries.Length; i++)
        {
            StoryMemoryEntry entry = entries[i];
            if (entry == null)
            {
                continue;
            }

            // Numbers come from the array index, so index 0 shows as "01" and null slots leave
            // gaps.
            text.Append((i + 1).ToString("00")).Append("  ");
            if (HasFragment(entry.Id))
            {
                text.Append(entry.Symbol).Append("  ").Append(entry.Title).Append('\n');
                text.Append(entry.Body).Append("\n\n");
            }
            else
            {
                // Uncollected entries show placeholder text instead of their symbol, title and
                // body.
                text.Append("???").Append('\n');
                text.Append("Это воспоминание ещё не найдено.\n\n");
            }
        }

        journalContent.text = text.ToString();
    }

    private void ApplyDim()
    {
        if (dimOverlay == null)
        {
            return;
        }

        Color color = dimOverlay.color;
        // The journal forces a fixed 0.52 alpha; closing it returns to the toast's current alpha.
        color.a = journalIsOpen ? 0.52f : toastDimAlpha;
        dimOverlay.color = color;
    }

    private void OnDestroy()
    {
        // Removes the listeners added in Awake.
        if (openJournalButton != null)
        {
            openJournalButton.onClick.RemoveListener(OpenJournal);
        }

        if (closeJournalButton != null)
        {
            closeJournalButton.onClick.RemoveListener(CloseJournal);
        }
    }
}
