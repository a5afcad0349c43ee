/*
 * Checks the traffic, mission and enemy managers in the Game scene. This covers cars and
 * pedestrians spawning, driving, walking and being removed, how spawn points and pedestrian
 * waypoints are chosen, and the mission flow from offer to paid reward. It also covers the trucks,
 * soldiers and helicopters that kills bring in. Private fields are read through World.Field,
 * private methods are invoked with the All flags, and the `cars ` line of Program.Screen gives the
 * live counts.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Controllers;
using Example;
using Managers;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    public class TrafficMissionEnemyTests
    {
        /// <summary>
        /// Instance members of any visibility, so GetMethod can find TrafficManager's private spawn
        /// methods and its sorting coroutine.
        /// </summary>
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        static object F(object o, string name) { return World.Field(o, name); }

        /// <summary>
        /// A private list field of TrafficManager, read as IList so it can be counted, cleared and
        /// indexed without naming its element type.
        /// </summary>
        static IList L(string name) { return (IList)F(TrafficManager.Instance, name); }

        /// <summary>
        /// The first screen line that starts with `cars `. It holds the car, pedestrian, truck,
        /// soldier and helicopter counts.
        /// </summary>
        static string Counts() { return Program.Screen().Split('\n').First(l => l.StartsWith("cars ")); }

        /// <summary>
        /// The bot the current mission asks the player to kill, reached through two private fields.
        /// </summary>
        static Bot Target() { return (Bot)F(F(MissionManager.Instance, "currentMission"), "target"); }

        static Vector3 At(string name) { return GameObject.Find(name).transform.position; }

        [Fact]
        public void TrafficComesOneATickToItsCapsDrivesWalksLosesFarAndDead()
        {
            var g = World.Game();
            PlayerPrefs.SetInt("CurrentMission", 1);
            World.Run(0.1f);
            // Right after loading there are 3 cars and 1 pedestrian. Six seconds later there are 8
            // cars and 6 pedestrians.
            Assert.StartsWith("cars 3, pedestrians 1,", Counts());
            World.Run(6);
            Assert.StartsWith("cars 8, pedestrians 6,", Counts());
            var cars = L("cars");
            var humans = L("humans").Cast<HumanController>().ToList();
            // Each car points within 20 degrees of its next waypoint and moves faster than 7 m/s.
            foreach (CarController car in cars)
            {
                var next = ((Waypoint)F(car, "nextWaypoint")).transform.position;
                Assert.True(Vector3.Angle(car.transform.forward, next - car.transform.position) < 20);
                Assert.True(car.GetComponent<Rigidbody>().velocity.magnitude > 7);
            }
            var was = humans.Select(h => h.transform.position).ToList();
            World.Run(1);
            // Every pedestrian moved more than a metre in one second.
            Assert.All(humans, h => Assert.True(Vector3.Distance(h.transform.position, was[humans.IndexOf(h)]) > 1));
            ((IHitable)cars[0]).Hit(1000, Vector3.zero, false);
            humans[0].Hit(1000, Vector3.zero, false);
            // A tenth of a second after a car and a pedestrian are killed, the lists hold 3 cars
            // and 5 pedestrians.
            World.Run(0.1f);
            Assert.Equal(3, cars.Count);
            Assert.Equal(5, L("humans").Count);
            // Remembers a car beyond x 40. After the hero moves to x -190 for 3.1 s, that car
            // compares equal to null, Unity's test for a destroyed object, and every remaining car
            // is within 250 m of the hero.
            var far = cars.Cast<CarController>().First(c => c.transform.position.x > 40);
            g.hero.transform.position = new Vector3(-190, 1, 0);
            World.Run(3.1f);
            Assert.True(far == null);
            Assert.All(cars.Cast<CarController>(), c => Assert.True(Vector3.Distance(c.transform.position, g.hero.transform.position) < 250));
        }

        /// <summary>
        /// Each row places the hero at z and sorts the spawn points. It then stands a pedestrian
        /// gap metres above the nearest point. At a smaller gap the spawn moves on to another
        /// point, and at a larger one the nearest point is used. At z -250 no car spawns. The row
        /// pairs bracket each distance: 29.5 and 30.5 m for moving cars, 14.5 and 15.5 for parked
        /// cars, 9.5 and 10.5 for pedestrians.
        /// </summary>
        [Theory]
        [InlineData("SpawnMovingCar", "cars", -20, "Waypoint10", 29.5f, "Waypoint9")]
        [InlineData("SpawnMovingCar", "cars", -20, "Waypoint10", 30.5f, "Waypoint10")]
        [InlineData("SpawnMovingCar", "cars", -250, "Waypoint9", 99, null)]
        [InlineData("SpawnParkedCar", "carsParked", -20, "ParkPlace4", 14.5f, "ParkPlace5")]
        [InlineData("SpawnParkedCar", "carsParked", -20, "ParkPlace4", 15.5f, "ParkPlace4")]
        [InlineData("SpawnHuman", "humans", -20, "HumanWaypoint13", 9.5f, "HumanWaypoint0")]
        [InlineData("SpawnHuman", "humans", -20, "HumanWaypoint13", 10.5f, "HumanWaypoint13")]
        public void TrafficSpawnsAtTheNearestClearPointInItsWindow(string spawn, string list, float z, string nearest, float gap, string expected)
        {
            var g = World.Game();
            FrameLoop.RunFrames(1);
            var tm = TrafficManager.Instance;
            // Stops the manager's own coroutines and destroys every bot, so only the direct spawn
            // call below can add to the list.
            tm.StopAllCoroutines();
            foreach (var b in Object.FindObjectsOfType<Bot>()) Object.Destroy(b.gameObject);
            FrameLoop.RunFrames(1);
            // Empties both lists of recently used points, so no point is left out for having been
            // used.
            L("recentlySpawnedWaypoints").Clear();
            L("recentlyHumanWaypoints").Clear();
            // Nearest from z -20: road point 68 m, park place 41, pedestrian points 8, 11 (too near), 23.
            g.hero.transform.position = new Vector3(10, 1, z);
            ((IEnumerator)typeof(TrafficManager).GetMethod("SortCoroutine", All).Invoke(tm, null)).MoveNext();
            // A pedestrian's feet gap metres over the nearest point.
            Object.Instantiate(g.humanPrefab, At(nearest) + Vector3.up * (gap + 0.9f), Quaternion.identity);
            int before = L(list).Count;
            // Calls the private spawn method directly instead of waiting for the manager's timing.
            typeof(TrafficManager).GetMethod(spawn, All).Invoke(tm, null);
            Assert.Equal(before + (expected == null ? 0 : 1), L(list).Count);
            // A spawned object stands one metre above its chosen point.
            if (expected != null) Assert.Equal(At(expected) + Vector3.up, ((Component)L(list)[before]).transform.position);
        }

        [Theory]
        [InlineData(23, "HumanWaypoint1 HumanWaypoint15")]
        [InlineData(-380, "HumanWaypoint7 HumanWaypoint9")]
        [InlineData(300, "")]
        public void NextHumanWaypointIsAheadNotTooNearOrFar(float x, string expected)
        {
            World.Game();
            FrameLoop.RunFrames(1);
            // Fifty calls from x on the z 0 line, facing +x, collect every waypoint the choice can
            // return. At x 23 two points qualify, at -380 two others do, and at 300 none do, so
            // every call returns null there.
            var names = Enumerable.Range(0, 50)
                .Select(i => TrafficManager.Instance.GetNextHumanWaypoint(new Vector3(x, 0, 0), Vector3.right))
                .Where(t => t != null).Select(t => t.name).Distinct().OrderBy(n => n, StringComparer.Ordinal);
            Assert.Equal(expected, string.Join(" ", names));
        }

        [Fact]
        public void FirstMissionComesByItselfItsKillWinsTheReward()
        {
            World.Game();
            // Runs up to 30 seconds, until the first mission offer pauses the game.
            for (int i = 0; i < 30 && Time.timeScale > 0; i++) World.Run(1);
            Assert.Equal(0, Time.timeScale);
            Assert.Equal("Mission: 1", World.Text("MissionTitle"));
            var target = Target();
            // The target stands one metre above one of the two mission points, and the mission
            // camera faces it to within one degree.
            Assert.Contains(new[] { "MissionPoint0", "MissionPoint1" }, p => Vector3.Distance(At(p) + Vector3.up, target.transform.position) < 0.1f);
            var cam = ((GameObject)F(MissionManager.Instance, "missionCamera")).transform;
            Assert.True(cam.gameObject.activeSelf);
            Assert.True(Vector3.Angle(cam.forward, target.transform.position - cam.position) < 1);
            Assert.True(World.Tap("Accept"));
            Assert.Equal(1, Time.timeScale);
            Assert.True(World.Shown("Arrow"));
            Assert.Same(target.transform, Object.FindObjectOfType<Arrow2D>().targetTransform);
            ((IHitable)target).Hit(1000, Vector3.zero, true);
            // The kill hides the arrow at once. The win panel appears between 1.9 and 2.1 s later,
            // with the 300 reward paid and the Win sound and win ad lines printed.
            Assert.False(World.Shown("Arrow"));
            World.Run(1.9f);
            Assert.False(World.Shown("WinPanel"));
            string said = World.Run(0.2f);
            Assert.True(World.Shown("WinPanel"));
            Assert.Equal("300", World.Text("Reward"));
            Assert.Equal(300, GameManager.Money);
            Assert.Contains("sound Win", said);
            Assert.Contains("ad win", said);
        }

        [Fact]
        public void LaterMissionsByButtonCancelMapAndRewardPaidOnce()
        {
            World.Game();
            PlayerPrefs.SetInt("CurrentMission", 2);
            // With mission 2 saved, the offer is mission 3. Before any mission is accepted, the
            // map shows no mission info.
            GameManager.Money = 1000;
            Assert.True(World.Tap("Map"));
            Assert.False(World.Shown("MapMissionInfo"));
            Assert.True(World.Tap("CloseMap"));
            // Waits up to 60 s for the NewMission button in each of two rounds. The first offer is
            // cancelled, which keeps mission 2, destroys its target and unpauses the game. The
            // second offer is accepted.
            for (int round = 0; round < 2; round++)
            {
                for (int i = 0; i < 60 && !World.Shown("NewMission"); i++) World.Run(1);
                Assert.True(World.Tap("NewMission"));
                Assert.Equal("Mission: 3", World.Text("MissionTitle"));
                if (round == 0)
                {
                    var dropped = Target();
                    Assert.True(World.Tap("Cancel"));
                    World.Run(0.1f);
                    Assert.Equal(2, MissionManager.Instance.MissionNumber);
                    Assert.True(dropped == null);
                    Assert.Equal(1, Time.timeScale);
                }
            }
            Assert.True(World.Tap("Accept"));
            // With a mission accepted, the map pauses the game, shows the mission info and turns
            // on the mission camera. Closing the map undoes all three.
            Assert.True(World.Tap("Map"));
            Assert.Equal(0, Time.timeScale);
            Assert.True(World.Shown("MapMissionInfo"));
            var missionCamera = (GameObject)F(MissionManager.Instance, "missionCamera");
            Assert.True(missionCamera.activeSelf);
            Assert.True(World.Tap("CloseMap"));
            Assert.Equal(1, Time.timeScale);
            Assert.False(missionCamera.activeSelf);
            var target = (IHitable)Target();
            // Two killing hits pay the 500 reward only once: 1000 + 500 = 1500.
            target.Hit(1000, Vector3.zero, false);
            target.Hit(1000, Vector3.zero, false);
            World.Run(2.1f);
            Assert.Equal("500", World.Text("Reward"));
            Assert.True(World.Tap("CloseWin"));
            World.Run(3);
            Assert.Equal(1500, GameManager.Money);
        }

        [Fact]
        public void KillsCallInTruckAndHelicopterSoldiersShootPayAndReturn()
        {
            var g = World.Game();
            PlayerPrefs.SetInt("CurrentMission", 1);
            World.Run(1);
            var em = EnemyManager.Instance;
            foreach (var car in Object.FindObjectsOfType<CarController>())
                if (em.HelicoptersCount < 1) car.Hit(1000, Vector3.zero, true);
            Assert.Equal(1, em.TrucksCount);
            World.Run(5);
            // Five seconds later there are 3 soldiers and one helicopter above 10 m, and the
            // player has taken damage but is still alive.
            Assert.EndsWith("trucks 1, soldiers 3, helicopters 1", Counts());
            Assert.InRange(g.player.Health, 1, 90);
            var heli = Object.FindObjectOfType<HelicopterController>();
            Assert.True(heli.transform.position.y > 10);
            // Killing a soldier pays 100 at once.
            Object.FindObjectOfType<SoldierController>().Hit(1000, Vector3.zero, true);
            Assert.Equal("100", World.Text("Money"));
            // After the hero moves to (40, 1, 0) and then to (40, 1, 70), no soldiers remain while
            // the truck and the helicopter stay.
            g.hero.transform.position = new Vector3(40, 1, 0);
            World.Run(3);
            g.hero.transform.position = new Vector3(40, 1, 70);
            World.Run(4);
            Assert.EndsWith("trucks 1, soldiers 0, helicopters 1", Counts());
            Object.FindObjectOfType<MilitaryTruckController>().Hit(1000, Vector3.zero, true);
            heli.Hit(1000, Vector3.zero, true);
            Assert.Equal(0, em.TrucksCount + em.HelicoptersCount);
        }

        /// <summary>
        /// With the hero at z 0 the enemy spawns 50 m behind, at -50. At z -470 it spawns 50 m
        /// ahead, at -420. It always faces the hero, so its forward z has the sign of z - spawnZ,
        /// and it is counted until it is killed.
        /// </summary>
        [Theory]
        [InlineData(false, 0, -50)]
        [InlineData(false, -470, -420)]
        [InlineData(true, 0, -50)]
        [InlineData(true, -470, -420)]
        public void EnemiesSpawnBehindElseAheadFacingHeroCountedTillDead(bool heli, float z, float spawnZ)
        {
            var g = World.Game();
            FrameLoop.RunFrames(1);
            g.hero.transform.position = new Vector3(0, 1, z);
            var em = EnemyManager.Instance;
            if (heli) em.SpawnHelicopter(); else em.SpawnMilitaryTruck();
            Bot bot = heli ? Object.FindObjectOfType<HelicopterController>() : Object.FindObjectOfType<MilitaryTruckController>();
            Assert.Equal(new Vector3(0, 0, spawnZ), bot.transform.position);
            Assert.Equal(Mathf.Sign(z - spawnZ), bot.transform.forward.z, 3);
            Assert.Equal(1, em.TrucksCount + em.HelicoptersCount);
            ((IHitable)bot).Hit(1000, Vector3.zero, false);
            Assert.Equal(0, em.TrucksCount + em.HelicoptersCount);
        }
    }
}
