/*
 * Fires a burst per call. Ammo for the whole burst is taken at once, then a coroutine plays one
 * muzzle flash, trace, impact and sound per round, 0.1 seconds apart.
 */
using System.Collections;
using UnityEngine;
using Managers;

namespace Weapons {
	public class Uzi : Weapon {

		[SerializeField] int shotsPerTime = 5;

		public override bool Fire(Vector3 hitPoint, bool hit, Vector3 hitNormal) {
            if (!base.Fire(hitPoint, hit, hitNormal)) {
                return false;
            }

			// The burst is capped by the ammo left: with 3 loaded and shotsPerTime 5, three rounds
			// fire and loadedAmmo drops to 0.
			int count = Mathf.Min(loadedAmmo, shotsPerTime);
			loadedAmmo -= count;

			// Stops the previous burst's effects so two bursts never play at once; its rounds were
			// already counted.
			StopAllCoroutines();
			Quaternion rotation = Quaternion.LookRotation(hitPoint - muzzleTransform.position);
			StartCoroutine(MuzzlesCoroutine(rotation, (hitPoint - muzzleTransform.position).normalized, count, hit, hitPoint, hitNormal));

            return true;
        }

		/// <summary>
		/// Every round in the burst reuses the aim, hit flag and hit point taken when Fire was
		/// called.
		/// </summary>
		IEnumerator MuzzlesCoroutine(Quaternion rotation, Vector3 dir, int count, bool hit, Vector3 hitPoint, Vector3 hitNormal) {
            for (int i = 0; i < count; i++) {
				Destroy(Instantiate(muzzlePrefab, muzzleTransform.position, rotation), 0.5f);
				Destroy(Instantiate(tracePrefab, muzzleTransform.position + dir * 5, rotation), fireRange / 300);

	            if (hit) {
	                Destroy(Instantiate(bulletHitPrefab, hitPoint, Quaternion.LookRotation(hitNormal)), 5);
	            }

				AudioManager.PlaySound(fireClipName, gameObject, 0, 1, 5, 50);

				yield return new WaitForSeconds(0.1f);
			}
		}
    }
}
