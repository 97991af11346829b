/*
 * Controls an external audio player by finding its window and sending it Win32 messages through
 * user32. SetHandle has to run first, because every command except Minimize targets the handle it
 * stores. Commands go out as WM_COMMAND with a button id in wParam. Queries go out as WM_USER with
 * an argument in wParam and a command id in lParam, and the player's answer comes back as the
 * SendMessageA return value. audioplayer only changes how AppendToPlayList encodes file names,
 * while Minimize finds its own window through m_windowName.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace rentevex
{
    public class Winamp
    {
        #region Constants
        private const int WM_COPYDATA=74;
        private const int WM_CLOSE=40001;
        private const int WM_COMMAND=0x0111;
        private const int WM_USER=0x0400;
        private const int WA_PLAY=40045;
        private const int WA_STOP=40047;
        private const int WA_PAUSE=40046;
        private const int WA_PREVTRACK=40044;
        private const int WA_NEXTTRACK=40048;
        private const int WA_GETSTATUS=104;
        private const int WA_PLAYLISTLEN=124;
        private const int WA_SETVOLUME=122;
        private const int WA_SETPLAYLISTPOS=121;
        private const int WA_WRITEPLAYLIST=120;
        private const int WA_VOLUMEUP=40058;
        private const int WA_VOLUMEDOWN=40059;
        private const int WA_VISUALIZATION=40192;
        private const int WA_CLEARPLAYLIST=101;
        private const int WA_NOTHING=0;
        private const int WA_RESTART=135;
        private const int WA_REFRESHPLCACHE=247;
        private const int WA_GETSHUFFLESTATUS=250;
        private const int WA_GETREPEATSTATUS=251;
        private const int WA_SETSHUFFLESTATUS=252;
        private const int WA_SETREPEATSTATUS=253;

        /// <summary>
        /// Values that Status() can return.
        /// </summary>
        public const int STOPPED=0;
        public const int PLAYING=1;
        public const int PAUSED=3;

        private const int IPC_GETEQDATA=127;
        private const int IPC_SETEQDATA=128;

        private const int IPC_PE_GETINDEXINFORESULT = 103;
        private const int IPC_PE_DELETEINDEX = 104;
        private const int IPC_PE_SWAPINDEX = 105;
        /// <summary>
        /// Zero until SetHandle runs, and still zero if FindWindow found no matching window.
        /// </summary>
        public nint handle;
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern nint FindWindow([MarshalAs(UnmanagedType.LPTStr)] string lpClassName, [MarshalAs(UnmanagedType.LPTStr)] string lpWindowName);

        /// <summary>
        /// The two overloads differ only in how lpData is marshalled: ANSI through COPYDATASTRUCT
        /// and UTF-16 through COPYDATASTRUCTUNI.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int SendMessage(nint hwnd, int wMsg, int wParam, [In] ref COPYDATASTRUCT lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int SendMessage(nint hwnd, int wMsg, int wParam, [In] ref COPYDATASTRUCTUNI lParam);

        /// <summary>
        /// SendMessageA waits until the target window has handled the message and returns its
        /// result. PostMessageA only queues the message and returns nonzero when the queueing
        /// succeeds.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int SendMessageA (nint hwnd,int wMsg,int wParam,int lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int PostMessageA (nint hwnd,int wMsg,int wParam,int lParam);

		private const int IPC_PE_DELETEINDEXFOO = 110;
		#endregion
        #region Structs

        // This struct is used by SendMessage to send data
        // to the application a copydata message
        private struct COPYDATASTRUCT
        {
            public nint dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }

        // This struct is used by SendMessage to send data
        // to the application a copydata message FOR UNICODE STRING
        private struct COPYDATASTRUCTUNI
        {
            public nint dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpData;
        }
        #endregion
        /// <summary>
        /// Used only by Minimize, where it is passed as the window class name.
        /// </summary>
        public string m_windowName = "";
        /// <summary>
        /// Only the exact value "foobar" selects the Unicode path in AppendToPlayList; any other
        /// value uses the ANSI one.
        /// </summary>
        public string audioplayer = "winamp";

        public Winamp(string player)
        {
            audioplayer = player;	// "winamp" or "foobar"
        }

        /// <summary>
        /// Passing null as the window title lets FindWindow match any window of that class.
        /// </summary>
        public void SetHandle(string classname)	//sets handle to the given classname
        {
            nint aHandle = FindWindow(classname, null);//winamp
            handle = aHandle;
        }

        /// <summary>
        /// Looks the window up again from m_windowName rather than using handle, then calls
        /// ShowWindow with command 2.
        /// </summary>
        public void Minimize() // minimizes the default/selected audioplayer
        {
            nint hwnd = FindWindow(m_windowName, null);
            ShowWindow(hwnd, (short)2);
        }

        /// <summary>
        /// Integer division truncates, so 61999 ms gives 61.
        /// </summary>
        public int GetPositionInSeconds()	//returns position currently playing in seconds
        {
            int iPos = GetPositionInMilliseconds();
            iPos = iPos / 1000;
			return iPos;
        }

        public int GetEqBand(int band)    //returns the choosen equalizerband
        {
            int res = SendMessageA(handle, WM_USER, band, IPC_GETEQDATA);
            return res;
        }

        /// <summary>
        /// The band number goes only in the first message and the second carries just the value, so
        /// the two sends have to stay in this order.
        /// </summary>
        public void SetEqBand(int band, int val)  //sets the choosen equalizer to value
        {
            int res = SendMessageA(handle, WM_USER, band, IPC_GETEQDATA);
            SendMessageA(handle, WM_USER, val, IPC_SETEQDATA);
        }

        public void SeekTo(int offset)	//jumps to a specific position in the file
        {
            SendMessageA(handle, WM_USER, offset, 106);
        }

        public int GetPositionInMilliseconds()	//returns position currently playing in milliseconds
        {
			// GetTrackLength sends the same message with wParam 1 instead of 0.
			int iPos = SendMessageA(handle, WM_USER, 0, IPC_PE_SWAPINDEX);//WA_GETPOSITION
			return iPos;
        }

        public int GetTrackLength()	//returns the length of the current track
        {
			int iPos = SendMessageA(handle, WM_USER, 1, IPC_PE_SWAPINDEX);//WA_GETLENGTH
			return iPos;
        }

        public void SetPlaylistPosition(int intPos) //plays the position in the current playlist
        {
            SendMessageA(handle, WM_USER, intPos, WA_SETPLAYLISTPOS);
        }

        public void ClearPlayList()    //clears the current playlist
        {
            SendMessageA(handle, WM_USER, 0, WA_CLEARPLAYLIST);
        }

        public int GetPlaylistTimeLength() //returns the length of the playlist
        {
            int res = SendMessageA(handle, WM_USER, 0, 166);
            return res;
        }

        public void RemoveFirst() //Remove playlist position 0
        {
            // Sends IPC_PE_DELETEINDEXFOO (110) with wParam 0.
            SendMessageA(handle, WM_USER, 0, IPC_PE_DELETEINDEXFOO);
        }

        public int GetPlaylistPosition() //gets the position in the current playlist
        {
            //IPC_GETLISTPOS (125)
            int res = SendMessageA(handle, WM_USER, 0, 125);
            return res;
        }

        public void SetVolume(int intPos)
        {
            SendMessageA(handle, WM_USER, intPos, WA_SETVOLUME);
        }

        public int Status()
        {
            int res = SendMessageA(handle, WM_USER, 0, WA_GETSTATUS);
            return res;
        }

        /// <summary>
        /// Posted, so it returns without waiting for the player; the result is PostMessageA's
        /// nonzero-on-success value.
        /// </summary>
        public int Close()
        {
            int res = PostMessageA(handle, WM_COMMAND, WM_CLOSE, 0);
            return res;
        }
        /// <summary>
        /// Stop is sent and waits for the player to handle it, whereas Play and Pause are posted
        /// and return at once.
        /// </summary>
        public void Stop()
        {
            SendMessageA(handle, WM_COMMAND, WA_STOP, 0);
        }
        public void Play()
        {
            PostMessageA(handle, WM_COMMAND, WA_PLAY, 0);
        }
        public void Pause()
        {
            PostMessageA(handle, WM_COMMAND, WA_PAUSE, 0);
        }
        /// <summary>
        /// Sends one volume-up command per unit of percent, so zero or a negative value sends
        /// nothing.
        /// </summary>
        public void IncreaseVolumePercent(int percent)
        {
            for (int i = 0; i < percent; i++)
            {
                SendMessageA(handle, WM_COMMAND, WA_VOLUMEUP, 0);
            }
        }

        public void DecreaseVolumePercent(int percent)
        {
            for (int i = 0; i < percent; i++)
            {
                SendMessageA(handle, WM_COMMAND, WA_VOLUMEDOWN, 0);
            }
        }

        public void StartVisualization()
        {
            SendMessageA(handle, WM_COMMAND, WA_VISUALIZATION, 0);
        }

        /// <summary>
        /// Sends a WM_COPYDATA message with dwData 100 and a byte count that includes the
        /// terminating null. For "foobar" the name goes as UTF-16 with cbData set to (Length + 1) *
        /// 3, so a 5-character name gives 18. Otherwise it goes as ANSI with Length + 1, which
        /// gives 6.
        /// </summary>
        public void AppendToPlayList(string filename)
        { //winamp & foobar: 100
            if (audioplayer == "foobar") {
                COPYDATASTRUCTUNI cds;
                cds.dwData = (IntPtr)100;
                cds.lpData = filename;
                cds.cbData = (filename.Length + 1) * 3;

                SendMessage(handle, WM_COPYDATA, 0, ref cds);
            } else {
                COPYDATASTRUCT cds;
                cds.dwData = (IntPtr)100;
                cds.lpData = filename;
                cds.cbData = filename.Length + 1;

                SendMessage(handle, WM_COPYDATA, 0, ref cds);
            }
        }

        [DllImport("User32.dll")]
        public static extern int ShowWindow(nint hWnd, short cmdShow);

        [DllImport("User32.Dll")]
        public static extern void GetWindowText(nint hWnd, System.Text.StringBuilder s, int nMaxCount);

        public string GetWindowText()
        {
            // The buffer capacity comes from WM_USER, which is 1024 characters.
            System.Text.StringBuilder s = new System.Text.StringBuilder (WM_USER);
            System.Text.StringBuilder title = new System.Text.StringBuilder(256);
            GetWindowText(handle, s, s.Capacity);
            string lw = s.ToString();
            // Titles containing "- Winamp" lose their first three characters and everything from
            // that suffix onward: "1. Artist - Title - Winamp" becomes "Artist - Title ". Any
            // other title is returned as it is.
            if (lw.IndexOf("- Winamp") != -1)
            {
                lw = lw.Remove(0, 3);
                int num2 = lw.IndexOf("- Winamp");
                lw = lw.Substring(0, num2);
            }
            return lw;
        }
    }
}
