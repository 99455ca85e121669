using UnityEngine;

/// <summary>
/// Base of everything the ghost can take over. GhostController calls Possess and Release; while
/// possessed, the subclass moves it and Q/E turn it.
/// </summary>
public abstract class PossessableObject : MonoBehaviour
{
    protected Rigidbody2D rb;
    // Degrees per second. Subclasses that turn overwrite it in Awake from their own inspector field.
    protected float rotateSpeed;

    private Animator animator;
    private bool isPossessed;
    private static readonly int HashPossess = Animator.StringToHash("Possess");

    protected virtual void Awake()
    {
        rb       = GetComponent<Rigidbody2D>();
        animator = GetComponent<Animator>();
    }

    protected virtual void Update()
    {
        if (!isPossessed) return;
        HandleMovement();
        HandleRotation();
    }

    protected abstract void HandleMovement();

    protected virtual void HandleRotation()
    {
        float turn = 0f;
        if (Input.GetKey(KeyCode.Q)) turn += 1f;
        if (Input.GetKey(KeyCode.E)) turn -= 1f;
        if (turn == 0f) return;

        // Scaled time, so nothing turns while the game is paused.
        float angle = transform.eulerAngles.z + turn * rotateSpeed * Time.deltaTime;
        transform.rotation = Quaternion.Euler(0f, 0f, angle);
    }

    public virtual void Possess(Transform player)
    {
        isPossessed = true;
        animator?.SetBool(HashPossess, true);
    }

    public virtual void Release()
    {
        isPossessed = false;
        animator?.SetBool(HashPossess, false);
    }
}
