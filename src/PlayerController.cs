/*
 * Runs the player character. FixedUpdate reads move input, chooses the velocity from the
 * knockback, dash or walking state, and then refreshes the ground check that Jump reads in Update.
 * Update handles jumping with one extra air jump, a timed dash, facing, a three-step attack combo
 * paced by the animator clip and GameManager's attack speed, and the knockback timer. Incoming
 * damage goes through TakeDamage to GameManager and then knocks the player back.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerController : MonoBehaviour
{
    private Rigidbody2D rb;

    [Header("Input info")]
    [SerializeField] private InputActionReference moveInput;
    [SerializeField] private InputActionReference jumpInput;
    private Vector2 moveDir;

    [Header("Movement info")]
    [SerializeField] private float moveSpeed = 5f;
    private bool lookIsRight = true;
    [SerializeField] private Transform groundCheck;
    [SerializeField] private Vector2 radiusGroundCheck;
    [SerializeField] private LayerMask whatIsGround;
    private bool isGrounded;

    [Header("Jump info")]
    [SerializeField] private float jumpForce = 8f;
    private bool canDoubleJump;

    [Header("Dash info")]
    [SerializeField] private float dashForce = 10f;
    private bool isDash;
    private bool canDash = true;
    /// <summary>
    /// Starting at 3 makes the dash ready as soon as the first frame's time is added.
    /// </summary>
    private float dashTimer = 3;
    [SerializeField] private float cooldownDash = 3f;
    [SerializeField] private float durationDash = 1f;

    [Header("Attack info")]
    private float timerAttack;
    private bool isAttacked;
    private int numAttack = 1;
    private float cooldownAttack = 0.9f;

    private bool isKicked;
    [SerializeField] private Vector2 kickedVector = new Vector2(-3, 3);
    float kickedTimer;
    float cooldownKicked = 0.3f;

    [Header("Animator info")]
    private Anim anim;

    void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        // Gravity scale 2 is set in code, so any value set in the inspector is replaced.
        rb.gravityScale = 2;
        anim = GetComponent<Anim>();
        CursorEnabled(false);
    }

    void FixedUpdate()
    {
        moveDir = moveInput.action.ReadValue<Vector2>();

        if (isKicked)
        {
            rb.linearVelocity = new Vector2(rb.linearVelocity.x, rb.linearVelocity.y);
        }
        else if (isDash)
        {
            // transform.right flips with the 180° turn, so the dash follows the facing and also
            // cancels vertical speed.
            rb.linearVelocity = transform.right * dashForce;
        }
        else
        {
            rb.linearVelocity = new Vector2(moveDir.x * moveSpeed, rb.linearVelocity.y);

            anim.SetBoolAnim("isMoving", rb.linearVelocity.x != 0);
            // isJump uses the ground result from the previous physics step, because the check runs
            // afterwards.
            anim.SetBoolAnim("isJump", !isGrounded);
        }
        isGrounded = Physics2D.OverlapBox(groundCheck.position, radiusGroundCheck, 0, whatIsGround);
    }

    void Update()
    {
        Jump();
        Dash();
        Rotation();
        Attack();
        KickedTime();
    }

    private void KickedTime()
    {
        if (isKicked)
        {
            kickedTimer += Time.deltaTime;
            // Knockback ends after 0.3 s, and walking control takes over velocity again.
            if (kickedTimer > cooldownKicked)
            {
                kickedTimer = 0;
                isKicked = false;
                anim.SetBoolAnim("isJump", false);
            }
        }
    }

    private void Kicked()
    {
        // Play switches to the jump state at once instead of waiting for a transition.
        anim.anim.Play("Jump");
        anim.SetBoolAnim("isJump", true);

        // After a 180° turn about Y the inverse transform flips x, so (-3, 3) becomes (3, 3) and
        // the push always goes backward and up from the facing.
        Vector2 force = transform.InverseTransformDirection(kickedVector);
        rb.AddForce(force, ForceMode2D.Impulse);
        isKicked = true;
    }

    public void TakeDamage(float takeDamage, bool itsEnemy)
    {
        // Enemy hits during a dash are ignored completely, including the knockback.
        if (itsEnemy)
        {
            if (isDash)
                return;

            GameManager.instance.TakeDamageFromEnemy(takeDamage);
        }
        else if (!itsEnemy)
        {
            GameManager.instance.TakeDamage(takeDamage);
        }

        Kicked();
    }

    private void Attack()
    {
        // timerAttack is reset when an attack ends, so it measures the time since the last swing
        // finished.
        timerAttack += Time.deltaTime;
        // Holding the button repeats attacks; the isAttacked flag limits it to one at a time.
        if (Mouse.current.leftButton.isPressed && !isDash && !isAttacked)
        {
            // Pressing within 1.1 s of the last swing's end moves the combo on (1, 2, 3, then back
            // to 1); a longer pause restarts it at 1.
            if (timerAttack < 1.1f)
            {
                numAttack++;
                if (numAttack > 3)
                {
                    numAttack = 1;
                }
            }
            else
            {
                numAttack = 1;
            }
            // The routine sets the animator's numAttack at once, so it starts after the count is chosen.
            StartCoroutine(AttackRoutine());
        }
        
    }

    IEnumerator AttackRoutine()
    {
        // GameManager's attack speed drives the animator for this swing, and the speed is set back
        // to 1 when the swing ends.
        anim.anim.speed = GameManager.instance.speedAttack;
        isAttacked = true;
        anim.SetTriggerAnim("isAttack");
        anim.SetIntAnim("numAttack", numAttack);
        // The one-frame wait lets the animator enter the attack state so the right clip's length
        // is read.
        yield return null;
        float attackTime = anim.anim.GetCurrentAnimatorStateInfo(0).length;
        yield return new WaitForSeconds(attackTime);
        timerAttack = 0;
        isAttacked = false;
        anim.anim.speed = 1;
    }

    private void Rotation()
    {
        // Facing flips only on nonzero input, so letting go keeps the last direction.
        if ((moveDir.x < 0 && lookIsRight) || (moveDir.x > 0 && !lookIsRight))
        {
            lookIsRight = !lookIsRight;
            transform.Rotate(0, 180, 0);
        }
    }

    private void Dash()
    {
        dashTimer += Time.deltaTime;
        // Cooldown and duration share one timer that resets when a dash starts: with the defaults
        // a dash lasts 1 s and another can start after 3 s.
        canDash = dashTimer > cooldownDash;
        if (Mouse.current.rightButton.wasPressedThisFrame || Keyboard.current.leftShiftKey.wasPressedThisFrame)
        {
            if (canDash)
            {
                dashTimer = 0;
                isDash = true;
            }
        }
        if (dashTimer > durationDash)
        {
            isDash = false;
        }

        anim.SetBoolAnim("isDash", isDash);
    }

    private void Jump()
    {
        // Landing restores the air jump; both jumps set vertical speed to jumpForce rather than
        // adding to it.
        if (isGrounded)
        {
            canDoubleJump = true;
        }

        if (jumpInput.action.WasPressedThisFrame())
        {
            if (isGrounded)
            {
                rb.linearVelocity = new Vector2(rb.linearVelocity.x, jumpForce);
            }
            else if (canDoubleJump)
            {
                rb.linearVelocity = new Vector2(rb.linearVelocity.x, jumpForce);
                canDoubleJump = false;
            }
        }
    }

    void CursorEnabled(bool enabled)
    {
        // The cursor is locked and hidden at start; GameManager frees it on a win.
        Cursor.lockState = enabled ? CursorLockMode.None : CursorLockMode.Locked;
        Cursor.visible = enabled;
    }

    void OnDrawGizmos()
    {
        Gizmos.DrawWireCube(groundCheck.position, radiusGroundCheck);
    }
}
