/*
 * Wraps the Animator on the same object so other scripts set its parameters and speed through one
 * component, and opens and closes the attack collider's hit window: HitEnabled turns the collider
 * on and plays the attack sound at a random pitch, and HitDisabled turns it off.
 */
using UnityEngine;

public class Anim : MonoBehaviour
{
    public Animator anim { get; private set; }
    [SerializeField] private Collider2D attackRadius;
    private PlayerController player;
    private EnemyController enemy;
    [SerializeField] private AudioSource soundAttack;

    void Awake()
    {
        anim = GetComponent<Animator>();
        // The collider starts disabled so hits land only between HitEnabled and HitDisabled;
        // objects without an attack collider skip this.
        if (attackRadius != null)
        {
            attackRadius.enabled = false;
        }
        player = GetComponent<PlayerController>();
        enemy = GetComponent<EnemyController>();
    }

    public void HitEnabled() 
    {
        attackRadius.enabled = true;
        // Float Range includes both ends, so each swing sounds at a pitch from 0.8 to 1.2.
        soundAttack.pitch = Random.Range(0.8f, 1.2f);
        soundAttack.Play();
    }

    public void HitDisabled() 
    { 
        attackRadius.enabled = false;
    }

    public void SpeedAnim(float speed) => anim.speed = speed;

    public void SetBoolAnim(string nameBool, bool value) => anim.SetBool(nameBool, value);

    public void SetTriggerAnim(string nameTrigger) => anim.SetTrigger(nameTrigger);

    public void SetIntAnim(string nameInt, int value) => anim.SetInteger(nameInt, value);
}
