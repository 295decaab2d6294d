using UnityEngine;

/// <summary>
/// Holds the flame's fuel: burns it down while a round runs, faster in a gust on an unsheltered
/// player, and counts refuels toward the flame's growth stages.
/// </summary>
[DisallowMultipleComponent]
public sealed class FlameMeter : MonoBehaviour
{
    public enum GrowthStage
    {
        Ember,
        SteadySpark,
        LastFlame
    }

    [Header("Fuel")]
    [SerializeField, Min(1f)] private float maximumFuel = 100f;

    [Header("Burn rates")]
    [SerializeField, Min(0f)] private float burnPerSecond = 0.45f;
    [SerializeField, Min(0f)] private float gustBurnPerSecond = 1.6f;

    [Header("Growth")]
    [SerializeField, Min(1)] private int refuelsPerStage = 3;

    private PlayerController playerController;
    private WindController windController;
    private bool isRunning;
    private int successfulRefuels;

    public event System.Action<float, float> ValueChanged;
    public event System.Action FlameDepleted;

    public float Current { get; private set; }
    public float Maximum => maximumFuel;
    public float NormalizedValue => maximumFuel > 0f ? Mathf.Clamp01(Current / maximumFuel) : 0f;
    public GrowthStage CurrentGrowthStage { get; private set; }

    private void Awake()
    {
        ResetMeter();
    }

    private void Update()
    {
        if (!isRunning)
        {
            return;
        }

        // With the defaults a still, unsheltered player burns out before 180 s, while the base
        // rate alone leaves a sheltered player 19 fuel at the end of the round.
        float rate = burnPerSecond;
        if (windController != null && windController.IsWindActive && (playerController == null || !playerController.IsWindSheltered))
        {
            rate += gustBurnPerSecond * windController.CurrentGustStrength;
        }

        SetCurrent(Current - rate * Time.deltaTime);
    }

    public void BindGameplaySystems(PlayerController player, WindController wind)
    {
        playerController = player;
        windController = wind;
    }

    public void SetRunning(bool running)
    {
        isRunning = running;
    }

    public void ResetMeter()
    {
        successfulRefuels = 0;
        CurrentGrowthStage = GrowthStage.Ember;
        SetCurrent(maximumFuel);
    }

    public void AddFuel(float amount)
    {
        if (amount > 0f)
        {
            SetCurrent(Current + amount);
        }
    }

    public void ApplyHazardDamage(float amount)
    {
        if (amount > 0f)
        {
            SetCurrent(Current - amount);
        }
    }

    public void RegisterSuccessfulFuelPickup()
    {
        successfulRefuels++;
        CurrentGrowthStage = (GrowthStage)Mathf.Min(successfulRefuels / refuelsPerStage, (int)GrowthStage.LastFlame);
    }

    private void SetCurrent(float value)
    {
        float clamped = Mathf.Clamp(value, 0f, maximumFuel);
        if (clamped == Current)
        {
            return;
        }

        Current = clamped;
        ValueChanged?.Invoke(Current, maximumFuel);

        // Raised once per fall to 0, since an unchanged value returns above; GameManager ends
        // only a running round on it.
        if (Current <= 0f)
        {
            FlameDepleted?.Invoke();
        }
    }
}
