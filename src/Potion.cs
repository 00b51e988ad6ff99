/*
 * A pickup that, once it is 0.3 s old, applies its effect through GameManager when the player
 * touches it and then destroys itself. This happens only if the matching stat is still below its
 * cap; otherwise the potion stays in the scene.
 */
using UnityEngine;

public class Potion : MonoBehaviour
{
    public PotionType potionType;
    private GameManager gm;
    /// <summary>
    /// Age in seconds; contact before 0.3 s is ignored, so a potion just launched from a chest is
    /// not picked up at once.
    /// </summary>
    private float timer = 0;

    public enum PotionType
    {
        health,
        str,
        speedAttack
    }

    void Start()
    {
        gm = GameManager.instance;
    }

    void Update()
    {
        timer += Time.deltaTime;
    }

    private void EatPotion()
    {
        switch (potionType)
        {
            case PotionType.health:
                // 18 is the same ceiling that Heal puts on maxHealth.
                if (gm.currentHealth < 18) 
                {
                    gm.Heal();
                    Destroy(gameObject);
                }
                break;
            case PotionType.str:
                // The pickup works if either damage bound is still below its cap.
                if (gm.minDamage < 1.5f || gm.maxDamage < 4)
                {
                    gm.AddStr();
                    Destroy(gameObject);
                }
                break;
            case PotionType.speedAttack:
                if (gm.speedAttack < 1.2f)
                {
                    gm.AddDex();
                    Destroy(gameObject);
                }
                break;
        }
        
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.TryGetComponent<PlayerController>(out PlayerController player) && timer >= 0.3f)
        {
            EatPotion();

        }
    }
}
