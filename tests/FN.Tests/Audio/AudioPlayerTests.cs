using DORDANOR.Audio.AudioPlayer;
using UnityEngine;
using Xunit;

public class AudioPlayerTests : PlayerTest
{
	[Fact]
	public void SetVolumeReachesItsSourcesVolume()
	{
		AudioSourceController emitter = SceneBuilder.CreateRoot("Emitter", typeof(AudioSourceController)).GetComponent<AudioSourceController>();
		emitter.AudioSource.volume = 0.8f;
		EngineLoop.RunFrames(1);

		AudioPlayer.Instance.SetVolume(0.25f);

		Assert.Equal(0.8f * emitter.audioLayer.volume * 0.25f, emitter.AudioSource.volume, 4);
	}
}
