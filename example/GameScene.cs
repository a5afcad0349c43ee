// The Game scene, built in code as its scene file would be: the hero, the managers, the HUD, the
// world and the prefabs. Sprites are named blanks; nothing is drawn.
using Controllers;
using Managers;
using UltraReal.WeaponSystem;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using Weapons;
using static Example.SceneKit;

namespace Example
{
    public class GameScene
    {
        /// <summary>The Game scene last built, so tests can reach its objects and prefabs.</summary>
        public static GameScene Current { get; private set; }

        public GameObject hero;
        public PlayerController player;
        public GameObject managers;
        public GameObject carPrefab, humanPrefab, soldierPrefab, truckPrefab, helicopterPrefab, rocketPrefab, explosionPrefab, debrisPrefab;
        public GameObject parkedCar, crate, farCrate, water, mapVolume, shopArea, launcher, testObject, building;
        public Waypoint[] roadWaypoints;
        public Camera radarCamera;

        /// <summary>
        /// Sets Current to the new instance before Make runs, so Current is the scene being built;
        /// Open is called only after every Make step has finished.
        /// </summary>
        public static void Build()
        {
            Current = new GameScene();
            Current.Make();
            Open();
        }

        /// <summary>
        /// LayerMask.GetMask ORs one bit per named layer, so layers at index 2 and 4 would give 4 |
        /// 16 = 20.
        /// </summary>
        static int Mask(params string[] layers) { return LayerMask.GetMask(layers); }

        /// <summary>
        /// The complement keeps every layer except the four trigger layers, including layers that
        /// have no name. The player's jetpack, rope and shoot masks all take this and also clear
        /// the Player bit, so those checks pass through triggers and the hero's own colliders.
        /// </summary>
        static int SolidMask
        {
            get { return ~Mask("Triggers", "TrafficTriggers", "PlayerCarTrigger", "Ignore Raycast"); }
        }

        /// <summary>
        /// The order matters. MakeUnits reads explosionPrefab and the muzzle, hit and trace effects
        /// made here. MakeHero gives the bazooka rocketPrefab. MakeHud hooks buttons to player.
        /// MakeWorld uses carPrefab, debrisPrefab and the round. MakeManagers needs weapons, ui,
        /// the HUD fields and the waypoints and points MakeWorld creates.
        /// </summary>
        void Make()
        {
            var effects = MakeEffects();
            MakeUnits(effects);
            MakeHero(effects);
            var hud = MakeHud();
            MakeWorld(effects);
            MakeManagers(hud, effects);
        }

        /// <summary>
        /// Effect and slot prefabs passed between the Make steps; unlike the public prefab fields,
        /// tests cannot reach them through Current.
        /// </summary>
        class Effects
        {
            public GameObject muzzle, trace, bulletHit, ropeHit, shopSlot, weaponSlot, round, hitMark;
        }

        /// <summary>
        /// Only the prefabs other steps need are returned in Effects. The explosion and debris
        /// prefabs go to public fields, and the two floating-text prefabs go to private fields that
        /// MakeHud reads later.
        /// </summary>
        Effects MakeEffects()
        {
            var e = new Effects
            {
                muzzle = Prefab("Muzzle"),
                trace = Prefab("Trace"),
                bulletHit = Prefab("BulletHit"),
                ropeHit = Prefab("RopeHit"),
                hitMark = Prefab("HitMark"),
            };
            explosionPrefab = Prefab("Explosion");
            explosionPrefab.AddComponent<Explode>();
            debrisPrefab = Prefab("Debris");
            // i - 1 puts the three half-metre cubes at x = -1, 0 and 1, each 0.25 m up.
            for (int i = 0; i < 3; i++)
            {
                Box(Obj("Piece" + i, debrisPrefab.transform, new Vector3(i - 1, 0.25f, 0)), Vector3.one * 0.5f);
            }

            hpLosePrefab = FloatingTextPrefab("HpLoseText");
            hpGainPrefab = FloatingTextPrefab("HpGainText");

            // Each ShopSlot field points at a child of the slot. Ammo text sits under AmmoPanel,
            // and the fire-rate and damage images sit under Description, so those panels can be
            // switched as one.
            e.shopSlot = Prefab("ShopSlot");
            var slot = e.shopSlot.AddComponent<ShopSlot>();
            var t = e.shopSlot.transform;
            slot.nameText = Label("Name", t);
            slot.iconImage = Picture("Icon", t);
            slot.priceText = Label("Price", t);
            slot.buyButton = Press("Buy", t).gameObject;
            slot.buyAmmoText = Label("BuyAmmoText", t, "BUY AMMO").gameObject;
            slot.ammoPanel = Obj("AmmoPanel", t);
            slot.ammoText = Label("Ammo", slot.ammoPanel.transform);
            slot.descriptionPanel = Obj("Description", t);
            slot.fireRateImage = Picture("FireRate", slot.descriptionPanel.transform);
            slot.damageImage = Picture("Damage", slot.descriptionPanel.transform);

            e.weaponSlot = Prefab("WeaponSlot");
            var ws = e.weaponSlot.AddComponent<WeaponSlot>();
            // The Image on the slot's root is its background. The Button on the same object calls
            // Clicked on this WeaponSlot through a persistent listener.
            ws.backgroundImage = e.weaponSlot.AddComponent<Image>();
            e.weaponSlot.AddComponent<Button>().onClick.AddPersistentListener(ws, "Clicked");
            ws.iconImage = Picture("Icon", e.weaponSlot.transform);
            ws.ammoText = Label("Ammo", e.weaponSlot.transform);

            e.round = Prefab("Round");
            // Each round fired by the world's launcher leaves e.hitMark where it hits.
            // Program.Screen counts objects named HitMark.
            e.round.AddComponent<BasicAmmoRayCast>().With("_hitPrefab", e.hitMark).With("_speed", 40f).With("_lifetime", 1f).With("_fireDistance", 100f);
            return e;
        }

