// Stand-in for Windows Media Player (its interop assemblies WMPLib and AxWMPLib), which
// cannot run here: it keeps the playlist and the play state that the player's code drives,
// raises the control's events, and paints the current media's name instead of a video.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace WMPLib
{
    public enum WMPPlayState
    {
        wmppsUndefined = 0, wmppsStopped = 1, wmppsPaused = 2, wmppsPlaying = 3, wmppsScanForward = 4,
        wmppsScanReverse = 5, wmppsBuffering = 6, wmppsWaiting = 7, wmppsMediaEnded = 8,
        wmppsTransitioning = 9, wmppsReady = 10, wmppsReconnecting = 11, wmppsLast = 12
    }

    public interface IWMPMedia
    {
        string name { get; }
    }

    public interface IWMPPlaylist
    {
        int count { get; }
        IWMPMedia this[int lIndex] { get; }
        void clear();
        void appendItem(IWMPMedia pIWMPMedia);
    }

    public interface IWMPSettings
    {
        bool autoStart { get; set; }
        void setMode(string bstrMode, bool varfMode);
    }

    public interface IWMPControls
    {
        void play();
    }
}

namespace AxWMPLib
{
    using WMPLib;

    public class _WMPOCXEvents_PlayStateChangeEvent
    {
        public int newState;
        public _WMPOCXEvents_PlayStateChangeEvent(int newState) { this.newState = newState; }
    }

    public class _WMPOCXEvents_KeyDownEvent
    {
        public short nKeyCode;
        public short nShiftState;
        public _WMPOCXEvents_KeyDownEvent(short nKeyCode, short nShiftState) { this.nKeyCode = nKeyCode; this.nShiftState = nShiftState; }
    }

    public class _WMPOCXEvents_KeyPressEvent
    {
        public short nKeyAscii;
        public _WMPOCXEvents_KeyPressEvent(short nKeyAscii) { this.nKeyAscii = nKeyAscii; }
    }

    public delegate void _WMPOCXEvents_PlayStateChangeEventHandler(object sender, _WMPOCXEvents_PlayStateChangeEvent e);
    public delegate void _WMPOCXEvents_KeyDownEventHandler(object sender, _WMPOCXEvents_KeyDownEvent e);
    public delegate void _WMPOCXEvents_KeyPressEventHandler(object sender, _WMPOCXEvents_KeyPressEvent e);

    public class AxWindowsMediaPlayer : Control, ISupportInitialize, IWMPPlaylist, IWMPSettings, IWMPControls
    {
        class Media : IWMPMedia
        {
            public string name { get; set; }
        }

        readonly List<IWMPMedia> items = new List<IWMPMedia>();

        public event _WMPOCXEvents_PlayStateChangeEventHandler PlayStateChange;
        public event _WMPOCXEvents_KeyDownEventHandler KeyDownEvent;
        public event _WMPOCXEvents_KeyPressEventHandler KeyPressEvent;

        public AxHost.State OcxState { get; set; }
        public WMPPlayState playState { get; private set; }
        public IWMPMedia currentMedia { get; private set; }
        public IWMPPlaylist currentPlaylist { get { return this; } }
        public IWMPSettings settings { get { return this; } }
        public IWMPControls Ctlcontrols { get { return this; } }
        public bool autoStart { get; set; }

        public void BeginInit() { }
        public void EndInit() { }

        public IWMPMedia newMedia(string bstrURL)
        {
            return new Media { name = Path.GetFileNameWithoutExtension(bstrURL) };
        }

        public int count { get { lock (items) return items.Count; } }
        public IWMPMedia this[int lIndex] { get { lock (items) return items[lIndex]; } }
        public void appendItem(IWMPMedia pIWMPMedia) { lock (items) items.Add(pIWMPMedia); }

        public void clear()
        {
            lock (items) items.Clear();
            currentMedia = null;
            SetState(WMPPlayState.wmppsReady);
        }

        /// <summary>
        /// setMode ignores both arguments in this stub, so a mode such as loop or shuffle has no
        /// effect, unlike Windows Media Player, which applies the named mode.
        /// </summary>
        public void setMode(string bstrMode, bool varfMode) { }

        /// <summary>
        /// In this stub, play always starts the first playlist item and never advances to the next
        /// item or reaches wmppsMediaEnded. With an empty playlist it changes nothing and raises no
        /// event. Windows Media Player plays its current item and moves through the playlist as
        /// each item ends.
        /// </summary>
        public void play()
        {
            lock (items) currentMedia = items.Count > 0 ? items[0] : null;
            if (currentMedia != null)
                SetState(WMPPlayState.wmppsPlaying);
        }

        void SetState(WMPPlayState state)
        {
            playState = state;
            Invalidate();
            if (PlayStateChange != null)
                PlayStateChange(this, new _WMPOCXEvents_PlayStateChangeEvent((int)state));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (KeyDownEvent != null)
                KeyDownEvent(this, new _WMPOCXEvents_KeyDownEvent((short)e.KeyValue, (short)((int)e.Modifiers >> 16)));
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (KeyPressEvent != null)
                KeyPressEvent(this, new _WMPOCXEvents_KeyPressEvent((short)e.KeyChar));
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.Clear(Color.Black);
            string text = currentMedia == null ? playState.ToString() : "Playing " + currentMedia.name;
            TextRenderer.DrawText(e.Graphics, text, Font, ClientRectangle, Color.White,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }
}
