/*
 * Shows a label, green or red when isRed is set, that rises at speed units per second and destroys
 * itself after lifetime seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class FloatingText : MonoBehaviour {

	public string text;
	public float speed;
	public float lifetime;
	public bool isRed;
	float deathTime;

	void Start() {
		deathTime = Time.time + lifetime;
		GetComponentInChildren<Text>().text = text;
		GetComponentInChildren<Text>().color = isRed ? Color.red : Color.green;
	}

	void Update () {
		transform.position += Vector3.up * speed * Time.deltaTime;
		if (deathTime <= Time.time) {
			Destroy(gameObject);
		}
	}
}
