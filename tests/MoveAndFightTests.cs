/*
 * Covers walking, looking, jumping, the kick, firing, reloading and weapon choice. It also covers
 * the rules beneath them: Weapon's magazine and fire rate, explosion falloff with distance, and
 * PlayerController's pitch clamp. Play builds the scene, optionally grants a weapon with a given
 * load through PlayerPrefs before any frame runs, stops the mission coroutines and draws the
 * weapon. The tests then read health, ammo text and printed "sound ..." lines. ClampAngle is
 * private and is called by reflection.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Controllers;
using Example;
using Managers;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using Weapons;
using Xunit;

namespace Game.Tests
{
    /// <summary>Jobs 2 to 5: walk, look, jump; kick; shoot; choose a weapon; and the rules they rest on.</summary>
    public class MoveAndFightTests
    {
        /// <summary>The Game scene started, no mission offer to pause it; weapon (owned with loaded rounds when loaded >= 0) in hand.</summary>
        static GameScene Play(int weapon = -1, int loaded = -1)
        {
            var g = World.Game();
            // Ownership and load are written before any frame runs.
            if (loaded >= 0)
            {
                PlayerPrefs.SetInt("Owned" + weapon, 1);
                PlayerPrefs.SetInt("AmmoLoaded" + weapon, loaded);
            }
            FrameLoop.RunFrames(2);
            MissionManager.Instance.StopAllCoroutines();
            if (weapon >= 0)
            {
                g.player.ButtonCurrentWeapon(weapon);
                // The weapon is given 0.5 s of game time to come out before the scene is returned.
                World.Run(0.5f);
            }
            return g;
        }

        static object Field(object o, string name, object set = null) { return World.Field(o, name, set); }

        static string Said(Action a) { return World.Printed(a); }

        /// <summary>
        /// The tap must succeed, with the button name as the failure message; only what the tap
        /// printed is returned.
        /// </summary>
        static string TapSays(string name) { return Said(() => Assert.True(World.Tap(name), name)); }

        /// <summary>A pedestrian standing that far ahead of the hero.</summary>
        static HumanController Pedestrian(GameScene g, float ahead)
        {
            var t = g.hero.transform;
            var ped = UnityEngine.Object.Instantiate(g.humanPrefab, t.position + t.forward * ahead, t.rotation);
            // The NavMeshAgent is turned off so it does not steer the pedestrian away from the
            // spot ahead.
            ped.GetComponent<NavMeshAgent>().enabled = false;
            return ped.GetComponent<HumanController>();
        }

        static int Health(Bot b) { return (int)Field(b, "health"); }

        static string Icon() { return GameObject.Find("WeaponIcon").GetComponent<Image>().sprite.name; }

        [Fact]
        public void StickWalksLookTurnsAndPitchesJumpLands()
        {
            var hero = Play().hero.transform;
            CrossPlatformInputManager.SetAxis("Vertical", 1);
            World.Run(2);
            Assert.InRange(hero.position.z, 11.6f, 12.1f);
            CrossPlatformInputManager.SetAxis("Vertical", -1);
            World.Run(1);
            Assert.InRange(hero.position.z, 8.6f, 9.1f);
            CrossPlatformInputManager.SetAxis("Vertical", 0);
            CrossPlatformInputManager.SetAxis("Horizontal", 1);
            World.Run(1);
            Assert.InRange(hero.position.x, 2.7f, 3.1f);
            CrossPlatformInputManager.SetAxis("Horizontal", 0);

            Input.SetTouches(new Touch { fingerId = 1, deltaPosition = new Vector2(30, 0) });
            FrameLoop.RunFrames(1);
            // A 30 px horizontal drag in one frame turns the hero to yaw 35.
            Assert.Equal(35, hero.eulerAngles.y, 1);
            var cam = Camera.main.transform;
            Input.SetTouches(new Touch { fingerId = 1, deltaPosition = new Vector2(0, 30) });
            World.Run(0.2f);
            // Dragging up pitches to 330, i.e. -30, and dragging down to 40, the same limits the
            // ClampAngle rows use.
            Assert.Equal(330, cam.eulerAngles.x, 1);
            Input.SetTouches(new Touch { fingerId = 1, deltaPosition = new Vector2(0, -30) });
            World.Run(0.2f);
            Assert.Equal(40, cam.eulerAngles.x, 1);
            Input.SetTouches();

            World.Run(0.2f);
            World.Tap("Jump");
            World.Run(0.5f);
            // Half a second after the jump, the hero is about 1.2 m above standing height 1. The
            // second tap comes while he is airborne, yet a second later he is back at 1.
            Assert.InRange(hero.position.y, 2.1f, 2.3f);
            World.Tap("Jump");
            World.Run(1);
            Assert.Equal(1, hero.position.y, 1);
        }

        [Fact]
        public void KickHurtsAndPushesThePedestrianAheadThenWaitsForTheCooldown()
        {
            var g = Play();
            var ped = Pedestrian(g, 1);
            int before = Health(ped);
            Assert.Matches("sound Kick[12]", TapSays("Attack"));
            World.Run(0.4f);
            // The kick takes 25 and pushes the pedestrian along +z; the hero's own health is
            // untouched.
            Assert.Equal(before - 25, Health(ped));
            Assert.True(ped.GetComponent<Rigidbody>().velocity.z > 1);
            Assert.Equal(100, g.player.Health);
            // Straight after, both the handler and the button refuse. 2.7 s later the pedestrian
            // has taken nothing more, and by 0.4 + 2.7 = 3.1 s the kick is ready again.
            Assert.Empty(Said(g.player.ButtonAttack));
            Assert.False(World.Tap("Attack"));
            World.Run(2.7f);
            Assert.Equal(before - 25, Health(ped));
            Assert.Contains("sound Kick", TapSays("Attack"));
        }

        [Fact]
        public void PistolMisfiresReloadsThenHitsThePedestrianInTheCrosshair()
        {
            var g = Play(0);
            // The ammo text reads loaded / stored.
            Assert.Equal("0 / 10", World.Text("AmmoText"));
            var ped = Pedestrian(g, 3);
            int before = Health(ped);
            World.Run(0.1f);
            // The first attack with nothing loaded misfires and moves the 10 stored rounds into
            // the magazine.
            Assert.Contains("sound Missfire", TapSays("Attack"));
            Assert.Equal("10 / 0", World.Text("AmmoText"));
            World.Run(1);
            Assert.Contains("sound PistolShot", TapSays("Attack"));
            Assert.Equal("9 / 0", World.Text("AmmoText"));
            // The shot hits the pedestrian 3 m ahead for 20.
            Assert.Equal(before - 20, Health(ped));
        }

        [Fact]
        public void WeaponPanelPausesListsOwnedWeaponsAndItsSlotsArm()
        {
            var g = Play();
            Assert.True(World.Tap("ChangeWeapon"));
            Assert.Equal(0, Time.timeScale);
            var slots = UnityEngine.Object.FindObjectsOfType<WeaponSlot>();
            // The slots list the kick as the current choice with no ammo, then the pistol with its
            // 10 stored rounds.
            Assert.Equal(new[] { "CurrentWeaponBg", "WeaponBg" }, slots.Select(s => s.backgroundImage.sprite.name));
            Assert.Equal(new[] { "", "10" }, slots.Select(s => s.ammoText.text));

            // Choosing a slot closes the panel and resumes time.
            Assert.True(slots[1].GetComponent<Button>().Click());
            Assert.Equal(1, Time.timeScale);
            Assert.False(World.Shown("WeaponPanel"));
            World.Run(0.5f);
            var pistol = ((Weapon[])Field(g.player, "weapons"))[0];
            Assert.True(pistol.gameObject.activeSelf);
            Assert.Equal("Pistol", Icon());
            Assert.Equal("0 / 10", World.Text("AmmoText"));

            World.Tap("ChangeWeapon");
            FrameLoop.RunFrames(1);
            // With the pistol current, tapping WeaponSlot arms the kick again and puts the pistol
            // away.
            Assert.True(World.Tap("WeaponSlot"));
            World.Run(0.5f);
            Assert.Equal(-1, g.player.CurrentWeaponIdx);
            Assert.False(pistol.gameObject.activeSelf);
            Assert.Equal("Kick", Icon());
        }

        [Fact]
        public void WeaponFiresAtItsRateAndMisfiresWhenEmpty()
        {
            var w = ((Weapon[])Field(Play().player, "weapons"))[0];
            // One round and none stored: the first shot spends it, and a shot straight after is
            // refused by the fire rate without a misfire sound. After 0.55 s the empty gun
            // misfires.
            w.Init(1, 0);
            Assert.True(w.Fire(Vector3.forward, false, Vector3.up));
            Assert.DoesNotContain("Missfire", Said(() => Assert.False(w.Fire(Vector3.forward, false, Vector3.up))));
            World.Run(0.55f);
            Assert.Contains("sound Missfire", Said(() => Assert.False(w.Fire(Vector3.forward, false, Vector3.up))));
            Assert.False(w.CanShoot);
            Assert.Equal(0, w.LoadedAmmo);
        }

        [Theory]
        [InlineData(14, 5, null, 10, 5)]
        [InlineData(4, 3, true, 7, 0)]
        [InlineData(4, 20, true, 10, 14)]
        [InlineData(4, 20, false, 10, 10)]
        [InlineData(4, 3, false, 3, 0)]
        public void InitClampsTheMagazineAndReloadTopsUpOrReplaces(int loaded, int stored, bool? add, int nowLoaded, int nowStored)
        {
            var w = ((Weapon[])Field(Play().player, "weapons"))[0];
            // The magazine holds 10, so Init clamps 14 loaded to 10 and leaves 5 stored.
            // Reload(true) tops up from stored: 4 + 3 = 7, or 4 + 6 = 10 leaving 14. Reload(false)
            // drops the magazine and refills from stored: 10 of 20 leaving 10, or all 3 of 3.
            w.Init(loaded, stored);
            if (add != null) w.Reload(add.Value);
            Assert.Equal(nowLoaded, w.LoadedAmmo);
            Assert.Equal(nowStored, w.StoredAmmo);
        }

        [Theory]
        [InlineData(7, 5)]
        [InlineData(3, 3)]
        public void UziAttackSpendsABurstOfAtMostFive(int loaded, int burst)
        {
            Play(4, loaded);
            // One Uzi attack fires at most 5 rounds: 7 loaded leaves 2, and 3 loaded fires all 3.
            string said = TapSays("Attack") + World.Run(0.6f);
            Assert.Equal(burst, Regex.Matches(said, "sound UziShot").Count);
            Assert.Equal((loaded - burst) + " / 0", World.Text("AmmoText"));
        }

        [Fact]
        public void BazookaRocketLeavesAtTheShotEventAndExplodesAtFirstContact()
        {
            var g = Play(6, 1);
            var ped = Pedestrian(g, 12);
            var rocket = UnityEngine.Object.FindObjectOfType<Rocket>();
            // Nothing is printed in the first 0.25 s and the rocket still hangs from the launcher.
            // By 0.35 s the shot sound plays and the rocket has left.
            Assert.Empty(TapSays("Attack") + World.Run(0.25f));
            Assert.NotNull(rocket.transform.parent);
            Assert.Contains("sound BazookaShot", World.Run(0.1f));
            Assert.Null(rocket.transform.parent);
            // Within 2 s it explodes, destroying itself and killing the pedestrian 12 m ahead,
            // while the hero keeps 100.
            Assert.Contains("sound Explosion", World.Run(2));
            Assert.True(rocket == null);
            Assert.True(ped.IsDead);
            Assert.Equal(100, g.player.Health);
            Assert.Equal("0 / 0", World.Text("AmmoText"));
        }

        [Theory]
        [InlineData(0, 100, 0)]
        [InlineData(4, 75, 11.25f)]
        [InlineData(9, 0, 0)]
        public void ExplosionHurtsLessWithDistance(float distance, int damage, float push)
        {
            var g = Play();
            var at = new Vector3(10, 1, -12);
            var ped = UnityEngine.Object.Instantiate(g.humanPrefab, at + Vector3.right * distance, Quaternion.identity).GetComponent<HumanController>();
            // Health is raised to 1000 so even a full 100 hit leaves the pedestrian alive to
            // measure.
            Field(ped, "health", 1000);
            // Radius 8, damage 100, force 15, all layers. At 0 m: full damage and no push. At 4 m:
            // 75 damage and a push of 15 × 0.75 = 11.25 along +x. At 9 m, outside the radius:
            // nothing.
            Explosion.Explode(g.explosionPrefab, at, 8, 100, 15, ~0);
            Assert.Equal(1000 - damage, Health(ped));
            Assert.Equal(push, ped.GetComponent<Rigidbody>().velocity.x, 3);
        }

        [Fact]
        public void ExplosionHitsACarOnceThroughItsBodyAndItsUseTrigger()
        {
            var g = Play();
            var car = UnityEngine.Object.Instantiate(g.carPrefab, new Vector3(14, 1, -12), Quaternion.identity).GetComponent<CarController>();
            Explosion.Explode(g.explosionPrefab, new Vector3(10, 1, -12), 8, 100, 15, ~0);
            // 4 m from the blast gives 75 as above, so 25 left shows a single hit, although the
            // explosion reaches both the car's body and its use trigger.
            Assert.Equal(25, Health(car));
        }

        [Theory]
        [InlineData(20, -10, 10, 10)]
        [InlineData(355, -10, 10, 355)]
        [InlineData(325, -30, 40, 330)]
        [InlineData(45, -30, 40, 40)]
        [InlineData(30, -30, 40, 30)]
        public void ClampAngleKeepsThePitchBetweenItsLimits(float angle, float min, float max, float clamped)
        {
            // ClampAngle is private, so it is fetched with Instance | NonPublic binding and
            // invoked on the live player.
            var m = typeof(PlayerController).GetMethod("ClampAngle", BindingFlags.Instance | BindingFlags.NonPublic);
            // 355 is -5, inside -10..10, and stays 355. 325 is -35, below -30, and becomes 330. 45
            // and 20 are cut to their maxima, 40 and 10.
            Assert.Equal(clamped, (float)m.Invoke(Play().player, new object[] { angle, min, max }), 3);
        }
    }
}
