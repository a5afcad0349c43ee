// Stand-in for the Unity engine (UnityEngine): the Animator with its parameters, and the clips
// and animation events that the scene gives it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public class AnimationEvent
    {
        public float time;
        public string functionName;
    }

    /// <summary>A clip that starts on its trigger, optionally only while an int parameter has a given value.</summary>
    [Serializable]
    public class AnimatorClip
    {
        public string trigger;
        public float length;
        public string intParameter;
        public int intValue;
        public List<AnimationEvent> events = new List<AnimationEvent>();

        public AnimatorClip AddEvent(float time, string functionName)
        {
            events.Add(new AnimationEvent { time = time, functionName = functionName });
            return this;
        }
    }

    public class Animator : Behaviour
    {
        [SerializeField] List<AnimatorClip> clips = new List<AnimatorClip>();

        public float speed = 1;

        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        readonly List<string> triggers = new List<string>();
        AnimatorClip current;
        float clipTime;

        public AnimatorClip AddClip(string trigger, float length, string intParameter = null, int intValue = 0)
        {
            var clip = new AnimatorClip { trigger = trigger, length = length, intParameter = intParameter, intValue = intValue };
            clips.Add(clip);
            return clip;
        }

        public void SetTrigger(string name)
        {
            if (!triggers.Contains(name))
            {
                triggers.Add(name);
            }
        }

        public void SetBool(string name, bool value) { parameters[name] = value; }
        public void SetFloat(string name, float value) { parameters[name] = value; }
        public void SetInteger(string name, int value) { parameters[name] = value; }
        public bool GetBool(string name) { return Get<bool>(name); }
        public float GetFloat(string name) { return Get<float>(name); }
        public int GetInteger(string name) { return Get<int>(name); }

        T Get<T>(string name)
        {
            object v;
            return parameters.TryGetValue(name, out v) && v is T ? (T)v : default(T);
        }

        /// <summary>
        /// Starts the clip of a trigger set since the last frame (a trigger with no clip is used up),
        /// then runs the playing clip on game time times speed and sends each event it passes to
        /// the scripts on this object.
        /// </summary>
        internal void Advance(float dt)
        {
            if (triggers.Count > 0)
            {
                var set = triggers.ToArray();
                triggers.Clear();
                foreach (var t in set)
                {
                    var clip = clips.Find(c => c.trigger == t && (c.intParameter == null || GetInteger(c.intParameter) == c.intValue));
                    if (clip != null)
                    {
                        current = clip;
                        clipTime = -1e-6f;
                    }
                }
            }
            if (current == null)
            {
                return;
            }
            var playing = current;
            float from = clipTime;
            clipTime += dt * speed;
            foreach (var e in playing.events)
            {
                if (e.time > from && e.time <= clipTime && current == playing)
                {
                    Lifecycle.SendToObject(gameObject, e.functionName, null);
                }
            }
            if (current == playing && clipTime >= playing.length)
            {
                current = null;
            }
        }
    }
}
