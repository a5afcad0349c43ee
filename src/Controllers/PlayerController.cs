/*
 * Drives the hero the player controls. Each frame it reads touch and virtual-axis input and passes
 * it through a four-state machine for walking, jetpack flight, wall climbing and driving, which
 * applies the result to the hero's Rigidbody, animator, cameras and UI. Buttons and animation
 * events share a few flags (isAnimating, isGrounded, jump) and the carInTarget reference, so
 * actions such as attacking or throwing the rope start an animation and only finish when that
 * animation calls back. The rope is run by chained coroutines: the head flies out, then either
 * drags a vehicle, pulls the hero to a wall, or reels back. Health regenerates after a quiet
 * period, and jetpack fuel, spare tanks and per-weapon ammo are loaded from and saved to
 * PlayerPrefs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Gamelogic.Extensions;
using Managers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityStandardAssets.CrossPlatformInput;
using Weapons;
using Random = UnityEngine.Random;

namespace Controllers
{
    /// <summary>
    /// Takes damage through IHitable.Hit; once health is at or below zero, Update and FixedUpdate
    /// stop driving the state machine and a lose sequence starts.
    /// </summary>
    public class PlayerController : MonoBehaviour, IHitable
    {
        public enum State
        {
            Walking,
            Flying,
            Climbing,
            Driving
        }

        [Header("Настройки камеры")]
        [SerializeField] private Transform cameraTransform;
        [SerializeField] private Transform wallCameraTransform;
        [SerializeField] private DeathCameraController deathCamera;
        [SerializeField] private RCCCarCamera rccCamera;

        [SerializeField] private float xSensitivity = 0.7f;

        [SerializeField] private float ySensitivity = 0.7f;

        [SerializeField] private float maxSpeed;
        [SerializeField] private float jetpackSpeed = 15f;

        [SerializeField] private float minX;
        [SerializeField] private float maxX;

        [Header("Управление")]
        [SerializeField] private Joystick joystick;

        [SerializeField] private GameObject ropeHeroObject;

        [Header("Джетпак")]
        [SerializeField] private GameObject jetpackGameObject;
        [SerializeField] private LayerMask jetpackLayerMask;
        [SerializeField] private float landAltitude = 5f;

        [SerializeField] private float jetpackCapacity = 20f;

        /// <summary>
        /// Seconds of flight left in the current tank; FlyingStateFixedUpdate drains it by the
        /// fixed time step and refills it to jetpackCapacity from a spare tank.
        /// </summary>
        private float jetpackFuel;

        /// <summary>
        /// Spare full tanks, each worth jetpackCapacity seconds of flight once the current tank
        /// runs dry.
        /// </summary>
        private int jetpackTanks;

        [Header("Герой")]
        [SerializeField] private float jumpForce = 5;
        [SerializeField] private float groundCheckDelay = 0.2f;

        /// <summary>
        /// Until this time GroundedCheck keeps the previous isGrounded instead of casting again.
        /// </summary>
        private float nextGroundCheck;
        [SerializeField] private float kickImpulse = 1000f;
        [SerializeField] private int kickDamage = 25;
        [SerializeField] private int healthMax = 100;
        [SerializeField] private float regenHpDelay = 15f;
        [SerializeField] private float fullHpRegenTime = 10f;

        [SerializeField] private float groundCheckDistance = 2;

        private int health;

        /// <summary>
        /// Time of the last hit; the regeneration delay and its on-screen countdown are measured
        /// from here.
        /// </summary>
        private float lastDamageTime;

        /// <summary>
        /// Earliest time for the next regeneration tick, moved one second ahead after each tick.
        /// </summary>
        private float nextRegenTime;
        [Header("Веревка")]
        [SerializeField] private Transform ropeHandTransform;
        [SerializeField] private LayerMask ropeLayerMask;
        [SerializeField] private float ropeSpeed = 30f;

        [SerializeField] private float ropeLength = 75f;

        [SerializeField] private int ropeDamage = 25;

        [SerializeField] private float ropeMissedCooldown = 2f;

        [SerializeField] private float ropeHitCooldown = 6f;

        [SerializeField] private bool isCaptureCarWithRope;

        [SerializeField] private GameObject ropeHitEffectPrefab;

        /// <summary>
        /// Temporary rope-head object created by RopeCoroutine and destroyed when the rope is
        /// reeled back or the hero reaches the wall.
        /// </summary>
        private Transform ropeHead;
        [Header("Оружие")]
        [SerializeField] private CrosshairTrigger crosshairTrigger;
        [SerializeField] private Weapon[] weapons;

        /// <summary>
        /// Index into weapons, with -1 meaning bare hands (kick); the same index is passed to
        /// ShopManager as an item index for ownership and icons.
        /// </summary>
        private int currentWeapon;
        [SerializeField] private LayerMask shootLayerMask;

        [SerializeField] private float kickRadius = 1;

        [SerializeField] private Sprite kickIcon;

        [SerializeField] private CapsuleCollider capsuleCollider;

        private float speed;
        private float sideSpeed;
        private float mouseX;
        private float mouseY;
        private float horizAxis;
        private float vertAxis;
        private bool jump;

        private bool mouseDownL;
        private bool mouseDownR;
        private bool isGrounded;

        /// <summary>
        /// Seconds airborne while walking, reset on ground contact and sent to the animator as
        /// FallTime.
        /// </summary>
        private float fallTime;

        /// <summary>
        /// Set when an action animation starts and cleared by the OnAnimationEnd animation event;
        /// while it is set, most buttons and walking movement are ignored.
        /// </summary>
        private bool isAnimating;

        /// <summary>
        /// The car in trigger range while walking, and the car being driven while in Driving.
        /// </summary>
        private CarController carInTarget;
        private Collider wallInTarget;
        private StateMachine<State> state;

        private Rigidbody rigid;
        private Animator animator;

        /// <summary>
        /// Together with flyRaycastDelay, holds off the landing raycasts for the first second of a
        /// flight, so taking off from the ground does not land the hero at once.
        /// </summary>
        private float flyStartTime;
        private const float flyRaycastDelay = 1f;

        /// <summary>
        /// True while RoofJumpCoroutine carries the hero over a ledge; it keeps
        /// ClimbingStateFixedUpdate from raycasting and starting a second coroutine in the
        /// meantime.
        /// </summary>
        private bool isRoofJumping;

        public bool IsFlying
        {
            get { return state.CurrentState == State.Flying; }
        }

        public float JetpackCapacity
        {
            get { return jetpackCapacity; }
        }

        public float JetpackFuel
        {
            get { return jetpackFuel; }
        }

        public int JetpackTanks
        {
            get { return jetpackTanks; }
        }

        public int Health
        {
            get { return health; }
        }

        public int HealthMax
        {
            get { return healthMax; }
        }

        public int CurrentWeaponIdx
        {
            get { return currentWeapon; }
        }

        public int WeaponsCount
        {
            get { return weapons.Length; }
        }

        /// <summary>
        /// Total ammo for a weapon slot, loaded plus stored.
        /// </summary>
        public int WeaponAmmo(int index)
        {
            return weapons[index].LoadedAmmo + weapons[index].StoredAmmo;
        }


        /// <summary>
        /// Runs on every switch back to walking, including the first one from Start. Coming out
        /// of the car, the walk camera rig takes the car camera's last pose so the view carries on
        /// from where the driving camera left off; otherwise the rig stays with the hero.
        /// </summary>
        private void WalkingStateBegin()
        {
            // Must be read before the next line turns the car camera off; it is true when
            // DrivingStateBegin left the car camera running with a car assigned.
            var fromCar = rccCamera.gameObject.activeSelf && rccCamera.playerCar != null;
            rccCamera.gameObject.SetActive(false);
            rccCamera.tag = "Untagged";
            wallCameraTransform.gameObject.SetActive(false);
            wallCameraTransform.tag = "Untagged";
            cameraTransform.parent.gameObject.SetActive(true);
            if (fromCar)
            {
                cameraTransform.parent.position =
                    rccCamera.transform.position;
                cameraTransform.parent.rotation = rccCamera.transform.rotation;
            }
            cameraTransform.tag = "MainCamera";
            jetpackGameObject.SetActive(false);
            animator.SetBool("Flying", false);
            animator.SetBool("Grounded", false);
            animator.SetBool("Climbing", false);
            ropeHeroObject.SetActive(true);
            rigid.isKinematic = false;
            rigid.useGravity = true;
            isGrounded = false;
            isAnimating = false;
            transform.eulerAngles = new Vector3(0, transform.eulerAngles.y, 0);
            // The jetpack button is shown only to owners of shop item 7 and is enabled only while
            // fuel or a spare tank remains.
            UiManager.Instance.ShowJetpackButton(ShopManager.Instance.IsItemOwned(7));
            UiManager.Instance.JetpackButton(jetpackFuel > 0 || jetpackTanks > 0);
            cameraTransform.localRotation = Quaternion.identity;
            UiManager.Instance.UpdateGui();
            UpdateWeaponUi();
            capsuleCollider.enabled = true;
        }

        /// <summary>
        /// Turns the hero and tilts the camera from touch deltas, and eases the speed values toward
        /// the stick input; it does nothing while an action animation plays.
        /// </summary>
        private void WalkingStateUpdate()
        {
            if (isAnimating)
            {
                return;
            }

            if (isGrounded)
            {
                // A 2-pixel touch delta with xSensitivity 0.7 gives mouseX 1.4, and at 0.016 s per
                // frame the hero turns 1.4 × 0.016 × 100 ≈ 2.2 degrees.
                transform.Rotate(Vector3.up, mouseX * Time.deltaTime * 100);
                cameraTransform.Rotate(Vector3.right, mouseY * Time.deltaTime * -100);
                // ClampAngle keeps the pitch between minX and maxX. It works on angles wrapped
                // into 0–360, so a limit of -30 acts as 330.
                cameraTransform.rotation = Quaternion.Euler(
                    ClampAngle(cameraTransform.rotation.eulerAngles.x, minX, maxX),
                    cameraTransform.rotation.eulerAngles.y,
                    cameraTransform.rotation.eulerAngles.z);
                // Backward input targets half of maxSpeed and forward input the full value; the
                // Lerp factor of 2 per second smooths the change.
                speed = Mathf.Lerp(speed,
                    (vertAxis > 0) ? (maxSpeed * vertAxis) : (vertAxis < 0) ? (maxSpeed / 2 * vertAxis) : 0,
                    Time.deltaTime * 2);
                sideSpeed = Mathf.Lerp(sideSpeed, maxSpeed / 2 * horizAxis,
                    Time.deltaTime * 2);
                // The halved backward input is the value WalkingStateFixedUpdate uses until Update
                // reads the stick again, so walking backward runs at half speed: input -1 with
                // maxSpeed 6 gives 3 units per second backward.
                if (vertAxis < 0)
                {
                    vertAxis *= 0.5f;
                }
            }
            else
            {
                speed = 0;
                sideSpeed = 0;
            }
        }

        /// <summary>
        /// Clamps an angle to the arc running from min up to max, with all three values first
        /// wrapped into 0–360. Each limit test flips its comparison once for every operand above
        /// 180, which it reduces by 180 before comparing. With min -30 (330) and max 60: 300
        /// becomes 330, 90 becomes 60, and 350 or 30 are returned unchanged.
        /// </summary>
        private float ClampAngle(float angle, float min, float max)
        {
            angle = Mathf.Repeat(angle, 360);
            min = Mathf.Repeat(min, 360);
            max = Mathf.Repeat(max, 360);
            var inverse = false;
            var tmin = min;
            var tangle = angle;

            if (min > 180)
            {
                inverse = !inverse;
                tmin -= 180;
            }

            if (angle > 180)
            {
                inverse = !inverse;
                tangle -= 180;
            }

            var result = !inverse ? tangle > tmin : tangle < tmin;
            if (!result)
                angle = min;
            inverse = false;
            tangle = angle;
            var tmax = max;
            if (angle > 180)
            {
                inverse = !inverse;
                tangle -= 180;
            }

            if (max > 180)
            {
                inverse = !inverse;
                tmax -= 180;
            }

            result = !inverse ? tangle < tmax : tangle > tmax;
            if (!result)
                angle = max;
            return angle;
        }

        /// <summary>
        /// Physics step for walking. The crosshair is refreshed even during animations; otherwise,
        /// once the grounded state is known, the step either launches a jump or sets the velocity
        /// directly from the stick.
        /// </summary>
        private void WalkingStateFixedUpdate()
        {
            UpdateCrosshair();

            if (isAnimating)
            {
                return;
            }

            // GroundedCheck casts at most once per groundCheckDelay, so isGrounded can lag by up
            // to that long.
            GroundedCheck();

            if (isGrounded)
            {
                if (jump)
                {
                    jump = false;
                    // The throttled check may go on reporting ground for up to groundCheckDelay,
                    // so isGrounded is cleared here. Without that, the next step would take the
                    // grounded branch and overwrite the upward velocity.
                    isGrounded = false;
                    rigid.velocity = new Vector3(rigid.velocity.x, jumpForce, rigid.velocity.z);
                }
                else
                {
                    // The grounded velocity is replaced each step rather than added to, so the
                    // hero stops as soon as the stick is released; sideways movement runs at half
                    // of maxSpeed.
                    rigid.velocity = transform.forward * vertAxis * maxSpeed +
                                     transform.right * horizAxis * maxSpeed * 0.5f;
                    animator.SetFloat("Speed", vertAxis);
                    animator.SetFloat("SideSpeed", horizAxis);
                    animator.SetBool("Grounded", true);
                    fallTime = 0;
                }
            }
            else
            {
                // fallTime counts only while airborne and is reset by the grounded branch, giving
                // the animator the length of the current fall.
                fallTime += Time.fixedDeltaTime;

                animator.SetBool("Grounded", false);
            }

            animator.SetFloat("FallTime", fallTime);
        }

        /// <summary>
        /// Gravity is turned off because FlyingStateFixedUpdate sets the full velocity itself each
        /// step; flyStartTime starts the landing-check delay.
        /// </summary>
        private void FlyingStateBegin()
        {
            jetpackGameObject.SetActive(true);
            animator.SetBool("Flying", true);
            animator.SetTrigger("Fly");
            rigid.useGravity = false;
            flyStartTime = Time.time;
            UiManager.Instance.UpdateGui();
        }

        private void FlyingStateUpdate()
        {
            if (isAnimating)
            {
                return;
            }

            // The horizontal stick steers in flight, turning 50 degrees per second about world up
            // and banking the body up to 40 degrees into the turn; camera pitch is held within ±10
            // degrees.
            transform.Rotate(Vector3.up, horizAxis * Time.deltaTime * 50, Space.World);
            cameraTransform.Rotate(Vector3.right, mouseY * Time.deltaTime * -10);
            transform.rotation = Quaternion.Euler(transform.rotation.eulerAngles.x, transform.rotation.eulerAngles.y,
                horizAxis * -40);
            cameraTransform.rotation = Quaternion.Euler(ClampAngle(cameraTransform.rotation.eulerAngles.x, -10, 10),
                cameraTransform.rotation.eulerAngles.y,
                cameraTransform.rotation.eulerAngles.z);
        }

        private void FlyingStateFixedUpdate()
        {
            // Forward speed is a constant jetpackSpeed; the vertical stick adds a climb or dive at
            // half that speed along the hero's up axis.
            rigid.velocity = transform.forward * jetpackSpeed + transform.up * vertAxis * 0.5f * jetpackSpeed;
            // Altitude is capped at 100 by moving the transform back down.
            if (transform.position.y > 100)
            {
                transform.position = new Vector3(transform.position.x, 100, transform.position.z);
            }

            // Fuel is counted in seconds, so with jetpackCapacity 20 one tank lasts 20 seconds.
            // When it runs out a spare tank refills it, and with no tanks left the hero drops back
            // to Walking.
            jetpackFuel -= Time.fixedDeltaTime;
            if (jetpackFuel <= 0)
            {
                if (jetpackTanks <= 0)
                {
                    state.CurrentState = State.Walking;
                    return;
                }

                jetpackTanks--;
                jetpackFuel = jetpackCapacity;
            }

            if (flyStartTime + flyRaycastDelay < Time.time)
            {
                RaycastHit hit;
                // The hero lands when something on jetpackLayerMask lies within 2 units ahead or
                // within landAltitude below; colliders on the hero's own Player-tagged body are
                // skipped.
                if (Physics.Raycast(transform.position, transform.forward, out hit, 2, jetpackLayerMask)
                    || Physics.Raycast(transform.position, -transform.up, out hit, landAltitude, jetpackLayerMask))
                {
                    if (hit.collider.attachedRigidbody == null || !hit.collider.attachedRigidbody.CompareTag("Player"))
                    {
                        state.CurrentState = State.Walking;
                    }
                }
            }
        }

        /// <summary>
        /// Hands the view to the car camera, makes the hero kinematic, deactivates ropeHeroObject
        /// and takes the car away from its AI. An occupied traffic car first gets a dead human
        /// spawned just below its exit point and is marked parked. The hero is disarmed with
        /// ChangeWeapon(-1).
        /// </summary>
        private void DrivingStateBegin()
        {
            UiManager.Instance.UpdateGui();
            UiManager.Instance.UseCarButton(false);
            cameraTransform.parent.gameObject.SetActive(false);
            cameraTransform.tag = "Untagged";
            rccCamera.tag = "MainCamera";
            rccCamera.playerCar = carInTarget.transform;
            // The car camera takes the walk rig's pose before it is enabled, so switching views
            // does not jump.
            rccCamera.transform.position = cameraTransform.parent.position;
            rccCamera.transform.rotation = cameraTransform.parent.rotation;
            rccCamera.gameObject.SetActive(true);
            rigid.isKinematic = true;
            ropeHeroObject.SetActive(false);
            carInTarget.EnableAi(false);
            carInTarget.Activate(true);
            if (TrafficManager.Instance.IsHumanInCar(carInTarget))
            {
                TrafficManager.Instance.SpawnDeadHuman(carInTarget.ExitPointTransform.position + Vector3.down,
                    carInTarget.ExitPointTransform.rotation);
                TrafficManager.Instance.MakeCarParked(carInTarget);
            }

            crosshairTrigger.ResetTarget();
            ChangeWeapon(-1);
        }

        private void DrivingStateUpdate()
        {
            if (carInTarget == null)
            {
                // If the car reference is gone, Debug.Break pauses play in the editor and the hero
                // is switched back to Walking.
                Debug.Break();
                state.CurrentState = State.Walking;
                return;
            }

            // Keeps the kinematic hero one unit above the car's origin, turned with the car.
            transform.position = carInTarget.transform.position + Vector3.up;
            transform.rotation = carInTarget.transform.rotation;
        }

        /// <summary>
        /// Switches to the wall camera, makes the hero kinematic, then needs a Wall-layer surface
        /// within 5 units ahead. If one is found, the hero is placed half a unit off it; if not,
        /// the state returns to Walking from inside this begin handler.
        /// </summary>
        private void ClimbingStateBegin()
        {
            UiManager.Instance.UpdateGui();
            wallCameraTransform.gameObject.SetActive(true);
            wallCameraTransform.tag = "MainCamera";
            rccCamera.gameObject.SetActive(false);
            cameraTransform.parent.gameObject.SetActive(false);
            cameraTransform.tag = "Untagged";
            rigid.isKinematic = true;
            RaycastHit hit;
            if (!Physics.Raycast(transform.position, transform.forward, out hit, 5, LayerMask.GetMask("Wall")))
            {
                animator.SetBool("Climbing", false);
                state.CurrentState = State.Walking;
            }
            else
            {
                transform.position = hit.point + hit.normal * 0.5f;
                // A Lerp with fixedDeltaTime × 2 turns the hero only a small fraction toward the
                // wall here; ClimbingStateFixedUpdate snaps the facing fully on its first pass.
                transform.rotation =
                    Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(-hit.normal), Time.fixedDeltaTime * 2);
                animator.SetTrigger("Climb");
                animator.SetBool("Climbing", true);
            }
        }

        private void ClimbingStateUpdate()
        {
        }

        private void ClimbingStateFixedUpdate()
        {
            // Each physics step casts two forward rays against the Wall layer, one at the hero's
            // position into topHit and one 0.6 higher into bottomHit, plus two 0.5-unit side rays.
            if (isRoofJumping)
            {
                return;
            }

            RaycastHit hit;
            bool topHit = false;
            bool bottomHit = false;
            bool leftHit = false;
            bool rightHit = false;
            GroundedCheck();
            if (!isGrounded)
            {
                topHit = Physics.Raycast(transform.position, transform.forward, out hit, 2, LayerMask.GetMask("Wall"));
                bottomHit = Physics.Raycast(transform.position + Vector3.up * 0.6f, transform.forward, 2,
                    LayerMask.GetMask("Wall"));
                leftHit = Physics.Raycast(transform.position, -transform.right, 0.5f, LayerMask.GetMask("Wall"));
                rightHit = Physics.Raycast(transform.position, transform.right, 0.5f, LayerMask.GetMask("Wall"));
                // Both forward rays hitting means the wall goes on above. The hero is held 0.4
                // units off it, faced into it and moved 3 units per second vertically and 1.5
                // sideways; sideways input is dropped when the side ray on that side touches wall.
                if (topHit && bottomHit)
                {
                    transform.position = hit.point + hit.normal * 0.4f;
                    transform.rotation = Quaternion.LookRotation(-hit.normal);
                    var tempHoriz = 0f;
                    if ((horizAxis > 0 && !rightHit) || (horizAxis < 0 && !leftHit)) tempHoriz = horizAxis;
                    rigid.MovePosition(rigid.position + 3 * transform.up * vertAxis * Time.fixedDeltaTime +
                                       1.5f * transform.right * tempHoriz * Time.fixedDeltaTime);
                    animator.SetFloat("Speed", vertAxis);
                    animator.SetFloat("SideSpeed", tempHoriz);
                }
                else if (topHit && !bottomHit)
                {
                    // Only the lower ray hitting means the hero has reached the top edge, so
                    // RoofJumpCoroutine lifts it over.
                    animator.SetBool("Climbing", false);
                    StartCoroutine(RoofJumpCoroutine());
                }
                else
                {
                    // Any other ray combination means there is no wall at the hero's height, so
                    // the climb ends.
                    animator.SetBool("Climbing", false);
                    state.CurrentState = State.Walking;
                }
            }
            else
            {
                // Reaching ground below also ends the climb.
                animator.SetBool("Climbing", false);
                state.CurrentState = State.Walking;
                Debug.Log("Grounded");
            }
        }

        /// <summary>
        /// Climbs over a ledge in two half-second phases at 5 units per second: first straight up,
        /// then forward, about 2.5 units each. Steps are timed with WaitForFixedUpdate, and the
        /// hero ends in Walking with physics back on.
        /// </summary>
        private IEnumerator RoofJumpCoroutine()
        {
            isRoofJumping = true;
            rigid.isKinematic = true;
            float startTime = Time.time;
            while (startTime + 0.5f > Time.time)
            {
                rigid.MovePosition(rigid.position + Vector3.up * Time.fixedDeltaTime * 5);
                yield return new WaitForFixedUpdate();
            }

            startTime = Time.time;
            while (startTime + 0.5f > Time.time)
            {
                rigid.MovePosition(rigid.position + transform.forward * Time.fixedDeltaTime * 5);
                yield return new WaitForFixedUpdate();
            }

            isRoofJumping = false;
            rigid.isKinematic = false;
            isAnimating = false;
            state.CurrentState = State.Walking;
        }

        /// <summary>
        /// Hit subtracts the full damage, so health can fall below zero; the check is therefore at
        /// or below zero.
        /// </summary>
        public bool IsDead
        {
            get { return health <= 0; }
        }

        /// <summary>
        /// The state machine is built in Awake so it exists before Start selects Walking.
        /// </summary>
        private void Awake()
        {
            animator = GetComponentInChildren<Animator>();
            rigid = GetComponentInChildren<Rigidbody>();
            state = new StateMachine<State>();
            state.AddState(State.Walking, WalkingStateBegin, WalkingStateUpdate, WalkingStateFixedUpdate);
            state.AddState(State.Flying, FlyingStateBegin, FlyingStateUpdate, FlyingStateFixedUpdate);
            state.AddState(State.Climbing, ClimbingStateBegin, ClimbingStateUpdate, ClimbingStateFixedUpdate);
            state.AddState(State.Driving, DrivingStateBegin, DrivingStateUpdate);
        }

        /// <summary>
        /// Disarms first so the weapon objects and the animator's ArmedState agree. It then
        /// restores saved fuel for jetpack owners and saved ammo for each owned weapon, whose index
        /// matches its shop item. Walking is entered last so that its begin handler sees the loaded
        /// fuel when it sets up the jetpack button.
        /// </summary>
        private void Start()
        {
            ChangeWeapon(-1);
            health = healthMax;
            if (ShopManager.Instance.IsItemOwned(7))
            {
                // Fuel is stored as whole seconds, so any fraction of a second is lost between
                // sessions.
                jetpackFuel = PlayerPrefs.GetInt("FuelLoaded");
                jetpackTanks = PlayerPrefs.GetInt("FuelTanks");
            }

            for (var i = 0; i < weapons.Length; i++)
            {
                if (ShopManager.Instance.IsItemOwned(i))
                {
                    weapons[i].Init(PlayerPrefs.GetInt("AmmoLoaded" + i, 0), PlayerPrefs.GetInt("AmmoStored" + i, 0));
                }
            }

            state.CurrentState = State.Walking;
        }

        /// <summary>
        /// Input is read every frame, even after death. Look deltas come from the first touch that
        /// is neither over a UI element nor the joystick's own drag touch.
        /// </summary>
        private void Update()
        {
            horizAxis = CrossPlatformInputManager.GetAxis("Horizontal");
            vertAxis = CrossPlatformInputManager.GetAxis("Vertical");
            var touched = false;

            foreach (var t in Input.touches)
            {
                if (!EventSystem.current.IsPointerOverGameObject(t.fingerId) && t.fingerId != joystick.dragTouchId)
                {
                    mouseX = t.deltaPosition.x * xSensitivity;
                    mouseY = t.deltaPosition.y * ySensitivity;
                    touched = true;
                    break;
                }
            }

            // Without such a touch the look deltas are zeroed, so the camera does not keep turning
            // from an old delta.
            if (!touched)
            {
                mouseX = 0;
                mouseY = 0;
            }

            if (IsDead)
            {
                return;
            }

            state.Update();

            // The regen countdown shows from 3 seconds after a hit until regenHpDelay, and the
            // second argument is the seconds left: a hit at 100 s with regenHpDelay 15 shows 5 at
            // 110 s.
            UiManager.Instance.UpdateRegenTime(
                lastDamageTime + 3 < Time.time && lastDamageTime + regenHpDelay > Time.time && health < healthMax,
                -(Time.time - (lastDamageTime + regenHpDelay)));
            // Once regenHpDelay passes with no hit, health rises once a second by HealthMax /
            // fullHpRegenTime, truncated: 100 / 10 gives 10 per tick. The clamp stops it at
            // healthMax.
            if (nextRegenTime <= Time.time && lastDamageTime + regenHpDelay < Time.time && health < healthMax)
            {
                var h = (int) (HealthMax / fullHpRegenTime);
                health = Mathf.Clamp(health + h, 0, healthMax);
                UiManager.Instance.HealthChangeAnim(h);
                nextRegenTime = Time.time + 1f;
            }

            UiManager.Instance.UpdateInfoPanel();
        }

        private void FixedUpdate()
        {
            if (IsDead)
            {
                return;
            }

            state.FixedUpdate();
        }

        private void GroundedCheck()
        {
            // Casts a sphere of radius 0.3 downward up to groundCheckDistance, with no layer mask,
            // and only when the previous cast is older than groundCheckDelay.
            if (nextGroundCheck < Time.time)
            {
                nextGroundCheck = Time.time + groundCheckDelay;

                RaycastHit hit;
                isGrounded = Physics.SphereCast(transform.position, 0.3f, Vector3.down, out hit, groundCheckDistance);
            }
        }

        /// <summary>
        /// Weapon slot 6 never shows the crosshair. For any other weapon the crosshair follows the
        /// crosshair trigger's target, projected from its centre to screen space with the main
        /// camera.
        /// </summary>
        private void UpdateCrosshair()
        {
            if (currentWeapon == 6)
            {
                UiManager.Instance.CrosshairPos(Vector3.zero, false);
                return;
            }

            var t = crosshairTrigger.GetTarget();
            if (t != null)
            {
                UiManager.Instance.CrosshairPos(Camera.main.WorldToScreenPoint(t.GetComponent<ITargetable>().GetCenter()),
                    true);
            }
            else
            {
                UiManager.Instance.CrosshairPos(Vector3.zero, false);
            }
        }

        /// <summary>
        /// Toggles jetpack flight unless an action animation is playing. Entering Flying with no
        /// fuel and no tanks lasts one physics step, since FlyingStateFixedUpdate then returns to
        /// Walking.
        /// </summary>
        public void ButtonFly()
        {
            if (isAnimating)
            {
                return;
            }

            if (state.CurrentState == State.Flying)
            {
                state.CurrentState = State.Walking;
            }
            else
            {
                state.CurrentState = State.Flying;
            }
        }

        /// <summary>
        /// Works only on the ground and outside an action animation. With a weapon, it aims along
        /// the crosshair ray when UiManager supplies one, otherwise straight out of the main
        /// camera. Bare-handed, it picks a random kick animation and sound, and the damage comes
        /// later from OnAnimationKick. An attack that needs no reload starts the Attack animation
        /// and blocks input until OnAnimationEnd; an empty weapon with stored ammo reloads instead.
        /// </summary>
        public void ButtonAttack()
        {
            if (isAnimating || !isGrounded)
            {
                return;
            }

            var needReload = false;

            if (currentWeapon >= 0 && currentWeapon < weapons.Length)
            {
                var w = weapons[currentWeapon];
                if (w.CanShoot)
                {
                    Ray ray;
                    RaycastHit hit;
                    Vector3 normal = Vector3.zero;
                    if (!UiManager.Instance.CrosshairRay(out ray))
                    {
                        ray = new Ray(Camera.main.transform.position, Camera.main.transform.forward);
                    }

                    // Slot 6 does not fire here; it only checks for an empty magazine. Its shot is
                    // made by OnAnimationBazookaShot.
                    if (currentWeapon == 6)
                    {
                        needReload = w.LoadedAmmo == 0;
                    }
                    else if (Physics.Raycast(ray, out hit, w.Range, shootLayerMask))
                    {
                        // Fire returning false is treated as an empty magazine, and then no damage
                        // is dealt.
                        normal = hit.normal;
                        needReload = !w.Fire(hit.point, true, normal);
                        // The IHitable is looked up on the attached Rigidbody when there is one,
                        // so a hit on any child collider reaches the component on the whole body.
                        var h = hit.collider.attachedRigidbody == null
                            ? hit.collider.GetComponent<IHitable>()
                            : hit.collider.attachedRigidbody.GetComponent<IHitable>();
                        if (h != null && !needReload)
                        {
                            h.Hit(w.Damage, Camera.main.transform.forward * w.Impulse, true);
                        }
                    }
                    else
                    {
                        // A miss still fires, toward the point at the weapon's range along the
                        // ray.
                        needReload = !w.Fire(ray.GetPoint(w.Range), false, normal);
                    }
                }
            }
            else if (currentWeapon < 0)
            {
                // Integer Random.Range excludes its upper bound, so KickType is 0 or 1 and the
                // sound is Kick1 or Kick2.
                animator.SetInteger("KickType", Random.Range(0, 2));
                AudioManager.PlaySound("Kick" + Random.Range(1, 3));
            }

            if (!needReload)
            {
                animator.SetTrigger("Attack");
                isAnimating = true;
            }
            else if (weapons[currentWeapon].StoredAmmo > 0)
            {
                Reload();
            }

            UpdateWeaponUi();
            UiManager.Instance.StartAttackCooldown();
        }

        public void ButtonJump()
        {
            if (isAnimating || !isGrounded)
            {
                return;
            }

            // Only records the request; WalkingStateFixedUpdate applies the jump on its next
            // grounded step.
            jump = true;
        }

        public void ButtonUseCar()
        {
            if (isAnimating || !isGrounded)
            {
                return;
            }

            // carInTarget is set by OnTriggerEnter while walking, so this works only with a usable
            // car in range.
            if (carInTarget != null)
            {
                state.CurrentState = State.Driving;
            }
        }


        /// <summary>
        /// The state changes to Walking before the hero is moved, so WalkingStateBegin copies the
        /// car camera pose and turns physics back on. If Ground lies within 100 units below the
        /// car's exit point, the hero is placed there facing the exit point's flattened forward.
        /// Otherwise it goes three units above that point with the default rotation.
        /// </summary>
        public void ButtonExitCar()
        {
            if (state.CurrentState == State.Driving)
            {
                carInTarget.Activate(false);
                state.CurrentState = State.Walking;
                var r = new Ray(carInTarget.ExitPointTransform.position, Vector3.down);
                if (Physics.Raycast(r, 100, LayerMask.GetMask("Ground")))
                {
                    transform.position = carInTarget.ExitPointTransform.position;
                    transform.rotation =
                        Quaternion.LookRotation(
                            Vector3.ProjectOnPlane(carInTarget.ExitPointTransform.forward, Vector3.up), Vector3.up);
                }
                else
                {
                    transform.position = carInTarget.ExitPointTransform.position + Vector3.up * 3;
                    transform.rotation = Quaternion.identity;
                }
            }
        }

        public void ButtonRope()
        {
            if (isAnimating || !isGrounded)
            {
                return;
            }

            // Disarms first; the ThrowRope animation then calls OnAnimationThrowRope to launch the
            // rope, and isAnimating stays set until that animation ends.
            ChangeWeapon(-1);
            animator.SetTrigger("ThrowRope");
            isAnimating = true;
        }

        public void ButtonStopClimbing()
        {
            animator.SetBool("Climbing", false);
            // The push is set after the state change because WalkingStateBegin is what makes the
            // Rigidbody non-kinematic again; the hero leaves the wall backward at half the jump
            // strength.
            state.CurrentState = State.Walking;
            rigid.velocity = -transform.forward * jumpForce * 0.5f;
        }

        public void ButtonJumpOutClimbing()
        {
        }

        public void ButtonChangeWeapon()
        {
            if (isAnimating || !isGrounded)
            {
                return;
            }

            // Opens the weapon panel and pauses the game; ButtonCurrentWeapon closes the panel and
            // unpauses.
            UiManager.Instance.ShowWeaponPanel(true);
            GameManager.Instance.SetPause(true);
        }

        public void ButtonCurrentWeapon(int index)
        {
            // Choosing a different weapon only records the index and plays the ChangeWeapon
            // animation; OnAnimationChangeWeapon swaps the weapon objects and ArmedState later.
            if (currentWeapon != index)
            {
                currentWeapon = index;
                animator.SetTrigger("ChangeWeapon");
                isAnimating = true;
            }

            UiManager.Instance.ShowWeaponPanel(false);
            GameManager.Instance.SetPause(false);
        }

        /// <summary>
        /// Activates only the chosen weapon's object (none for -1) and sets the animator's
        /// ArmedState by index band: -1 gives 0, 0–3 give 1, 4–5 give 2, and 6 and above give 3.
        /// The attack cooldown is 3 seconds bare-handed and otherwise one shot interval, so
        /// RateOfFire 4 gives 0.25 seconds.
        /// </summary>
        private void ChangeWeapon(int index)
        {
            currentWeapon = index;
            for (var i = 0; i < weapons.Length; i++)
            {
                weapons[i].gameObject.SetActive(index == i);
            }

            if (currentWeapon < 0)
            {
                animator.SetInteger("ArmedState", 0);
                UiManager.Instance.SetAttackCooldownTime(3f);
            }
            else if (currentWeapon < 4 && currentWeapon >= 0)
            {
                animator.SetInteger("ArmedState", 1);
                UiManager.Instance.SetAttackCooldownTime(1f / weapons[currentWeapon].RateOfFire);
            }
            else if (currentWeapon > 3 && currentWeapon < 6)
            {
                animator.SetInteger("ArmedState", 2);
                UiManager.Instance.SetAttackCooldownTime(1f / weapons[currentWeapon].RateOfFire);
            }
            else
            {
                animator.SetInteger("ArmedState", 3);
                UiManager.Instance.SetAttackCooldownTime(1f / weapons[currentWeapon].RateOfFire);
            }

            UpdateWeaponUi();
        }

        /// <summary>
        /// Reloading plays its own animation and blocks input like any other action.
        /// </summary>
        private void Reload()
        {
            weapons[currentWeapon].Reload();
            animator.SetTrigger("Reload");
            isAnimating = true;
            UpdateWeaponUi();
        }

        /// <summary>
        /// Reels the rope head back toward the moving hand at ropeSpeed per frame. It stops inside
        /// a radius of one unit plus one frame's step, so the head cannot jump past the hand:
        /// ropeSpeed 30 at 0.02 s moves 0.6 per frame, giving a 1.6-unit radius. It then deletes
        /// the head, clears the line and restarts the animator frozen by OnAnimationThrowRope.
        /// </summary>
        private IEnumerator RopeReturnCoroutine()
        {
            var lineRenderer = GetComponent<LineRenderer>();
            while (true)
            {
                ropeHead.transform.position +=
                    ropeSpeed * Time.deltaTime * (ropeHandTransform.position - ropeHead.transform.position).normalized;
                lineRenderer.SetPositions(new[] {ropeHandTransform.position, ropeHead.position});
                var sqrDist = (ropeHead.transform.position - ropeHandTransform.position).sqrMagnitude;
                if (sqrDist < Mathf.Pow(1f + ropeSpeed * Time.deltaTime, 2))
                {
                    break;
                }

                yield return null;
            }

            if (ropeHead != null)
            {
                Destroy(ropeHead.gameObject);
            }

            lineRenderer.SetPositions(new[] {Vector3.zero, Vector3.zero});
            animator.speed = 1;
        }

        /// <summary>
        /// Pulls the kinematic hero toward the rope head at half ropeSpeed per physics step. It
        /// then removes the head, restores physics and enters Climbing, whose begin handler looks
        /// for the wall ahead. The animator is resumed first, so the hero animates during the pull.
        /// </summary>
        private IEnumerator RopedWallCoroutine(Vector3 point)
        {
            var lineRenderer = GetComponent<LineRenderer>();
            rigid.isKinematic = true;
            animator.speed = 1;
            while (true)
            {
                transform.position += 0.5f * ropeSpeed * Time.fixedDeltaTime *
                                      (ropeHead.position - transform.position).normalized;
                lineRenderer.SetPositions(new[] {ropeHandTransform.position, ropeHead.position});
                var sqrDist = (ropeHead.transform.position - transform.position).sqrMagnitude;
                if (sqrDist < Mathf.Pow(1f + ropeSpeed * Time.deltaTime, 2))
                {
                    break;
                }

                yield return new WaitForFixedUpdate();
            }

            if (ropeHead != null)
            {
                Destroy(ropeHead.gameObject);
            }

            rigid.isKinematic = false;
            lineRenderer.SetPositions(new[] {Vector3.zero, Vector3.zero});
            state.CurrentState = State.Climbing;
        }

        /// <summary>
        /// May take over an occupied car the way DrivingStateBegin does, then drags the target
        /// kinematically toward the hero at ropeSpeed per physics step until it is within 3 units
        /// plus one step. A truck stops once it has moved 3 units from its start (squared distance
        /// above 9). Physics is switched back on for the target at the end.
        /// </summary>
        private IEnumerator RopedVehicleCoroutine(GameObject go, bool isTruck)
        {
            if (!isTruck)
            {
                var car = go.GetComponent<CarController>();
                // The car is taken over only when isCaptureCarWithRope is set, the object has a
                // CarController and a human is inside.
                if (isCaptureCarWithRope && car != null && TrafficManager.Instance.IsHumanInCar(car))
                {
                    car.EnableAi(false);
                    TrafficManager.Instance.SpawnDeadHuman(car.ExitPointTransform.position + Vector3.down,
                        car.ExitPointTransform.rotation);
                    TrafficManager.Instance.MakeCarParked(car);
                }
            }

            var rb = go.GetComponent<Rigidbody>();
            rb.isKinematic = true;
            var startPos = go.transform.position;
            while (true)
            {
                go.transform.position += ropeSpeed * Time.fixedDeltaTime *
                                         (transform.position - go.transform.position).normalized;
                var sqrDist = (transform.position - go.transform.position).sqrMagnitude;
                if (sqrDist < Mathf.Pow(3f + ropeSpeed * Time.fixedDeltaTime, 2))
                {
                    break;
                }

                if (isTruck)
                {
                    if ((go.transform.position - startPos).sqrMagnitude > 9)
                    {
                        break;
                    }
                }

                yield return new WaitForFixedUpdate();
            }

            rb.isKinematic = false;
        }

        /// <summary>
        /// Runs the whole throw. It sets ropeMissedCooldown when there is neither a target nor a
        /// wall and ropeHitCooldown otherwise, creates the rope head at the hand and moves it
        /// toward the destination each frame. A target's centre is read again every frame, so a
        /// moving target is followed. On arrival the head snaps onto the destination, and control
        /// passes to the wall pull or to the return coroutine, plus any tag-specific effect.
        /// </summary>
        private IEnumerator RopeCoroutine(ITargetable hitTarget, Vector3 point, bool isWall)
        {
            AudioManager.PlaySound("Whip");
            UiManager.Instance.SetRopeCooldownTime(hitTarget == null && !isWall ? ropeMissedCooldown : ropeHitCooldown);
            UiManager.Instance.StartRopeCooldown();
            ropeHead = new GameObject("Rope").transform;
            ropeHead.position = ropeHandTransform.position;
            var lineRenderer = GetComponent<LineRenderer>();
            lineRenderer.SetPositions(new[] {ropeHandTransform.position, ropeHead.position});
            while (true)
            {
                var pos = hitTarget == null ? point : hitTarget.GetCenter();
                ropeHead.transform.position +=
                    ropeSpeed * Time.deltaTime * (pos - ropeHead.transform.position).normalized;
                lineRenderer.SetPositions(new[] {ropeHandTransform.position, ropeHead.position});
                var sqrDist = (ropeHead.transform.position - pos).sqrMagnitude;
                // Uses the same stop radius as the return trip: one unit plus one frame's step.
                if (sqrDist < Mathf.Pow(1f + ropeSpeed * Time.deltaTime, 2))
                {
                    break;
                }

                yield return null;
            }

            ropeHead.position = hitTarget == null ? point : hitTarget.GetCenter();
            lineRenderer.SetPositions(new[] {ropeHandTransform.position, ropeHead.position});
            // A wall throw leaves the head in place for RopedWallCoroutine, which deletes it when
            // the hero arrives; every other throw reels it back.
            if (isWall)
            {
                StartCoroutine(RopedWallCoroutine(point));
                yield break;
            }

            StartCoroutine(RopeReturnCoroutine());
            if (hitTarget == null)
            {
                yield break;
            }

            // The target's tag decides the effect. A Vehicle is dragged to the hero, a Truck is
            // damaged and dragged a short way, a Helicopter is damaged in place, and a Human is
            // damaged. For a truck or helicopter, a hit effect also appears where a ray from the
            // hand meets a collider and is removed after 2 seconds.
            var go = (hitTarget as MonoBehaviour).gameObject;
            if (go.CompareTag("Vehicle"))
            {
                StartCoroutine(RopedVehicleCoroutine(go, false));
                yield break;
            }

            if (go.CompareTag("Truck"))
            {
                (hitTarget as IHitable).Hit(ropeDamage, transform.forward * 0.2f, true);
                StartCoroutine(RopedVehicleCoroutine(go, true));
                AudioManager.PlaySound("KickHit");
                RaycastHit hit;
                if (Physics.Raycast(ropeHandTransform.position, ropeHead.position - ropeHandTransform.position,
                    out hit))
                {
                    Destroy(Instantiate(ropeHitEffectPrefab, hit.point, Quaternion.identity), 2);
                }

                yield break;
            }

            if (go.CompareTag("Helicopter"))
            {
                (hitTarget as IHitable).Hit(ropeDamage, transform.forward * 0.2f, true);
                AudioManager.PlaySound("KickHit");
                RaycastHit hit;
                if (Physics.Raycast(ropeHandTransform.position, ropeHead.position - ropeHandTransform.position,
                    out hit))
                {
                    Destroy(Instantiate(ropeHitEffectPrefab, hit.point, Quaternion.identity), 2);
                }

                yield break;
            }

            if (go.CompareTag("Human"))
            {
                (hitTarget as IHitable).Hit(ropeDamage, transform.forward * 0.2f, true);
                AudioManager.PlaySound("KickHit");
            }
        }

        public void OnAnimationEnd()
        {
            // Animation event that ends every action started by setting isAnimating.
            isAnimating = false;
        }

        /// <summary>
        /// Animation event for the kick. It checks a kickRadius sphere one unit in front of the
        /// hero and hits only the first IHitable found other than the hero itself, pushing it along
        /// the hero's forward with kickImpulse.
        /// </summary>
        public void OnAnimationKick()
        {
            var cs = Physics.OverlapSphere(transform.position + transform.forward, kickRadius);
            if (cs.Length > 0)
            {
                foreach (var c in cs)
                {
                    var hitable = c.attachedRigidbody == null
                        ? c.GetComponent<IHitable>()
                        : c.attachedRigidbody.GetComponent<IHitable>();
                    if (hitable == null || hitable as PlayerController == this)
                    {
                        continue;
                    }

                    hitable.Hit(kickDamage, transform.forward * kickImpulse, true);
                    break;
                }
            }
        }

        public void OnAnimationThrowRope()
        {
            // Freezes the animator on the throw pose until a rope coroutine sets its speed back to
            // 1.
            animator.speed = 0;
            // A crosshair target is roped directly. Otherwise a camera ray up to ropeLength picks
            // a point, a Wall-tagged collider makes it a wall throw, and a miss sends the rope to
            // a point 50 units ahead.
            var t = crosshairTrigger.GetTarget();
            if (t != null)
            {
                StartCoroutine(RopeCoroutine(t.GetComponent<ITargetable>(), Vector3.zero, false));
                UiManager.Instance.StartRopeCooldown();
            }
            else
            {
                var ray = new Ray(Camera.main.transform.position, Camera.main.transform.forward);
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, ropeLength, ropeLayerMask))
                {
                    bool w = hit.collider.CompareTag("Wall");
                    StartCoroutine(RopeCoroutine(null, hit.point, w));
                    if (w)
                    {
                        UiManager.Instance.StartRopeCooldown();
                    }
                }
                else
                {
                    StartCoroutine(RopeCoroutine(null, ray.GetPoint(50), false));
                }
            }
        }

        public void OnAnimationChangeWeapon()
        {
            // Animation event that applies the index stored by ButtonCurrentWeapon.
            ChangeWeapon(currentWeapon);
        }

        public void OnAnimationBazookaShot()
        {
            // Animation event for weapon slot 6: fires toward a point 50 units along the camera's
            // view, with no raycast or direct damage here.
            Weapon w = weapons[currentWeapon];

            var ray = new Ray(Camera.main.transform.position, Camera.main.transform.forward);
            w.Fire(ray.GetPoint(50), false, Vector3.forward);
            UpdateWeaponUi();
        }

        public void OnAnimationRecover()
        {
            animator.SetBool("KnockedOut", false);
        }

        /// <summary>
        /// Car targets are picked only while walking, so cars touched while driving never replace
        /// the car being driven. Each listener added here is removed in OnTriggerExit, when another
        /// car takes its place, or cleared on destruction.
        /// </summary>
        public void OnTriggerEnter(Collider other)
        {
            var car = other.GetComponentInParent<CarController>();
            if (car != null && state.CurrentState == State.Walking)
            {
                if (!car.IsDead && !car.isMissionTarget)
                {
                    // When the target changes, the destroyed-listener is removed from the previous
                    // car first, so a car that is no longer targeted cannot clear carInTarget when
                    // it is destroyed.
                    if (carInTarget != null)
                    {
                        carInTarget.RemoveListenerDestroyed(OnCarDestroyed);
                    }
                    carInTarget = car;
                    UiManager.Instance.UseCarButton(true);
                    car.AddListenerDestroyed(OnCarDestroyed);
                }

                return;
            }
        }

        public void OnTriggerExit(Collider other)
        {
            var car = other.GetComponentInParent<CarController>();
            if (car != null && state.CurrentState == State.Walking)
            {
                // Only the current target's exit clears it. While driving, exits are ignored, so
                // the driven car stays targeted.
                if (carInTarget == car)
                {
                    car.RemoveListenerDestroyed(OnCarDestroyed);
                    UiManager.Instance.UseCarButton(false);
                    carInTarget = null;
                }

                return;
            }
        }

        public void OnCarDestroyed(ITargetable car)
        {
            UiManager.Instance.UseCarButton(false);
            // Exits the car first while driving, because ButtonExitCar needs carInTarget's exit
            // point; the target is cleared only after that.
            if (state.CurrentState == State.Driving)
            {
                ButtonExitCar();
            }

            carInTarget = null;
        }

        public void Hit(int damage, Vector3 impulse, bool isPlayerDamager)
        {
            if (IsDead) return;
            var actualDamage = damage;
            // The full damage is subtracted, so health can go negative, while the UI shows only
            // what was actually lost: 10 health and 25 damage shows -10 and leaves -15. The
            // killing hit starts the death animation, saves fuel and ammo and starts
            // LoseCoroutine; later hits are ignored.
            if (health < damage) actualDamage = health;
            health -= damage;
            lastDamageTime = Time.time;
            if (IsDead)
            {
                animator.SetTrigger("Death");
                animator.SetBool("IsDead", true);
                SaveAmmo();
                StartCoroutine(LoseCoroutine());
            }

            UiManager.Instance.HealthChangeAnim(-actualDamage);
            UiManager.Instance.UpdateInfoPanel();
        }

        private IEnumerator LoseCoroutine()
        {
            // Switches to the death camera, placed at the walk camera's pose while walking and one
            // unit above the hero otherwise, takes 100 money, and after 3 seconds pauses the game
            // and shows the lose panel.
            deathCamera.gameObject.SetActive(true);
            rccCamera.gameObject.SetActive(false);
            cameraTransform.gameObject.SetActive(false);
            wallCameraTransform.gameObject.SetActive(false);
            deathCamera.transform.position = state.CurrentState == State.Walking
                ? cameraTransform.position
                : transform.position + Vector3.up;
            deathCamera.transform.rotation =
                state.CurrentState == State.Walking ? cameraTransform.rotation : Quaternion.identity;
            GameManager.Instance.AddMoney(-100);
            yield return new WaitForSeconds(3);
            GameManager.Instance.SetPause(true);
            UiManager.Instance.ShowLosePanel(true);
            GBNHZshow.Instance.Show("win");
        }

        public void UpdateWeaponUi()
        {
            // Index -1 shows the kick icon with no ammo counters; a weapon shows its shop sprite
            // with loaded and stored ammo.
            if (currentWeapon == -1)
            {
                UiManager.Instance.UpdateWeapon(kickIcon, 0, 0, false);
            }
            else
            {
                UiManager.Instance.UpdateWeapon(ShopManager.Instance.GetItemSprite(currentWeapon),
                    weapons[currentWeapon].LoadedAmmo, weapons[currentWeapon].StoredAmmo, true);
            }
        }

        public void AddAmmo(int index, int amount)
        {
            weapons[index].AddAmmo(amount);
            UpdateWeaponUi();
        }

        public void AddFuel()
        {
            // Saves fuel and tank count right away and enables the jetpack button, since a new
            // tank makes flight possible.
            jetpackTanks++;
            PlayerPrefs.SetInt("FuelLoaded", (int) jetpackFuel);
            PlayerPrefs.SetInt("FuelTanks", jetpackTanks);
            UiManager.Instance.ShowJetpackButton(true);
            UiManager.Instance.JetpackButton(true);
        }

        public State CurrentState
        {
            get { return state.CurrentState; }
        }

        private void OnDisable()
        {
            // SaveAmmo queries ShopManager.Instance, so saving is skipped when that instance is
            // gone.
            if (ShopManager.Instance != null)
            {
                SaveAmmo();
            }
        }

        public void SaveAmmo()
        {
            // Writes the keys Start reads. Fuel is truncated to whole seconds, so 12.7 is saved as
            // 12, and ammo is saved only for owned items.
            PlayerPrefs.SetInt("FuelLoaded", (int) jetpackFuel);
            PlayerPrefs.SetInt("FuelTanks", jetpackTanks);
            for (var i = 0; i < weapons.Length; i++)
            {
                if (ShopManager.Instance.IsItemOwned(i))
                {
                    PlayerPrefs.SetInt("AmmoStored" + i, weapons[i].StoredAmmo);
                    PlayerPrefs.SetInt("AmmoLoaded" + i, weapons[i].LoadedAmmo);
                }
            }
        }
    }
}
