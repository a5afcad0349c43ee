using System.Collections.Generic;
using System.Reflection;
using Controllers;
using Example;
using Gamelogic.Extensions;
using Managers;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using Xunit;
using static Controllers.PlayerController;

namespace Game.Tests
{
    public class JetpackRopeClimbDriveTests
    {
        static object F(object o, string n, object v = null)
        {
            var f = o.GetType().GetField(n, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (v != null) f.SetValue(o, v);
            return f.GetValue(o);
        }

        static void Stick(float x, float y)
        {
            CrossPlatformInputManager.SetAxis("Horizontal", x);
            CrossPlatformInputManager.SetAxis("Vertical", y);
        }

        static GameScene Game()
        {
            var g = World.Game();
            PlayerPrefs.SetInt("CurrentMission", 1);
            FrameLoop.RunFrames(1);
            return g;
        }

        static float Fill(string name) { return GameObject.Find(name).GetComponent<Image>().fillAmount; }

        static Vector3 Pos { get { return GameScene.Current.hero.transform.position; } }

        static void BuyTank()
        {
            GameManager.Money = 500;
            ShopManager.Instance.ButtonBuyItem(7);
        }

        [Fact]
        public void JetpackFliesClimbsTurnsDivesAndTapEndsIt()
        {
            var p = Game().player;
            Assert.False(World.Shown("Fly"));
            BuyTank();
            Assert.True(World.Button("Fly").interactable);
            p.transform.position = new Vector3(-10, 1, 0);
            Stick(0, 1);
            Assert.True(World.Tap("Fly"));
            World.Run(2);
            Assert.Equal(State.Flying, p.CurrentState);
            Assert.True(World.Shown("FlyingPanel"));
            Assert.InRange(Pos.z, 29.5f, 30.5f);
            Assert.InRange(Pos.y, 15.5f, 16.5f);
            Assert.Equal("0", World.Text("FuelTanks"));
            Assert.InRange(Fill("FuelFill"), 0.89f, 0.91f);
            Stick(1, 0);
            World.Run(1);
            var e = p.transform.eulerAngles;
            Assert.InRange(e.y, 45, 55);
            Assert.InRange(e.z, 319, 321);
            float y = Pos.y;
            Stick(0, -1);
            World.Run(1);
            Assert.InRange(y - Pos.y, 7f, 8f);
            Assert.True(World.Tap("Fly"));
            World.Run(0.1f);
            Assert.Equal(State.Walking, p.CurrentState);
            Assert.True(World.Shown("WalkingPanel"));
        }

        [Theory]
        [InlineData(50, 0, 10f, 0, 1f, true, 9f, 0)]     // fuel falls by 1 a second
        [InlineData(50, 0, 0.5f, 1, 1f, true, 19.5f, 0)] // an empty tank takes a spare
        [InlineData(50, 0, 0.5f, 0, 1f, false, 0f, 0)]   // none left: walks
        [InlineData(99, 0, 10f, 0, 1f, true, 9f, 0)]     // ceiling at 100
        [InlineData(3, 0, 10f, 0, 0.9f, true, 9.1f, 0)]  // ground below in the first second
        [InlineData(3, 0, 10f, 0, 1.2f, false, 8.8f, 0)] // ground below after it: lands
        [InlineData(8, 10, 10f, 0, 1.2f, false, 8.8f, 0)] // the wall 2 m ahead: lands
        public void JetpackFuelTanksCeilingAndLanding(float y, float z, float fuel, int tanks, float seconds, bool flying, float fuelLeft, int tanksLeft)
        {
            var p = Game().player;
            BuyTank();
            F(p, "jetpackFuel", fuel);
            F(p, "jetpackTanks", tanks);
            p.transform.position = new Vector3(0, y, z);
            Stick(0, y > 90 ? 1 : 0);
            World.Tap("Fly");
            World.Run(seconds);
            Assert.Equal(flying ? State.Flying : State.Walking, p.CurrentState);
            Assert.InRange(Pos.y, 0, 100.2f);
            if (flying)
            {
                Assert.InRange(Fill("FuelFill") * 20, fuelLeft - 0.1f, fuelLeft + 0.1f);
                Assert.Equal(tanksLeft.ToString(), World.Text("FuelTanks"));
            }
        }

