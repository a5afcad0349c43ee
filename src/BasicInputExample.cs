/*
 * Polls input every frame and passes it to the launcher found on the same object at start. Holding
 * Fire1 fires on each frame and pressing R reloads once per key press; with no launcher, nothing
 * happens.
 */
using UnityEngine;
using UltraReal.Utilities;
using UltraReal.WeaponSystem;

public class BasicInputExample : UltraRealMonobehaviorBase {
    private UltraRealLauncherBase launcher;
    
    // Use this for initialization
    protected override void OnStart()
    {
        base.OnStart();
        launcher = GetComponent<UltraRealLauncherBase>();
    }
    
    // Update is called once per frame
    protected override void OnUpdate()
    {
        base.OnUpdate();
        if (Input.GetButton("Fire1") && launcher != null)
            launcher.Fire();

        if (Input.GetKeyDown(KeyCode.R) && launcher != null)
            launcher.Reload();
    }
}
