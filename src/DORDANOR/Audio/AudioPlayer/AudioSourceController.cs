/*
 * Wraps a Unity AudioSource so clips can be played, paused, stopped, muted, re-volumed and faded,
 * either at once or after a delay and for a set duration. Each public call picks a branch from its
 * delay and duration. It then either runs a private Process method now or hands that method to the
 * CoroutineManager singleton, keeping the coroutine handle in one of two fields: one for playback,
 * one for volume and mute. The Process methods change the AudioSource and move this controller
 * between the playing, paused, muted and unmuted lists held by the current AudioTrack, the
 * AudioLayer and the AudioPlayer singleton. Volume is kept unscaled and multiplied by the track,
 * layer and player volumes each time it is applied, and pooled instances go back to the
 * AudioPlayer pool when stopped.
 */
using System.Collections;
using DORDANOR.Utilities.Coroutines;
using DORDANOR.Utilities.ObjectPooling;
using DORDANOR.Utilities.Singletons;
using UnityEngine;

namespace DORDANOR.Audio.AudioPlayer
{
  /// <summary>
  /// An Audio Source controller used for Controlling Audio Clips played through Audio Sources
  /// </summary>
  [RequireComponent(typeof(AudioSource))]
  [AddComponentMenu("DORDANOR/Audio/Audio Source Controller")]
  public class AudioSourceController : MonoBehaviour, IObjectPoolObject
  {
    /// <summary>
    /// Layer whose volume multiplies this source's volume and whose lists track this controller;
    /// cleared to null by OnDeactivateFromPool.
    /// </summary>
    public AudioLayer audioLayer;

    private AudioSource audioSource;
    /// <summary>
    /// Set only by Play when an AudioTrack is passed; supplies a volume multiplier and the loop
    /// flag, and holds its own lists of this controller.
    /// </summary>
    private AudioTrack currentAudioTrack;

    /// <summary>
    /// True for instances owned by the AudioPlayer pool; such instances skip self-registration in
    /// Start and are deactivated through the pool in ProcessStop instead of only leaving the lists.
    /// </summary>
    [HideInInspector]
    public bool audioPoolObject;

    /// <summary>
    /// The volume before the track, layer and player multipliers are applied, so UpdateVolume can
    /// reapply it and fades start from it.
    /// </summary>
    private float localUnclampedVolume;
    /// <summary>
    /// Handle for the pending timed play, pause or stop; passed by ref to StartCoroutine so later
    /// calls can stop it.
    /// </summary>
    private IEnumerator activePlaybackControlCoroutine = null;
    /// <summary>
    /// Handle for the pending volume change, fade or timed mute; mute and volume share this one
    /// slot.
    /// </summary>
    private IEnumerator activeVolumeControlCoroutine = null;
    /// <summary>
    /// Saved position in samples, written by ProcessPause and read once by ProcessPlay; zero means
    /// start from the beginning.
    /// </summary>
    private int playbackPosition;

    public AudioSource AudioSource
    {
      get
      {
        // Fetched lazily because RequireComponent guarantees an AudioSource on the same
        // GameObject; the setter lets another source be swapped in.
        if (audioSource == null)
        {
          audioSource = GetComponent<AudioSource>();
        }

        return audioSource;
      }
      set { audioSource = value; }
    }

    #region MonoBehaviour Methods.

