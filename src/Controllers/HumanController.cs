namespace Controllers
{
    using UnityEngine;
    using UnityEngine.AI;
    using System.Collections;

    /// <summary>
    /// Pedestrian that walks on the navmesh from one human waypoint to the next, and plays hit and
    /// death animations.
    /// </summary>
    public class HumanController : Bot, IHitable
    {
        [SerializeField] private float waypointReachDistance = 1.5f;
        [SerializeField] private float bodyLifetime = 5;

        private Transform waypoint;
        private NavMeshAgent nav;
        private Animator animator;
        private Rigidbody rigid;

        /// <summary>
        /// Components are fetched here because TrafficManager.SpawnDeadHuman hits a human right
        /// after Instantiate, before Start.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            nav = GetComponent<NavMeshAgent>();
            animator = GetComponentInChildren<Animator>();
            rigid = GetComponent<Rigidbody>();
        }

        private void FixedUpdate()
        {
            // No walking while a hit or death animation runs; OnAnimationEnd clears isAnimating.
            if (IsDead || isAnimating) return;

            if (waypoint == null || Vector3.ProjectOnPlane(waypoint.position - transform.position, Vector3.up).sqrMagnitude < waypointReachDistance * waypointReachDistance)
            {
                waypoint = Managers.TrafficManager.Instance.GetNextHumanWaypoint(transform.position, transform.forward);

                // No waypoint ahead: the human turns round and asks again at the next step.
                if (waypoint == null)
                {
                    transform.Rotate(Vector3.up, 180);
                    return;
                }
            }

            // Set every step, because a hit turns the agent off and so clears its destination.
            nav.SetDestination(waypoint.position);
        }

        private void Update()
        {
            animator.SetFloat("Speed", nav.velocity.magnitude);
        }

        public void Hit(int damage, Vector3 impulse, bool isPlayerDamager)
        {
            // Impulse is added even to a dead body, so explosions still push corpses.
            rigid.velocity += impulse;

            if (IsDead)
            {
                return;
            }

            health -= damage;

            // Navigation is turned off and physics takes over while the hit reaction plays;
            // OnAnimationEnd turns it back on.
            Activate(false);

            isAnimating = true;

            if (IsDead)
            {
                StartCoroutine(DeathCoroutine());

                if (isPlayerDamager)
                {
                    Managers.GameManager.Instance.OnHumanKill();
                }
            }
            else if (impulse.sqrMagnitude > 1)
            {
                animator.SetTrigger("DeathBack");
                Managers.AudioManager.PlaySound("ScreamMale" + Random.Range(1, 4), gameObject, 0, 1, 5, 50);
            }
            else
            {
                animator.SetTrigger("Hit");
            }
        }

        private void Activate(bool activate)
        {
            rigid.isKinematic = activate;
            nav.enabled = activate;
        }

        public override void OnAnimationEnd()
        {
            base.OnAnimationEnd();

            // A body stays under physics.
            if (!IsDead)
            {
                Activate(true);
            }
        }

        private IEnumerator DeathCoroutine()
        {
            // Destroyed listeners are told at once so the body stops being a target.
            InvokeDestroyedEvent();

            animator.SetBool("IsDead", true);
            animator.SetTrigger("DeathBack");

            Managers.AudioManager.PlaySound("ScreamMale" + Random.Range(1, 4), gameObject, 0, 1, 5, 50);

            // The body falls and slides for a moment, then lies still until it is removed.
            yield return new WaitForSeconds(2);

            rigid.isKinematic = true;

            Destroy(gameObject, bodyLifetime);
        }
    }
}