        /// <summary>
        /// Shared by the HP-lose and HP-gain texts. Both get speed 50, lifetime 1 and a child Label
        /// for the number.
        /// </summary>
        static GameObject FloatingTextPrefab(string name)
        {
            var p = Prefab(name);
            var text = p.AddComponent<FloatingText>();
            text.speed = 50;
            text.lifetime = 1;
            Label("Label", p.transform);
            return p;
        }

        /// <summary>Clips of the bots: hit and fall-downs end with OnAnimationEnd.</summary>
        static void BotClips(GameObject go)
        {
            var a = go.AddComponent<Animator>();
            a.AddClip("Hit", 0.5f).AddEvent(0.5f, "OnAnimationEnd");
            a.AddClip("DeathBack", 1.5f).AddEvent(1.5f, "OnAnimationEnd");
            a.AddClip("DeathForward", 1.5f).AddEvent(1.5f, "OnAnimationEnd");
        }

        /// <summary>
        /// Places the gun at (0.3, 0.2, 0.5) under its owner, with a Muzzle child 0.5 m further
        /// forward as muzzleTransform. damage, range, rate and capacity map to damage, fireRange,
        /// rateOfFire and capacity. loadedAmmo starts at 0, so callers that want a loaded gun
        /// override it, as the soldier and helicopter do with 1000.
        /// </summary>
        static Weapon Gun<T>(string name, Transform parent, Effects e, int damage, float range, float rate, int capacity, string clip) where T : Weapon
        {
            var go = Obj(name, parent, new Vector3(0.3f, 0.2f, 0.5f));
            var muzzle = Obj("Muzzle", go.transform, new Vector3(0, 0, 0.5f));
            return go.AddComponent<T>()
                .With("muzzlePrefab", e.muzzle).With("bulletHitPrefab", e.bulletHit).With("tracePrefab", e.trace)
                .With("muzzleTransform", muzzle.transform).With("damage", damage).With("fireRange", range)
                .With("rateOfFire", rate).With("capacity", capacity).With("loadedAmmo", 0)
                .With("fireClipName", clip).With("missfireClipName", "Missfire");
        }

