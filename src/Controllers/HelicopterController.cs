namespace Controllers
{
    using UnityEngine;

    /// <summary>
    /// Enemy helicopter that rises to its flying height, keeps near the player facing them, and
    /// shoots at them when in weapon range. Its rigidbody is kinematic until it dies and falls.
    /// </summary>
    public class HelicopterController : Bot, IHitable
    {
        [SerializeField] private Weapons.Weapon weapon;
        [SerializeField] private float flyHeight = 15;
        [SerializeField] private float keepDistance = 20;
        [SerializeField] private float speed = 10;
        [SerializeField] private float wreckLifetime = 10;

        private float flyY;
        private Transform playerTransform;
        private PlayerController playerController;
        private Rigidbody rigid;

        protected override void Awake()
        {
            base.Awake();
            rigid = GetComponent<Rigidbody>();
        }

        private void Start()
        {
            playerTransform = GameObject.FindGameObjectWithTag("Player").transform;
            playerController = playerTransform.GetComponent<PlayerController>();

            flyY = transform.position.y + flyHeight;
        }

        private void FixedUpdate()
        {
            if (IsDead || playerController.IsDead) return;

            // Holds a point keepDistance from the player on its own side, at flying height,
            // turned toward the player on the horizontal plane.
            var toPlayer = Vector3.ProjectOnPlane(playerTransform.position - transform.position, Vector3.up);
            var holdPoint = playerTransform.position - toPlayer.normalized * keepDistance;
            holdPoint.y = flyY;

            transform.position = Vector3.MoveTowards(transform.position, holdPoint, speed * Time.fixedDeltaTime);
            transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(toPlayer), Time.fixedDeltaTime * 5);

            if (Vector3.SqrMagnitude(transform.position - playerTransform.position) < weapon.Range * weapon.Range && weapon.CanShoot)
            {
                // Aims from the helicopter at the middle of the player's body.
                var ray = new Ray(transform.position, playerTransform.position + Vector3.up - transform.position);
                RaycastHit hit;

                // Same mask as SoldierController; shots pass isPlayerDamager false, so its kills give
                // no reward.
                if (Physics.Raycast(ray, out hit, weapon.Range, ~LayerMask.GetMask("Triggers", "TrafficTriggers", "PlayerCarTrigger", "Ignore Raycast")) && hit.collider.attachedRigidbody != null)
                {
                    weapon.Fire(hit.point, true, hit.normal);

                    IHitable hitable = hit.collider.attachedRigidbody.GetComponent<IHitable>();

                    if (hitable != null)
                    {
                        hitable.Hit(weapon.Damage, Vector3.zero, false);
                    }
                }
            }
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
                Die();

                if (isPlayerDamager)
                {
                    Managers.GameManager.Instance.OnHelicopterKill();
                }
            }
        }

        /// <summary>
        /// Physics takes over and the helicopter falls; the wreck is removed after wreckLifetime
        /// seconds.
        /// </summary>
        private void Die()
        {
            InvokeDestroyedEvent();

            rigid.isKinematic = false;
            rigid.useGravity = true;
            Managers.AudioManager.PlaySound("Explosion", transform.position);

            Destroy(gameObject, wreckLifetime);
        }
    }
}
