/*
 * Tells every DamageObject in the array to run ActivatedTrap the first time a collider carrying
 * PlayerController enters this trigger; later entries do nothing.
 */
using UnityEngine;

public class ActivatorTrap : MonoBehaviour
{
    [SerializeField] private DamageObject[] damageObject;
    private bool isActivated;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.GetComponent<PlayerController>() && !isActivated)
        {
            foreach (DamageObject dm in damageObject)
            {
                dm.ActivatedTrap(); 
            }
            isActivated = true;
        }
    }
}