        /// <summary>
        /// Car, pedestrian, soldier, truck, helicopter and rocket prefabs. MakeHero (bazooka),
        /// MakeWorld (parked car) and MakeManagers (traffic, missions, enemies) all read them.
        /// </summary>
        void MakeUnits(Effects e)
        {
            carPrefab = Prefab("Car").Layer("Car", "Vehicle");
            Body(carPrefab);
            Box(carPrefab, new Vector3(2, 1.5f, 4));
            // The exit point is 2 m to the car's left. The fire effect starts hidden and is handed
            // to CarController.
            var exit = Obj("ExitPoint", carPrefab.transform, new Vector3(-2, 0, 0));
            var fire = Hidden("Fire", carPrefab.transform);
            // The 5 × 2 × 6 trigger is larger than the 2 × 1.5 × 4 body on every side. It sits on
            // TrafficTriggers, a layer SolidMask removes, so shots and the rope pass through it.
            Box(Obj("UseTrigger", carPrefab.transform).Layer("TrafficTriggers"), new Vector3(5, 2, 6), Vector3.zero, true);
            carPrefab.AddComponent<CarController>().With("exitPoint", exit.transform).With("fireEffect", fire)
                .With("centerHeight", 0f).With("maxSpeed", 15f).With("aiSpeed", 8f);

            humanPrefab = Prefab("Pedestrian").Layer("Human", "Human");
            Body(humanPrefab, true);
            humanPrefab.AddComponent<CapsuleCollider>().With("radius", 0.3f).With("height", 1.8f);
            humanPrefab.AddComponent<NavMeshAgent>().speed = 1.5f;
            BotClips(humanPrefab);
            // Pedestrians have 10 health and walk at 1.5; soldiers have 50 and move at 3.
            humanPrefab.AddComponent<HumanController>().With("healthMax", 10).With("centerHeight", 0f);

            soldierPrefab = Prefab("Soldier").Layer("Human", "Soldier");
            Body(soldierPrefab, true);
            // Its origin at the feet: it shoots from 1 m up.
            soldierPrefab.AddComponent<CapsuleCollider>().With("radius", 0.3f).With("height", 1.8f).With("center", new Vector3(0, 0.9f, 0));
            soldierPrefab.AddComponent<NavMeshAgent>().speed = 3;
            BotClips(soldierPrefab);
            // A Pistol component under the name Rifle, with damage 5, range 30 and rate 2.
            // Capacity and loaded ammo are both 1000, in place of Gun's empty start.
            var soldierGun = Gun<Pistol>("Rifle", soldierPrefab.transform, e, 5, 30, 2, 1000, "PistolShot").With("loadedAmmo", 1000);
            soldierPrefab.AddComponent<SoldierController>().With("weapon", soldierGun).With("healthMax", 50).With("centerHeight", 0.9f);

            truckPrefab = Prefab("MilitaryTruck").Layer("Car", "Truck");
            Body(truckPrefab, true);
            Box(truckPrefab, new Vector3(2.5f, 2.5f, 6), new Vector3(0, 1.25f, 0));
            truckPrefab.AddComponent<NavMeshAgent>().speed = 8;
            // The soldiers land at (-2, 0, -1), (2, 0, 0) and (-2, 0, 1). The truck box is 2.5 m
            // wide, so |x| = 2 clears its half-width of 1.25 by 0.75 m.
            for (int i = 0; i < 3; i++)
            {
                // Beside the truck's box, not in it, so once out they stand clear of it.
                var s = Instantiate(soldierPrefab, truckPrefab.transform, new Vector3(i % 2 == 0 ? -2 : 2, 0, i - 1));
                // Instantiate ends by switching the copy on, so this line is what leaves the
                // passengers off inside the truck prefab.
                s.SetActive(false);
            }
            // A truck has 300 health, and centerHeight 1.25 matches the centre of its box.
            truckPrefab.AddComponent<MilitaryTruckController>().With("healthMax", 300).With("centerHeight", 1.25f);

            helicopterPrefab = Prefab("Helicopter").Layer("Car", "Helicopter");
            Body(helicopterPrefab, true, false);
            Box(helicopterPrefab, new Vector3(3, 2, 8));
            // An Uzi with damage 5, range 60, rate 1 and 1000 rounds both as capacity and as
            // loaded ammo.
            var heliGun = Gun<Uzi>("Gun", helicopterPrefab.transform, e, 5, 60, 1, 1000, "UziShot").With("loadedAmmo", 1000);
            helicopterPrefab.AddComponent<HelicopterController>().With("weapon", heliGun).With("healthMax", 200).With("centerHeight", 0f);

            // The rocket detects hits with a 0.2 m trigger sphere. explodePrefab is the explosion
            // from MakeEffects, and damageRadius is 8 with damage 100 and impulse 15.
            rocketPrefab = Prefab("Rocket");
            Body(rocketPrefab, true, false);
            rocketPrefab.AddComponent<SphereCollider>().With("radius", 0.2f).isTrigger = true;
            var afterburner = Hidden("Afterburner", rocketPrefab.transform);
            rocketPrefab.AddComponent<Rocket>().With("speed", 30f).With("damage", 100f).With("impulse", 15f)
                .With("afterburnerEffect", afterburner).With("explodePrefab", explosionPrefab).With("damageRadius", 8f);
        }

        /// <summary>A copy of a prefab as a scene object (the copy is switched on with the scene).</summary>
        static GameObject Instantiate(GameObject prefab, Transform parent, Vector3 localPosition)
        {
            var go = Object.Instantiate(prefab);
            // The copy stays off while it is parented and placed, so its enable-time code runs
            // only at the end, with the final parent and local position.
            go.SetActive(false);
            // Passing false keeps the copy's local values, so the next line's localPosition is
            // relative to parent; a null parent leaves it at the scene root.
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPosition;
            go.SetActive(true);
            return go;
        }

        Animator heroAnimator;
        CrosshairTrigger crosshairTrigger;
        Transform cameraTransform, wallCamera;
        RCCCarCamera carCamera;
        DeathCameraController deathCamera;
        /// <summary>
        /// Seven guns, indexed 0 to 6. MakeManagers pairs shop items 0 to 6 with these same
        /// indexes.
        /// </summary>
        Weapon[] weapons;

