/*
 * Runs the main window of a tray application that keeps its settings in an INI file and mirrors
 * them into static varglobal fields. It shows and controls a Windows service through a
 * ServiceController and through the service executable that sits next to this assembly. It
 * registers the PC through a license login, a workgroup link and a register call, in that order.
 * It also handles proxy and beta-channel options and downloads an installer before running it. The
 * constructor must create the INI wrapper and call RefreshVarGlobal before InitializeComponent,
 * because the controls' Initialized handlers read those fields; closing or minimizing hides the
 * window to the notification icon instead of ending the process.
 */
using GarvaRa.BelroZa_ServiceReference;
using GarvaRa.Methods;
using GarvaRa.Properties;
using BelroZa_ConsoleGUI;
using service.ini;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using NotifyIcon = System.Windows.Forms.NotifyIcon;
using ContextMenu = System.Windows.Controls.ContextMenu;
using MessageBox = System.Windows.MessageBox;
using ServiceController = System.ServiceProcess.ServiceController;
using ServiceControllerStatus = System.ServiceProcess.ServiceControllerStatus;
using MenuItem = System.Windows.Controls.MenuItem;

namespace GarvaRa
{
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Set true for the whole of registerPC_button_Click and cleared before each of its early
        /// returns and at its end. TabControl_SelectionChanged returns at once while it is true, so
        /// a tab switch cannot overwrite the registration progress text or start a workgroup
        /// refresh during the join sequence. Being static and public, it is one flag for the
        /// process, not one per window.
        /// </summary>
        public static bool Registering = false;
        /// <summary>
        /// WinForms timer, so Tick is raised through the UI thread's message loop. The constructor
        /// sets a 3600000 ms interval, which is 60 × 60 × 1000, or one hour. TimerEventProcessor
        /// stops it while it works and turns it back on at the end. Being static, every MainWindow
        /// instance shares it.
        /// </summary>
        private static System.Windows.Forms.Timer updateTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Replaced with a new worker on each update_button_Click; the field only keeps the latest
        /// one.
        /// </summary>
        private BackgroundWorker bgw;
        /// <summary>
        /// Minimizing hides the window instead of leaving it on the taskbar. It comes back only
        /// through open_icon_Click, NIcon_DoubleClick or the message hook in WndProc.
        /// </summary>
        protected override void OnStateChanged(EventArgs e)
        {
            if (WindowState == WindowState.Minimized)
            {
                Hide();
            }

            base.OnStateChanged(e);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancelling the close keeps the process and the tray icon alive. The process ends
            // only through the Environment.Exit calls in close_icon_Click and
            // language_comboBox_SelectionChanged.
            e.Cancel = true;
            Hide();
            MinimizeApp("-minimized");
            base.OnClosing(e);
        }
        /// <summary>
        /// Tray icon shared by the whole window. The constructor sets its Text, MinimizeApp sets
        /// its Icon and makes it visible, and it is disposed only just before the language change
        /// restarts the process.
        /// </summary>
        NotifyIcon nIcon = new NotifyIcon();

