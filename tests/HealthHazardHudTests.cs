using System.Linq;
using System.Reflection;
using Controllers;
using Example;
using Managers;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using Weapons;
using Xunit;

namespace Game.Tests
{
    public class HealthHazardHudTests
    {
        static T F<T>(object o, string name)
        {
            for (var t = o.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null) return (T)f.GetValue(o);
            }
            return default(T);
        }

        /// <summary>The Game scene started, the first mission taken (no mission panel pauses it).</summary>
        static GameScene Start()
        {
            var g = World.Game();
            PlayerPrefs.SetInt("CurrentMission", 1);
            FrameLoop.RunFrames(1);
            return g;
        }

        static T Ui<T>(string name) where T : Component { return GameObject.Find(name).GetComponent<T>(); }

        /// <summary>Clicks the button and returns what the click printed.</summary>
        static string Tap(string name)
        {
            var old = System.Console.Out;
            var sw = new System.IO.StringWriter();
            System.Console.SetOut(sw);
            World.Tap(name);
            System.Console.SetOut(old);
            return sw.ToString();
        }

        static void Blast(GameScene g)
        {
            Explosion.Explode(g.explosionPrefab, g.hero.transform.position + Vector3.forward * 4, 8, 100, 15, ~LayerMask.GetMask("Triggers", "Ignore Raycast", "PlayerCarTrigger"));
        }

        [Fact]
        public void HitShowsLossThenRegenAndDeathEndsInTheLosePanelThatRestarts()
        {
            var g = Start();
            PlayerPrefs.SetInt("Money", 40);
            Blast(g);
            World.Run(0.05f);
            Assert.Equal(25, g.player.Health);
            Assert.Equal(0.25f, Ui<Image>("HealthFill").fillAmount, 3);
            var text = GameObject.Find("HpLoseText");
            float y = text.transform.position.y;
            Assert.Equal("-75", World.Text("Label"));
            Assert.Equal(Color.red, text.GetComponentInChildren<Text>().color);
            World.Run(0.5f);
            Assert.True(text.transform.position.y > y);
            World.Run(0.6f);
            Assert.False(World.Shown("HpLoseText"));
            World.Run(2f);
            Assert.Matches(@"^11\.[89]s$", World.Text("RegenTime"));
            World.Run(11.9f);
            Assert.Equal(35, g.player.Health);
            Assert.Equal("10", World.Text("Label"));
            Assert.Equal(Color.green, Ui<Text>("Label").color);

            Blast(g);
            var cam = F<DeathCameraController>(g.player, "deathCamera").transform;
            string lose = World.Run(0.05f);
            Assert.Equal("-35", GameObject.Find("HpLoseText").GetComponentInChildren<Text>().text);
            Assert.True(g.hero.GetComponent<Animator>().GetBool("IsDead"));
            Assert.Equal(10, PlayerPrefs.GetInt("AmmoStored0", -1));
            Assert.Equal("0", World.Text("Money"));
            Assert.True(cam.gameObject.activeSelf);
            Assert.True(Vector3.Angle(cam.forward, g.hero.transform.position - cam.position) < 1);
            lose += World.Run(2.85f);
            Assert.False(World.Shown("LosePanel"));
            lose += World.Run(0.2f);
            Assert.True(World.Shown("LosePanel"));
            Assert.Equal(0, Time.timeScale);
            Assert.Contains("ad win", lose);

            Assert.True(World.Tap("Restart"));
            World.Run(0.1f);
            Assert.NotSame(g, GameScene.Current);
            Assert.Equal(100, GameScene.Current.player.Health);
            Assert.Equal(1, Time.timeScale);
        }

        [Theory]
        [InlineData(30, "-30 -30", 300)]
        [InlineData(80, "-80 -20", 200)]
        [InlineData(250, "-100", 200)]
        public void HitShowsDamageCappedAtHealthLeftAndDeathComesOnce(int damage, string texts, int money)
        {
            var g = Start();
            PlayerPrefs.SetInt("Money", 300);
            g.player.Hit(damage, Vector3.zero, false);
            g.player.Hit(damage, Vector3.zero, false);
            FrameLoop.RunFrames(1);
            Assert.Equal(texts, string.Join(" ", Object.FindObjectsOfType<FloatingText>().Select(t => t.text)));
            string output = World.Run(3.1f);
            Assert.Equal(money, GameManager.Money);
            Assert.Equal(money < 300 ? 1 : 0, output.Split('\n').Count(l => l == "ad win"));
        }

