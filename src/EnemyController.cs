/*
 * Drives an enemy that patrols, chases the player and attacks on a random cooldown. Rotation in
 * Update turns the enemy at walls or ledges, and within 6 units of the player it faces the player
 * and sets the chase velocity. Movement in FixedUpdate zeroes horizontal speed while attacking,
 * while dead or within 2 units, and otherwise updates the moving animation. AttackRoutine holds
 * isAttacked for the length of the clip, which pauses turning and moving and halves incoming
 * damage. At zero health Die reports the kill to GameManager.
 */
using UnityEngine;

public class EnemyController : MonoBehaviour
{
    private Anim anim;
    private Rigidbody2D rb;
    private Collider2D col;

    [Header("Movement info")]
    [SerializeField] private float moveSpeed = 3f;
    private bool lookIsRight = true;
    [SerializeField] private Transform groundCheck;
    [SerializeField] private float radiusCheck;
    [SerializeField] private LayerMask whatIsGround;
    [SerializeField] private LayerMask whatIsWall;
    [SerializeField] private PlayerController player;

    [Header("Health info")]
    [SerializeField] private int maxHealth = 15;
    private float currentHealth;

    private bool isAttacked;
    private bool isDead;
    /// <summary>
    /// Starts at 3 s for the first attack, then is rerolled to 1 to 3 s after each attack.
    /// </summary>
    private float cooldownAttack = 3f;
    private bool isStateAttack;
    private float timerToAttack;
    [SerializeField] private AudioSource soundTakeDamage;


    void Awake()
    {
        anim = GetComponent<Anim>();
        rb = GetComponent<Rigidbody2D>();
        col = GetComponent<Collider2D>();
        currentHealth = maxHealth;
    }

    void FixedUpdate()
    {
        Movement();
    }

    void Update()
    {
        Attack();
        Rotation();
    }

    private void Movement()
    {
        if (isAttacked || isDead)
        {
            // Stops horizontal motion while keeping the current falling speed.
            rb.linearVelocity = transform.TransformDirection(0, rb.linearVelocity.y, 0);
            return;
        }

        if (player != null)
        {
            // The cast to Vector2 drops any difference in z.
            float distance = ((Vector2)(player.transform.position - transform.position)).magnitude;
            if (distance <= 2)
            {
                rb.linearVelocity = transform.TransformDirection(0, rb.linearVelocity.y, 0);
                anim.SetBoolAnim("isMoving", false);
                return;
            }
        }

        anim.SetBoolAnim("isMoving", rb.linearVelocity.x != 0);
    }

    private void Rotation()
    {
        if (isAttacked || isDead)
            return;

        Vector2 distance = player.transform.position - transform.position;

        // A wall at the check point, or no ground under it, turns the enemy around; this runs
        // before the chase, so an edge turns the enemy even when the player is near.
        if (Physics2D.OverlapCircle(groundCheck.position, radiusCheck, whatIsWall) ||
           !Physics2D.OverlapCircle(groundCheck.position, radiusCheck, whatIsGround))
        {
            lookIsRight = !lookIsRight;
            transform.Rotate(0, 180, 0);
            return;
        }

        if (distance.magnitude <= 6)
        {
            isStateAttack = true;

            if ((lookIsRight && distance.x < 0) || (!lookIsRight && distance.x > 0))
            {
                lookIsRight = !lookIsRight;
                transform.Rotate(0, 180, 0);
            }
            // Set after the turn, so the enemy moves the way it now faces.
            rb.linearVelocity = transform.TransformDirection(moveSpeed, rb.linearVelocity.y, 0);
        }
        else if (distance.magnitude > 5)
        {
            isStateAttack = false;
        }
    }

    public void Attack()
    {
        if (isDead || isAttacked || !isStateAttack)
            return;

        // The timer advances only while the attack state is on and no attack is playing.
        timerToAttack += Time.deltaTime;
        if (timerToAttack >= cooldownAttack)
        {
            timerToAttack = 0;
            cooldownAttack = Random.Range(1f, 3f);
            StartCoroutine(AttackRoutine());
        }
    }

    /// <summary>
    /// The wait covers the clip's length plus 0.1 s; the one-frame wait first lets the animator
    /// enter the attack state so its length is read.
    /// </summary>
    private System.Collections.IEnumerator AttackRoutine()
    {
        isAttacked = true;
        anim.SetTriggerAnim("isAttack");
        yield return null;
        float attackTime = anim.anim.GetCurrentAnimatorStateInfo(0).length;
        yield return new WaitForSeconds(attackTime + 0.1f);
        isAttacked = false;
    }

    /// <summary>
    /// A hit taken during the enemy's own attack costs half and plays no reaction, so 3 damage
    /// removes 1.5.
    /// </summary>
    public void TakeDamage(float takeDamage)
    {
        if (!isAttacked)
        {
            anim.SetTriggerAnim("isKicked");
            currentHealth -= takeDamage;

            soundTakeDamage.pitch = Random.Range(0.8f, 1.2f);
            soundTakeDamage.Play();
        }
        else
        {
            currentHealth -= (takeDamage * 0.5f);
        }

        currentHealth = Mathf.Max(currentHealth, 0);
        if (currentHealth <= 0)
            Die();
    }

    private void Die()
    {
        anim.SetBoolAnim("isDie", true);
        // The kinematic body and the disabled collider take the corpse out of physics and out of
        // further trigger hits.
        rb.bodyType = RigidbodyType2D.Kinematic;
        col.enabled = false;

        // Each death counts down the rabbit total that decides the win.
        GameManager.instance.ReleaseRabbit();
        isDead = true;
    }

    void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(groundCheck.position, radiusCheck);
    }
}
