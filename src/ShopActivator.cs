/*
 * Shows the shop button while a rigidbody tagged Player is inside this trigger and hides it on
 * exit; colliders without a rigidbody are ignored.
 */
using Managers;
using UnityEngine;

public class ShopActivator : MonoBehaviour {
	void OnTriggerEnter(Collider other) {
		if (other.attachedRigidbody != null && other.attachedRigidbody.CompareTag("Player")) {
			UiManager.Instance.ShowShopButton(true);
		}
	}

	void OnTriggerExit(Collider other) {
		if (other.attachedRigidbody != null && other.attachedRigidbody.CompareTag("Player")) {
			UiManager.Instance.ShowShopButton(false);
		}
	}
}
