/*
 * Each frame fixes the rotation's X and Z angles, and Y too when isYStatic is set.
 */
using UnityEngine;

public class MapPoint : MonoBehaviour {

	[SerializeField] float staticX;
	[SerializeField] float staticY;
	[SerializeField] float staticZ;
	[SerializeField] bool isYStatic;

	void Update () {
		transform.rotation = Quaternion.Euler(staticX, !isYStatic ? transform.rotation.eulerAngles.y : staticY, staticZ);
	}
}
