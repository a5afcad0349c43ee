/*
 * Runs an enemy foot soldier on a NavMesh. Follow activates it, and FixedUpdate then chases the
 * player: it turns toward the player inside stopping distance and fires a raycast from the weapon
 * when within weapon range. Return walks it to a point and deactivates it on arrival. Hit applies
 * damage and impulse and, through Activate(false), makes the Rigidbody dynamic and turns the agent
 * off while a reaction plays; OnAnimationEnd switches them back. At zero health DeathCoroutine
 * plays the death, waits for the body to settle, disables colliders and sinks it before removal.
 */
namespace Controllers
{
    using UnityEngine;
    using UnityEngine.AI;
    using System.Collections;

    public class SoldierController : Bot, IHitable
    {
		/// <summary>
		/// Compared squared in FixedUpdate: a following soldier farther from the player than this
		/// is destroyed, so the default 200 means beyond 40000 squared units.
		/// </summary>
		[SerializeField] private float destroyRange = 200;
        [SerializeField] private Weapons.Weapon weapon;
        [SerializeField] private int reward = 100;

        private float nextFireTime;

        private Transform playerTransform;
        private PlayerController playerController;
        private NavMeshAgent nav;
        private Animator animator;
        private Rigidbody rigid;
        /// <summary>
        /// True between Follow and Return; it picks the chase branch or the walk-back branch of
        /// FixedUpdate.
        /// </summary>
        private bool isFollow;

        /// <summary>
        /// Set by Follow, and cleared only when a returning soldier reaches its destination and
        /// hides itself.
        /// </summary>
        public bool IsOutside { get; protected set; }

        private void Start()
        {
            nav = GetComponent<NavMeshAgent>();
            animator = GetComponentInChildren<Animator>();
            rigid = GetComponent<Rigidbody>();

            playerTransform = GameObject.FindGameObjectWithTag("Player").transform;
            playerController = playerTransform.GetComponent<PlayerController>();

            // Stopping 10 units short of weapon range keeps the soldier inside the firing check:
            // with Range 50 it halts at 40, under the 50 used in FixedUpdate.
            nav.stoppingDistance = weapon.Range - 10;

            health = healthMax;
        }

        public void Follow()
        {
            // Follow may run on an inactive object whose Start has not run yet, so the agent might
            // not be cached.
            if (nav == null)
            {
                nav = nav = GetComponent<NavMeshAgent>();
            }

            nav.stoppingDistance = weapon.Range - 10;
            isFollow = true;
            IsOutside = true;
            // Activation comes last, after the follow state is set; Start then sets health and the
            // same stopping distance.
            gameObject.SetActive(true);
        }

        public void Return(Vector3 destination)
        {
            // A small stopping distance makes the arrival check in FixedUpdate fire close to the
            // destination.
            nav.stoppingDistance = 5;
            nav.SetDestination(destination);
            isFollow = false;
        }

        private void FixedUpdate()
        {
            // Nothing moves or fires while this soldier is dead, while the player is dead, or
            // while isAnimating is set by Hit.
            if (IsDead || playerController.IsDead || isAnimating) return;

            if (isFollow)
            {
                // The destination is renewed every physics step so the agent tracks a moving
                // player.
                nav.SetDestination(playerTransform.position);

                if (nav.remainingDistance <= nav.stoppingDistance)
                {
                    // Inside stopping distance the agent stops steering, so the body is turned on
                    // the horizontal plane toward the player, closing 5 × fixedDeltaTime of the
                    // gap per step (0.1 at 0.02 s).
                    transform.rotation =
                        Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(Vector3.ProjectOnPlane(playerTransform.position - transform.position, Vector3.up)), Time.fixedDeltaTime * 5);
                }

				// A squared distance avoids a square root; it is compared with squared range and
				// squared destroyRange.
				var vehicleSqrDistance = Vector3.SqrMagnitude(transform.position - playerTransform.position);

				if(vehicleSqrDistance < weapon.Range * weapon.Range) {
					if(weapon.CanShoot) {
						// The ray starts 1 unit above the pivot along the soldier's facing, so it
						// only hits what the soldier is turned toward.
						var ray = new Ray(transform.position + Vector3.up * 1, transform.forward);
						Debug.DrawLine(ray.origin, ray.GetPoint(weapon.Range), Color.green, 0.5f);

						RaycastHit hit;

						// The inverted mask skips the listed trigger layers; only hits on
						// colliders with an attached Rigidbody fire the weapon.
						if (Physics.Raycast(ray, out hit, weapon.Range, ~LayerMask.GetMask("Triggers", "TrafficTriggers", "PlayerCarTrigger", "Ignore Raycast")) && hit.collider.attachedRigidbody != null)
						{
							weapon.Fire(hit.point, true, hit.normal);

							IHitable hitable = hit.collider.attachedRigidbody.GetComponent<IHitable>();

							if (hitable != null)
							{
								// Damage is dealt with zero impulse and flagged as not from the
								// player, so the Hit methods here give no reward for it.
								hitable.Hit(weapon.Damage, Vector3.zero, false);
							}
						}
					}

					animator.SetBool("Attacking", true);
				}
				else 
				{
					animator.SetBool("Attacking", false);

					// Out of firing range and beyond destroyRange, the soldier removes itself,
					// stops updating and notifies destroyed listeners.
					if (vehicleSqrDistance > destroyRange*destroyRange) {
						Destroy (gameObject);
						enabled = false;
						InvokeDestroyedEvent ();
					}
				}
            }
            else
            {
				animator.SetBool("Attacking", false);

                // A returning soldier hides itself once it reaches the destination given to
                // Return.
                if (nav.remainingDistance <= nav.stoppingDistance)
                {
                    IsOutside = false;
                    gameObject.SetActive(false);
                }
            }
        }

