/*
 * Shows the helper object while a collider carrying PlayerController is inside this trigger and
 * hides it on exit; the helper starts hidden.
 */
using UnityEngine;

public class Helpers : MonoBehaviour
{
    [SerializeField] private GameObject helper;
    void Start()
    {
        helper.SetActive(false);
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.GetComponent<PlayerController>()) 
        { 
            helper.SetActive(true);
        }
    }

    void OnTriggerExit2D(Collider2D collision)
    {
        if (collision.GetComponent<PlayerController>())
        {
            helper.SetActive(false);
        }
    }
}
