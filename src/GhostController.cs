using UnityEngine;

/// <summary>
/// The ghost power on the player. Holding the possess key charges; letting go after the charge time
/// fires the beam from the pivot point and possesses what it finds there. The key again releases it.
/// </summary>
public class GhostController : MonoBehaviour
{
    [Header("Input")]
    [SerializeField] private KeyCode possessKey = KeyCode.F;

    [Header("Charge")]
    [Tooltip("Seconds the key must be held before letting go fires the beam.")]
    [SerializeField] private float chargeTime = 0.5f;

    [Header("Beam")]
    [Tooltip("The point PlayerController mirrors to the side the player faces. The beam looks here.")]
    [SerializeField] private Transform pivotPoint;
    [Tooltip("Size of the box at the pivot point that looks for a possessable collider.")]
    [SerializeField] private Vector2 beamSize = new Vector2(1f, 1f);
    [SerializeField] private LayerMask possessableLayer;

    private PossessableObject possessed;
    private bool isCharging;
    private float chargeTimer;

    void Update()
    {
        if (possessed != null)
        {
            if (Input.GetKeyDown(possessKey)) ReleasePossessed();
            return;
        }

        // The player keeps walking while charging; PlayerController shows it as ChargeWalk.
        if (Input.GetKey(possessKey))
        {
            isCharging = true;
            chargeTimer += Time.deltaTime;
            return;
        }

        // Letting go early cancels the charge without firing.
        if (isCharging && chargeTimer >= chargeTime) FireBeam();
        isCharging = false;
        chargeTimer = 0f;
    }

    private void FireBeam()
    {
        Collider2D hit = Physics2D.OverlapBox(pivotPoint.position, beamSize, 0f, possessableLayer);
        if (!hit) return;

        possessed = hit.GetComponent<PossessableObject>();
        if (possessed != null) possessed.Possess(transform);
    }

    private void ReleasePossessed()
    {
        possessed.Release();
        possessed = null;
    }

    public bool IsCharging() => isCharging;

    public bool IsPossessing() => possessed != null;
}
