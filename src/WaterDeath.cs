/*
 * Works like the out-of-map check but on entering the trigger: a live IHitable takes overwhelming
 * damage, and a car the player drives also damages the player.
 */
using UnityEngine;
using Controllers;
using Managers;

public class WaterDeath : MonoBehaviour {
	void OnTriggerEnter(Collider other) {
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
