/*
 * Deactivates every object in testObjects once, when the component starts.
 */
using UnityEngine;

public class TestActivator : MonoBehaviour {

    [SerializeField] GameObject[] testObjects;

	void Start () {
        foreach (GameObject child in testObjects) {
			child.SetActive(false);
		}
	}
	
	void Update () {
	}
}
