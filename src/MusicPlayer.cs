/*
 * Plays menu and level music on two AudioSources and crossfades between them. Start plays the menu
 * list from its first track. SwitchToLevelMusic and SwitchToMenuMusic start a fade coroutine. The
 * fade restarts the target list at track 0, stops the other coroutines by name, ramps both volumes
 * over 0.75 seconds and stops the old source. It then either hands off to a playlist coroutine or
 * sets the source to loop a lone track. The playlist coroutines advance and wrap the track
 * positions, restarting themselves by name so the string-based StopCoroutine calls can end them.
 */
using System.Collections;
using UnityEngine;

public class MusicPlayer : MonoBehaviour 
{
	public AudioSource menuMusicPlayer;
	public AudioSource levelMusicPlayer;
	public AudioClip[] menuTracks;
	
	/// <summary>
	/// Set only through SwitchToLevelMusic; FadeToLevelMusic and LoopLevelPlaylist read it.
	/// </summary>
	private AudioClip[] levelTracks;
	private int menuTrackPosition = 0;
	private int levelTrackPosition = 0;

	/// <summary>
	/// Menu music starts with no fade, while the level source is silenced so a later fade-in starts
	/// from zero.
	/// </summary>
	private void Start()
	{
		this.menuMusicPlayer.clip = this.menuTracks[this.menuTrackPosition];
		this.menuMusicPlayer.loop = false;
		this.menuMusicPlayer.Play();
		this.levelMusicPlayer.Stop();
		this.levelMusicPlayer.loop = false;
		this.levelMusicPlayer.volume = 0.0f;
		// Started even when menuTracks holds one clip; the playlist then replays that clip each
		// time it wraps.
		StartCoroutine("LoopMenuPlaylist");
	}

	public void SwitchToLevelMusic(AudioClip[] levelTracks)
	{
		this.levelTracks = levelTracks;
		this.StartCoroutine("FadeToLevelMusic");
	}
	
	private IEnumerator FadeToLevelMusic()
	{
		this.levelTrackPosition = 0;
		this.levelMusicPlayer.clip = this.levelTracks[this.levelTrackPosition];
		this.levelMusicPlayer.Play();
		this.levelMusicPlayer.volume = 0.0f;

		// Stopping the opposite fade cancels a crossfade still running, so two coroutines never
		// write the volumes at once.
		this.StopCoroutine("LoopMenuPlaylist");
		this.StopCoroutine("LoopLevelPlaylist");
		this.StopCoroutine("FadeToMenuMusic");

		float fadeTime = 0.75f;
		float timer = 0.0f;
		while(timer < fadeTime)
		{
			yield return null;
			timer += Time.deltaTime;
			// With 0.016 second frames the loop runs about 47 times; the last percent usually
			// passes 1, so the lines after the loop set the exact end volumes.
			float percent = (timer / fadeTime);

			this.levelMusicPlayer.volume = percent;
			this.menuMusicPlayer.volume = 1.0f - percent;
		}

		this.levelMusicPlayer.volume = 1.0f;
		this.menuMusicPlayer.volume = 0.0f;
		this.menuMusicPlayer.Stop();

		// A single track loops on the AudioSource itself; a longer list needs the playlist
		// coroutine to step through it.
		if(this.levelTracks.Length > 1)
		{
			this.levelMusicPlayer.loop = false;
			this.StartCoroutine("LoopLevelPlaylist");
		}
		else
		{
			this.levelMusicPlayer.loop = true;
		}
	}

	public void SwitchToMenuMusic()
	{
		this.StartCoroutine("FadeToMenuMusic");
	}
	
	private IEnumerator FadeToMenuMusic()
	{
		this.menuTrackPosition = 0;
		this.menuMusicPlayer.clip = this.menuTracks[this.menuTrackPosition];
		this.menuMusicPlayer.Play();
		this.menuMusicPlayer.volume = 0.0f;

		this.StopCoroutine("LoopLevelPlaylist");
		this.StopCoroutine("LoopMenuPlaylist");
		this.StopCoroutine("FadeToLevelMusic");

		float fadeTime = 0.75f;
		float timer = 0.0f;
		while(timer < fadeTime)
		{
			yield return null;
			timer += Time.deltaTime;
			float percent = (timer / fadeTime);
			
			this.menuMusicPlayer.volume = percent;
			this.levelMusicPlayer.volume = 1.0f - percent;
		}

		this.menuMusicPlayer.volume = 1.0f;
		this.levelMusicPlayer.volume = 0.0f;
		this.levelMusicPlayer.Stop();
		
		if(this.menuTracks.Length > 1)
		{
			this.menuMusicPlayer.loop = false;
			this.StartCoroutine("LoopMenuPlaylist");
		}
		else
		{
			this.menuMusicPlayer.loop = true;
		}
	}

	/// <summary>
	/// Waits half a second, then polls every half second until the clip ends, so the next track can
	/// start up to 0.5 s late. With three tracks, position 2 wraps to 0.
	/// </summary>
	private IEnumerator LoopMenuPlaylist()
	{
		yield return new WaitForSeconds(0.5f);
		while(this.menuMusicPlayer.isPlaying)
		{
			yield return new WaitForSeconds(0.5f);
		}
		this.menuTrackPosition ++;
		if(this.menuTrackPosition >= this.menuTracks.Length)
		{
			this.menuTrackPosition = 0;
		}
		this.menuMusicPlayer.clip = this.menuTracks[this.menuTrackPosition];
		this.menuMusicPlayer.Play();
		this.StartCoroutine("LoopMenuPlaylist");
	}

	private IEnumerator LoopLevelPlaylist()
	{
		yield return new WaitForSeconds(0.5f);
		while(this.levelMusicPlayer.isPlaying)
		{
			yield return new WaitForSeconds(0.5f);
		}
		this.levelTrackPosition ++;
		if(this.levelTrackPosition >= this.levelTracks.Length)
		{
			this.levelTrackPosition = 0;
		}
		this.levelMusicPlayer.clip = this.levelTracks[this.levelTrackPosition];
		this.levelMusicPlayer.Play();
		this.StartCoroutine("LoopLevelPlaylist");
	}
}