    private void Start()
    {
      if (AudioSource == null)
      {
        return;
      }

      // Pooled instances are registered by whoever plays them, so only scene-placed controllers
      // register themselves here.
      if (!audioPoolObject)
      {
        // Collect Playback and Mute Statuses.
        bool playing = AudioSource.playOnAwake || AudioSource.isPlaying;
        // Holds the source's own mute flag; below it is OR-ed with the layer's mute before the
        // layer and player lists are filled.
        bool muted = AudioSource.mute;

        // Track AudioSource.
        if (currentAudioTrack != null)
        {
          // Each Contains check keeps a list free of duplicates if this controller was already
          // added elsewhere.
          if (!currentAudioTrack.activeAudioSources.Contains(this))
          {
            currentAudioTrack.activeAudioSources.Add(this);
          }

          // A source that is neither playing nor set to play on awake counts as paused, so it
          // always lands in exactly one of the two lists.
          if (playing && !currentAudioTrack.playingAudioSources.Contains(this))
          {
            currentAudioTrack.playingAudioSources.Add(this);
          }
          else if (!currentAudioTrack.pausedAudioSources.Contains(this))
          {
            currentAudioTrack.pausedAudioSources.Add(this);
          }

          if (AudioSource.mute && !currentAudioTrack.mutedAudioSources.Contains(this))
          {
            currentAudioTrack.mutedAudioSources.Add(this);
          }
          else if (!currentAudioTrack.unMutedAudioSources.Contains(this))
          {
            currentAudioTrack.unMutedAudioSources.Add(this);
          }
        }

        // Track in the AudioLayer.
        if (audioLayer != null)
        {
          // A muted layer makes the source count as muted in the layer and player lists and
          // triggers ProcessMute below.
          muted = muted || audioLayer.mute;

          if (!audioLayer.activeAudioSources.Contains(this))
          {
            audioLayer.activeAudioSources.Add(this);
          }

          if (playing && !audioLayer.playingAudioSources.Contains(this))
          {
            audioLayer.playingAudioSources.Add(this);
          }
          else if (!audioLayer.pausedAudioSources.Contains(this))
          {
            audioLayer.pausedAudioSources.Add(this);
          }

          if (muted && !audioLayer.mutedAudioSources.Contains(this))
          {
            audioLayer.mutedAudioSources.Add(this);
          }
          else if (!audioLayer.unMutedAudioSources.Contains(this))
          {
            audioLayer.unMutedAudioSources.Add(this);
          }
        }

        // Track in the AudioPlayer.
        if (!AudioPlayer.Instance.activeAudioSources.Contains(this))
        {
          AudioPlayer.Instance.activeAudioSources.Add(this);
        }

        if (playing && !AudioPlayer.Instance.playingAudioSources.Contains(this))
        {
          AudioPlayer.Instance.playingAudioSources.Add(this);
        }
        else if (!AudioPlayer.Instance.pausedAudioSources.Contains(this))
        {
          AudioPlayer.Instance.pausedAudioSources.Add(this);
        }

        if (muted && !AudioPlayer.Instance.mutedAudioSources.Contains(this))
        {
          AudioPlayer.Instance.mutedAudioSources.Add(this);
        }
        else if (!AudioPlayer.Instance.unMutedAudioSources.Contains(this))
        {
          AudioPlayer.Instance.unMutedAudioSources.Add(this);
        }

        // Get Base Volume.
        localUnclampedVolume = AudioSource.volume;

        // Update Volume.
        ProcessVolume(AudioSource.volume);

        // Update State.
        if (muted)
        {
          ProcessMute();
        }
      }
    }

    /// <summary>
    /// Destroying the object runs the same cleanup as returning it to the pool, so no list keeps a
    /// reference to a destroyed controller.
    /// </summary>
    private void OnDestroy()
    {
      OnDeactivateFromPool();
    }

    /// <summary>
    /// The method called when the AudioSourceController is Activated from the ObjectPool.
    /// </summary>
    public void OnActivateFromPool()
    {
    }

    /// <summary>
    /// The method called when the AudioSourceController is Deactivated from the ObjectPool.
    /// </summary>
    public void OnDeactivateFromPool()
    {
      // Clears the clip, mute and loop flags so a reused pooled source starts from a blank state.
      AudioSource.clip = null;
      AudioSource.mute = false;
      AudioSource.loop = false;
      playbackPosition = 0;
      CoroutineManager coroutineManager = CoroutineManager.Instance;

      // The CoroutineManager and AudioPlayer null checks let this cleanup run even when those
      // singletons are already gone, for example while the scene is torn down.
      if (coroutineManager != null)
      {
        if (activePlaybackControlCoroutine != null)
        {
          coroutineManager.StopCoroutine(activePlaybackControlCoroutine);
        }

        if (activeVolumeControlCoroutine != null)
        {
          coroutineManager.StopCoroutine(activeVolumeControlCoroutine);
        }
      }

      activePlaybackControlCoroutine = null;
      activeVolumeControlCoroutine = null;

      if (currentAudioTrack != null)
      {
        currentAudioTrack.playingAudioSources.Remove(this);
        currentAudioTrack.pausedAudioSources.Remove(this);
        currentAudioTrack.mutedAudioSources.Remove(this);
        currentAudioTrack.unMutedAudioSources.Remove(this);
        currentAudioTrack.activeAudioSources.Remove(this);

        // Dropping the track and layer references means a later Play without a track uses
        // multipliers of 1 for them.
        currentAudioTrack = null;
      }

      if (audioLayer != null)
      {
        audioLayer.playingAudioSources.Remove(this);
        audioLayer.pausedAudioSources.Remove(this);
        audioLayer.mutedAudioSources.Remove(this);
        audioLayer.unMutedAudioSources.Remove(this);
        audioLayer.activeAudioSources.Remove(this);

        audioLayer = null;
      }

      AudioPlayer audioPlayer = AudioPlayer.Instance;

      if (audioPlayer != null)
      {
        audioPlayer.playingAudioSources.Remove(this);
        audioPlayer.pausedAudioSources.Remove(this);
        audioPlayer.mutedAudioSources.Remove(this);
        audioPlayer.unMutedAudioSources.Remove(this);
        audioPlayer.activeAudioSources.Remove(this);
      }
    }

