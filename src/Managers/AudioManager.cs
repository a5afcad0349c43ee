/*
 * Lazily created singleton that owns one looping music source and a pool of eight 2D one-shot
 * sources, plus a static name-to-clip table loaded once from Resources/Sounds. Each public static
 * method reaches the object through Instance, which finds or creates it and runs Init, then looks
 * up the clip by name and logs an error if it is missing. PlaySound comes in three forms: a pooled
 * 2D one-shot, a clip played at a world point, and a source added to a given GameObject (3D) or to
 * a temporary object (2D) that is destroyed after the clip length or a set duration.
 */
namespace Managers
{
    using System.Collections.Generic;

    using UnityEngine;

    public class AudioManager : MonoBehaviour
    {
        #region Properties 

        private static AudioManager instance;
        /// <summary>
        /// Caps concurrent pooled 2D sounds; requests that arrive while all are busy are dropped.
        /// </summary>
        private const int MaxAudioSources = 8;

        private AudioSource musicSource;
        private AudioSource[] audioSources;

        /// <summary>
        /// Static, so a later manager reuses the table instead of loading it again.
        /// </summary>
        private static Dictionary<string, AudioClip> audioClips;

        private static AudioManager Instance
        {
            get
            {
                if (instance == null)
                {
                    // A manager placed in the scene is used as found; Init runs for it as for one
                    // created here.
                    instance = FindObjectOfType<AudioManager>();
                    if (instance == null)
                    {
                        instance = new GameObject("AudioManager").AddComponent<AudioManager>();
                    }
                    instance.Init();
                }

                return instance;
            }
        }
        #endregion

        private void Init()
        {
            musicSource = gameObject.AddComponent<AudioSource>();
            musicSource.playOnAwake = false;
            musicSource.loop = true;
            musicSource.spatialBlend = 0;

            audioSources = new AudioSource[MaxAudioSources];

            for (int i = 0; i < audioSources.Length; i++)
            {
                audioSources[i] = gameObject.AddComponent<AudioSource>();
                audioSources[i].playOnAwake = false;
                audioSources[i].loop = false;
                audioSources[i].spatialBlend = 0;
            }

            if (audioClips == null)
            {
                audioClips = new Dictionary<string, AudioClip>();
                AudioClip[] clips = Resources.LoadAll<AudioClip>("Sounds/");
                foreach (var clip in clips)
                {
                    // A later clip with the same name overwrites an earlier one.
                    audioClips[clip.name] = clip;
                }
            }
        }

        private AudioSource GetFree2DAudioSource()
        {
            // Linear scan; returns null when all eight sources are playing.
            foreach (AudioSource source in audioSources)
            {
                if (!source.isPlaying)
                {
                    return source;
                }
            }

            return null;
        }

        #region Music

        public static void PlayMusic(string fileName, float volume = 0.5f)
        {
            if(Instance == null)
            {
                return;
            }

            if (audioClips.ContainsKey(fileName))
            {
                AudioClip clip = audioClips[fileName];

                // Restarts only when the clip changes or the same clip has stopped, so asking for
                // the current music does not restart it; the volume is set either way.
                if (Instance.musicSource.clip != clip || (Instance.musicSource.clip == clip && !Instance.musicSource.isPlaying))
                {
                    Instance.musicSource.clip = clip;
                    Instance.musicSource.Play();
                }

                Instance.musicSource.volume = volume;
            }
            else
            {
                Debug.LogError("Не загружен аудио клип \"" + fileName + "\"");
            }
        }

        public static void StopMusic()
        {
            Instance.musicSource.Stop();
        }
        #endregion

        #region Sound
        public static void PlaySound(string fileName, float volume = 1)
        {
            if(Instance == null)
            {
                return;
            }

            if (audioClips.ContainsKey(fileName))
            {
                AudioSource source = Instance.GetFree2DAudioSource();

                if(source != null)
                {
                    // The chosen source reports playing until the clip ends, which keeps it out of
                    // the pool until then.
                    source.PlayOneShot(audioClips[fileName], volume);
                }
            }
            else
            {
                Debug.LogError("Не загружен аудио клип \"" + fileName + "\"");
            }
        }

        public static void PlaySound(string fileName, Vector3 position, float volume = 1)
        {
            if(Instance == null)
            {
                return;
            }

            if (audioClips.ContainsKey(fileName))
            {
                // Unity makes and removes its own temporary object for this, so no pooled source
                // is used.
                AudioSource.PlayClipAtPoint(audioClips[fileName], position, volume);
            }
            else
            {
                Debug.LogError("Не загружен аудио клип \"" + fileName + "\"");
            }
        }

        public static AudioSource PlaySound(string fileName, GameObject go, float duration, float volume = 1, float minDistance = 5, float maxDistance = 50)
        {
            if(Instance == null)
            {
                return null;
            }

            if (audioClips.ContainsKey(fileName))
            {
                // With a GameObject the source rides on it and is fully 3D; without one, a new 2D
                // object is created.
                AudioSource source = go != null ? go.AddComponent<AudioSource>() : new GameObject("TempAudioSource").AddComponent<AudioSource>();
                source.volume = volume;
                source.spatialBlend = go != null ? 1 : 0;
                // A nonzero duration loops the clip until the timed destroy below cuts it off;
                // zero plays it once.
                source.loop = duration != 0;
                source.clip = audioClips[fileName];
                source.minDistance = minDistance;
                source.maxDistance = maxDistance;
                source.Play();

                if (go == null)
                {
                    // The temporary object, or only the added component, is destroyed after the
                    // duration or the clip length; a 2.5 s clip with duration 0 is gone after 2.5
                    // s.
                    Destroy(source.gameObject, duration != 0 ? duration : audioClips[fileName].length);
                }
                else
                {
                    Destroy(source, duration != 0 ? duration : audioClips[fileName].length);
                }

                // Returned so callers can stop or adjust the source before the timed destroy.
                return source;
            }
            else
            {
                Debug.LogError("Не загружен аудио клип \"" + fileName + "\"");
                return null;
            }
        }

        #endregion
    }
}
