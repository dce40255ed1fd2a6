/*
 * EduUtils.Sound: one shared SoundManager holding named layers of clips, each clip played through an
 * AudioSource that the manager owns.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EduUtils.Sound
{
    /// <summary>
    /// Each SoundClip has its own AudioSource on the manager's object, and the constructor binds
    /// the clip to it, so Play needs no further setup.
    /// </summary>
    public class SoundClip
    {
        public readonly AudioClip clip;
        private readonly AudioSource _source;

        internal SoundClip(AudioClip clip, AudioSource source)
        {
            this.clip = clip;
            _source = source;
            _source.clip = clip;
        }

        public void Play() => _source.Play();
        internal void Stop() => _source.Stop();
    }

    public class SoundLayer
    {
        public readonly string name;
        internal readonly List<SoundClip> sounds = new List<SoundClip>();

        internal SoundLayer(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// This returns the earliest added clip with that name, or null if none matches.
        /// </summary>
        public SoundClip getSoundByName(string soundName) => sounds.FirstOrDefault(s => s.clip.name == soundName);
    }

    public class SoundManager
    {
        private static SoundManager _instance;

        /// <summary>
        /// One object holds every AudioSource of the manager, so reset can remove all of them by
        /// destroying it.
        /// </summary>
        private readonly GameObject _sources = new GameObject("SoundManager");
        private readonly List<SoundLayer> _layers = new List<SoundLayer>();

        /// <summary>Drops the shared manager and its sounds; the next getInstance makes a new one.</summary>
        public static void reset()
        {
            if (_instance != null) Object.Destroy(_instance._sources);
            _instance = null;
        }

        public static SoundManager getInstance() => _instance ?? (_instance = new SoundManager());

        public SoundClip addSound(AudioClip clip, string layer)
        {
            // Each call adds a new AudioSource, even for a clip already added. A layer is created
            // the first time its name is used.
            var sound = new SoundClip(clip, _sources.AddComponent<AudioSource>());
            var soundLayer = getLayerByName(layer);
            if (soundLayer == null) _layers.Add(soundLayer = new SoundLayer(layer));
            soundLayer.sounds.Add(sound);
            return sound;
        }

        public void addSounds(AudioClip[] clips, string layer)
        {
            foreach (var clip in clips) addSound(clip, layer);
        }

        public SoundLayer getLayerByName(string layerName) => _layers.FirstOrDefault(l => l.name == layerName);

        public void Play(SoundClip sound) => sound.Play();

        public void StopAll()
        {
            // Every sound in every layer is stopped, whatever layer it is in.
            foreach (var sound in _layers.SelectMany(l => l.sounds)) sound.Stop();
        }
    }
}