        static ButtonCooldown RopeCooldown { get { return World.Button("Rope").GetComponent<ButtonCooldown>(); } }

        [Fact]
        public void RopeAtTheStartPullsTheParkedCarCloseAndCoolsDown()
        {
            var g = Game();
            var p = g.player;
            p.ButtonCurrentWeapon(0);
            World.Run(0.5f);
            Assert.True(World.Tap("Rope"));
            Assert.Equal(-1, p.CurrentWeaponIdx);
            Assert.Contains("sound Whip", World.Run(0.4f));
            Assert.NotEqual(Vector3.zero, p.GetComponent<LineRenderer>().GetPosition(1));
            World.Run(1);
            Assert.InRange(Vector3.Distance(g.parkedCar.transform.position, Pos), 3f, 4f);
            Assert.False(World.Button("Rope").interactable);
            Assert.Equal(6, RopeCooldown.Cooldown);
            World.Run(5);
            Assert.True(World.Button("Rope").interactable);
        }

        [Theory]
        [InlineData("Human")]
        [InlineData("Helicopter")]
        [InlineData("Truck")]
        [InlineData("Car")]
        [InlineData("")]
        public void RopeHitsPullsCapturesOrMisses(string kind)
        {
            var g = Game();
            var p = g.player;
            g.parkedCar.transform.position += Vector3.back * 20;
            var traffic = TrafficManager.Instance;
            GameObject target = null;
            if (kind == "Car")
            {
                target = ((List<CarController>)F(traffic, "cars"))[0].gameObject;
                target.transform.position = new Vector3(0, 0.75f, 12);
            }
            else if (kind == "") p.transform.rotation = Quaternion.Euler(0, 180, 0);
            else
            {
                var prefab = kind == "Human" ? g.humanPrefab : kind == "Helicopter" ? g.helicopterPrefab : g.truckPrefab;
                target = Object.Instantiate(prefab, new Vector3(0, kind == "Helicopter" ? 3 : 1, 10), Quaternion.identity);
                target.GetComponent<Bot>().enabled = kind == "Human";
            }
            var start = target == null ? Vector3.zero : target.transform.position;
            World.Run(0.1f);
            World.Tap("Rope");
            string heard = "";
            float far = 0, near = 99;
            for (int i = 1; i <= 240; i++)
            {
                heard += World.Run(1 / 60f);
                var head = F(p, "ropeHead") as Transform;
                if (head != null) far = Mathf.Max(far, Vector3.Distance(head.position, Camera.main.transform.position));
                if (target != null) near = Mathf.Min(near, Vector3.Distance(target.transform.position, Pos));
            }
            Assert.Equal(kind == "" ? 2 : 6, RopeCooldown.Cooldown);
            Assert.True(F(p, "ropeHead") as Object == null);
            Assert.Equal(State.Walking, p.CurrentState);
            var bot = kind == "" ? null : target.GetComponent<Bot>();
            if (kind == "") Assert.InRange(far, 49, 52);
            else if (kind == "Car")
            {
                Assert.InRange(near, 3f, 4f);
                Assert.Contains(bot as CarController, (List<CarController>)F(traffic, "carsParked"));
                var walkers = (List<HumanController>)F(traffic, "humans");
                Assert.Single(Object.FindObjectsOfType<HumanController>(), h => !walkers.Contains(h));
            }
            else
            {
                Assert.Contains("sound KickHit", heard);
                Assert.Equal((int)F(bot, "healthMax") - 25, (int)F(bot, "health"));
                if (kind == "Truck") Assert.InRange(Vector3.Distance(target.transform.position, start), 0.5f, 3.7f);
            }
        }
    }
}