        public MainWindow()
        {
            // The whole startup runs in one try block. If any step throws, the critical-error box
            // is shown and logged, and the steps after the failure are skipped: the tray handlers,
            // the tab handler and the update timer are then never attached.
            try
            {
                // Marks startup so language_comboBox_SelectionChanged ignores selection changes
                // raised while the controls are being built; otherwise setting the initial
                // language would write the INI and restart the process. It is cleared further
                // down, once the controls are filled.
                varglobal.starting = true;
                // Every INI read below, RefreshVarGlobal included, goes through this instance, so
                // it has to exist first.
                varglobal.ini = new IniFile(varglobal.default_ini_path);

                // The comparison is case-insensitive, and a missing key reads as "" and so gives
                // false. The setup flag is turned into the two command-line switches, so the rest
                // of startup only looks at App.argsList. The key is blanked later in this
                // constructor, so it acts on one launch only.
                varglobal.isVerySilent = varglobal.ini.IniReadValue("SETUP", "isVerySilent", "").ToUpper() == "YES";
                if (varglobal.isVerySilent)
                {
                    App.argsList.Add("-Iconize");
                    App.argsList.Add("-VerySilent");
                    varglobal.isVerySilent = false;
                }
                if (App.argsList.Count != 0)
                {
                    Utilities.log("Command line parameters: " + string.Join("|", App.argsList));
                }
                nIcon.Text = "GardeLin";
                // An iconized start only keeps the window off the taskbar here. The actual hide
                // into the tray happens further down, after InitializeComponent, because
                // MinimizeApp needs the window set up.
                if (App.argsList.Contains("-Iconize"))
                {
                    Utilities.log("GardeLin launched as Iconized");
                    ShowInTaskbar = false;
                    WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                else
                {
                    Utilities.log("GardeLin launched");
                    Visibility = Visibility.Visible;
                    ShowInTaskbar = true;
                    WindowState = WindowState.Normal;
                    WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }

                // Must run before InitializeComponent, checkConnectionSettings and
                // checkBetaChannelEnabled, because those read use_proxy, useBetaChannel, license,
                // IsRegistered and pc_notes from varglobal.
                RefreshVarGlobal();
                Utilities.log("Varglobal set correctly");

                // Stores the folder of the running assembly in the INI file. The registration
                // handler writes the same value again before it joins the workgroup.
                varglobal.ini.IniWriteValue("IHS_REFRESH", "path", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

                string macAddr = Utilities.GetMacAddress();
                varglobal.ini.IniWriteValue("SETTINGS", "mac_address", Utilities.MacAddressFormatter(macAddr));
                Utilities.log("MAC Address read");


                // service_status keeps the localized text from IsServiceRunning, not a bool. It is
                // read before and again after Functions.OnStartInfo is started. The second value
                // is the one servicestatus_textBlock_Initialized shows during InitializeComponent.
                varglobal.service_status = IsServiceRunning(varglobal.sc);
                Utilities.log("Service status checked 1");
                

                // The task is started on the thread pool and not awaited, so the constructor goes
                // on at once.
                Task.Run(Functions.OnStartInfo);

                varglobal.service_status = IsServiceRunning(varglobal.sc);
                Utilities.log("Service status checked 2");

                // Builds the XAML controls and runs their Initialized handlers. Those handlers
                // read varglobal and the INI file, so every value above must be in place first. No
                // control field may be touched before this line.
                InitializeComponent();
                Utilities.log("Component Initialized");

                Methods.Functions.checkRunAtStartup(runAtStartup_checkBox);
                Utilities.log("Option \"Run at Startup\" checked");

                checkConnectionSettings();
                Utilities.log("Connections settings checked.");

                checkBetaChannelEnabled();
                Utilities.log("Beta channel settings checked.");

                // GetSvcStatus returns fixed English names, not resource strings, so the check
                // below works in any UI language. It returns null when varglobal.sc is null.
                string serv_status = GetSvcStatus(varglobal.sc);

                if (!varglobal.fast_deploy)
                {
                    // The workgroup box is filled from the server only for a non-fast-deploy start
                    // on a PC that is registered, has a computer id and whose service is running
                    // or starting. Otherwise it keeps the empty text set by
                    // wg_name_textBox_Initialized.
                    if(varglobal.IsRegistered == "YES" && varglobal.id_computer != "" && varglobal.id_computer != null && (serv_status == "Running" || serv_status == "StartPending"))
                    {
                        Utilities.log("Loading info about workgroup");
                        wg_name_textBox.Text = Properties.Resources.wgname_textbox_loading;
                        Methods.Functions.wg_loading(wg_name_textBox);
                        Utilities.log("Workgroup info loaded");
                    }
                }

                // "-verysilent" hides into the tray with no balloon. "-opening" also shows the
                // service and join status as a balloon.
                if(App.argsList.Contains("-Iconize"))
                {
                    if(App.argsList.Contains("-VerySilent"))
                    {
                        MinimizeApp("-verysilent");
                    }
                    else
                    {
                        MinimizeApp("-opening");
                    }
                }

                varglobal.starting = false;

                // pc_status is the raw "Registered" value, compared without upper-casing, unlike
                // IsRegistered. So "yes" shows the not-joined text here while IsRegistered still
                // becomes "YES".
                pc_status_textBlock.Text = (varglobal.pc_status != "YES") ? Properties.Resources.pcstatus_valueNotJoined : Properties.Resources.pcstatus_valueJoined;

                // The handlers are attached only after setup, so selection changes made while
                // filling controls do not trigger a tab refresh, and tray clicks cannot arrive
                // before the window is ready.
                tabControl.SelectionChanged += TabControl_SelectionChanged;
                nIcon.DoubleClick += NIcon_DoubleClick;
                nIcon.MouseClick += NIcon_MouseClick;

                // Blanks the setup flag read at the start, so the next launch without it starts
                // visible.
                varglobal.ini.IniWriteValue("SETUP", "isVerySilent", "");

                Utilities.log("BelroZa GUI started correctly");

                // Registration starts automatically on a first run unless setup is marked skip,
                // and it always starts on fast deploy. The fields are filled from varglobal for
                // fast deploy and from the SETUP section otherwise. Then the button click is
                // raised in code.
                if((!varglobal.skip_setup && varglobal.first_run) || varglobal.fast_deploy)
                {
                    Utilities.log("Applying setup connection options");
                    if(varglobal.fast_deploy)
                    {
                        consolelicense_textBox.Text = varglobal.fastDeployLicense;
                        wg_name_textBox.Text = varglobal.fastDeployWorkgroup;
                        note_textBox.Text = varglobal.pc_notes;
                    }
                    else
                    {
                        consolelicense_textBox.Text = varglobal.ini.IniReadValue("SETUP", "license", "");
                        wg_name_textBox.Text = varglobal.ini.IniReadValue("SETUP", "wg_name", "");
                        note_textBox.Text = varglobal.ini.IniReadValue("SETUP", "pc_notes", "");
                    }
                    // RaiseEvent runs the async void click handler at once, up to its first await.
                    // The rest of this constructor runs while the registration awaits network
                    // results.
                    registerPC_button.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                }
                // After an update restart, one message is sent through Functions.SendRTM and the
                // flag is set to "no", so it is sent once.
                if(varglobal.ini.IniReadValue("SETUP", "postUpdateRestarting", "").ToUpper() == "YES")
                {
                    Functions.SendRTM("GardeLin restarted successfully.");
                    varglobal.ini.IniWriteValue("SETUP", "postUpdateRestarting", "no");
                }
                Utilities.log("Starting update timer check...");
                // Tick goes to TimerEventProcessor; with the hour-long interval, the first update
                // reminder check comes one hour after start.
                updateTimer.Tick += TimerEventProcessor;
                updateTimer.Interval = 3600000;
                updateTimer.Start();

            }
            catch (Exception ex)
            {

                System.Windows.Forms.MessageBox.Show(Properties.Resources.MboxText_error_critical, Properties.Resources.MboxHeader_error_critical, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                Utilities.log("Message: " + ex.Message);
                Utilities.log("StackTrace: " + ex.StackTrace);
                Utilities.log("InnerException: " + ex.InnerException);

            }

        }
        /// <summary>
        /// Copies INI values into varglobal, with "" for any missing key. The flags are true only
        /// for a case-insensitive "YES", except use_proxy, which expects "TRUE" because
        /// conn_sett_confirm_Click writes bool.ToString(): "True".ToUpper() is "TRUE". It is called
        /// at startup and again at the end of registration, so values written to the file during
        /// the join are picked up.
        /// </summary>
        private void RefreshVarGlobal()
        {
            varglobal.access_token = varglobal.ini.IniReadValue("ACCESS", "Token", "");
            varglobal.wg_name = varglobal.ini.IniReadValue("SETTINGS", "wg_name", "");
            varglobal.default_admin = varglobal.ini.IniReadValue("ACCESS", "username", "");
            varglobal.service_laststart = varglobal.ini.IniReadValue("SERVICE", "LastStart", "");
            varglobal.service_laststop = varglobal.ini.IniReadValue("SERVICE", "LastStop", "");
            varglobal.id_computer = varglobal.ini.IniReadValue("SETTINGS", "id_computer", "");
            varglobal.id_workgroup = varglobal.ini.IniReadValue("SETTINGS", "id_workgroup", "");
            // pc_status and IsRegistered read the same key. pc_status keeps the original casing,
            // and IsRegistered is upper-cased for the "YES" checks used throughout this window.
            varglobal.pc_status = varglobal.ini.IniReadValue("ACCESS", "Registered", "");
            varglobal.license = varglobal.ini.IniReadValue("ACCESS", "license", "");
            varglobal.IsRegistered = varglobal.ini.IniReadValue("ACCESS", "Registered", "").ToUpper();
            varglobal.use_proxy = varglobal.ini.IniReadValue("CONNECTION_SETTINGS", "use_proxy", "").ToUpper() == "TRUE";
            varglobal.useBetaChannel = varglobal.ini.IniReadValue("SERVICE", "useBetaChannel", "").ToUpper() == "YES";
            varglobal.use_credentials_proxy = varglobal.ini.IniReadValue("CONNECTION_SETTINGS", "UseCredentials", "").ToUpper() == "YES";
            varglobal.skip_setup = varglobal.ini.IniReadValue("SETUP", "skip", "").ToUpper() == "YES";
            varglobal.first_run = varglobal.ini.IniReadValue("SETUP", "firstRun", "").ToUpper() == "YES";
            varglobal.pc_notes = varglobal.ini.IniReadValue("SETTINGS", "pc_notes", "");
            varglobal.isUpdated = varglobal.ini.IniReadValue("UPDATE", "isUpdated", "");

        }
        /// <summary>
        /// Environment.Exit ends the process at once with exit code 3 and never reaches OnClosing,
        /// which would cancel the close and hide the window instead.
        /// </summary>
        public void close_icon_Click(object sender, RoutedEventArgs e)
        {
            Environment.Exit(3);
        }

        public void open_icon_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Normal;
            Show();
        }
        /// <summary>
        /// Reads the cmButton context-menu resource and gets the pointer position relative to it.
        /// When the pointer leaves the menu's bounds, mouse capture is released so input outside
        /// reaches other elements. Example: P = (-3, 10) makes X &lt; 0 true, so capture is
        /// released. The single | evaluates all four comparisons, with the same result as ||.
        /// </summary>
        private void diContext_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            System.Windows.Controls.ContextMenu cm = this.FindResource("cmButton") as System.Windows.Controls.ContextMenu;
            var P = e.GetPosition(cm);
            if(P.X < 0 | P.Y < 0 | P.X > cm.ActualWidth | P.Y > cm.ActualHeight)
            {
                cm.ReleaseMouseCapture();
            }
        }
        /// <summary>
        /// Only a right click opens the cmButton menu from the tray icon. Double clicks are handled
        /// separately by NIcon_DoubleClick.
        /// </summary>
        private void NIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if(e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                ContextMenu cm = this.FindResource("cmButton") as ContextMenu;
                cm.IsOpen = true;
                cm.PlacementTarget = (sender as System.Windows.Controls.Button);
            }
        }

        /// <summary>
        /// Centers the window on the primary screen's work area and brings it forward. Example: a
        /// work-area height of 1040 and a window height of 600 give Top = (1040 − 600) / 2 = 220.
        /// Setting Topmost to true and then back to false pushes the window above others without
        /// leaving it pinned on top.
        /// </summary>
        private void NIcon_DoubleClick(object sender, EventArgs e)
        {
            double screenheight = SystemParameters.FullPrimaryScreenHeight;
            double screenwidth = SystemParameters.FullPrimaryScreenWidth;

            Top = (screenheight - this.Height) / 2;
            Left = (screenwidth - this.Width) / 2;
            WindowState = WindowState.Normal;
            Show();
            ShowInTaskbar = true;
            WindowState = WindowState.Normal;
            Activate();
            Topmost = true;
            Topmost = false;
            this.Focus();
        }
        /// <summary>
        /// Handles three exact parameter strings; any other string changes nothing. All three make
        /// the tray icon visible with its icon, hide the taskbar entry and hide the window.
        /// "-verysilent" and "-opening" also set the state to Minimized. "-opening" and
        /// "-minimized" show a 2500 ms balloon with the service status and the joined or not-joined
        /// text.
        /// </summary>
        public void MinimizeApp(string parameter)
        {

            if(parameter == "-verysilent")
            {
                WindowState = WindowState.Minimized;
                nIcon.Visible = true;
                nIcon.Icon = Properties.Resources.GardeLin;
                ShowInTaskbar = false;
                Hide();
            }
            if(parameter == "-opening")
            {
                WindowState = WindowState.Minimized;
                nIcon.Visible = true;
                nIcon.Icon = Properties.Resources.GardeLin;
                // The balloon text is built as service label + " " + localized service status + "
                // - " + joined or not-joined text. It uses IsRegistered, so it reflects the last
                // RefreshVarGlobal or registration result.
                nIcon.ShowBalloonTip(2500, "GardeLin", Properties.Resources.serviceText + " " + IsServiceRunning(varglobal.sc) + " - " + (varglobal.IsRegistered == "YES" ? Properties.Resources.pcstatus_valueJoined : Properties.Resources.pcstatus_valueNotJoined), System.Windows.Forms.ToolTipIcon.Info);
                ShowInTaskbar = false;
                Hide();
            }
            if (parameter == "-minimized")
            {
                nIcon.Visible = true;
                nIcon.Icon = Properties.Resources.GardeLin;
                nIcon.ShowBalloonTip(2500, "GardeLin", Properties.Resources.serviceText + " " + IsServiceRunning(varglobal.sc) + " - " + (varglobal.IsRegistered == "YES" ? Properties.Resources.pcstatus_valueJoined : Properties.Resources.pcstatus_valueNotJoined), System.Windows.Forms.ToolTipIcon.Info);
                ShowInTaskbar = false;
                Hide();
            }
        }

