/*
 * Keeps a queue of CategoryObject tracks for one player zone and drives an AudioPlayer through it,
 * either by itself or by forwarding each request to a master zone. Most public operations first
 * call GetPlayListControl. When it returns null, this instance is in charge and edits playlist,
 * position, playing and nextToPlay directly. Otherwise the request is passed, as a parameter
 * string, to that PlayListControl. A Watcher thread, started by either constructor, wakes every
 * 500 ms under the shared lock key. When in charge, it advances to nextToPlay once the player
 * moves to its second queued entry. Otherwise it copies the remote zone's current track, next
 * track, progress bar and queue. AudioFileNowPlaying is the common step that records the track now
 * playing, updates shuffle history and cover images, and chooses and queues the following track.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Xml.Serialization;
using System.Web;

namespace rentevex
{
    /// <summary>
    /// Deriving from MarshalByRefObject lets remoting callers hold a proxy to this instance rather
    /// than a serialized copy, so other zones act on the same queue.
    /// </summary>
    public class PlayList : MarshalByRefObject
    {
        public Control control = null;
        public AudioPanel audioPanel = null;
        public AudioPlayer audioPlayer = null;

        /// <summary>
        /// A null lifetime service gives the remoting object an unlimited lease, so proxies held by
        /// other zones are not disconnected after the default idle period.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// True for the constructor that builds its own player, false for one that mirrors a remote
        /// PlayListControl. Mute and Equalizer branch on it directly, and shuffle history is
        /// recorded only when it is true.
        /// </summary>
        public bool local = true;

        /// <summary>
        /// The local constructor creates the AudioPlayer with the given player name, class name and
        /// volume, plus a PlayListControl wrapping this instance. It then starts the watcher, which
        /// can begin polling before the caller has finished any further setup.
        /// </summary>
        public PlayList(Control c, string player, string classname,int vol)
        {
            this.classname = classname;
            control = c;
            audioPlayer = new AudioPlayer(c.currentForm, player, classname, vol, this);
            this.audioPanel = new AudioPanel(c);
            playListControl = new PlayListControl(this, audioPlayer);
            if (this.watcherThread == null)
            {
                this.watcherThread = new Thread(new ThreadStart(this.Watcher));
                this.watcherThread.Start();
            }
        }

        /// <summary>
        /// The saved playlist entry this queue was loaded from or last written to. Null means
        /// unsaved: GetName reports "Not Saved" and SavePlaylist creates a new file.
        /// </summary>
        public CategoryObject playlistfilename = null;

        /// <summary>
        /// The remote constructor marks the instance non-local and gives the AudioPlayer an empty
        /// player name, an empty class name and a volume of -1. With no master set,
        /// GetPlayListControl then returns the given PlayListControl, so requests are forwarded to
        /// it.
        /// </summary>
        public PlayList(PlayListControl playListControl, Control c, string classname)
        {
            local = false;
            this.classname = classname;
            control = c;
            this.audioPlayer = new AudioPlayer(c.currentForm, "", "", -1, this);
            this.playListControl = playListControl;
            this.audioPanel = new AudioPanel(c);

            if (this.watcherThread == null)
            {
                this.watcherThread = new Thread(new ThreadStart(this.Watcher));
                this.watcherThread.Start();
            }
        }

        /// <summary>
        /// Only aborts the watcher thread. Unlike UnloadPlayer, it leaves the AudioPlayer loaded.
        /// </summary>
        public void KillWatcher()
        {
            if (this.watcherThread != null)
            {
                this.watcherThread.Abort();
            }
        }

        /// <summary>
        /// Lock shared by the watcher thread and the calling thread. It is held while playing,
        /// nextToPlay and the player's own queue are swapped during a track change, so the watcher
        /// does not act on a half-built queue.
        /// </summary>
        private Object key = new object();

        private Thread watcherThread;

        /// <summary>
        /// The queue in play order. A non-local instance replaces it with a new list in
        /// UpdatePlaylistClient, where an entry is null if no database matches its parameter.
        /// </summary>
        public ArrayList playlist = new ArrayList();

        /// <summary>
        /// The track now playing, set mostly through AudioFileNowPlaying. While it stays in
        /// playlist, position is its index there.
        /// </summary>
        public CategoryObject playing = null;

        /// <summary>
        /// The track chosen to follow playing. The watcher switches to it when the player reaches
        /// the second queued entry.
        /// </summary>
        public CategoryObject nextToPlay = null;

        private bool repeat = false;

        private bool shuffle = false;

        private bool albumshuffle = false;


        /// <summary>
        /// Holds the raw pick made by GetNextAudioFile in shuffle modes. It is null in order mode
        /// and after clearPlaylist.
        /// </summary>
        private object nextShuffle = null;

        /// <summary>
        /// Tracks already played in shuffle modes, which getNextShuffle excludes. It is emptied
        /// when shuffle is switched off, on clearPlaylist, and by getNextShuffle when repeat is on
        /// and every queued track has played.
        /// </summary>
        public ArrayList playedList = new ArrayList();

        /// <summary>
        /// Parent albums already played. AlbumHasBeenPlayed compares a track's parent against these
        /// entries by reference.
        /// </summary>
        public ArrayList playedAlbumsList = new ArrayList();

        public bool mute = false;

        public bool paused = false;

        public bool streaming = false;

        /// <summary>
        /// Zero-based index of the current track in playlist. In order mode the next pick is
        /// position + 1. A non-local instance copies it from the remote zone on every watcher
        /// cycle.
        /// </summary>
        public int position = 0;

        public PlayListControl playListControl = null;

        public string classname = "";

        public int pastid = -1;

        /// <summary>
        /// Takes key so that the watcher blocks at its next cycle until UnPauseWatcher. Both calls
        /// must come from the same thread, because Monitor.Exit throws if the calling thread does
        /// not own the lock.
        /// </summary>
        public void PauseWatcher()
        {
            Monitor.Enter(key);
        }

        public void UnPauseWatcher()
        {
            Monitor.Exit(key);
        }

        public string GetName()
        {
            if (playlistfilename != null)
                return playlistfilename.display;
            else
                return "Not Saved";
        }

        /// <summary>
        /// Returns an empty string for position 0 or below, so the first track shows no number.
        /// Position 4 gives "4".
        /// </summary>
        public string GetPostition()
        {
            if (position > 0)
                return "" + position;
            else
                return "";
        }

        /// <summary>
        /// When in charge with no listeners, stops and clears its own player. It then stops and
        /// clears every zone of every client in the master object except itself, and registers each
        /// one as a listener, which makes this zone their master. Finally it starts playing. If
        /// listeners already exist, the call drops them instead, so repeated calls switch
        /// synchronised play on and off. A zone under a master passes the request up to that
        /// master.
        /// </summary>
        public void SynchAllPlayers()
        {
            PlayListControl plc = GetPlayListControl();
            if (plc == null)
            {
                if (this.audioPlayer.listenerPlayers.Count == 0)
                {
                    int pos = this.audioPlayer.getPositionInMilliseconds();

                    this.audioPlayer.clearPlaylist();
                    this.audioPlayer.stop();

                    if (control.masterObject != null)
                    {
                        for (int x = 0; x < control.masterObject.clients.Count; x++)
                        {
                            Client client = (Client)control.masterObject.clients[x];
                            for (int i = 0; i < client.zones.Count; i++)
                            {
                                PlayListControl plListControl = (PlayListControl)client.zones[i];
                                // Skips the zone backed by this same queue, so a zone is never
                                // registered as its own listener.
                                if (plListControl.playList != this)
                                {
                                    plListControl.playList.stop();
                                    plListControl.playList.clearPlaylist();
                                    AddListenerPlayer(plListControl);
                                }
                            }
                        }
                    }
                    // Listeners now take their master from this zone, so playing here starts the
                    // shared track.
                    play();
                }
                else
                {
                    this.audioPlayer.ClearListeners();
                }
            }
            else
            {
                plc.SynchAllPlayers();
            }
        }

        public bool IsInList(CategoryObject co)
        {
            if (this.playlist.IndexOf(co) != -1)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Picks the format from the extension of the existing saved file. An unsaved queue, or a
        /// file with any other extension, gets a new M3U file in the playlists folder under the
        /// first free name. For example, if playlist1.m3u and playlist2.m3u exist, the loop tests
        /// 1, moves to 2, then to 3, and stops at playlist3.m3u.
        /// </summary>
        public void SavePlaylist()
        {
            bool m3u = false;
            bool pls = false;
            bool savenew = false;
            string file = "";


            if (playlistfilename != null)
            {
                file = playlistfilename.dbfile;

                // ToUpper makes the test case-insensitive, so "mix.m3u" and "MIX.M3U" both count
                // as M3U.
                if (file.ToUpper().EndsWith("M3U"))
                    m3u = true;
                else if (file.ToUpper().EndsWith("PLS"))
                    pls = true;
                else
                {
                    // A file of another type is not overwritten. A new M3U is written instead, and
                    // playlistfilename is pointed at it further down.
                    savenew = true;
                    m3u = true;
                }

            }
            else
            {
                savenew = true;
                m3u = true;
            }


            if (savenew)
            {
                string fname = "playlist";
                string pdir = Control.GetCurrentDirectory() + "/playlists/";
                string sname = pdir + fname + "1.m3u";
                int y = 2;

                while (File.Exists(sname))
                {
                    sname = pdir + fname + y + ".m3u";

                    y++;
                }

                file = sname;
            }

            if (m3u || pls)
            {

                // The false argument truncates an existing file, so resaving replaces the whole
                // file. Text is written as UTF-8.
                StreamWriter sw = new StreamWriter(file, false, System.Text.Encoding.UTF8);

                if (m3u)
                    sw.WriteLine("#EXTM3U");
                else if (pls)
                    sw.WriteLine("[playlist]");

                int i = 0;
                for (i = 0; i < this.playlist.Count; i++)
                {
                    CategoryObject o = (CategoryObject)this.playlist[i];

                    // The variable named album holds the "artist" setting. Each entry is written
                    // as "#EXTINF:" followed by artist, " - " and display, then a line with the
                    // track's parameter.
                    string album = o.GetStringSetting("artist");

                    if (m3u)
                    {
                        sw.WriteLine("#EXTINF:" + album + " - " + o.display);
                        sw.WriteLine(o.parameter);
                    }
                    else if (pls)
                    {
                        // PLS keys are numbered from 1, so the first track writes File1= and
                        // Title1=.
                        sw.WriteLine("File" + (i + 1) + "=" + o.parameter);
                        sw.WriteLine("Title" + (i + 1) + "=" + album + " - " + o.display);
                    }
                }

                if (pls)
                {
                    // When the loop ends, i equals playlist.Count, so three tracks give
                    // NumberOfEntries=3.
                    sw.WriteLine("NumberOfEntries=" + i);
                    sw.WriteLine("Version=2");
                }

                sw.Close();

                // A new file is registered in the "m3uplaylists" database and becomes
                // playlistfilename. Later saves therefore write back to the same file instead of
                // creating another.
                if (savenew)
                {
                    CategoryObject db = control.GetDatabase("m3uplaylists");
                    CategoryObject nplaylist = new CategoryObject();
                    FileInfo fi = new FileInfo(file);
                    // For playlist3.m3u, Name is "playlist3.m3u" and Extension is ".m3u", so
                    // display becomes "playlist3".
                    nplaylist.display = fi.Name.Replace(fi.Extension, "");
                    // Copies the entries present at save time. Afterwards only removals through
                    // DeleteFromPlaylist are applied to this list.
                    nplaylist.categoryObjects.AddRange(playlist);
                    nplaylist.dbfile = fi.FullName;
                    nplaylist.parameter = fi.FullName;
                    db.categoryObjects.Add(nplaylist);
                    playlistfilename = nplaylist;
                }

                control.currentForm.Invalidate();
            }

        }

        /// <summary>
        /// When in charge, removes the track from the queue and from the saved entry. Otherwise it
        /// forwards the removal by parameter and immediately pulls the remote queue back, so the
        /// local copy reflects the change.
        /// </summary>
        public void DeleteFromPlaylist(CategoryObject co)
        {
            PlayListControl plc = GetPlayListControl();
            if (plc == null)
            {
                this.playlist.Remove(co);
                if (playlistfilename != null)
                    playlistfilename.categoryObjects.Remove(co);
                // position and nextToPlay are read by the watcher thread, so they are recomputed
                // under the lock. If the track playing was just removed, position keeps its old
                // index, which now holds its successor.
                Monitor.Enter(key);
                playedList.Remove(co);
                if (playing != null && this.playlist.IndexOf(playing) != -1)
                    position = this.playlist.IndexOf(playing);
                // Shuffle modes keep the next pick they already made. Only order mode depends on
                // the index, so only order mode recomputes it.
                if (!shuffle && !albumshuffle)
                {
                    CategoryObject fake = GetNextAudioFile();
                    // The player queue is rebuilt only when the following track actually changed.
                    // UpdateWinampList takes key again, which works because Monitor locks are
                    // reentrant for the owning thread.
                    if (nextToPlay != fake)
                    {
                        nextToPlay = fake;
                        UpdateWinampList();
                    }
                }
                Monitor.Exit(key);
            }
            else
            {
                // Only the parameter string crosses to the master zone, which resolves it against
                // its own queue.
                plc.DeleteFromPlaylist(co.parameter);
                UpdatePlaylistClient(plc);
            }
        }

        /// <summary>
        /// Returns null when this instance is in charge, which means local with no master. A local
        /// zone that has been given a master returns that zone from control.GetZone. A non-local
        /// instance returns its master if one is set, otherwise the PlayListControl it was built
        /// with.
        /// </summary>
        public PlayListControl GetPlayListControl()
        {
            PlayListControl ppplc = playListControl;
            if (local && audioPlayer.master == "")
                ppplc = null;
            else
            {
                if (audioPlayer.master != "")
                    ppplc = control.GetZone(audioPlayer.master);
            }
            return ppplc;
        }

        /// <summary>
        /// Moving the first item up wraps it to the end. With [A,B,C], moving A gives pos -1, so A
        /// is inserted at index 2 and the list becomes [B,C,A] with pos 2. Moving B gives pos 0, so
        /// the list becomes [B,A,C].
        /// </summary>
        public void MoveUpPlaylist(CategoryObject co)
        {
            PlayListControl plc = GetPlayListControl();
            if (plc == null)
            {
                int pos = this.playlist.IndexOf(co);
                this.playlist.Remove(co);
                pos--;
                if (!(pos < 0))
                    this.playlist.Insert(pos, co);
                else
                {
                    this.playlist.Insert(this.playlist.Count,co);
                    pos = this.playlist.Count - 1;
                }
                // When the moved track is the one playing, position follows it. In order mode the
                // following track is recomputed and the player queue rebuilt unconditionally.
                if (this.playing == co)
                {
                    position = pos;
                    if (!shuffle && !albumshuffle)
                    {
                        nextToPlay = GetNextAudioFile();
                        UpdateWinampList();
                    }
                }
                else
                {
                    // Moving another item can shift the track playing, so position follows it.
                    if (this.playing != null)
                        position = this.playlist.IndexOf(this.playing);
                    if (!shuffle && !albumshuffle)
                    {
                        CategoryObject fake = GetNextAudioFile();
                        if (nextToPlay != fake)
                        {
                            nextToPlay = fake;
                            UpdateWinampList();
                        }
                    }
                }
            }
            else
            {
                plc.MoveUpPlaylist(co.parameter);
                UpdatePlaylistClient(plc);
            }
        }

        /// <summary>
        /// Moving the last item down wraps it to the front. With [A,B,C], moving C leaves [A,B]
        /// with pos 3, which exceeds Count 2, so C goes to index 0 and the list becomes [C,A,B].
        /// Moving A gives pos 1, so the list becomes [B,A,C].
        /// </summary>
        public void MoveDownPlaylist(CategoryObject co)
        {
            PlayListControl plc = GetPlayListControl();
            if (plc == null)
            {
                int pos = this.playlist.IndexOf(co);
                this.playlist.Remove(co);
                pos++;
                // pos may equal Count after the removal, which ArrayList.Insert accepts as an
                // append. Only Count + 1 wraps to the front.
                if (!(pos > this.playlist.Count))
                    this.playlist.Insert(pos, co);
                else
                {
                    this.playlist.Insert(0,co);
                    pos = 0;
                }
                if (this.playing == co)
                {
                    position = pos;
                    if (!shuffle && !albumshuffle)
                    {
                        nextToPlay = GetNextAudioFile();
                        UpdateWinampList();
                    }
                }
                else
                {
                    // Moving another item can shift the track playing, so position follows it.
                    if (this.playing != null)
                        position = this.playlist.IndexOf(this.playing);
                    if (!shuffle && !albumshuffle)
                    {
                        CategoryObject fake = GetNextAudioFile();
                        if (nextToPlay != fake)
                        {
                            nextToPlay = fake;
                            UpdateWinampList();
                        }
                    }
                }
            }
            else
            {
                plc.MoveDownPlaylist(co.parameter);
                UpdatePlaylistClient(plc);
            }
        }

        /// <summary>
        /// Publishes the queue to every category named "playlist". It does this by wrapping the
        /// queue in a CategoryObject whose categoryObjects is the same ArrayList instance, so those
        /// categories see later in-place edits. When UpdatePlaylistClient assigns a new list, it
        /// calls this again so the categories hold the new instance.
        /// </summary>
        public void UpdatePlaylistCategory(Control control)
        {
            ArrayList cats = control.GetCategoriesByName("playlist");

            CategoryObject ddbb = new CategoryObject();
            ddbb.dbname = "playlist";
            ddbb.categoryObjects = this.playlist;

            for (int i = 0; i < cats.Count; i++)
            {
                Category cat = (Category)cats[i];
                if (cat != null)
                {
                    cat.SetDB(ddbb);
                }
            }
        }

        /// <summary>
        /// Registers a zone once per classname, using the parallel names list to detect duplicates.
        /// It sets the zone's master to this classname, so the zone's GetPlayListControl forwards
        /// to this zone, and then calls the zone's ClearListeners.
        /// </summary>
        public void AddListenerPlayer(PlayListControl ap)
        {
            string id = ap.classname;
            if (this.audioPlayer.listenerPlayersNames.IndexOf(id) == -1)
            {
                this.audioPlayer.listenerPlayers.Add(ap);
                this.audioPlayer.listenerPlayersNames.Add(id);
                ap.SetMaster(this.classname);
                ap.ClearListeners();
            }
        }

        /// <summary>
        /// Clearing the master returns the zone to its own control. The zone is then removed from
        /// both parallel lists so they stay aligned.
        /// </summary>
        public void RemoveListenerPlayer(PlayListControl ap)
        {
            ap.SetMaster("");
            this.audioPlayer.listenerPlayers.Remove(ap);
            this.audioPlayer.listenerPlayersNames.Remove(ap.classname);
        }

        public string getCurrentTime()
        {
            return getCurrentTime(this.audioPanel.barValue);
        }
        /// <summary>
        /// Formats seconds as m:ss. For example, 125 gives "2:05" and 59 gives "0:59". Integer
        /// division truncates toward zero, so -5 gives minutes 0 and seconds -5, which is clamped
        /// to "0:00".
        /// </summary>
        public string getCurrentTime(int barValue)
        {
            string st = "";
            int min = (barValue / 60);
            int secs = (barValue % 60);

            string t = min + ":";
            if (secs < 10)
            {
                if (secs < 0)
                    secs = 0;
                t += "0" + secs;
            }
            else
                t += secs;
            st += t;

            return st;
        }

        /// <summary>
        /// Formats the track's full length, not what is left. getCurrentTimeRemaining computes the
        /// remainder: with a maximum of 200 and a value of 75 it formats 125 as "2:05", and it
        /// returns an empty string if the value exceeds the maximum.
        /// </summary>
        public string getCurrentTimeLeft()
        {
            return getCurrentTimeLeft(audioPanel.barMaximum);
        }

        public string getCurrentTimeRemaining()
        {
            int timeleft = audioPanel.barMaximum - audioPanel.barValue;
            if (timeleft >= 0)
                return getCurrentTimeLeft(timeleft);
            else
                return "";
        }

        /// <summary>
        /// Uses the same m:ss rule as getCurrentTime, so 200 gives "3:20".
        /// </summary>
        private string getCurrentTimeLeft(int barmax)
        {
            string st = "";
            int min = (barmax / 60);
            int secs = (barmax % 60);
            string t = min + ":";
            if (secs < 10)
            {
                if (secs < 0)
                    secs = 0;
                t += "0" + secs;
            }
            else
                t += secs;
            st += t;

            return st;
        }

        /// <summary>
        /// Produces "elapsed / total" from the audio panel's bar, for example "1:15 / 3:20".
        /// </summary>
        public string getStatus()
        {
            string s = "";

            s += getCurrentTime() + " / ";
            s += getCurrentTimeLeft();

            return s;
        }

        /// <summary>
        /// Produces the same string from supplied values, so barmax 200 and barval 75 give "1:15 /
        /// 3:20" without touching the panel.
        /// </summary>
        public string getStatusFake(int barmax, int barval)
        {
            string s = "";

            s += getCurrentTime(barval) + " / ";
            s += getCurrentTimeLeft(barmax);

            return s;
        }

        /// <summary>
        /// When in charge, sets the flag and rebuilds the player queue. The rebuild reruns
        /// AudioFileNowPlaying, so the queued following track reflects the new mode at once.
        /// Otherwise the master stores the setting.
        /// </summary>
        public void SetRepeat(bool val)
        {
            PlayListControl plc = GetPlayListControl();
            if (plc == null)
            {
                repeat = val;
                UpdateWinampList();
            }
            else
                plc.SetRepeat(val);
        }

        /// <summary>
        /// Switching shuffle off empties both histories, so the next shuffle round starts with
        /// every track eligible. The histories are shared with album shuffle, so they are also
        /// emptied while album shuffle remains on.
        /// </summary>
        public void SetShuffle(bool val)
        {
            PlayListControl plc = GetPlayListControl();
            if (plc == null)
            {
                shuffle = val;
                if (!shuffle)
                {
                    playedList.Clear();
                    playedAlbumsList.Clear();
                }
                UpdateWinampList();
            }
            else
                plc.SetShuffle(val);
        }

        /// <summary>
        /// Behaves like SetShuffle for album shuffle. It clears the same shared histories when
        /// switched off.
        /// </summary>
        public void SetAlbumShuffle(bool val)
        {
            PlayListControl plc = GetPlayListControl();
            if (plc == null)
            {
                albumshuffle = val;
                if (!albumshuffle)
                {
                    playedList.Clear();
                    playedAlbumsList.Clear();
                }
                UpdateWinampList();
            }
            else
                plc.SetAlbumShuffle(val);
        }

        /// <summary>
        /// A zone under a master reports the master's setting, not its own flag.
        /// </summary>
        public bool Repeat()
        {
            PlayListControl plc = GetPlayListControl();
            if (plc == null)
                return repeat;
            else
                return plc.GetRepeat();
        }

        public bool Shuffle()
        {
            PlayListControl plc = GetPlayListControl();

            if (plc == null)
                return shuffle;
            else
                return plc.GetShuffle();
        }

        public bool AlbumShuffle()
        {
            PlayListControl plc = GetPlayListControl();

            if (plc == null)
                return albumshuffle;
            else
                return plc.GetAlbumShuffle();
        }

        /// <summary>
        /// With a track playing, resets the player queue to that track alone. AudioFileNowPlaying
        /// then recomputes nextToPlay and, when in charge, appends it as the second entry, and the
        /// player is moved to entry 0. Holding key keeps the watcher from reading the half-rebuilt
        /// queue. With nothing playing, the queue is left unchanged.
        /// </summary>
        private void UpdateWinampList()
        {
            Monitor.Enter(key);
            if (playing != null)
            {
                audioPlayer.clearPlaylist();
                audioPlayer.addToPlaylist(playing.parameter);
                AudioFileNowPlaying(this.playing);
                audioPlayer.SetPlaylistPosition(0);
            }
            Monitor.Exit(key);
        }

        /// <summary>
        /// The #QUATEVIO: prefix lines are stripped, but they always return null. Any other line is
        /// treated as a path: a UNC server name or a drive letter is removed before the database
        /// lookup. For example, "\\srv\music\a.mp3" becomes "\music\a.mp3".
        /// </summary>
        public object getPlaylistObject(string line)
        {
            object o = null;

            if (line.StartsWith("#QUATEVIO:"))
            {
                line = line.Replace("#QUATEVIO:", "");

                if (line.StartsWith("ARTIST:"))
                {
                    line = line.Replace("ARTIST:", "");
                }
                else if (line.StartsWith("GENRE:"))
                {
                    line = line.Replace("GENRE:", "");
                }
                else if (line.StartsWith("YEAR:"))
                {
                    line = line.Replace("YEAR:", "");
                }
                else if (line.StartsWith("TITLE:"))
                {
                    line = line.Replace("TITLE:", "");
                }
            }
            else
            {
                // A UNC path loses the two leading backslashes and the server name, keeping
                // everything from the next backslash. If there is no further backslash, only the
                // server name remains.
                if (line.StartsWith("\\\\"))
                {
                    line = line.Substring(2);
                    if (line.IndexOf("\\") != -1)
                    {
                        line = line.Substring(line.IndexOf("\\"));
                    }
                }
                else if (line.Length > 2 && line[1] == ':')
                { 
                    line = line.Substring(2);
                }

                o = SearchAllDBS(line);
            }
            return o;

        }

        /// <summary>
        /// Returns null without searching when the text is empty or only whitespace. Otherwise
        /// databases are searched in the order of control.databases, and the first match wins.
        /// </summary>
        public CategoryObject SearchAllDBS(string line)
        {
                    CategoryObject result=null;
                    if (line.Trim() != "")
                    {
                        for (int x = 0; x < control.databases.Count; x++)
                        {
                            CategoryObject ddbb = (CategoryObject)control.databases[x];
                            result = Category.GetCategoryObjectByParameter(line, ddbb, true);
                            if (result != null)
                            {
                                break;
                            }
                        }
                    }
           return result;
        }

        /// <summary>
        /// When in charge, also forgets the saved file, so the next save creates a new one. playing
        /// and nextToPlay are cleared under key so that the watcher cannot switch to a track from
        /// the old queue.
        /// </summary>
        public void clearPlaylist()
        {
            PlayListControl plc = GetPlayListControl();
            if (plc == null)
            {
                playlistfilename = null;
                this.playlist.Clear();
                playedList.Clear();
                playedAlbumsList.Clear();
                nextShuffle = null;
                Monitor.Enter(key);
                playing = null;
                this.nextToPlay = null;
                Monitor.Exit(key);
                this.position = 0;

                audioPlayer.clearPlaylist();

                audioPanel.imageObject = null;
                if (audioPanel != null)
                {
                    audioPanel.barValue = 0;
                    audioPanel.barMaximum = 0;
                }
            }
            else
            {
                plc.ClearPlayList();
            }
        }

        /// <summary>
        /// Toggles a track in the queue. An absent track is appended and remembered in justadded
        /// with the time. A present track is removed, unless it is the track just added and less
        /// than a second has passed. For example, a second call 0.4 s after adding is ignored,
        /// while one 1.2 s after removes it. An empty queue that is not in single play starts
        /// playing after the add.
        /// </summary>
        public void addAudioFileAt(CategoryObject co)
        {
            PlayListControl plc = this.GetPlayListControl();
            if (plc == null)
            {
                bool nowstart = false;
                if (this.playlist.Count == 0 && !singlePlay)
                    nowstart = true;

                int i = this.playlist.LastIndexOf(co);
                if (i == -1)
                {
                    addToPlaylist(co);
                    justadded = co;
                    justaddedTime = DateTime.Now;
                }
                else
                {
                    if (justadded == co)
                    {
                        if (justaddedTime.AddSeconds(1) <= DateTime.Now)
                        {
                            this.DeleteFromPlaylist(co);
                        }
                    }
                    else
                    {
                        this.DeleteFromPlaylist(co);
                    }
                }
                // Rebuilds the player queue so the following track reflects the changed queue.
                this.UpdateWinampList();

                if (nowstart)
                    play();
            }
            else
            {
                plc.AddFile(co.parameter);
            }
        }

        /// <summary>
        /// Appends recursively: items of type "track" are appended, items of type "album" are
        /// descended into, and other types are skipped. It writes straight to this queue without
        /// consulting GetPlayListControl.
        /// </summary>
        public void AddAlbumTracks(CategoryObject co)
        {
            for (int i = 0; i < co.categoryObjects.Count; i++)
            {
                CategoryObject o = (CategoryObject)co.categoryObjects[i];
                if (o.type == "track")
                    addToPlaylist(o);
                else if (o.type == "album")
                    AddAlbumTracks(o);
            }
        }

        /// <summary>
        /// Appends only the direct children of type "track" and does not descend into nested
        /// albums, unlike AddAlbumTracks. Playback starts if the queue was empty beforehand,
        /// whatever the single-play state.
        /// </summary>
        public void addAlbumAt(CategoryObject co)
        {
            PlayListControl plc = GetPlayListControl();
       
            if (plc == null)
            {
                bool nowstart = false;
                if (this.playlist.Count == 0)
                    nowstart = true;

                for (int i = 0; i < co.categoryObjects.Count; i++)
                {
                    CategoryObject o = (CategoryObject)co.categoryObjects[i];
                    if (o.type == "track")
                        addToPlaylist(o);
                }

                if (nowstart)
                {
                    play();
                }

                audioPlayer.checkPlayStatus();
            }
            else
            {
                plc.AddAlbumAt(co.parameter);
            }
        }

        public void addCategoryToPlaylist(String searchMode, int searchPosition)
        {

        }

        public void addToPlaylist(object o)
        {
            playlist.Add(o);
        }

        /// <summary>
        /// Compares the track's parent by reference. Tracks without a parent share the null entry,
        /// so once one parentless track has been recorded, the others count as played too.
        /// </summary>
        public bool AlbumHasBeenPlayed(object o)
        {
            bool ret = false;
            CategoryObject c1 = (CategoryObject)o;
            for (int i = 0; i < playedAlbumsList.Count; i++)
            {
                CategoryObject c = (CategoryObject)playedAlbumsList[i];
                if (c == c1.parent)
                {
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Candidates are queued tracks that are neither played themselves nor from a played album.
        /// In album shuffle, once a round has started, the current album is continued first. If
        /// nothing qualifies, the album history is cleared and the pick retried while unplayed
        /// tracks remain, and null is returned once every track has played.
        /// </summary>
        public object getNextShuffle()
        {
            // With repeat on, a finished round resets both histories. For example, four queued
            // tracks and four played entries start a new round.
            if (repeat && playedList.Count == playlist.Count)
            {
                playedList.Clear();
                playedAlbumsList.Clear();
            }
            ArrayList nplaylist = new ArrayList();
            for (int i = 0; i < playlist.Count; i++)
            {
                object o = playlist[i];
                if (!playedList.Contains(o) &&
                    !AlbumHasBeenPlayed(o))
                {
                    nplaylist.Add(o);
                }
            }

            int x = 0;

            CategoryObject nextalbumtrack = null;
            if (albumshuffle && playedList.Count > 0 && playing != null)
            {
                CategoryObject p = playing.parent;
                if (p != null && p.categoryObjects.Count > 0)
                {
                    int pos = p.categoryObjects.IndexOf(playing);
                    if (pos != -1)
                    {
                        pos++;
                        // In album shuffle without shuffle, the next track is the one after
                        // playing in the album's own list, whether or not it is queued. Playing
                        // the 3rd of 10 album tracks picks the 4th.
                        if (!shuffle && pos < p.categoryObjects.Count)
                        {
                            nextalbumtrack = (CategoryObject)p.categoryObjects[pos];
                        }
                        else if (shuffle)
                        {
                            ArrayList plz = new ArrayList();
                            x = 0;
                            for (; x < p.categoryObjects.Count; x++)
                            {
                                CategoryObject c = (CategoryObject)p.categoryObjects[x];
                                if (playlist.Contains(c))
                                {
                                    if (!playedList.Contains(c))
                                    {
                                        plz.Add(c);
                                    }
                                }
                            }

                            // With one album track or none left unplayed, no pick is made here and
                            // the general random pick below decides.
                            if (plz.Count > 1)
                            {
                                // The generator is seeded from the millisecond component of the
                                // clock, so the seed is in the range 0 to 999.
                                Random rnd = new Random(DateTime.Now.Millisecond);
                                int val = rnd.Next(0,plz.Count);
                                nextalbumtrack = (CategoryObject)plz[val];
                            }
                        }
                    }
                }
            }

            if (nplaylist.Count == 0)
            {
                if (playlist.Count == 0)
                {
                    return null;
                }
                else
                {
                    // Some tracks are unplayed yet none qualified, so they are held back only by
                    // album history. Clearing that history makes them eligible before the retry.
                    if (playedList.Count != playlist.Count)
                    {
                        this.playedAlbumsList.Clear();
                        return getNextShuffle();
                    }
                    else
                        return null;
                }
            }
            else
            {

                object obj = null;

                Random r = new Random(DateTime.Now.Millisecond);
                // Next(0, n) returns a value from 0 to n - 1, so every candidate can be drawn.
                int j = r.Next(0, nplaylist.Count);
                obj = nplaylist[j];


                if (albumshuffle)
                {
                    if (nextalbumtrack != null)
                    { 
                        return nextalbumtrack;
                    }
                    else
                    {
                        // A new album in album shuffle starts at its first queued track in album
                        // order. If the draw is the 5th track of an album whose 2nd track is
                        // queued, the 2nd is returned.
                        if (!AlbumHasBeenPlayed(obj))
                        {
                            CategoryObject p = ((CategoryObject)obj).parent;
                            if (p != null)
                            {
                                x = 0;
                                for (; x < p.categoryObjects.Count; x++)
                                {
                                    CategoryObject c = (CategoryObject)p.categoryObjects[x];
                                    if (playlist.Contains(c))
                                    {
                                        obj = c;
                                        break;
                                    }
                                }

                                // With shuffle also on, a random unplayed queued track of that
                                // album replaces the first one when more than one remains.
                                if (shuffle && p.categoryObjects.Count > 1)
                                {
                                    ArrayList plz = new ArrayList();
                                    x = 0;
                                    for (; x < p.categoryObjects.Count; x++)
                                    {
                                        CategoryObject c = (CategoryObject)p.categoryObjects[x];
                                        if (playlist.Contains(c))
                                        {
                                            if (!playedList.Contains(c))
                                            {
                                                plz.Add(c);
                                            }
                                        }
                                    }

                                    if (plz.Count > 1)
                                    {
                                        Random rnd = new Random(DateTime.Now.Millisecond);
                                        int val = rnd.Next(0, plz.Count);
                                        obj = (CategoryObject)plz[val];
                                    }
                                }
                            }
                        }
                        return obj;
                    }
                }
                else
                    return obj;
            }
        }

        /// <summary>
        /// Returns null when position falls outside the queue. In shuffle modes it ignores position
        /// and draws a fresh shuffle pick. Otherwise it returns the entry at position.
        /// </summary>
        private object getCurrentPlaylistObject()
        {
            object o = null;
            if (position < playlist.Count && position >= 0)
            {
                if (shuffle || albumshuffle)
                {
                    o = getNextShuffle();
                }
                else
                {
                    o = playlist[position];
                }
            }
            return o;
        }

        /// <summary>
        /// In order mode, returns the entry after position and wraps to the first only with repeat.
        /// With [A,B,C] and position 2, it returns A with repeat and null without. If playing is no
        /// longer queued, p is stepped back first: removing B from [A,B,C] while B plays leaves
        /// [A,C] with position 1, so p goes to 0 and then 1, giving C.
        /// </summary>
        private object GetNextPlaylistObject()
        {
            object o = null;
            if (shuffle || albumshuffle)
            {
                o = getNextShuffle();
            }
            else
            {
                if (this.playlist.Count > 0)
                {
                    int p = this.position;
                    int t = this.playlist.IndexOf(this.playing);
                    // With the track playing gone and position 0, p becomes -1 and then 0, so the
                    // first remaining entry is picked.
                    if (t == -1 && p == 0)
                    {
                        p = -1;
                    }
                    else if (t == -1 && p>0)
                    {
                        p--;
                    }
                    p++;
                    if (p > this.playlist.Count - 1)
                    {
                        if (repeat)
                            o = this.playlist[0];
                    }
                    else if (p >= 0 && p < this.playlist.Count)
                    {
                        o = this.playlist[p];
                    }
                }
            }
            return o;
        }

        /// <summary>
        /// Loads the whole queue into the player, unlike the usual one or two entries, and
        /// publishes the total time as "totalplaylisttime". Seconds are not zero-padded, so 185 s
        /// is written as "3:5".
        /// </summary>
        public void playerLoadPlaylist()
        {
            stop();

            audioPlayer.clearPlaylist();

            for (int i = 0; i < playlist.Count; i++)
            {
                CategoryObject f = (CategoryObject)playlist[i];
                audioPlayer.addToPlaylist(f.parameter);
            }

            int timeinseconds = audioPlayer.getTotalPlaylistTime();
            if (timeinseconds > 0)
            {
                int min = (timeinseconds / 60);
                int secs = (timeinseconds % 60);
                control.VariableSet(min + ":" + secs, "totalplaylisttime");
            }
        }

        /// <summary>
        /// When in charge, resumes if the player is paused, since pause() toggles. Otherwise, if
        /// nothing is playing, the track comes from position or a shuffle pick, and is then
        /// started. Clearing singlePlay ends the single-track mode set by playAudioFileAt.
        /// </summary>
        public void play()
        {
            PlayListControl plc = GetPlayListControl();
            if (plc == null)
            {
                singlePlay = false;

                if (audioPlayer.paused)
                {
                    pause();
                }
                else
                {
                    Monitor.Enter(key);
                    // Taken under key so the watcher does not change playing between this check
                    // and the assignment.
                    if (playing == null)
                    {
                        playing = ObjectToAudioFile(getCurrentPlaylistObject());
                    }
                    Monitor.Exit(key);

                    if (playing != null)
                    {
                        playAudioFile(playing);
                    }
                }

                updateAudioPanel();


                // Repaints only when the form has a "nowplaying" button to refresh.
                PicButton pic = control.currentForm.getPicButton("nowplaying");
                if (pic != null)
                    control.currentForm.Invalidate();
            }
            else
            {
                plc.Play();
            }
        }

        /// <summary>
        /// Leaves playing set, so a later play() restarts the same track through playAudioFile.
        /// </summary>
        public void stop()
        {
            PlayListControl plc = GetPlayListControl();
            if (plc == null)
            {
                audioPlayer.stop();
                updateAudioPanel();

                PicButton pic = control.currentForm.getPicButton("nowplaying");
                if (pic != null)
                    control.currentForm.Invalidate();
            }
            else
                plc.Stop();
        }

        /// <summary>
        /// Branches on local rather than GetPlayListControl, so a local zone under a master still
        /// mutes its own player. The player's mute call returns the new state, which is stored in
        /// mute.
        /// </summary>
        public void Mute()
        {
            if (this.local)
            {
                bool ret = audioPlayer.mute();
                mute = ret;
                updateAudioPanel();
                control.currentForm.Invalidate();
            }
            else
                playListControl.Mute();
        }

        /// <summary>
        /// Same pattern as Mute: the player returns the new equalizer state, which is kept in eqon.
        /// </summary>
        public void Equalizer()
        {
            if (this.local)
            {
                bool ret = audioPlayer.Equalizer();
                eqon = ret;
                control.currentForm.Invalidate();
            }
            else
                playListControl.Equalizer();
        }

        /// <summary>
        /// The paused flag is flipped on each call in charge, matching the toggle sent to the
        /// player. play() itself checks the player's own paused flag.
        /// </summary>
        public void pause()
        {
            PlayListControl plc = GetPlayListControl();
            if (plc == null)
            {
                audioPlayer.pause();

                if (paused)
                    paused = false;
                else
                    paused = true;

                updateAudioPanel();

                PicButton pic = control.currentForm.getPicButton("nowplaying");
                if (pic != null)
                    control.currentForm.Invalidate();
            }
            else
                plc.Pause();
        }


        /// <summary>
        /// Jumps to nextToPlay. position becomes its index, which is -1 if it is not queued. The
        /// player queue is reset to that track, a paused player is resumed, and play() then starts
        /// it. Without a next track, the current object from position or shuffle becomes playing
        /// instead.
        /// </summary>
        public void next()
        {
            PlayListControl plc = GetPlayListControl();
            if (plc == null)
            {
                if (singlePlay)
                    singlePlay = false;

                Monitor.Enter(key);
                    if (nextToPlay != null)
                    {
                        CategoryObject f = ObjectToAudioFile(nextToPlay);

                        if (playlist.Count > 0)
                            position = playlist.IndexOf(f);
                        audioPlayer.clearPlaylist();
                        audioPlayer.addToPlaylist(f.parameter);
                        // Passing false skips choosing and queuing another following track here.
                        // play() below goes through playAudioFile, which does that once for the
                        // new track.
                        AudioFileNowPlaying(f,false);


                        if (this.audioPlayer.paused)
                        {
                            this.audioPlayer.pause();
                        }
                        audioPlayer.SetPlaylistPosition(0);
                    }
                    else
                    {
                        object o = getCurrentPlaylistObject();
                        if (o != null)
                            playing = ObjectToAudioFile(o);
                    }
                Monitor.Exit(key);

                play();

                PicButton pic = control.currentForm.getPicButton("nowplaying");
                if (pic != null)
                    control.currentForm.Invalidate();
            }
            else
            {
                plc.Next();
            }
        }

        /// <summary>
        /// Steps position back from the track playing and wraps from the first to the last: with
        /// [A,B,C] and A playing, position becomes 2 and C plays. In shuffle modes
        /// getCurrentPlaylistObject ignores position and returns a fresh shuffle pick.
        /// </summary>
        public void previous()
        {
            PlayListControl plc = GetPlayListControl();
            if (plc == null)
            {
                if (playlist.Count > 0 && playing != null)
                {
                    position = playlist.IndexOf(playing);
                    if (position - 1 < 0)
                        position = playlist.Count - 1;
                    else
                        position--;
                }

                object o = getCurrentPlaylistObject();
                if (o != null)
                    playing = ObjectToAudioFile(o);

                play();

                updateAudioPanel();

                PicButton pic = control.currentForm.getPicButton("nowplaying");
                if (pic != null)
                    control.currentForm.Invalidate();
            }
            else
            {
                plc.Previous();
            }

        }

        /// <summary>
        /// Does nothing under a master, where the watcher copies bar values instead. When in
        /// charge, it refreshes the bar and takes the track length once the player reports a
        /// positive value.
        /// </summary>
        public void CheckStatus()
        {
            PlayListControl plc = this.GetPlayListControl();
            if (plc == null)
            {
                updateAudioPanel();

                audioPlayer.checkStatus();

                if (audioPlayer.trackLength > 0)
                    audioPanel.barMaximum = audioPlayer.trackLength;
            }
        }

        /// <summary>
        /// Copies the player position into the bar only while it does not exceed the bar maximum,
        /// so the value cannot pass the end. After clearPlaylist sets the maximum to 0, a position
        /// of 3 is ignored.
        /// </summary>
        public void updateAudioPanel()
        {
            
                if (playing != null)
                {
                    if (audioPanel.barMaximum >= audioPlayer.positionInSeconds) audioPanel.barValue = audioPlayer.positionInSeconds;
                }
            
        }

        /// <summary>
        /// Set by playAudioFileAt and cleared by play(), next and the watcher. Because play()
        /// clears it, it stays set only when a track not in the queue is played directly. While it
        /// is set, reaching the end of the queue does not stop GetNextAudioFile, and addAudioFileAt
        /// does not autostart.
        /// </summary>
        private bool singlePlay = false;

        public bool eqon = false;

        /// <summary>
        /// Used by addAudioFileAt to ignore a removal that follows an add of the same track within
        /// one second.
        /// </summary>
        public CategoryObject justadded = null;
        public DateTime justaddedTime = DateTime.Now;

        /// <summary>
        /// Listener watchers are paused around the change so they do not copy a half-updated state.
        /// The lookup uses control.playList, the control's main queue. A track outside it is played
        /// directly with position unchanged. A track inside it sets position and playing here and
        /// in every listener, then plays.
        /// </summary>
        public void playAudioFileAt(CategoryObject co)
        {
            PlayListControl plc = GetPlayListControl();
            if (plc == null)
            {
                audioPlayer.PauseListenerWatchers();

                singlePlay = true;
                int index = control.playList.playlist.IndexOf(co);
                if (index == -1)
                {
                    playAudioFile(co);
                }
                else
                {
                    position = index;
                    playing = co;

                    for (int i = 0; i < audioPlayer.listenerPlayers.Count; i++)
                    {
                        PlayListControl listener = (PlayListControl)audioPlayer.listenerPlayers[i];
                        listener.playList.playing = co;
                    }

                    play();
                }
                audioPlayer.UnPauseListenerWatchers();
            }
            else
            {
                plc.PlayFile(co.parameter);
            }
        }

        /// <summary>
        /// Aborts the watcher before unloading the player, so the watcher cannot touch the player
        /// after it is unloaded.
        /// </summary>
        public void UnloadPlayer()
        {
            if (watcherThread != null)
                watcherThread.Abort();
            audioPlayer.unloadAudioPlayer();
        }

        /// <summary>
        /// Accepts only objects whose exact runtime type is rentevex.CategoryObject. Null, other
        /// types and subclasses all give null.
        /// </summary>
        private CategoryObject ObjectToAudioFile(object obj)
        {
            CategoryObject ret = null;
            if (obj != null 
                && obj.GetType().ToString() == "rentevex.CategoryObject")
            {
                ret = (CategoryObject)obj;
            }
            return ret;
        }

        /// <summary>
        /// Runs until aborted. Each cycle holds key only while it works and releases it before the
        /// 500 ms sleep, so other holders of key get in between cycles.
        /// </summary>
        private void Watcher()
        {
            while (true)
            {
                Monitor.Enter(key);
                PlayListControl plc = GetPlayListControl();

                if (plc == null)
                {
                    // When in charge, position 1 means the player has moved onto the second entry
                    // that AudioFileNowPlaying queued as the following track. The watcher then
                    // makes nextToPlay the current track, resets the queue to it, lets
                    // AudioFileNowPlaying queue the next one, and sets the player back to entry 0.
                    if (audioPlayer.getPlaylistPosition() == 1)
                    {
                        control.ResestAudioPanelScroll();
                        if (nextToPlay != null)
                        {
                            CategoryObject f = ObjectToAudioFile(nextToPlay);
                            

                            if (playlist.Count > 0)
                                position = playlist.IndexOf(f);

                            if (singlePlay)
                                singlePlay = false;

                                audioPlayer.clearPlaylist();
                                audioPlayer.addToPlaylist(f.parameter);
                                AudioFileNowPlaying(f);
                            audioPlayer.SetPlaylistPosition(0);
                        }
                    }
                }
                else
                {
                    // The remote zone reports parameter strings. A database search runs only when
                    // the string differs from the local object's parameter, so an unchanged track
                    // is not searched every half second.
                    string easytocheck = plc.GetNextToPlay();
                    if (this.nextToPlay != null)
                    {
                        if (this.nextToPlay.parameter != easytocheck)
                        {
                            CategoryObject f = this.SearchAllDBS(easytocheck);

                            this.nextToPlay = f;
                        }
                    }
                    else
                    {
                        CategoryObject f = this.SearchAllDBS(easytocheck);

                        this.nextToPlay = f;
                    }

                    easytocheck = plc.GetPlaying();
                    if (this.playing != null)
                    {
                        if (this.playing.parameter != easytocheck)
                        {
                            CategoryObject f = this.SearchAllDBS(easytocheck);

                            // Because a non-local instance does not recompute nextToPlay there,
                            // this only records the track and updates the cover images.
                            AudioFileNowPlaying(f);
                        }
                    }
                    else
                    {
                        CategoryObject f = this.SearchAllDBS(easytocheck);

                        AudioFileNowPlaying(f);
                    }

                    // Bar values, volume, queue and position are copied from the remote zone on
                    // every cycle.
                    audioPanel.barMaximum = plc.GetBarMax();
                    audioPanel.barValue = plc.GetBarValue();

                    if (!this.local)
                        audioPlayer.SetVolumeClient(plc.GetVolume());

                    UpdatePlaylistClient(plc);

                    position = plc.GetPlaylistPosition();
                }
                Monitor.Exit(key);
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Reduces the queue to parameter strings in order, the form that is passed between zones.
        /// </summary>
        public ArrayList GetPlaylist()
        {
            ArrayList paras = new ArrayList();
            for (int i = 0; i < this.playlist.Count; i++)
            {
                CategoryObject co = (CategoryObject)playlist[i];
                paras.Add(co.parameter);
            }
            return paras;
        }


        /// <summary>
        /// Works on a copy of the remote list. The local queue is replaced only when the count or
        /// any parameter differs, and a null local entry counts as a difference. Existing objects
        /// are reused by parameter, and others come from a database search, which can add null. The
        /// new list is then republished to the playlist categories.
        /// </summary>
        public void UpdatePlaylistClient(PlayListControl playListControl)
        {
            ArrayList paras = playListControl.GetPlaylist();
            paras = (ArrayList)paras.Clone();

            bool update = false;
            if (paras.Count != playlist.Count)
            {
                update = true;
            }


            if (paras.Count == playlist.Count)
            {
                for (int i = 0; i < playlist.Count; i++)
                {
                    CategoryObject c = (CategoryObject)playlist[i];
                    if (c == null || c.parameter != (string)paras[i])
                    {
                        update = true;
                        break;
                    }
                }
            }

            if (update)
            {
                ArrayList nplaylist = new ArrayList();
                for (int i = 0; i < paras.Count; i++)
                {
                    string para = (string)paras[i];

                    CategoryObject found = CheckPlaylistFor(para);
                    if (found != null)
                        nplaylist.Add(found);
                    else
                    {
                        CategoryObject c = this.SearchAllDBS(para);
                        nplaylist.Add(c);
                    }
                }

                this.playlist = nplaylist;
                this.UpdatePlaylistCategory(control);
            }
        }

        /// <summary>
        /// Returns the first entry with a matching parameter, so duplicates in the remote list map
        /// to the same object.
        /// </summary>
        private CategoryObject CheckPlaylistFor(string para)
        {
            CategoryObject ret = null;
            for (int i = 0; i < playlist.Count; i++)
            {
                CategoryObject co = (CategoryObject)playlist[i];
                if (co != null && co.parameter == para)
                {
                    ret = co;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Without repeat, when the last track is playing in order, nothing follows, unless single
        /// play is set. A track playing that was taken out of the queue leaves position on its
        /// successor, which GetNextPlaylistObject then picks.
        /// </summary>
        private CategoryObject GetNextAudioFile()
        {
            CategoryObject o = null;
            object p = this.GetNextPlaylistObject();

            // Records the raw pick in shuffle modes before the end-of-queue rule can blank the
            // returned value.
            if (shuffle || albumshuffle)
                nextShuffle = p;
            else
                nextShuffle = null;

            if (!repeat)
            {
                // For example, with [A,B,C], C playing at position 2, order mode and no repeat,
                // the result is null, so no following track is queued.
                if (position == playlist.Count - 1 && !singlePlay && !shuffle && !albumshuffle && (playing == null || playlist.Contains(playing)))
                    p = null;
            }

            o = ObjectToAudioFile(p);

            return o;
        }

        /// <summary>
        /// The one-argument form also chooses and queues the following track.
        /// </summary>
        private void AudioFileNowPlaying(CategoryObject afile)
        {
            AudioFileNowPlaying(afile, true);
        }

        /// <summary>
        /// Null marks the panel as streaming and clears the cover, leaving playing unchanged. A
        /// real track becomes playing and, when local and in either shuffle mode, joins the
        /// histories. Its album cover is shown, and the music layer and playlist pages follow it
        /// when track snapping applies. With shuff set, the following track is chosen, queued and
        /// previewed.
        /// </summary>
        private void AudioFileNowPlaying(CategoryObject afile, bool shuff)
        {
            if (afile == null)
            {
                audioPanel.setImage(null);
                streaming = true;
            }
            else
                streaming = false;

            if (afile != null)
            {
                playing = afile;
                // The album-shuffle and shuffle blocks add to the same lists. The Contains checks
                // keep an entry from being added twice when both modes are on.
                if (albumshuffle && local)
                {
                    if (!playedList.Contains(afile))
                        playedList.Add(playing);
                    if (!playedAlbumsList.Contains(playing.parent))
                        playedAlbumsList.Add(playing.parent);
                }

                if (shuffle && local)
                {
                    if (!playedList.Contains(afile))
                        playedList.Add(playing);
                    if (!playedAlbumsList.Contains(playing.parent))
                        playedAlbumsList.Add(playing.parent);
                }

                // The cover is loaded only when the album differs from the one shown, so
                // consecutive tracks of one album reuse it. A track without a parent shows its own
                // cover.
                if (afile.parent != null && audioPanel.imageObject != afile.parent)
                {
                    Category musicLayer = control.getCategoryByName("music");
                    audioPanel.setImage(
                                        afile.parent.GetTempCoverImageArea(new Rectangle(0, 0, 400, 400), control, musicLayer).image);
                    audioPanel.imageObject = afile.parent;
                }
                else if (afile.parent == null)
                {
                    Category musicLayer = control.getCategoryByName("music");
                    audioPanel.setImage(
                                        afile.GetTempCoverImageArea(new Rectangle(0, 0, 400, 400), control, musicLayer).image);
                    audioPanel.imageObject = afile;
                }

                // Reads control.playList, the control's main queue, which need not be this
                // instance.
                if (control.snaptrack && control.NoActivity())
                {
                    Category musicLayer = control.getCategoryByName("music");
                    if (control.playList.playing != null && musicLayer != null)
                    {
                        musicLayer.SetAlbumTrackSelection(control.playList.playing.parameter);
                    }

                    ArrayList plists = control.GetCategoriesByName("playlist");
                    if (control.playList.playing != null)
                    {
                        for (int x = 0; x < plists.Count; x++)
                        {
                            Category pls = (Category)plists[x];
                            pls.SetPlaylistPage(control.playList.playing.parameter);
                        }
                    }
                }

                if (shuff)
                {
                    if (local)
                        nextToPlay = GetNextAudioFile();
                    if (nextToPlay != null && nextToPlay.parent != null)
                    {
                        // Only a local zone without a master appends the following track as the
                        // player's second entry. The watcher relies on that entry to detect the
                        // end of a track.
                        if (local && audioPlayer.master == "")
                            audioPlayer.addToPlaylist(nextToPlay.parameter);

                        Category musicLayer = control.getCategoryByName("music");
                        audioPanel.setNextImage(
                                               nextToPlay.parent.GetTempCoverImageArea(new Rectangle(0, 0, 400, 400), control, musicLayer).image);
                    }
                    else
                    {
                        audioPanel.setNextImage(null);
                    }

                    CheckStatus();
                    control.ResestAudioPanelScroll();
                    control.currentForm.Invalidate();
                }


                
            }
        }

        /// <summary>
        /// Under key, stops the player, resets its queue to this one track and plays it.
        /// AudioFileNowPlaying then queues the following track. Holding the lock keeps the watcher
        /// from reading position 1 while the queue is being rebuilt.
        /// </summary>
        public void playAudioFile(CategoryObject co)
        {
            string afile = co.parameter;

            Monitor.Enter(key);

            this.audioPlayer.stop();
            this.audioPlayer.clearPlaylist();
            this.audioPlayer.addToPlaylist(afile);

            this.audioPlayer.play();

            audioPlayer.checkStatus();

            AudioFileNowPlaying(co);
            Monitor.Exit(key);
            control.ResestAudioPanelScroll();
        }

        /// <summary>
        /// Takes milliseconds and always seeks this instance's own player, without forwarding.
        /// </summary>
        public void SetPositionMilliseconds(int position)
        {
            this.audioPlayer.seekTo(position);
        }

        /// <summary>
        /// Takes seconds and converts them to milliseconds, so 90 becomes 90000. It seeks the local
        /// player when in charge, otherwise the master zone.
        /// </summary>
        public void seekTo(int offset)
        {
            PlayListControl plc = this.GetPlayListControl();
            if (plc == null)
            {
                offset = offset * 1000;
                this.audioPlayer.seekTo(offset);

            }
            else
            {
                offset = offset * 1000;
                plc.SeekTo(offset);
            }
        }







    }
}
