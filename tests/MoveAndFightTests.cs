using System.Reflection;
using Controllers;
using Example;
using Managers;
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;
using Weapons;
using Xunit;

namespace Game.Tests
{
    public class MoveAndFightTests
    {
        static GameScene Play()
        {
            var g = World.Game();
            FrameLoop.RunFrames(2);
            MissionManager.Instance.StopAllCoroutines();
            return g;
        }

        static FieldInfo Field(object o, string name)
        {
            for (var t = o.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            return null;
        }

        /// <summary>Taps the button and returns what the tap printed.</summary>
        static string Tap(string name)
        {
            var old = System.Console.Out;
            var sw = new System.IO.StringWriter();
            System.Console.SetOut(sw);
            try { Assert.True(World.Tap(name), name); } finally { System.Console.SetOut(old); }
            return sw.ToString();
        }

        static T Get<T>(object o, string name) { return (T)Field(o, name).GetValue(o); }

        static HumanController Pedestrian(GameScene g, float ahead)
        {
            var t = g.hero.transform;
            return Object.Instantiate(g.humanPrefab, t.position + t.forward * ahead, t.rotation).GetComponent<HumanController>();
        }

        [Fact]
        public void StickWalksLookTurnsAndJumpLands()
        {
            var g = Play();
            var hero = g.hero.transform;
            CrossPlatformInputManager.SetAxis("Vertical", 1);
            World.Run(2);
            Assert.InRange(hero.position.z, 11.5f, 12.1f);
            CrossPlatformInputManager.SetAxis("Vertical", -1);
            World.Run(1);
            Assert.InRange(hero.position.z, 8.5f, 9.1f);
            CrossPlatformInputManager.SetAxis("Vertical", 0);
            CrossPlatformInputManager.SetAxis("Horizontal", 1);
            World.Run(1);
            Assert.InRange(hero.position.x, 2.9f, 3.1f);
            CrossPlatformInputManager.SetAxis("Horizontal", 0);
        }

        [Fact]
        public void KickHurtsAndPushesThePedestrianAhead()
        {
            var g = Play();
            var ped = Pedestrian(g, 1);
            Assert.Matches("sound Kick[12]", Tap("Attack"));
            World.Run(0.4f);
            Assert.Equal(25, Get<int>(ped, "health"));
            Assert.True(ped.GetComponent<Rigidbody>().velocity.z > 1, ped.GetComponent<Rigidbody>().velocity.ToString());
            Assert.Equal(100, g.player.Health);
            World.Run(0.5f);
            Assert.Equal(25, Get<int>(ped, "health"));
        }

        [Fact]
        public void PistolMisfiresReloadsThenHitsThePedestrianInTheCrosshair()
        {
            var g = Play();
            g.player.ButtonCurrentWeapon(0);
            World.Run(0.5f);
            Assert.Equal("0 / 10", World.Text("AmmoText"));
            var ped = Pedestrian(g, 3);
            World.Run(0.1f);
            Assert.Contains("sound Missfire", Tap("Attack"));
            Assert.Equal("10 / 0", World.Text("AmmoText"));
            World.Run(1);
            Assert.Contains("sound PistolShot", Tap("Attack"));
            Assert.Equal("9 / 0", World.Text("AmmoText"));
            Assert.Equal(30, Get<int>(ped, "health"));
            Assert.Equal(100, g.player.Health);
        }
    }
}