        /// <summary>
        /// SelectionChanged is a bubbling routed event, so selection changes in selectors inside
        /// the tabs also reach this handler. Each call refreshes the service status and the notes
        /// from the INI file. Only when the window is visible, the settings tab is selected, a
        /// computer id exists and IsRegistered is "YES" does it await a workgroup refresh. A
        /// failure there shows a connection-error box and stores the message under
        /// ERROR/Last_Error.
        /// </summary>
        private async void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(Registering)
            {
                Utilities.log("Currently registering... return from tab change event.");
                return;
            }
            register_progress_textBlock.Text = "";
            servicestatus_textBlock.Text = IsServiceRunning(varglobal.sc);
            note_textBox.Text = varglobal.ini.IniReadValue("SETTINGS", "pc_notes", "");
            if (this.IsVisible && setting_tab.IsSelected && varglobal.id_computer != null && varglobal.id_computer != "" && varglobal.IsRegistered == "YES")
            {
                try
                {
                    if (varglobal.id_computer != "" && varglobal.id_computer != null)
                    {
                        await Functions.wg_update(wg_name_textBox);
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(Properties.Resources.MboxText_error_connection, Properties.Resources.MboxHeader_error_connection , System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                    varglobal.ini.IniWriteValue("ERROR", "Last_Error", ex.Message);
                    Utilities.log("Message: " + ex.Message);
                    Utilities.log("StackTrace: " + ex.StackTrace);
                    Utilities.log("InnerException: " + ex.InnerException);
                }
            }
        }

        /// <summary>
        /// Runs during InitializeComponent: it empties the box and caps it at 255 characters. The
        /// constructor may later replace the text with a loading message, server data or setup
        /// values.
        /// </summary>
        private void wg_name_textBox_Initialized(object sender, EventArgs e)
        {
            wg_name_textBox.Text = "";
            wg_name_textBox.MaxLength = 255;
            
        }
        /// <summary>
        /// LicenseLogin returns a status string. "OK" stores the box text as the license in the
        /// ACCESS section; "ERR" and "SERVICE_EXCEPTION" show connection errors. Any other string,
        /// such as "NotFound", shows the license-not-found box. Unlike the registration path, the
        /// text is not trimmed here.
        /// </summary>
        private async void connect_license_Button_Click(object sender, RoutedEventArgs e)
        {
            string license = await RegisterPC.LicenseLogin(consolelicense_textBox.Text);
            switch (license)
            {
                case "OK":
                    varglobal.ini.IniWriteValue("ACCESS", "license", consolelicense_textBox.Text);
                    System.Windows.Forms.MessageBox.Show(Properties.Resources.MboxText_connectionresult_OK, Properties.Resources.MboxHeader_connection_OK, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                    break;
                case "ERR":
                    System.Windows.Forms.MessageBox.Show(Properties.Resources.MboxText_error_connection, Properties.Resources.MboxHeader_error_connection, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                    break;
                case "SERVICE_EXCEPTION":
                    System.Windows.Forms.MessageBox.Show(Properties.Resources.MboxText_error_connectionWebConsole_service, Properties.Resources.MboxHeader_error_connection, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                    break;

                default:
                    System.Windows.Forms.MessageBox.Show(Properties.Resources.MboxText_error_licenseNotFound, Properties.Resources.MboxHeader_error_connection, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                    break;
            }
        }

            /// <summary>
            /// Returns localized display text, not a bool, so it can be put straight into labels
            /// and balloons. A null controller gives the not-installed text. Refresh is needed
            /// because ServiceController keeps the status from its last query. PausePending and
            /// ContinuePending fall into the status-changing text.
            /// </summary>
            public string IsServiceRunning(ServiceController serv_contr)
        {
            if (serv_contr == null)
            {
                return Properties.Resources.servicestatus_valueNotInstalled;
            }
            serv_contr.Refresh();
            switch (serv_contr.Status)
            {
                case ServiceControllerStatus.Running:
                    return Properties.Resources.servicestatus_valueRunning;
                case ServiceControllerStatus.Stopped:
                    return Properties.Resources.servicestatus_valueStopped;
                case ServiceControllerStatus.Paused:
                    return Properties.Resources.servicestatus_valuePaused;
                case ServiceControllerStatus.StopPending:
                    return Properties.Resources.servicestatus_valueStopping;
                case ServiceControllerStatus.StartPending:
                    return Properties.Resources.servicestatus_valueStarting;
                default:
                    return Properties.Resources.servicestatus_valueStatusChanging;
            }
        }

        /// <summary>
        /// Returns the refreshed status as the enum, with any value not listed mapped to Running.
        /// The controller must not be null, since Refresh is called on it with no check.
        /// </summary>
        public ServiceControllerStatus GetServiceStatus(ServiceController serv_contr)
        {
            serv_contr.Refresh();
            switch (serv_contr.Status)
            {
                case ServiceControllerStatus.Running:
                    return ServiceControllerStatus.Running;
                case ServiceControllerStatus.Stopped:
                    return ServiceControllerStatus.Stopped;
                case ServiceControllerStatus.Paused:
                    return ServiceControllerStatus.Paused;
                case ServiceControllerStatus.StopPending:
                    return ServiceControllerStatus.StopPending;
                case ServiceControllerStatus.StartPending:
                    return ServiceControllerStatus.StartPending;
                case ServiceControllerStatus.PausePending:
                    return ServiceControllerStatus.PausePending;
                case ServiceControllerStatus.ContinuePending:
                    return ServiceControllerStatus.ContinuePending;
                default:
                    return ServiceControllerStatus.Running;
            }
        }
        /// <summary>
        /// Starts the service and then blocks the UI thread for up to 30 seconds while waiting for
        /// Running. A timeout or a failed start is caught, the cursor is reset and the message is
        /// only logged, so the status label keeps its old text. The wait cursor is set after Start,
        /// so a failing Start throws before the cursor changes.
        /// </summary>
        private void service_run_button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                varglobal.sc.Start();
                this.Cursor = Cursors.Wait;
                varglobal.sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                servicestatus_textBlock.Text = IsServiceRunning(varglobal.sc);
                this.Cursor = Cursors.Arrow;
                Utilities.log("Service Started");
            }
            catch (Exception ex)
            {
                this.Cursor = Cursors.Arrow;
                Utilities.log("Message: " + ex.Message);
            }
        }

        /// <summary>
        /// Mirror of the start button: it stops the service, then waits up to 30 seconds for
        /// Stopped, blocking the UI thread, and reports failures only to the log.
        /// </summary>
        private void service_stop_button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                varglobal.sc.Stop();
                this.Cursor = Cursors.Wait;
                varglobal.sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                servicestatus_textBlock.Text = IsServiceRunning(varglobal.sc);
                this.Cursor = Cursors.Arrow;
                Utilities.log("Service Stopped");
            }
            catch (Exception ex)
            {
                this.Cursor = Cursors.Arrow;
                Utilities.log("Message: " + ex.Message);
            }
        }

        /// <summary>
        /// install_service runs to completion on the UI thread before Task.FromResult wraps its
        /// bool, so the await finishes at once and the result is dropped.
        /// </summary>
        private async void service_install_button_Click(object sender, RoutedEventArgs e)
        {
            await Task.FromResult(install_service(false));
            
        }
        /// <summary>
        /// Sets installation_flag from varglobal.error_data: true when it is null or empty, false
        /// otherwise.
        /// </summary>
        private void Proc__install_Exited(object sender, EventArgs e)
        {
            if (varglobal.error_data == "" || varglobal.error_data == null)
            {
                varglobal.installation_flag = true;
            }

            else
            {
                varglobal.installation_flag = false;
            }
        }
        /// <summary>
        /// Runs the service executable with "--uninstall" and redirected output and error streams,
        /// then blocks until it exits. If the service name is no longer installed, the progress
        /// line reports success. If it is still installed, the status is read again but nothing is
        /// shown. Start or I/O exceptions show the critical-error box.
        /// </summary>
        private void service_uninstall_button_Click(object sender, RoutedEventArgs e)
        {
            string serviceExeFilename = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "IxlebexCAsvc.exe");

            Process proc__uninstall = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = serviceExeFilename,
                    Arguments = "--uninstall",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                    Verb = "runas"
                }
            };
            // The line handlers are called on a background thread per line. They queue UI updates
            // on the dispatcher, which cannot run until WaitForExit below releases the UI thread.
            proc__uninstall.OutputDataReceived += new DataReceivedEventHandler(SortOutputHandler);
            proc__uninstall.ErrorDataReceived += new DataReceivedEventHandler(SortErrorHandler);
            try
            {
                Cursor = Cursors.Wait;
                proc__uninstall.Start();
                // BeginOutputReadLine and BeginErrorReadLine must follow Start, and are needed
                // before WaitForExit so the redirected streams are read while the child runs.
                proc__uninstall.BeginOutputReadLine();
                proc__uninstall.BeginErrorReadLine();
                proc__uninstall.WaitForExit();
                this.Cursor = Cursors.Arrow;
                if (Utilities.IsServiceInstalled("QuadaLio"))
                {
                    IsServiceRunning(varglobal.sc);
                }
                else
                {
                    register_progress_textBlock.Text = "BelroZa Service uninstalled correctly.";
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(Properties.Resources.MboxText_error_critical, Properties.Resources.MboxHeader_error_critical, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                Utilities.log(ex.Message);
            }
        }

        /// <summary>
        /// Same as Proc__install_Exited, but also resets the cursor.
        /// </summary>
        private void Proc_Exited(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Arrow;
            if (varglobal.error_data == "" || varglobal.error_data == null)
            {
                varglobal.installation_flag = true;

            }

            else
            {
                varglobal.installation_flag = false;
            }
        }
        /// <summary>
        /// Called once per stdout line of a child process; Data is null when the stream closes. The
        /// work is queued to the dispatcher with a MethodInvoker delegate, and awaiting the
        /// DispatcherOperation waits until the label update and the log entry have run.
        /// </summary>
        private async void SortOutputHandler(object sendingProcess, DataReceivedEventArgs outLine)
        {
            await this.Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                UpdateLabelStatus(outLine.Data);
                Utilities.log(outLine.Data);

            }));
        }

        /// <summary>
        /// Can be called from any thread. Off the UI thread it calls itself again through a
        /// synchronous Dispatcher.Invoke, so by the time it returns the text is set.
        /// SortOutputHandler calls it already on the dispatcher, so CheckAccess is true there.
        /// </summary>
        public void UpdateLabelStatus(string msg)
        {
            // If invoke required, do it
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action<string>(UpdateLabelStatus), new object[] { msg });
                return;
            }

            // Perform on UI thread

            updateProgress_textBlock.Text = msg;
        }

        /// <summary>
        /// Like SortOutputHandler, but each stderr line replaces register_progress_textBlock, so
        /// the label shows the latest error line instead of the install progress label.
        /// </summary>
        private async void SortErrorHandler(object sendingProcess, DataReceivedEventArgs outLine)
        {
            await Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                register_progress_textBlock.Text = outLine.Data;
                Utilities.log(outLine.Data);
            }));
        }


        /// <summary>
        /// Runs the service executable with "--install" and blocks until it exits, then waits one
        /// second before checking whether the service name is installed. If it is not, it shows the
        /// install-failed text (unless beingReinstalled) and a message box, and returns false. If
        /// it is, it waits another second and returns true. A null varglobal.sc only skips the
        /// success log and label. Exceptions show the critical box and return false.
        /// </summary>
        private bool install_service(bool beingReinstalled)
        {
            Utilities.log("Installing service...");
            string serviceExeFilename = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "IxlebexCAsvc.exe");
            Process proc__install = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = serviceExeFilename,
                    Arguments = "--install",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                    Verb = "runas"
                }
            };
            proc__install.OutputDataReceived += new DataReceivedEventHandler(SortOutputHandler);
            proc__install.ErrorDataReceived += new DataReceivedEventHandler(SortErrorHandler);
            try
            {
                Cursor = Cursors.Wait;
                proc__install.Start();
                proc__install.BeginOutputReadLine();
                proc__install.BeginErrorReadLine();
                proc__install.WaitForExit();
                System.Threading.Thread.Sleep(1000);
                if (Utilities.IsServiceInstalled("QuadaLio"))
                {
                    System.Threading.Thread.Sleep(1000);
                    if (GetSvcStatus(varglobal.sc) != null)
                    {
                        Utilities.log("Service has been installed correctly.");
                        // beingReinstalled is true only for the reinstall button, which keeps the
                        // progress label for stderr and its own flow.
                        if (!beingReinstalled)
                        {
                            register_progress_textBlock.Text = Properties.Resources.registerLabel_serviceInstall_resultOK;
                        }
                    }
                }
                else
                {
                    if (!beingReinstalled)
                    {
                        register_progress_textBlock.Text = Properties.Resources.registerLabel_serviceInstall_resultKO;
                    }
                    System.Windows.Forms.MessageBox.Show(Properties.Resources.MboxText_error_serviceInstallation, Properties.Resources.MboxHeader_error_service_installation, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                    Cursor = Cursors.Arrow;
                    return false;
                }
                Cursor = Cursors.Arrow;
                return true;
            }
            catch (Exception ex)
            {
                Cursor = Cursors.Arrow;
                System.Windows.Forms.MessageBox.Show(Properties.Resources.MboxText_error_critical, Properties.Resources.MboxHeader_error_critical, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                Utilities.log(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Only changes the in-memory flag and enables or disables the proxy fields. Nothing
        /// reaches the INI file until conn_sett_confirm_Click.
        /// </summary>
        private void use_proxy_checkBox_Click(object sender, RoutedEventArgs e)
        {
            if (use_proxy_checkBox.IsChecked == true)
            {
                varglobal.use_proxy = true;
                proxy_address_textBox.IsEnabled = true;
                proxy_port_textBox.IsEnabled = true;
                useCredentialsProxy_checkBox.IsEnabled = true;
            }
            else
            {
                varglobal.use_proxy = false;
                proxy_address_textBox.IsEnabled = false;
                proxy_port_textBox.IsEnabled = false;
                useCredentialsProxy_checkBox.IsEnabled = false;
            }
        }

        /// <summary>
        /// use_proxy is written with bool.ToString(), giving "True" or "False", which
        /// RefreshVarGlobal reads back as TRUE. The credentials are written only when the box is
        /// checked; unchecking it already cleared them in useCredentialsProxy_checkBox_Click.
        /// Address and port are also kept in varglobal so conn_sett_discard_Click can restore them.
        /// </summary>
        private void conn_sett_confirm_Click(object sender, RoutedEventArgs e)
        {
            varglobal.ini.IniWriteValue("CONNECTION_SETTINGS", "use_proxy", varglobal.use_proxy.ToString());
            varglobal.ini.IniWriteValue("CONNECTION_SETTINGS", "proxy_address", proxy_address_textBox.Text);
            varglobal.ini.IniWriteValue("CONNECTION_SETTINGS", "proxy_port", proxy_port_textBox.Text);
            if(useCredentialsProxy_checkBox.IsChecked == true)
            {
                varglobal.ini.IniWriteValue("CONNECTION_SETTINGS", "UseCredentials", "YES");
                varglobal.ini.IniWriteValue("CONNECTION_SETTINGS", "username", usernameProxy_textBox.Text);
                varglobal.ini.IniWriteValue("CONNECTION_SETTINGS", "pass", passwordProxy_textBox.Text);
            }

            varglobal.proxy_address = proxy_address_textBox.Text;
            varglobal.proxy_port = proxy_port_textBox.Text;
        }

        /// <summary>
        /// Disables address and port only; the credentials checkbox is enabled or disabled by
        /// use_proxy_checkBox_Click.
        /// </summary>
        private void use_proxy_checkBox_Unchecked(object sender, RoutedEventArgs e)
        {
            varglobal.use_proxy = false;
            proxy_address_textBox.IsEnabled = false;
            proxy_port_textBox.IsEnabled = false;
        }

        /// <summary>
        /// Restores the boxes from the values this window stores in conn_sett_confirm_Click. Before
        /// any confirm in this session, those may not match what checkConnectionSettings loaded
        /// from the INI file.
        /// </summary>
        private void conn_sett_discard_Click(object sender, RoutedEventArgs e)
        {
            proxy_address_textBox.Text = varglobal.proxy_address;
            proxy_port_textBox.Text = varglobal.proxy_port;
        }

        /// <summary>
        /// Runs the full join: a blacklist check, writing the machine identity and notes, making
        /// sure the service is installed and started, a license and workgroup check, the login, the
        /// workgroup link, and finally registration. The fast-deploy flag is copied locally and
        /// cleared in varglobal, so a later manual click takes the normal path. firstRun is set to
        /// "no" at once, so a failed automatic attempt is not repeated on the next launch.
        /// </summary>
        private async void registerPC_button_Click(object sender, RoutedEventArgs e)
        {
            Registering = true;
            varglobal.ini.IniWriteValue("SETUP", "firstRun", "no");
            bool fastDeploy = varglobal.fast_deploy;
            varglobal.fast_deploy = false;
            this.registerPC_button.IsEnabled = false;
            string ws_output;
            try
            {
                // An IHS_REFRESH status of "BL", in any case, stops before anything is written and
                // marks the PC blacklisted in the UI.
                if (varglobal.ini.IniReadValue("IHS_REFRESH", "status", "").ToUpper() == "BL")
                {
                    System.Windows.Forms.MessageBox.Show(Properties.Resources.MboxText_error_joiningconsole_BL, Properties.Resources.MboxHeader_error_joinconsole, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                    register_progress_textBlock.Text = Properties.Resources.registerLabel_pc_blacklisted;
                    pc_status_textBlock.Text = "Blacklisted";
                    this.registerPC_button.IsEnabled = true;
                    Registering = false;
                    return;
                }

                string macAddr = Utilities.GetMacAddress();
                varglobal.ini.IniWriteValue("SETTINGS", "mac_address", Utilities.MacAddressFormatter(macAddr));

                // The registry-based machine GUID and the MAC address are stored before
                // registration, which identifies the PC by them ("MachineError" below). Notes come
                // from the fast-deploy value or the trimmed notes box.
                string machine_guid = Utilities.ReadConsoleRegKey();
                varglobal.ini.IniWriteValue("SETTINGS", "machine_guid", machine_guid);
                Utilities.log("Fastdeploynotes: " + varglobal.fastDeployNotes);
                string notes = fastDeploy ? varglobal.fastDeployNotes : this.note_textBox.Text.Trim();
                varglobal.ini.IniWriteValue("SETTINGS", "pc_notes", notes);
            }
            catch (Exception ex)
            {
                Utilities.log("Message: " + ex.Message);
                Utilities.log("StackTrace: " + ex.StackTrace);
                Utilities.log("InnerException: " + ex.InnerException);
                System.Windows.Forms.MessageBox.Show(Properties.Resources.MboxText_error_critical, Properties.Resources.MboxHeader_error_critical, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                register_progress_textBlock.Text = Properties.Resources.MboxText_error_critical;
                this.registerPC_button.IsEnabled = true;
                Registering = false;
                return;
            }
            try
            {

                // When the service is missing and the process is not elevated,
                // RestartAsAdministrator is called and this handler goes on to the stopped/paused
                // check. When elevated, the service is installed and started, and any failure ends
                // the handler with the buttons and the flag restored.
                bool serv = Utilities.IsServiceInstalled("QuadaLio");

                if (!serv)
                {
                    Utilities.log("Service is not installed. It will be installed automatically...");

                    if (!Utilities.IsAdministrator())
                    {
                        string retval = Utilities.RestartAsAdministrator();
                    }
                    else
                    {
                        register_progress_textBlock.Text = Properties.Resources.registerLabel_serviceInstall_starting;
                        if (install_service(false))
                        {
                            servicestatus_textBlock.Text = IsServiceRunning(varglobal.sc);
                            try
                            {
                                // Started only if it is neither Running nor StartPending after the
                                // install. The two-second sleep gives it time before the status
                                // label is read again.
                                if (GetServiceStatus(varglobal.sc) != ServiceControllerStatus.Running && GetServiceStatus(varglobal.sc) != ServiceControllerStatus.StartPending)
                                {
                                    varglobal.sc.Start();
                                    System.Threading.Thread.Sleep(2000);
                                    servicestatus_textBlock.Text = IsServiceRunning(varglobal.sc);
                                }
                            }
                            catch(Exception ex)
                            {
                                Utilities.log("Message: " + ex.Message);
                                Utilities.log("StackTrace: " + ex.StackTrace);
                                Utilities.log("InnerException: " + ex.InnerException);
                                System.Windows.Forms.MessageBox.Show(Properties.Resources.MboxText_error_startingservice, Properties.Resources.MboxHeader_error_joinconsole, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                                register_progress_textBlock.Text = Properties.Resources.registerLabel_service_errorStarting;
                                this.registerPC_button.IsEnabled = true;
                                Registering = false;
                                return;
                            }
                        }
                        else
                        {
                            System.Windows.Forms.MessageBox.Show(Properties.Resources.MboxText_error_serviceInstallation, Properties.Resources.MboxHeader_error_joinconsole, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                            register_progress_textBlock.Text = Properties.Resources.registerLabel_serviceInstall_error;
                            this.registerPC_button.IsEnabled = true;
                            Registering = false;
                            return;
                        }
                    }
                }

                // Uses the English names from GetSvcStatus, so the check does not depend on the UI
                // language. A Stopped or Paused service is started, with a two-second wait on the
                // UI thread.
                if (GetSvcStatus(varglobal.sc) == "Stopped" || GetSvcStatus(varglobal.sc) == "Paused")
                {
                    try
                    {
                        varglobal.sc.Start();
                        System.Threading.Thread.Sleep(2000);
                    }
                    catch (Exception ex)
                    {
                        Utilities.log("Message: " + ex.Message);
                        Utilities.log("StackTrace: " + ex.StackTrace);
                        Utilities.log("InnerException: " + ex.InnerException);
                        System.Windows.Forms.MessageBox.Show(Properties.Resources.MboxText_error_startingservice, Properties.Resources.MboxHeader_error_joinconsole, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                        register_progress_textBlock.Text = Properties.Resources.registerLabel_service_errorStarting;
                        this.registerPC_button.IsEnabled = true;
                        Registering = false;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.log("Message: " + ex.Message);
                Utilities.log("StackTrace: " + ex.StackTrace);
                Utilities.log("InnerException: " + ex.InnerException);
                System.Windows.Forms.MessageBox.Show(Properties.Resources.MboxText_error_critical, Properties.Resources.MboxHeader_error_critical, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                register_progress_textBlock.Text = Properties.Resources.MboxText_error_critical;
                this.registerPC_button.IsEnabled = true;
                Registering = false;
                return;
            }

               
            

            varglobal.ini.IniWriteValue("IHS_REFRESH", "path", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

            register_progress_textBlock.Text = Properties.Resources.registerLabel_pc_joining;

            // Both boxes are checked before any network login. On fast deploy, the constructor has
            // already copied the fast-deploy license and workgroup into them.
            if (!RegisterPC.CheckLicense_WG(consolelicense_textBox.Text, wg_name_textBox.Text))
            {
                System.Windows.Forms.MessageBox.Show(Properties.Resources.MboxText_error_invalidLicenseOrWorkgroup, Properties.Resources.MboxHeader_error_joinconsole, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                register_progress_textBlock.Text = Properties.Resources.registerLabel_invalid_license_wg;
                this.registerPC_button.IsEnabled = true;
                Registering = false;
                return;
            }
            // Login is skipped when ACCESS/Logged is already "YES", unless this is fast deploy. On
            // fast deploy the license is copied into the box, so the "OK" branch stores the
            // fast-deploy value as the license.
            if (varglobal.ini.IniReadValue("ACCESS", "Logged", "").ToUpper() != "YES" || fastDeploy == true)
            {
                string login = await RegisterPC.LicenseLogin((fastDeploy) ? varglobal.fastDeployLicense : consolelicense_textBox.Text.Trim());

                if (fastDeploy)
                {
                    consolelicense_textBox.Text = varglobal.fastDeployLicense;
                }
                switch (login)
                {
                    case "OK":
                        varglobal.ini.IniWriteValue("ACCESS", "license", this.consolelicense_textBox.Text);
                        register_progress_textBlock.Text = Properties.Resources.registerLabel_login_OK;
                        break;
                    case "ERR":
                        System.Windows.Forms.MessageBox.Show(Properties.Resources.MboxText_error_connectionWebConsole, Properties.Resources.MboxHeader_error_connection, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                        register_progress_textBlock.Text = Properties.Resources.registerLabel_error_connection;
                        this.registerPC_button.IsEnabled = true;
                        Registering = false;
                        return;
                    case "SERVICE_EXCEPTION":
                        System.Windows.Forms.MessageBox.Show(Properties.Resources.MboxText_error_connectionWebConsole_service, Properties.Resources.MboxHeader_error_connection, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                        register_progress_textBlock.Text = Properties.Resources.registerLabel_error_connection;
                        this.registerPC_button.IsEnabled = true;
                        Registering = false;
                        return;
                    case "NotFound":
                        System.Windows.Forms.MessageBox.Show(Properties.Resources.MboxText_error_licenseNotFound, Properties.Resources.MboxHeader_error_connection, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                        register_progress_textBlock.Text = Properties.Resources.registerLabel_license_notfound;
                        this.registerPC_button.IsEnabled = true;
                        Registering = false;
                        return;
                    default:
                        System.Windows.Forms.MessageBox.Show(Properties.Resources.MboxText_error_critical, Properties.Resources.MboxHeader_error_critical, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                        register_progress_textBlock.Text = Properties.Resources.genericLabel_criticalError;
                        this.registerPC_button.IsEnabled = true;
                        Registering = false;
                        return;
                }
            }

            // WorkgroupLink returns a status string. "Created" and "OK" both go on, re-reading
            // id_workgroup from the INI file so the in-memory copy matches the file after the
            // call. "NotFound", "BadRequest" and any other value stop with a message and restore
            // the button and the flag.
            ws_output = await RegisterPC.WorkgroupLink((fastDeploy) ? varglobal.fastDeployWorkgroup : this.wg_name_textBox.Text.Trim());
            if (fastDeploy)
            {
                wg_name_textBox.Text = varglobal.fastDeployWorkgroup;
            }
            switch (ws_output)
            {
                case "Created":
                    Utilities.log("Workgroup named \"" + this.wg_name_textBox.Text + "\" did not exist, so it will be created");
                    Utilities.log("Workgroup named \"" + this.wg_name_textBox.Text + "\" created successfully");
                    register_progress_textBlock.Text = Properties.Resources.registerLabel_workgroupCreated;
                    varglobal.id_workgroup = varglobal.ini.IniReadValue("SETTINGS", "id_workgroup", "");
                    break;

                case "OK":

                    Utilities.log("The \"" + wg_name_textBox.Text + "\" Workgroup already exists, the pc will be associated to it in this registration.");
                    register_progress_textBlock.Text = Properties.Resources.registerLabel_workgroupSet;
                    Utilities.log("Workgroup set for registration is \"" + wg_name_textBox.Text + "\"");
                    varglobal.id_workgroup = varglobal.ini.IniReadValue("SETTINGS", "id_workgroup", "");
                    break;

                case "NotFound":
                    System.Windows.Forms.MessageBox.Show(Properties.Resources.MboxText_wg_inactive, Properties.Resources.MboxHeader_error_joinconsole, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                    register_progress_textBlock.Text = Properties.Resources.MboxText_wg_inactive;
                    this.registerPC_button.IsEnabled = true;
                    Registering = false;
                    return;

                case "BadRequest":
                    System.Windows.Forms.MessageBox.Show(Properties.Resources.registerLabel_workgroupSet_Error, Properties.Resources.MboxHeader_error_joinconsole, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                    register_progress_textBlock.Text = Properties.Resources.registerLabel_workgroupSet_Error;
                    this.registerPC_button.IsEnabled = true;
                    Registering = false;
                    return;
                default:
                    Utilities.log("There were errors during the creation of the workgroup named \"" + wg_name_textBox.Text + "\".");
                    System.Windows.Forms.MessageBox.Show(Properties.Resources.registerLabel_workgroupSet_Error, Properties.Resources.MboxHeader_error_joinconsole, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                    register_progress_textBlock.Text = Properties.Resources.registerLabel_workgroupSet_Error;
                    this.registerPC_button.IsEnabled = true;
                    Registering = false;
                    return;

            }
            // Only "Created" and "OK" mark the PC as registered, in both the INI file and memory,
            // show it as joined and lock the license box. The other results show a message and
            // leave the registration state as it was. varglobal.first_run still holds the startup
            // value here, because the earlier INI write does not change it, so automatic first-run
            // and fast-deploy joins show no success boxes.
            ws_output = await RegisterPC.Register();
            switch (ws_output)
            {

                case "Created":
                    Utilities.log("PC created and registered correctly.");
                    if (!varglobal.first_run && !fastDeploy)
                    {
                        System.Windows.Forms.MessageBox.Show(Properties.Resources.MboxText_pc_registration_Created, Properties.Resources.MboxHeader_connection_OK, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                    }
                    register_progress_textBlock.Text = Properties.Resources.registerLabel_pc_created;
                    varglobal.ini.IniWriteValue("ACCESS", "Registered", "YES");
                    pc_status_textBlock.Text = Properties.Resources.pcstatus_valueJoined;
                    consolelicense_textBox.IsReadOnly = true;
                    varglobal.IsRegistered = "YES";
                    break;
                case "OK":
                    Utilities.log("PC registered correctly.");

                    if (!varglobal.first_run && !fastDeploy)
                    {
                        System.Windows.Forms.MessageBox.Show(Properties.Resources.MboxText_pc_registration_Joined, Properties.Resources.MboxHeader_connection_OK, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                    }
                    register_progress_textBlock.Text = Properties.Resources.MboxText_pc_registration_Joined;
                    varglobal.ini.IniWriteValue("ACCESS", "Registered", "YES");
                    pc_status_textBlock.Text = Properties.Resources.pcstatus_valueJoined;
                    consolelicense_textBox.IsReadOnly = true;
                    varglobal.IsRegistered = "YES";
                    break;

                case "BadRequest":
                    Utilities.log("There were errors during the creation of pc, Max Number of pc reached or invalid model submitted.");
                    System.Windows.Forms.MessageBox.Show(Properties.Resources.MboxText_pc_maxnumber_computers, Properties.Resources.MboxHeader_error_joinconsole, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                    register_progress_textBlock.Text = Properties.Resources.MboxText_pc_maxnumber_computers;
                    break;

                case "MachineError":
                    Utilities.log("Errors while identifying the pc. Check MachineGuid and/or MacAddress.");
                    register_progress_textBlock.Text = Properties.Resources.registerLabel_pc_identification;
                    break;

                default:
                    Utilities.log("There were errors during the creation and/or registration of the pc.");
                    System.Windows.Forms.MessageBox.Show(Properties.Resources.MboxText_pc_registration_error, Properties.Resources.MboxHeader_error_joinconsole, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                    register_progress_textBlock.Text = Properties.Resources.MboxText_pc_registration_error;
                    break;

            }
            // Reached after every register result, success or not. RefreshVarGlobal reloads what
            // the steps above wrote, and the balloon reports the final service and joined state.
            this.registerPC_button.IsEnabled = true;
            Registering = false;
            varglobal.first_run = false;
            RefreshVarGlobal();
            nIcon.ShowBalloonTip(2500, "GardeLin", Properties.Resources.serviceText + " " + IsServiceRunning(varglobal.sc) + " - " + (varglobal.IsRegistered == "YES" ? Properties.Resources.pcstatus_valueJoined : Properties.Resources.pcstatus_valueNotJoined), System.Windows.Forms.ToolTipIcon.Info);

        }

        private void registerPC_button_Initialized(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Runs during InitializeComponent with the license already loaded by RefreshVarGlobal,
        /// capped at 32 characters. A registered PC gets a read-only box, and only DoReset makes it
        /// editable again.
        /// </summary>
        private void consolelicense_textBox_Initialized(object sender, EventArgs e)
        {
            consolelicense_textBox.IsEnabled = true;
            consolelicense_textBox.IsReadOnly = false;
            consolelicense_textBox.MaxLength = 32;
            consolelicense_textBox.Text = varglobal.license;
            if (varglobal.IsRegistered == "YES")
            {
                consolelicense_textBox.IsReadOnly = true;

            }
        }


       


        /// <summary>
        /// DragMove lets the custom title bar move the window; WPF requires the left button to be
        /// pressed when it is called.
        /// </summary>
        private void PART_TITLEBAR_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        /// <summary>
        /// Both title-bar buttons send the window to the tray rather than closing or minimizing it
        /// normally.
        /// </summary>
        private void PART_CLOSE_Click(object sender, RoutedEventArgs e)
        {
            MinimizeApp("-minimized");
        }
        private void PART_MINIMIZE_Click(object sender, RoutedEventArgs e)
        {
            MinimizeApp("-minimized");
        }

        private void pc_name_textBlock_Initialized(object sender, EventArgs e)
        {
            pc_name_textBlock.Text = varglobal.computer_name;
        }

        /// <summary>
        /// Runs on every visibility change, when hiding as well as showing, and centers the window
        /// on the primary work area by the same formula as NIcon_DoubleClick.
        /// </summary>
        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            double screenheight = SystemParameters.FullPrimaryScreenHeight;
            double screenwidth = SystemParameters.FullPrimaryScreenWidth;

            Top = (screenheight - this.Height) / 2;
            Left = (screenwidth - this.Width) / 2;
           
        }

        private void change_wg_name_button_Initialized(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Passes null key or null values to IniWriteValue for the ACCESS section and for the
        /// workgroup id, name and notes keys in SETTINGS. It does not touch varglobal or the
        /// controls.
        /// </summary>
        private void DoSoftReset()
        {
            varglobal.ini.IniWriteValue("ACCESS", null, null);
            varglobal.ini.IniWriteValue("SETTINGS", "id_workgroup", null);
            varglobal.ini.IniWriteValue("SETTINGS", "wg_name", null);
            varglobal.ini.IniWriteValue("SETTINGS", "pc_notes", null);
        }

        /// <summary>
        /// Clears the ACCESS and SETTINGS sections in the INI file through null writes, empties and
        /// unlocks the license and workgroup fields, and sets IsRegistered to "NO". That stops the
        /// startup workgroup load and the settings-tab refresh. The other varglobal fields keep
        /// their old values until RefreshVarGlobal runs again.
        /// </summary>
        private void DoReset()
        {
            varglobal.ini.IniWriteValue("ACCESS", null, null);
            varglobal.ini.IniWriteValue("SETTINGS", null, null);
            consolelicense_textBox.Text = "";
            wg_name_textBox.Text = "";
            registerPC_button.IsEnabled = true;
            wg_name_textBox.IsEnabled = true;
            consolelicense_textBox.IsReadOnly = false;
            varglobal.IsRegistered = "NO";
        }

        /// <summary>
        /// A reset runs only after the user answers Yes; No leaves everything as it is.
        /// </summary>
        private void reset_button_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(Properties.Resources.MboxText_resetButton_dialog,
                                                       Properties.Resources.MboxHead_resetButton_dialog,
                                                          System.Windows.Forms.MessageBoxButtons.YesNo,
                                                          System.Windows.Forms.MessageBoxIcon.Asterisk);
            if(result == System.Windows.Forms.DialogResult.Yes)
            {
                DoReset();
            }
        }

        /// <summary>
        /// A checked box writes the executable path plus " -Iconize" under the app's name in
        /// varglobal.rkApp, so an automatic start goes straight to the tray. Unchecking deletes the
        /// value; the false argument means a missing value raises no exception. The INI file keeps
        /// a matching YES or NO.
        /// </summary>
        private void runAtStartup_checkBox_Click(object sender, RoutedEventArgs e)
        {
            if(runAtStartup_checkBox.IsChecked == true)
            {
                varglobal.rkApp.SetValue(varglobal.registryKeyAppName, Assembly.GetExecutingAssembly().Location + " -Iconize");
                varglobal.ini.IniWriteValue("EXE", "RunAtStartup", "YES");
            }
            else
            {
                varglobal.rkApp.DeleteValue(varglobal.registryKeyAppName, false);
                varglobal.ini.IniWriteValue("EXE", "RunAtStartup", "NO");
            }
        }

        /// <summary>
        /// Only the INI file is updated. Bgw_DoWork re-reads the key before each download, so the
        /// change takes effect without a restart.
        /// </summary>
        private void useBetaChannel_checkBox_Click(object sender, RoutedEventArgs e)
        {
            if(useBetaChannel_checkBox.IsChecked == true)
            {
                varglobal.ini.IniWriteValue("SERVICE", "useBetaChannel", "YES");
            }
            else
            {
                varglobal.ini.IniWriteValue("SERVICE", "useBetaChannel", "NO");
            }
        }

        /// <summary>
        /// Checking it enables the credential fields and saves "YES". Unchecking it also erases the
        /// stored username and password. A null IsChecked, from a three-state box, matches neither
        /// branch.
        /// </summary>
        private void useCredentialsProxy_checkBox_Click(object sender, RoutedEventArgs e)
        {
            if(useCredentialsProxy_checkBox.IsChecked == true)
            {
                usernameProxy_textBox.IsEnabled = true;
                passwordProxy_textBox.IsEnabled = true; 
                varglobal.ini.IniWriteValue("CONNECTION_SETTINGS", "UseCredentials", "YES");
            }
            if(useCredentialsProxy_checkBox.IsChecked == false)
            {
                usernameProxy_textBox.IsEnabled = false;
                passwordProxy_textBox.IsEnabled = false;
                varglobal.ini.IniWriteValue("CONNECTION_SETTINGS", "UseCredentials", "NO");
                varglobal.ini.IniWriteValue("CONNECTION_SETTINGS", "username", "");
                varglobal.ini.IniWriteValue("CONNECTION_SETTINGS", "pass", "");
            }
        }

        /// <summary>
        /// Sets the checkbox from the flag loaded by RefreshVarGlobal; it must run after
        /// InitializeComponent.
        /// </summary>
        private void checkBetaChannelEnabled()
        {
            if(varglobal.useBetaChannel)
            {
                useBetaChannel_checkBox.IsChecked = true;
            }
            else
            {
                useBetaChannel_checkBox.IsChecked = false;
            }
        }

        /// <summary>
        /// Fills the proxy fields from the INI file and sets both checkboxes from the flags loaded
        /// by RefreshVarGlobal. The username is loaded when credentials are in use, but the
        /// password box is not filled.
        /// </summary>
        private void checkConnectionSettings()
        {
            proxy_address_textBox.Text = varglobal.ini.IniReadValue("CONNECTION_SETTINGS", "proxy_address", "");
            proxy_port_textBox.Text = varglobal.ini.IniReadValue("CONNECTION_SETTINGS", "proxy_port", "");
            if (varglobal.use_proxy) 
            {   
                use_proxy_checkBox.IsChecked = true;
                if (varglobal.use_credentials_proxy) 
                {   
                    useCredentialsProxy_checkBox.IsChecked = true;
                    usernameProxy_textBox.Text = varglobal.ini.IniReadValue("CONNECTION_SETTINGS", "username", "");           
                }
                else
                {
                    useCredentialsProxy_checkBox.IsChecked = false;                   
                }
            }
            else
            {
                use_proxy_checkBox.IsChecked = false;
                useCredentialsProxy_checkBox.IsChecked = false;
            }


        }

        private void servicestatus_textBlock_Initialized(object sender, EventArgs e)
        {
            // Shows the status text taken in the constructor just before InitializeComponent;
            // later updates come from the tab handler and the service buttons.
            servicestatus_textBlock.Text = varglobal.service_status;
        }

        /// <summary>
        /// DoWork downloads on a worker thread. RunWorkerCompleted then runs on the UI thread and
        /// starts the installer through RunUpdate.
        /// </summary>
        private void update_button_Click(object sender, RoutedEventArgs e)
        {
            bgw = new BackgroundWorker();
            bgw.DoWork += Bgw_DoWork;
            bgw.RunWorkerAsync();
            bgw.RunWorkerCompleted += Bgw_RunWorkerCompleted;
         }

        /// <summary>
        /// RunUpdate blocks until the installer exits. The progress bar and text are then cleared
        /// here as well as inside RunUpdate.
        /// </summary>
        private void Bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            RunUpdate();
            update_progressBar.Visibility = Visibility.Hidden;
            updateProgress_textBlock.Text = "";
        }

        /// <summary>
        /// Picks the beta or the stable installer name from the freshly read INI flag and saves it
        /// under IxlebexHubServiceProgramData_path by plain concatenation, so that path must end
        /// with a separator. The SecurityProtocol setting enables TLS 1.1 and 1.2 for the whole
        /// process. The empty loop keeps DoWork running until the WebClient is no longer busy, so
        /// RunWorkerCompleted fires only after the download has ended.
        /// </summary>
        private void Bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            string urlpath = @"https://updates.example/download/";
            string filename = "SetupGardeLin.exe";
            string filenameBETA = "SetupGardeLinBT.exe";
            WebClient downloader = new WebClient();
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            downloader.DownloadFileCompleted += new AsyncCompletedEventHandler(Downloader_DownloadFileCompleted);
            downloader.DownloadProgressChanged += new DownloadProgressChangedEventHandler(Downloader_DownloadProgressChanged);
            varglobal.useBetaChannel = varglobal.ini.IniReadValue("SERVICE", "useBetaChannel", "").ToUpper() == "YES";
            if (varglobal.useBetaChannel)
            {
                Utilities.log("Downloading beta version...");
                downloader.DownloadFileAsync(new Uri(urlpath + filenameBETA), varglobal.IxlebexHubServiceProgramData_path + filenameBETA);
            }
            else
            {
                downloader.DownloadFileAsync(new Uri(urlpath + filename), varglobal.IxlebexHubServiceProgramData_path + filename);

            }
            while (downloader.IsBusy) { ;}        

        }
        /// <summary>
        /// Same pattern as Bgw_DoWork for any URL. The second argument is used as the full
        /// destination file path, not a folder, and the call blocks until the download is finished.
        /// </summary>
        public void DownloadFile(string sourceUrl, string targetFolder)
        {
            var webClient = new WebClient();

            webClient.DownloadFileCompleted += Downloader_DownloadFileCompleted;
            webClient.DownloadProgressChanged += Downloader_DownloadProgressChanged;
            webClient.DownloadFileAsync(new Uri(sourceUrl), targetFolder);
            while (webClient.IsBusy) { ; }
        }

        /// <summary>
        /// Only logs the result. RunUpdate still runs after a failed download and will try to start
        /// whatever file is at the installer path.
        /// </summary>
        private void Downloader_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                Utilities.log("Update downloaded successfully.");
            }
            else { Utilities.log("Errors during the download of the update."); Utilities.log(e.Error.Message); Utilities.log(e.Error.StackTrace); Utilities.log(e.Error.InnerException == null ? "" : e.Error.InnerException.Message); }
        }

        private async void Downloader_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            //While the downloading happens keep the global updated on the downloader progress.
            varglobal.update_progress = e.ProgressPercentage;
            // Progress events can arrive off the UI thread, so the progress bar and text are
            // updated through the dispatcher. Example: 1048576 of 5242880 bytes gives
            // ProgressPercentage 20 and the text "1048576/5242880"; TotalBytesToReceive is -1 when
            // the server sends no length.
            varglobal.update_bytesTransf = e.BytesReceived.ToString();
            await this.Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                update_progressBar.Visibility = Visibility.Visible;
                update_progressBar.Value = e.ProgressPercentage;
                updateProgress_textBlock.Text = e.BytesReceived.ToString() + "/" + e.TotalBytesToReceive;

            }));

        }

        /// <summary>
        /// Starts the installer chosen by the same beta flag as the download, with the "runas"
        /// verb, and blocks the UI thread until it exits. A failure to start, such as a missing
        /// file or a declined elevation, shows the critical box and resets the progress display.
        /// </summary>
        private void RunUpdate()
        {
            try
            {
                Process proc_update = new Process();
                proc_update.StartInfo.FileName = varglobal.useBetaChannel ? (varglobal.IxlebexHubServiceProgramData_path + "SetupGardeLinBT.exe") : (varglobal.IxlebexHubServiceProgramData_path + "SetupGardeLin.exe");
                proc_update.StartInfo.Verb = "runas";
                proc_update.Start();
                proc_update.WaitForExit();
                update_progressBar.Visibility = Visibility.Hidden;
                updateProgress_textBlock.Text = "";
                Utilities.log("IxlebexHubService Service and GUI update wizard closed.");

            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(Properties.Resources.MboxText_error_critical, Properties.Resources.MboxHeader_error_critical, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                update_progressBar.Visibility = Visibility.Hidden;
                updateProgress_textBlock.Text = "";
                Utilities.log(ex.Message);
            }
        }
        /// <summary>
        /// Forces a measure and arrange pass once the window is loaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.UpdateLayout();
        }

        /// <summary>
        /// When the process is not elevated, RestartAsAdministrator is called, and one specific
        /// return value ends the handler at once. Otherwise the service is uninstalled if present
        /// and installed again with beingReinstalled = true, whose result is not checked, and then
        /// started. Any exception on the way, including one from Start, shows the critical box and
        /// resets the cursor.
        /// </summary>
        private void reinstallservice_button_Click(object sender, RoutedEventArgs e)
        {
            Utilities.log("Reinstall procedure called from button");
            try
            {
                string retvalue = "";
                if (!Utilities.IsAdministrator())
                {
                    retvalue = Utilities.RestartAsAdministrator();
                }
                if(retvalue == "-2147467259")
                {
                    return;
                }
                string serviceExeFilename = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "IxlebexCAsvc.exe");

                if (Utilities.IsServiceInstalled("QuadaLio"))
                {
                    Utilities.log("Service found, preparing to uninstall");
                    Process proc__uninstall = new Process
                    {
                        StartInfo = new ProcessStartInfo
                        {
                            FileName = serviceExeFilename,
                            Arguments = "--uninstall",
                            UseShellExecute = false,
                            RedirectStandardOutput = true,
                            RedirectStandardError = true,
                            CreateNoWindow = true,
                            Verb = "runas"
                        }
                    };
                    proc__uninstall.OutputDataReceived += new DataReceivedEventHandler(SortOutputHandler);
                    proc__uninstall.ErrorDataReceived += new DataReceivedEventHandler(SortErrorHandler);
                    Cursor = Cursors.Wait;
                    proc__uninstall.Start();
                    proc__uninstall.BeginOutputReadLine();
                    proc__uninstall.BeginErrorReadLine();
                    proc__uninstall.WaitForExit();
                    Cursor = Cursors.Arrow;
                    if (!Utilities.IsServiceInstalled("QuadaLio"))
                    {
                        Utilities.log("Service uninstalled correctly");
                    }
                    else
                    {
                        Utilities.log("Errors while uninstalling the service. IxlebexCAsvc is still running");
                        IsServiceRunning(varglobal.sc);
                    }
                }
                Utilities.log("Service will now be reinstalled");
                install_service(true);
                IsServiceRunning(varglobal.sc);
                varglobal.sc.Start();
                servicestatus_textBlock.Text = IsServiceRunning(varglobal.sc);
            }
            catch (Exception ex)
            {
                Cursor = Cursors.Arrow;
                System.Windows.Forms.MessageBox.Show(Properties.Resources.MboxText_error_critical, Properties.Resources.MboxHeader_error_critical, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                Utilities.log(ex.Message);
            }
               
        }  
        /// <summary>
        /// language_selector maps the stored language name to a combo index here and, in the
        /// opposite direction, an index to a name in the selection handler.
        /// </summary>
        private void language_comboBox_Initialized(object sender, EventArgs e)
        {
            language_comboBox.SelectedIndex = Utilities.language_selector(varglobal.ini.IniReadValue("LANGUAGE", "current_language", ""));
        }

        /// <summary>
        /// After startup, choosing a language saves it, launches a new instance of the same
        /// executable with "-Show" and ends this one with code 0, so the new process loads the
        /// resources for the new language. The tray icon is disposed first so it does not linger in
        /// the notification area after exit.
        /// </summary>
        private void language_comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!varglobal.starting)
            {
                varglobal.ini.IniWriteValue("LANGUAGE", "current_language", Utilities.language_selector(language_comboBox.SelectedIndex));
                System.Diagnostics.Process.Start(System.Windows.Application.ResourceAssembly.Location, "-Show");

                nIcon.Dispose();
                System.Environment.Exit(0);
            }
        }

        /// <summary>
        /// Stops the timer while it works and turns it back on at the end. lastCheck uses the
        /// yyyyMMddHHmmss format; when it is missing it is treated as one day ago, so the first
        /// tick qualifies (24 h &gt; 23 h). The reminder balloon appears only when the tray icon is
        /// visible, UPDATE/isUpdated is not "YES", and more than 23 hours have passed; the time is
        /// then saved. With hourly ticks, a check 20 hours after the last one shows nothing.
        /// </summary>
        private void TimerEventProcessor(Object myObject, EventArgs myEventArgs)
        {
            updateTimer.Stop();

            varglobal.isUpdated = varglobal.ini.IniReadValue("UPDATE", "isUpdated", "");

            string lastCheck = varglobal.ini.IniReadValue("UPDATE", "lastCheck", "");
            DateTime lastCheckDT;
            if (!string.IsNullOrEmpty(lastCheck))
            {
                lastCheckDT = DateTime.ParseExact(lastCheck, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            }
            else
            {
                lastCheckDT = DateTime.Now.Subtract(TimeSpan.FromDays(1));
            }

            if (nIcon != null && nIcon.Visible == true && varglobal.isUpdated.ToUpper() != "YES" && ((DateTime.Now - lastCheckDT) > TimeSpan.FromHours(23)))
            {

                nIcon.ShowBalloonTip(3500, "GardeLin", Properties.Resources.agent_version_outOfDate_balloon, System.Windows.Forms.ToolTipIcon.Info);
                varglobal.ini.IniWriteValue("UPDATE", "lastCheck", DateTime.Now.ToString("yyyyMMddHHmmss"));

            }
            
            updateTimer.Enabled = true;
              
        }

        /// <summary>
        /// The HWND exists only from this point, so this is the earliest place to hook the window
        /// procedure.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            source.AddHook(WndProc);
           
        }
        /// <summary>
        /// Message id 9999 from another process makes the window visible and normal-sized. handled
        /// is left false and zero is returned, so every message, this one included, still gets its
        /// default processing.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            const int WM_SHOWME = 9999;

            if (msg == WM_SHOWME)
            {
                Visibility = Visibility.Visible;
                WindowState = WindowState.Normal;
                Utilities.log("BelroZa configuration called from Ixlebex Backup: " + msg);
            }
            return IntPtr.Zero;
        }

        private void version_label_Initialized(object sender, EventArgs e)
        {
            // Shown once at initialisation by combining the localized label with
            // varglobal.application_version.
            version_label.Content = Properties.Resources.versionLabel + " " + varglobal.application_version;
        }

        private void note_textBox_Initialized(object sender, EventArgs e)
        {
            // Capped at 255 characters to match the notes stored at registration, and loaded from
            // SETTINGS/pc_notes.
            note_textBox.MaxLength = 255;
            note_textBox.Text = varglobal.ini.IniReadValue("SETTINGS", "pc_notes", "");
        }

        private async void button_Click(object sender, RoutedEventArgs e)
        {
            // Calls the WCF client from the service reference: it shows the reply to
            // RTMessageAsync("test") and then awaits PTaskAsync. The using block disposes the
            // client after both calls.
            using (var serviceClient = new HS_InterfaceClient())
            {
                MessageBox.Show(await serviceClient.RTMessageAsync("test"));
                await serviceClient.PTaskAsync();
            }
        }

        /// <summary>
        /// Returns culture-independent English names for string checks in the constructor,
        /// install_service and registration, unlike the localized IsServiceRunning. A null
        /// controller gives null, and PausePending or ContinuePending give "Unknown".
        /// </summary>
        private static string GetSvcStatus(ServiceController serv_contr)
        {
            if (serv_contr == null)
            {
                return null;
            }

            serv_contr.Refresh();
            switch (serv_contr.Status)
            {
                case ServiceControllerStatus.Running:
                    return "Running";
                case ServiceControllerStatus.Stopped:
                    return "Stopped";
                case ServiceControllerStatus.Paused:
                    return "Paused";
                case ServiceControllerStatus.StopPending:
                    return "StopPending";
                case ServiceControllerStatus.StartPending:
                    return "StartPending";
                default:
                    return "Unknown";
            }
        }

       
        
    }
}
