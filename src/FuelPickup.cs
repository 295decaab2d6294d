/*
 * Refills a FlameMeter when a gameplay-active player enters the trigger, then hides the pickup for
 * a respawn delay. OnTriggerEnter2D adds fuel, plays a sound and starts the cooldown. Update
 * counts the cooldown down, and SetAvailable switches the collider and sprite back on. ResetPickup
 * ends the cooldown at once.
 */
using System;
using UnityEngine;

[DisallowMultipleComponent]
public sealed class FuelPickup : MonoBehaviour
{
    [Header("Pickup")]
    [SerializeField, Min(0f)] private float fuelAmount = 14f;
    [SerializeField, Min(0f)] private float respawnDelay = 32f;

    [Header("References")]
    [SerializeField] private FlameMeter flameMeter;
    [SerializeField] private Collider2D pickupCollider;
    [SerializeField] private SpriteRenderer pickupVisual;
    [SerializeField] private AudioSource pickupAudio;

    /// <summary>
    /// True while hidden. SetAvailable keeps it equal to the negation of the availability it last
    /// applied.
    /// </summary>
    private bool _isOnCooldown;
    private float _cooldownRemaining;

    public event Action FuelCollected;
    public bool IsAvailable => !_isOnCooldown;

    private void Awake()
    {
        if (pickupCollider == null)
        {
            pickupCollider = GetComponent<Collider2D>();
        }

        if (pickupVisual == null)
        {
            pickupVisual = GetComponent<SpriteRenderer>();
        }
    }

    private void Update()
    {
        if (!_isOnCooldown)
        {
            return;
        }

        // With respawnDelay 32 at 60 frames per second, the pickup reappears after about 1920
        // frames. A delay of 0 brings it back on the next Update.
        _cooldownRemaining -= Time.deltaTime;
        if (_cooldownRemaining <= 0f)
        {
            SetAvailable(true);
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        PlayerController player = other.GetComponentInParent<PlayerController>();
        // The cooldown check comes first, so a hidden pickup ignores every touch.
        if (_isOnCooldown || player == null || !player.IsGameplayActive)
        {
            return;
        }

        if (flameMeter == null)
        {
            Debug.LogError("FuelPickup: assign FlameMeter on this scene instance.", this);
            return;
        }

        float fuelBeforePickup = flameMeter.Current;
        flameMeter.AddFuel(fuelAmount);
        // Collection counts, and FuelCollected fires, only when the meter actually rose. At a full
        // meter the sound still plays and the cooldown still starts.
        if (flameMeter.Current > fuelBeforePickup)
        {
            flameMeter.RegisterSuccessfulFuelPickup();
            FuelCollected?.Invoke();
        }

        if (pickupAudio != null && pickupAudio.clip != null)
        {
            pickupAudio.Play();
        }
        else
        {
            AudioManager.PlayFuelPickup();
        }

        _isOnCooldown = true;
        _cooldownRemaining = respawnDelay;
        SetAvailable(false);
    }

    public void ResetPickup()
    {
        _cooldownRemaining = 0f;
        _isOnCooldown = false;
        SetAvailable(true);
    }

    private void SetAvailable(bool isAvailable)
    {
        _isOnCooldown = !isAvailable;

        if (pickupCollider != null)
        {
            // Disabling the collider stops further trigger calls while the pickup is hidden.
            pickupCollider.enabled = isAvailable;
        }

        if (pickupVisual != null)
        {
            pickupVisual.enabled = isAvailable;
        }
    }

    private void OnValidate()
    {
        fuelAmount = Mathf.Max(0f, fuelAmount);
        respawnDelay = Mathf.Max(0f, respawnDelay);
    }
}
