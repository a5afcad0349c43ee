namespace Controllers
{
    using UnityEngine;
    using UnityEngine.AI;

    /// <summary>
    /// Enemy truck that drives to the player on the navmesh and lets its soldiers out near them.
    /// The soldiers are inactive children of the truck until Follow activates them; the truck
    /// stands while they are out, so they stay children.
    /// </summary>
    public class MilitaryTruckController : Bot, IHitable
    {
        [SerializeField] private float stopDistance = 20;
        [SerializeField] private float returnDistance = 60;
        [SerializeField] private float wreckLifetime = 10;

        private SoldierController[] soldiers;
        private Transform playerTransform;
        private NavMeshAgent nav;
        private Rigidbody rigid;
        private bool isUnloaded;
        private bool isReturning;

        protected override void Awake()
        {
            base.Awake();
            nav = GetComponent<NavMeshAgent>();
            rigid = GetComponent<Rigidbody>();
            soldiers = GetComponentsInChildren<SoldierController>(true);
        }

        private void Start()
        {
            playerTransform = GameObject.FindGameObjectWithTag("Player").transform;
        }

        private void FixedUpdate()
        {
            if (IsDead) return;

            var sqrDistance = Vector3.SqrMagnitude(playerTransform.position - transform.position);

            if (!isUnloaded)
            {
                if (sqrDistance > stopDistance * stopDistance)
                {
                    nav.SetDestination(playerTransform.position);
                    return;
                }

                // Near the player the truck stops where it is and lets its soldiers out. Only
                // removed soldiers are skipped: one never out has had no Awake yet, so its health
                // reads as dead until Follow activates it.
                nav.SetDestination(transform.position);

                foreach (var soldier in soldiers)
                {
                    if (soldier != null)
                    {
                        soldier.Follow();
                    }
                }

                isUnloaded = true;
            }
            else
            {
                // The player got away: the soldiers are called back once. Dead and removed
                // soldiers are left out.
                if (!isReturning && sqrDistance > returnDistance * returnDistance)
                {
                    foreach (var soldier in soldiers)
                    {
                        if (soldier != null && !soldier.IsDead)
                        {
                            soldier.Return(transform.position);
                        }
                    }

                    isReturning = true;
                }

                if (isReturning)
                {
                    var isAnyOutside = false;

                    foreach (var soldier in soldiers)
                    {
                        isAnyOutside |= soldier != null && !soldier.IsDead && soldier.IsOutside;
                    }

                    // The truck drives on once every living soldier is back inside.
                    isUnloaded = isAnyOutside;
                    isReturning = isAnyOutside;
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
                    Managers.GameManager.Instance.OnTruckKill();
                }
            }
        }

        /// <summary>
        /// Soldiers already out fight on without the truck, so they are taken off it before the
        /// wreck is removed with its children.
        /// </summary>
        private void Die()
        {
            InvokeDestroyedEvent();

            nav.enabled = false;
            Managers.AudioManager.PlaySound("Explosion", transform.position);

            foreach (var soldier in soldiers)
            {
                if (soldier != null && soldier.IsOutside)
                {
                    soldier.transform.SetParent(null);
                }
            }

            Destroy(gameObject, wreckLifetime);
        }
    }
}
