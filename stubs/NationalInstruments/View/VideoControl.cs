// Stand-in for the editor's video player element. It plays nothing: it keeps its source, overlay,
// state and a position that advances with the host's clock while playing, and prints each call.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SilverlightStandIn;

namespace NationalInstruments.X3.PluginInterfaces.View
{
    public class MediaElementStateEventArgs : EventArgs
    {
        public MediaElementState MediaElementState { get; internal set; }
    }

    public class VideoControl : UserControl
    {
        private TimeSpan position;
        private TimeSpan playStartedAt;

        public Stream Source { get; private set; }
        public byte[] Overlay { get; private set; }
        public MediaElementState State { get; private set; } = MediaElementState.Closed;

        public event EventHandler<MediaElementStateEventArgs> PlayerStateChanged;

        private void Print(string call) { Report.Output("VideoControl" + (string.IsNullOrEmpty(Name) ? "" : " #" + Name) + ": " + call); }

        /// <summary>The playing position: it moves on with the clock while playing.</summary>
        public TimeSpan Position
        {
            get { return State == MediaElementState.Playing ? position + (Clock.Now - playStartedAt) : position; }
            set
            {
                position = value;
                playStartedAt = Clock.Now;
                Print("Position = " + value.TotalSeconds.ToString(System.Globalization.CultureInfo.InvariantCulture) + " s");
            }
        }

        public void SetVideoSource(Stream stream)
        {
            Source = stream;
            position = TimeSpan.Zero;
            Print(stream == null ? "SetVideoSource(none)" : "SetVideoSource(" + stream.Length + " bytes)");
            ChangeState(stream == null ? MediaElementState.Closed : MediaElementState.Stopped);
        }

        public void SetImageOverlay(byte[] image)
        {
            Overlay = image;
            Print("SetImageOverlay(" + (image?.Length ?? 0) + " bytes)");
        }

        public void ClearOverlayImageAndVideoSource()
        {
            Source = null;
            Overlay = null;
            position = TimeSpan.Zero;
            Print("ClearOverlayImageAndVideoSource()");
            ChangeState(MediaElementState.Closed);
        }

        public void Play()
        {
            if (Source == null)
                return;
            playStartedAt = Clock.Now;
            Print("Play() at " + position.TotalSeconds.ToString(System.Globalization.CultureInfo.InvariantCulture) + " s");
            ChangeState(MediaElementState.Playing);
        }

        public void Pause()
        {
            position = Position;
            Print("Pause() at " + position.TotalSeconds.ToString(System.Globalization.CultureInfo.InvariantCulture) + " s");
            if (State == MediaElementState.Playing)
                ChangeState(MediaElementState.Paused);
        }

        public void Stop()
        {
            position = TimeSpan.Zero;
            Print("Stop()");
            if (Source != null)
                ChangeState(MediaElementState.Stopped);
        }

        /// <summary>The player reports its new state at once, from within the call that changed it.</summary>
        private void ChangeState(MediaElementState state)
        {
            if (State == state)
                return;
            State = state;
            PlayerStateChanged?.Invoke(this, new MediaElementStateEventArgs { MediaElementState = state });
        }
    }
}
