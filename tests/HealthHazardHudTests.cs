/*
 * Plays the Game scene through damage, regeneration, death and restart, hazard deaths,
 * destructible props, crosshair targeting and the HUD. It checks UI objects looked up by name and
 * the text the game prints. Each test opens with Start, then advances simulated time with
 * World.Run or FrameLoop.RunFrames. World.Run and Tap return what was printed meanwhile, so lines
 * such as "sound ..." and "ad win" are searched for in concatenated output. Private state is read
 * through World.Field, and setup goes through PlayerPrefs keys.
 */
using System;
using System.Linq;
using System.Reflection;
using Controllers;
using Example;
using Managers;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    public class HealthHazardHudTests
    {
        /// <summary>
        /// Casts whatever World.Field returns to T; a cast or unboxing to the wrong type throws
        /// InvalidCastException rather than giving a default.
        /// </summary>
        static T F<T>(object o, string name)
        {
            return (T)World.Field(o, name);
        }

        // The Game scene started, the first mission taken: no mission panel pauses it.
        static GameScene Start()
        {
            var g = World.Game();
            PlayerPrefs.SetInt("CurrentMission", 1);
            // The frame runs only after CurrentMission is written, so anything reading it during
            // that frame sees 1.
            FrameLoop.RunFrames(1);
            return g;
        }

        /// <summary>
        /// GameObject.Find matches only active objects, so asking for a hidden element gives null
        /// and a NullReferenceException here instead of a failed assertion.
        /// </summary>
        static T Ui<T>(string name) where T : Component { return GameObject.Find(name).GetComponent<T>(); }

        static string Tap(string name)
        {
            return World.Printed(() => World.Tap(name));
        }

        [Fact]
        public void HitShowsLossThenRegenAndDeathEndsInTheLosePanelThatRestarts()
        {
            var g = Start();
            PlayerPrefs.SetInt("Money", 40);
            g.player.ButtonCurrentWeapon(0);
            // The blast is 4 m ahead of the hero with radius 8, damage 100 and force 15. At 4 m
            // the explosion theory in the move-and-fight tests gives 75 damage, so full health 100
            // drops to 25. The mask leaves out the Triggers and Ignore Raycast layers.
            Action blast = () => Explosion.Explode(g.explosionPrefab, g.hero.transform.position + Vector3.forward * 4, 8, 100, 15, ~LayerMask.GetMask("Triggers", "Ignore Raycast"));
            blast();
            World.Run(0.05f);
            // 25 health out of 100 shows as a fill of 0.25, compared to three decimals.
            Assert.Equal(0.25f, Ui<Image>("HealthFill").fillAmount, 3);
            var text = GameObject.Find("HpLoseText").GetComponentInChildren<Text>();
            // The text's height is recorded now so the later check can prove it floats upward.
            float y = text.transform.position.y;
            Assert.Equal("-75", text.text);
            Assert.Equal(Color.red, text.color);
            World.Run(0.5f);
            Assert.True(text.transform.position.y > y);
            // By about 3.15 s after the hit, the loss text is gone.
            World.Run(2.6f);
            Assert.False(World.Shown("HpLoseText"));
            // The green "10" appears 0.05 + 0.5 + 2.6 + 11.9 = 15.05 s after the hit. The second
            // blast below shows "-35", which matches health having gone from 25 to 35.
            World.Run(11.9f);
            Assert.Equal("10", World.Text("Label"));
            Assert.Equal(Color.green, Ui<Text>("Label").color);

            blast();
            string lose = World.Run(0.05f);
            Assert.Equal("-35", Ui<FloatingText>("HpLoseText").text);
            Assert.True(g.hero.GetComponent<Animator>().GetBool("IsDead"));
            // Stored pistol ammo, shown as "0 / 10" when the pistol is drawn, is written to prefs
            // at death.
            Assert.Equal(10, PlayerPrefs.GetInt("AmmoStored0", -1));
            // Money 40 falls to 0 here, while the theory below sees 300 become 200 on death.
            Assert.Equal("0", World.Text("Money"));
            var cam = F<DeathCameraController>(g.player, "deathCamera").transform;
            Assert.True(cam.gameObject.activeSelf && Vector3.Angle(cam.forward, g.hero.transform.position - cam.position) < 1);
            // The Attack button still produces a sound after death.
            Assert.Contains("sound", Tap("Attack"));
            // lose keeps every printout since the fatal blast, so the "ad win" can be searched for
            // across all the runs.
            lose += World.Run(2.85f);
            // The lose panel is still hidden 2.9 s after death and shown by 3.1 s, with the game
            // paused at time scale 0.
            Assert.False(World.Shown("LosePanel"));
            lose += World.Run(0.2f);
            Assert.True(World.Shown("LosePanel"));
            Assert.Equal(0, Time.timeScale);
            Assert.Contains("ad win", lose);
            Assert.Contains("sound", Tap("Attack"));

            World.Tap("Restart");
            World.Run(0.1f);
            // Restart loads a fresh scene, so GameScene.Current is no longer the instance returned
            // by Start.
            Assert.NotSame(g, GameScene.Current);
        }

        [Theory]
        [InlineData(30, "-30 -30", 300)]
        [InlineData(80, "-80 -20", 200)]
        [InlineData(250, "-100", 200)]
        public void HitShowsDamageCappedAtHealthLeftAndDeathComesOnce(int damage, string texts, int money)
        {
            var g = Start();
            PlayerPrefs.SetInt("Money", 300);
            // Two equal hits on full health 100. With 30, both show (-30 -30) and 40 is left. With
            // 80, the second shows only the 20 left. With 250, the first shows -100 and the
            // second, on a dead hero, shows nothing.
            g.player.Hit(damage, Vector3.zero, false);
            g.player.Hit(damage, Vector3.zero, false);
            FrameLoop.RunFrames(1);
            Assert.Equal(texts, string.Join(" ", Object.FindObjectsOfType<FloatingText>().Select(t => t.text)));
            // 3.1 s covers the delay before the lose panel and its "ad win".
            string output = World.Run(3.1f);
            Assert.Equal(money, GameManager.Money);
            // Money below 300 means the hero died, which must print exactly one "ad win" line; a
            // survivor prints none.
            Assert.Equal(money < 300 ? 1 : 0, output.Split('\n').Count(l => l == "ad win"));
        }

        [Theory]
        [InlineData(2.9f, null, 90)]
        [InlineData(3.1f, "11.9s", 90)]
        [InlineData(14.9f, "0.1s", 90)]
        [InlineData(15.1f, null, 100)]
        public void RegenCountdownShowsFrom3sUntilRegenThenHealthGrows(float after, string shown, int health)
        {
            var g = Start();
            g.player.Hit(10, Vector3.zero, false);
            // A 10-damage hit leaves 90. The countdown appears only after 3 s and shows the time
            // left until 15 s, e.g. 15 − 3.1 = 11.9 s. Past 15 s it hides and health is back to
            // 100.
            World.Run(after);
            Assert.Equal(shown, World.Shown("RegenTime") ? World.Text("RegenTime") : null);
            Assert.Equal(health / 100f, Ui<Image>("HealthFill").fillAmount, 3);
        }

        [Theory]
        [InlineData("hero")]
        [InlineData("driven car")]
        [InlineData("pedestrian")]
        [InlineData("car")]
        public void WaterOrLeavingTheMapKillsAndKillsTheHeroDrivingIn(string what)
        {
            var g = Start();
            // Only the hero on foot and the car he drives count as the player; a pedestrian or an
            // empty parked car dying must not end the game.
            bool hero = what == "hero" || what == "driven car";
            var body = what == "pedestrian" ? Object.Instantiate(g.humanPrefab) : what == "hero" ? g.hero : g.parkedCar;
            // In the hero cases this spot is overwritten below with one near the parked car.
            // There, UseCar succeeds only when the hero stands at -62.6.
            body.transform.position = new Vector3(190, 1, 0);
            if (hero)
            {
                g.parkedCar.transform.position = new Vector3(-60, 0.75f, -42);
                g.hero.transform.position = new Vector3(what == "hero" ? -66 : -62.6f, 1, -42);
            }
            World.Run(0.1f);
            Assert.Equal(what == "driven car", World.Tap("UseCar"));
            CrossPlatformInputManager.SetAxis("Vertical", 1);
            // Bodies other than the player are moved from x 190 to 210 after a tenth of a second.
            if (!hero) body.transform.position = new Vector3(210, 1, 0);
            var hitable = body.GetComponent<IHitable>();
            // The loop is bounded at 200 frames, so a body that never dies fails the next
            // assertion instead of looping forever.
            for (int n = 0; n < 200 && !hitable.IsDead; n++) FrameLoop.RunFrames(1);
            Assert.True(hitable.IsDead);
            Assert.Equal(hero, g.player.IsDead);
            Assert.Equal(hero, World.Run(3.1f).Contains("ad win"));
            Assert.Equal(hero, World.Shown("LosePanel"));
        }

        [Fact]
        public void ShotsWearAPropDownToDebrisAndOnlyPropsNearTheHeroStayActive()
        {
            var g = Start();
            // The hero is put near the far crate and the camera pitched 7 degrees down before the
            // pistol is drawn.
            g.hero.transform.position = new Vector3(150, 1, 139);
            F<Transform>(g.player, "cameraTransform").localRotation = Quaternion.Euler(7, 0, 0);
            g.player.ButtonCurrentWeapon(0);
            // After 1 s the far crate is still inactive. By 2.1 s it has been switched on and the
            // crate near the start switched off.
            World.Run(1f);
            Assert.False(g.farCrate.activeSelf);
            World.Run(1.1f);
            Assert.True(g.farCrate.activeSelf && !g.crate.activeSelf);
            var prop = g.farCrate.GetComponent<DestructableObject>();
            var rigid = g.farCrate.GetComponent<Rigidbody>();
            // The first attack with an empty pistol misfires and reloads, as the pistol test
            // shows, so every shot in the loop fires.
            World.Tap("Attack");
            World.Run(1f);
            string sounds = "";
            // Each pistol shot takes 20, so the prop goes 50, 30, 10, -10. It is kinematic only
            // until the first hit, and the third shot breaks it.
            foreach (int health in new[] { 30, 10, -10 })
            {
                Assert.Equal(health == 30, rigid.isKinematic);
                sounds += Tap("Attack") + World.Run(0.6f);
                Assert.Equal(health, F<int>(prop, "health"));
            }
            Assert.True(rigid.velocity.z > 0);
            Assert.Contains("sound BoxBreak", sounds);
            // farCrate == null relies on Unity's equality for destroyed objects. The debris left
            // behind is gone after 5 s more.
            Assert.True(g.farCrate == null && World.Shown("Debris"));
            World.Run(5f);
            Assert.False(World.Shown("Debris"));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CrosshairSitsOnTheNearestBodyInTheTriggerElseTheDefaultOne(bool nearFirst)
        {
            var g = Start();
            // With the traffic coroutines stopped, the existing bots are lined up far away at z
            // -100, leaving only the two spawned bodies near the hero.
            g.managers.GetComponent<TrafficManager>().StopAllCoroutines();
            int i = 0;
            foreach (var b in Object.FindObjectsOfType<Bot>()) b.transform.position = new Vector3(100 + 10 * i++, 1, -100);
            var bots = new Bot[2];
            foreach (int k in nearFirst ? new[] { 0, 1 } : new[] { 1, 0 })
            {
                // The bodies stand at z 6 and 12. The spawn order differs between the two cases,
                // so the choice must go by distance, not by arrival.
                bots[k] = Object.Instantiate(g.humanPrefab, new Vector3(0, 1, 6 + 6 * k), Quaternion.identity).GetComponent<Bot>();
                World.Run(0.1f);
            }
            foreach (var bot in bots)
            {
                Assert.False(World.Shown("DefaultCrosshair"));
                // The crosshair must be within 3 screen pixels of the centre of the nearest living
                // body. Each body is then killed so the next one is targeted.
                Assert.True(Vector3.Distance(GameObject.Find("Crosshair").transform.position, Camera.main.WorldToScreenPoint(bot.GetCenter())) < 3);
                ((IHitable)bot).Hit(1000, Vector3.zero, true);
                World.Run(0.1f);
            }
            Assert.True(World.Shown("DefaultCrosshair"));
        }

        [Fact]
        public void HudShowsMoneyWeaponFuelArrowRadarMapPointsAndPause()
        {
            var g = Start();
            GameManager.Instance.AddMoney(120);
            Assert.Equal("120", World.Text("Money"));
            Assert.Equal("Kick", Ui<Image>("WeaponIcon").sprite.name);
            // The kick uses no ammo, so the ammo text is hidden until the pistol is drawn.
            Assert.False(World.Shown("AmmoText"));
            g.player.ButtonCurrentWeapon(0);
            World.Run(0.5f);
            Assert.Equal("Pistol", Ui<Image>("WeaponIcon").sprite.name);
            Assert.Equal("0 / 10", World.Text("AmmoText"));
            Assert.True(World.Shown("Crosshair"));
            PlayerPrefs.SetInt("Owned6", 1);
            // Weapon 6 is drawn only after Owned6 is set; with it, the plain crosshair replaces
            // the aiming one.
            g.player.ButtonCurrentWeapon(6);
            World.Run(0.5f);
            Assert.True(World.Shown("DefaultCrosshair") && !World.Shown("Crosshair"));

            var target = new GameObject("Target").transform;
            UiManager.Instance.ShowArrow(true, target);
            // Each tuple is a target x, a target z and the arrow's expected z angle. DeltaAngle
            // maps eulerAngles' 0..360 into -180..180, so 270 compares as -90.
            foreach (var (x, z, angle) in new[] { (10f, 0f, -90f), (-10f, -8f, 90f) })
            {
                target.position = new Vector3(x, 2, z);
                World.Run(0.05f);
                Assert.Equal(angle, Mathf.DeltaAngle(0, Ui<Transform>("Arrow").eulerAngles.z), 1);
            }

            // A one-pixel horizontal drag held for half a second turns the hero, so the radar must
            // follow his new heading.
            Input.SetTouches(new Touch { fingerId = 1, deltaPosition = new Vector2(1, 0) });
            World.Run(0.5f);
            Input.SetTouches();
            var hero = g.hero.transform;
            var radar = g.radarCamera.transform;
            // The radar looks straight down with its top along the hero's forward. The hero's map
            // marker turns with his yaw, while the shop marker keeps a fixed rotation.
            Assert.True(Vector3.Angle(radar.forward, Vector3.down) < 0.1f && Vector3.Angle(radar.up, hero.forward) < 0.1f);
            Assert.True(Quaternion.Angle(Ui<Transform>("MapPoint").rotation, Quaternion.Euler(90, hero.eulerAngles.y, 0)) < 1);
            Assert.True(Quaternion.Angle(Ui<Transform>("ShopMapPoint").rotation, Quaternion.Euler(90, 0, 0)) < 1);
            // With rotateRadar off, the radar's top points along world +z instead.
            radar.GetComponent<RadarCamera>().With("rotateRadar", false);
            World.Run(0.05f);
            Assert.True(Vector3.Angle(radar.up, Vector3.forward) < 0.1f);

            // Pausing stops time and hides the joystick canvas; Resume restores both.
            World.Tap("Pause");
            Assert.True(World.Shown("PausePanel") && !World.Shown("JoyCanvas"));
            Assert.Equal(0, Time.timeScale);
            World.Tap("Resume");
            Assert.True(World.Shown("JoyCanvas"));
            Assert.Equal(1, Time.timeScale);

            PlayerPrefs.SetInt("Owned7", 1);
            // After Owned7 is set, AddFuel shows one spare tank.
            g.player.AddFuel();
            World.Run(0.05f);
            Assert.Equal("1", World.Text("FuelTanks"));
            // Flying spends the tank into the jetpack. 1 s later, 1 of 20 fuel units is used, a
            // fill of 19 / 20 = 0.95.
            World.Tap("Fly");
            World.Run(1f);
            Assert.Equal("0", World.Text("FuelTanks"));
            Assert.Equal(0.95f, Ui<Image>("FuelFill").fillAmount, 2);
        }
    }
}
