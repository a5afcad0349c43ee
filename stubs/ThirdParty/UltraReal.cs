// Stand-in for the UltraReal weapon system package: a MonoBehaviour base with OnStart/OnUpdate hooks
// and a cached transform, a launcher that fires rounds of an ammo prefab from its muzzle at its fire
// rate while its magazine lasts, and a round that flies forward until its lifetime is over.
using UnityEngine;

namespace UltraReal.Utilities
{
    public class UltraRealMonobehaviorBase : MonoBehaviour
    {
        private Transform _cachedTransform;

        /// <summary>
        /// The object's transform, looked up once.
        /// </summary>
        public Transform CachedTransform
        {
            get
            {
                if (_cachedTransform == null)
                {
                    _cachedTransform = transform;
                }

                return _cachedTransform;
            }
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnUpdate()
        {
        }

        private void Start()
        {
            OnStart();
        }

        private void Update()
        {
            OnUpdate();
        }
    }
}

namespace UltraReal.WeaponSystem
{
    using UltraReal.Utilities;

    public class UltraRealLauncherBase : UltraRealMonobehaviorBase
    {
        /// <summary>
        /// Lets a shot due at exactly the next interval through despite float rounding of game time.
        /// </summary>
        private const float TimeTolerance = 0.0001f;

        [SerializeField] protected GameObject _ammoPrefab;
        /// <summary>Where rounds leave; the launcher's own transform when not set.</summary>
        [SerializeField] protected Transform _muzzle;
        /// <summary>Rounds per second; 0 or less means no limit.</summary>
        [SerializeField] protected float _fireRate = 10f;
        /// <summary>Magazine size.</summary>
        [SerializeField] protected int _rounds = 30;

        protected int _roundsLeft;
        private float _nextFireTime = float.NegativeInfinity;

        protected override void OnStart()
        {
            base.OnStart();
            _roundsLeft = _rounds;
        }

        /// <summary>
        /// Fires one round from the muzzle when the fire interval has passed in game time and the
        /// magazine is not empty.
        /// </summary>
        public virtual void Fire()
        {
            if (_ammoPrefab == null || _roundsLeft <= 0 || Time.time + TimeTolerance < _nextFireTime)
            {
                return;
            }

            Transform muzzle = _muzzle != null ? _muzzle : CachedTransform;
            Instantiate(_ammoPrefab, muzzle.position, muzzle.rotation);
            _roundsLeft--;
            _nextFireTime = _fireRate > 0f ? Time.time + 1f / _fireRate : Time.time;
        }

        /// <summary>
        /// Refills the magazine.
        /// </summary>
        public virtual void Reload()
        {
            _roundsLeft = _rounds;
        }
    }

    public class UltraRealAmmoBase : UltraRealMonobehaviorBase
    {
        [SerializeField] protected GameObject _hitPrefab;
        /// <summary>Metres per second along the round's forward axis.</summary>
        [SerializeField] protected float _speed = 100f;
        /// <summary>Seconds of game time before the round is removed.</summary>
        [SerializeField] protected float _lifetime = 2f;

        private float _spawnTime;

        protected override void OnStart()
        {
            base.OnStart();
            _spawnTime = Time.time;
        }

        /// <summary>
        /// Moves the round forward and destroys it once its lifetime is over.
        /// </summary>
        protected override void OnUpdate()
        {
            base.OnUpdate();
            CachedTransform.position += CachedTransform.forward * (_speed * Time.deltaTime);
            if (Time.time - _spawnTime >= _lifetime)
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Places the hit prefab at the point with the given rotation, parented to nothing.
        /// </summary>
        protected virtual void SpawnHit(Collider collider, Vector3 point, Quaternion rotation)
        {
            if (_hitPrefab != null)
            {
                Instantiate(_hitPrefab, point, rotation);
            }
        }
    }
}