    #endregion



    #region Playback Control Methods.

    /// <summary>
    /// The method that Helps Play the AudioClip with the given Track Variant, optionally takes a delay and duration.
    /// </summary>
    [ContextMenu("Play")]
    public void Play()
    {
      // With no clip and no track, the current clip and track are reused and played at once.
      Play(null, null);
    }

    public void Play(AudioClip audioClip)
    {
      Play(audioClip, null);
    }

    public void Play(AudioTrack audioTrack)
    {
      Play(null, audioTrack);
    }

    public void Play(AudioClip audioClip = null, AudioTrack audioTrack = null, float delay = 0.0f, float duration = 0.0f)
    {
      if (AudioSource == null)
      {
        return;
      }

      // A clip takes precedence over a track; passing only a clip keeps the previous
      // currentAudioTrack, so its volume and loop flag still apply.
      if (audioClip != null)
      {
        AudioSource.clip = audioClip;
        playbackPosition = 0;
      }
      else if (audioTrack != null)
      {
        currentAudioTrack = audioTrack;
        AudioSource.clip = audioTrack.clip;
        playbackPosition = 0;
      }

      // Nothing to play: returns before any coroutine is touched.
      if (AudioSource.clip == null)
      {
        return;
      }

      // Reads as (track loops) OR (duration longer than the clip). Example: a 10 s clip asked to
      // play for 25 s loops, and the Duration stop ends it at 25 s.
      if (currentAudioTrack != null && currentAudioTrack.loop || duration > AudioSource.clip.length)
      {
        AudioSource.loop = true;
      }
      else
      {
        AudioSource.loop = false;
      }

      // A non-looping track with no duration gets the remaining clip time. Example: 10 s clip at
      // time 3 s gives 7 s, after which ProcessStop runs and a pooled source returns to the pool.
      if (duration == 0.0f && currentAudioTrack != null && !currentAudioTrack.loop)
      {
        duration = AudioSource.clip.length - AudioSource.time;
      }

      CoroutineManager coroutineManager = CoroutineManager.Instance;

      // Any pending volume change, fade or timed mute is cancelled before playback is scheduled.
      if (activeVolumeControlCoroutine != null)
      {
        coroutineManager.StopCoroutine(activeVolumeControlCoroutine);
      }

      // Delay and duration: play after the delay, then stop when the duration ends. Delay only:
      // play later. Duration only: play now and stop at the end.
      if (delay > 0.0f && duration > 0.0f)
      {
        coroutineManager.StartCoroutine(ref activePlaybackControlCoroutine, coroutineManager.DelayDuration(delay, duration, ProcessPlay, ProcessStop));
      }
      else if (delay > 0.0f)
      {
        coroutineManager.StartCoroutine(ref activePlaybackControlCoroutine, coroutineManager.Delay(delay, ProcessPlay));
      }
      else if (duration > 0.0f)
      {
        coroutineManager.StartCoroutine(ref activePlaybackControlCoroutine, coroutineManager.Duration(duration, ProcessPlay, ProcessStop));
      }
      else
      {
        // Playing at once cancels any pending timed play, pause or stop so it cannot override this
        // call.
        if (activePlaybackControlCoroutine != null)
        {
          coroutineManager.StopCoroutine(activePlaybackControlCoroutine);
        }

        ProcessPlay();
      }
    }

