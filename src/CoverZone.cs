using UnityEngine;

/// <summary>
/// Shelters the player from the Grey Wind while it stands inside this trigger.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(BoxCollider2D))]
public sealed class CoverZone : MonoBehaviour
{
    private PlayerController playerInside;

    private void OnTriggerEnter2D(Collider2D other)
    {
        PlayerController player = other.GetComponentInParent<PlayerController>();
        if (player == null)
        {
            return;
        }

        playerInside = player;
        player.SetInCover(true);
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        PlayerController player = other.GetComponentInParent<PlayerController>();
        // Only the tracked player leaves cover, so a reset zone never clears cover given by another.
        if (player == null || player != playerInside)
        {
            return;
        }

        playerInside = null;
        player.SetInCover(false);
    }

    public void ResetZone()
    {
        playerInside = null;
    }
}
