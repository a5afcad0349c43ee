/*
 * Exercises the hero's movement modes: jetpack flight with fuel and spare tanks, the rope that
 * pulls bodies or the hero, wall climbing, and driving and leaving cars. Game starts the scene
 * past the mission offer. Stick sets the virtual joystick and then advances time; the input stays
 * set until the next Stick call, so later runs keep moving. Private fields such as jetpackFuel,
 * state, ropeHead and the traffic lists are read or written through World.Field. Fuel is read back
 * from the HUD fill bar, scaled to 20 units.
 */
using System.Collections.Generic;
using System.Linq;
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

namespace Game.Tests;

public class JetpackRopeClimbDriveTests
{
    /// <summary>
    /// Reads field n, or writes v into it when v is given. A null v always means a read, so a field
    /// cannot be cleared through this helper.
    /// </summary>
    static object F(object o, string n, object v = null) => World.Field(o, n, v);

    /// <summary>
    /// The axes stay as set after this returns, so they keep steering any later World.Run until
    /// changed.
    /// </summary>
    static void Stick(float x, float y, float seconds = 0)
    {
        CrossPlatformInputManager.SetAxis("Horizontal", x);
        CrossPlatformInputManager.SetAxis("Vertical", y);
        World.Run(seconds);
    }

    static GameScene Game()
    {
        var g = World.Game();
        PlayerPrefs.SetInt("CurrentMission", 1); // no mission panel
        FrameLoop.RunFrames(1);
        return g;
    }

    static Vector3 Pos => GameScene.Current.hero.transform.position;
    /// <summary>
    /// The fuel bar holds 20 units, so a fill of 0.9 reads as 18.
    /// </summary>
    static float Fuel => GameObject.Find("FuelFill").GetComponent<Image>().fillAmount * 20;
    static ButtonCooldown RopeCooldown => World.Button("Rope").GetComponent<ButtonCooldown>();
    static T Traffic<T>(string list) => (T)F(TrafficManager.Instance, list);
    /// <summary>
    /// Drivers thrown from a taken car are counted as dead humans no longer in the traffic
    /// manager's "humans" list.
    /// </summary>
    static int ThrownDrivers => Object.FindObjectsOfType<HumanController>().Count(h => h.IsDead && !Traffic<List<HumanController>>("humans").Contains(h));

    /// <summary>
    /// Sets money to 500 before buying shop item 7, the tank that makes Fly available.
    /// </summary>
    static void BuyTank() { GameManager.Money = 500; ShopManager.Instance.ButtonBuyItem(7); }

    [Fact]
    public void JetpackFliesClimbsTurnsDivesAndTapEndsIt()
    {
        var p = Game().player;
        Assert.False(World.Shown("Fly"));
        BuyTank();
        Assert.True(World.Button("Fly").interactable);
        // From x -10 with the stick forward, 2 s of flight carry the hero to about z 30 and y 16.
        p.transform.position = new Vector3(-10, 1, 0);
        Stick(0, 1);
        Assert.True(World.Tap("Fly"));
        World.Run(2);
        Assert.True(p.CurrentState == State.Flying && World.Shown("FlyingPanel"));
        Assert.InRange(Pos.z, 29.5f, 30.5f);
        Assert.InRange(Pos.y, 15.5f, 16.5f);
        // Taking off spends the only tank, so the counter reads 0, and 2 s at 1 unit a second
        // leave 18 of 20.
        Assert.Equal("0", World.Text("FuelTanks"));
        Assert.InRange(Fuel, 17.9f, 18.1f);
        Stick(1, 0, 1);
        // Holding the stick right for 1 s yaws him about 50 degrees and banks him to about 320,
        // i.e. 40 degrees over.
        Assert.InRange(p.transform.eulerAngles.y, 45, 55);
        Assert.InRange(p.transform.eulerAngles.z, 319, 321);
        float y = Pos.y;
        // Holding the stick back dives, losing 7 to 8 m in a second.
        Stick(0, -1, 1);
        Assert.InRange(y - Pos.y, 7f, 8f);
        Assert.True(World.Tap("Fly"));
        World.Run(0.1f);
        Assert.True(p.CurrentState == State.Walking && World.Shown("WalkingPanel"));
    }