    /// <summary>
    /// The method that actually does the Play operation.
    /// </summary>
    private void ProcessPlay()
    {
      if (AudioSource == null)
      {
        return;
      }

      // Resumes from the sample saved by ProcessPause, then resets the saved value so a later play
      // without a pause starts at the beginning.
      AudioSource.timeSamples = playbackPosition;
      playbackPosition = 0;

      AudioSource.Play();

      if (currentAudioTrack != null)
      {
        // Moves this controller from paused to playing at the track, layer and player levels; the
        // Contains checks keep repeated plays from adding duplicates.
        currentAudioTrack.pausedAudioSources.Remove(this);

        if (!currentAudioTrack.playingAudioSources.Contains(this))
        {
          currentAudioTrack.playingAudioSources.Add(this);
        }
      }

      if (audioLayer != null)
      {
        audioLayer.pausedAudioSources.Remove(this);

        if (!audioLayer.playingAudioSources.Contains(this))
        {
          audioLayer.playingAudioSources.Add(this);
        }
      }

      AudioPlayer.Instance.pausedAudioSources.Remove(this);

      if (!AudioPlayer.Instance.playingAudioSources.Contains(this))
      {
        AudioPlayer.Instance.playingAudioSources.Add(this);
      }
    }

    [ContextMenu("Pause")]
    public void Pause()
    {
      Pause(0.0f);
    }

    public void Pause(float delay = 0.0f, float duration = 0.0f)
    {
      if (AudioSource == null)
      {
        return;
      }

      if (AudioSource.clip == null)
      {
        return;
      }

      CoroutineManager coroutineManager = CoroutineManager.Instance;

      if (delay > 0.0f && duration > 0.0f)
      {
        // Delay and duration: pause after the delay, then resume with ProcessPlay when the
        // duration ends.
        coroutineManager.StartCoroutine(ref activePlaybackControlCoroutine, coroutineManager.DelayDuration(delay, duration, ProcessPause, ProcessPlay));
      }
      else if (delay > 0.0f)
      {
        coroutineManager.StartCoroutine(ref activePlaybackControlCoroutine, coroutineManager.Delay(delay, ProcessPause));
      }
      else if (duration > 0.0f)
      {
        // Duration only: pause now and call ProcessStop when the duration ends, so the saved
        // position is discarded at that point.
        coroutineManager.StartCoroutine(ref activePlaybackControlCoroutine, coroutineManager.Duration(duration, ProcessPause, ProcessStop));
      }
      else
      {
        if (activePlaybackControlCoroutine != null)
        {
          coroutineManager.StopCoroutine(activePlaybackControlCoroutine);
        }

        ProcessPause();
      }
    }

    /// <summary>
    /// The method that actually does the Pause operation.
    /// </summary>
    private void ProcessPause()
    {
      if (AudioSource == null)
      {
        return;
      }

      // Saves the position only while playing, so pausing an already stopped or paused source
      // keeps the earlier saved value instead of overwriting it.
      if (AudioSource.isPlaying)
      {
        playbackPosition = AudioSource.timeSamples;
      }

      // Uses Stop rather than the AudioSource's own pause; resuming relies on playbackPosition
      // being written back in ProcessPlay.
      AudioSource.Stop();

      if (currentAudioTrack != null)
      {
        currentAudioTrack.playingAudioSources.Remove(this);

        if (!currentAudioTrack.pausedAudioSources.Contains(this))
        {
          currentAudioTrack.pausedAudioSources.Add(this);
        }
      }

      if (audioLayer != null)
      {
        audioLayer.playingAudioSources.Remove(this);

        if (!audioLayer.pausedAudioSources.Contains(this))
        {
          audioLayer.pausedAudioSources.Add(this);
        }
      }

      AudioPlayer.Instance.playingAudioSources.Remove(this);

      if (!AudioPlayer.Instance.pausedAudioSources.Contains(this))
      {
        AudioPlayer.Instance.pausedAudioSources.Add(this);
      }
    }

    [ContextMenu("Stop")]
    public void Stop()
    {
      Stop(0.0f);
    }

