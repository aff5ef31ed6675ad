/*
 * Asset describing one sound (clip, layer, mixer group, starting volume and mute, loop, 3D
 * distance range) and acting as a remote control for the AudioSourceControllers held in its lists.
 * PlayNew hands the track to the AudioPlayer singleton. Play, Pause, Stop, volume and mute calls
 * loop over the controller lists. Timed variants run through the CoroutineManager singleton, where
 * playback calls share one coroutine slot and volume and mute calls share another. An immediate
 * call stops whatever its slot holds before acting. volume and mute are runtime copies, reset from
 * the serialized values in OnEnable.
 */
using System.Collections;
using System.Collections.Generic;
using DORDANOR.Utilities.Coroutines;
using DORDANOR.Utilities.Singletons;
using UnityEngine;
using UnityEngine.Audio;

namespace DORDANOR.Audio.AudioPlayer
{
    [CreateAssetMenu(fileName = "NewAudioTrack", menuName = "Audio/Audio Track", order = 2)]
    [System.Serializable]
    public class AudioTrack :  ScriptableObject
    {
        [Header("ASSETS")]
        [SerializeField]
        private AudioClip _clip;
        [SerializeField]
        private AudioLayer _audioLayer;
        [SerializeField]
        private AudioMixerGroup _audioMixerGroup;
        
        /// <summary>
        /// Inspector starting level, kept in 0..1 by the Range attribute; OnEnable copies it into
        /// volume.
        /// </summary>
        [Header("INITIAL VALUES")]
        [Range(0, 1)]
        [SerializeField]
        private float _volume = 0.5f;
        /// <summary>
        /// Live level changed by SetVolume, FadeToVolume and FadeOut. It is NonSerialized, so
        /// changes made at runtime are never written into the asset.
        /// </summary>
        [System.NonSerialized]
        public float volume;
        /// <summary>
        /// Public, so Unity serializes it like the private SerializeField fields; it is the
        /// starting value copied into mute on enable.
        /// </summary>
        public bool _mute = false;
        [System.NonSerialized]
        public bool mute;
        [SerializeField]
        private bool _loop;
        
        [Header("3D SETTINGS")]
        [SerializeField]
        private float _minimumDistance = 1;
        [SerializeField]
        private float _maximumDistance = 100;

        public AudioClip clip
        {
            get { return _clip; }
        }
        
        public AudioLayer audioLayer
        {
            get { return _audioLayer; }
        }
        
        public AudioMixerGroup audioMixerGroup
        {
            get { return _audioMixerGroup; }
        }
        
        public bool loop
        {
            get { return _loop; }
        }

        public float minimumDistance
        {
            get { return _minimumDistance; }
        }

        public float maximumDistance
        {
            get { return _maximumDistance; }
        }
        
        /// <summary>
        /// Slot shared by every timed Play, Pause and Stop call and passed by ref to
        /// CoroutineManager.StartCoroutine. The immediate variants stop what it holds, so a pending
        /// timed playback change is cancelled.
        /// </summary>
        [System.NonSerialized] private IEnumerator activePlaybackControlCoroutine;
        /// <summary>
        /// Same role as the playback slot, but shared by SetVolume, FadeToVolume, FadeOut, Mute and
        /// UnMute.
        /// </summary>
        [System.NonSerialized] private IEnumerator activeVolumeControlCoroutine;
        
        /// <summary>
        /// Controllers this track drives; nothing in this class adds to or removes from these
        /// lists. ProcessStop and ProcessVolume walk activeAudioSources.
        /// </summary>
        [System.NonSerialized] public List<AudioSourceController> activeAudioSources = new List<AudioSourceController>();
        
        /// <summary>
        /// ProcessPause walks playingAudioSources and ProcessPlay walks pausedAudioSources, so Play
        /// only resumes controllers that are already paused and never starts new ones.
        /// </summary>
        [System.NonSerialized] public List<AudioSourceController> playingAudioSources = new List<AudioSourceController>();
        [System.NonSerialized] public List<AudioSourceController> pausedAudioSources = new List<AudioSourceController>();
        
        /// <summary>
        /// ProcessMute walks unMutedAudioSources and ProcessUnMute walks mutedAudioSources.
        /// </summary>
        [System.NonSerialized] public List<AudioSourceController> mutedAudioSources = new List<AudioSourceController>();
        [System.NonSerialized] public List<AudioSourceController> unMutedAudioSources = new List<AudioSourceController>();

