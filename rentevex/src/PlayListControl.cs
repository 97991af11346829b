/*
 * Exposes playback control to another process on a different computer by forwarding each call to a
 * shared PlayList or AudioPlayer, which are passed in once at construction. Methods with a w
 * prefix go straight to the player object held in audioPlayer.w, while the others go through the
 * AudioPlayer or PlayList wrappers. Methods that take a parameter string first resolve it to a
 * CategoryObject with SearchAllDBS.
 */
using System;

using System.Collections;

namespace rentevex
{
	/// <summary>
	/// handle any calls made from another process on a different computer.
	/// </summary>
	public class PlayListControl : MarshalByRefObject
	{
		/// <summary>
		/// Copied from playList.classname once in the constructor, so it does not follow later
		/// changes to the playlist's value.
		/// </summary>
		public string classname = "";
		public PlayList playList;
		public AudioPlayer audioPlayer;

		public PlayListControl(PlayList playList, AudioPlayer audioPlayer)
		{
			this.playList = playList;
			classname = playList.classname;
			this.audioPlayer = audioPlayer;
		}

		public string GetListenStatus()
		{
			return audioPlayer.GetListenStatus();
		}

		/// <summary>
		/// Returning null gives the remoting object an infinite lease, so remote clients can keep
		/// calling it for as long as the hosting application runs.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		public void ClearListeners()
		{
			audioPlayer.ClearListeners();
		}
		
		public void wPlay()
		{
			audioPlayer.w.Play();
		}

		public void wSetPlaylistPosition(int pos)
		{
			audioPlayer.w.SetPlaylistPosition(pos);
		}

		public void wStop()
		{
			audioPlayer.w.Stop();
		}

		public void wClearPlayList()
		{
			audioPlayer.w.ClearPlayList();
		}

		public void wSeekTo(int val)
		{
			audioPlayer.w.SeekTo(val);
		}

		public void wAppendToPlayList(string file)
		{
			audioPlayer.w.AppendToPlayList(file);
		}

		public void wPause()
		{
			audioPlayer.w.Pause();
		}
		
		public int getPositionInMilliseconds()
		{
			return audioPlayer.getPositionInMilliseconds();
		}

		/// <summary>
		/// Unlike wSeekTo, this goes through AudioPlayer.seekTo rather than calling the player
		/// object directly.
		/// </summary>
		public void SeekTo(int val)
		{
			audioPlayer.seekTo(val);
		}

		public void SetMaster(string val)
		{
			audioPlayer.SetMaster(val);
		}

		public string GetMaster()
		{
			return audioPlayer.GetMaster();
		}

		public void SynchAllPlayers()
		{
			playList.SynchAllPlayers();
		}

		public void SynchPlayersToPlaylist() 
		{
		}
		
		public void Play()
		{
			playList.play();
		}

		public void Stop()
		{
			playList.stop();
		}
		
		public void Mute()
		{
			playList.Mute();
		}
		
		public void Equalizer()
		{
			playList.Equalizer();
		}
		
		public void Pause()
		{
			playList.pause();
		}
		
		public void Next()
		{
			playList.next();
		}
		
		/// <summary>
		/// Reads the playlist's fields directly instead of asking it through a method, and the same
		/// holds for GetCount below.
		/// </summary>
		public int GetPlaylistPosition()
		{
			return playList.position;
		}

		public ArrayList GetPlaylist()
		{
			return playList.GetPlaylist();
		}

		public void ClearPlayList()
		{
			playList.clearPlaylist();
		}
		
		public void SetShuffle(bool val)
		{
			playList.SetShuffle(val);
		}
		
		public void SetAlbumShuffle(bool val) 
		{
			playList.SetAlbumShuffle(val);
		}
		
		public void SetRepeat(bool val) 
		{
			playList.SetRepeat(val);
		}
		
		public void Previous() 
		{
			playList.previous();
		}

		public int GetCount()
		{
			return playList.playlist.Count;
		}
		
		public bool GetShuffle() 
		{
			return playList.Shuffle();
		}

		public bool GetAlbumShuffle() 
		{
			return playList.AlbumShuffle();
		}
		
		public bool GetRepeat() 
		{
			return playList.Repeat();
		}

		/// <summary>
		/// return the name of the broadcast playing
		/// </summary>
		/// <returns></returns>
		public string GetPlaying()
		{
			// An empty string, not null, is returned when nothing is playing, so callers can show
			// the result without a null check.
			string playing = "";
			if (playList.playing != null) 
			{
				playing = playList.playing.parameter;
			}
			return playing;
		}

		/// <summary>
		/// return the name of the next item to play
		/// </summary>
		/// <returns></returns>
		public string GetNextToPlay()
		{
			string nextToPlay = "";
			if (playList.nextToPlay != null) 
			{
				nextToPlay = playList.nextToPlay.parameter;
			}
			return nextToPlay;
		}
		
		public void MoveDownPlaylist(string parameter) 
		{
			// When the parameter matches no entry in any database, this method and the other
			// lookups below simply do nothing.
			CategoryObject obj = playList.SearchAllDBS(parameter);
			if (obj != null)
				playList.MoveDownPlaylist(obj);
		}
		
		public void MoveUpPlaylist(string parameter) 
		{
			CategoryObject obj = playList.SearchAllDBS(parameter);
			if (obj != null)
				playList.MoveUpPlaylist(obj);
		}
		
		public void DeleteFromPlaylist(string parameter) 
		{
			CategoryObject obj = playList.SearchAllDBS(parameter);
			if (obj != null)
				playList.DeleteFromPlaylist(obj);
		}
		
		public void PlayFile(string parameter) 
		{
			CategoryObject obj = playList.SearchAllDBS(parameter);
			// An unknown parameter becomes a new player-window entry here, so playAudioFileAt is
			// reached whether or not the lookup succeeded.
			if (obj == null) 
			{
				obj = new CategoryObject();
				obj.parameter = parameter;
				obj.playerwindow = true;
			}
			if (obj != null)
				playList.playAudioFileAt(obj);
		}
		
		public void AddAlbumAt(string parameter) 
		{
			CategoryObject obj = playList.SearchAllDBS(parameter);
			if (obj != null)
				playList.addAlbumAt(obj);
		}
		
		public void AddFile(string parameter) 
		{
			CategoryObject obj = playList.SearchAllDBS(parameter);
			if (obj != null)
				playList.addAudioFileAt(obj);
		}

		/// <summary>
		/// The progress bar's maximum and current value come from the playlist's audio panel.
		/// </summary>
		public int GetBarMax()
		{
			return playList.audioPanel.barMaximum;
		}
		
		public int GetBarValue()
		{
			return playList.audioPanel.barValue;
		}
		
		public void SetVolume(int level) 
		{
			audioPlayer.SetVolume(level);
		}
		
		public int GetVolume()
		{
			return audioPlayer.GetVolume();
		}
	}
}