        private void Update()
        {
            // Feeds the locomotion blend from the agent's actual speed every frame.
            animator.SetFloat("Speed", nav.velocity.magnitude);
        }

        public void Hit(int damage, Vector3 impulse, bool isPlayerDamager)
        {
            // Impulse is added before the dead check, so a dead body is still pushed.
            rigid.velocity += impulse;

            if (IsDead)
            {
                return;
            }

            health -= damage;

			// Makes the Rigidbody dynamic and turns the agent off so the impulse can move the
			// body; OnAnimationEnd restores both.
			Activate (false);

            isAnimating = true;

            if (IsDead)
            {
                StartCoroutine(DeathCoroutine());

                if (isPlayerDamager)
                {
                    Managers.GameManager.Instance.OnSoldierKill();
                    Managers.GameManager.Instance.AddMoney(reward);
                }
            }
            else if (impulse.sqrMagnitude > 1)
            {
                // A survivor pushed with squared impulse over 1 plays the knock-back and a random
                // ScreamMale1 to ScreamMale3 clip, since the integer upper bound 4 is exclusive.
                animator.SetTrigger("DeathBack");
                Managers.AudioManager.PlaySound("ScreamMale" + Random.Range(1, 4), gameObject, 0, 1, 5, 50);
            }
            else
            {
                // Hits without real impulse, such as weapon fire, play only the hit reaction.
                animator.SetTrigger("Hit");
            }
        }

        private void Activate(bool activate)
        {
            // Kinematic while navigating so physics and the agent do not both move the body;
            // dynamic with the agent off while knocked about.
            rigid.isKinematic = activate;
            nav.enabled = activate;
        }

        public override void OnAnimationEnd()
        {
            base.OnAnimationEnd();

            Activate(true);
        }

        private IEnumerator DeathCoroutine()
        {
            // Listeners learn of the death at once, before the animation, so trackers can drop the
            // soldier immediately.
            InvokeDestroyedEvent();

            Activate(false);
            animator.SetBool("IsDead", true);

            Managers.AudioManager.PlaySound("ScreamMale" + Random.Range(1, 4), gameObject, 0, 1, 5, 50);

            if (rigid.velocity.sqrMagnitude > 1)
            {
                // Turning away from the motion leaves velocity pointing behind the soldier, so the
                // check below picks DeathBack; DeathForward is reached only by slower bodies
                // already moving forward.
                transform.rotation = Quaternion.LookRotation(-rigid.velocity, Vector3.up);
            }

            if (Vector3.Dot(rigid.velocity, transform.forward) > 0)
            {
                animator.SetTrigger("DeathForward");
            }
            else
            {
                animator.SetTrigger("DeathBack");
            }

            yield return new WaitForSeconds(1);

            // After one second, waits for squared speed to fall to 0.5 or below, checking each
            // second, but gives up 5 s later.
            float maxDelayTime = Time.time + 5;

            while (rigid.velocity.sqrMagnitude > 0.5f && maxDelayTime > Time.time)
            {
                yield return new WaitForSeconds(1.0f);
            }

            // Freezing the body and disabling its colliders stops further hits and raycasts and
            // lets it sink through the ground.
            rigid.isKinematic = true;

            foreach (var item in GetComponentsInChildren<Collider>())
            {
                item.enabled = false;
            }

            yield return new WaitForSeconds(4);

            // Removal is scheduled 3 s ahead; the loop below lowers the body 0.3 units per second
            // until then, about 0.9 units in all.
            Destroy(gameObject, 3);

            while (true)
            {
                yield return new WaitForEndOfFrame();
                transform.position += Vector3.down * Time.deltaTime * 0.3f;
            }
        }
    }
}
