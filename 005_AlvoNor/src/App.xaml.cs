/*
 * OnStartup runs in a fixed order: error reporting and culture from saved settings, then the tray
 * icon, then the host, plugin authorization and the Bluetooth GATT server, and only then the first
 * window. The tray icon has to exist before the host is built, since ConfigureServices registers
 * that same instance. AppHost is shared static state through which the rest of the code resolves
 * services. CurrentWindow and ClosingFromCode let window code tell a close done by ShowWindow from
 * a close done by the user. Window swaps go through the dispatcher, so LoggedIn and Logout may be
 * raised from another thread.
 */
using AlvoNor.Bluetooth;
using System.ComponentModel;
using System.Globalization;
using System.Net.Http.Headers;
using System.Windows;
using AlvoNor.Commands;
using AlvoNor.Commands.FolderCommands;
using AlvoNor.Commands.ItemCommands;
using AlvoNor.Interfaces;
using AlvoNor.Interfaces.Items;
using AlvoNor.Properties;
using AlvoNor.Providers;
using AlvoNor.Services;
using AlvoNor.Stores;
using AlvoNor.ViewModels;
using AlvoNor.ViewModels.AppStateViewModels;
using AlvoNor.ViewModels.ModalViewModels;
using BrariZo.Factories;
using BrariZo.Providers;
using BrariZo.Services;
using Hardcodet.Wpf.TaskbarNotification;
using L8P8Data;
using L8P8Data.Repositories;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace AlvoNor;

/// <summary>
/// Starts MySafe: builds the host with every service, shows SetupWindow while unpaired and
/// MainWindow once paired, and swaps them on login and logout.
/// </summary>
public partial class App : Application
{
    /// <summary>
    /// Registered as a singleton in ConfigureServices and disposed in OnExit.
    /// </summary>
    private static TaskbarIcon? _taskbarIcon;
    /// <summary>
    /// Handle returned by SentrySdk.Init, kept only so OnExit can dispose it; it stays null when no
    /// DSN is set.
    /// </summary>
    private static IDisposable? _sentry;

    /// <summary>
    /// Null until OnStartup builds the host. Members that use it with ! depend on startup having
    /// reached that point, while CheckAndCloseApp and ChangeLanguage allow null.
    /// </summary>
    public static IHost? AppHost { get; private set; }

    /// <summary>Set while a window is closed by the app itself rather than by the user.</summary>
    public static bool ClosingFromCode { get; set; }

    /// <summary>The window on screen (SetupWindow or MainWindow).</summary>
    public static Window? CurrentWindow { get; set; }

    /// <summary>
    /// Resolves the singleton on every read; it fails if read before the host exists.
    /// </summary>
    private static AppViewModel AppViewModel => AppHost!.Services.GetRequiredService<AppViewModel>();

    /// <summary>
    /// async void: WPF does not wait for it, so the message loop runs while the host starts and the
    /// later steps complete.
    /// </summary>
    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // An empty DSN setting leaves error reporting off.
        if (!string.IsNullOrEmpty(Settings.Default.SentryDsn))
        {
            _sentry = SentrySdk.Init(options => options.Dsn = Settings.Default.SentryDsn);
        }
        // Set before any window or service is created, so text built later picks up this culture.
        if (!string.IsNullOrEmpty(Settings.Default.Language))
        {
            SetCulture(Settings.Default.Language);
        }

        // Left click runs ShowCommand. The icon comes from the running executable and stays null
        // when the process path is unknown.
        _taskbarIcon = new TaskbarIcon
        {
            Icon = Environment.ProcessPath == null ? null : System.Drawing.Icon.ExtractAssociatedIcon(Environment.ProcessPath),
            ToolTipText = "MySafe",
            LeftClickCommand = new ShowCommand(),
        };

        // e.Args go to the default builder, which adds them to the host's configuration as
        // command-line arguments.
        AppHost = Host.CreateDefaultBuilder(e.Args)
            .ConfigureServices(ConfigureServices)
            .Build();
        // Services are resolved only after this, and StartAsync also starts any hosted services
        // registered with the host.
        await AppHost.StartAsync();