        /// <summary>
        /// The hero stands at (0, 1, 0). Every Attack clip is keyed by an ArmedState value 0 to 3.
        /// Variant 0 raises OnAnimationKick at 0.3 s, variant 3 raises OnAnimationBazookaShot at
        /// 0.3 s, and variants 1 and 2 only end.
        /// </summary>
        void MakeHero(Effects e)
        {
            hero = Obj("Hero", null, new Vector3(0, 1, 0)).Layer("Player", "Player");
            Body(hero);
            heroAnimator = hero.AddComponent<Animator>();
            heroAnimator.AddClip("Attack", 0.6f, "ArmedState", 0).AddEvent(0.3f, "OnAnimationKick").AddEvent(0.6f, "OnAnimationEnd");
            heroAnimator.AddClip("Attack", 0.2f, "ArmedState", 1).AddEvent(0.2f, "OnAnimationEnd");
            heroAnimator.AddClip("Attack", 0.2f, "ArmedState", 2).AddEvent(0.2f, "OnAnimationEnd");
            heroAnimator.AddClip("Attack", 0.6f, "ArmedState", 3).AddEvent(0.3f, "OnAnimationBazookaShot").AddEvent(0.6f, "OnAnimationEnd");
            heroAnimator.AddClip("Reload", 0.8f).AddEvent(0.8f, "OnAnimationEnd");
            heroAnimator.AddClip("ThrowRope", 0.6f).AddEvent(0.3f, "OnAnimationThrowRope").AddEvent(0.6f, "OnAnimationEnd");
            heroAnimator.AddClip("ChangeWeapon", 0.4f).AddEvent(0.2f, "OnAnimationChangeWeapon").AddEvent(0.4f, "OnAnimationEnd");
            // The Death clip ends with OnAnimationRecover, not OnAnimationEnd.
            heroAnimator.AddClip("Death", 1.5f).AddEvent(1.5f, "OnAnimationRecover");
            hero.AddComponent<LineRenderer>();

            // This child carries the hero's capsule. The player gets it as ropeHeroObject, and the
            // capsule as capsuleCollider.
            var body = Obj("Body", hero.transform).Layer("Player");
            var capsule = body.AddComponent<CapsuleCollider>().With("radius", 0.4f).With("height", 2f);
            var jetpack = Hidden("Jetpack", hero.transform, new Vector3(0, 0.3f, -0.4f));
            var ropeHand = Obj("RopeHand", hero.transform, new Vector3(0.3f, 0.5f, 0.3f));

            // The rig sits 1 m up and 4 m behind the hero.
            var rig = Obj("CameraRig", hero.transform, new Vector3(0, 1, -4));
            var cam = Obj("Camera", rig.transform);
            cam.AddComponent<Camera>();
            cameraTransform = cam.transform;
            var crosshair = Obj("CrosshairTrigger", cam.transform).Layer("Ignore Raycast");
            // The 60 m deep box is centred 32 m ahead of the camera, so it spans from 2 m to 62 m
            // in front of it. Ignore Raycast keeps it out of SolidMask.
            Box(crosshair, new Vector3(12, 8, 60), new Vector3(0, 0, 32), true);
            crosshairTrigger = crosshair.AddComponent<CrosshairTrigger>();

            var wall = Hidden("WallCamera", hero.transform, new Vector3(0, 1.5f, -3));
            wall.AddComponent<Camera>();
            wallCamera = wall.transform;

            var weaponsRoot = Obj("Weapons", hero.transform);
            weapons = new Weapon[7];
            // For pistol i, damage is 20 + 10i, range 50 + 10i and capacity 10 + 2i, so Pistol3
            // gets damage 50, range 80 and capacity 16. Each uid equals the gun's index in
            // weapons.
            for (int i = 0; i < 4; i++)
            {
                weapons[i] = Gun<Pistol>("Pistol" + i, weaponsRoot.transform, e, 20 + 10 * i, 50 + 10 * i, 2, 10 + 2 * i, "PistolShot").With("uid", i);
            }
            weapons[4] = Gun<Uzi>("Uzi4", weaponsRoot.transform, e, 15, 60, 4, 30, "UziShot").With("uid", 4);
            weapons[5] = Gun<Uzi>("Uzi5", weaponsRoot.transform, e, 20, 70, 5, 40, "UziShot").With("uid", 5);
            // The bazooka holds one rocket at a rate of 0.5.
            weapons[6] = Gun<Bazooka>("Bazooka6", weaponsRoot.transform, e, 100, 100, 0.5f, 1, "BazookaShot").With("uid", 6);
            // The spawn point is 1.2 m ahead of the bazooka. rocketPrefab must already exist,
            // which is why MakeUnits runs first.
            var spawnpoint = Obj("RocketSpawnpoint", weapons[6].transform, new Vector3(0, 0.3f, 1.2f));
            weapons[6].With("rocketPrefab", rocketPrefab).With("rocketSpawnpoint", spawnpoint.transform);

            // As a child, the radar camera stays 60 m above the hero wherever the hero goes.
            var radar = Obj("RadarCamera", hero.transform, new Vector3(0, 60, 0));
            radarCamera = radar.AddComponent<Camera>();
            Obj("MapPoint", hero.transform).AddComponent<MapPoint>().With("staticX", 90f);

            carCamera = Obj("CarCamera").AddComponent<Camera>().gameObject.AddComponent<RCCCarCamera>();
            deathCamera = Hidden("DeathCamera").AddComponent<DeathCameraController>();
            deathCamera.gameObject.AddComponent<Camera>();
            // Program.Screen reads pitch from Camera.main and uses 0 when there is none.
            deathCamera.tag = "MainCamera";

            // minX and maxX are -30 and 40. The jetpack, rope and shoot masks are one value:
            // SolidMask with the Player bit also cleared.
            player = hero.AddComponent<PlayerController>()
                .With("cameraTransform", cameraTransform).With("wallCameraTransform", wallCamera)
                .With("deathCamera", deathCamera).With("rccCamera", carCamera)
                .With("maxSpeed", 6f).With("jetpackSpeed", 15f).With("minX", -30f).With("maxX", 40f)
                .With("ropeHeroObject", body).With("jetpackGameObject", jetpack)
                .With("jetpackLayerMask", SolidMask & ~Mask("Player")).With("landAltitude", 5f)
                .With("jumpForce", 5f).With("groundCheckDistance", 0.8f).With("kickImpulse", 5f).With("ropeHandTransform", ropeHand.transform)
                .With("ropeLayerMask", SolidMask & ~Mask("Player")).With("ropeHitEffectPrefab", e.ropeHit)
                .With("isCaptureCarWithRope", true).With("crosshairTrigger", crosshairTrigger)
                .With("weapons", weapons).With("shootLayerMask", SolidMask & ~Mask("Player"))
                .With("kickIcon", new Sprite("Kick")).With("capsuleCollider", capsule);
            // Added last, because the radar needs the PlayerController that was just created.
            radar.AddComponent<RadarCamera>().With("playerController", player);
        }

