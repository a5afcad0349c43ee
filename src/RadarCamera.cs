/*
 * After other updates each frame, points the radar camera straight down, turned to the player's
 * facing or at a fixed rotation.
 */
using UnityEngine;
using Controllers;

public class RadarCamera : MonoBehaviour {

	[SerializeField] PlayerController playerController;
	[SerializeField] bool rotateRadar = true;

	void LateUpdate() {
		if (rotateRadar) {
			transform.rotation = Quaternion.LookRotation(Vector3.down, playerController.transform.forward);
		} else {
			transform.rotation = Quaternion.Euler(90, 0, 0);
		}
	}
}
