// The start: does the engine's part for the game. It registers the Menu and Game scenes, loads
// Menu, and runs the frame loop while reading commands from standard input.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using Controllers;
using Managers;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Reads commands until standard input ends, when ReadLine returns null, then quits.
        /// </summary>
        public static void Main()
        {
            Start();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Run(line);
            }
            Application.Quit();
        }

        /// <summary>Registers the scenes and opens Menu.</summary>
        public static void Start()
        {
            SceneManager.RegisterScene("Menu", MenuScene.Build);
            SceneManager.RegisterScene("Game", GameScene.Build);
            SceneManager.LoadScene("Menu");
            // One frame of the newly loaded Menu runs before the first command is read.
            FrameLoop.RunFrames(1);
        }

        /// <summary>
        /// Floats always parse with a '.' decimal point, whatever the machine's culture.
        /// </summary>
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static Vector2 look;

        /// <summary>Carries out one command line.</summary>
        public static void Run(string line)
        {
            // A '#' starts a comment, so "tap Play 2 # second" splits into tap, Play and 2; blank
            // or comment-only lines return before the echo.
            int hash = line.IndexOf('#');
            var words = (hash >= 0 ? line.Substring(0, hash) : line).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }
            // Echoes the command with its spacing normalised.
            Console.WriteLine("> " + string.Join(" ", words));
            switch (words[0])
            {
                case "tap":
                    // Arguments are read by index, so a missing one throws; tap's count defaults
                    // to 1.
                    Tap(words[1], words.Length > 2 ? int.Parse(words[2]) : 1);
                    break;
                case "stick":
                    CrossPlatformInputManager.SetAxis("Horizontal", float.Parse(words[1], Inv));
                    CrossPlatformInputManager.SetAxis("Vertical", float.Parse(words[2], Inv));
                    break;
                case "look":
                    look = new Vector2(float.Parse(words[1], Inv), float.Parse(words[2], Inv));
                    // "look 0 0" clears the touches. Any other value sets one touch, finger 1 at
                    // (900, 400), whose delta is the look value, and it stays until the next look
                    // command.
                    Input.SetTouches(look.x == 0 && look.y == 0 ? new Touch[0] : new[] { new Touch { fingerId = 1, position = new Vector2(900, 400), deltaPosition = look } });
                    break;
                case "hold":
                    Input.SetButton(words[1], true);
                    break;
                case "release":
                    Input.SetButton(words[1], false);
                    break;
                case "key":
                    // The name matches case-insensitively, so "key escape" gives KeyCode.Escape.
                    Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true));
                    break;
                case "wait":
                    FrameLoop.RunSeconds(float.Parse(words[1], Inv));
                    break;
                case "show":
                    Console.Write(Screen());
                    break;
                default:
                    Console.WriteLine("unknown command: " + words[0]);
                    break;
            }
        }

        /// <summary>Clicks the n-th active button with that name.</summary>
        static void Tap(string name, int n)
        {
            // FindObjectsOfType returns only active objects. Skip(n - 1) makes n = 2 pick the
            // second match, and n = 0 behaves like 1.
            var button = UnityEngine.Object.FindObjectsOfType<Button>().Where(b => b.name == name).Skip(n - 1).FirstOrDefault();
            if (button == null)
            {
                Console.WriteLine("no button " + name);
            }
            else if (!button.Click())
            {
                Console.WriteLine(name + " can't be pressed");
            }
        }

        /// <summary>What the screen shows: the active UI, the hero and the counts of the city's units.</summary>
        public static string Screen()
        {
            // Writes each canvas tree, then the hero, unit and hit-mark lines, but only when a
            // PlayerController exists.
            var sb = new StringBuilder();
            foreach (var canvas in UnityEngine.Object.FindObjectsOfType<Canvas>())
            {
                Describe(canvas.transform, 0, sb);
            }
            var player = UnityEngine.Object.FindObjectOfType<PlayerController>();
            if (player != null)
            {
                var p = player.transform.position;
                sb.AppendFormat(Inv, "hero: {0} at ({1:0.0}, {2:0.0}, {3:0.0}) health {4}/{5} weapon {6} money {7} time scale {8} heading {9:0} pitch {10:0}\n",
                    player.CurrentState, p.x, p.y, p.z, player.Health, player.HealthMax, player.CurrentWeaponIdx, GameManager.Money, Time.timeScale,
                    player.transform.eulerAngles.y, Camera.main == null ? 0 : Mathf.DeltaAngle(0, Camera.main.transform.eulerAngles.x));
                sb.AppendFormat("cars {0}, pedestrians {1}, trucks {2}, soldiers {3}, helicopters {4}\n",
                    Count<CarController>(), Count<HumanController>(), Count<MilitaryTruckController>(), Count<SoldierController>(), Count<HelicopterController>());
                sb.AppendFormat("hit marks {0}\n", UnityEngine.Object.FindObjectsOfType<Transform>().Count(t => t.name == "HitMark"));
            }
            return sb.ToString();
        }

        static int Count<T>() where T : Bot
        {
            // Dead bots are left out of the counts.
            return UnityEngine.Object.FindObjectsOfType<T>().Count(b => !b.IsDead);
        }

        static void Describe(Transform t, int depth, StringBuilder sb)
        {
            // An inactive object is skipped together with its whole subtree.
            if (!t.gameObject.activeInHierarchy)
            {
                return;
            }
            var parts = new StringBuilder();
            var text = t.GetComponent<Text>();
            var button = t.GetComponent<Button>();
            var image = t.GetComponent<Image>();
            if (button != null)
            {
                parts.Append(button.interactable ? " [button]" : " [button, can't be pressed]");
            }
            if (text != null)
            {
                parts.Append(" \"" + text.text + "\"");
            }
            if (image != null && image.sprite != null)
            {
                parts.Append(" image " + image.sprite.name);
            }
            // Fill is shown only while it is below 1.
            if (image != null && image.fillAmount < 1)
            {
                parts.AppendFormat(Inv, " fill {0:0.00}", image.fillAmount);
            }
            // The signed angle turns z = 270 into "turned -90"; turns within 0.5° are not shown.
            if (Mathf.Abs(Mathf.DeltaAngle(0, t.eulerAngles.z)) > 0.5f)
            {
                parts.AppendFormat(Inv, " turned {0:0}", Mathf.DeltaAngle(0, t.eulerAngles.z));
            }
            // Each tree level indents by two spaces.
            sb.Append(new string(' ', depth * 2)).Append(t.name).Append(parts).Append('\n');
            for (int i = 0; i < t.childCount; i++)
            {
                Describe(t.GetChild(i), depth + 1, sb);
            }
        }
    }
}
