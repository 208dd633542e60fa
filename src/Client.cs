/*
 * The main window: it builds its menus and a two-label status bar, then on load logs in through
 * ServiceManager, builds Game.State from the login answer, seeds tenders and connected traders,
 * starts the rate limiter and the REST server, and raises Game.Reset before it enables the Windows
 * menu. Each Windows item reuses the open MDI child of its type or opens one. Colour scheme items
 * apply and save a scheme, and ApplyMenuColorScheme recolours the menus at start and on each
 * settings update. One status label shows the REST server's state; the other shows toast errors
 * until a click or the ten-second timer hides them.
 */
namespace CALLANIX
{
    using System;
    using System.Drawing;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.ExceptionServices;
    using System.Security.Principal;
    using System.ServiceModel;
    using System.Windows.Forms;
    using CALLANIX.Common;
    using CALLANIX.Managers;

    /// <summary>
    /// The main window: an MDI container for the client's windows.
    /// </summary>
    public class Client : BaseForm
    {
        public enum UIState
        {
            INACTIVE,
            ACTIVE
        }

        /// <summary>
        /// Becomes ACTIVE only at the end of a successful OnLoad; after a failed login it stays
        /// INACTIVE.
        /// </summary>
        public UIState CurrentUIState = UIState.INACTIVE;

        private readonly string TraderId;
        /// <summary>
        /// Kept until OnLoad, where ServiceManager.Connect receives it, so no channel opens before
        /// the window loads.
        /// </summary>
        private readonly Func<IClientServiceCallback, IClientService> OpenChannel;

        private MenuStrip mainMenu;
        private ToolStripMenuItem windowsMenu;
        private ToolStripMenuItem colorSchemeMenu;
        private StatusStrip statusStrip;
        private ToolStripStatusLabel statusLabel;
        private ToolStripStatusLabel toastLabel;
        private Timer toastTimer;

        /// <summary>
        /// openChannel opens the channel to the game server, handed the client's callback.
        /// </summary>
        public Client(string traderId, Func<IClientServiceCallback, IClientService> openChannel)
        {
            TraderId = traderId;
            OpenChannel = openChannel;

            InitializeComponent();

            // Each item passes a factory rather than a window, so a window is built only when
            // ShowWindow finds none of that type open; "&&" shows one ampersand in menu text.
            windowsMenu.DropDownItems.Add("Case Files", null, (sender, e) => ShowWindow(() => new CaseFiles(new CALLANIXFormState(WindowType.DefaultWindow))));
            windowsMenu.DropDownItems.Add("Help Files", null, (sender, e) => ShowWindow(() => new HelpFiles(new CALLANIXFormState(WindowType.DefaultWindow))));
            windowsMenu.DropDownItems.Add("Traders && Positions Monitor", null, (sender, e) => ShowWindow(() => new MonitorTradersAndPositions(new CALLANIXFormState(MonitorTradersAndPositions.CALLANIXWindowType))));
            // Stays disabled until OnLoad has logged in and built Game.State; a failed login
            // leaves it disabled.
            windowsMenu.Enabled = false;

            // Each item's Tag holds its scheme, which ApplyMenuColorScheme compares to tick the
            // current one.
            AddColorSchemeItem("Default", ColorSchemeType.DEFAULT_LIGHT);
            AddColorSchemeItem("High Contrast", ColorSchemeType.HIGH_CONTRAST_LIGHT);
            AddColorSchemeItem("Protanopia", ColorSchemeType.PROTANOPIA_LIGHT);
            AddColorSchemeItem("Dark", ColorSchemeType.DEFAULT_DARK);

            // Applied now for the scheme in force at start, and again on each settings update.
            ApplyMenuColorScheme();
            AddClientSettingsUpdateHandler(ApplyMenuColorScheme);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            LoginMessage login;
            try
            {
                // Connect comes before Login, the first call on the channel. Only a FaultException
                // is caught: it shows the message and returns, so the state stays INACTIVE and the
                // Windows menu stays off; other exceptions leave OnLoad uncaught.
                ServiceManager.Connect(OpenChannel);
                login = ServiceManager.Execute(p => p.Login(TraderId));
                Game.State = new GameState(login);
            }
            catch (FaultException ex)
            {
                DialogHelper.ShowError(ex.Message, "Login Failed");
                return;
            }

            // Game.State is set by now, so its trader and case name can go in the title.
            Text = $"CALLANIX - {Game.State.Trader.TraderID} - {Game.State.General.SimulationName}";
            // Tenders open at login are added here; later ones arrive through
            // ClientServiceCallback.AddTender.
            foreach (TenderMessage tender in login.Tenders)
            {
                TenderManager.AddTender(tender.ID, tender.ExpireTick, tender.Ticker, tender.Caption, tender.Price, tender.Volume);
            }
            // VoiceManager's static constructor follows the connected traders and the reset.
            RuntimeHelpers.RunClassConstructor(typeof(VoiceManager).TypeHandle);
            // Reset clears the set, raises Cleared, then raises TradingClientAdded for each ID,
            // with VoiceManager already listening.
            ConnectedTradersManager.Reset(login.ConnectedTraders);

            RateLimitManager.Initialize();
            // Subscribed before Initialize so a change during start-up is shown too;
            // BeginInvokeIfRequired lets the event come from any thread.
            RestServer.StateChanged += (listening, ispublic) => ThreadHelper.BeginInvokeIfRequired(this, ShowRestServerState);
            try
            {
                RestServer.Initialize();
            }
            catch (Exception)
            {
                // RestServer.LastError holds the reason, shown in the status bar.
                ShowRestServerState();
            }

            // Raised only once every piece of state above is in place; then the window is marked
            // active and the windows can be opened.
            Game.RaiseReset();
            CurrentUIState = UIState.ACTIVE;
            windowsMenu.Enabled = true;
        }

