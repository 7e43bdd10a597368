/*
 * Plays sound effects and music through audio sources it creates as children of itself, and maps
 * the stored master, effects and music volume settings onto exposed parameters of one audio mixer.
 * Unkeyed sounds take an idle source from a growing pool, keyed sounds get a dedicated source that
 * can later be paused, resumed or stopped by key, and one-shot sounds share a single lazily
 * created source. Each volume or enabled setter first writes the Preferences value and then pushes
 * the effective level, zero when disabled, to the mixer.
 */
using System.Collections.Generic;
using IxbeLor.Core.Common;
using IxbeLor.Core.Data;
using UnityEngine;
using UnityEngine.Audio;

namespace IxbeLor.Core.Sound
{
    public class SoundManager : MonoSingleton<SoundManager>
    {
        /// <summary>
        /// Pool for unkeyed sounds; entries are reused once they stop playing and nothing here
        /// removes them.
        /// </summary>
        private readonly List<AudioSource> _audioSources = new List<AudioSource>();
        /// <summary>
        /// Sources owned by caller-chosen keys; a key keeps its source until StopSound destroys it.
        /// </summary>
        private readonly Dictionary<string, AudioSource> _markedAudioSources = new Dictionary<string, AudioSource>();
        /// <summary>
        /// Created on the first one-shot call, so it is null until then.
        /// </summary>
        private AudioSource _oneShotAudioSource;

        private static string MasterVolumeExposedKey = "MasterVolume";
        private static string SfxVolumeExposedKey = "SFXVolume";
        private static string MusicVolumeExposedKey = "MusicVolume";

        [SerializeField] private AudioMixer mainMixer;

        protected void Start()
        {
            // Pushes the saved settings into the mixer at startup; a disabled channel is sent 0,
            // which becomes -80 dB.
            SetAudioMixerVolumeProperty(MasterVolumeExposedKey, MasterVolumeEnabled ? MasterVolume : 0);
            SetAudioMixerVolumeProperty(SfxVolumeExposedKey, SfxVolumeEnabled ? SfxVolume : 0);
            SetAudioMixerVolumeProperty(MusicVolumeExposedKey, MusicVolumeEnabled ? MusicVolume : 0);
        }

        // Volume setters
        public bool MasterVolumeEnabled
        {
            get => LazySingleton<Preferences>.Instance.MasterVolumeEnabled;
            set
            {
                LazySingleton<Preferences>.Instance.MasterVolumeEnabled = value;
                // Turning a channel back on restores its stored level rather than a default.
                SetAudioMixerVolumeProperty(MasterVolumeExposedKey, value ? MasterVolume : 0);
            }
        }

        public bool SfxVolumeEnabled
        {
            get => LazySingleton<Preferences>.Instance.SFXVolumeEnabled;
            set
            {
                LazySingleton<Preferences>.Instance.SFXVolumeEnabled = value;
                SetAudioMixerVolumeProperty(SfxVolumeExposedKey, value ? SfxVolume : 0);
            }
        }

        public bool MusicVolumeEnabled
        {
            get => LazySingleton<Preferences>.Instance.MusicVolumeEnabled;
            set
            {
                LazySingleton<Preferences>.Instance.MusicVolumeEnabled = value;
                SetAudioMixerVolumeProperty(MusicVolumeExposedKey, value ? MusicVolume : 0);
            }
        }

        public float MasterVolume
        {
            get => LazySingleton<Preferences>.Instance.MasterVolume;
            set
            {
                LazySingleton<Preferences>.Instance.MasterVolume = value;
                // Changing the level of a disabled channel stores it but keeps the mixer at 0
                // until the channel is enabled.
                SetAudioMixerVolumeProperty(MasterVolumeExposedKey, MasterVolumeEnabled ? value : 0);
            }
        }

        public float SfxVolume
        {
            get => LazySingleton<Preferences>.Instance.SFXVolume;
            set
            {
                LazySingleton<Preferences>.Instance.SFXVolume = value;
                SetAudioMixerVolumeProperty(SfxVolumeExposedKey, SfxVolumeEnabled ? value : 0);
            }
        }

        public float MusicVolume
        {
            get => LazySingleton<Preferences>.Instance.MusicVolume;
            set
            {
                LazySingleton<Preferences>.Instance.MusicVolume = value;
                SetAudioMixerVolumeProperty(MusicVolumeExposedKey, MusicVolumeEnabled ? value : 0);
            }
        }

        // Pause and Resume
        public void PauseAllAudioSources()
        {
            _oneShotAudioSource?.Pause();

            foreach (var audioSource in _audioSources)
            {
                audioSource.Pause();
            }

            foreach (var audioSource in _markedAudioSources.Values)
            {
                audioSource.Pause();
            }
        }

        public void ResumeAllAudioSources()
        {
            _oneShotAudioSource?.UnPause();

            foreach (var audioSource in _audioSources)
            {
                audioSource.UnPause();
            }

            foreach (var audioSource in _markedAudioSources.Values)
            {
                audioSource.UnPause();
            }
        }

