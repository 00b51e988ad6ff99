using UnityEngine;

public class DamageObject : MonoBehaviour
{
    [SerializeField] private float damage = 2f;
    private Rigidbody2D rb;

    void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
    }

    public void ActivatedTrap()
    {
        // The object hangs on a Kinematic body until its trap fires; a Dynamic body falls.
        rb.bodyType = RigidbodyType2D.Dynamic;
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        // Trap damage is not an enemy hit, so dashing doesn't block it.
        if (collision.TryGetComponent(out PlayerController player))
        {
            player.TakeDamage(damage, false);
        }
    }
}
