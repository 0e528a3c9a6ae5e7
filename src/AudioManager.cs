using UnityEngine;

/// <summary>
/// Plays the game's music and sound effects. One instance lives through every scene: it is
/// created in the first scene and kept, and a later copy removes itself. Clips load from
/// Resources/Sounds/.
/// </summary>
public class AudioManager : MonoBehaviour
{
	public static AudioManager current;

	public AudioSource bgmSource;
	public AudioSource sfxSource;

	void Awake()
	{
		if (current != null && current != this) {
			Destroy(gameObject);
			return;
		}
		current = this;
		DontDestroyOnLoad(gameObject);
	}

	public void play_sfx(string sfxName, bool stopPrevious = true)
	{
		AudioClip clip = Resources.Load("Sounds/" + sfxName, typeof(AudioClip)) as AudioClip;
		if (stopPrevious) {
			sfxSource.Stop();
		}
		sfxSource.PlayOneShot(clip);
	}

	public void play_bgm(string bgmName, bool loop)
	{
		AudioClip clip = Resources.Load("Sounds/" + bgmName, typeof(AudioClip)) as AudioClip;
		if (bgmSource.isPlaying && bgmSource.clip == clip) {
			return;
		}
		bgmSource.clip = clip;
		bgmSource.loop = loop;
		bgmSource.Play();
	}

	public void stop_bgm()
	{
		bgmSource.Stop();
	}
}