        // Mutator
        private void SetAudioMixerVolumeProperty(string propertyKey, float normalizedValue)
        {
            // Out-of-range values are only logged; the clamp below still brings them into 0..1.
            if (normalizedValue is < 0 or > 1)
            {
                Debug.LogError("Not normalized value detected");
            }

            // Maps linearly from -80 dB at 0 to 0 dB at 1: 0.5 gives -40 dB, 0.25 gives -60 dB,
            // and 1.3 is clamped to 1 and gives 0 dB.
            var decibelValue = Mathf.Lerp(-80f, 0f, Mathf.Clamp01(normalizedValue));
            mainMixer.SetFloat(propertyKey, decibelValue);
        }

        // Play
        public void PlaySoundOneShot(Sound sound)
        {
            // One source serves every one-shot call; PlayOneShot lets clips overlap on it, so a
            // new clip does not wait for an earlier one to finish.
            if (_oneShotAudioSource == null)
            {
                _oneShotAudioSource = CreateAudioSource();
                _oneShotAudioSource.loop = false;
            }

            PlayOneShot(_oneShotAudioSource, sound);
        }

        public void PlaySound(Sound sound)
        {
            var audioSource = GetAudioSource();
            audioSource.loop = false;

            Play(audioSource, sound);
        }

        public void PlaySound(Sound sound, string key, bool loop = false)
        {
            var audioSource = GetAudioSource(key);
            // A keyed source keeps its settings between calls, so loop is set every time, and
            // playing a new sound under a busy key restarts that source with the new clip.
            audioSource.loop = loop;

            Play(audioSource, sound);
        }

        public void PlaySoundDelayed(Sound sound, float delay)
        {
            var audioSource = GetAudioSource();
            audioSource.loop = false;

            PlayWithDelay(audioSource, sound, delay);
        }

        public void PlaySoundDelayed(Sound sound, float delay, string key, bool loop = false)
        {
            var audioSource = GetAudioSource(key);
            audioSource.loop = loop;

            PlayWithDelay(audioSource, sound, delay);
        }

        // Sound control
        public void PauseSound(string key)
        {
            // Unknown keys are ignored by pause, resume and stop.
            if (_markedAudioSources.ContainsKey(key))
            {
                _markedAudioSources[key].Pause();
            }
        }

        public void ResumeSound(string key)
        {
            if (_markedAudioSources.ContainsKey(key))
            {
                _markedAudioSources[key].Play();
            }
        }

        public void StopSound(string key)
        {
            if (_markedAudioSources.ContainsKey(key))
            {
                var audioSource = _markedAudioSources[key];

                audioSource.Stop();
                // The key is removed before the object is destroyed, so a later call with the same
                // key creates a fresh source.
                _markedAudioSources.Remove(key);
                Destroy(audioSource.gameObject);
            }
        }

        // Play utility functions
        private void Play(AudioSource audioSource, Sound sound)
        {
            audioSource.clip = sound.AudioClip;
            // Pitch is reset to 1 on every play because sources are reused across sounds.
            audioSource.pitch = 1f;
            audioSource.outputAudioMixerGroup = sound.MixerGroup;
            audioSource.Play();
        }

        private void PlayWithDelay(AudioSource audioSource, Sound sound, float delay)
        {
            audioSource.clip = sound.AudioClip;
            audioSource.pitch = 1f;
            audioSource.outputAudioMixerGroup = sound.MixerGroup;
            audioSource.PlayDelayed(delay);
        }

        private void PlayOneShot(AudioSource audioSource, Sound sound)
        {
            audioSource.pitch = 1f;
            audioSource.outputAudioMixerGroup = sound.MixerGroup;
            // The clip is passed to PlayOneShot instead of assigned, leaving the source's clip
            // property untouched.
            audioSource.PlayOneShot(sound.AudioClip);
        }

        // Creators
        private AudioSource GetAudioSource()
        {
            // Takes the first pooled source that is not playing, or creates and adds a new one, so
            // the pool grows only when every existing source is busy.
            var audioSource = _audioSources.Find(s => !s.isPlaying);
            if (audioSource == null)
            {
                audioSource = CreateAudioSource();
                _audioSources.Add(audioSource);
            }

            return audioSource;
        }

        private AudioSource GetAudioSource(string sourceId)
        {
            // An unknown key gets a new source; an existing key reuses its source even if it is
            // still playing.
            if (!_markedAudioSources.ContainsKey(sourceId))
            {
                _markedAudioSources.Add(sourceId, CreateAudioSource());
            }

            return _markedAudioSources[sourceId];
        }

        private AudioSource CreateAudioSource()
        {
            var soundObject = new GameObject("AudioSource");
            soundObject.transform.SetParent(transform);
            var audioSource = soundObject.AddComponent<AudioSource>();
            // playOnAwake is turned off so a new source stays silent until a play method assigns a
            // clip; parenting to this object keeps the sources under the manager.
            audioSource.playOnAwake = false;
            return audioSource;
        }
    }
}
