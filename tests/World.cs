using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>Starts a scene of the example on a fresh engine stand-in and reads what a player sees.</summary>
    public static class World
    {
        public static GameScene Game(int seed = 1)
        {
            Reset(seed);
            SceneManager.LoadScene("Game");
            FrameLoop.RunFrames(1);
            return GameScene.Current;
        }

        public static void Reset(int seed = 1)
        {
            FrameLoop.Reset();
            UnityEngine.Random.InitState(seed);
            CrossPlatformInputManager.SetAxis("Horizontal", 0);
            CrossPlatformInputManager.SetAxis("Vertical", 0);
            SceneManager.RegisterScene("Menu", MenuScene.Build);
            SceneManager.RegisterScene("Game", GameScene.Build);
        }

        public static Button Button(string name)
        {
            return UnityEngine.Object.FindObjectsOfType<Button>().FirstOrDefault(b => b.name == name);
        }

        public static bool Tap(string name)
        {
            var b = Button(name);
            return b != null && b.Click();
        }

        public static string Text(string name)
        {
            var t = UnityEngine.Object.FindObjectsOfType<Text>().FirstOrDefault(x => x.name == name);
            return t == null ? null : t.text;
        }

        public static bool Shown(string name)
        {
            return GameObject.Find(name) != null;
        }

        /// <summary>Runs the frames and returns what they printed (the speaker's `sound` lines and the ads).</summary>
        public static string Run(float seconds)
        {
            return Printed(() => FrameLoop.RunSeconds(seconds));
        }

        /// <summary>What the action printed.</summary>
        public static string Printed(Action action)
        {
            var old = Console.Out;
            var sw = new StringWriter();
            Console.SetOut(sw);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(old);
            }
            return sw.ToString();
        }

        /// <summary>A field of the game by name, private ones too, up the class chain (a static one when o is a type); set first when a value is given.</summary>
        public static object Field(object o, string name, object set = null)
        {
            var type = o as Type ?? o.GetType();
            var target = o is Type ? null : o;
            FieldInfo f;
            while ((f = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)) == null)
            {
                type = type.BaseType;
            }
            if (set != null)
            {
                f.SetValue(target, set);
            }
            return f.GetValue(target);
        }
    }
}
