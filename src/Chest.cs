/*
 * While something stays inside the trigger of an unopened chest, shows a prompt and opens the
 * chest on the E key. The opening coroutine plays the animation and waits for it to finish. It
 * then launches one random potion upward from the spawner and sometimes drops a second potion at
 * the chest.
 */
using UnityEngine;
using TMPro;
using UnityEngine.InputSystem;
using System.Collections;

public class Chest : MonoBehaviour
{
    [SerializeField] private GameObject[] prefabPotions;
    [SerializeField] private TMP_Text chestText;
    [SerializeField] private Transform spawner;
    private Anim anim;
    private bool isOpen;
    [SerializeField] private float speedPotion = 2f;

    void Awake()
    {
        anim = GetComponent<Anim>();
        chestText.text = string.Empty;
    }

    void OnTriggerStay2D(Collider2D collision)
    {
        // isOpen is set in the same frame the coroutine starts, so each chest opens only once.
        if (!isOpen)
        {
            chestText.text = "E - Открыть";
            if (Keyboard.current.eKey.wasPressedThisFrame)
            {
                StartCoroutine(OpenRoutine());
                chestText.text = string.Empty;
                isOpen = true;
            }
        }
    }

    IEnumerator OpenRoutine()
    {
        anim.SetTriggerAnim("isOpen");
        yield return null;
        // The one-frame wait lets the animator enter the open state before its length is read; 0.2
        // s is cut so the potion appears just before the clip ends.
        float openTime = anim.anim.GetCurrentAnimatorStateInfo(0).length - 0.2f;
        yield return new WaitForSeconds(openTime);

        GameObject currentPotion = Instantiate(prefabPotions[Random.Range(0, prefabPotions.Length)], spawner.position, spawner.rotation);
        currentPotion.GetComponent<Rigidbody2D>().AddForce(spawner.up * speedPotion, ForceMode2D.Impulse);

        // Int Range excludes the upper bound, so values run from 1 to 10; two of them, a 20%
        // chance, add a second potion.
        int random = Random.Range(1, 11);
        if (random == 5 || random == 8)
        {
            Instantiate(prefabPotions[Random.Range(0, prefabPotions.Length)], transform.position, Quaternion.identity);
        }
    }

    void OnTriggerExit2D(Collider2D collision)
    {
        chestText.text = string.Empty;
    }
}
