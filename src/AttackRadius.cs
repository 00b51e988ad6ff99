/*
 * Deals damage when this trigger touches the opposing side. A player's hit box damages an
 * EnemyController by a random amount between GameManager's minDamage and maxDamage, and an enemy's
 * hit box damages a PlayerController by 1 to 2, flagged as enemy damage.
 */
using UnityEngine;

public class AttackRadius : MonoBehaviour
{
    private PlayerController player;
    private EnemyController enemy;

    public enum TypeCharacter
    {
        player,
        enemy
    }
    public TypeCharacter typeCharacter;

    void Awake()
    {
        switch (typeCharacter)
        {
            case TypeCharacter.player:
                player = GetComponent<PlayerController>();
                break;
            case TypeCharacter.enemy:
                enemy = GetComponent<EnemyController>();
                break;
        }
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        switch (typeCharacter)
        {
            case TypeCharacter.player:
                // The struck object's component is written into the field, replacing whatever
                // Awake or an earlier hit stored there.
                if (collision.TryGetComponent(out enemy))
                {
                    // Float Range includes both ends, so with the default stats a hit deals 1 to
                    // 3.
                    float takeDamage = Random.Range(GameManager.instance.minDamage, GameManager.instance.maxDamage);
                    enemy.TakeDamage(takeDamage);
                }
                break;
            case TypeCharacter.enemy:
                if (collision.TryGetComponent(out player))
                {
                    float takeDamage = Random.Range(1f, 2f);
                    player.TakeDamage(takeDamage, true);
                }
                break;
        }
    }
}
