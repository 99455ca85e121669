/*
 * Side-view platformer character controller in which Update samples input, runs the coyote and
 * jump-buffer timers and drives the animator, while FixedUpdate sets horizontal velocity, resolves
 * the jump and adds extra gravity. The two loops share state through pendingMoveX, pendingJump and
 * jumpHeld, which Update writes and FixedUpdate consumes. SetActive lets other code freeze the
 * character, which stops both loops and forces the idle animation.
 */
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    [Header("Movement")]
    [SerializeField] private float moveSpeed = 8f;

    [Header("Jump")]
    [SerializeField] private float jumpForce = 12f;
    [SerializeField] private float fallMultiplier = 2.5f;
    [SerializeField] private float lowJumpMultiplier = 2f;
    [SerializeField] private Vector2 groundCheckSize = new Vector2(0.6f, 0.2f);

    [Header("Ground Check")]
    [SerializeField] private Transform groundCheck;
    [SerializeField] private LayerMask groundLayer;

    [Header("Feel Good Stuff")]
    [SerializeField] private float coyoteTime = 0.1f;
    [SerializeField] private float jumpBufferTime = 0.1f;

    [Header("References")]
    [SerializeField] private GhostController ghostController;
    [SerializeField] private Transform pivotPoint;

    private Rigidbody2D rb;
    private SpriteRenderer sprite;
    private Animator animator;
    private float coyoteTimeCounter;
    private float jumpBufferCounter;
    private bool isGrounded;
    private float pendingMoveX;
    /// <summary>
    /// Update sets this and only FixedUpdate clears it, so a press is not lost when several frames
    /// render between physics steps.
    /// </summary>
    private bool pendingJump;
    private bool jumpHeld;
    private bool isActive = true;

    // Animator parameter hashes — cached to skip string lookups every frame.
    private static readonly int HashIdle       = Animator.StringToHash("Idle");
    private static readonly int HashWalk       = Animator.StringToHash("Walk");
    private static readonly int HashJump       = Animator.StringToHash("Jump");
    private static readonly int HashFall       = Animator.StringToHash("Fall");
    private static readonly int HashChargeIdle = Animator.StringToHash("ChargeIdle");
    private static readonly int HashChargeWalk = Animator.StringToHash("ChargeWalk");
    private static readonly int HashPossess    = Animator.StringToHash("Possess");

    void Awake()
    {
        rb       = GetComponent<Rigidbody2D>();
        sprite   = GetComponent<SpriteRenderer>();
        animator = GetComponent<Animator>();
    }

    void Update()
    {
        if (!isActive) return;

        // Input reads happen here every frame; forces are applied in FixedUpdate.
        pendingMoveX = Input.GetAxisRaw("Horizontal");
        jumpHeld     = Input.GetButton("Jump");
        if (Input.GetButtonDown("Jump")) pendingJump = true;

        if (pendingMoveX != 0)
            SetFacing(pendingMoveX < 0);

        coyoteTimeCounter -= Time.deltaTime;
        // While pendingJump stays set, the buffer keeps being refilled; once a physics step clears
        // it the buffer drains, so 0.1 s at 60 fps lasts about six frames.
        if (pendingJump) jumpBufferCounter = jumpBufferTime;
        else             jumpBufferCounter -= Time.deltaTime;

        UpdateAnimator();
    }

    void FixedUpdate()
    {
        if (!isActive) return;

        HandleMovement();
        HandleJump();
        ApplyBetterGravity();
    }

    private void HandleMovement()
    {
        rb.linearVelocity = new Vector2(pendingMoveX * moveSpeed, rb.linearVelocity.y);
    }

    private void HandleJump()
    {
        isGrounded = Physics2D.OverlapBox(groundCheck.position, groundCheckSize, 0f, groundLayer);

        // Standing on ground keeps the coyote timer full, and Update drains it once the character
        // is airborne.
        if (isGrounded) coyoteTimeCounter = coyoteTime;

        // Both windows must be open; with 0.1 s each, a press 0.05 s before landing still jumps on
        // the first grounded step.
        if (jumpBufferCounter > 0f && coyoteTimeCounter > 0f)
        {
            rb.linearVelocity = new Vector2(rb.linearVelocity.x, jumpForce);
            // Zeroing both timers stops one press or one coyote window from producing a second
            // jump.
            jumpBufferCounter = 0f;
            coyoteTimeCounter = 0f;
        }

        pendingJump = false;
    }

    private void ApplyBetterGravity()
    {
        // The velocity change one physics tick of world gravity would cause; the body's own
        // gravity still applies separately.
        float extraGravity = Physics2D.gravity.y * Time.fixedDeltaTime;

        if (rb.linearVelocity.y < 0f)
        {
            // Adds fallMultiplier - 1 extra gravity steps, which is 1.5 steps per tick with the
            // default 2.5, so falls are faster than rises.
            rb.linearVelocity += Vector2.up * extraGravity * (fallMultiplier - 1f);
        }
        else if (rb.linearVelocity.y > 0f && !jumpHeld)
        {
            // Letting go of jump while rising adds lowJumpMultiplier - 1 extra steps (1 by
            // default), cutting the jump short for variable height.
            rb.linearVelocity += Vector2.up * extraGravity * (lowJumpMultiplier - 1f);
        }
    }

    private void UpdateAnimator()
    {
        if (animator == null) return;

        // The flags are combined below in priority order (possession, airborne, charging, moving),
        // so exactly one animator bool is true; isGrounded here comes from the last physics step.
        bool isCharging   = ghostController != null && ghostController.IsCharging();
        bool isMoving     = Mathf.Abs(pendingMoveX) > 0.01f;
        bool isPossessing = ghostController != null && ghostController.IsPossessing();
        bool isJumping    = !isGrounded && rb.linearVelocity.y > 0.1f;
        bool isFalling    = !isGrounded && rb.linearVelocity.y < -0.1f;

        animator.SetBool(HashPossess,    isPossessing);
        animator.SetBool(HashJump,       !isPossessing && isJumping);
        animator.SetBool(HashFall,       !isPossessing && isFalling);
        animator.SetBool(HashChargeWalk, !isPossessing && !isJumping && !isFalling &&  isCharging &&  isMoving);
        animator.SetBool(HashChargeIdle, !isPossessing && !isJumping && !isFalling &&  isCharging && !isMoving);
        animator.SetBool(HashWalk,       !isPossessing && !isJumping && !isFalling && !isCharging &&  isMoving);
        animator.SetBool(HashIdle,       !isPossessing && !isJumping && !isFalling && !isCharging && !isMoving);
    }

    private void SetFacing(bool facingLeft)
    {
        // Only flip the sprite. Mirror is controlled by its own Q/E rotation.
        sprite.flipX = facingLeft;

        // Mirror the pivot so the beam direction matches the sprite's facing.
        if (pivotPoint != null)
        {
            Vector3 pos = pivotPoint.localPosition;
            // Taking Abs and then applying the sign puts the pivot on the facing side however
            // often this runs, rather than toggling it on each call.
            pos.x = Mathf.Abs(pos.x) * (facingLeft ? -1f : 1f);
            pivotPoint.localPosition = pos;
        }
    }

    public void SetActive(bool state)
    {
        isActive = state;
        // Velocity is zeroed both when freezing and when unfreezing, so the body neither keeps
        // sliding nor resumes with old momentum.
        rb.linearVelocity = Vector2.zero;
        // Update no longer runs while the controller is inactive, so the idle pose has to be set
        // here explicitly.
        if (!state) SetAnimatorIdle();
    }

    private void SetAnimatorIdle()
    {
        if (animator == null) return;
        animator.SetBool(HashIdle,       true);
        animator.SetBool(HashWalk,       false);
        animator.SetBool(HashJump,       false);
        animator.SetBool(HashFall,       false);
        animator.SetBool(HashChargeIdle, false);
        animator.SetBool(HashChargeWalk, false);
        animator.SetBool(HashPossess,    false);
    }

    void OnDrawGizmosSelected()
    {
        if (groundCheck == null) return;
        Gizmos.color = Color.green;
        Gizmos.DrawWireCube(groundCheck.position, groundCheckSize);
    }
}
