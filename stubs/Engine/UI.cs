// Stand-in for the Unity engine (UnityEngine): input set by the host, cameras and the screen,
// LineRenderer, Sprite, the UI (Text, Image, Button, Canvas), UnityEvent, EventSystem and
// SceneManager. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Input
    {
        static Touch[] current = new Touch[0];
        static readonly HashSet<string> buttons = new HashSet<string>();
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        public static Touch[] touches { get { return (Touch[])current.Clone(); } }
        public static bool GetButton(string buttonName) { return buttons.Contains(buttonName); }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }

        /// <summary>Host: the touches of the coming frames.</summary>
        public static void SetTouches(params Touch[] value) { current = value; }
        /// <summary>Host: holds or releases a button.</summary>
        public static void SetButton(string buttonName, bool down)
        {
            if (down)
            {
                buttons.Add(buttonName);
            }
            else
            {
                buttons.Remove(buttonName);
            }
        }
        /// <summary>Host: the key is down for the coming frame only.</summary>
        public static void PressKey(KeyCode key) { keysDown.Add(key); }

        internal static void EndFrame() { keysDown.Clear(); }

        internal static void Clear()
        {
            current = new Touch[0];
            buttons.Clear();
            keysDown.Clear();
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1280 by 720 and assignable in this stub, unlike Unity, where Screen.width and
        /// Screen.height are read-only and report the real screen or window size.
        /// </summary>
        public static int width = 1280;
        public static int height = 720;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;

        /// <summary>The first active, enabled camera whose object is tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (var go in GameObject.all)
                {
                    if (go.tag == "MainCamera" && go.activeInHierarchy)
                    {
                        var cam = go.GetComponent<Camera>();
                        if (cam != null && cam.enabled)
                        {
                            return cam;
                        }
                    }
                }
                return null;
            }
        }

        float TanHalf { get { return (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2); } }
        float Aspect { get { return (float)Screen.width / Screen.height; } }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            float x = (pos.x / Screen.width * 2 - 1) * TanHalf * Aspect;
            float y = (pos.y / Screen.height * 2 - 1) * TanHalf;
            // The ray starts at the camera's own position in this stub, unlike Unity, where
            // ScreenPointToRay starts the ray on the camera's near clip plane.
            return new Ray(transform.position, transform.rotation * new Vector3(x, y, 1));
        }

        /// <summary>Pixels from the bottom left; z is the depth in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 local = transform.InverseTransformPoint(p);
            float z = Math.Abs(local.z) < 1e-6f ? 1e-6f : local.z;
            return new Vector3(
                (local.x / z / (TanHalf * Aspect) + 1) / 2 * Screen.width,
                (local.y / z / TanHalf + 1) / 2 * Screen.height,
                local.z);
        }
    }

    public class LineRenderer : Component
    {
        Vector3[] points = new Vector3[2];

        public int positionCount { get { return points.Length; } set { Array.Resize(ref points, value); } }
        public void SetPositions(Vector3[] positions) { points = (Vector3[])positions.Clone(); }
        public void SetPosition(int index, Vector3 position) { points[index] = position; }
        public Vector3 GetPosition(int index) { return points[index]; }
    }

    public class Canvas : Behaviour { }

    /// <summary>A named blank picture.</summary>
    public class Sprite : Object
    {
        public Sprite(string name) { this.name = name; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    /// <summary>A call stored as a scene stores it: target, method name and optional argument.</summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public object argument;
    }

    [Serializable]
    public class UnityEvent
    {
        [SerializeField] List<PersistentCall> persistentCalls = new List<PersistentCall>();
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { listeners.Add(call); }

        /// <summary>Scene wiring: calls target.methodName(argument) on each Invoke, copied along by Instantiate.</summary>
        public void AddPersistentListener(Object target, string methodName, object argument = null)
        {
            persistentCalls.Add(new PersistentCall { target = target, methodName = methodName, argument = argument });
        }

        public void Invoke()
        {
            foreach (var call in persistentCalls.ToArray())
            {
                if (call.target == null)
                {
                    continue;
                }
                var method = call.target.GetType().GetMethod(call.methodName, BindingFlags.Instance | BindingFlags.Public);
                try
                {
                    method.Invoke(call.target, method.GetParameters().Length == 1 ? new[] { call.argument } : null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
            }
            foreach (var l in listeners.ToArray())
            {
                l();
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        [SerializeField] float m_FillAmount = 1;

        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
    }

    public class Button : MonoBehaviour
    {
        [Serializable]
        public class ButtonClickedEvent : Events.UnityEvent { }

        public bool interactable = true;
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>Host: a click, which reaches onClick only while the button is active in the hierarchy and interactable.</summary>
        public bool Click()
        {
            if (destroyed || !gameObject.activeInHierarchy || !interactable)
            {
                return false;
            }
            onClick.Invoke();
            return true;
        }
    }

}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }

        /// <summary>Host: the pointers (finger ids) that are on a UI element now.</summary>
        public readonly HashSet<int> pointersOverUI = new HashSet<int>();

        void OnEnable()
        {
            current = this;
        }

        public bool IsPointerOverGameObject(int pointerId) { return pointersOverUI.Contains(pointerId); }
        /// <summary>
        /// With no argument this stub answers true when any pointer is over UI, unlike Unity, which
        /// checks only the mouse pointer (id -1).
        /// </summary>
        public bool IsPointerOverGameObject() { return pointersOverUI.Count > 0; }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static string pending;
        static AsyncOperation pendingOperation;

        /// <summary>Host: the code that builds a scene, as its scene file would.</summary>
        public static void RegisterScene(string name, Action build) { builders[name] = build; }

        /// <summary>At the end of the frame: destroys what DontDestroyOnLoad does not keep and builds the scene.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            if (!builders.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            pending = sceneName;
            pendingOperation = new AsyncOperation();
            return pendingOperation;
        }

        public static void LoadScene(string sceneName) { LoadSceneAsync(sceneName); }

        internal static void RunPendingLoad()
        {
            if (pending == null)
            {
                return;
            }
            string name = pending;
            var op = pendingOperation;
            pending = null;
            FrameLoop.UnloadScene();
            builders[name]();
            op.isDone = true;
        }

        internal static void Clear()
        {
            pending = null;
        }
    }
}