    [Theory]
    [InlineData(50, 0, 10, 0, 1, 9)]       // 1 fuel a second
    [InlineData(50, 0, 0.5f, 1, 1, 19.5f)] // spare tank in
    [InlineData(50, 0, 0.5f, 0, 1, -1)]    // none left: walks
    [InlineData(99, 0, 10, 0, 1, 9)]       // ceiling 100
    [InlineData(3, 0, 10, 0, 0.9f, 9.1f)]  // ground below, first second
    [InlineData(3, 0, 10, 0, 1.2f, -1)]    // ground below: lands
    [InlineData(8, 10, 10, 0, 1.2f, -1)]   // wall 2 m ahead: lands
    public void JetpackFuelTanksCeilingAndLanding(float y, float z, float fuel, int tanks, float seconds, float fuelLeft)
    {
        var p = Game().player;
        BuyTank();
        // Fuel and tank count are written directly before take-off, so each case starts from its
        // own reserve.
        F(p, "jetpackFuel", fuel);
        F(p, "jetpackTanks", tanks);
        p.transform.position = new Vector3(0, y, z);
        Stick(0, y > 90 ? 1 : 0);
        World.Tap("Fly");
        World.Run(seconds);
        // fuelLeft -1 marks the cases that must end on foot. With 0.5 fuel and one tank, the spare
        // refills the jetpack when it runs dry: 0.5 + 20 − 1 = 19.5 after 1 s.
        Assert.Equal(fuelLeft > 0 ? State.Flying : State.Walking, p.CurrentState);
        // Only the ceiling case pushes forward, and every case must keep the hero between the
        // ground and 100.2 m.
        Assert.InRange(Pos.y, 0, 100.2f);
        // Fuel is checked only while still flying, and by then any spare tank has been used, so
        // the counter reads 0.
        if (fuelLeft > 0) Assert.True(Mathf.Abs(Fuel - fuelLeft) < 0.1f && World.Text("FuelTanks") == "0");
    }

    [Fact]
    public void RopeAtTheStartPullsTheParkedCarCloseAndCoolsDown()
    {
        var g = Game(); var p = g.player;
        p.ButtonCurrentWeapon(0);
        World.Run(0.5f);
        Assert.True(World.Tap("Rope"));
        // Throwing the rope puts the weapon away (index -1).
        Assert.Equal(-1, p.CurrentWeaponIdx);
        Assert.Contains("sound Whip", World.Run(0.4f));
        // The line renderer's far end moves off the origin once the rope is out.
        Assert.NotEqual(Vector3.zero, p.GetComponent<LineRenderer>().GetPosition(1));
        World.Run(1);
        // The parked car ends 3 to 4 m from the hero, and the button's 6 s cooldown starts.
        Assert.InRange(Vector3.Distance(g.parkedCar.transform.position, Pos), 3f, 4f);
        Assert.True(!World.Button("Rope").interactable && RopeCooldown.Cooldown == 6);
        // At 0.4 + 1 + 5 = 6.4 s after the throw, the button works again.
        World.Run(5);
        Assert.True(World.Button("Rope").interactable);
    }

    [Theory]
    [InlineData("Human")]
    [InlineData("Helicopter")]
    [InlineData("Truck")]
    [InlineData("Car")] // a moving traffic car
    [InlineData("")]    // nothing: a miss
    public void RopeHitsPullsCapturesOrMisses(string kind)
    {
        var g = Game(); var p = g.player;
        // The parked car is moved 20 m back, or 100 m aside for a miss, where the hero also turns
        // round to face away.
        g.parkedCar.transform.position += kind == "" ? Vector3.right * 100 : Vector3.back * 20;
        GameObject target = null;
        if (kind == "Car")
        {
            target = Traffic<List<CarController>>("cars")[0].gameObject;
            target.transform.position = new Vector3(0, 0.75f, 12);
        }
        else if (kind == "") p.transform.rotation = Quaternion.Euler(0, 180, 0);
        else
        {
            var prefab = kind == "Human" ? g.humanPrefab : kind == "Helicopter" ? g.helicopterPrefab : g.truckPrefab;
            target = Object.Instantiate(prefab, new Vector3(0, kind == "Helicopter" ? 3 : 1, 10), Quaternion.identity);
            // The Bot script is left on for the human and disabled on the helicopter and truck.
            target.GetComponent<Bot>().enabled = kind == "Human";
        }
        World.Run(0.1f);
        World.Tap("Rope");
        string heard = "";
        float far = 0, near = 99;
        // 240 steps of 1/60 s cover 4 s. They track the rope head's farthest reach from the camera
        // and the target's closest approach to the hero.
        for (int i = 0; i < 240; i++)
        {
            heard += World.Run(1 / 60f);
            var head = F(p, "ropeHead") as Transform;
            if (head != null) far = Mathf.Max(far, Vector3.Distance(head.position, Camera.main.transform.position));
            if (target != null) near = Mathf.Min(near, Vector3.Distance(target.transform.position, Pos));
        }
        // A miss costs a 2 s cooldown and any hit 6 s.
        Assert.Equal(kind == "" ? 2 : 6, RopeCooldown.Cooldown);
        Assert.True(F(p, "ropeHead") as Object == null && p.CurrentState == State.Walking);
        var bot = target?.GetComponent<Bot>();
        // A miss flies out about 50 m from the camera.
        if (kind == "") Assert.InRange(far, 49, 52);
        else if (kind == "Car")
        {
            // A moving traffic car is pulled in like the parked one, joins the parked list, and
            // its driver is thrown out dead.
            Assert.InRange(near, 3f, 4f);
            Assert.Contains(bot as CarController, Traffic<List<CarController>>("carsParked"));
            Assert.Equal(1, ThrownDrivers);
        }
        else
        {
            Assert.Contains("sound KickHit", heard);
            // Humans, helicopters and trucks take 25 damage with a kick sound. Only the truck is
            // also checked for being dragged 0.5 to 3.7 m from where it stood.
            Assert.Equal((int)F(bot, "healthMax") - 25, (int)F(bot, "health"));
            if (kind == "Truck") Assert.InRange(Vector3.Distance(target.transform.position, new Vector3(0, 1, 10)), 0.5f, 3.7f);
        }
    }

