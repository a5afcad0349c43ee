using System;
using UnityEngine;
using Managers;
using Xunit;
using Xunit.Abstractions;
namespace Game.Tests {
public class ScratchTests {
  readonly ITestOutputHelper o; public ScratchTests(ITestOutputHelper o){this.o=o;}
  [Fact] public void Shoot() {
    var g = World.Game(); FrameLoop.RunFrames(2); MissionManager.Instance.StopAllCoroutines();
    g.player.ButtonCurrentWeapon(0);
    World.Run(0.5f);
    var t=g.hero.transform;
    var ped = UnityEngine.Object.Instantiate(g.humanPrefab, t.position + t.forward * 3, t.rotation);
    World.Run(0.1f);
    var ct = UnityEngine.Object.FindObjectOfType<CrosshairTrigger>();
    o.WriteLine("target " + (ct.GetTarget()==null? "none": ct.GetTarget().name) + " ped at " + ped.transform.position);
    Ray ray; bool ok = UiManager.Instance.CrosshairRay(out ray);
    o.WriteLine("ray " + ok + " " + ray.origin + " " + ray.direction + " cam " + Camera.main.transform.position+ " " + Camera.main.name);
    RaycastHit hit;
    var mask = (LayerMask)typeof(Controllers.PlayerController).GetField("shootLayerMask", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Instance).GetValue(g.player);
    o.WriteLine("hit " + Physics.Raycast(ray, out hit, 50, mask) + " " + (hit.collider==null?"":hit.collider.name+" "+hit.point));
  }
}}
