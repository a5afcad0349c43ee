/*
 * Keeps the streets around the player filled with moving cars, parked cars and pedestrians. Start
 * collects spawn points from three container transforms and launches four endless coroutines: one
 * re-sorts the point lists by distance to the player, one spawns at most one of each kind per tick
 * while below its cap, one empties the recently-used lists, and one destroys anything beyond
 * destroyDistance. Spawners walk the sorted lists and use the first free point in the ring between
 * the minimum and maximum spawn distances. Spawned objects report their death through a listener
 * that drops them from the tracking lists, and MakeCarParked moves cars from the moving list to
 * the parked one.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Controllers;

namespace Managers
{
    public class TrafficManager : MonoBehaviour
    {
        /// <summary>
        /// Found lazily with FindObjectOfType on first access through Instance.
        /// </summary>
        private static TrafficManager instance;

        [SerializeField] private Transform parkPlacesContainer;
        [SerializeField] private Transform waypointsContainer;
        [SerializeField] private Transform humanWaypointsContainer;

        [SerializeField] private GameObject[] carPrefabs;
        [SerializeField] private GameObject[] humanPrefabs;

        [SerializeField] private int maxMovingCars = 20;
        [SerializeField] private int maxParkedCars = 20;
        [SerializeField] private int maxHumans = 20;

        [SerializeField] private float spawnDistanceMin = 100f;
        [SerializeField] private float spawnDistanceMax = 200f;

        [SerializeField] private float spawnHumanDistanceMin = 100f;
        [SerializeField] private float spawnHumanDistanceMax = 200f;

        [SerializeField] private float destroyDistance = 500f;

        /// <summary>
        /// Intervals in seconds for the sort, spawn, clear and cull coroutines.
        /// </summary>
        [Header("Debug")]
        [SerializeField] private float sortDelay = 3f;
        [SerializeField] private float spawnDelay = 1f;
        [SerializeField] private float clearRecentlyListDelay = 5f;
        [SerializeField] private float checkDistanceDelay = 3f;

        /// <summary>
        /// Spawn points, kept nearest-first by SortCoroutine; the spawners' early exits depend on
        /// that order.
        /// </summary>
        private readonly List<Transform> parkPlaces = new List<Transform>();
        private readonly List<Waypoint> waypoints = new List<Waypoint>();
        private readonly List<Transform> humanWaypoints = new List<Transform>();

        /// <summary>
        /// Live traffic, counted against the caps and culled by distance.
        /// </summary>
        private readonly List<CarController> cars = new List<CarController>();
        private readonly List<CarController> carsParked = new List<CarController>();
        private List<HumanController> humans = new List<HumanController>();

        /// <summary>
        /// Points used for a spawn since the last periodic clear; they are skipped so that
        /// back-to-back spawns don't reuse the same point.
        /// </summary>
        private readonly List<Waypoint> recentlySpawnedWaypoints = new List<Waypoint>();
        private readonly List<Transform> recentlyHumanWaypoints = new List<Transform>();

        private Transform playerTransform;

        private Transform carsParentTransform;
        private Transform humansParentTransform;

        public static TrafficManager Instance
        {
            get
            {
                if(instance == null)
                {
                    instance = FindObjectOfType<TrafficManager>();
                }

                return instance;
            }
        }

        private void Start()
        {
            playerTransform = GameObject.FindGameObjectWithTag("Player").transform;

            // Spawned traffic is grouped under these two child objects of the manager.
            carsParentTransform = new GameObject("CarsTraffic").transform;
            carsParentTransform.SetParent(transform);

            humansParentTransform = new GameObject("HumansTraffic").transform;
            humansParentTransform.SetParent(transform);

            for (int i = 0; i < parkPlacesContainer.childCount; i++)
            {
                parkPlaces.Add(parkPlacesContainer.GetChild(i));
            }
            
            for (int i = 0; i < waypointsContainer.childCount; i++)
            {
                waypoints.Add(waypointsContainer.GetChild(i).GetComponent<Waypoint>());
            }

            for (int i = 0; i < humanWaypointsContainer.childCount; i++)
            {
                humanWaypoints.Add(humanWaypointsContainer.GetChild(i));
            }

            // StartCoroutine runs SortCoroutine up to its first yield at once, so the lists are
            // already sorted before SpawnCoroutine makes its first pass.
            StartCoroutine(SortCoroutine());
            StartCoroutine(SpawnCoroutine());
            StartCoroutine(ClearRecentlySpawnWaypointsListCoroutine());
            StartCoroutine(RemoveFarObjectsCoroutine());
        }

        private IEnumerator SortCoroutine()
        {
            while (true)
            {
                // Each comparer uses the player position at the moment of sorting; as the player
                // moves, the order drifts until the next sort.
                waypoints.Sort(new WaypointsDistanceComparer(playerTransform.position));
                parkPlaces.Sort(new DistanceComparer(playerTransform.position));
                humanWaypoints.Sort(new DistanceComparer(playerTransform.position));
                yield return new WaitForSeconds(sortDelay);
            }
        }

        private IEnumerator SpawnCoroutine()
        {
            while (true)
            {
                // At most one spawn of each kind per spawnDelay, so with the defaults filling 20
                // moving cars takes at least 20 seconds.
                if (cars.Count < maxMovingCars)
                {
                    SpawnMovingCar();
                }

                if (carsParked.Count < maxParkedCars)
                {
                    SpawnParkedCar();
                }
                
                if (humans.Count < maxHumans)
                {
                    SpawnHuman();
                }

                yield return new WaitForSeconds(spawnDelay);
            }
        }

        private IEnumerator ClearRecentlySpawnWaypointsListCoroutine()
        {
            while (true)
            {
                yield return new WaitForSeconds(clearRecentlyListDelay);

                recentlySpawnedWaypoints.Clear();
                recentlyHumanWaypoints.Clear();
            }
        }

        private IEnumerator RemoveFarObjectsCoroutine()
        {
            while (true)
            {
                // Walking backwards keeps the remaining indices valid while RemoveAt shifts later
                // elements down.
                for (int i = cars.Count - 1; i >= 0; i--)
                {
                    var dist = cars[i].transform.position - playerTransform.position;

                    // Compared in squared form: the default of 500 gives a limit of 250000.
                    if (dist.sqrMagnitude > destroyDistance * destroyDistance)
                    {
                        Destroy(cars[i].gameObject);
                        cars.RemoveAt(i);
                    }
                }

                for (int i = carsParked.Count - 1; i >= 0; i--)
                {
                    var dist = carsParked[i].transform.position - playerTransform.position;

                    if(dist.sqrMagnitude > destroyDistance * destroyDistance)
                    {
                        Destroy(carsParked[i].gameObject);
                        carsParked.RemoveAt(i);
                    }
                }

                for (int i = humans.Count - 1; i >= 0; i--)
                {
                    if((humans[i].transform.position - playerTransform.position).sqrMagnitude > destroyDistance * destroyDistance)
                    {
                        Destroy(humans[i].gameObject);
                        humans.RemoveAt(i);
                    }
                }

                yield return new WaitForSeconds(checkDistanceDelay);
            }
        }

        /// <summary>
        /// Returns a random human waypoint lying ahead of pos along dir, more than about 3.16 units
        /// away (the square root of 10) and less than destroyDistance times the square root of 2,
        /// about 707 with the default of 500; it returns null when no point qualifies. Every call
        /// scans the full list.
        /// </summary>
        public Transform GetNextHumanWaypoint(Vector3 pos, Vector3 dir)
        {
            var list = new List<Transform>();

            for (int i = 0; i < humanWaypoints.Count; i++)
            {
                var sqrMag = Vector3.SqrMagnitude(pos - humanWaypoints[i].transform.position);

                // A positive dot product means the point is less than 90 degrees off dir, that is,
                // in front.
                if (10f < sqrMag && sqrMag < 2f * destroyDistance * destroyDistance &&
                    Vector3.Dot(dir, humanWaypoints[i].transform.position - pos) > 0f)
                {
                    list.Add(humanWaypoints[i]);
                }
            }

            if (list.Count < 1)
            {
                return null;
            }

            return list[Random.Range(0, list.Count)];
        }

        /// <summary>
        /// Walks the waypoints nearest-first: points closer than spawnDistanceMin are passed over,
        /// and the first point beyond spawnDistanceMax ends the search, since every later point is
        /// farther. With the defaults, a point 80 units away is skipped, one at 150 is used, and
        /// one at 250 stops the loop.
        /// </summary>
        private void SpawnMovingCar()
        {
            for (int i = 0; i < waypoints.Count; i++)
            {
                if (recentlySpawnedWaypoints.Contains(waypoints[i]))
                {
                    continue;
                }

                var dist = (waypoints[i].transform.position - playerTransform.position).sqrMagnitude;

                // This early return is only correct while the list order is current.
                if (dist > spawnDistanceMax * spawnDistanceMax)
                {
                    return;
                }

                if (dist > spawnDistanceMin * spawnDistanceMin)
                {
                    // A point is passed over when any Car or Human layer collider lies within 30
                    // units, so new cars don't appear inside existing traffic.
                    var colliders = Physics.OverlapSphere(waypoints[i].transform.position, 30f,
                        LayerMask.GetMask("Car", "Human"));

                    if (colliders.Length > 0)
                    {
                        continue;
                    }

                    var obj = Instantiate(carPrefabs[Random.Range(0, carPrefabs.Length)],
                        waypoints[i].transform.position + Vector3.up, Quaternion.identity);
                    obj.transform.SetParent(carsParentTransform);

                    // The car faces a random neighbor of its spawn point, and that neighbor is
                    // handed to the AI as its first target.
                    var nextWaypoint = waypoints[i].GetRandomNeighbor();
                    obj.transform.LookAt(nextWaypoint.transform);

                    var car = obj.GetComponent<CarController>();
                    car.EnableAi(true, nextWaypoint);

                    // Blocks this point from spawning again until the next clear.
                    recentlySpawnedWaypoints.Add(waypoints[i]);
                    cars.Add(car);

                    car.AddListenerDestroyed(OnObjectDeath);

                    return;
                }

            }
        }

        /// <summary>
        /// Same ring search over parking places, with a smaller 15-unit clearance; parked cars
        /// spawn with AI off and are not added to a recent list, so only the overlap check keeps
        /// them from stacking.
        /// </summary>
        private void SpawnParkedCar()
        {
            for (int i = 0; i < parkPlaces.Count; i++)
            {
                var dist = (parkPlaces[i].transform.position - playerTransform.position).sqrMagnitude;

                if (dist > spawnDistanceMax * spawnDistanceMax)
                {
                    return;
                }

                if (dist > spawnDistanceMin * spawnDistanceMin)
                {
                    var colliders = Physics.OverlapSphere(parkPlaces[i].transform.position, 15f,
                        LayerMask.GetMask("Car", "Human"));

                    if (colliders.Length > 0)
                    {
                        continue;
                    }

                    var o = Instantiate(carPrefabs[Random.Range(0, carPrefabs.Length)],
                        parkPlaces[i].transform.position + Vector3.up, Quaternion.identity);
                    o.transform.SetParent(carsParentTransform);

                    var car = o.GetComponent<CarController>();
                    car.EnableAi(false, null);

                    carsParked.Add(car);

                    car.AddListenerDestroyed(OnObjectDeath);

                    return;
                }
            }
        }

        /// <summary>
        /// Pedestrian version of the ring search, with its own distance range, a 10-unit clearance
        /// and a random facing.
        /// </summary>
        private void SpawnHuman()
        {
            for (int i = 0; i < humanWaypoints.Count; i++)
            {
                if (recentlyHumanWaypoints.Contains(humanWaypoints[i]))
                {
                    continue;
                }

                var dist = (humanWaypoints[i].transform.position - playerTransform.position).sqrMagnitude;

                if (dist > spawnHumanDistanceMax * spawnHumanDistanceMax)
                {
                    return;
                }

                if (dist > spawnHumanDistanceMin * spawnHumanDistanceMin)
                {
                    var colliders = Physics.OverlapSphere(humanWaypoints[i].transform.position, 10f,
                        LayerMask.GetMask("Car", "Human"));

                    if (colliders.Length > 0)
                    {
                        continue;
                    }

                    var o = Instantiate(humanPrefabs[Random.Range(0, humanPrefabs.Length)],
                        humanWaypoints[i].transform.position + Vector3.up,
                        Quaternion.Euler(0f, Random.Range(0f, 360f), 0f));
                    o.transform.SetParent(humansParentTransform);

                    var human = o.GetComponent<HumanController>();
                    humans.Add(human);

                    recentlyHumanWaypoints.Add(humanWaypoints[i]);

                    human.AddListenerDestroyed(OnObjectDeath);

                    return;
                }
            }
        }

        /// <summary>
        /// Spawns a pedestrian and hits it straight away to leave a body. It is never added to
        /// humans or given a death listener, so it neither counts toward maxHumans nor gets culled
        /// here.
        /// </summary>
        public void SpawnDeadHuman(Vector3 position, Quaternion rotation)
        {
            var obj = Instantiate(humanPrefabs[Random.Range(0, humanPrefabs.Length)], position, rotation);
			obj.GetComponent<Bot>().isMissionTarget = false;

            obj.GetComponent<IHitable>().Hit(10, -2f * obj.transform.forward, true);
        }

        /// <summary>
        /// True only for cars in the moving list; parked or untracked cars give false.
        /// </summary>
        public bool IsHumanInCar(CarController car)
        {
            return cars.Contains(car);
        }

        /// <summary>
        /// The Contains check prevents duplicates, and a car that was not tracked at all becomes
        /// tracked as parked.
        /// </summary>
        public void MakeCarParked(CarController car)
        {
            cars.Remove(car);

            if (!carsParked.Contains(car))
            {
                carsParked.Add(car);
            }
        }

        /// <summary>
        /// A dead car is removed from both lists because the callback does not say which one holds
        /// it; any other target is removed from humans.
        /// </summary>
        private void OnObjectDeath(ITargetable targetable)
        {
            var car = targetable as CarController;

            if (car != null)
            {
                cars.Remove(car);
                carsParked.Remove(car);
            }
            else
            {
                humans.Remove(targetable as HumanController);
            }
        }
    }
}
