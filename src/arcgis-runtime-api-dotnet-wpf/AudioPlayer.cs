/*
 * Plays an audio source through a WPF MediaPlayer and reports its playback position without
 * querying the player on every read. InitializeAsync opens the source and finishes once a positive
 * duration is known or opening fails. While playing, CurrentPosition is estimated as the last
 * position read from the player plus a stopwatch's elapsed time. A one-second timer re-reads the
 * real position to keep that estimate from drifting. Play, Pause and the final stop/close run on
 * the player's dispatcher, and every public entry point does nothing once the player is disposed.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Threading;

namespace Esri.ArcGISRuntime.Ogc
{
internal sealed class AudioPlayer : BaseAudioPlayer
{
#region Nested Types

    private enum PlaybackState
    {
        Default,
        Playing,
        Paused
    }

#endregion Nested Types

#region Fields

    private readonly MediaPlayer _mediaPlayer;
    private readonly DispatcherTimer _timer;

    private readonly Stopwatch _timerSinceLastUpdate = new Stopwatch();
    private PlaybackState _playbackState;
    private double _lastReportedCurrentTime;
    /// <summary>
    /// Stays -1 until initialization has read a positive natural duration.
    /// </summary>
    private double _totalDuration = -1;
    private bool _isDisposed;

#endregion Fields

#region Constructors

    internal AudioPlayer(string source) : base(source)
    {
        _mediaPlayer = new MediaPlayer();
        _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
    }

#endregion Constructors

#region Methods

    internal new static void Register()
    {
        // The base class receives a factory that builds one AudioPlayer per source string.
        RegisterPlayerFactory(s => new AudioPlayer(s));
    }

    private void SetLastReportedCurrentTime()
    {
        if (_isDisposed)
        {
            return;
        }

        // The stopwatch is restarted together with the new reading, so CurrentPosition counts
        // elapsed time only from this reading.
        _timerSinceLastUpdate.Restart();
        _lastReportedCurrentTime = _mediaPlayer.Position.TotalSeconds;
    }

    private void OnTimerTick(object sender, EventArgs e)
    {
        SetLastReportedCurrentTime();
    }

    protected override Task InitializeAsync()
    {
        TaskCompletionSource<object> tcs = new TaskCompletionSource<object>();
        EventHandler<ExceptionEventArgs> onMediaFailed = null;
        EventHandler onMediaReady = null;

        // Both MediaOpened and BufferingStarted route here, because either event may be the first
        // one raised with a known duration.
        onMediaReady = (s, e) =>
        {
            if (s is MediaPlayer mediaPlayer)
            {
                // Buffering can start before the duration is known: keep waiting for it then
                if (mediaPlayer.NaturalDuration.HasTimeSpan && mediaPlayer.NaturalDuration.TimeSpan.TotalSeconds > 0)
                {
                    // The handlers are detached once the duration is found, so later buffering
                    // events do not complete the task again or add OnTimerTick a second time.
                    mediaPlayer.MediaFailed -= onMediaFailed;
                    mediaPlayer.MediaOpened -= onMediaReady;
                    mediaPlayer.BufferingStarted -= onMediaReady;

                    // Ticks are hooked here but only begin arriving when Play starts the timer.
                    _timer.Tick += OnTimerTick;

                    _totalDuration = mediaPlayer.NaturalDuration.TimeSpan.TotalSeconds;
                    tcs.TrySetResult(null);
                }
            }
        };

        onMediaFailed = (s, e) =>
        {
            if (s is MediaPlayer mediaPlayer)
            {
                mediaPlayer.MediaFailed -= onMediaFailed;
                mediaPlayer.MediaOpened -= onMediaReady;
                mediaPlayer.BufferingStarted -= onMediaReady;
            }

            // Failure disposes through the base class, and the task then completes normally with
            // the exception object as its result rather than faulting.
            base.Dispose();

            tcs.TrySetResult(e.ErrorException);
        };

        _mediaPlayer.MediaFailed += onMediaFailed;
        _mediaPlayer.MediaOpened += onMediaReady;
        _mediaPlayer.BufferingStarted += onMediaReady;

        _mediaPlayer.Open(new Uri(Source));

        return tcs.Task;
    }

    protected override void Dispose(bool disposing)
    {
        if (_isDisposed)
        {
            return;
        }

        _isDisposed = true;

        _timer.Tick -= OnTimerTick;
        _timer.Stop();
        _timerSinceLastUpdate.Stop();

        // Stopping and closing run on the player's dispatcher, and this step is skipped once that
        // dispatcher has begun shutting down.
        if (!_mediaPlayer.Dispatcher.HasShutdownStarted)
        {
            _mediaPlayer.Dispatcher.Invoke(() =>
            {
                _mediaPlayer.Stop();
                _mediaPlayer.Close();
            });
        }
    }

    internal override void Play()
    {
        if (_isDisposed)
        {
            return;
        }

        // The state check and update run inside the dispatcher call, so every read and write of
        // _playbackState happens on that thread.
        _mediaPlayer.Dispatcher.Invoke(() =>
        {
            if (_playbackState == PlaybackState.Playing)
            {
                return;
            }

            _playbackState = PlaybackState.Playing;

            _mediaPlayer.Play();
            SetLastReportedCurrentTime();

            _timer.Start();
        });
    }

    internal override void Pause()
    {
        if (_isDisposed)
        {
            return;
        }

        _mediaPlayer.Dispatcher.Invoke(() =>
        {
            if (_playbackState == PlaybackState.Paused)
            {
                return;
            }

            _playbackState = PlaybackState.Paused;

            _mediaPlayer.Pause();
            // Restarting the stopwatch and then stopping it leaves Elapsed near zero, so a paused
            // player reports the position it was paused at.
            SetLastReportedCurrentTime();

            _timer.Stop();
            _timerSinceLastUpdate.Stop();
        });
    }

    internal override double CurrentPosition
    {
        get
        {
            if (_isDisposed)
            {
                // A disposed player reports its total duration, which is -1 if initialization
                // never finished.
                return TotalDuration;
            }

            // For example, a last reading of 10.0 s plus 0.4 s elapsed gives 10.4 s, and a timer
            // tick soon replaces this with the real position.
            return _lastReportedCurrentTime + _timerSinceLastUpdate.Elapsed.TotalSeconds;
        }
    }

    internal override double TotalDuration
    {
        get
        {
            return _totalDuration;
        }
    }

#endregion Methods
}
}
