/*
 * Moves a Rigidbody2D player from input, with a slower protect stance, a wind push and a spawn
 * reset. Update reads and picks the movement input and the protect state. FixedUpdate turns them
 * into velocity and adds wind unless cover, protection or a beacon safe zone shelters the player.
 * Gameplay starts inactive, and either loop switches it on once GameManager reports Playing.
 * SetGameplayActive toggles the Player action map, and on deactivation it clears input and
 * velocity.
 */
using UnityEngine;
using UnityEngine.InputSystem;

[DisallowMultipleComponent]
[RequireComponent(typeof(Rigidbody2D))]
public sealed class PlayerController : MonoBehaviour
{
    [Header("Movement")]
    [SerializeField, Min(0f)] private float movementSpeed = 5.2f;
    [SerializeField, Range(0.05f, 1f)] private float protectionSpeedMultiplier = 0.45f;
    [SerializeField, Min(0f)] private float windPushSpeed = 3.2f;

    [Header("References")]
    [SerializeField] private Rigidbody2D body;
    [SerializeField] private InputActionAsset inputActions;
    [SerializeField] private GameObject protectionVisual;

    /// <summary>
    /// Looked up once in Awake. If the asset, map or actions are missing, the player still moves by
    /// keyboard and legacy axes but cannot protect.
    /// </summary>
    private InputActionMap playerMap;
    private InputAction moveAction;
    private InputAction protectAction;
    private Vector2 moveInput;
    /// <summary>
    /// Captured in Awake from where the player is placed; ResetPosition returns the player here.
    /// </summary>
    private Vector3 spawnPosition;
    private Quaternion spawnRotation;
    private float spawnBodyRotation;
    private bool gameplayActive;
    private WindController windController;
    private GameManager gameManager;

    public bool IsProtecting { get; private set; }
    public bool IsInCover { get; private set; }
    public bool IsInBeaconSafeZone { get; private set; }
    /// <summary>
    /// Any one of cover, protection or the safe zone stops wind from adding velocity.
    /// </summary>
    public bool IsWindSheltered => IsInCover || IsProtecting || IsInBeaconSafeZone;
    public bool IsGameplayActive => gameplayActive;

    private void Awake()
    {
        gameManager = FindFirstObjectByType<GameManager>();
        spawnPosition = transform.position;
        spawnRotation = transform.rotation;

        if (body == null)
        {
            body = GetComponent<Rigidbody2D>();
        }

        if (body != null)
        {
            spawnBodyRotation = body.rotation;
        }

        if (inputActions == null)
        {
            Debug.LogError("PlayerController: assign InputSystem_Actions in the Inspector.", this);
            return;
        }

        playerMap = inputActions.FindActionMap("Player", throwIfNotFound: false);
        if (playerMap == null)
        {
            Debug.LogError("PlayerController: the Input Actions asset has no Player map.", this);
            return;
        }

        moveAction = playerMap.FindAction("Move", throwIfNotFound: false);
        protectAction = playerMap.FindAction("Protect", throwIfNotFound: false);
        if (moveAction == null || protectAction == null)
        {
            Debug.LogError("PlayerController: Player map must contain Move and Protect actions.", this);
        }

        // Leaves the Player map disabled until Update or FixedUpdate sees the Playing state.
        SetGameplayActive(false);
    }

    private void Update()
    {
        // This only activates gameplay. Deactivation has to come from SetGameplayActive(false) or
        // OnDisable, and while the state stays Playing the next frame turns it back on.
        if (!gameplayActive && gameManager != null && gameManager.State == GameManager.GameState.Playing)
        {
            SetGameplayActive(true);
        }

        if (!gameplayActive)
        {
            moveInput = Vector2.zero;
            IsProtecting = false;
            SetProtectionVisual(false);
            return;
        }

        Vector2 keyboardInput = ReadKeyboardMovement();
        Vector2 legacyInput = ReadLegacyMovement();
        Vector2 actionInput = moveAction != null && moveAction.enabled
            ? moveAction.ReadValue<Vector2>()
            : Vector2.zero;

        // Priority goes direct keyboard, then legacy axes, then the Move action. A source counts
        // only above a squared length of 0.0001, so tiny stick drift falls through to the next.
        Vector2 combinedInput = actionInput;
        if (keyboardInput.sqrMagnitude > 0.0001f)
        {
            combinedInput = keyboardInput;
        }
        else if (legacyInput.sqrMagnitude > 0.0001f)
        {
            combinedInput = legacyInput;
        }

        moveInput = Vector2.ClampMagnitude(combinedInput, 1f);

        bool wasProtecting = IsProtecting;
        IsProtecting = protectAction != null && protectAction.enabled && protectAction.IsPressed();
        // The protection sound plays only when the state changes, not every frame the button is
        // held.
        if (wasProtecting != IsProtecting)
        {
            AudioManager.PlayProtection(IsProtecting);
        }

        SetProtectionVisual(IsProtecting);
    }

