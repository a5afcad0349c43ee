/*
 * Base weapon that holds ammo counts and fire timing. Subclass Fire methods call the base first,
 * which enforces the fire rate and turns an empty magazine into a misfire. The subclasses then
 * spend ammo and spawn effects. Reload moves rounds from stored to loaded, either topping up or
 * refilling from stored alone.
 */
using UnityEngine;
using Managers;

namespace Weapons {
	public class Weapon : MonoBehaviour {

		[SerializeField] protected int uid;

		[SerializeField] protected GameObject muzzlePrefab;
		[SerializeField] protected GameObject bulletHitPrefab;
		[SerializeField] protected GameObject tracePrefab;

		[SerializeField] protected Transform muzzleTransform;

		[SerializeField] protected int storedAmmo;
		[SerializeField] protected string fireClipName;
		[SerializeField] protected string missfireClipName;

		protected float nextFireTime;

		[SerializeField] protected float rateOfFire = 1; // shots per second
		[SerializeField] protected int damage = 2;
		[SerializeField] protected float fireRange = 50;
		[SerializeField] protected int capacity = 10;
		[SerializeField] protected int loadedAmmo = 10;
		[SerializeField] protected float impulse = 0.2f;

		public int Uid { get { return uid; } }
		public float RateOfFire { get { return rateOfFire; } }
		public float Range { get { return fireRange; } }
		public int Damage { get { return damage; } }
		public float Impulse { get { return impulse; } }
		/// <summary>
		/// True only once Time.time is strictly past nextFireTime.
		/// </summary>
		public bool CanShoot { get { return nextFireTime < Time.time; } }
		public int LoadedAmmo { get { return loadedAmmo; } }
		public int StoredAmmo { get { return storedAmmo; } }
		public int Capacity { get { return capacity; } }
		public bool HaveStoredAmmo { get { return storedAmmo > 0; } }

		void Start() {
			OnStart();
		}

		protected virtual void OnStart() {}

		public virtual void Init(int loaded, int stored) {
			// Loaded ammo is clamped to capacity; stored ammo is taken as given.
			loadedAmmo = Mathf.Min(loaded, capacity);
			storedAmmo = stored;
		}

		public virtual void AddAmmo(int amount) {
			storedAmmo += amount;
		}

		/// <summary>
		/// With add it tops up: capacity 10, 3 loaded and 5 stored give 8 loaded and 0 stored.
		/// Without add, loaded is set from stored alone, whatever was loaded before: 25 stored
		/// gives 10 loaded and 15 stored.
		/// </summary>
		public virtual void Reload(bool add = false) {
			if (add) {
				int newAmount = capacity - loadedAmmo;
				loadedAmmo += Mathf.Min(storedAmmo, newAmount);
				storedAmmo -= Mathf.Min(storedAmmo, newAmount);
			} else {
				loadedAmmo = Mathf.Min(storedAmmo, capacity);
				storedAmmo -= loadedAmmo;
			}
		}

		protected virtual void Missfire() {
			nextFireTime = Time.time + 1 / rateOfFire;
			AudioManager.PlaySound(missfireClipName, transform.position, 1);
		}

		public virtual bool Fire(Vector3 hitPoint, bool hit, Vector3 hitNormal) {
			if (!CanShoot) {
                return false;
			}

			// The cooldown is set before the ammo check, so an empty trigger pull also waits 1 /
			// rateOfFire, which is 0.5 s at 2 shots per second.
			nextFireTime = Time.time + 1 / rateOfFire;

			if (loadedAmmo < 1) {
				Missfire();
				return false;
			}

			return true;
		}
	}
}
