/*
 * Runs an endless spawn cycle for boulders and destroys any boulder that enters this object's
 * trigger. Each cycle picks a random spawner group and swings its pivot out over the first half of
 * spawnDelay. It then creates a kinematic boulder and swings the pivot back while carrying the
 * boulder from the group's start point to its end point. At the end the boulder is handed to
 * physics, and the next cycle starts one frame later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ColosseumBoulderSpawner : MonoBehaviour
{
    public GameObject boulderPrefab;
    public GameObject destructionPrefab;
    public Transform garbageCan;
    public List<BoulderSpawnerGroup> boulderSpawnPositions;

    public PSPool psPool;
    public float spawnDelay = 1f;

    private void OnTriggerEnter(Collider collider)
    {
        if (collider.gameObject.tag == "Boulder")
        {
            if (psPool != null)
            {
                psPool.PlayImpactPS(collider.transform.position);
            }
            Destroy(collider.gameObject);
        }
    }

    private void Start()
    {
        StopAllCoroutines();
        StartCoroutine(DoSpawnCycle());
    }

    private IEnumerator DoSpawnCycle()
    {
        float timer = 0f;

        // The list must hold at least one group, and a new group is drawn on every cycle.
        BoulderSpawnerGroup spawn = boulderSpawnPositions[Random.Range(0, boulderSpawnPositions.Count)];

        while (timer < spawnDelay / 2f)
        {
            timer += Time.deltaTime;
            float percent = timer / (spawnDelay / 2f);
            percent = Easing.Quadratic.In(percent);

            // Mathf.Lerp clamps its factor, so if the last frame carries timer past the half, the
            // pivot still stops at 120 degrees; with spawnDelay 1, each half lasts 0.5 s.
            spawn.pivot.localRotation = Quaternion.Euler(Mathf.Lerp(0f, 120f, percent) * Vector3.left);

            yield return null;
        }


        GameObject boulder = Instantiate(boulderPrefab, spawn.spwanStart.position, Quaternion.identity);
        boulder.transform.SetParent(garbageCan);

        boulder.GetComponent<Rigidbody>().isKinematic = true;

        boulder.GetComponent<BoulderScript>().psPool = psPool;

        timer = 0f;

        while (timer < spawnDelay / 2f)
        {
            timer += Time.deltaTime;
            float percent = timer / (spawnDelay / 2f);
            percent = Easing.Quadratic.Out(percent);

            spawn.pivot.localRotation = Quaternion.Euler(Mathf.Lerp(120f, 0f, percent) * Vector3.left);

            boulder.transform.position = Vector3.Lerp(spawn.spwanStart.position, spawn.spawnEnd.position, percent);
            boulder.transform.rotation = Quaternion.Lerp(spawn.spwanStart.rotation, spawn.spawnEnd.rotation, percent);
            yield return null;
        }

        boulder.transform.position = spawn.spawnEnd.position;

        // The boulder stays kinematic until here, so gravity and collisions don't fight the
        // scripted lerp above.
        boulder.GetComponent<Rigidbody>().isKinematic = false;

        yield return null;
        StartCoroutine(DoSpawnCycle());
    }
}
