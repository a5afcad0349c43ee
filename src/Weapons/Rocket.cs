/*
 * A rocket that stays kinematic on its launcher until Launch. It then eases its velocity toward
 * its forward direction and explodes on entering a trigger, or is removed once its time runs out.
 */
using UnityEngine;

namespace Weapons {
    public class Rocket : MonoBehaviour {
        [SerializeField] float speed = 10;
		[SerializeField] float damage = 100;
		[SerializeField] float impulse = 15;

        [SerializeField] GameObject afterburnerEffect;
		[SerializeField] GameObject explodePrefab;

		[SerializeField] float damageRadius;

		Rigidbody rigid;
		bool launched;

		float destroyTime;

		void Start() {
			rigid = GetComponent<Rigidbody>();
			rigid.isKinematic = true;
		}

		public void Launch() {
			afterburnerEffect.SetActive(true);
			rigid.isKinematic = false;
			launched = true;

			// Lifetime falls as speed rises: at speed 10 the rocket lasts 15 seconds after launch.
			destroyTime = 150 / speed + Time.time;
		}

		void FixedUpdate() {
			if (!launched) {
				return;
			}

			// Each physics step moves velocity a fixedDeltaTime fraction of the way toward full
			// speed, so the rocket speeds up gradually.
			rigid.velocity = Vector3.Lerp(rigid.velocity, transform.forward * speed, Time.fixedDeltaTime);

			if (destroyTime < Time.time) {
				Destroy(gameObject);
			}
		}

		void OnTriggerEnter(Collider other) {
            if (!launched) {
				return;
			}

			Destroy(gameObject);

			// The inverted mask lets the explosion reach every layer except Triggers, Ignore
			// Raycast and PlayerCarTrigger.
			Explosion.Explode(explodePrefab, transform.position, damageRadius, damage, impulse, ~LayerMask.GetMask("Triggers", "Ignore Raycast", "PlayerCarTrigger"));
		}
    }
}
