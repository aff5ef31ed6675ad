// Stands in for UnityEngine.AudioSource, AudioClip and UnityEngine.Audio's mixer: they hold their values; nothing is heard.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		private AudioClip() { }

		public float length { get; }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public bool mute { get; set; }
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public float spatialBlend { get; set; }
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public float time { get; set; }
		public int timeSamples { get; set; }
		public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
		public bool isPlaying { get; private set; }

		/// <summary>
		/// isPlaying stays true until Pause or Stop, even without a clip; in Unity it ends with
		/// playback.
		/// </summary>
		public void Play() => isPlaying = true;
		public void Pause() => isPlaying = false;
		public void Stop()
		{
			isPlaying = false;
			time = 0f;
			timeSamples = 0;
		}
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object { }

	public class AudioMixerGroup : Object { }
}
