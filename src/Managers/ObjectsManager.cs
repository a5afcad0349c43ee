/*
 * Keeps scene destructible objects switched on only while they are near the player. Start collects
 * every DestructableObject once and subscribes to its destroyed event, so the list shrinks as
 * objects are removed. Update, at most once per checkDistanceDelay seconds, activates each live
 * object within activateDistance of the player and deactivates the rest.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

namespace Managers
{
    public class ObjectsManager : MonoBehaviour
    {
        [SerializeField] private float activateDistance = 100f;
        [SerializeField] private float checkDistanceDelay = 2f;

        private Transform playerTransform;
        private float nextCheckTime = 0f;
        private List<DestructableObject> objects;

        private void Start()
        {
            playerTransform = GameObject.FindGameObjectWithTag("Player").transform;

            objects = FindObjectsOfType<DestructableObject>().ToList();

            foreach (var obj in objects)
            {
                obj.AddDestroyedListener(OnObjectDestroyed);
            }
        }

        private void Update()
        {
            // Throttles the scan: with the default 2 second delay, a check at time 10.5 schedules
            // the next one for just after 12.5.
            if (nextCheckTime < Time.time)
            {
                nextCheckTime = Time.time + checkDistanceDelay;

                foreach (var obj in objects)
                {
                    // Dead objects are skipped, so the scan leaves their active state as it is.
                    if(obj.IsDead)
                    {
                        continue;
                    }

                    // Squared lengths are compared to avoid a square root; with the default
                    // distance of 100 the threshold is 10000.
                    obj.gameObject.SetActive((Vector3.SqrMagnitude(playerTransform.position - obj.transform.position) < (activateDistance * activateDistance)));
                }
            }
        }
        
        private void OnObjectDestroyed(DestructableObject obj)
        {
            objects.Remove(obj);
        }
    }
}
