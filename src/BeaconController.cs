using UnityEngine;

/// <summary>
/// An old beacon: the player's touch lights it once a round for a fuel reward, and a lit beacon
/// shelters the player standing inside it.
/// </summary>
[DisallowMultipleComponent]
public sealed class BeaconController : MonoBehaviour
{
    [Header("Beacon")]
    [SerializeField, Min(0f)] private float fuelReward = 18f;

    [Header("References")]
    [SerializeField] private GameObject litVisual;

    private PlayerController playerController;
    private FlameMeter flameMeter;
    private GameManager gameManager;
    private bool isLit;
    private bool playerInside;

    public void Bind(PlayerController player, FlameMeter meter, GameManager manager)
    {
        playerController = player;
        flameMeter = meter;
        gameManager = manager;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        HandlePlayerInside(other);
    }

    /// <summary>
    /// Checked every physics step, so a player already inside when the round starts still lights it.
    /// </summary>
    private void OnTriggerStay2D(Collider2D other)
    {
        HandlePlayerInside(other);
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (!IsBoundPlayer(other) || !playerInside)
        {
            return;
        }

        playerInside = false;
        playerController.SetInBeaconSafeZone(false);
    }

    private void HandlePlayerInside(Collider2D other)
    {
        if (!IsBoundPlayer(other)
            || !playerController.IsGameplayActive
            || gameManager == null
            || gameManager.State != GameManager.GameState.Playing)
        {
            return;
        }

        if (!isLit)
        {
            Light();
        }

        playerInside = true;
        playerController.SetInBeaconSafeZone(true);
    }

    private void Light()
    {
        isLit = true;
        AudioManager.PlayBeaconActivation();
        SetLitVisual(true);
        if (flameMeter != null)
        {
            flameMeter.AddFuel(fuelReward);
        }
    }

    public void ResetBeacon()
    {
        isLit = false;
        if (playerInside && playerController != null)
        {
            playerController.SetInBeaconSafeZone(false);
        }

        playerInside = false;
        SetLitVisual(false);
    }

    private bool IsBoundPlayer(Collider2D other)
    {
        return playerController != null && other.GetComponentInParent<PlayerController>() == playerController;
    }

    private void SetLitVisual(bool isVisible)
    {
        if (litVisual != null && litVisual.activeSelf != isVisible)
        {
            litVisual.SetActive(isVisible);
        }
    }
}
