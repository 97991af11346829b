/*
 * Drives an external Winamp or foobar2000 player through the Winamp wrapper `w` and mirrors each
 * transport, seek and playlist command onto the PlayListControl listeners held in listenerPlayers.
 * The constructor picks the wrapper mode from the executable name, then attaches to or launches
 * the player, refreshes cached status and applies the starting volume. For Winamp it also reads
 * the equalizer. After play, pause, seek, stop or a playlist jump, a single background thread
 * repeatedly measures each listener's offset from this master player and seeks the listener until
 * the offset is small. It posts a report to the setup dialog on that dialog's UI thread. Volume
 * and equalizer values are cached in fields, so the getters return the last value this class sent,
 * not a fresh query.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Collections;
using System.Management;
using ICSharpCode.SharpZipLib.Zip;


namespace rentevex
{
    /// <summary>
    /// Deriving from MarshalByRefObject lets remoting callers reach an instance by reference
    /// instead of receiving a copy.
    /// </summary>
    public class AudioPlayer : MarshalByRefObject
    {
        /// <summary>
        /// One-shot flag for FoobarFix, so the screen is reactivated only on the first play.
        /// </summary>
        public bool foofix = true;
        public Winamp w;
        private Control control;	
        private PlayList playlist;
        /// <summary>
        /// Name of the player this instance follows, shown by GetListenStatus; an empty string
        /// means it follows none.
        /// </summary>
        public string master = "";
        /// <summary>
        /// Set only when loadPlayer had to launch the executable; it stays null when an existing
        /// window was found.
        /// </summary>
        private Process playerProcess = null;
        public bool visualizing = false;
        public delegate void MethodDelegatePausePlayer();
         
        /// <summary>
        /// Holds "playing", "paused" or "stopped" after checkPlayStatus runs, and is empty before
        /// that.
        /// </summary>
        public string status = "";
        public int positionInSeconds = 0;
        public int trackLength = 0;
        public int playlistTimeLength = 0;
        public int sampleRate = 0;
        public int bitRate = 0;
        public int channels = 0;
        public bool paused = false;
        

        /// <summary>
        /// A path ending in FOOBAR2000.EXE (case-insensitive) selects foobar mode; any other path,
        /// known or not, falls back to Winamp mode, and only Winamp mode reads the EQ bands. A vol
        /// of zero or less starts at full volume (255).
        /// </summary>
        public AudioPlayer(GdiForm currentForm, string player, string classname,int vol,PlayList pl)
        {
            playlist=pl;
            control = currentForm.control;
            
            bool populateEQ=false;
            
            if(player.ToUpper().EndsWith ("WINAMP.EXE"))
            {
                w = new Winamp("winamp");
                populateEQ=true;
					
            }
            else if(player.ToUpper().EndsWith ("FOOBAR2000.EXE"))
            {w = new Winamp("foobar");}
            else
            {
                w = new Winamp("winamp");
                populateEQ=true;
            }

            playerLocation=player;
            loadPlayer(player,currentForm,classname);
            checkStatus();
            if(vol>0)
            {
                this.SetVolume(vol);
            }
            else
                this.SetVolume(255);

            if(populateEQ) this.GetEQStatus();
        }

        public Winamp GetWinamp()
        {
            return w;
        }
        

        /// <summary>
        /// Entries are cast to PlayListControl everywhere; ClearListeners empties this list and
        /// listenerPlayersNames together.
        /// </summary>
        public ArrayList listenerPlayers=new ArrayList();
		public ArrayList listenerPlayersNames=new ArrayList();

        

        public void PauseListenerWatchers()
        {
            for(int i=0;i<listenerPlayers.Count;i++)
            {
                PlayListControl pl= (PlayListControl)listenerPlayers[i];
                pl.playList.PauseWatcher(); 
            }

        }

        public void UnPauseListenerWatchers()
        {
            for (int i = 0; i < listenerPlayers.Count; i++)
            {
                PlayListControl pl = (PlayListControl)listenerPlayers[i];
                pl.playList.UnPauseWatcher();

            }

        }     
       
        public string GetWindowText()
        {
            return w.GetWindowText();
        }

       

        /// <summary>
        /// Last level sent, on the player's 0–255 scale.
        /// </summary>
        private int volume = 0;
        public string playerLocation="";
		
        /// <summary>
        /// val is a percentage of the 0–255 range, truncated, then the sum is clamped. Example:
        /// volume 250 and val 10 gives 0.1 × 255 = 25.5, which becomes 25; 275 is then clamped to
        /// 255.
        /// </summary>
        public void AddToVolume(int val)
        {
            double dval=val/100.0;
            val=(int)(255*dval);
            int newval = volume + val;
            if (newval > 255) volume = 255;
            else if (newval < 0) volume = 0;
            else
                volume = newval;
            SetVolume(volume);
        }

        /// <summary>
        /// Truncates rather than rounds: a volume of 128 gives 50.19, reported as "50%".
        /// </summary>
        public string GetVolumePercent()
        {
            double tt = (double)volume / 255;
            tt = tt * 100;
            int d = (int)tt;
            return d + "%";
        }

        public int GetVolume()
        {
            return volume;
        }


        /// <summary>
        /// -1 means not muted; any other value is the level to restore on unmute.
        /// </summary>
        private int muteVolume = -1;
        public ArrayList eqbands = new ArrayList();

        /// <summary>
        /// Caches bands 0 through 12 (13 values). Index 11 serves as the on/off flag that
        /// EqualizerStatus reads, so playlist.eqon is derived from the freshly read cache.
        /// </summary>
        public void  GetEQStatus()
        {
            eqbands.Clear();
            for (int i = 0; i <= 12; i++)
            {
                eqbands.Add(w.GetEqBand(i));
            }
            playlist.eqon = EqualizerStatus();
        }
        /// <summary>
        /// Returns 0 for a band that was never cached, as happens in foobar mode where GetEQStatus
        /// is not called by the constructor.
        /// </summary>
        public int GetBand(int id)
        {
            
            int val = 0;
            if(eqbands.Count>id)
            {
            val=(int)eqbands[id];
            }
            return val;
        }

        /// <summary>
        /// The player is always updated, but the cache only if the band was read earlier, so
        /// GetBand may lag in foobar mode.
        /// </summary>
        public void SetBand(int id, int val)
        {
            w.SetEqBand(id, val);
                    if (eqbands.Count > id)
                    {
                        eqbands[id] = val;
                    }
                
        }


        /// <summary>
        /// val is a fraction of the 0–63 band range, truncated toward zero. Example: band 30 and
        /// val 0.1 gives 6.3, so 6 and a new value of 36. Results of 0 or less, or above 63, are
        /// dropped, not clamped.
        /// </summary>
        public void AddPercentToEq(int id, double val)
        {
            if (eqbands.Count > id)
            {
                double newval1 = (double)63 * val;

                int val1 = (int)eqbands[id];

                val1 = val1 + (int)newval1;

                if (val1 <= 63 && val1 > 0)
                {
                    w.SetEqBand(id, val1);
                    eqbands[id] = val1;
                }
            }
        }

        /// <summary>
        /// The level is cached in both paths. For a non-local playlist it goes to that playlist's
        /// control instead of the local player, and nothing is sent when that control is null.
        /// </summary>
        public void SetVolume(int level)
        {
            volume = level;
            if (playlist.local)
                w.SetVolume(level);
            else
                if(playlist.playListControl!=null)
                    playlist.playListControl.SetVolume(level);
        }

        /// <summary>
        /// Records the level without sending it to any player.
        /// </summary>
        public void SetVolumeClient(int level)
        {
            volume = level;
            
        }

        /// <summary>
        /// The 500 ms wait lets the master and listeners begin the new track before synchronisation
        /// starts measuring positions.
        /// </summary>
        public void SetPlaylistPosition(int track)
        {
            w.SetPlaylistPosition(track);
            for (int i = 0; i < listenerPlayers.Count; i++)
            {
                PlayListControl pl = (PlayListControl)listenerPlayers[i];
                pl.wSetPlaylistPosition(track);
            }
            if (listenerPlayers.Count > 0)
            {
                Thread.Sleep(500);
                StartSynchPlayers();
            }
            
        }

        /// <summary>
        /// w.Close is the only shutdown step in Winamp mode. Otherwise the launched process is
        /// killed, or, if none was launched, any process whose main window matches the player
        /// handle is killed. Per-process exceptions are swallowed so one inaccessible process does
        /// not stop the scan.
        /// </summary>
        public void unloadAudioPlayer()
        {
            
            bool b = false;
            this.w.Close();

            if (w.audioplayer != "winamp")
            {
                   
            try
            {
                if (playerProcess != null)
                {
                    playerProcess.Kill();
                    b = true;
                }

            }
            catch (Exception ex)
            { 
            }

                if (w.handle != IntPtr.Zero)
                {
                   
                    if (!b)
                    {

                        Process[] ps = System.Diagnostics.Process.GetProcesses();
                        for (int i = 0; i < ps.Length; i++)
                        {
                            Process xp = ps[i];
                            try
                            {
                                if (w.handle == xp.MainWindowHandle)
                                {
                                    xp.Kill();
                                }

                            }
                            catch (Exception ex)
                            {
                            }

                        }
                    }
                }

            
            }
        }
        

        /// <summary>
        /// Each listener is stopped, emptied and released from this master before both lists are
        /// cleared.
        /// </summary>
        public void ClearListeners()
        {
                for (int i = 0; i < listenerPlayers.Count; i++)
                {
                    PlayListControl pl = (PlayListControl)listenerPlayers[i];
                    pl.Stop();
                    pl.ClearPlayList();
                    pl.SetMaster("");
                }
                listenerPlayers.Clear();
		listenerPlayersNames.Clear();
        }

        public void SetMaster(string val)
        {
            master = val;
        }

        public string GetMaster()
        {
            return master;
        }

        /// <summary>
        /// Example: listeners "A" and "B" give "Master to: A, B". With no listeners and master "X"
        /// the result is "Synching to: X"; with neither, it is an empty string.
        /// </summary>
        public string GetListenStatus()
        {
            string strtemp="";
            if (listenerPlayersNames.Count > 0)
            {
                strtemp=strtemp+"Master to: ";
                for (int i = 0; i < listenerPlayersNames.Count; i++)
                {
                    string str=(string)listenerPlayersNames[i];
                    strtemp=strtemp+str;
                    int j=i+1;
                    if(j<listenerPlayersNames.Count)
                        strtemp=strtemp+", ";
                }
            }
            else if (master != "")
            {
                strtemp=strtemp+"Synching to: ";
                strtemp = strtemp + master;
            }
            return strtemp;
        }


        /// <summary>
        /// Reuses a running window with the given class name and launches the executable only if
        /// none is found and the file exists. Winamp gets a /class argument so the new window can
        /// be found under that class name.
        /// </summary>
        public void loadPlayer(String filename,GdiForm gf,string classname)
        {
            w.m_windowName = classname;
            
            w.SetHandle(classname);
            if (w.handle == System.IntPtr.Zero && File.Exists(filename))
            {
                playerProcess = new Process();
                bool b = false;
                // The xlobby setting chooses a hidden window over a minimised one.
                if (control.xlobbyobj.hideaudioplayer)
                    b = true;
                if (!b)
                    playerProcess.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
                else
                    playerProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                playerProcess.StartInfo.FileName = filename;
                if(filename.ToUpper().EndsWith ("WINAMP.EXE"))
                    playerProcess.StartInfo.Arguments = "/class=\"" + classname + "\"";
              

                FileInfo fi = new FileInfo(filename);
                playerProcess.StartInfo.WorkingDirectory = fi.Directory.FullName;
                
                playerProcess.Start();


                // Polls every 50 ms for up to 50 tries (about 2.5 seconds) for the window to
                // appear. The last SetHandle call runs whether or not the window was found.
                int i = 0;
                while (w.handle == System.IntPtr.Zero)
                {
                    Thread.Sleep(50);
                    w.SetHandle(classname);
                    i++;
                    if (i == 50)
                    {
                        break;
                    }

                }
                w.SetHandle(classname);
            }
            
        }


        /// <summary>
        /// Only one synchronisation thread runs at a time; StartSynchPlayers replaces it only after
        /// it has finished.
        /// </summary>
        Thread synchThread = null;

        /// <summary>
        /// The thread is a background thread, so it does not keep the process alive at exit. When
        /// there are no listeners, SynchPlayers returns at once.
        /// </summary>
        private void StartSynchPlayers()
        {
            if (synchThread == null)
            {
                synchThread = new Thread(new ThreadStart(SynchPlayers));
                synchThread.IsBackground = true;
                synchThread.Start();
            }
            else
            {

                    if (!synchThread.IsAlive)
                    {
                        synchThread = new Thread(new ThreadStart(SynchPlayers));
                        synchThread.IsBackground = true;
                        synchThread.Start();
                    }
               

            }
        }



        /// <summary>
        /// Repeats while listeners exist: one synchronisation pass, then a 10-second countdown
        /// posted once a second. Each update goes through BeginInvoke because the dialog must be
        /// updated on its own UI thread.
        /// </summary>
        private void SynchPlayers()
        {

            while (listenerPlayers.Count > 0)
            {
                string val=SynchPlayersNow();
                for (int i = 10; i > 0; i--)
                {
                    string strx = val + "\r\nSynching in: " + i + " seconds";
                    myMethodDelegate mmx = new myMethodDelegate(control.setupDialog.SetSynchReport);
                    control.setupDialog.BeginInvoke(mmx, new object[] { strx });
                    Thread.Sleep(1000);
                }
            }
        }

        public delegate void myMethodDelegate(string name);

        /// <summary>
        /// Waits until the master reports at least 50 ms of playback, checking every 50 ms, so
        /// offsets are not measured before the track starts. It gives up if the listeners are
        /// removed.
        /// </summary>
        private string SynchPlayersNow()
        {
           
            string x="";
           

            if (listenerPlayers.Count > 0)
            {
                Win32.HiPerfTimer timer = new Win32.HiPerfTimer();
                timer.Start();


                int time = getPositionInMilliseconds();
                    while (time < 50 && listenerPlayers.Count > 0)
                    {
                        time = getPositionInMilliseconds();
                        Thread.Sleep(50);
                    }

                string strx = "";

                // SynchPlayer takes the listener at index start and advances it, so resetting
                // start here makes the loop below visit each listener once, in order.
                start = 0;
                bool good=true;
                for (int j = 0; j < listenerPlayers.Count; j++)
                {
                    int x1 = SynchPlayer();
                    // good stays true only if every listener ends within 10 ms of the master.
                    if (Math.Abs(x1) > 10)
                        good = false;
                    strx = strx + "Listener:" + j + " Time Offset: " + x1 + " ms\r\n";
                }

                timer.Stop();

                strx = strx + "\r\nWithin 10ms ideal range:" + good;

                x = strx;
                myMethodDelegate mm = new myMethodDelegate(control.setupDialog.SetSynchReport);
                control.setupDialog.BeginInvoke(mm, new object[] { strx });
                Console.WriteLine("Time to synch:" + timer.DurationInMilliseconds);
            }
            return x;

        }
        int start = 0;


        /// <summary>
        /// True when pl is the control of one of the control's own playlists.
        /// </summary>
        private bool PlaylistIsLocal(PlayListControl pl)
        {
            bool local1 = false;
            for (int j = 0; j < control.playlists.Count; j++)
            {
                PlayList xpl = (PlayList)control.playlists[j];
                if (xpl.playListControl == pl)
                {
                    local1 = true;
                    break;
                }
            }
            return local1;
        }

        /// <summary>
        /// Samples master position minus listener position up to 20 times; a positive result means
        /// the master is ahead. It returns the first difference seen four times, or else the last
        /// sample. Example: samples 12, 13, 12, 12, 12 return 12 at the fifth sample.
        /// </summary>
        private int GetDifference(AudioPlayer main, PlayListControl pl1)
        {
            int diff = 0;
            int samples = 20;
            ArrayList seenTwice = new ArrayList();
            ArrayList seenThrice = new ArrayList();
            ArrayList seenOnce = new ArrayList();
            for (int i = 0; i < samples; i++)
            {
                int mainPos = main.getPositionInMilliseconds();
                int listenerPos = pl1.getPositionInMilliseconds();
                int cur = mainPos - listenerPos;
                if (seenOnce.IndexOf(cur) == -1)
                    seenOnce.Add(cur);
                else if (seenTwice.IndexOf(cur) == -1)
                    seenTwice.Add(cur);
                else if (seenThrice.IndexOf(cur) == -1)
                    seenThrice.Add(cur);
                else
                {
                    diff = cur;
                    break;
                }

                // diff still holds the previous sample here, so this logs a jump of more than 10
                // ms between consecutive samples.
                if (diff != 0)
                {
                    int jump = Math.Abs(diff - cur);
                    if (jump > 10)
                        Console.WriteLine("FFFFFFFFFF" + jump);
                }
                diff = cur;
            }
            return diff;
        }

        /// <summary>
        /// Seeks one listener toward the master until the offset drops below max, capped at 10 ms
        /// by the CD setting, or a smaller configured maxdifference. It stops after eight
        /// correction rounds or on an exact match, and returns the last measured offset.
        /// </summary>
        private int SynchPlayer()
        {
            AudioPlayer main = this;
            PlayListControl pl1 = (PlayListControl)listenerPlayers[start];
            start++;

            int tries = 0;
            int max = control.xlobbyobj.maxdifference;

            bool CD = true;

            if (CD)
            {
                max = 10;

                if (control.xlobbyobj.maxdifference < max)
                    max = control.xlobbyobj.maxdifference;
            }

            int diff = GetDifference(main, pl1);

            int specialOffeset = 0;

            bool marker = false;

            while (Math.Abs(diff) >= max)
            {

                int diff1 = GetDifference(main, pl1);
                int offset = main.getPositionInMilliseconds();

                int x = diff1 + specialOffeset;

                // Offsets over 100 ms skip the correction term and seek straight to the master's
                // position.
                if (diff1 > 100) {
                    //mega time difference, need to just jump to position
                    pl1.wSeekTo(offset);
                    specialOffeset = 0;
                }
               
                else if (marker)
                    pl1.wSeekTo(offset + specialOffeset);
                else
                {

                    // The first fine seek, or one after a large jump, adds the measured offset and
                    // any carried correction to the master position.
                    pl1.wSeekTo(offset + x);
                }
                marker = false;
                Thread.Sleep(50);
                diff = GetDifference(main, pl1);


                int prediff = Math.Abs(diff1);
                int curdiff = Math.Abs(diff);

                // In every sign case below, subby equals |diff1 − diff|, the distance the offset
                // moved because of this seek. It stays 0 when the offset's magnitude did not
                // change.
                int subby = 0;
                if (curdiff < prediff)
                {
                    if (diff1 > 0 && diff > 0)
                    {
                        subby = diff1 - diff;
                    }
                    else if (diff1 > 0 && diff < 0)
                    {
                        subby = curdiff + diff1;
                    }
                    else if (diff1 < 0 && diff > 0)
                    {
                        subby = diff + prediff;
                    }
                    else if (diff1 < 0 && diff < 0)
                    {
                        subby = prediff - curdiff;
                    }
                }
                else if (curdiff > prediff)
                {
                    if (diff1 > 0 && diff > 0)
                    {
                        subby = diff - diff1;
                    }
                    else if (diff1 > 0 && diff < 0)
                    {
                        subby = curdiff + diff1;
                    }
                    else if (diff1 < 0 && diff > 0)
                    {
                        subby = diff + prediff;
                    }
                    else if (diff1 < 0 && diff < 0)
                    {
                        subby = curdiff - prediff;
                    }
                }
                bool last = false;

                if (curdiff > prediff)
                    last = true;
      
                if (curdiff == 0)
                      break;
                if (subby == 0)
                    specialOffeset = 0;
                else if (last)
                {
                    // Both branches compute the same correction used by the next seek. Example:
                    // diff1 = 40 and diff = 10 give subby = 30 and val = 1.33, so specialOffeset =
                    // (int)(10 − 13.3) = −3.
                    double val = (double)prediff / (double)subby;
                    if(diff>0)
                        specialOffeset = (int)(diff-(diff*val));
                    else
                        specialOffeset = (int)(diff + (diff * val));
                }
                else
                {
                    double val = (double)prediff / (double)subby;
                    if (diff > 0)
                        specialOffeset = (int)(diff - (diff * val));
                    else
                        specialOffeset = (int)(diff + (diff * val));
                }

                // The next round seeks by the carried correction alone, unless this round was a
                // large jump.
                marker = true;

                if (diff1 > 100)
                    marker = false;

                tries++;
                Console.WriteLine("time:" + diff + " tries:" + tries);

                if (CD)
                {
                    if (tries == 10)
                    {
                        max = max + 10;
                    }

                }
                else
                {
                    if (tries == 20) diff = 50;
                }


                if (tries == 8)
                {
                    break;
                }
            }
            return diff;
        }


        /// <summary>
        /// Starts synchronisation without the 500 ms settle used by play and pause.
        /// </summary>
        public void seekTo(int offset)
        {
            w.SeekTo(offset);
            for (int i = 0; i < listenerPlayers.Count; i++)
            {
                PlayListControl pl = (PlayListControl)listenerPlayers[i];
                pl.wSeekTo(offset);
            }
            StartSynchPlayers();
        }

        /// <summary>
        /// Mirrors the append to every listener so their playlists keep the same track order as the
        /// master.
        /// </summary>
        public void addToPlaylist(string filename)
        {
            w.AppendToPlayList(filename);
            for (int i = 0; i < listenerPlayers.Count; i++)
            {
                PlayListControl pl = (PlayListControl)listenerPlayers[i];
                pl.wAppendToPlayList(filename);
            }
        }

        /// <summary>
        /// Applies only when the player name contains "foo". The activation is run through Invoke
        /// so it happens on the screen's UI thread.
        /// </summary>
        public void FoobarFix()
        {
            if (w.audioplayer.IndexOf("foo") != -1)
            {
                if (foofix)
                {
                    foofix = false;
                    control.currentscreen.Invoke(new MethodInvoker(control.currentscreen.Activate));
                }
            }
        }

        public void play()
        {
            w.Play();
            FoobarFix();
       
            for (int i = 0; i < listenerPlayers.Count; i++)
            {

                PlayListControl pl = (PlayListControl)listenerPlayers[i];
                pl.wPlay();
            }
            if (listenerPlayers.Count > 0)
            {
                Thread.Sleep(500);
                StartSynchPlayers();
            }
        }

        /// <summary>
        /// Status is refreshed right after stopping, so status and position reflect the stop.
        /// </summary>
        public void stop()
        {
            w.Stop();
            checkStatus();
            for (int i = 0; i < listenerPlayers.Count; i++)
            {
                PlayListControl pl = (PlayListControl)listenerPlayers[i];
                pl.wStop();
            }
            StartSynchPlayers();

        }

        public void startVisualization()
        {
            w.StartVisualization();
            // Tracks the visualization as a toggle, then brings the window titled "quatevio" back to
            // the front.
            if(!visualizing)
                visualizing=true;
            else
                visualizing=false;
            
            IntPtr p = Win32Support.FindWindow(null, "quatevio");
            Win32Support.SetForegroundWindow(p);
            Win32Support.SetActiveWindow(p);
            Win32Support.SetFocus(p);
        }

        /// <summary>
        /// Blocks the calling thread for 3 seconds before issuing the music stop command.
        /// </summary>
        private void gox4()
        {
            Thread.Sleep(3000);

            Command cx = new Command("music", "stop");
            cx.Run(control);
        }

        /// <summary>
        /// Returns true when this call mutes, and false when it restores the saved level.
        /// </summary>
        public bool mute()
        {
            if (muteVolume == -1)
            {
                muteVolume = volume;
                SetVolume(0);
                return true;
            }
            else
            {
                SetVolume(muteVolume);
                muteVolume = -1;
                return false;
            }
        }

        


        /// <summary>
        /// False until at least 12 bands are cached; otherwise band 11 above 0 means on.
        /// </summary>
        public bool EqualizerStatus()
        {
             bool val=false;
            if (eqbands.Count > 11)
            {
                int bandval = (int)eqbands[11];
                
                    if (bandval > 0) val = true;
            }
            return val;

        }


        /// <summary>
        /// Chooses the new state from playlist.eqon rather than the cached band, and returns the
        /// resulting cached status without writing it back to playlist.eqon.
        /// </summary>
        public bool Equalizer()
        {
                if (playlist.eqon)
                {
                    SetBand(11, 0);
                }
                else
                {
                    SetBand(11, 1);
                }
                return EqualizerStatus();
        }

        

        /// <summary>
        /// paused is toggled locally, not read from the player, so it can drift if the player is
        /// paused by other means.
        /// </summary>
        public void pause()
        {
            if (paused)
                paused = false;
            else
                paused = true;
            w.Pause();
            for (int i = 0; i < listenerPlayers.Count; i++)
            {
                PlayListControl pl = (PlayListControl)listenerPlayers[i];
                pl.wPause();
            }
            if (listenerPlayers.Count > 0)
            {
                Thread.Sleep(500);
                StartSynchPlayers();
            }
        }

        public void clearPlaylist()
        {
            w.ClearPlayList();
            for (int i = 0; i < listenerPlayers.Count; i++)
            {
                PlayListControl pl = (PlayListControl)listenerPlayers[i];
                pl.wClearPlayList();
            }
        }

        /// <summary>
        /// Affects only the master player; listeners are not updated.
        /// </summary>
        public void RemoveFirst()
        {
            w.RemoveFirst();
        }

        /// <summary>
        /// Status code 1 means playing and 3 means paused; every other code, including unknown
        /// ones, is treated as stopped.
        /// </summary>
        public void checkPlayStatus()
        {
            int status1 = w.Status();
            if (status1 == 1)
                status = "playing";
            else if (status1 == 3)
                status = "paused";
            else
                status = "stopped";
        
        
        }

        public void checkStatus()
        {
            checkPlayStatus();
            getPositionInSeconds();
            
            getTrackLength();
        }

        /// <summary>
        /// Stores the position in positionInSeconds instead of returning it.
        /// </summary>
        public void getPositionInSeconds()
        {
            positionInSeconds=w.GetPositionInSeconds();
        }
        public int getPositionInMilliseconds()
        {
            return w.GetPositionInMilliseconds();
        }
        public void getTrackLength()
        {
            trackLength=w.GetTrackLength();
        }

        /// <summary>
        /// Returns the length directly; playlistTimeLength is not updated here.
        /// </summary>
        public int getTotalPlaylistTime()
        {
            return w.GetPlaylistTimeLength();
        
        }

        public int getPlaylistPosition()
        {
            return w.GetPlaylistPosition();
        }


    }
}
