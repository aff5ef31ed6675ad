/*
 * Groups audio sources under one mixer group as a ScriptableObject asset and drives playback,
 * volume and mute for all of them at once. Public Play, Pause, Stop, SetVolume, FadeToVolume,
 * FadeOut, Mute and UnMute either act at once through the matching Process method or schedule that
 * method on the CoroutineManager singleton. Playback calls share one coroutine field and volume
 * and mute calls share another, so an immediate call stops whatever its group had scheduled. The
 * Process methods walk the controller lists, and the volume and mute ones then raise
 * onVolumeChanged or onMuteChange.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using DORDANOR.Utilities.Singletons;
using DORDANOR.Utilities.Coroutines;

namespace DORDANOR.Audio.AudioPlayer
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "NewAudioLayer", menuName = "Audio/Audio Layer", order = 3)]
    public class AudioLayer : ScriptableObject
    {
        #region EVENTS
        /// <summary>
        /// Neither event class is marked serializable and both event fields are NonSerialized, so
        /// listeners can only be added from code at runtime.
        /// </summary>
        public class FloatUnityEvent : UnityEvent<float> { }
        public class BoolUnityEent : UnityEvent<bool> { }
        #endregion

        [SerializeField]
        private AudioMixerGroup _audioMixerGroup;
        /// <summary>
        /// Read-only access to the mixer group assigned in the inspector; nothing in this class
        /// routes audio through it.
        /// </summary>
        public AudioMixerGroup audioMixerGroup
        {
            get
            {
                return this._audioMixerGroup;
            }
        }

        /// <summary>
        /// Inspector starting value, clamped by Range to 0..1; runtime changes go to the
        /// NonSerialized volume field so they never write back into the asset.
        /// </summary>
        [SerializeField, Range(0, 1), Header("INITIAL VALUES")]
        private float _volume = 0.5f;
        [System.NonSerialized]
        public float volume;

        /// <summary>
        /// Starting mute state; public fields are serialized, so this one is saved with the asset
        /// and copied into mute on enable.
        /// </summary>
        public bool _mute = false;
        [System.NonSerialized]
        public bool mute = false;

        /// <summary>
        /// The layer reads these lists but does not fill them; each loop walks them from the end,
        /// so a controller leaving a list during its own call does not cause the next entry to be
        /// skipped.
        /// </summary>
        [System.NonSerialized]
        public List<AudioSourceController> activeAudioSources = new List<AudioSourceController>();
        [System.NonSerialized]
        public List<AudioSourceController> playingAudioSources = new List<AudioSourceController>();
        [System.NonSerialized]
        public List<AudioSourceController> pausedAudioSources = new List<AudioSourceController>();
        [System.NonSerialized]
        public List<AudioSourceController> mutedAudioSources = new List<AudioSourceController>();
        [System.NonSerialized]
        public List<AudioSourceController> unMutedAudioSources = new List<AudioSourceController>();

        /// <summary>
        /// Shared by Play, Pause and Stop, so a newer scheduled playback call takes this field's
        /// place and an immediate one stops what it holds.
        /// </summary>
        [System.NonSerialized]
        System.Collections.IEnumerator activePlaybackControlCoroutine;
        /// <summary>
        /// Shared by SetVolume, the fades, Mute and UnMute, so an immediate Mute or UnMute also
        /// stops a fade in progress.
        /// </summary>
        [System.NonSerialized]
        System.Collections.IEnumerator activeVolumeControlCoroutine;

        [System.NonSerialized]
        public FloatUnityEvent onVolumeChanged = new FloatUnityEvent();
        [System.NonSerialized]
        public BoolUnityEent onMuteChange = new BoolUnityEent();

        /// <summary>
        /// Resets runtime state from the serialized starting values each time the asset is enabled,
        /// discarding volume and mute changes made earlier.
        /// </summary>
        private void OnEnable()
        {
            this.volume = this._volume;
            this.mute = this._mute;
        }


        #region PLAYBACK METHODS

        [ContextMenu("Play")]
        public void Play()
        {
            Play(0, 0);
        }

        /// <summary>
        /// With delay and duration both above zero, ProcessPlay and ProcessStop are handed to the
        /// delay-and-duration routine; one value alone uses the matching single routine; zero or
        /// negative values for both run at once.
        /// </summary>
        public void Play(float delay = 0, float duration = 0)
        {
            if (delay > 0 && duration > 0)
            {
                MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref this.activePlaybackControlCoroutine, MonoBehaviourSingleton<CoroutineManager>.Instance.DelayDuration(delay, duration, () => { ProcessPlay(); }, () => { this.ProcessStop(); }));
            }
            else if (delay > 0)
            {
                MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref this.activePlaybackControlCoroutine, MonoBehaviourSingleton<CoroutineManager>.Instance.Delay(delay, () => { ProcessPlay(); }));
            }
            else if (duration > 0)
            {
                MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref this.activePlaybackControlCoroutine, MonoBehaviourSingleton<CoroutineManager>.Instance.Duration(duration, () => { ProcessPlay(); }, () => { this.ProcessStop(); }));
            }
            else
            {
                // Stopping the pending playback coroutine keeps an earlier scheduled Pause or Stop
                // from undoing this immediate play.
                if (this.activePlaybackControlCoroutine != null)
                {
                    MonoBehaviourSingleton<CoroutineManager>.Instance.StopCoroutine(this.activePlaybackControlCoroutine);
                }

                ProcessPlay();
            }
        }

        /// <summary>
        /// Resumes only sources listed as paused; stopped sources that were never paused are not
        /// started here.
        /// </summary>
        private void ProcessPlay()
        {
            for (int a = this.pausedAudioSources.Count - 1; a >= 0; a--)
            {
                this.pausedAudioSources[a].Play();
            }
        }


        [ContextMenu("Pause")]
        public void Pause()
        {
            Pause(0, 0);
        }

        /// <summary>
        /// With a duration, ProcessPlay is passed as the second callback, so a timed pause resumes
        /// the same playing set.
        /// </summary>
        public void Pause(float delay = 0, float duration = 0)
        {
            if (delay > 0 && duration > 0)
            {
                MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref this.activePlaybackControlCoroutine, MonoBehaviourSingleton<CoroutineManager>.Instance.DelayDuration(delay, duration, () => { ProcessPause(); }, () => { ProcessPlay(); }));
            }
            else if (delay > 0)
            {
                MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref this.activePlaybackControlCoroutine, MonoBehaviourSingleton<CoroutineManager>.Instance.Delay(delay, () => { ProcessPause(); }));
            }
            else if (duration > 0)
            {
                MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref this.activePlaybackControlCoroutine, MonoBehaviourSingleton<CoroutineManager>.Instance.Duration(duration, () => { ProcessPause(); }, () => { ProcessPlay(); }));
            }
            else
            {
                if (this.activePlaybackControlCoroutine != null)
                {
                    MonoBehaviourSingleton<CoroutineManager>.Instance.StopCoroutine(this.activePlaybackControlCoroutine);
                }

                ProcessPause();
            }
        }

        /// <summary>
        /// Pauses only sources in the playing list.
        /// </summary>
        private void ProcessPause()
        {
            for (int a = this.playingAudioSources.Count - 1; a >= 0; a--)
            {
                this.playingAudioSources[a].Pause();
            }
        }

        [ContextMenu("Stop")]
        public void Stop()
        {
            Stop(0);
        }

        /// <summary>
        /// Takes no duration because a stop has no state to return to.
        /// </summary>
        public void Stop(float delay = 0)
        {
            if (delay > 0)
            {
                MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref this.activePlaybackControlCoroutine, MonoBehaviourSingleton<CoroutineManager>.Instance.Delay(delay, () => { ProcessStop(); }));
            }
            else
            {
                if (this.activePlaybackControlCoroutine != null)
                {
                    MonoBehaviourSingleton<CoroutineManager>.Instance.StopCoroutine(this.activePlaybackControlCoroutine);
                }

                ProcessStop();
            }
        }

        /// <summary>
        /// Stops every active source, whether playing or paused.
        /// </summary>
        private void ProcessStop()
        {
            for (int a = this.activeAudioSources.Count - 1; a >= 0; a--)
            {
                this.activeAudioSources[a].Stop();
            }
        }
        #endregion

        #region VOLUME CONTROL METHODS
        /// <summary>
        /// Clamps first, so 1.4 becomes 1 and -0.2 becomes 0.
        /// </summary>
        public void SetVolume(float newVolume, bool autoUnMute = false, float delay = 0, float duration = 0)
        {
            newVolume = Mathf.Clamp01(newVolume);

            if (delay > 0 && duration > 0)
            {
                // Captured at call time, so with volume at 0.5, SetVolume(0.2, duration: 3) sets
                // 0.2 and the second callback restores 0.5, not a value set while waiting.
                System.Single currentVolume = this.volume;
                MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref this.activeVolumeControlCoroutine, MonoBehaviourSingleton<CoroutineManager>.Instance.DelayDuration(delay, duration, () => { ProcessVolume(newVolume, autoUnMute); }, () => { ProcessVolume(currentVolume, autoUnMute); }));
            }
            else if (delay > 0)
            {
                MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref this.activeVolumeControlCoroutine, MonoBehaviourSingleton<CoroutineManager>.Instance.Delay(delay, () => { ProcessVolume(newVolume, autoUnMute); }));
            }
            else if (duration > 0)
            {
                System.Single currentVolume = this.volume;
                MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref this.activeVolumeControlCoroutine, MonoBehaviourSingleton<CoroutineManager>.Instance.Duration(duration, () => { ProcessVolume(newVolume, autoUnMute); }, () => { ProcessVolume(currentVolume, autoUnMute); }));
            }
            else
            {
                // Cancels any pending volume change, fade or timed mute before applying the new
                // volume.
                if (this.activeVolumeControlCoroutine != null)
                {
                    MonoBehaviourSingleton<CoroutineManager>.Instance.StopCoroutine(this.activeVolumeControlCoroutine);
                }

                ProcessVolume(newVolume, autoUnMute);
            }
        }

        /// <summary>
        /// The fade starts from this.volume as read at call time, even when a delay puts off the
        /// fade itself; each interpolated value goes through ProcessVolume.
        /// </summary>
        public void FadeToVolume(float newVolume, float fadeDuration, bool autoUnMute = false, float delay = 0)
        {
            newVolume = Mathf.Clamp01(newVolume);

            if (delay > 0)
            {
                MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref this.activeVolumeControlCoroutine, MonoBehaviourSingleton<CoroutineManager>.Instance.FloatDelayDuration(delay, fadeDuration, this.volume, newVolume, null, (System.Single value) => { ProcessVolume(value, autoUnMute); }));
            }
            else
            {
                MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref this.activeVolumeControlCoroutine, MonoBehaviourSingleton<CoroutineManager>.Instance.FloatDuration(fadeDuration, this.volume, newVolume, null, (System.Single value) => { ProcessVolume(value, autoUnMute); }));
            }
        }

        /// <summary>
        /// Fades to 0 without auto-unmuting; volume stays at 0 afterwards, and a later Play does
        /// not raise it, so SetVolume or FadeToVolume is needed.
        /// </summary>
        public void FadeOut(float fadeDuration, bool stopOnEnd = true, float delay = 0)
        {
            if (delay > 0)
            {
                if (stopOnEnd)
                {
                    // With stopOnEnd, ProcessStop is passed as an extra callback after the volume
                    // callback.
                    MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref this.activeVolumeControlCoroutine, MonoBehaviourSingleton<CoroutineManager>.Instance.FloatDelayDuration(delay, fadeDuration, this.volume, 0, null, (System.Single value) => { ProcessVolume(value); }, () => { this.ProcessStop(); }));
                }
                else
                {
                    MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref this.activeVolumeControlCoroutine, MonoBehaviourSingleton<CoroutineManager>.Instance.FloatDelayDuration(delay, fadeDuration, this.volume, 0, null, (System.Single value) => { ProcessVolume(value); }));
                }
            }
            else
            {
                if (stopOnEnd)
                {
                    MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref this.activeVolumeControlCoroutine, MonoBehaviourSingleton<CoroutineManager>.Instance.FloatDuration(fadeDuration, this.volume, 0, null, (System.Single value) => { ProcessVolume(value); }, () => { this.ProcessStop(); }));
                }
                else
                {
                    MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref this.activeVolumeControlCoroutine, MonoBehaviourSingleton<CoroutineManager>.Instance.FloatDuration(fadeDuration, this.volume, 0, null, (System.Single value) => { ProcessVolume(value); }));
                }
            }
        }

        [ContextMenu("Mute")]
        public void Mute()
        {
            Mute(0, 0);
        }

        /// <summary>
        /// A timed mute passes ProcessUnMute as the second callback, so the layer is unmuted again
        /// afterwards.
        /// </summary>
        public void Mute(float delay = 0, float duration = 0)
        {
            if (delay > 0 && duration > 0)
            {
                MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref this.activeVolumeControlCoroutine, MonoBehaviourSingleton<CoroutineManager>.Instance.DelayDuration(delay, duration, () => { this.ProcessMute(); }, () => { ProcessUnMute(); }));
            }
            else if (delay > 0)
            {
                MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref this.activeVolumeControlCoroutine, MonoBehaviourSingleton<CoroutineManager>.Instance.Delay(delay, () => { ProcessMute(); }));
            }
            else if (duration > 0)
            {
                MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref this.activeVolumeControlCoroutine, MonoBehaviourSingleton<CoroutineManager>.Instance.Duration(duration, () => { ProcessMute(); }, () => { ProcessUnMute(); }));
            }
            else
            {
                if (this.activeVolumeControlCoroutine != null)
                {
                    MonoBehaviourSingleton<CoroutineManager>.Instance.StopCoroutine(this.activeVolumeControlCoroutine);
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
        /// Like Stop, this takes no duration because unmuting has no timed opposite here.
        /// </summary>
        public void UnMute(float delay = 0)
        {
            if (delay > 0)
            {
                MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(ref this.activeVolumeControlCoroutine, MonoBehaviourSingleton<CoroutineManager>.Instance.Delay(delay, () => { ProcessUnMute(); }));
            }
            else
            {
                if (this.activeVolumeControlCoroutine != null)
                {
                    MonoBehaviourSingleton<CoroutineManager>.Instance.StopCoroutine(this.activeVolumeControlCoroutine);
                }

                ProcessUnMute();
            }
        }

        private void ProcessMute()
        {
            // Returns early when already muted, so repeated calls mute no source twice and raise
            // no extra onMuteChange.
            if (this.mute) { return; }

            this.mute = true;

            // Mutes only the sources listed as unmuted.
            for (int i = this.unMutedAudioSources.Count - 1; i >= 0; i--)
            {
                this.unMutedAudioSources[i].Mute();
            }

            this.onMuteChange.Invoke(true);
        }

        private void ProcessUnMute()
        {
            // Same guard as ProcessMute: unmuting an unmuted layer neither changes sources nor
            // raises the event.
            if (!this.mute) { return; }

            this.mute = false;

            for (int i = this.mutedAudioSources.Count - 1; i >= 0; i--)
            {
                this.mutedAudioSources[i].UnMute();
            }

            this.onMuteChange.Invoke(false);
        }

        /// <summary>
        /// Exact float comparison skips calls that would not change the value, so a fade step
        /// repeating the current volume updates no sources and raises no event.
        /// </summary>
        private void ProcessVolume(System.Single newVolume, bool autoUnMute = false)
        {
            if (newVolume == this.volume) { return; }

            // Assigned before the loop, so anything reading volume during UpdateVolume or from
            // onVolumeChanged sees the new value.
            this.volume = newVolume;

            for (int i = this.activeAudioSources.Count - 1; i >= 0; i--)
            {
                // Every active source is told to update, with autoUnMute passed through unchanged.
                this.activeAudioSources[i].UpdateVolume(autoUnMute);
            }

            this.onVolumeChanged.Invoke(this.volume);
        }
        #endregion
    }
}
