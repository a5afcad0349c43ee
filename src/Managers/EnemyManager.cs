/*
 * Spawns helicopters and military trucks near the player on the NavMesh and keeps lists of the
 * live ones so callers can read their counts. Each spawn probes up to four points spawnRangeMin
 * away (behind, ahead, left, then right of the player) and takes the first that
 * NavMesh.SamplePosition snaps within spawnRadius. The new enemy faces the player on the
 * horizontal plane. A destroyed listener registered at spawn removes it from its list, which keeps
 * HelicoptersCount and TrucksCount current.
 */
namespace Managers
{
    using UnityEngine;
    using UnityEngine.AI;
    using Controllers;
    using System.Collections.Generic;

    public class EnemyManager : MonoBehaviour
    {
        /// <summary>
        /// Found lazily in the scene; never created here.
        /// </summary>
        private static EnemyManager instance;

        [SerializeField] private GameObject helicopterPrefab;
        [SerializeField] private GameObject truckPrefab;
        [SerializeField] private float spawnRangeMin = 50;
        [SerializeField] private float spawnRadius = 50;

        private List<Bot> trucks = new List<Bot>();
        private List<Bot> helicopters = new List<Bot>();

        /// <summary>
        /// Cached in Start, so the spawn methods need Start to have run first.
        /// </summary>
        private Transform playerTransform;


        public static EnemyManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = GameObject.FindObjectOfType<EnemyManager>();
                }

                return instance;
            }
        }

        public int HelicoptersCount
        {
            get
            {
                return helicopters.Count;
            }
        }

        public int TrucksCount
        {
            get
            {
                return trucks.Count;
            }
        }

        private void Start()
        {
            playerTransform = GameObject.FindGameObjectWithTag("Player").transform;
        }

        public void SpawnHelicopter()
        {
            NavMeshHit hit;

            // The point behind the player is tried first: with spawnRangeMin 50 and spawnRadius 50
            // the probe sits 50 units back and may snap up to 50 units from there; the mask -1
            // allows all areas.
            bool findPos = NavMesh.SamplePosition(playerTransform.position - playerTransform.forward * spawnRangeMin, out hit, spawnRadius, -1);
            if (!findPos)
            {
                findPos = NavMesh.SamplePosition(playerTransform.position + playerTransform.forward * spawnRangeMin, out hit, spawnRadius, -1);
            }
            if (!findPos)
            {
                findPos = NavMesh.SamplePosition(playerTransform.position - playerTransform.right * spawnRangeMin, out hit, spawnRadius, -1);
            }
            if (!findPos)
            {
                findPos = NavMesh.SamplePosition(playerTransform.position + playerTransform.right * spawnRangeMin, out hit, spawnRadius, -1);
            }

            // All four probes failed, so nothing is spawned and the counts stay the same.
            if (!findPos)
            {
                Debug.LogError("Не удалось заспавнить вертолет. Не найдена точка на навмеше");
                return;
            }

            // The list keeps the prefab's HelicopterController, typed as a Bot.
            var helicopter = GameObject.Instantiate(helicopterPrefab, hit.position, Quaternion.LookRotation(Vector3.ProjectOnPlane(playerTransform.position - hit.position, Vector3.up))).GetComponent<HelicopterController>();
            helicopter.AddListenerDestroyed(OnHelicopterDestroyed);
            helicopters.Add(helicopter);
        }

        public void SpawnMilitaryTruck()
        {
            NavMeshHit hit;

            bool findPos = NavMesh.SamplePosition(playerTransform.position - playerTransform.forward * spawnRangeMin, out hit, spawnRadius, -1);
            if (!findPos)
            {
                findPos = NavMesh.SamplePosition(playerTransform.position + playerTransform.forward * spawnRangeMin, out hit, spawnRadius, -1);
            }
            if (!findPos)
            {
                findPos = NavMesh.SamplePosition(playerTransform.position - playerTransform.right * spawnRangeMin, out hit, spawnRadius, -1);
            }
            if (!findPos)
            {
                findPos = NavMesh.SamplePosition(playerTransform.position + playerTransform.right * spawnRangeMin, out hit, spawnRadius, -1);
            }

            if (!findPos)
            {
                Debug.LogError("Не удалось заспавнить вертолет. Не найдена точка на навмеше");
                return;
            }

            var truck = GameObject.Instantiate(truckPrefab, hit.position, Quaternion.LookRotation(Vector3.ProjectOnPlane(playerTransform.position - hit.position, Vector3.up))).GetComponent<MilitaryTruckController>();
            truck.AddListenerDestroyed(OnTruckDestroyed);
            trucks.Add(truck);
        }

        private void OnHelicopterDestroyed(ITargetable helicopter)
        {
            // Cast back to the stored type so List.Remove matches by reference; anything that does
            // not match removes nothing.
            helicopters.Remove(helicopter as HelicopterController);
        }

        private void OnTruckDestroyed(ITargetable truck)
        {
            trucks.Remove(truck as MilitaryTruckController);
        }
    }
}