        /// <summary>
        /// Buttons and containers from the HUD that MakeManagers hooks to manager methods. The rest
        /// of the HUD goes straight to UiManager.
        /// </summary>
        class Hud
        {
            public GameObject shopButton, shopPanel, slots, weaponPanel, newMission, loseRestart, pauseButton, resume, closeWin, closeShop, mapButton, closeMap, accept, cancel, loadingPanel;
            public Transform slotsParent;
        }

        /// <summary>
        /// This must run after MakeHero, because many buttons here call methods on player.
        /// </summary>
        Hud MakeHud()
        {
            var h = new Hud();
            var canvas = Obj("HUD");
            canvas.AddComponent<Canvas>();
            Obj("EventSystem").AddComponent<EventSystem>();
            var c = canvas.transform;

            var joyCanvas = Obj("JoyCanvas", c);
            var joystick = Obj("Joystick", joyCanvas.transform).AddComponent<Joystick>();
            // The Fly, UseCar and Shop buttons start switched off. UiManager receives each of them
            // to manage.
            var fly = Press("Fly", joyCanvas.transform, player, "ButtonFly").gameObject;
            fly.SetActive(false);
            // The joystick is passed to the player here, since the player was built before the HUD
            // existed.
            player.With("joystick", joystick);

            var walking = Obj("WalkingPanel", c);
            var attack = Press("Attack", walking.transform, player, "ButtonAttack");
            var attackFill = Picture("AttackCooldown", attack.transform);
            // The attack and rope buttons each get a ButtonCooldown driving a fill image placed on
            // the button.
            attack.gameObject.AddComponent<ButtonCooldown>().With("fillImage", attackFill);
            Press("Jump", walking.transform, player, "ButtonJump");
            var rope = Press("Rope", walking.transform, player, "ButtonRope");
            var ropeFill = Picture("RopeCooldown", rope.transform);
            rope.gameObject.AddComponent<ButtonCooldown>().With("fillImage", ropeFill);
            Press("ChangeWeapon", walking.transform, player, "ButtonChangeWeapon");
            var useCar = Press("UseCar", walking.transform, player, "ButtonUseCar").gameObject;
            useCar.SetActive(false);
            var shopButton = h.shopButton = Press("Shop", walking.transform).gameObject;
            shopButton.SetActive(false);
            var weaponIcon = Picture("WeaponIcon", walking.transform);
            var ammoText = Label("AmmoText", walking.transform);

            var flying = Hidden("FlyingPanel", c);
            Label("FlyingHint", flying.transform, "Jetpack");
            var driving = Hidden("DrivingPanel", c);
            Press("ExitCar", driving.transform, player, "ButtonExitCar");
            var drivingCanvas = Hidden("DrivingCanvas", c);
            Label("Pedals", drivingCanvas.transform, "Steer / Gas");
            var climbing = Hidden("ClimbingPanel", c);
            Press("StopClimbing", climbing.transform, player, "ButtonStopClimbing");

            var crosshair = Picture("Crosshair", c, "Crosshair");
            var defaultCrosshair = Picture("DefaultCrosshair", c, "DefaultCrosshair");

            var info = Obj("InfoPanel", c);
            h.newMission = Press("NewMission", info.transform).gameObject;
            h.newMission.SetActive(false);
            var arrow = Hidden("Arrow", info.transform);
            arrow.AddComponent<Image>();
            arrow.AddComponent<Arrow2D>();
            var money = Label("Money", info.transform);
            var moneyAnimator = money.gameObject.AddComponent<Animator>();
            var health = Picture("HealthFill", info.transform);
            var regen = Label("RegenTime", info.transform);
            regen.gameObject.SetActive(false);
            var fuelBar = Obj("FuelBar", info.transform);
            var fuel = Picture("FuelFill", fuelBar.transform);
            var tanks = Label("FuelTanks", fuelBar.transform);
            fuelBar.SetActive(false);
            var loseSpawn = Obj("HpLoseSpawn", info.transform);
            var gainSpawn = Obj("HpGainSpawn", info.transform);
            h.pauseButton = Press("Pause", info.transform).gameObject;
            h.mapButton = Press("Map", info.transform).gameObject;

            var missionPanel = Hidden("MissionPanel", c);
            var missionTitle = Label("MissionTitle", missionPanel.transform);
            h.accept = Press("Accept", missionPanel.transform).gameObject;
            h.cancel = Press("Cancel", missionPanel.transform).gameObject;

            var mapPanel = Hidden("MapPanel", c);
            var mapTitle = Label("MapMissionTitle", mapPanel.transform);
            var mapInfo = Obj("MapMissionInfo", mapPanel.transform);
            Label("MapMissionText", mapInfo.transform, "Find and kill the target");
            h.closeMap = Press("CloseMap", mapPanel.transform).gameObject;

            h.shopPanel = Hidden("ShopPanel", c);
            var shopMoney = Label("ShopMoney", h.shopPanel.transform);
            var viewport = new GameObject("Viewport", typeof(RectTransform));
            viewport.transform.SetParent(h.shopPanel.transform, false);
            h.slotsParent = Obj("Slots", viewport.transform).transform;
            h.closeShop = Press("CloseShop", h.shopPanel.transform).gameObject;

            var losePanel = Hidden("LosePanel", c);
            h.loseRestart = Press("Restart", losePanel.transform).gameObject;
            var winPanel = Hidden("WinPanel", c);
            var reward = Label("Reward", winPanel.transform);
            h.closeWin = Press("CloseWin", winPanel.transform).gameObject;
            var pausePanel = Hidden("PausePanel", c);
            h.resume = Press("Resume", pausePanel.transform).gameObject;

            h.weaponPanel = Hidden("WeaponPanel", c);
            h.slots = Obj("WeaponSlots", h.weaponPanel.transform);
            h.loadingPanel = Hidden("LoadingPanel", c);
            Label("LoadingText", h.loadingPanel.transform, "Loading...");

            // Kept in fields for the ShopManager that MakeManagers builds.
            shopMoneyText = shopMoney;
            viewportTransform = (RectTransform)viewport.transform;
            // Kept in ui, because MakeManagers hooks the pause, resume and win buttons to it.
            ui = Obj("UiManager").AddComponent<UiManager>()
                .With("walkingControlPanel", walking).With("flyingControlPanel", flying)
                .With("drivingControlPanel", driving).With("drivingCanvas", drivingCanvas)
                .With("joyCanvas", joyCanvas).With("climbingControlPanel", climbing)
                .With("attackButton", attack.gameObject).With("useCarButton", useCar)
                .With("ropeButton", rope.gameObject).With("jetpackButton", fly)
                .With("crosshair", crosshair.gameObject).With("defaultCrosshair", defaultCrosshair.gameObject)
                .With("canvas", canvas.GetComponent<Canvas>())
                .With("ammoText", ammoText).With("weaponIconImage", weaponIcon)
                .With("newMissionButton", h.newMission).With("arrow", arrow).With("moneyText", money)
                .With("moneyAnimator", moneyAnimator).With("fillHealth", health).With("regenTimeText", regen)
                .With("fillFuel", fuel).With("fuelBar", fuelBar).With("fuelTanksText", tanks)
                .With("floatingHpLoseTextSpawn", loseSpawn.transform).With("floatingHpGainTextSpawn", gainSpawn.transform)
                .With("floatingHpLoseTextPrefab", hpLosePrefab).With("floatingHpGainTextPrefab", hpGainPrefab)
                .With("missionPanel", missionPanel).With("missionTitle", missionTitle)
                .With("mapPanel", mapPanel).With("mapMissionTitle", mapTitle).With("mapMissionInfoPanel", mapInfo)
                .With("shopPanel", h.shopPanel).With("shopButton", shopButton)
                .With("losePanel", losePanel).With("winPanel", winPanel).With("rewardText", reward)
                .With("pausePanel", pausePanel).With("weaponPanel", h.weaponPanel);
            return h;
        }

