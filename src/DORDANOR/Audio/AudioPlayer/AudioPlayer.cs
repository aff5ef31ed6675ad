/*
 * Acts as a single global audio front end, stored as a ScriptableObject asset. It looks up clips,
 * tracks and layers by list index or by name, takes pooled AudioSource objects to play them, and
 * forwards play, pause, stop, volume, fade and mute commands to a single source controller, a
 * track, a layer, or every source at once. New sources are registered in activeAudioSources and in
 * their track's and layer's lists; the playing, paused, muted and unmuted lists are only read
 * here. Global timed commands go through two coroutine handles, one for playback and one for
 * volume and mute.
 */
using UnityEngine;
using UnityEngine.Audio;
using DORDANOR.Utilities.Singletons;
using DORDANOR.Utilities.Coroutines;
using DORDANOR.Utilities.ObjectPooling;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DORDANOR.Audio.AudioPlayer
{
	[CreateAssetMenu(fileName = "AudioPlayer", menuName = "Audio/Audio Player", order = 1)]
	public class AudioPlayer : ScriptableObjectSingleton<AudioPlayer>
	{
		/// <summary>
		/// Settings handed to the ObjectPool constructor when InitializeAudioPool builds the pool.
		/// </summary>
		[SerializeField] [Space(20)] private ObjectPool.Settings audioPoolSettings = new ObjectPool.Settings();

		[Header("GLOBAL VOLUME CONTROL")]
		[Range(0, 1)] public float volume = 0.5f;
		[SerializeField] private AudioMixer audioMixer;
		/// <summary>
		/// Global mute flag: ProcessPlayNewCommand reads it so new sources start muted, and
		/// ProcessMute and ProcessUnMute write it.
		/// </summary>
		public bool mute = false;

		[Header("GLOBAL LISTS")]
		[SerializeField] private List<AudioClip> audioClips = new List<AudioClip>();
		[SerializeField] private List<AudioTrack> audioTracks = new List<AudioTrack>();
		[SerializeField] private List<AudioLayer> audioLayers = new List<AudioLayer>();

		/// <summary>
		/// Runtime bookkeeping is NonSerialized so it is not written into the asset.
		/// </summary>
		[System.NonSerialized] private List<AudioSourceController> _activeAudioSources = new List<AudioSourceController>();
		[System.NonSerialized] private List<AudioSourceController> _playingAudioSources = new List<AudioSourceController>();
		[System.NonSerialized] private List<AudioSourceController> _pausedAudioSources = new List<AudioSourceController>();
		[System.NonSerialized] private List<AudioSourceController> _mutedAudioSources = new List<AudioSourceController>();
		[System.NonSerialized] private List<AudioSourceController> _unMutedAudioSources = new List<AudioSourceController>();

		[System.NonSerialized] private ObjectPool _audioPool;
		/// <summary>
		/// Built lazily, so the first access from any caller creates the pool and its scene objects
		/// if OnInitialize has not already done so.
		/// </summary>
		public ObjectPool audioPool
		{
			get
			{
				if (_audioPool == null)
					InitializeAudioPool();

				return _audioPool;
			}
		}
		/// <summary>
		/// Floor on the start delay of a new source: ProcessPlayNewCommand raises any smaller
		/// delay, including 0, to 0.01 seconds.
		/// </summary>
		private const float playDelay = 0.01f;
		/// <summary>
		/// Handle shared by the global Play, Pause and Stop, so their timed coroutines all start
		/// through this one reference.
		/// </summary>
		[System.NonSerialized] private IEnumerator activePlaybackControlCoroutine;
		/// <summary>
		/// Handle shared by the global SetVolume, FadeToVolume, FadeOut, Mute and UnMute.
		/// </summary>
		[System.NonSerialized] private IEnumerator activeVolumeControlCoroutine;

		/// <summary>
		/// Root of the persistent pool hierarchy; set in InitializeAudioPool and used as the parent
		/// of every activated source.
		/// </summary>
		[System.NonSerialized] private Transform audioPlayerTransform;

		public List<AudioSourceController> activeAudioSources { get { return _activeAudioSources; } }
		public List<AudioSourceController> playingAudioSources { get { return _playingAudioSources; } }
		public List<AudioSourceController> pausedAudioSources { get { return _pausedAudioSources; } }
		public List<AudioSourceController> mutedAudioSources { get { return _mutedAudioSources; } }
		public List<AudioSourceController> unMutedAudioSources { get { return _unMutedAudioSources; } }

		/// <summary>
		/// Builds the pool when the singleton initializes, so the first PlayNew does not have to
		/// create it.
		/// </summary>
		protected override void OnInitialize()
		{
			if (_audioPool == null)
				InitializeAudioPool();
		}

		/// <summary>
		/// Returns null with a warning for an index outside 0..Count-1 or a null slot; with three
		/// clips, index 3 is rejected.
		/// </summary>
		public AudioClip GetAudioClip(int index)
		{
			if (index < 0 || index >= audioClips.Count)
			{ Debug.LogWarning("Audio Player : Requested Audio Clip index is invalid."); return null; }

			AudioClip audioClip = audioClips[index];

			if (audioClip == null)
			{ Debug.LogWarning("Audio Player : No Audio Clip found at index " + index + ". Make sure Audio Clip at this index is not null."); return null; }

			return audioClip;
		}

		/// <summary>
		/// The first non-null entry whose asset name matches exactly wins; otherwise the name is
		/// tried as a path under a Resources folder, and null is returned with a warning if both
		/// fail.
		/// </summary>
		public AudioClip GetAudioClip(string name)
		{
			if (string.IsNullOrEmpty(name))
			{ Debug.LogWarning("Audio Player : Requested Audio Clip name is null or empty."); return null; }

			AudioClip audioClip = null;

			for (int i = 0; i < audioClips.Count; i++)
				if (audioClips[i] != null && audioClips[i].name == name)
				{ audioClip = audioClips[i]; break; }

			if (audioClip == null)
				audioClip = Resources.Load(name, typeof(AudioClip)) as AudioClip;

			if (audioClip == null)
			{ Debug.LogWarning("Audio Player : No Audio Clip found named " + name + ". Either add a global Audio Clip to Audio Player or place the named Audio Clip in a Resources folder."); return null; }

			return audioClip;
		}

		/// <summary>
		/// Same bounds and null-slot checks as the clip index lookup, against the track list.
		/// </summary>
		public AudioTrack GetAudioTrack(int index)
		{
			if (index < 0 || index >= audioTracks.Count)
			{ Debug.LogWarning("Audio Player : Requested Audio Track index is invalid."); return null; }

			AudioTrack audioTrack = audioTracks[index];

			if (audioTrack == null)
			{ Debug.LogWarning("Audio Player : No Audio Track found at index " + index + ". Make sure Audio Track at this index is not null."); return null; }

			return audioTrack;
		}

		/// <summary>
		/// Same search order as the clip name lookup: global list first, then Resources.Load typed
		/// as AudioTrack.
		/// </summary>
		public AudioTrack GetAudioTrack(string name)
		{
			if (string.IsNullOrEmpty(name))
			{ Debug.LogWarning("Audio Player : Requested Audio Track name is null or empty."); return null; }

			AudioTrack audioTrack = null;

			for (int i = 0; i < audioTracks.Count; i++)
				if (audioTracks[i] != null && audioTracks[i].name == name)
				{ audioTrack = audioTracks[i]; break; }

			if (audioTrack == null)
				audioTrack = Resources.Load(name, typeof(AudioTrack)) as AudioTrack;

			if (audioTrack == null)
			{ Debug.LogWarning("Audio Player : No Audio Track found named " + name + ". Either add a global Audio Track to Audio Player or place the named Audio Track in a Resources folder."); return null; }

			return audioTrack;
		}

		/// <summary>
		/// Same bounds and null-slot checks, against the layer list.
		/// </summary>
		public AudioLayer GetAudioLayer(int index)
		{
			if (index < 0 || index >= audioLayers.Count)
			{ Debug.LogWarning("Audio Player : Requested Audio Layer index is invalid."); return null; }

			AudioLayer audioLayer = audioLayers[index];

			if (audioLayer == null)
			{ Debug.LogWarning("Audio Player : No Audio Layer found at index " + index + ". Make sure Audio Layer at this index is not null."); return null; }

			return audioLayer;
		}

		/// <summary>
		/// Same search order as the other name lookups, typed as AudioLayer.
		/// </summary>
		public AudioLayer GetAudioLayer(string name)
		{
			if (string.IsNullOrEmpty(name))
			{ Debug.LogWarning("Audio Player : Requested Audio Layer name is null or empty."); return null; }

			AudioLayer audioLayer = null;

			for (int i = 0; i < audioLayers.Count; i++)
				if (audioLayers[i] != null && audioLayers[i].name == name)
				{ audioLayer = audioLayers[i]; break; }

			if (audioLayer == null)
				audioLayer = Resources.Load(name, typeof(AudioLayer)) as AudioLayer;

			if (audioLayer == null)
			{ Debug.LogWarning("Audio Player : No Audio Layer found named " + name + ". Either add a global Audio Layer to Audio Player or place the named Audio Layer in a Resources folder."); return null; }

			return audioLayer;
		}

		/// <summary>
		/// Creates a persistent root object, builds one inactive template carrying an AudioSource
		/// and an AudioSourceController, and hands the template to a new ObjectPool, which is then
		/// registered with the pool manager under the root.
		/// </summary>
		private void InitializeAudioPool()
		{
			GameObject audioPoolGameObject = new GameObject("AudioPlayer");
			DontDestroyOnLoad(audioPoolGameObject);
			audioPlayerTransform = audioPoolGameObject.transform;

			GameObject audioPoolObject = new GameObject("AudioTrack");
			// The template stays inactive so it never acts as a live source itself.
			audioPoolObject.SetActive(false);

			AudioSource audioSource = audioPoolObject.AddComponent<AudioSource>();
			// Pooled copies must not start on activation, before ProcessPlayNewCommand has set
			// their clip.
			audioSource.playOnAwake = false;

			AudioSourceController audioSourceController = audioPoolObject.AddComponent<AudioSourceController>();
			audioSourceController.AudioSource = audioSource;

			audioSourceController.audioPoolObject = true;

			_audioPool = new ObjectPool(audioPoolObject, audioPoolSettings);

			audioPoolObject.transform.SetParent(audioPlayerTransform);
			// HideAndDontSave keeps the template out of the hierarchy view and out of saved
			// scenes.
			audioPoolObject.hideFlags = HideFlags.HideAndDontSave;

			ObjectPoolManager.Instance.RegisterObjectPool(_audioPool, audioPlayerTransform);

		}

		/// <summary>
		/// Plays a bare clip in 2D; the volume argument becomes the source's own volume unchanged.
		/// </summary>
		public AudioSourceController PlayNew(AudioClip audioClip, Vector3 position = default, AudioLayer audioLayer = null, float delay = 0, float duration = 0, float volume = 1)
		{
			if (audioClip == null)
			{ Debug.LogWarning("Audio Manager : Audio Clip not defined."); return null; }

			return ProcessPlayNewCommand(audioClip, null, position, audioLayer, delay, duration, volume, false);
		}

		/// <summary>
		/// The track supplies its layer when none is passed, and the volume is scaled by the
		/// track's volume, so a multiplier of 0.5 on a track at 0.8 gives 0.4.
		/// </summary>
		public AudioSourceController PlayNew(AudioTrack audioTrack, Vector3 position = default, AudioLayer audioLayer = null, float delay = 0, float duration = 0, float volumeMultiplier = 1)
		{
			if (audioTrack == null)
			{ Debug.LogWarning("Audio Manager : Audio Track not defined."); return null; }

			if (audioTrack.clip == null)
			{ Debug.LogWarning("Audio Manager : Audio Track " + audioTrack.name + " does not have a Audio Clip defined."); return null; }

			if (audioLayer == null)
				if (audioTrack.audioLayer != null)
					audioLayer = audioTrack.audioLayer;

			float finalVolume = volumeMultiplier * audioTrack.volume;
			return ProcessPlayNewCommand(audioTrack.clip, audioTrack, Vector3.zero, audioLayer, delay, duration, finalVolume, false);
		}

		/// <summary>
		/// Takes a source from the pool, registers it, configures clip, mixer output, pitch,
		/// looping, spatial blend, volume and mute state, then starts it; returns null with a
		/// warning if the pool yields nothing or the object lacks a controller.
		/// </summary>
		private AudioSourceController ProcessPlayNewCommand(AudioClip audioClip, AudioTrack audioTrack, Vector3 position, AudioLayer audioLayer, float delay = 0, float duration = 0, float volume = 0.5f, bool is3D = false)
		{
			GameObject audioSource = audioPool.Activate(true, audioPlayerTransform, position);

			if (audioSource == null)
			{ Debug.LogWarning("Audio Manager : Audio Source can not be loaded from pool."); return null; }

			AudioSourceController audioSourceController = audioSource.GetComponent<AudioSourceController>();
			if (audioSourceController == null)
			{ Debug.LogWarning("Audio Manager : Audio Source does not contain an Audio Source Controller."); return null; }

			// The Contains checks keep a reused controller from being listed twice.
			if (!activeAudioSources.Contains(audioSourceController))
				activeAudioSources.Add(audioSourceController);

			if (audioTrack != null)
				if (!audioTrack.activeAudioSources.Contains(audioSourceController))
					audioTrack.activeAudioSources.Add(audioSourceController);

			// An explicit layer takes precedence over the track's layer as the source's layer.
			if (audioLayer != null)
				audioSourceController.audioLayer = audioLayer;
			else if (audioTrack != null)
				audioSourceController.audioLayer = audioTrack.audioLayer;

			// Only the layer passed in receives the source in its list; PlayNew for a track passes
			// the track's layer here when the caller gave none.
			if (audioLayer != null)
				if (!audioLayer.activeAudioSources.Contains(audioSourceController))
					audioLayer.activeAudioSources.Add(audioSourceController);

			audioSourceController.AudioSource.clip = audioClip;

			// The track's mixer group overrides the layer's; if neither has one, the output group
			// is not touched here.
			if (audioTrack != null && audioTrack.audioMixerGroup != null)
				audioSourceController.AudioSource.outputAudioMixerGroup = audioTrack.audioMixerGroup;
			else if (audioLayer != null && audioLayer.audioMixerGroup != null)
				audioSourceController.AudioSource.outputAudioMixerGroup = audioLayer.audioMixerGroup;

			// Reset each time because pooled sources are reused.
			audioSourceController.AudioSource.pitch = 1;

			// Loops when the track loops or the requested duration outlasts the clip, e.g. a 2 s
			// clip asked to run 5 s loops so it can fill the 5 s.
			if ((audioTrack != null && audioTrack.loop) || duration > audioClip.length)// proper when duration is being set via instances
				audioSourceController.AudioSource.loop = true;
			else
				audioSourceController.AudioSource.loop = false;

			// A spatial blend of 1 makes the source fully 3D with its rolloff range taken from the
			// track's distances; 0 keeps it 2D.
			if (is3D)
			{
				audioSourceController.AudioSource.spatialBlend = 1;

				audioSourceController.AudioSource.minDistance = audioTrack.minimumDistance;
				audioSourceController.AudioSource.maxDistance = audioTrack.maximumDistance;
			}
			else
				audioSourceController.AudioSource.spatialBlend = 0;

			// Set before the mute state is applied below.
			audioSourceController.SetVolume(volume);

			// A zero duration on a non-looping sound becomes the clip length, so a 2.5 s clip
			// plays for 2.5 s; a looping track keeps 0.
			if (duration == 0 && (audioTrack == null || !audioTrack.loop))
				duration = audioClip.length;

			if (delay < playDelay)
				delay = playDelay;

			// Any of global, layer or track mute starts the source muted.
			if (mute || (audioLayer != null && audioLayer.mute) || (audioTrack != null && audioTrack.mute))
				audioSourceController.Mute();
			else
				audioSourceController.UnMute();

			// Starting Playback
			if (audioTrack != null)
				audioSourceController.Play(null, audioTrack, delay, duration);
			else
				audioSourceController.Play(audioClip, null, delay, duration);

			return audioSourceController;
		}

		/// <summary>
		/// Passes neither clip nor track, leaving the controller to play what it already holds.
		/// </summary>
		public void Play(AudioSourceController audioSourceController, float delay = 0, float duration = 0)
		{
			if (audioSourceController == null)
				return;

			audioSourceController.Play(null, null, delay, duration);
		}

		public void Play(AudioSourceController audioSourceController, AudioClip audioClip, float delay = 0, float duration = 0)
		{
			if (audioSourceController == null)
				return;

			audioSourceController.Play(audioClip, null, delay, duration);
		}

		public void Play(AudioSourceController audioSourceController, AudioTrack audioTrack, float delay = 0, float duration = 0)
		{
			if (audioSourceController == null)
				return;

			audioSourceController.Play(null, audioTrack, delay, duration);
		}

		public void Pause(AudioSourceController audioSourceController, float delay = 0, float duration = 0)
		{
			if (audioSourceController == null) return;

			audioSourceController.Pause(delay, duration);
		}

		public void Stop(AudioSourceController audioSourceController, float delay = 0)
		{
			if (audioSourceController == null) return;

			audioSourceController.Stop(delay);
		}

		/// <summary>
		/// The track and layer overloads below only null-check and forward to the object itself.
		/// </summary>
		public void Play(AudioTrack audioTrack, float delay = 0, float duration = 0)
		{
			if (audioTrack == null)
				return;

			audioTrack.Play(delay, duration);
		}

		public void Pause(AudioTrack audioTrack, float delay = 0, float duration = 0)
		{
			if (audioTrack == null)
				return;

			audioTrack.Pause(delay, duration);
		}

		public void Stop(AudioTrack audioTrack, float delay = 0)
		{
			if (audioTrack == null)
				return;

			audioTrack.Stop(delay);
		}

		public void Play(AudioLayer audioLayer, float delay = 0, float duration = 0)
		{
			if (audioLayer == null)
				return;

			audioLayer.Play(delay, duration);
		}

		public void Pause(AudioLayer audioLayer, float delay = 0, float duration = 0)
		{
			if (audioLayer == null)
				return;

			audioLayer.Pause(delay, duration);
		}

		public void Stop(AudioLayer audioLayer, float delay = 0)
		{
			if (audioLayer == null)
				return;

			audioLayer.Stop(delay);
		}

		[ContextMenu("Play")]
		public void Play()
		{ Play(0, 0); }

		/// <summary>
		/// Delay and duration together play after the delay and stop after the duration; delay
		/// alone plays later; duration alone plays now and stops afterwards; neither cancels any
		/// pending playback coroutine and plays at once. Play(2, 5) starts at 2 s and stops after
		/// the 5 s duration.
		/// </summary>
		public void Play(float delay = 0, float duration = 0)
		{
			if (delay > 0 && duration > 0)
				CoroutineManager.Instance.StartCoroutine(ref activePlaybackControlCoroutine,
				CoroutineManager.Instance.DelayDuration(delay, duration, () => ProcessPlay(), () => ProcessStop()));
			else if (delay > 0)
				CoroutineManager.Instance.StartCoroutine(ref activePlaybackControlCoroutine,
				CoroutineManager.Instance.Delay(delay, () => ProcessPlay()));
			else if (duration > 0)
				CoroutineManager.Instance.StartCoroutine(ref activePlaybackControlCoroutine,
				CoroutineManager.Instance.Duration(duration, () => ProcessPlay(), () => ProcessStop()));
			else
			{
				if (activePlaybackControlCoroutine != null)
					CoroutineManager.Instance.StopCoroutine(activePlaybackControlCoroutine);

				ProcessPlay();
			}
		}

		/// <summary>
		/// Resumes every paused source; the backward loop tolerates sources leaving the list as
		/// they start.
		/// </summary>
		void ProcessPlay()
		{
			for (int i = pausedAudioSources.Count - 1; i >= 0; i--)
				pausedAudioSources[i].Play();
		}

		[ContextMenu("Pause")]
		public void Pause()
		{ Pause(0, 0); }

		/// <summary>
		/// Same timing scheme as Play, but the duration ends by resuming the sources paused here
		/// rather than stopping them.
		/// </summary>
		public void Pause(float delay = 0, float duration = 0)
		{
			if (delay > 0 && duration > 0)
				CoroutineManager.Instance.StartCoroutine(ref activePlaybackControlCoroutine,
				CoroutineManager.Instance.DelayDuration(delay, duration, () => ProcessPause(), () => ProcessPlay()));
			else if (delay > 0)
				CoroutineManager.Instance.StartCoroutine(ref activePlaybackControlCoroutine,
				CoroutineManager.Instance.Delay(delay, () => ProcessPause()));
			else if (duration > 0)
				CoroutineManager.Instance.StartCoroutine(ref activePlaybackControlCoroutine,
				CoroutineManager.Instance.Duration(duration, () => ProcessPause(), () => ProcessPlay()));
			else
			{
				if (activePlaybackControlCoroutine != null)
					CoroutineManager.Instance.StopCoroutine(activePlaybackControlCoroutine);

				ProcessPause();
			}
		}

		/// <summary>
		/// Pauses every playing source, iterating backward for the same reason as ProcessPlay.
		/// </summary>
		void ProcessPause()
		{
			for (int i = playingAudioSources.Count - 1; i >= 0; i--)
				playingAudioSources[i].Pause();
		}

		[ContextMenu("Stop")]
		public void Stop()
		{ Stop(0); }

		/// <summary>
		/// With a delay the stop is scheduled; otherwise any pending playback coroutine is
		/// cancelled first so it cannot restart playback afterwards.
		/// </summary>
		public void Stop(float delay = 0)
		{
			if (delay > 0)
				CoroutineManager.Instance.StartCoroutine(ref activePlaybackControlCoroutine,
				CoroutineManager.Instance.Delay(delay, () => ProcessStop()));
			else
			{
				if (activePlaybackControlCoroutine != null)
					CoroutineManager.Instance.StopCoroutine(activePlaybackControlCoroutine);

				ProcessStop();
			}
		}

		/// <summary>
		/// Stops every active source, not only the playing ones.
		/// </summary>
		void ProcessStop()
		{
			for (int i = activeAudioSources.Count - 1; i >= 0; i--)
				activeAudioSources[i].Stop();
		}

		/// <summary>
		/// The source, track and layer volume and mute overloads below only null-check and forward.
		/// </summary>
		public void SetVolume(AudioSourceController audioSourceController, float volume, bool autoUnMute = false, float delay = 0, float duration = 0)
		{
			if (audioSourceController == null)
				return;

			audioSourceController.SetVolume(volume, autoUnMute, delay, duration);
		}

		public void FadeToVolume(AudioSourceController audioSourceController, float volume, float fadeDuration, bool autoUnMute = false, float delay = 0)
		{
			if (audioSourceController == null)
				return;

			audioSourceController.FadeToVolume(volume, fadeDuration, autoUnMute, delay);
		}

		public void FadeOut(AudioSourceController audioSourceController, float fadeDuration, bool stopOnEnd = true, float delay = 0)
		{
			if (audioSourceController == null)
				return;

			audioSourceController.FadeOut(fadeDuration, stopOnEnd, delay);
		}

		public void Mute(AudioSourceController audioSourceController, float delay = 0, float duration = 0)
		{
			if (audioSourceController == null)
				return;

			audioSourceController.Mute(delay, duration);
		}

		public void UnMute(AudioSourceController audioSourceController, float delay = 0)
		{
			if (audioSourceController == null)
				return;

			audioSourceController.UnMute(delay);
		}

		public void SetVolume(AudioTrack audioTrack, float newVolume, bool autoUnMute = false, float delay = 0, float duration = 0)
		{
			if (audioTrack == null)
				return;

			audioTrack.SetVolume(newVolume, autoUnMute, delay, duration);
		}

		public void FadeToVolume(AudioTrack audioTrack, float newVolume, float fadeDuration, bool autoUnMute = false, float delay = 0)
		{
			if (audioTrack == null)
				return;

			audioTrack.FadeToVolume(newVolume, fadeDuration, autoUnMute, delay);
		}

		public void FadeOut(AudioTrack audioTrack, float fadeDuration, bool stopOnEnd = true, float delay = 0)
		{
			if (audioTrack == null)
				return;

			audioTrack.FadeOut(fadeDuration, stopOnEnd, delay);
		}

		public void Mute(AudioTrack audioTrack, float delay = 0, float duration = 0)
		{
			if (audioTrack == null)
				return;

			audioTrack.Mute(delay, duration);
		}

		public void UnMute(AudioTrack audioTrack, float delay = 0)
		{
			if (audioTrack == null)
				return;

			audioTrack.UnMute(delay);
		}

		public void SetVolume(AudioLayer audioLayer, float newVolume, bool autoUnMute = false, float delay = 0, float duration = 0)
		{
			if (audioLayer == null)
				return;

			audioLayer.SetVolume(newVolume, autoUnMute, delay, duration);
		}

		public void FadeToVolume(AudioLayer audioLayer, float newVolume, float fadeDuration, bool autoUnMute = false, float delay = 0)
		{
			if (audioLayer == null)
				return;

			audioLayer.FadeToVolume(newVolume, fadeDuration, autoUnMute, delay);
		}

		public void FadeOut(AudioLayer audioLayer, float fadeDuration, bool stopOnEnd = true, float delay = 0)
		{
			if (audioLayer == null)
				return;

			audioLayer.FadeOut(fadeDuration, stopOnEnd, delay);
		}

		public void Mute(AudioLayer audioLayer, float delay = 0, float duration = 0)
		{
			if (audioLayer == null)
				return;

			audioLayer.Mute(delay, duration);
		}

		public void UnMute(AudioLayer audioLayer, float delay = 0)
		{
			if (audioLayer == null)
				return;

			audioLayer.UnMute(delay);
		}

		/// <summary>
		/// With a duration, the volume in effect at call time is captured and restored at the end:
		/// at 0.5, SetVolume(0.2, duration: 3) gives 0.2 for 3 s, then 0.5.
		/// </summary>
		public void SetVolume(float newVolume, bool autoUnMute = false, float delay = 0, float duration = 0)
		{
			newVolume = Mathf.Clamp01(newVolume);

			if (delay > 0 && duration > 0)
			{
				float currentVolume = volume;

				// currentVolume is read now, not when the delay ends, so changes made during the
				// delay are overwritten on restore.
				CoroutineManager.Instance.StartCoroutine(ref activeVolumeControlCoroutine,
				CoroutineManager.Instance.DelayDuration(delay, duration, () => ProcessVolume(newVolume, autoUnMute), () => ProcessVolume(currentVolume, autoUnMute)));
			}
			else if (delay > 0)
				CoroutineManager.Instance.StartCoroutine(ref activeVolumeControlCoroutine,
				CoroutineManager.Instance.Delay(delay, () => ProcessVolume(newVolume, autoUnMute)));
			else if (duration > 0)
			{
				float currentVolume = volume;

				CoroutineManager.Instance.StartCoroutine(ref activeVolumeControlCoroutine,
				CoroutineManager.Instance.Duration(duration, () => ProcessVolume(newVolume, autoUnMute), () => ProcessVolume(currentVolume, autoUnMute)));
			}
			else
			{
				if (activeVolumeControlCoroutine != null)
					CoroutineManager.Instance.StopCoroutine(activeVolumeControlCoroutine);

				ProcessVolume(newVolume, autoUnMute);
			}
		}

		/// <summary>
		/// Interpolates from the volume at call time to the clamped target over fadeDuration,
		/// pushing each step through ProcessVolume.
		/// </summary>
		public void FadeToVolume(float newVolume, float fadeDuration, bool autoUnMute = false, float delay = 0)
		{
			newVolume = Mathf.Clamp01(newVolume);

			if (delay > 0)
				CoroutineManager.Instance.StartCoroutine(ref activeVolumeControlCoroutine,
				CoroutineManager.Instance.FloatDelayDuration(delay, fadeDuration, volume, newVolume, null, (value) => ProcessVolume(value, autoUnMute)));
			else
				CoroutineManager.Instance.StartCoroutine(ref activeVolumeControlCoroutine,
				CoroutineManager.Instance.FloatDuration(fadeDuration, volume, newVolume, null, (value) => ProcessVolume(value, autoUnMute)));
		}

		/// <summary>
		/// Fades the global volume to 0, which remains the stored volume afterwards; with stopOnEnd
		/// every active source is stopped when the fade completes.
		/// </summary>
		public void FadeOut(float fadeDuration, bool stopOnEnd = true, float delay = 0)
		{
			if (delay > 0)
			{
				if (stopOnEnd)
					CoroutineManager.Instance.StartCoroutine(ref activeVolumeControlCoroutine,
					CoroutineManager.Instance.FloatDelayDuration(delay, fadeDuration, volume, 0, null, (value) => ProcessVolume(value), () => ProcessStop()));
				else
					CoroutineManager.Instance.StartCoroutine(ref activeVolumeControlCoroutine,
					CoroutineManager.Instance.FloatDelayDuration(delay, fadeDuration, volume, 0, null, (value) => ProcessVolume(value)));
			}
			else
			{
				if (stopOnEnd)
					CoroutineManager.Instance.StartCoroutine(ref activeVolumeControlCoroutine,
					CoroutineManager.Instance.FloatDuration(fadeDuration, volume, 0, null, (value) => ProcessVolume(value), () => ProcessStop()));
				else
					CoroutineManager.Instance.StartCoroutine(ref activeVolumeControlCoroutine,
					CoroutineManager.Instance.FloatDuration(fadeDuration, volume, 0, null, (value) => ProcessVolume(value)));
			}
		}

		[ContextMenu("Mute")]
		public void Mute()
		{ Mute(0, 0); }

		/// <summary>
		/// Same timing scheme as Play, with the duration ending in ProcessUnMute.
		/// </summary>
		public void Mute(float delay = 0, float duration = 0)
		{
			if (delay > 0 && duration > 0)
				CoroutineManager.Instance.StartCoroutine(ref activeVolumeControlCoroutine,
				CoroutineManager.Instance.DelayDuration(delay, duration, () => ProcessMute(), () => ProcessUnMute()));
			else if (delay > 0)
				CoroutineManager.Instance.StartCoroutine(ref activeVolumeControlCoroutine,
				CoroutineManager.Instance.Delay(delay, () => ProcessMute()));
			else if (duration > 0)
				CoroutineManager.Instance.StartCoroutine(ref activeVolumeControlCoroutine,
				CoroutineManager.Instance.Duration(duration, () => ProcessMute(), () => ProcessUnMute()));
			else
			{
				if (activeVolumeControlCoroutine != null)
					CoroutineManager.Instance.StopCoroutine(activeVolumeControlCoroutine);

				ProcessMute();
			}
		}

		[ContextMenu("UnMute")]
		public void UnMute()
		{ UnMute(0); }

		/// <summary>
		/// Immediate unmute cancels any pending volume or mute coroutine first so it cannot
		/// override the change.
		/// </summary>
		public void UnMute(float delay = 0)
		{
			if (delay > 0)
				CoroutineManager.Instance.StartCoroutine(ref activeVolumeControlCoroutine,
				CoroutineManager.Instance.Delay(delay, () => ProcessUnMute()));
			else
			{
				if (activeVolumeControlCoroutine != null)
					CoroutineManager.Instance.StopCoroutine(activeVolumeControlCoroutine);

				ProcessUnMute();
			}
		}

		/// <summary>
		/// Setting the flag first makes sources created afterwards start muted; existing unmuted
		/// sources are muted one by one.
		/// </summary>
		void ProcessMute()
		{
			mute = true;
			for (int i = unMutedAudioSources.Count - 1; i >= 0; i--)
				unMutedAudioSources[i].Mute();
		}

		/// <summary>
		/// Clears the flag and unmutes each muted source, including ones muted by their own track
		/// or layer.
		/// </summary>
		void ProcessUnMute()
		{
			mute = false;
			for (int i = mutedAudioSources.Count - 1; i >= 0; i--)
				mutedAudioSources[i].UnMute();
		}

		/// <summary>
		/// Stores the new global volume, then asks each active source to recompute its own output
		/// through UpdateVolume.
		/// </summary>
		void ProcessVolume(float newVolume, bool autoUnMute = false)
		{
			volume = newVolume;
			for (int i = activeAudioSources.Count - 1; i >= 0; i--)
				activeAudioSources[i].UpdateVolume(autoUnMute);
		}
	}
}
