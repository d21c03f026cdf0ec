/*
 * Shows a QR code for a pairing session and waits in the background for the phone's reply, then
 * hands that reply to the view model to finish pairing. OnInitialized takes the view model from
 * the pairing navigation store and calls InitializePairing. Unless the view model is finalizing,
 * InitializePairing drops any earlier wait, checks pairing with the installer, makes a session,
 * and calls LongPoll only when not yet paired. The polling flag and longPollTask are shared
 * between the UI thread and the poll continuation. When a reply does not finish pairing, or
 * finishing throws, InitializePairing runs again on the dispatcher to issue a fresh session and QR
 * code.
 */
using AlvoNor.Utils;
using AlvoNor.Properties;
using AlvoNor.Stores;
using AlvoNor.ViewModels;
using BrariZo.Services;
using BrariZo.WebServices;
using BrariZo.WebServices.ResponseModels;
using Microsoft.Extensions.DependencyInjection;
using Sentry;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AlvoNor.Views
{
    /// <summary>
    /// Interaction logic for PairingView.xaml
    /// </summary>
    public partial class PairingView : UserControl
    {
        /// <summary>
        /// Set true by LongPoll and false by CancelPoll; the continuation reads it, so after
        /// clearing it a late reply is ignored and a faulted request is not retried.
        /// </summary>
        internal bool polling = false;
        /// <summary>
        /// The request for the current session's nonce, or null when no wait is active.
        /// </summary>
        internal System.Threading.Tasks.Task<PairingResponse?>? longPollTask = null;
        /// <summary>
        /// Replaced each time InitializePairing runs; its Nonce is what LongPoll asks about and its
        /// link is what the QR code encodes.
        /// </summary>
        internal BrariZo.Models.PairingSession? pairingSession = null;
        internal PairingViewModel _viewModel;
        public PairingView()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Cast from whatever the store holds at initialization, so a PairingViewModel must be
            // current before this view is created, or the cast throws InvalidCastException.
            _viewModel = (PairingViewModel)App.AppHost.Services
            .GetRequiredService<IPairingNavigationStore>().CurrentViewModel;
            // InitializePairing is async void and returns at its first await, so the environment
            // buttons can be set before pairing setup completes.
            InitializePairing();
            InitializeEnvironment();
        }

        private void InitializeEnvironment()
        {
            // The stored int maps to EnvironmentType; a value matching none of the four cases
            // leaves every environment button unchecked.
            switch ((Domain.Models.EnvironmentType)Settings.Default.Environment)
            {
                case Domain.Models.EnvironmentType.Dev:
                    devEnv.IsChecked = true;
                    break;
                case Domain.Models.EnvironmentType.Alpha:
                    alphaEnv.IsChecked = true;
                    break;
                case Domain.Models.EnvironmentType.PROD:
                    prodEnv.IsChecked = true; break;
                case Domain.Models.EnvironmentType.QA:
                    qaEnv.IsChecked = true; break;
            }
        }

        /// <summary>
        /// While the view model is finalizing, only a new session and QR code are made, and no wait
        /// is cancelled or started.
        /// </summary>
        private async void InitializePairing()
        {
            if (!_viewModel.FinalizingPairing)
            {
                CancelPoll();
                // Awaited before the session is made; when already paired with the installer, no
                // wait starts but the QR code is still shown.
                var pairedWithInstaller = await _viewModel.CheckIfPairedWithInstaller();
                pairingSession = _viewModel.InitPairing();
                if (!pairedWithInstaller)
                {
                    LongPoll();
                }
            }
            else
            {
                pairingSession = _viewModel.InitPairing();
            }
            // Reached from both branches, so the QR code always encodes the session just made.
            qrCode.Source = QRCodeCreator.CreateQRCode(pairingSession.GenerateLink(), 20);
        }

        private void CancelPoll()
        {
            // The flag is cleared first, so a continuation that is already running sees it false
            // and returns.
            polling = false;
            longPollTask?.Dispose();
            longPollTask = null;
        }
        /// <summary>
        /// Waits for the phone's reply to the current session's nonce, and starts a new wait
        /// whenever one faults while polling.
        /// </summary>
        private void LongPoll()
        {
            // Set before the request starts so its continuation finds polling still on.
            polling = true;
            var serviceUrl = Settings.Default.BackendAddress;
            longPollTask = WebService.GetPairingResponse(serviceUrl, pairingSession.Nonce);
            // The continuation is not bound to the UI thread, so every control change goes through
            // Application.Current.Dispatcher.Invoke.
            longPollTask.ContinueWith(async (prt) =>
            {
                // A faulted request is retried after a 5-second pause, so a failing server is not
                // hammered, and only while polling has not been cancelled.
                if (prt.IsFaulted)
                {
                    await Task.Delay(5000);
                    if (polling)
                    {
                        LongPoll();
                    }
                    return;
                }

                // A reply that arrives after polling was cancelled is dropped without touching the
                // UI.
                if (!polling)
                {
                    return;
                }

                // The task has already completed here, so this await only takes its result.
                var response = await prt;

                Application.Current.Dispatcher.Invoke(() =>
                {
                    ErrorText.Visibility = Visibility.Hidden;
                });

                // Polling stops before finishing, so this session's reply is handled once and no
                // retry starts while FinalizePairing runs.
                CancelPoll();

                try
                {
                    // False means pairing did not complete, and a new session and QR code are
                    // issued on the UI thread.
                    var isFinished = await FinishPairing(response!);
                    if (!isFinished)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            InitializePairing();
                        });
                    }
                }
                catch (Exception ex)
                {
                    // The failure goes to a local file log and to Sentry; the error text is then
                    // shown and pairing restarts with a new session.
                    ILogger logger = new FileLogger();
                    logger.Log(ex);
                    SentrySdk.CaptureException(ex);
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ErrorText.Visibility = Visibility.Visible;
                        InitializePairing();
                    });
                }
            });
        }

        /// <summary>
        /// Front Channel that uses QR Code
        /// </summary>
        private async Task<bool> FinishPairing(PairingResponse data)
        {
            // Its result decides whether LongPoll restarts pairing with a new session.
            return await _viewModel.FinalizePairing(data);
        }

        private void ShowEnvironmentToggleButton(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Any sender that is none of the first three buttons selects the QA environment.
        /// </summary>
        private void EnvChecked(object sender, RoutedEventArgs e)
        {
            // The sender is compared by reference to the named buttons, and each choice is saved
            // at once so it persists across restarts.
            if (sender == devEnv)
            {
                Settings.Default.Environment = (int)Domain.Models.EnvironmentType.Dev;
            }
            else if (sender == alphaEnv)
            {
                Settings.Default.Environment = (int)Domain.Models.EnvironmentType.Alpha;
            }
            else if (sender == prodEnv)
            {
                Settings.Default.Environment = (int)Domain.Models.EnvironmentType.PROD;
            }
            else
            {
                Settings.Default.Environment = (int)Domain.Models.EnvironmentType.QA;
            }
            Settings.Default.Save();
        }
    }
}
