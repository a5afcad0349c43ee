namespace Controllers
{
    using UnityEngine;
    using UnityStandardAssets.CrossPlatformInput;
    using System.Collections;

    /// <summary>
    /// Car of the traffic, parked or driven by its AI along the waypoints, or driven by the player
    /// with the joystick axes.
    /// </summary>
    public class CarController : Bot, IHitable
    {
        [SerializeField] private Transform exitPoint;
        [SerializeField] private GameObject fireEffect;
        [SerializeField] private float maxSpeed = 20;
        [SerializeField] private float turnSpeed = 60;
        [SerializeField] private float grip = 2;
        [SerializeField] private float aiSpeed = 10;
        [SerializeField] private float waypointReachDistance = 5;
        [SerializeField] private float wreckLifetime = 10;

        private Rigidbody rigid;
        private bool isAi;
        private Waypoint nextWaypoint;

        public bool IsPlayerControlling { get; private set; }

        public Transform ExitPointTransform
        {
            get { return exitPoint; }
        }

        protected override void Awake()
        {
            base.Awake();
            rigid = GetComponent<Rigidbody>();
        }

        /// <summary>
        /// With AI the car drives to next, then on to a random neighbour of each waypoint it
        /// reaches. Without, it brakes and stands.
        /// </summary>
        public void EnableAi(bool enable, Waypoint next = null)
        {
            isAi = enable;
            nextWaypoint = next;
        }

        public void Activate(bool activate)
        {
            IsPlayerControlling = activate;
        }

        private void FixedUpdate()
        {
            var targetVelocity = Vector3.zero;

            if (!IsDead && IsPlayerControlling)
            {
                // Steering turns in proportion to the speed, so the car turns the other way in
                // reverse and not at all while standing.
                var forwardSpeed = Vector3.Dot(rigid.velocity, transform.forward);
                transform.Rotate(Vector3.up, CrossPlatformInputManager.GetAxis("Horizontal") * turnSpeed * Time.fixedDeltaTime * forwardSpeed / maxSpeed);
                targetVelocity = transform.forward * CrossPlatformInputManager.GetAxis("Vertical") * maxSpeed;
            }
            else if (!IsDead && isAi)
            {
                var direction = Vector3.ProjectOnPlane(nextWaypoint.transform.position - transform.position, Vector3.up);

                if (direction.sqrMagnitude < waypointReachDistance * waypointReachDistance)
                {
                    nextWaypoint = nextWaypoint.GetRandomNeighbor();
                }
                else
                {
                    transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(direction), Time.fixedDeltaTime * 5);
                }

                targetVelocity = transform.forward * aiSpeed;
            }

            // The horizontal velocity eases to the target: the car speeds up, keeps to its
            // heading, and a standing car or a wreck brakes to a halt after a push. Gravity keeps
            // the vertical part.
            var velocity = Vector3.Lerp(rigid.velocity, targetVelocity, Time.fixedDeltaTime * grip);
            rigid.velocity = new Vector3(velocity.x, rigid.velocity.y, velocity.z);
        }

        public void Hit(int damage, Vector3 impulse, bool isPlayerDamager)
        {
            // Impulse is added even to a wreck, so explosions still push it.
            rigid.velocity += impulse;

            if (IsDead)
            {
                return;
            }

            health -= damage;

            if (IsDead)
            {
                StartCoroutine(DeathCoroutine());

                if (isPlayerDamager)
                {
                    Managers.GameManager.Instance.OnCarKill();
                }
            }
        }

        /// <summary>
        /// The burning wreck is removed after wreckLifetime seconds.
        /// </summary>
        private IEnumerator DeathCoroutine()
        {
            isAi = false;
            fireEffect.SetActive(true);
            Managers.AudioManager.PlaySound("Explosion", transform.position);

            // Listeners are told a frame later: the hero driving gets out then, so OutOfMapDeath
            // and WaterDeath, which kill the car, still see IsPlayerControlling and kill the hero
            // too.
            yield return null;

            InvokeDestroyedEvent();

            Destroy(gameObject, wreckLifetime);
        }
    }
}
