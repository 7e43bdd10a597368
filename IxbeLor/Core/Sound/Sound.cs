using System;
using UnityEngine;
using UnityEngine.Audio;

namespace IxbeLor.Core.Sound
{
    /// <summary>
    /// A clip and the mixer group it plays on.
    /// </summary>
    [Serializable]
    public class Sound
    {
        /// <summary>
        /// Assigned in the Inspector; these read-only properties expose the serialized fields
        /// below.
        /// </summary>
        public AudioClip AudioClip => audioClip;
        public AudioMixerGroup MixerGroup => mixerGroup;

        [SerializeField] private AudioClip audioClip;
        [SerializeField] private AudioMixerGroup mixerGroup;
    }
}