        /// <summary>
        /// Shows an error in the status bar until it is clicked, or for ten seconds unless
        /// persistent.
        /// </summary>
        public void ShowToastError(string title, string message, bool persistent)
        {
            toastLabel.Text = $"{title}: {message}";
            toastLabel.ForeColor = ClientSettingsManager.CurrentColorScheme.HighlightDangerForeground;
            toastLabel.BackColor = ClientSettingsManager.CurrentColorScheme.HighlightDangerBackground;
            toastLabel.Visible = true;
            // Stopping before starting restarts the ten-second countdown for each new error, and a
            // persistent error also cancels the pending hide of an earlier one.
            toastTimer.Stop();
            if (!persistent)
                toastTimer.Start();
        }

        private void ShowRestServerState()
        {
            // IsListening picks between the port, the public flag and the saved API key, and the
            // last start-up error.
            statusLabel.Text = RestServer.IsListening
                ? $"REST API on port {RestServer.Instance.Port}{(RestServer.Instance.IsPublic ? " (public)" : "")}, API key {Properties.Settings.Default.APIKey}"
                : $"REST API not running: {RestServer.LastError}";
        }

        /// <summary>
        /// Runs method on the UI thread. What it throws reaches the caller as itself, as under
        /// .NET, where Mono would wrap it in a TargetInvocationException.
        /// </summary>
        public new object Invoke(Delegate method, params object[] args)
        {
            try
            {
                return base.Invoke(method, args);
            }
            catch (TargetInvocationException e)
            {
                // Capture then Throw rethrows the inner exception with its own stack trace, so
                // callers catch its real type.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        public static bool IsAdministrator()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Makes the window with handle child an MDI child of the one with handle parent.
        /// </summary>
        public static void SetParent(int child, int parent)
        {
            ((Form)Control.FromHandle((IntPtr)child)).MdiParent = (Form)Control.FromHandle((IntPtr)parent);
        }

        /// <summary>
        /// Brings the open window of that type to the front, or opens a new one.
        /// </summary>
        private void ShowWindow<T>(Func<T> create) where T : Form
        {
            // Reuses the first open MDI child of type T; create runs only when there is none, and
            // either way the window is shown and brought forward.
            Form window = MdiChildren.OfType<T>().FirstOrDefault() ?? create();
            window.MdiParent = this;
            window.Show();
            window.Activate();
        }

        private void AddColorSchemeItem(string text, ColorSchemeType type)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(text) { Tag = type };
            // The click applies the scheme at once and saves it as its enum number, which the
            // enum's order ties to the saved setting.
            item.Click += (sender, e) =>
            {
                ClientSettingsManager.SetColorScheme(type);
                Properties.Settings.Default.ColorScheme = (int)type;
                Properties.Settings.Default.Save();
            };
            colorSchemeMenu.DropDownItems.Add(item);
        }

        /// <summary>
        /// Checks the current scheme and gives the menus its text colour and the menu bar's
        /// renderer, which drop-downs do not take by themselves.
        /// </summary>
        private void ApplyMenuColorScheme()
        {
            // Every item here came from AddColorSchemeItem, so each is a ToolStripMenuItem with a
            // ColorSchemeType Tag.
            foreach (ToolStripMenuItem item in colorSchemeMenu.DropDownItems)
            {
                item.Checked = (ColorSchemeType)item.Tag == ClientSettingsManager.CurrentColorScheme.Type;
            }

            foreach (ToolStripMenuItem menu in mainMenu.Items)
            {
                menu.ForeColor = ClientSettingsManager.CurrentColorScheme.ControlForeground;
                // Each drop-down gets the menu bar's renderer and the scheme's background, then
                // every item the scheme's text colour.
                menu.DropDown.Renderer = mainMenu.Renderer;
                menu.DropDown.BackColor = ClientSettingsManager.CurrentColorScheme.ControlBackground;
                foreach (ToolStripItem item in menu.DropDownItems)
                {
                    item.ForeColor = ClientSettingsManager.CurrentColorScheme.ControlForeground;
                }
            }
        }

        private void InitializeComponent()
        {
            mainMenu = new MenuStrip();
            windowsMenu = new ToolStripMenuItem("Windows");
            colorSchemeMenu = new ToolStripMenuItem("Color Scheme");
            statusStrip = new StatusStrip();
            statusLabel = new ToolStripStatusLabel();
            toastLabel = new ToolStripStatusLabel { Visible = false };
            toastTimer = new Timer { Interval = 10000 };
            toastLabel.Click += (sender, e) => toastLabel.Visible = false;
            toastTimer.Tick += (sender, e) => { toastTimer.Stop(); toastLabel.Visible = false; };

            SuspendLayout();

            mainMenu.Items.Add(windowsMenu);
            mainMenu.Items.Add(colorSchemeMenu);
            statusStrip.Items.Add(statusLabel);
            statusStrip.Items.Add(toastLabel);

            IsMdiContainer = true;
            MainMenuStrip = mainMenu;
            Controls.Add(statusStrip);
            Controls.Add(mainMenu);
            ClientSize = new Size(1024, 700);
            Name = "Client";
            Text = "CALLANIX";

            ResumeLayout(false);
            PerformLayout();
        }
    }
}
