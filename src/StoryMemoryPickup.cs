/*
 * Unlocks one story fragment through a FuelPickup on the same object, or through its own trigger
 * when none is present. Both routes end in UnlockFragment, which asks the manager to collect the
 * fragment. RefreshMarker then hides the marker and, in standalone use, turns the collider off
 * once the fragment counts as collected, including fragments saved in earlier sessions.
 */
using UnityEngine;

[DisallowMultipleComponent]
public sealed class StoryMemoryPickup : MonoBehaviour
{
    [SerializeField] private string fragmentId;
    [SerializeField] private StoryMemoryManager memoryManager;
    [SerializeField] private FuelPickup fuelPickup;
    [SerializeField] private TextMesh markerText;
    [SerializeField] private Collider2D standaloneCollider;

    private void Awake()
    {
        if (fuelPickup == null)
        {
            fuelPickup = GetComponent<FuelPickup>();
        }

        if (fuelPickup != null)
        {
            // The subscription is removed in OnDestroy.
            fuelPickup.FuelCollected += HandleFuelCollected;
        }
    }

    private void Start()
    {
        // Hides the marker at scene start for fragments already saved; HasFragment loads progress
        // itself if needed.
        RefreshMarker();
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // When hosted by FuelPickup, collection arrives through its FuelCollected event.
        if (fuelPickup != null)
        {
            // Hosted pickups ignore their own trigger, so one touch cannot collect twice.
            return;
        }

        PlayerController player = other.GetComponentInParent<PlayerController>();
        // Only a player in active gameplay can collect.
        if (player == null || !player.IsGameplayActive || memoryManager == null)
        {
            return;
        }

        UnlockFragment();
    }

    private void HandleFuelCollected()
    {
        UnlockFragment();
    }

    private void UnlockFragment()
    {
        // A failed collect still refreshes, so an already saved fragment (which TryCollect
        // rejects) has its marker hidden.
        if (memoryManager == null || !memoryManager.TryCollect(fragmentId))
        {
            RefreshMarker();
            return;
        }

        // Only the standalone collider is touched; a hosting FuelPickup keeps control of its own.
        if (fuelPickup == null && standaloneCollider != null)
        {
            standaloneCollider.enabled = false;
        }

        RefreshMarker();
    }

    private void RefreshMarker()
    {
        bool collected = memoryManager != null && memoryManager.HasFragment(fragmentId);
        if (markerText != null)
        {
            markerText.gameObject.SetActive(!collected);
        }

        if (fuelPickup == null && standaloneCollider != null)
        {
            standaloneCollider.enabled = !collected;
        }
    }

    private void OnDestroy()
    {
        if (fuelPickup != null)
        {
            fuelPickup.FuelCollected -= HandleFuelCollected;
        }
    }
}
