/*
 * Shows a tray icon that reflects whether a Windows service is running, and lets the user start,
 * continue or stop that service from the icon's menu. Startup loads two embedded icons, creates
 * the tray icon and the service controller, and checks the status once right away. It then starts
 * a timer that repeats the check every two seconds. Each check refreshes the controller's cached
 * status, swaps the icon and rebuilds the context menu so the enabled items match that status.
 * Menu clicks act on the cached status and then run the same check.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using System.ServiceProcess;

namespace Customers.Oracle.Bridge.ServiceMonitor
{
    public partial class App : IDisposable
    {
        public const string BridgeServiceName = "FenlaVia";
        public const int RefreshRateInSeconds = 2;

        private const string IconStartedPath = "Customers.Oracle.Bridge.ServiceMonitor.Icons.started.ico";
        private const string IconStoppedPath = "Customers.Oracle.Bridge.ServiceMonitor.Icons.stopped.ico";

        /// <summary>
        /// Guards Dispose so that a second call returns at once.
        /// </summary>
        private bool _disposed;

        private Icon IconStarted { get; set; }

        private Icon IconStopped { get; set; }

        private NotifyIcon StatusIcon { get; set; }

        private ServiceController BridgeController { get; set; }

        private DispatcherTimer RefreshTimer { get; set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            IconStarted = LoadIcon(IconStartedPath);
            IconStopped = LoadIcon(IconStoppedPath);
            // Starts with the stopped icon; the status check below corrects it before the first
            // timer tick.
            StatusIcon = new NotifyIcon
            {
                Visible = true,
                Icon = IconStopped
            };

            // Only binds to the service by name; its status is not read until Refresh is called.
            BridgeController = new ServiceController(BridgeServiceName);
            UpdateIconIfRequired();

            // A DispatcherTimer raises Tick on the UI thread, so the handler can update the
            // NotifyIcon and its menu directly.
            RefreshTimer = new DispatcherTimer();
            RefreshTimer.Tick += RefreshTimerTick;
            RefreshTimer.Interval = TimeSpan.FromSeconds(RefreshRateInSeconds);
            RefreshTimer.Start();
            
            base.OnStartup(e);
        }
        
        protected override void OnExit(ExitEventArgs e)
        {
            CleanUpIcon();
            base.OnExit(e);
        }

        /// <summary>
        /// Runs at startup, on each tick and after each menu action. Any state other than Running,
        /// including pending states, shows the stopped icon.
        /// </summary>
        private void UpdateIconIfRequired()
        {
            BridgeController.Refresh();

            if (BridgeController.Status == ServiceControllerStatus.Running)
            {
                StatusIcon.Icon = IconStarted;
            }
            else
            {
                StatusIcon.Icon = IconStopped;
            }
            
            // Status still holds the value from the Refresh above, so the icon and the menu agree.
            StatusIcon.ContextMenuStrip = CreateContextMenu(BridgeController.Status);
        }

        private ContextMenuStrip CreateContextMenu(ServiceControllerStatus status)
        {
            var startItem = new ToolStripMenuItem("Start Bridge Service");
            startItem.Click += StartItemOnClick;
            var stopItem = new ToolStripMenuItem("Stop Bridge Service");
            stopItem.Click += StopItemOnClick;

            // Example: StartPending or StopPending falls to default, which disables both Start and
            // Stop until the service settles.
            switch (status)
            {
                case ServiceControllerStatus.Running:
                    startItem.Enabled = false;
                    stopItem.Enabled = true;
                    break;
                case ServiceControllerStatus.Stopped:
                    startItem.Enabled = true;
                    stopItem.Enabled = false;
                    break;
                case ServiceControllerStatus.Paused:
                    startItem.Enabled = true;
                    stopItem.Enabled = true;
                    break;
                default:
                    startItem.Enabled = false;
                    stopItem.Enabled = false;
                    break;
            }

            var exitItem = new ToolStripMenuItem("Exit Bridge Monitor");
            exitItem.Click += ExitItemOnClick;

            var menu = new ContextMenuStrip();
            menu.Items.Add(startItem);
            menu.Items.Add(stopItem);
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add(exitItem);

            return menu;
        }

        private void StartItemOnClick(object sender, EventArgs eventArgs)
        {
            // Status is the value cached by the last Refresh, so it may lag the real state by up
            // to one timer interval.
            // A paused service cannot be started; it is continued instead.
            if (BridgeController.Status == ServiceControllerStatus.Paused)
            {
                BridgeController.Continue();
            }
            else if (BridgeController.Status != ServiceControllerStatus.Running && BridgeController.Status != ServiceControllerStatus.StartPending)
            {
                // Start returns without waiting for Running, so the refresh just after usually
                // shows a pending state and disables both items.
                BridgeController.Start();
            }

            UpdateIconIfRequired();
        }

        private void StopItemOnClick(object sender, EventArgs eventArgs)
        {
            // Skips Stop when the service reports that it cannot be stopped.
            if (BridgeController.CanStop)
            {
                BridgeController.Stop();
            }

            UpdateIconIfRequired();
        }

        private void ExitItemOnClick(object sender, EventArgs eventArgs)
        {
            // Shutdown leads to OnExit, which hides and disposes the tray icon.
            Current.Shutdown();
        }

        private void RefreshTimerTick(object sender, EventArgs e)
        {
            UpdateIconIfRequired();
        }

        private static Icon LoadIcon(string iconPath)
        {
            // If the resource name is not found, the stream is null and the Icon constructor
            // throws, which aborts startup.
            using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(iconPath);
            return new Icon(stream);
        }
        
        private void CleanUpIcon()
        {
            if (StatusIcon != null)
            {
                // Hiding the icon before disposing it removes it from the notification area at
                // once.
                StatusIcon.Visible = false;
                StatusIcon.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            // When disposing is false, only the flag is set.
            if (disposing)
            {
                CleanUpIcon();
                IconStarted?.Dispose();
                IconStopped?.Dispose();
            }

            _disposed = true;
        }
    }
}
