/*
 * Shows the HUD route hint while a player whose gameplay is active is inside this trigger, and
 * hides it when that player leaves or the component is disabled. Enter and Stay both store the
 * player and refresh, so a change in IsGameplayActive updates the hint while the player is still
 * inside.
 */
using UnityEngine;

/// <summary>
/// Shows a restrained hint only while the player is inside the shortcut decision zone.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(BoxCollider2D))]
public sealed class RouteChoiceZone : MonoBehaviour
{
    [SerializeField] private HUDView hudView;

    private PlayerController trackedPlayer;

    private void OnTriggerEnter2D(Collider2D other)
    {
        PlayerController player = other.GetComponentInParent<PlayerController>();
        if (player == null)
        {
            return;
        }

        trackedPlayer = player;
        RefreshHint();
    }

    private void OnTriggerStay2D(Collider2D other)
    {
        PlayerController player = other.GetComponentInParent<PlayerController>();
        if (player != null)
        {
            trackedPlayer = player;
        }

        // Refreshes even for non-player colliders, which reapplies the stored player's current
        // state.
        RefreshHint();
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        PlayerController player = other.GetComponentInParent<PlayerController>();
        // Exits from non-player colliders or from a different player are ignored, so the tracked
        // player is kept.
        if (player == null || player != trackedPlayer)
        {
            return;
        }

        trackedPlayer = null;
        RefreshHint();
    }

    private void RefreshHint()
    {
        if (hudView != null)
        {
            hudView.SetRouteChoiceHint(trackedPlayer != null && trackedPlayer.IsGameplayActive);
        }
    }

    private void OnDisable()
    {
        trackedPlayer = null;
        if (hudView != null)
        {
            hudView.SetRouteChoiceHint(false);
        }
    }
}
