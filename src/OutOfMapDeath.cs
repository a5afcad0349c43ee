/*
 * When an object leaves this trigger, its IHitable is taken from the attached rigidbody, or from
 * the collider if there is none. If it isn't dead, it takes overwhelming damage, and a car the
 * player is driving also damages the player.
 */
using UnityEngine;
using Controllers;
using Managers;

public class OutOfMapDeath : MonoBehaviour {

    void OnTriggerExit(Collider other) {
        IHitable hitable = null;
        if (other.attachedRigidbody != null) {
            hitable = other.attachedRigidbody.GetComponent<IHitable>();
        } else {
            hitable = other.GetComponent<IHitable>();
        }

        if (hitable != null && !hitable.IsDead) {
            hitable.Hit(100000, Vector3.zero, false);

            if (hitable is CarController && (hitable as CarController).IsPlayerControlling) {
                FindObjectOfType<PlayerController>().Hit(1000, Vector3.zero, false);
            }
        }
    }
}
