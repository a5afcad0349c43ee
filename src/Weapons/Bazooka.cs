using UnityEngine;
using Managers;

namespace Weapons {
	/// <summary>
	/// A rocket sits visibly at the spawnpoint while loaded, and firing releases that instance.
	/// </summary>
	public class Bazooka : Weapon {

		[SerializeField] GameObject rocketPrefab;
		[SerializeField] Transform rocketSpawnpoint;

		Rocket rocket;

		protected override void OnStart() {
			base.OnStart();
            // A rocket is only spawned when ammo is loaded, so an empty launcher has no rocket.
            if (loadedAmmo > 0) {
				SpawnRocket();
			}
		}

		public override bool Fire(Vector3 hitPoint, bool hit, Vector3 hitNormal) {
            if (!base.Fire(hitPoint, hit, hitNormal)) {
                return false;
            }

			loadedAmmo--;

			// Unparenting frees the rocket from the launcher's movement before launch.
			rocket.transform.SetParent(null);
			rocket.transform.rotation = Quaternion.LookRotation(hitPoint - rocketSpawnpoint.position);
			rocket.Launch();
			rocket = null;

			AudioManager.PlaySound(fireClipName);

            return true;
        }

		public override void Reload(bool add = false) {
			base.Reload(add);
            // A reload that leaves zero ammo loaded spawns no rocket, so a Fire call then fails in
            // the base class before it reaches the rocket. A rocket still loaded stays in place.
            if (loadedAmmo > 0 && rocket == null) {
				SpawnRocket();
			}
		}

		void SpawnRocket() {
            GameObject go = Instantiate(rocketPrefab, rocketSpawnpoint.position, rocketSpawnpoint.rotation);
			// Parenting to the spawnpoint keeps the rocket locked to it until it is fired.
			go.transform.parent = rocketSpawnpoint;
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
			rocket = go.GetComponent<Rocket>();
		}
	}
}
