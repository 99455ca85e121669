/*
 * Possessable mirror that only rotates: it is Static while idle, Kinematic and held in place while
 * possessed, and can snap its angle to a fixed step when released.
 */
using UnityEngine;

public class PossessableMirror : PossessableObject
{
    [Header("Mirror Settings")]
    [Tooltip("Degrees per second while rotating with Q/E. 90 is a good default.")]
    [SerializeField] private float mirrorRotateSpeed = 90f;

    [Tooltip("If true, snaps the mirror to the nearest snapDegrees increment on release.")]
    [SerializeField] private bool snapOnRelease = false;
    [SerializeField] private float snapDegrees  = 45f;

    protected override void Awake()
    {
        base.Awake();
        rotateSpeed = mirrorRotateSpeed;
        if (rb != null) rb.bodyType = RigidbodyType2D.Static;
    }

    public override void Possess(Transform player)
    {
        if (rb != null) rb.bodyType = RigidbodyType2D.Kinematic;
        base.Possess(player);
    }

    protected override void HandleMovement()
    {
        rb.linearVelocity = Vector2.zero;
    }

    public override void Release()
    {
        // Snapping runs before base.Release and before the switch back to Static, so the released
        // mirror stays at the snapped angle.
        if (snapOnRelease) SnapAngle();
        base.Release();
        if (rb != null) rb.bodyType = RigidbodyType2D.Static;
    }

    private void SnapAngle()
    {
        // With 45-degree steps, z = 100 gives 100 / 45 ≈ 2.22, which rounds to 2 and yields 90; z
        // = 350 rounds to 8 steps, which is 360, the same as 0.
        float snapped = Mathf.Round(transform.eulerAngles.z / snapDegrees) * snapDegrees;
        transform.rotation = Quaternion.Euler(0f, 0f, snapped);
    }

    void OnDrawGizmosSelected()
    {
        if (!snapOnRelease) return;
        // Draw snap increment lines
        Gizmos.color    = new Color(1f, 1f, 0f, 0.25f);
        // With 45 degrees this draws 8 lines; a step that doesn't divide 360 evenly rounds the
        // line count up.
        float count     = 360f / snapDegrees;
        for (int i = 0; i < count; i++)
        {
            float a  = i * snapDegrees * Mathf.Deg2Rad;
            Vector3 d = new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0f);
            Gizmos.DrawLine(transform.position, transform.position + d * 0.8f);
        }
    }
}