        /// <summary>
        /// Runs when the asset is loaded or enabled, so each run begins from the inspector values
        /// rather than whatever the previous run left in volume and mute.
        /// </summary>
        private void OnEnable()
        {
            volume = _volume;
            mute = _mute;
        }

        #region PLAYBACK

        [ContextMenu("Play New")]
        public void PlayNew()
        {
            // default(Vector3) is the world origin; the remaining arguments are the same fixed
            // values used by the other PlayNew overloads.
            ScriptableObjectSingleton<AudioPlayer>.Instance.PlayNew(this, default(Vector3), null, 0, 0, 1);
        }

        public void PlayNew(Vector3 position)
        {
            ScriptableObjectSingleton<AudioPlayer>.Instance.PlayNew(this, position, null, 0, 0, 1);
        }

        public void PlayNew(Transform transform)
        {
            // Only the transform's position at this moment is passed. A null transform throws
            // NullReferenceException.
            ScriptableObjectSingleton<AudioPlayer>.Instance.PlayNew(this, transform.position, null, 0, 0, 1);
        }

        /// <summary>
        /// This parameterless overload exists because ContextMenu can only invoke methods without
        /// parameters. A bare Play() call resolves here rather than to the optional-argument
        /// overload, and both end in Play(0, 0).
        /// </summary>
        [ContextMenu("Play")]
        public void Play()
        {
            Play(0, 0);
        }
        