    public void Stop(float delay = 0.0f)
    {
      if (AudioSource == null)
      {
        return;
      }

      if (AudioSource.clip == null)
      {
        return;
      }

      if (delay > 0.0f)
      {
        CoroutineManager.Instance.StartCoroutine(ref activePlaybackControlCoroutine, CoroutineManager.Instance.Delay(delay, ProcessStop));
      }
      else
      {
        // Stopping at once cancels any pending timed play or pause first.
        if (activePlaybackControlCoroutine != null)
        {
          CoroutineManager.Instance.StopCoroutine(activePlaybackControlCoroutine);
        }

        ProcessStop();
      }
    }

    /// <summary>
    /// The method that actually does the Stop operation.
    /// </summary>
    private void ProcessStop()
    {
      // Discards any saved pause position, so the next play starts from the beginning.
      playbackPosition = 0;

      if (AudioSource != null)
      {
        AudioSource.Stop();
      }

      if (audioPoolObject)
      {
        // Pooled sources are handed back to the pool instead of being removed from the lists here.
        AudioPlayer.Instance.audioPool.Deactivate(gameObject);
      }
      else
      {
        // Removes this controller from the playing, paused and muted lists, but it stays in the
        // active and unmuted lists at every level.
        if (currentAudioTrack != null)
        {
          currentAudioTrack.playingAudioSources.Remove(this);
          currentAudioTrack.pausedAudioSources.Remove(this);
          currentAudioTrack.mutedAudioSources.Remove(this);
        }

        if (audioLayer != null)
        {
          audioLayer.playingAudioSources.Remove(this);
          audioLayer.pausedAudioSources.Remove(this);
          audioLayer.mutedAudioSources.Remove(this);
        }

        AudioPlayer.Instance.playingAudioSources.Remove(this);
        AudioPlayer.Instance.pausedAudioSources.Remove(this);
        AudioPlayer.Instance.mutedAudioSources.Remove(this);
      }
    }

    #endregion



    #region Volume Control Methods.

    public void SetVolume(float newVolume)
    {
      SetVolume(newVolume, false);
    }

    /// <summary>
    /// Delay and duration: set the volume after the delay and restore the earlier level when the
    /// duration ends. Delay only: set it later. Duration only: set it now and restore it at the
    /// end.
    /// </summary>
    public void SetVolume(float newVolume, bool autoUnMute = false, float delay = 0f, float duration = 0.0f)
    {
      if (AudioSource == null)
      {
        return;
      }

      CoroutineManager coroutineManager = CoroutineManager.Instance;
      // Captured now, so a timed change reverts to the level held at call time, not to any value
      // set in between.
      float previousVolume = localUnclampedVolume;

      if (delay > 0.0f && duration > 0.0f)
      {
        // With a duration, the volume reverts when it ends to the local level held when SetVolume
        // was called.
        coroutineManager.StartCoroutine(
          ref activeVolumeControlCoroutine,
          coroutineManager.DelayDuration(
            delay,
            duration,
            () => ProcessVolume(newVolume, autoUnMute),
            () => ProcessVolume(previousVolume, autoUnMute)));
      }
      else if (delay > 0.0f)
      {
        coroutineManager.StartCoroutine(ref activeVolumeControlCoroutine, coroutineManager.Delay(delay, () => ProcessVolume(newVolume, autoUnMute)));
      }
      else if (duration > 0.0f)
      {
        coroutineManager.StartCoroutine(
          ref activeVolumeControlCoroutine,
          coroutineManager.Duration(duration,
            () => ProcessVolume(newVolume, autoUnMute),
            () => ProcessVolume(previousVolume, autoUnMute)));
      }
      else
      {
        // An immediate set cancels any pending fade, timed volume change or timed mute.
        if (activeVolumeControlCoroutine != null)
        {
          coroutineManager.StopCoroutine(activeVolumeControlCoroutine);
        }

        ProcessVolume(newVolume, autoUnMute);
      }
    }

    /// <summary>
    /// Reapplies the stored local volume; calling it after a track, layer or player volume change
    /// brings the source's actual volume up to date.
    /// </summary>
    public void UpdateVolume(bool autoUnMute = false)
    {
      if (AudioSource == null)
      {
        return;
      }

      if (activeVolumeControlCoroutine != null)
      {
        CoroutineManager.Instance.StopCoroutine(activeVolumeControlCoroutine);
      }

      ProcessVolume(localUnclampedVolume, autoUnMute);
    }