    private static Vector2 ReadKeyboardMovement()
    {
        Keyboard keyboard = Keyboard.current;
        if (keyboard == null)
        {
            return Vector2.zero;
        }

        float x = (keyboard.dKey.isPressed || keyboard.rightArrowKey.isPressed ? 1f : 0f) -
                  (keyboard.aKey.isPressed || keyboard.leftArrowKey.isPressed ? 1f : 0f);
        float y = (keyboard.wKey.isPressed || keyboard.upArrowKey.isPressed ? 1f : 0f) -
                  (keyboard.sKey.isPressed || keyboard.downArrowKey.isPressed ? 1f : 0f);

        // Diagonal input of (1, 1) is clamped to length 1, about (0.707, 0.707), so diagonal moves
        // are no faster.
        return Vector2.ClampMagnitude(new Vector2(x, y), 1f);
    }

    private static Vector2 ReadLegacyMovement()
    {
        // Input.GetAxisRaw throws InvalidOperationException when the legacy Input Manager is
        // switched off in player settings, and that case yields no legacy input.
        try
        {
            Vector2 input = new Vector2(
                Input.GetAxisRaw("Horizontal"),
                Input.GetAxisRaw("Vertical"));

            return Vector2.ClampMagnitude(input, 1f);
        }
        catch (System.InvalidOperationException)
        {
            return Vector2.zero;
        }
    }

    private void FixedUpdate()
    {
        if (body == null)
        {
            return;
        }

        if (!gameplayActive && gameManager != null && gameManager.State == GameManager.GameState.Playing)
        {
            SetGameplayActive(true);
        }

        if (!gameplayActive)
        {
            body.linearVelocity = Vector2.zero;
            return;
        }

        // With the defaults, protecting moves at 5.2 × 0.45 = 2.34 units per second.
        float targetSpeed = movementSpeed * (IsProtecting ? protectionSpeedMultiplier : 1f);
        Vector2 velocity = moveInput * targetSpeed;

        if (windController != null && windController.IsWindActive && !IsWindSheltered)
        {
            // Gust strength is floored at 0.5, so active wind pushes at least 3.2 × 0.5 = 1.6
            // units per second along WindDirection. The push adds to the input velocity, so
            // walking against it reduces it.
            float force = Mathf.Max(0.5f, windController.CurrentGustStrength);
            velocity += windController.WindDirection * windPushSpeed * force;
        }

        // Velocity is assigned outright every physics step, replacing whatever velocity the body
        // had.
        body.linearVelocity = velocity;
    }

    public void BindGameplaySystems(WindController wind)
    {
        windController = wind;
    }

    public void SetGameplayActive(bool isActive)
    {
        gameplayActive = isActive;

        if (playerMap != null)
        {
            if (isActive)
            {
                playerMap.Enable();
            }
            else
            {
                playerMap.Disable();
            }
        }

        // Deactivation clears the beacon flag, but cover stays until SetInCover or ResetPosition
        // changes it.
        if (!isActive)
        {
            IsInBeaconSafeZone = false;
            moveInput = Vector2.zero;
            IsProtecting = false;
            if (body != null)
            {
                body.linearVelocity = Vector2.zero;
                body.angularVelocity = 0f;
            }
        }

        // The shield shows only while gameplay is active and protecting, which is always false
        // right after deactivation.
        SetProtectionVisual(isActive && IsProtecting);
    }

    public void SetInCover(bool isInCover)
    {
        IsInCover = isInCover;
    }

    public void SetInBeaconSafeZone(bool isInsideSafeZone)
    {
        IsInBeaconSafeZone = isInsideSafeZone;
    }

    public void ResetPosition()
    {
        moveInput = Vector2.zero;
        IsProtecting = false;
        IsInCover = false;
        IsInBeaconSafeZone = false;

        if (body != null)
        {
            body.linearVelocity = Vector2.zero;
            body.angularVelocity = 0f;
            // The body and the transform are both moved, so the rigidbody and the drawn object
            // agree before the next physics step.
            body.position = spawnPosition;
            body.rotation = spawnBodyRotation;
        }

        transform.SetPositionAndRotation(spawnPosition, spawnRotation);
        SetProtectionVisual(false);
    }

    private void SetProtectionVisual(bool isVisible)
    {
        // SetActive is skipped when the object is already in the requested state, since Update
        // calls this every frame.
        if (protectionVisual != null && protectionVisual.activeSelf != isVisible)
        {
            protectionVisual.SetActive(isVisible);
        }
    }

    private void OnDisable()
    {
        if (playerMap != null)
        {
            playerMap.Disable();
        }

        // This clears the flag directly. On re-enable, Update or FixedUpdate activates gameplay
        // again if the game is still Playing.
        gameplayActive = false;
        IsProtecting = false;
        IsInBeaconSafeZone = false;
        moveInput = Vector2.zero;
        SetProtectionVisual(false);
    }

    private void OnValidate()
    {
        protectionSpeedMultiplier = Mathf.Clamp(
            protectionSpeedMultiplier,
            0.05f,
            1f
        );
    }
}
