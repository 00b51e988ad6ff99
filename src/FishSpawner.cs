/*
 * Runs an endless coroutine that spawns the fish prefab at this position, destroys each copy 1.5 s
 * later, and waits a random 2 to 4 s by default before the next one.
 */
using System.Collections;
using UnityEngine;

public class FishSpawner : MonoBehaviour
{
    [SerializeField] private GameObject fishPrefab;
    [SerializeField] private float randomMin = 2f;
    [SerializeField] private float randomMax = 4f;

    void Start()
    {
        SpawningFish();
    }

    private void SpawningFish()
    {
        StartCoroutine(SpawningFishRoutine());
    }

    private IEnumerator SpawningFishRoutine()
    {
        while (true) 
        {
            GameObject fish = Instantiate(fishPrefab, transform.position, Quaternion.identity);
            Destroy(fish, 1.5f);
            // With waits shorter than 1.5 s, several fish exist at once.
            yield return new WaitForSeconds(Random.Range(randomMin, randomMax));
        }    
    }
}
