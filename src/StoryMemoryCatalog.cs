/*
 * Stores story memory entries as an editable asset and finds one by id. The entries are read-only
 * data edited in the inspector.
 */
using UnityEngine;

[System.Serializable]
public sealed class StoryMemoryEntry
{
    [SerializeField] private string id;
    [SerializeField] private string title;
    [TextArea(2, 4), SerializeField] private string body;
    [SerializeField] private string symbol = "✦";

    public string Id => id;
    public string Title => title;
    public string Body => body;
    public string Symbol => symbol;
}

[CreateAssetMenu(menuName = "Last Ember/Story Memory Catalog", fileName = "StoryMemoryCatalog")]
public sealed class StoryMemoryCatalog : ScriptableObject
{
    /// <summary>
    /// Starts empty rather than null; Count still treats a null array as zero.
    /// </summary>
    [SerializeField] private StoryMemoryEntry[] entries = new StoryMemoryEntry[0];

    public StoryMemoryEntry[] Entries => entries;
    public int Count => entries == null ? 0 : entries.Length;

    /// <summary>
    /// Uses a linear, case-sensitive ordinal search that skips null slots; if ids are duplicated,
    /// the first match wins. A blank id returns false with entry null.
    /// </summary>
    public bool TryGetFragment(string fragmentId, out StoryMemoryEntry entry)
    {
        entry = null;
        if (string.IsNullOrWhiteSpace(fragmentId) || entries == null)
        {
            return false;
        }

        for (int i = 0; i < entries.Length; i++)
        {
            if (entries[i] != null && string.Equals(entries[i].Id, fragmentId, System.StringComparison.Ordinal))
            {
                entry = entries[i];
                return true;
            }
        }

        return false;
    }
}
