/*
 * Possessable light that never moves or rotates; possession can toggle it, and TurnOn and TurnOff
 * let scripts or signals drive it. SetLightState is the single place that enables the Light2D,
 * sends the new state through the SignalSender and plays the matching sound.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Ami.BroAudio;
public class PossessableLamp : PossessableObject
{
    [Header("Lamp Settings")]
    [Tooltip("Whether the lamp is on when the scene loads.")]
    [SerializeField] private bool  startActive      = true;
    [Tooltip("If true, possessing the lamp toggles its light state. If false, only signals / TurnOn / TurnOff control the light.")]
    [SerializeField] private bool  possessionToggles = true;

    [Header("References")]
    [Tooltip("The URP Light2D component on a child GameObject.")]
    [SerializeField] private Light2D spotlight;

    [Tooltip("SignalSender — fires true when lamp turns on, false when off.")]
    [SerializeField] private SignalSender sender;

    [Header("Sounds")]
    [SerializeField] private SoundID lampOnSound;
    [SerializeField] private SoundID lampOffSound;

    private bool                isOn;
    private static readonly int   HashOn      = Animator.StringToHash("On");
    private static readonly int   HashPossess = Animator.StringToHash("Possess");

    protected override void Awake()
    {
        base.Awake();
        if (rb != null) rb.bodyType = RigidbodyType2D.Static;
    }

    /// <summary>
    /// Sound is suppressed for the initial state, but the signal is still sent so linked objects
    /// start out matching the lamp.
    /// </summary>
    void Start() => SetLightState(startActive, playSound: false);

    // --- PossessableObject overrides — remove movement and rotation ---

    public override void Possess(Transform player)
    {
        if (rb != null) rb.bodyType = RigidbodyType2D.Kinematic;
        base.Possess(player);
        // Each possession flips the light, and release leaves it as it is.
        if (possessionToggles) SetLightState(!isOn);
    }

    protected override void HandleMovement() { } // no movement

    protected override void HandleRotation() { } // no rotation

    public override void Release()
    {
        base.Release();
        if (rb != null) rb.bodyType = RigidbodyType2D.Static;
    }

    // --- Public API for scripted events / signals ---

    public void TurnOn()
    {
        // The early returns keep a repeated call from resending the signal or replaying the sound.
        if (isOn) return;
        SetLightState(true);
    }

    public void TurnOff()
    {
        if (!isOn) return;
        SetLightState(false);
    }

    public bool IsOn => isOn;

    private void SetLightState(bool active, bool playSound = true)
    {
        isOn = active;
        if (spotlight != null) spotlight.enabled = active;

        // Sent on every state change, including the initial one from Start.
        sender?.Send(active);

        if (!playSound) return;
        BroAudio.Play(active ? lampOnSound : lampOffSound);
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = isOn
            ? new Color(1f, 0.9f, 0.3f, 0.8f)
            : new Color(0.4f, 0.4f, 0.4f, 0.4f);
        Gizmos.DrawWireSphere(transform.position, 0.2f);
    }
}
