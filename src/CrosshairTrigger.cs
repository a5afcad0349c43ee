/*
 * Keeps the targetable rigidbodies inside this trigger volume, sorted nearest first each time one
 * enters, and hands out the first one as the current target. Bodies leave the list on trigger exit
 * or when their destroyed listener fires. ResetTarget empties the list without unregistering those
 * listeners.
 */
using System.Collections.Generic;
using UnityEngine;

public class CrosshairTrigger : MonoBehaviour
{
    private List<Transform> items = new List<Transform>();

    private void OnTriggerEnter(Collider other)
    {
        if (other.attachedRigidbody != null)
        {
            ITargetable t = other.attachedRigidbody.GetComponent<ITargetable>();

            // Only bodies that report CanTarget on entry are tracked; exit removes any targetable,
            // whether or not it was tracked.
            if (t != null && t.CanTarget())
            {
                t.AddListenerDestroyed(OnObjectRemoved);
                items.Add(other.attachedRigidbody.transform);
                // Sorted nearest first, so GetTarget's first element is the nearest body.
                items.Sort(new DistanceComparer(transform.position));
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.attachedRigidbody != null)
        {
            ITargetable t = other.attachedRigidbody.GetComponent<ITargetable>();

            if (t != null)
            {
                t.RemoveListenerDestroyed(OnObjectRemoved);
                items.Remove(other.attachedRigidbody.transform);
            }
        }
    }

    private void OnObjectRemoved(ITargetable t)
    {
        // Treats the targetable as a MonoBehaviour; its transform is the rigidbody transform that
        // was added on entry.
        items.Remove((t as MonoBehaviour).transform);
    }

    public Transform GetTarget()
    {
        if(items.Count > 0)
        {
            // The order comes from the last sort, so after things move this may no longer be the
            // nearest.
            return items[0];
        }

        return null;
    }

    public void ResetTarget()
    {
        items.Clear();
    }
}
