/*
 * Fires one round per call. Once the base checks pass, it spends one bullet, plays the shot sound
 * and spawns short-lived muzzle, trace and, on a hit, impact effects aimed at the hit point.
 */
using UnityEngine;
using Managers;

namespace Weapons {
	public class Pistol : Weapon {
        public override bool Fire(Vector3 hitPoint, bool hit, Vector3 hitNormal) {
            if (!base.Fire(hitPoint, hit, hitNormal)) {
                return false;
            }

			loadedAmmo--;

			AudioManager.PlaySound(fireClipName, gameObject, 0, 1, 5, 50);

            Quaternion rotation = Quaternion.LookRotation(hitPoint - muzzleTransform.position);
            Destroy(Instantiate(muzzlePrefab, muzzleTransform.position, rotation), 0.5f);
            // The trace starts 5 units along the shot and lives fireRange / 300 seconds, about
            // 0.17 s at a range of 50.
            Destroy(Instantiate(tracePrefab, muzzleTransform.position + (hitPoint - muzzleTransform.position).normalized * 5, rotation), fireRange / 300);

            if (hit) {
                Destroy(Instantiate(bulletHitPrefab, hitPoint, Quaternion.LookRotation(hitNormal)), 5);
            }

            return true;
        }
    }
}