        [Theory]
        [InlineData(2.9f, null, 90)]
        [InlineData(3.1f, "11.9s", 90)]
        [InlineData(14.9f, "0.1s", 90)]
        [InlineData(15.1f, null, 100)]
        public void RegenCountdownShowsFromThreeSecondsUntilRegenThenHealthGrows(float after, string shown, int health)
        {
            var g = Start();
            g.player.Hit(10, Vector3.zero, false);
            World.Run(after);
            Assert.Equal(shown, World.Shown("RegenTime") ? World.Text("RegenTime") : null);
            Assert.Equal(health, g.player.Health);
            Assert.Equal(health / 100f, Ui<Image>("HealthFill").fillAmount, 3);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void WaterKillsTheHeroWalkingOrDrivingIn(bool drive)
        {
            var g = Start();
            var car = g.parkedCar.GetComponent<CarController>();
            g.parkedCar.transform.position = new Vector3(-60, 0.75f, -42);
            g.hero.transform.position = new Vector3(drive ? -62.6f : -66, 1, -42);
            World.Run(0.1f);
            Assert.Equal(drive, World.Tap("UseCar"));
            CrossPlatformInputManager.SetAxis("Vertical", 1);
            World.Run(3f);
            Assert.True(g.player.IsDead);
            Assert.Equal(drive, car.IsDead);
            Assert.Contains("ad win", World.Run(3f));
            Assert.True(World.Shown("LosePanel"));
        }

        [Theory]
        [InlineData("pedestrian")]
        [InlineData("car")]
        [InlineData("driven car")]
        public void LeavingTheMapKillsWhatLeavesAndTheHeroDrivingIt(string what)
        {
            var g = Start();
            var body = what == "pedestrian" ? Object.Instantiate(g.humanPrefab, new Vector3(190, 1, 0), Quaternion.identity) : g.parkedCar;
            body.transform.position = what == "driven car" ? new Vector3(2.6f, 0.75f, 0) : new Vector3(190, 1, 0);
            World.Run(0.1f);
            Assert.Equal(what == "driven car", World.Tap("UseCar"));
            World.Run(0.1f);
            body.transform.position = new Vector3(210, 1, 0);
            World.Run(0.1f);
            Assert.True(body.GetComponent<Bot>().IsDead);
            Assert.Equal(what == "driven car", g.player.IsDead);
        }

        [Fact]
        public void ShotsWearAPropDownToDebrisAndOnlyPropsNearTheHeroStayActive()
        {
            var g = Start();
            World.Run(0.1f);
            Assert.True(g.crate.activeSelf);
            Assert.False(g.farCrate.activeSelf);
            g.hero.transform.position = new Vector3(150, 1, 139);
            F<Transform>(g.player, "cameraTransform").localRotation = Quaternion.Euler(7, 0, 0);
            g.player.ButtonCurrentWeapon(0);
            World.Run(2f);
            Assert.True(g.farCrate.activeSelf);
            Assert.False(g.crate.activeSelf);
            var prop = g.farCrate.GetComponent<DestructableObject>();
            var rigid = g.farCrate.GetComponent<Rigidbody>();
            World.Tap("Attack");
            World.Run(1f);
            string sounds = "";
            foreach (int health in new[] { 30, 10, -10 })
            {
                Assert.Equal(health == 30, rigid.isKinematic);
                sounds += Tap("Attack") + World.Run(0.6f);
                Assert.Equal(health, F<int>(prop, "health"));
            }
            Assert.True(rigid.velocity.z > 0);
            Assert.Contains("sound BoxBreak", sounds);
            Assert.True(g.farCrate == null);
            Assert.True(World.Shown("Debris"));
            World.Run(5f);
            Assert.False(World.Shown("Debris"));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CrosshairSitsOnTheNearestBodyInTheTriggerElseTheDefaultOne(bool nearFirst)
        {
            var g = Start();
            g.managers.GetComponent<TrafficManager>().StopAllCoroutines();
            int i = 0;
            foreach (var b in Object.FindObjectsOfType<Bot>()) b.transform.position = new Vector3(100 + 10 * i++, 1, -100);
            World.Run(0.1f);
            Assert.True(World.Shown("DefaultCrosshair"));
            Assert.False(World.Shown("Crosshair"));

            var bots = new Bot[2];
            foreach (int k in nearFirst ? new[] { 0, 1 } : new[] { 1, 0 })
            {
                bots[k] = Object.Instantiate(g.humanPrefab, new Vector3(0, 1, 6 + 6 * k), Quaternion.identity).GetComponent<Bot>();
                World.Run(0.1f);
            }
            foreach (var bot in bots)
            {
                Assert.False(World.Shown("DefaultCrosshair"));
                Assert.True(Vector3.Distance(GameObject.Find("Crosshair").transform.position, Camera.main.WorldToScreenPoint(bot.GetCenter())) < 3);
                ((IHitable)bot).Hit(1000, Vector3.zero, true);
                World.Run(0.1f);
            }
            Assert.True(World.Shown("DefaultCrosshair"));
        }

        [Fact]
        public void HudFollowsMoneyWeaponFuelAndTurnsArrowRadarAndMapPointsAndPausePauses()
        {
            var g = Start();
            GameManager.Instance.AddMoney(120);
            Assert.Equal("120", World.Text("Money"));
            Assert.Equal("Kick", Ui<Image>("WeaponIcon").sprite.name);
            Assert.False(World.Shown("AmmoText"));
            g.player.ButtonCurrentWeapon(0);
            World.Run(0.5f);
            Assert.Equal("Pistol", Ui<Image>("WeaponIcon").sprite.name);
            Assert.Equal("0 / 10", World.Text("AmmoText"));
            Assert.True(World.Shown("Crosshair"));
            PlayerPrefs.SetInt("Owned6", 1);
            g.player.ButtonCurrentWeapon(6);
            World.Run(0.5f);
            Assert.True(World.Shown("DefaultCrosshair"));
            Assert.False(World.Shown("Crosshair"));

            var target = new GameObject("Target").transform;
            UiManager.Instance.ShowArrow(true, target);
            foreach (var (x, z, angle) in new[] { (10f, 0f, -90f), (-10f, -8f, 90f) })
            {
                target.position = new Vector3(x, 2, z);
                World.Run(0.05f);
                Assert.Equal(angle, Mathf.DeltaAngle(0, Ui<Transform>("Arrow").eulerAngles.z), 1);
            }

            Input.SetTouches(new Touch { fingerId = 1, deltaPosition = new Vector2(1, 0) });
            World.Run(0.5f);
            Input.SetTouches();
            var hero = g.hero.transform;
            var radar = g.radarCamera.transform;
            Assert.True(hero.eulerAngles.y > 30);
            Assert.True(Vector3.Angle(radar.forward, Vector3.down) < 0.1f && Vector3.Angle(radar.up, hero.forward) < 0.1f);
            Assert.Equal(hero.eulerAngles.y, Ui<Transform>("MapPoint").eulerAngles.y, 1);
            Assert.Equal(90, Ui<Transform>("MapPoint").eulerAngles.x, 1);
            Assert.True(Quaternion.Angle(Ui<Transform>("ShopMapPoint").rotation, Quaternion.Euler(90, 0, 0)) < 0.1f);
            radar.GetComponent<RadarCamera>().With("rotateRadar", false);
            World.Run(0.05f);
            Assert.True(Vector3.Angle(radar.up, Vector3.forward) < 0.1f);

            Assert.True(World.Tap("Pause"));
            Assert.True(World.Shown("PausePanel"));
            Assert.False(World.Shown("JoyCanvas"));
            Assert.Equal(0, Time.timeScale);
            Assert.True(World.Tap("Resume"));
            Assert.Equal(1, Time.timeScale);
            Assert.True(World.Shown("JoyCanvas"));

            PlayerPrefs.SetInt("Owned7", 1);
            g.player.AddFuel();
            World.Run(0.05f);
            Assert.Equal("1", World.Text("FuelTanks"));
            Assert.Equal(0, Ui<Image>("FuelFill").fillAmount);
            Assert.True(World.Tap("Fly"));
            World.Run(1f);
            Assert.Equal("0", World.Text("FuelTanks"));
            Assert.Equal(0.95f, Ui<Image>("FuelFill").fillAmount, 2);
        }
    }
}