    [Fact]
    public void RopeAtAWallPullsTheHeroWhoClimbsSidestepsAndLetsGo()
    {
        var g = Game(); var p = g.player;
        g.parkedCar.transform.position += Vector3.back * 20;
        // The parked car is moved off and the camera tilted 10 degrees up before the throw.
        Camera.main.transform.localRotation = Quaternion.Euler(-10, 0, 0);
        World.Tap("Rope");
        World.Run(1.5f);
        float z = Pos.z;
        World.Run(0.2f);
        // Mid-pull, the hero covers about 3 m in 0.2 s, roughly 15 m/s.
        Assert.InRange(Pos.z - z, 2.8f, 3.2f);
        World.Run(1.5f);
        Assert.True(p.CurrentState == State.Climbing && World.Shown("ClimbingPanel"));
        var at = Pos;
        // Half a second up and then half a second right move him 1.5 m up and 0.75 m across, while
        // he keeps facing along +z.
        Stick(0, 1, 0.5f);
        Stick(1, 0, 0.5f);
        Assert.InRange(Pos.y - at.y, 1.4f, 1.6f);
        Assert.InRange(Pos.x - at.x, 0.7f, 0.8f);
        Assert.Equal(Vector3.forward, p.transform.forward);
        Stick(0, 0);
        Assert.True(World.Tap("StopClimbing"));
        // Letting go returns him to walking at least 0.3 m back from where he hung, with the
        // camera 3 to 5 m away and the rope cooldown at 6.
        World.Run(0.3f);
        Assert.True(p.CurrentState == State.Walking && Pos.z < at.z - 0.3f);
        Assert.InRange(Vector3.Distance(Camera.main.transform.position, Pos), 3, 5);
        Assert.Equal(6, RopeCooldown.Cooldown);
    }

    [Theory]
    [InlineData(0, 9, 0, 1, -1, 10.5f, 12, 25.5f)] // the top: vaults onto the roof
    [InlineData(0, 3, 0, -1, -1, 0.5f, 2, 0)]     // ground under the hero
    [InlineData(5.5f, 5, 1, 0, 6, 0, 5, 23)]      // past the wall's edge
    public void ClimbingEndsAtTheTopOnTheGroundOrPastTheEdge(float x, float y, float sx, float sy, float xMin, float yMin, float yMax, float zMin)
    {
        var p = Game().player;
        p.transform.position = new Vector3(x, y, 23);
        // The hero is put straight into Climbing by clearing isGrounded and setting the state
        // machine's state, without any rope.
        F(p, "isGrounded", false);
        ((StateMachine<State>)F(p, "state")).CurrentState = State.Climbing;
        // Climbing up from y 9 vaults him onto the roof at z 25.5 or beyond. Climbing down from y
        // 3 meets the ground. Sidestepping right from x 5.5 carries him beyond x 6.
        Stick(sx, sy, 2);
        Assert.Equal(State.Walking, p.CurrentState);
        Assert.True(Pos.x >= xMin && Pos.y >= yMin && Pos.y <= yMax && Pos.z >= zMin);
    }