    /// <summary>
    /// Fades from the current local volume to newVolume; each step goes through ProcessVolume, so
    /// localUnclampedVolume follows the fade and ends at the target.
    /// </summary>
    public void FadeToVolume(float newVolume, float fadeDuration, bool autoUnMute = false, float delay = 0.0f)
    {
      if (AudioSource == null)
      {
        return;
      }

      CoroutineManager coroutineManager = CoroutineManager.Instance;

      if (delay > 0.0f)
      {
        coroutineManager.StartCoroutine(
          ref activeVolumeControlCoroutine,
          coroutineManager.FloatDelayDuration(
            delay,
            fadeDuration,
            localUnclampedVolume,
            newVolume,
            null,
            (float value) => ProcessVolume(value, autoUnMute),
            null));
      }
      else
      {
        coroutineManager.StartCoroutine(
          ref activeVolumeControlCoroutine,
          coroutineManager.FloatDuration(
            fadeDuration,
            localUnclampedVolume,
            newVolume,
            null,
            (float value) => ProcessVolume(value, autoUnMute),
            null));
      }
    }

    public void FadeOut(float fadeDuration, bool stopOnCompletion = true, float delay = 0.0f)
    {
      if (AudioSource == null)
      {
        return;
      }

      // Saved so that, after stopping, the local volume is put back and the next Play is not
      // silent. Example: 0.6 fades to 0, the source stops, then local volume returns to 0.6.
      float preFadeVolume = localUnclampedVolume;
      CoroutineManager coroutineManager = CoroutineManager.Instance;

      if (delay > 0.0f)
      {
        if (stopOnCompletion)
        {
          coroutineManager.StartCoroutine(
            ref activeVolumeControlCoroutine,
            coroutineManager.FloatDelayDuration(
              delay,
              fadeDuration,
              localUnclampedVolume,
              0.0f,
              null,
              (float value) => ProcessVolume(value, false),
              () =>
              {
                // Stop runs first and the volume is restored after it, so the source is already
                // silent when its volume returns to the pre-fade level.
                ProcessStop();
                ProcessVolume(preFadeVolume, false);
              }));
        }
        else
        {
          // Without stopOnCompletion the source keeps playing at local volume 0 and
          // localUnclampedVolume stays 0 until changed.
          coroutineManager.StartCoroutine(
            ref activeVolumeControlCoroutine,
            coroutineManager.FloatDelayDuration(
              delay,
              fadeDuration,
              localUnclampedVolume,
              0.0f,
              null,
              (float value) => ProcessVolume(value, false),
              null));
        }
      }
      else
      {
        if (stopOnCompletion)
        {
          coroutineManager.StartCoroutine(
            ref activeVolumeControlCoroutine,
            coroutineManager.FloatDuration(
              fadeDuration,
              localUnclampedVolume,
              0.0f,
              null,
              (float value) => ProcessVolume(value, false),
              () =>
              {
                ProcessStop();
                ProcessVolume(preFadeVolume, false);
              }));
        }
        else
        {
          coroutineManager.StartCoroutine(
            ref activeVolumeControlCoroutine,
            coroutineManager.FloatDuration(
              fadeDuration,
              localUnclampedVolume,
              0.0f,
              null,
              (float value) => ProcessVolume(value, false),
              null));
        }
      }
    }

    #endregion



    #region Mute Control Methods.

    [ContextMenu("Mute")]
    public void Mute()
    {
      Mute(0.0f, 0.0f);
    }

    public void Mute(float delay = 0f, float duration = 0.0f)
    {
      if (AudioSource == null)
      {
        return;
      }

      CoroutineManager coroutineManager = CoroutineManager.Instance;

      // Delay and duration: mute after the delay and unmute when the duration ends. Mute uses the
      // volume coroutine slot, so an immediate mute also cancels a running fade.
      if (delay > 0.0f && duration > 0.0f)
      {
        coroutineManager.StartCoroutine(ref activeVolumeControlCoroutine, coroutineManager.DelayDuration(delay, duration, ProcessMute, ProcessUnMute));
      }
      else if (delay > 0.0f)
      {
        coroutineManager.StartCoroutine(ref activeVolumeControlCoroutine, coroutineManager.Delay(delay, ProcessMute));
      }
      else if (duration > 0.0f)
      {
        coroutineManager.StartCoroutine(ref activeVolumeControlCoroutine, coroutineManager.Duration(duration, ProcessMute, ProcessUnMute));
      }
      else
      {
        if (activeVolumeControlCoroutine != null)
        {
          coroutineManager.StopCoroutine(activeVolumeControlCoroutine);
        }

        ProcessMute();
      }
    }

