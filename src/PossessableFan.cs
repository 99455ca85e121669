/*
 * Fan that can be possessed and rotated but not moved, pushing objects through an AreaEffector2D
 * on a child wind zone. Start sets its wind state from startActive, and possession and release
 * then change it according to possessionBehaviour. SetWindActive keeps effector force, collider
 * solidity, animator, sound and particles in step. Update keeps the effector's force direction
 * matched to the fan's rotation, and the body is Static while idle and Kinematic only while
 * possessed.
 */
using UnityEngine;
using Ami.BroAudio;

[RequireComponent(typeof(Rigidbody2D))]
public class PossessableFan : PossessableObject
{
    /// <summary>
    /// AlwaysOn leaves the wind alone on possession; ToggleOnPossess flips it on each possession
    /// and leaves it on release; OnlyWhilePossessed turns it on at possession and off at release.
    /// </summary>
    public enum PossessionBehaviour
    {
        AlwaysOn,
        ToggleOnPossess,
        OnlyWhilePossessed
    }

    [Header("Fan Settings")]
    [Tooltip("Whether the fan is blowing when the scene loads.")]
    [SerializeField] private bool startActive = true;

    [Tooltip("What possession does to the wind state. See summary for details.")]
    [SerializeField] private PossessionBehaviour possessionBehaviour = PossessionBehaviour.ToggleOnPossess;

    [Tooltip("Force magnitude applied by the AreaEffector2D.")]
    [SerializeField] private float windForce = 14f;

    [Tooltip("Degrees per second while rotating with Q/E.")]
    [SerializeField] private float fanRotateSpeed = 80f;

    [Tooltip("When true, the WindZone collider turns solid while wind is active — the player cannot walk through it. Set the WindZone layer to collide with Player but not Ghost so possession still works.")]
    [SerializeField] private bool strongWind = false;

    [Header("References")]
    [Tooltip("AreaEffector2D on the WindZone child object.")]
    [SerializeField] private AreaEffector2D windEffector;

    [Tooltip("Collider2D on the WindZone child object. Toggled solid in strong-wind mode.")]
    [SerializeField] private Collider2D windCollider;

    [Tooltip("Animator on the fan sprite. Needs bool parameters 'On' and 'Possess'.")]
    [SerializeField] private Animator fanAnimator;

    [Tooltip("ParticleSystem child that visualises the wind stream.")]
    [SerializeField] private ParticleSystem windParticles;

    [Header("Sounds")]
    [SerializeField] private SoundID fanOnSound;
    [SerializeField] private SoundID fanOffSound;

    private bool windActive;
    /// <summary>
    /// Inspector particle values captured once so strong-wind scaling can be reverted; only the
    /// constant value of each setting is read.
    /// </summary>
    private float baseParticleSpeed;
    private float baseParticleLifetime;
    private float baseParticleStartSize;
    private static readonly int HashOn = Animator.StringToHash("On");

    protected override void Awake()
    {
        base.Awake();
        // rotateSpeed belongs to the base class, so setting it here makes Q/E rotation use the
        // fan's own speed.
        rotateSpeed = fanRotateSpeed;
        if (rb != null) rb.bodyType = RigidbodyType2D.Static;

        if (windParticles != null)
        {
            var main          = windParticles.main;
            baseParticleSpeed    = main.startSpeed.constant;
            baseParticleLifetime = main.startLifetime.constant;
            baseParticleStartSize = main.startSize.constant;
        }
    }

    void Start() => SetWindActive(startActive);

    protected override void Update()
    {
        base.Update();
        if (windEffector != null)
            windEffector.forceAngle = transform.eulerAngles.z + 90f;
    }

    public override void Possess(Transform player)
    {
        // Switched to Kinematic before base.Possess so the fan can be turned by script without
        // gravity or collisions moving it.
        if (rb != null) rb.bodyType = RigidbodyType2D.Kinematic;
        base.Possess(player);

        switch (possessionBehaviour)
        {
            case PossessionBehaviour.AlwaysOn:            break;
            case PossessionBehaviour.ToggleOnPossess:     SetWindActive(!windActive); break;
            case PossessionBehaviour.OnlyWhilePossessed:  SetWindActive(true);        break;
        }
    }

    protected override void HandleMovement()
    {
        // Zeroing velocity on every tick keeps a possessed fan in place, leaving rotation as the
        // only control.
        rb.linearVelocity = Vector2.zero;
    }

    public override void Release()
    {
        base.Release();
        if (rb != null) rb.bodyType = RigidbodyType2D.Static;

        switch (possessionBehaviour)
        {
            case PossessionBehaviour.AlwaysOn:           break;
            case PossessionBehaviour.ToggleOnPossess:    break;
            case PossessionBehaviour.OnlyWhilePossessed: SetWindActive(false); break;
        }
    }

    private void SetWindActive(bool active)
    {
        windActive = active;
        if (windEffector  != null) windEffector.forceMagnitude = active ? windForce : 0f;
        // The collider is solid only when the wind is on and strongWind is set; in every other
        // case it stays a trigger the player can pass through.
        if (windCollider  != null) windCollider.isTrigger = !active || !strongWind;

        fanAnimator?.SetBool(HashOn, active);

        if (active)
            BroAudio.Play(fanOnSound, transform.position);
        else
        {
            BroAudio.Play(fanOffSound);
            BroAudio.Stop(fanOnSound);
        }

        ApplyParticleState(active);
    }

    private void ApplyParticleState(bool active)
    {
        if (windParticles == null) return;

        if (active)
        {
            var main = windParticles.main;
            if (strongWind)
            {
                // Strong wind doubles speed and halves lifetime, so particles cover about the same
                // distance (2 × 0.5 = 1) but faster, and they are three times as large.
                main.startSpeed       = baseParticleSpeed * 2f;
                main.startLifetime    = baseParticleLifetime * 0.5f;
                main.startSize        = baseParticleStartSize * 3f;
            }
            else
            {
                main.startSpeed       = baseParticleSpeed;
                main.startLifetime    = baseParticleLifetime;
                main.startSize        = baseParticleStartSize;
            }
            windParticles.Play();
        }
        else
        {
            // StopEmitting lets particles already in flight finish instead of vanishing at once.
            windParticles.Stop(withChildren: true, ParticleSystemStopBehavior.StopEmitting);
        }
    }

    void OnDrawGizmosSelected()
    {
        Vector3 pos     = transform.position;
        Vector3 forward = transform.up;
        // Draws an arrow along the blow direction, blue when active and grey when off, plus an
        // orange dot in strong-wind mode.
        Gizmos.color    = windActive
            ? new Color(0.3f, 0.8f, 1f, 0.8f)
            : new Color(0.5f, 0.5f, 0.5f, 0.4f);
        Gizmos.DrawLine(pos, pos + forward * 1.5f);
        Gizmos.DrawLine(pos + forward * 1.5f, pos + forward * 1.2f + transform.right * 0.2f);
        Gizmos.DrawLine(pos + forward * 1.5f, pos + forward * 1.2f - transform.right * 0.2f);

        if (strongWind && windActive)
        {
            Gizmos.color = new Color(1f, 0.4f, 0f, 0.6f);
            Gizmos.DrawWireSphere(pos + forward * 0.8f, 0.15f);
        }
    }
}