    [Fact]
    public void DrivingTheParkedCarAndGettingOut()
    {
        var g = Game(); var p = g.player;
        var car = g.parkedCar.transform;
        var cam = ((RCCCarCamera)F(p, "rccCamera")).transform;
        var rig = Camera.main.transform.parent;
        // The walking camera rig sits 1 m up and 4 m back. The last check shows that its offset
        // after leaving the car survives a flight.
        Assert.Equal(new Vector3(0, 1, -4), rig.localPosition);
        // Walking right for 1.5 s brings the hero within reach of the parked car.
        Stick(1, 0, 1.5f);
        Stick(0, 0);
        Assert.True(World.Tap("UseCar"));
        World.Run(0.1f);
        // Driving hides the hero's body, makes his rigidbody kinematic and switches the main
        // camera to the car camera.
        Assert.True(World.Shown("DrivingPanel") && !World.Shown("Body") && p.GetComponent<Rigidbody>().isKinematic);
        Assert.Equal(cam, Camera.main.transform);
        Stick(0, 1, 1);
        Assert.InRange(car.position.z, 5, 15);
        Stick(1, 1, 1);
        Assert.InRange(car.eulerAngles.y, 10, 90);
        // The car camera sits exactly 6 m behind and 2.5 m above the car.
        Assert.Equal(car.position - car.forward * 6 + Vector3.up * 2.5f, cam.position);
        var exit = g.parkedCar.GetComponent<CarController>().ExitPointTransform.position;
        Assert.True(World.Tap("ExitCar"));
        // Getting out puts the hero on the exit point facing the car's way, and the walking rig
        // takes the car camera's rotation.
        Assert.True(p.CurrentState == State.Walking && exit == Pos && car.forward == p.transform.forward);
        Assert.Equal(cam.rotation, rig.rotation);
        var behind = rig.localPosition;
        BuyTank();
        Stick(0, 1, 1);
        Assert.True(World.Tap("Fly"));
        World.Run(0.5f);
        Assert.True(World.Tap("Fly"));
        Assert.Equal(behind, rig.localPosition);
    }

    [Fact]
    public void ASecondCarsTriggerTakesOverAndTheFirstCarsWreckLeavesIt()
    {
        var g = Game();
        var first = g.parkedCar.GetComponent<CarController>();
        Stick(1, 0, 1.5f);
        Stick(0, 0);
        // The second car is spawned 2.5 m ahead of the hero, within reach along with the first.
        // Wrecking the first must leave the second as the car in reach.
        var second = Object.Instantiate(g.carPrefab, Pos + new Vector3(0, 0, 2.5f), Quaternion.Euler(0, 90, 0)).GetComponent<CarController>();
        World.Run(0.1f);
        first.Hit(1000, Vector3.zero, true);
        World.Run(0.1f);
        Assert.Same(second, F(g.player, "carInTarget"));
        Assert.True(World.Tap("UseCar"));
    }

    [Theory]
    [InlineData(0.75f)]
    [InlineData(110)] // no ground within 100 m below
    public void GettingOutFacesTheCarsWayLevelOrLandsThreeMetresUp(float h)
    {
        var g = Game();
        var car = g.parkedCar.GetComponent<CarController>();
        g.hero.transform.position = new Vector3(4.5f, 1, 0);
        World.Run(0.1f);
        World.Tap("UseCar");
        // The car is moved after boarding and pitched 20 degrees nose up while facing +x.
        car.transform.position = new Vector3(6, h, 0);
        car.transform.rotation = Quaternion.Euler(-20, 90, 0);
        World.Run(0.02f);
        var exit = car.ExitPointTransform.position;
        World.Tap("ExitCar");
        // Near the ground, the hero stands on the exit point facing the car's heading flattened to
        // +x. With no ground below, he is set 3 m above it facing world +z.
        Assert.Equal(h < 1 ? exit : exit + Vector3.up * 3, Pos);
        Assert.Equal(h < 1 ? Vector3.right : Vector3.forward, g.hero.transform.forward);
    }

    [Fact]
    public void TakingATrafficCarThrowsTheDriverOutAndItsWreckPutsTheHeroOut()
    {
        var p = Game().player;
        var car = Traffic<List<CarController>>("cars")[0];
        car.transform.position = new Vector3(-2.2f, 0.75f, 0);
        // The traffic car is placed 2.2 m left of the hero, and 0.04 s passes so it is in reach
        // before UseCar.
        World.Run(0.04f);
        Assert.True(World.Tap("UseCar"));
        Assert.Contains(car, Traffic<List<CarController>>("carsParked"));
        Assert.Equal(1, ThrownDrivers);
        car.Hit(1000, Vector3.zero, true);
        World.Run(0.1f);
        // Wrecking the taken car ends driving and leaves the hero within 1 m of its exit point.
        Assert.True(p.CurrentState == State.Walking && Vector3.Distance(car.ExitPointTransform.position, Pos) < 1);
    }
}
