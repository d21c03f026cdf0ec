/*
 * Raises Inactivity once after ActivityTimeThreshold seconds with no keyboard or mouse-move input,
 * then raises InactivityTimeout every second until the watcher is reset or stopped. A global
 * PreProcessInput hook feeds OnActivity, which restarts the countdown on input while watching.
 * IsWatching gates that hook, and OnInactivity clears it, so input after inactivity does not
 * cancel the one-second ticks; a caller must call ResetTimer or StopTimer to end them.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace AlvoNor.Services
{
    class ActivityWatcher : IDisposable
    {
        public event Action Inactivity;
        public event Action InactivityTimeout;

        private readonly DispatcherTimer _activityTimer;
        /// <summary>
        /// Repeats every second once started, so InactivityTimeout fires again and again rather
        /// than once.
        /// </summary>
        private readonly DispatcherTimer _lockTimer;

        public bool IsWatching { get; set; }

        /// <summary>
        /// Last seen mouse position, used to ignore mouse events that carry no movement.
        /// </summary>
        private Point _inactiveMousePosition = new Point(0, 0);



        public ActivityWatcher()
        {
            _activityTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(Properties.Settings.Default.ActivityTimeThreshold)
            };
            _lockTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1)
            };
            _activityTimer.Tick += OnInactivity;
            _lockTimer.Tick += OnInactivityTimeout;

            // Attaches the hook through the application dispatcher, so it is added on the UI
            // thread whichever thread constructs the watcher.
            Application.Current.Dispatcher.Invoke(() =>
            {
                InputManager.Current.PreProcessInput += OnActivity;
            });
        }
        public void StopTimer()
        {
            _lockTimer.Stop();
            _activityTimer.Stop();
            IsWatching = false;
        }

        /// <summary>
        /// Stopping before starting restarts the full interval. With a 300-second threshold, input
        /// at 250 s pushes Inactivity out to 550 s.
        /// </summary>
        public void ResetTimer()
        {
            IsWatching = true;
            _lockTimer.Stop();
            _activityTimer.Stop();
            _activityTimer.Start();
        }

        public void StartWatching()
        {
            // Returns early when already watching, so a running countdown is not restarted.
            if (IsWatching == true)
                return;

            _activityTimer.Start();
            IsWatching = true;
        }

        /// <summary>
        /// Stops both timers and detaches their handlers and the PreProcessInput hook, on the UI
        /// dispatcher as it was attached.
        /// </summary>
        public void Dispose()
        {
            StopTimer();
            _activityTimer.Tick -= OnInactivity;
            _lockTimer.Tick -= OnInactivityTimeout;
            Application.Current.Dispatcher.Invoke(() =>
            {
                InputManager.Current.PreProcessInput -= OnActivity;
            });
        }

        private void OnInactivity(object sender, EventArgs e)
        {
            _lockTimer.Start();
            _activityTimer.Stop();
            IsWatching = false;
            Inactivity.Invoke();
        }

        private void OnInactivityTimeout(object sender, EventArgs e)
        {
            InactivityTimeout.Invoke();
        }

        private void OnActivity(object sender, PreProcessInputEventArgs e)
        {
            if (IsWatching == false)
                return;

            var input = e.StagingItem.Input;

            if (input is MouseEventArgs)
            {
                // The position is read relative to App.CurrentWindow, so clicks or wheel events
                // without movement give the same position and are ignored.
                var newMousePosition = Mouse.GetPosition(App.CurrentWindow);

                if (_inactiveMousePosition == newMousePosition)
                    return;

                _inactiveMousePosition = newMousePosition;
                ResetTimer();
            }
            else if (input is KeyEventArgs)
            {
                ResetTimer();
            }
        }
    }
}