        var appViewModel = AppViewModel;
        // Subscribed before Initialize and the first window, so a login raised from here on
        // switches to MainWindow.
        appViewModel.LoggedIn += OnLoggedIn;
        try
        {
            // A failed authorization is only logged; startup goes on and a window still appears.
            await AppHost.Services.GetRequiredService<ICloudStoragePluginProvider>().AuthorizePlugin();
        }
        catch (Exception ex)
        {
            AppHost.Services.GetRequiredService<BrariZo.Services.ILogger>().Log(ex);
        }
        // The phone can also be reached over Bluetooth: requests queued by IPCServerProtocol are
        // advertised once the GATT service is up.
        if ((await GattServer.CheckSupportAsync()).Success && await GattServer.InitializeAsync())
        {
            // Reached only when support is reported and initialization succeeds; otherwise the app
            // runs without the GATT server.
            await GattServer.InitialDequeue();
        }
        appViewModel.Initialize();
        // Paired is read only after Initialize.
        ShowWindow(appViewModel.Paired ? new MainWindow() : new SetupWindow());
    }

    /// <summary>
    /// Almost everything is a singleton, so views, commands and services share one instance each
    /// for the app's lifetime. Navigation types and every view model except AppViewModel are
    /// transient and built anew on each resolve.
    /// </summary>
    private static void ConfigureServices(IServiceCollection services)
    {
        // The backend client is shared: PairingService sets the auth header on it after pairing,
        // and a paired install gets the stored token back here.
        services.AddSingleton(sp =>
        {
            // The factory runs on first resolve, so the credential lookup below happens then and
            // not at registration.
            var client = new HttpClient();
            // BaseAddress stays unset when the setting is empty.
            if (!string.IsNullOrEmpty(Settings.Default.BackendAddress))
            {
                client.BaseAddress = new Uri(Settings.Default.BackendAddress);
            }
            var token = sp.GetRequiredService<ICredentialService>().GetCredential("PELDAZO/authToken");
            if (!string.IsNullOrEmpty(token))
            {
                // The single-argument constructor makes the stored token the header's scheme with
                // no parameter, so the header carries the token alone.
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(token);
            }
            return client;
        });
        // Runs during Build in OnStartup, after the icon has been created, so the ! holds.
        services.AddSingleton(_taskbarIcon!);

        // Import queue
        services.AddDbContext<L8P8DataContext>(ServiceLifetime.Singleton);
        services.AddSingleton<IQueuedFileRepository, QueuedFileRepository>();
        services.AddSingleton<IQueuedFolderRepository, QueuedFolderRepository>();

        // Core services
        services.AddSingleton<BrariZo.Services.ILogger, FileLogger>();
        services.AddSingleton<ILocalServer, SocketServer>();
        services.AddSingleton<ICredentialService, CredentialService>();
        services.AddSingleton<ICompressionService, CompressionService>();
        services.AddSingleton<INotificationService, NotificationService>();
        services.AddSingleton<ILocalizationService, LocalizationService>();
        services.AddSingleton<ILocalizationFactory, LocalizationFactory>();
        services.AddSingleton<IMessageRequestFactory, MessageRequestFactory>();
        services.AddSingleton<IUserService, UserService>();
        services.AddSingleton<IUserDeviceService, UserDeviceService>();
        services.AddSingleton<IExternalPairingService, ExternalPairingService>();
        services.AddSingleton<ISessionService, SessionService>();
        services.AddSingleton<IPairingService, PairingService>();
        services.AddSingleton<IMessageService, MessageService>();
        services.AddSingleton<IPhoneService, AuthorizedPhoneService>();
        services.AddSingleton<IBackupService, BackupService>();
        services.AddSingleton<IFileService, FileService>();
        services.AddSingleton<ISecureFolderService, SecureFolderService>();
        services.AddSingleton<IIPCServerProtocol, IPCServerProtocol>();
        services.AddSingleton<IWindowsNotificationService, WindowsNotificationService>();
        services.AddSingleton<IHelperService, HelperService>();
        services.AddSingleton<ISettingsService, SettingsService>();
        services.AddSingleton<IModalService, ModalService>();
        // Registered under its concrete type, so it is resolved as ActivityWatcher itself.
        services.AddSingleton<ActivityWatcher>();

        // Providers and stores
        services.AddSingleton<ICloudStoragePluginProvider, CloudStoragePluginProvider>();
        services.AddSingleton<IBackupStatusProvider, BackupStatusProvider>();
        services.AddSingleton<IMainNavigationStore, MainNavigationStore>();
        services.AddSingleton<IPairingNavigationStore, PairingNavigationStore>();
        services.AddSingleton<ISettingsNavigationStore, SettingsNavigationStore>();
        services.AddSingleton<IModalStack, ModalStack>();
        services.AddSingleton<IIconStore, IconStore>();
        services.AddSingleton<ITutorialFlagStore, TutorialFlagStore>();
        services.AddSingleton<IFileWatcherStore, FileWatcherStore>();
        services.AddSingleton<ISecureFolderStore, SecureFolderStore>();
        services.AddSingleton<IBackgroundProcessStore, BackgroundProcessStore>();

        // Navigation
        services.AddTransient(typeof(INavigationService<,>), typeof(NavigationService<,>));
        // Open generics: the container closes these for each requested view model and store pair
        // and builds a new instance every time.
        services.AddTransient(typeof(INavigateCommand<,>), typeof(NavigateCommand<,>));

        // Commands: one instance each, so views and modals share their events.
        services.AddSingleton<LogoutCommand>();
        services.AddSingleton<ForceLockCommand>();
        services.AddSingleton<FinalizeCloudStorageSetupCommand>();
        services.AddSingleton<InitializeNewStorageCommand>();
        services.AddSingleton<SetCloudStorageCommand>();
        services.AddSingleton<SetCloudStorageStoreCommand>();
        services.AddSingleton<IImportFileCommand, ImportFileCommand>();
        services.AddSingleton<IImportFilesCommand, ImportFilesCommand>();
        services.AddSingleton<IImportFolderCommand, ImportFolderCommand>();
        services.AddSingleton<IImportItemsCommand, ImportItemsCommand>();
        services.AddSingleton<IReplaceItemCommand, ReplaceItemCommand>();
        services.AddSingleton<IExportItemCommand, ExportItemCommand>();
        services.AddSingleton<IExportItemsCommand, ExportItemsCommand>();
        services.AddSingleton<IMoveItemsCommand, MoveItemsCommand>();
        services.AddSingleton<IDeleteItemCommand, DeleteItemCommand>();
        services.AddSingleton<IDeleteItemsCommand, DeleteItemsCommand>();
        services.AddSingleton<IOpenItemCommand, OpenItemCommand>();
        services.AddSingleton<ICreateFolderAndMoveItemCommand, CreateFolderAndMoveItemCommand>();
        services.AddSingleton<ICloseNotificationCommand, CloseNotificationCommand>();

        // View models
        services.AddSingleton<AppViewModel>();
        // Unlike AppViewModel above, each resolve of a state view model gives a new instance.
        services.AddTransient<PairingStateViewModel>();
        services.AddTransient<LockedStateViewModel>();
        services.AddTransient<UnlockedStateViewModel>();
        services.AddTransient<BackgroundProcessViewModel>();
        // Every resolve of a modal view model also gives a fresh instance.
        services.AddTransient<ExportAndReplaceFolderModalViewModel>();
        services.AddTransient<FailedUploadFilesModalViewModel>();
        services.AddTransient<TamperedFilesModalViewModel>();
        services.AddTransient<FullCloudStorageMessageModalViewModel>();
        services.AddTransient<StorageLimitExceededMessageModalViewModel>();
        services.AddTransient<CloseAppWarningModalViewModel>();
        services.AddTransient<ForceLogoutModalViewModel>();
        services.AddTransient<ForceLockModalViewModel>();
        services.AddTransient<LogoutModalViewModel>();
        services.AddTransient<SignInToCloudModalViewModel>();
        services.AddTransient<RetrySignInToCloudModalViewModel>();
        services.AddTransient<ReplaceDeviceWarningModalViewModel>();
        services.AddTransient<ReplaceDeviceRequestModalViewModel>();
        services.AddTransient<EnableSafeSyncModalViewModel>();
        services.AddTransient<DisableSafeSyncModalViewModel>();
        services.AddTransient<ForceReplaceModalViewModel>();
        services.AddTransient<MoveItemModalViewModel>();
        services.AddTransient<RenameItemModalViewModel>();
        services.AddTransient<ConfirmExtensionChangeModalViewModel>();
        services.AddTransient<DeleteItemModalViewModel>();
        services.AddTransient<DeleteItemsModalViewModel>();
        services.AddTransient<ReplaceItemModalViewModel>();
    }

    /// <summary>
    /// The tray icon goes first. The host is stopped before it is disposed, and Sentry is disposed
    /// after it, so error reporting stays active while the host stops.
    /// </summary>
    protected override async void OnExit(ExitEventArgs e)
    {
        _taskbarIcon?.Dispose();
        if (AppHost != null)
        {
            await AppHost.StopAsync();
            AppHost.Dispose();
        }
        _sentry?.Dispose();
        base.OnExit(e);
    }

    /// <summary>
    /// Lets the app view model cancel the close while work runs (it then shows why).
    /// </summary>
    public static bool CheckAndCloseApp(CancelEventArgs e)
    {
        // With no host yet there is nothing to check and the close goes ahead; otherwise
        // AppViewModel decides, and it receives e so it can cancel.
        return AppHost == null || AppViewModel.CheckAndCloseApp(e);
    }

    public static void ActivateRequiredWindow()
    {
        // Does nothing before the first window has been shown.
        if (CurrentWindow == null)
            return;

        CurrentWindow.Show();
        // Show leaves a minimized window minimized, so it is restored before Activate.
        if (CurrentWindow.WindowState == WindowState.Minimized)
        {
            CurrentWindow.WindowState = WindowState.Normal;
        }
        CurrentWindow.Activate();
    }

    /// <summary>
    /// Brings the window back in front, e.g. after the browser sign-in to the cloud.
    /// </summary>
    public static void BringToTop()
    {
        // Invoke blocks the caller until the UI thread has run this, so the method can be called
        // from any thread.
        Current.Dispatcher.Invoke(() =>
        {
            if (CurrentWindow == null)
                return;

            ActivateRequiredWindow();
            // Turning Topmost on and straight off raises the window above the others without
            // leaving it pinned there.
            CurrentWindow.Topmost = true;
            CurrentWindow.Topmost = false;
            CurrentWindow.Focus();
        });
    }

    public static void ChangeLanguage(string shortName)
    {
        // Updates the culture, the localization service when a host exists, and the saved setting,
        // so OnStartup applies the same language on the next launch.
        SetCulture(shortName);
        AppHost?.Services.GetRequiredService<ILocalizationService>().SetLanguage(shortName);
        Settings.Default.Language = shortName;
        Settings.Default.Save();
    }

    private static void SetCulture(string shortName)
    {
        // An unknown name throws CultureNotFoundException here, before anything has been changed.
        var culture = CultureInfo.GetCultureInfo(shortName);
        // The defaults cover threads created later; they do not change threads already running, so
        // the current thread is set as well below.
        CultureInfo.DefaultThreadCurrentUICulture = culture;
        CultureInfo.DefaultThreadCurrentCulture = culture;
        Thread.CurrentThread.CurrentUICulture = culture;
        Thread.CurrentThread.CurrentCulture = culture;
    }

    /// <summary>
    /// Back to pairing after LogoutCommand has torn the session down.
    /// </summary>
    public static void Logout()
    {
        // The old session's token must not travel with the next pairing's requests.
        AppHost!.Services.GetRequiredService<HttpClient>().DefaultRequestHeaders.Authorization = null;
        // SetPairingState runs before the new SetupWindow takes AppViewModel as its DataContext,
        // so the window binds to the pairing state.
        Current.Dispatcher.Invoke(() =>
        {
            AppViewModel.SetPairingState();
            ShowWindow(new SetupWindow());
        });
    }

    /// <summary>
    /// Handler for AppViewModel.LoggedIn, wired in OnStartup.
    /// </summary>
    private static void OnLoggedIn()
    {
        Current.Dispatcher.Invoke(() => ShowWindow(new MainWindow()));
    }

    /// <summary>
    /// Shows the window for the app view model and closes the previous one from code.
    /// </summary>
    private static void ShowWindow(Window window)
    {
        // The new window is shown before the old one closes, so one window stays open throughout;
        // this matters when the app shuts down on its last window closing.
        var previous = CurrentWindow;
        window.DataContext = AppViewModel;
        window.Show();
        if (previous != null)
        {
            // ClosingFromCode is true only for the length of this Close, so the old window's close
            // handling can tell it from a user close. If Close throws, the flag stays true.
            ClosingFromCode = true;
            previous.Close();
            ClosingFromCode = false;
        }
        // Updated last, so during the old window's Close both still point at that window.
        CurrentWindow = window;
        Current.MainWindow = window;
    }
}
