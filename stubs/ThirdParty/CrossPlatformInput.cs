// Stand-in for the Unity Standard Assets' CrossPlatformInput package: virtual input axes that the
// host sets (the on-screen joystick's part) and the on-screen Joystick, which only holds the id of
// the finger dragging it.
using System.Collections.Generic;
using UnityEngine;

namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        /// <summary>
        /// The value last set for the named axis; 0 for an axis never set.
        /// </summary>
        public static float GetAxis(string name)
        {
            float value;
            return name != null && axes.TryGetValue(name, out value) ? value : 0f;
        }

        /// <summary>
        /// Called by the host: the value is kept until set again.
        /// </summary>
        public static void SetAxis(string name, float value)
        {
            axes[name] = value;
        }
    }

    public class Joystick : MonoBehaviour
    {
        /// <summary>
        /// The fingerId of the touch dragging the stick, -1 when none.
        /// </summary>
        public int dragTouchId = -1;
    }
}