    [ContextMenu("UnMute")]
    public void UnMute()
    {
      UnMute(0.0f);
    }

    public void UnMute(float delay = 0f)
    {
      if (AudioSource == null)
      {
        return;
      }

      CoroutineManager coroutineManager = CoroutineManager.Instance;

      // Only a delay is offered; the immediate branch cancels any pending fade, volume change or
      // timed mute before unmuting.
      if (delay > 0.0f)
      {
        coroutineManager.StartCoroutine(ref activeVolumeControlCoroutine, coroutineManager.Delay(delay, ProcessUnMute));
      }
      else
      {
        if (activeVolumeControlCoroutine != null)
        {
          coroutineManager.StopCoroutine(activeVolumeControlCoroutine);
        }

        ProcessUnMute();
      }
    }

    /// <summary>
    /// The Method that actually does the mute procedure.
    /// </summary>
    private void ProcessMute()
    {
      if (AudioSource == null)
      {
        return;
      }

      // Sets the flag on the AudioSource, then moves this controller from unmuted to muted at the
      // track, layer and player levels.
      AudioSource.mute = true;

      if (currentAudioTrack != null)
      {
        currentAudioTrack.unMutedAudioSources.Remove(this);

        if (!currentAudioTrack.mutedAudioSources.Contains(this))
        {
          currentAudioTrack.mutedAudioSources.Add(this);
        }
      }

      if (audioLayer != null)
      {
        audioLayer.unMutedAudioSources.Remove(this);

        if (!audioLayer.mutedAudioSources.Contains(this))
        {
          audioLayer.mutedAudioSources.Add(this);
        }
      }

      AudioPlayer.Instance.unMutedAudioSources.Remove(this);

      if (!AudioPlayer.Instance.mutedAudioSources.Contains(this))
      {
        AudioPlayer.Instance.mutedAudioSources.Add(this);
      }
    }

    /// <summary>
    /// The Method that actually does the unmute procedure.
    /// </summary>
    private void ProcessUnMute()
    {
      if (AudioSource == null)
      {
        return;
      }

      // Clears the flag, then moves this controller from muted to unmuted at the track, layer and
      // player levels.
      AudioSource.mute = false;

      if (currentAudioTrack != null)
      {
        currentAudioTrack.mutedAudioSources.Remove(this);

        if (!currentAudioTrack.unMutedAudioSources.Contains(this))
        {
          currentAudioTrack.unMutedAudioSources.Add(this);
        }
      }

      if (audioLayer != null)
      {
        audioLayer.mutedAudioSources.Remove(this);

        if (!audioLayer.unMutedAudioSources.Contains(this))
        {
          audioLayer.unMutedAudioSources.Add(this);
        }
      }

      AudioPlayer.Instance.mutedAudioSources.Remove(this);

      if (!AudioPlayer.Instance.unMutedAudioSources.Contains(this))
      {
        AudioPlayer.Instance.unMutedAudioSources.Add(this);
      }
    }

    /// <summary>
    /// The Method that Processes the volume change and optionally un mutes.
    /// </summary>
    private void ProcessVolume(float localVolume, bool autoUnMute = false)
    {
      if (AudioSource == null)
      {
        return;
      }

      // Stores the unscaled value first so fades and UpdateVolume always work from the local
      // level, not the scaled result.
      localUnclampedVolume = localVolume;

      // Missing track or layer count as 1. Example: local 0.8, track 0.5, no layer, player 0.5
      // gives 0.8 × 0.5 × 1 × 0.5 = 0.2.
      float calculatedVolume = localVolume *
                               (currentAudioTrack != null ? currentAudioTrack.volume : 1f) *
                               (audioLayer != null ? audioLayer.volume : 1f) *
                               AudioPlayer.Instance.volume;

      AudioSource.volume = calculatedVolume;

      if (autoUnMute)
      {
        // With autoUnMute, only the AudioSource flag is cleared here; the track and layer muted
        // lists are left unchanged.
        AudioSource.mute = false;
      }

      AudioPlayer.Instance.mutedAudioSources.Remove(this);
    }

    #endregion
  }
}