        /// <summary>
        /// Only values above zero count, so Play(-2, 0) behaves like Play(0, 0) and acts at once.
        /// When both values are positive, DelayDuration gets ProcessPlay and ProcessStop as its two
        /// callbacks. When only one is positive, Delay or Duration is used instead.
        /// </summary>
        public void Play(float delay = 0, float duration = 0)
        {
            if (delay > 0 && duration > 0)
            {
                MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref activePlaybackControlCoroutine, MonoBehaviourSingleton<CoroutineManager>.Instance.DelayDuration(delay, duration, () => { ProcessPlay(); }, () => { ProcessStop(); }));
            }
            else if (delay > 0)
            {
                MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref activePlaybackControlCoroutine, MonoBehaviourSingleton<CoroutineManager>.Instance.Delay(delay, () => { ProcessPlay(); }));
            }
            else if (duration > 0)
            {
                MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref activePlaybackControlCoroutine, MonoBehaviourSingleton<CoroutineManager>.Instance.Duration(duration, () => { ProcessPlay(); }, () => { ProcessStop(); }));
            }
            else
            {
                // Cancels a timed Play, Pause or Stop still pending in the shared slot, so it
                // cannot fire after this immediate play.
                if (activePlaybackControlCoroutine != null)
                {
                    MonoBehaviourSingleton<CoroutineManager>.Instance.StopCoroutine(activePlaybackControlCoroutine);
                }

                ProcessPlay();
            }
        }

        private void ProcessPlay()
        {
            // Walks from the end, which stays correct if a controller's Play removes it from
            // pausedAudioSources during the loop.
            for (int i = pausedAudioSources.Count - 1; i >= 0; i--)
            {
                pausedAudioSources[i].Play();
            }
        }
        
        [ContextMenu("Pause")]
        public void Pause()
        {
            Pause(0, 0);
        }
        
        /// <summary>
        /// Same branch order and playback slot as Play, with ProcessPause as the first callback.
        /// </summary>
        public void Pause(float delay = 0, float duration = 0)
        {
            if (delay > 0 && duration > 0)
            {
                MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref activePlaybackControlCoroutine, MonoBehaviourSingleton<CoroutineManager>.Instance.DelayDuration(delay, duration, () => { ProcessPause();}, () => { ProcessPlay(); }));
            }
            else if (delay > 0)
            {
                MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref activePlaybackControlCoroutine, MonoBehaviourSingleton<CoroutineManager>.Instance.Delay(delay, () => { ProcessPause();}));
            }
            else if (duration > 0)
            {
                MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref activePlaybackControlCoroutine, MonoBehaviourSingleton<CoroutineManager>.Instance.Duration(duration, () => { ProcessPause();}, () => { ProcessStop(); }));
            }
            else
            {
                if (activePlaybackControlCoroutine != null)
                {
                    MonoBehaviourSingleton<CoroutineManager>.Instance.StopCoroutine(activePlaybackControlCoroutine);
                }
                
                ProcessPause();
            }
        }
        
        private void ProcessPause()
        {
            // Iterates backwards for the same reason as ProcessPlay.
            for (int i = playingAudioSources.Count - 1; i >= 0; i--)
            {
                playingAudioSources[i].Pause();
            }
        }

        [ContextMenu("Stop")]
        public void Stop()
        {
            Stop(0);
        }
        
        /// <summary>
        /// Takes only a delay; a value of zero or below stops at once.
        /// </summary>
        public void Stop(float delay = 0)
        {
            if (delay > 0)
            {
                MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref activePlaybackControlCoroutine, MonoBehaviourSingleton<CoroutineManager>.Instance.Delay(delay, () => { ProcessStop();}));
            }
            else
            {
                if (activePlaybackControlCoroutine != null)
                {
                    MonoBehaviourSingleton<CoroutineManager>.Instance.StopCoroutine(activePlaybackControlCoroutine);
                }
                
                ProcessStop();
            }
        }

        private void ProcessStop()
        {
            // Reaches every controller in activeAudioSources, walking backwards like the other
            // loops.
            for (int i = activeAudioSources.Count - 1; i >= 0; i--)
            {
                activeAudioSources[i].Stop();
            }
        }

        #endregion
        #region VOLUME
        
        /// <summary>
        /// The level is clamped into 0..1 first, so SetVolume(1.5f) applies 1. The timing branches
        /// match Play but use the volume slot.
        /// </summary>
        public void SetVolume(float newVolume, bool autoUnMute = false, float delay = 0, float duration = 0)
        {
            newVolume = Mathf.Clamp01(newVolume);

            if (delay > 0 && duration > 0)
            {
                // Captured now, so the second callback restores the level from the moment of the
                // call. With volume 0.8, SetVolume(0.2f, false, 1, 2) hands 0.2 to the first
                // callback and 0.8 to the second, even if volume changed in between.
                float currentVolume = volume;

                MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref activeVolumeControlCoroutine, MonoBehaviourSingleton<CoroutineManager>.Instance.DelayDuration(delay, duration, () => { ProcessVolume(newVolume, autoUnMute);}, () => { ProcessVolume(currentVolume, autoUnMute);}));
            }
            else if (delay > 0)
            {
                MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref activeVolumeControlCoroutine, MonoBehaviourSingleton<CoroutineManager>.Instance.Delay(delay, () => { ProcessVolume(newVolume, autoUnMute);}));
            }
            else if (duration > 0)
            {
                float currentVolume = volume;
                
                MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref activeVolumeControlCoroutine, MonoBehaviourSingleton<CoroutineManager>.Instance.Duration(duration, () => { ProcessVolume(newVolume, autoUnMute);}, () => { ProcessVolume(currentVolume, autoUnMute);}));
            }
            else
            {
                // Cancels a pending fade, timed volume change or timed mute, since all of them
                // share this slot.
                if (activeVolumeControlCoroutine != null)
                {
                    MonoBehaviourSingleton<CoroutineManager>.Instance.StopCoroutine(activeVolumeControlCoroutine);
                }

                ProcessVolume(newVolume, autoUnMute);
            }
        }

        /// <summary>
        /// volume is read when this call is made and passed as the fade's start value. With a
        /// delay, the fade therefore starts from the level at call time, not the level when the
        /// delay ends. Each value the coroutine reports goes through ProcessVolume with autoUnMute.
        /// </summary>
        public void FadeToVolume(float newVolume, float fadeDuration, bool autoUnMute = false, float delay = 0)
        {
            newVolume = Mathf.Clamp01(newVolume);

            if (delay > 0)
            {
                MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref activeVolumeControlCoroutine, MonoBehaviourSingleton<CoroutineManager>.Instance.FloatDelayDuration(delay, fadeDuration, volume, newVolume, null, (value) => { ProcessVolume(value, autoUnMute); }, null));
            }
            else
            {
                MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref activeVolumeControlCoroutine, MonoBehaviourSingleton<CoroutineManager>.Instance.FloatDuration(fadeDuration, volume, newVolume, null, (value) => { ProcessVolume(value, autoUnMute); }, null));
            }
        }
        
        /// <summary>
        /// Fades from the current volume to 0 with autoUnMute left false. When stopOnEnd is set,
        /// ProcessStop is passed as the final callback. The track's volume stays at 0 afterwards,
        /// because neither this method nor ProcessStop restores it; call SetVolume or FadeToVolume
        /// to raise it again.
        /// </summary>
        public void FadeOut(float fadeDuration, bool stopOnEnd = true, float delay = 0)
        {
            if (delay > 0)
            {
                if (stopOnEnd)
                {
                    MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref activeVolumeControlCoroutine, MonoBehaviourSingleton<CoroutineManager>.Instance.FloatDelayDuration(delay, fadeDuration, volume, 0, null, (value) => { ProcessVolume(value); }, () => { ProcessStop(); }));
                }
                else
                {
                    MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref activeVolumeControlCoroutine, MonoBehaviourSingleton<CoroutineManager>.Instance.FloatDelayDuration(delay, fadeDuration, volume, 0, null, (value) => { ProcessVolume(value); }, null));
                }
            }
            else
            {
                if (stopOnEnd)
                {
                    MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref activeVolumeControlCoroutine, MonoBehaviourSingleton<CoroutineManager>.Instance.FloatDuration(fadeDuration, volume, 0, null, (value) => { ProcessVolume(value); }, () => { ProcessStop(); }));
                }
                else
                {
                    MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref activeVolumeControlCoroutine, MonoBehaviourSingleton<CoroutineManager>.Instance.FloatDuration(fadeDuration, volume, 0, null, (value) => { ProcessVolume(value); }, null));
                }
            }
        }
        
        #endregion
        #region MUTE
        
        [ContextMenu("Mute")]
        public void Mute()
        {
            Mute(0, 0);
        }
        
        /// <summary>
        /// Uses the volume slot rather than the playback slot, so an immediate Mute also cancels a
        /// running fade or timed SetVolume. With a duration, ProcessUnMute is the second callback.
        /// </summary>
        public void Mute(float delay = 0, float duration = 0)
        {
            if (delay > 0 && duration > 0)
            {
                MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref activeVolumeControlCoroutine, MonoBehaviourSingleton<CoroutineManager>.Instance.DelayDuration(delay, duration, ProcessMute, ProcessUnMute));
            }
            else if (delay > 0)
            {
                MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref activeVolumeControlCoroutine, MonoBehaviourSingleton<CoroutineManager>.Instance.Delay(delay, ProcessMute));
            }
            else if (duration > 0)
            {
                MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref activeVolumeControlCoroutine, MonoBehaviourSingleton<CoroutineManager>.Instance.Duration(duration, ProcessMute, ProcessUnMute));
            }
            else
            {
                if (activeVolumeControlCoroutine != null)
                {
                    MonoBehaviourSingleton<CoroutineManager>.Instance.StopCoroutine(activeVolumeControlCoroutine);
                }

                ProcessMute();
            }
        }

        [ContextMenu("UnMute")]
        public void UnMute()
        {
            UnMute(0);
        }

        /// <summary>
        /// Shares the volume slot, so an immediate UnMute likewise cancels any pending fade or
        /// timed mute.
        /// </summary>
        public void UnMute(float delay = 0)
        {
            if (delay > 0)
            {
                MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref activeVolumeControlCoroutine, MonoBehaviourSingleton<CoroutineManager>.Instance.Delay(delay, ProcessUnMute));
            }
            else
            {
                if (activeVolumeControlCoroutine != null)
                {
                    MonoBehaviourSingleton<CoroutineManager>.Instance.StopCoroutine(activeVolumeControlCoroutine);
                }

                ProcessUnMute();
            }
        }

        private void ProcessMute()
        {
            // The flag is set before the loop, so the track already reads as muted while its
            // controllers are being muted.
            mute = true;

            for (int i = unMutedAudioSources.Count - 1; i >= 0; i--)
            {
                unMutedAudioSources[i].Mute();
            }
        }

        private void ProcessUnMute()
        {
            mute = false;

            for (int i = mutedAudioSources.Count - 1; i >= 0; i--)
            {
                mutedAudioSources[i].UnMute();
            }
        }
        
        #endregion

        /// <summary>
        /// UpdateVolume receives only the autoUnMute flag, not the level, so the volume field is
        /// written before the loop. During a fade this runs once for every value the coroutine
        /// reports.
        /// </summary>
        private void ProcessVolume(float newVolume, bool autoUnMute = false)
        {
            this.volume = newVolume;

            for (int i = activeAudioSources.Count - 1; i >= 0; i--)
            {
                activeAudioSources[i].UpdateVolume(autoUnMute);
            }
        }
    }
}