        UiManager ui;
        Text shopMoneyText;
        RectTransform viewportTransform;
        GameObject hpLosePrefab, hpGainPrefab;

        /// <summary>
        /// MakeWorld fills these containers and MakeManagers hands them to TrafficManager and
        /// MissionManager.
        /// </summary>
        Transform parkPlaces, waypoints, humanWaypoints, missionPoints;

        /// <summary>
        /// Every manager shares the one Managers object.
        /// </summary>
        void MakeManagers(Hud h, Effects e)
        {
            managers = Obj("Managers");
            var game = managers.AddComponent<GameManager>();
            var loading = managers.AddComponent<LoadingManager>().With("loadingPanel", h.loadingPanel);
            // Restart loads Game again, which runs GameScene.Build once more through the
            // registration in Program.Start.
            h.loseRestart.GetComponent<Button>().Also(loading, "LoadSceneAsync", "Game");
            // Pause both shows the pause panel and pauses; Resume and CloseWin hide their panel
            // and unpause.
            h.pauseButton.GetComponent<Button>().Also(ui, "ShowPausePanel", true).Also(game, "SetPause", true);
            h.resume.GetComponent<Button>().Also(ui, "ShowPausePanel", false).Also(game, "SetPause", false);
            h.closeWin.GetComponent<Button>().Also(ui, "ShowWinPanel", false).Also(game, "SetPause", false);

            // These are parallel arrays of eight. Items 0 to 6 pair with weapons[i] and take that
            // weapon's Capacity as their ammo amount. Item 7, Jetpack Fuel, has no weapon and an
            // amount of 1. Item 0 costs 0.
            string[] names = { "Pistol", "Revolver", "Magnum", "Desert Pistol", "Uzi", "Heavy Uzi", "Bazooka", "Jetpack Fuel" };
            int[] prices = { 0, 300, 600, 900, 1200, 1800, 3000, 500 };
            int[] ammoPrices = { 50, 60, 80, 100, 150, 200, 300, 100 };
            var items = new ShopItem[8];
            for (int i = 0; i < 8; i++)
            {
                items[i] = new ShopItem
                {
                    name = names[i],
                    price = prices[i],
                    ammoPrice = ammoPrices[i],
                    ammoAmount = i < 7 ? weapons[i].Capacity : 1,
                    icon = new Sprite(names[i]),
                    weapon = i < 7 ? weapons[i] : null,
                };
            }
            var shop = managers.AddComponent<ShopManager>().With("moneyText", shopMoneyText).With("items", items)
                .With("slotPrefab", e.shopSlot).With("slotsContainer", h.slotsParent).With("viewportTransform", viewportTransform);
            h.shopButton.GetComponent<Button>().Also(shop, "ButtonShop");
            h.closeShop.GetComponent<Button>().Also(shop, "ButtonClose");

            h.weaponPanel.AddComponent<WeaponPanel>().With("slotPrefab", e.weaponSlot)
                .With("currentWeaponBg", new Sprite("CurrentWeaponBg")).With("weaponBg", new Sprite("WeaponBg"))
                .With("container", h.slots.transform).With("kickSprite", new Sprite("Kick"));

            var missionCamera = Hidden("MissionCamera");
            missionCamera.AddComponent<Camera>();
            // With 12 waypoints 30° apart on a 90 m circle, waypoints 0, 4 and 8 lie 120° apart:
            // at (90, 0), (-45, 77.9) and (-45, -77.9) in x and z.
            var carPoints = new Transform[] { roadWaypoints[0].transform, roadWaypoints[4].transform, roadWaypoints[8].transform };
            // Copies the MissionPoints children in order; MakeWorld creates two of them.
            var missionPointList = new Transform[missionPoints.childCount];
            for (int i = 0; i < missionPointList.Length; i++)
            {
                missionPointList[i] = missionPoints.GetChild(i);
            }
            var mission = managers.AddComponent<MissionManager>().With("missionPoints", missionPointList)
                .With("missionCarPoints", carPoints).With("targetPrefabs", new[] { carPrefab, humanPrefab })
                .With("missionCamera", missionCamera);
            h.newMission.GetComponent<Button>().Also(mission, "GenerateMission");
            h.accept.GetComponent<Button>().Also(mission, "ButtonAcceptMission");
            h.cancel.GetComponent<Button>().Also(mission, "ButtonCancelMission");
            h.mapButton.GetComponent<Button>().Also(mission, "ButtonShowMap");
            h.closeMap.GetComponent<Button>().Also(mission, "ButtonCloseMap");

            // Cars spawn between 40 and 150 m away and pedestrians between 15 and 90 m.
            // destroyDistance is 250. At most 4 moving cars, 3 parked cars and 6 pedestrians are
            // kept.
            managers.AddComponent<TrafficManager>().With("parkPlacesContainer", parkPlaces)
                .With("waypointsContainer", waypoints).With("humanWaypointsContainer", humanWaypoints)
                .With("carPrefabs", new[] { carPrefab }).With("humanPrefabs", new[] { humanPrefab })
                .With("maxMovingCars", 4).With("maxParkedCars", 3).With("maxHumans", 6)
                .With("spawnDistanceMin", 40f).With("spawnDistanceMax", 150f)
                .With("spawnHumanDistanceMin", 15f).With("spawnHumanDistanceMax", 90f)
                .With("destroyDistance", 250f);
            managers.AddComponent<EnemyManager>().With("helicopterPrefab", helicopterPrefab).With("truckPrefab", truckPrefab);
            // ObjectsManager gets an activateDistance of 100 and a checkDistanceDelay of 2 s.
            managers.AddComponent<ObjectsManager>().With("activateDistance", 100f).With("checkDistanceDelay", 2f);
        }

        /// <summary>
        /// The ground is 1 m thick and centred at y = -0.5, so its top is at y = 0. The other boxes
        /// here are offset by half their height so they rest on it: the building (10 m) at 5 and
        /// the tower (30 m) at 15.
        /// </summary>
        void MakeWorld(Effects e)
        {
            var ground = Obj("Ground").Layer("Ground");
            Box(ground, new Vector3(1000, 1, 1000), new Vector3(0, -0.5f, 0));

            building = Obj("Building", null, new Vector3(0, 0, 30)).Layer("Wall", "Wall");
            Box(building, new Vector3(12, 10, 10), new Vector3(0, 5, 0));
            var tower = Obj("Tower", null, new Vector3(-30, 0, 40)).Layer("Wall", "Wall");
            Box(tower, new Vector3(10, 30, 10), new Vector3(0, 15, 0));

            // The water and map volumes are triggers on Ignore Raycast, which SolidMask removes.
            water = Obj("Water", null, new Vector3(-60, 0, -20)).Layer("Ignore Raycast");
            Box(water, new Vector3(30, 2, 30), Vector3.zero, true);
            water.AddComponent<WaterDeath>();

            mapVolume = Obj("MapVolume").Layer("Ignore Raycast");
            // Centred 90 m up and 200 m tall, the volume spans y from -10 to 190 and x and z from
            // -200 to 200.
            Box(mapVolume, new Vector3(400, 200, 400), new Vector3(0, 90, 0), true);
            mapVolume.AddComponent<OutOfMapDeath>();

            shopArea = Obj("ShopArea", null, new Vector3(-10, 1, 0)).Layer("Ignore Raycast");
            Box(shopArea, new Vector3(4, 2, 4), Vector3.zero, true);
            shopArea.AddComponent<ShopActivator>();
            // The shop's map marker, with staticX 90 and isYStatic set.
            Obj("ShopMapPoint", shopArea.transform).AddComponent<MapPoint>().With("staticX", 90f).With("isYStatic", true);

            crate = Crate("Crate", new Vector3(0, 0.5f, -6));
            farCrate = Crate("FarCrate", new Vector3(150, 0.5f, 150));

            // 0.75 is half the height of the car's 1.5 m box.
            parkedCar = Instantiate(carPrefab, null, new Vector3(6, 0.75f, 0));
            parkedCar.name = "ParkedCar";
            parkedCar.GetComponent<CarController>().EnableAi(false);

            waypoints = Obj("Waypoints").transform;
            roadWaypoints = new Waypoint[12];
            for (int i = 0; i < roadWaypoints.Length; i++)
            {
                // The twelve road waypoints lie on a 90 m circle, 30° apart; i = 3 gives a = π/2
                // and the point (0, 0, 90).
                float a = i * Mathf.PI * 2 / roadWaypoints.Length;
                roadWaypoints[i] = Obj("Waypoint" + i, waypoints, new Vector3(90 * Mathf.Cos(a), 0, 90 * Mathf.Sin(a))).AddComponent<Waypoint>();
            }
            // The links are set in a second pass, because each one refers to the next waypoint,
            // which has to exist first. Each waypoint has one neighbour, and the modulo sends 11
            // back to 0, forming a one-way loop.
            for (int i = 0; i < roadWaypoints.Length; i++)
            {
                roadWaypoints[i].With("neighbors", new[] { roadWaypoints[(i + 1) % roadWaypoints.Length] });
            }
            parkPlaces = Obj("ParkPlaces").transform;
            for (int i = 0; i < 6; i++)
            {
                // The half step moves the park places off the road angles: i = 0 is at 30°, (52.0,
                // 0, 30) on a 60 m circle.
                float a = (i + 0.5f) * Mathf.PI * 2 / 6;
                Obj("ParkPlace" + i, parkPlaces, new Vector3(60 * Mathf.Cos(a), 0, 60 * Mathf.Sin(a)));
            }
            humanWaypoints = Obj("HumanWaypoints").transform;
            for (int i = 0; i < 16; i++)
            {
                float a = i * Mathf.PI * 2 / 16;
                // Even points lie on a 25 m circle and odd points on a 45 m one, 22.5° apart, so
                // the path zigzags; i = 0 is at (25, 0, 0).
                float r = i % 2 == 0 ? 25 : 45;
                Obj("HumanWaypoint" + i, humanWaypoints, new Vector3(r * Mathf.Cos(a), 0, r * Mathf.Sin(a)));
            }
            missionPoints = Obj("MissionPoints").transform;
            Obj("MissionPoint0", missionPoints, new Vector3(40, 0, -40));
            Obj("MissionPoint1", missionPoints, new Vector3(-40, 0, -60));

            // The launcher at (20, 1, -20) fires e.round, with fire rate 5 and 10 rounds. Its
            // muzzle points along +z toward the target box 20 m ahead at (20, 0, 0).
            launcher = Obj("Launcher", null, new Vector3(20, 1, -20));
            var muzzle = Obj("LauncherMuzzle", launcher.transform, new Vector3(0, 0, 0.5f));
            launcher.AddComponent<UltraRealLauncherBase>().With("_ammoPrefab", e.round).With("_muzzle", muzzle.transform)
                .With("_fireRate", 5f).With("_rounds", 10);
            launcher.AddComponent<BasicInputExample>();
            var target = Obj("LauncherTarget", null, new Vector3(20, 0, 0));
            Box(target, new Vector3(6, 4, 1), new Vector3(0, 2, 0));

            testObject = Obj("TestCube", null, new Vector3(3, 0.5f, 3));
            // TestActivator is given the test cube as its only test object.
            Obj("TestActivator").AddComponent<TestActivator>().With("testObjects", new[] { testObject });
        }

        /// <summary>
        /// A 1 m cube placed at y = 0.5 rests on the ground. It has 50 health, and debrisPrefab
        /// from MakeEffects is its destruction prefab, so MakeEffects must run first.
        /// </summary>
        GameObject Crate(string name, Vector3 position)
        {
            var go = Obj(name, null, position).Layer("Default", "Destructable");
            Body(go, true);
            Box(go, Vector3.one);
            go.AddComponent<DestructableObject>().With("healthMax", 50).With("destructionPrefab", debrisPrefab)
                .With("destroyAfterDestructTime", 5f).With("destructSound", "BoxBreak");
            return go;
        }
    }
}
