/*
 * Builds a help window that lists the entries of Game.State.HelpFiles as clickable links, grouped
 * under bold section headings beneath a header blurb. InitUI rebuilds the list when the window is
 * created and again on every reset. Clicking a link first asks the shell to open it. If that
 * throws, the user picks a save path, WebClient downloads the file while a status-strip progress
 * bar tracks it, and the saved file is then opened. The header blurb opens the mail client on a
 * left click, and its context menu copies the address to the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.ComponentModel;
using System.Diagnostics;

namespace CALLANIX
{
    public class HelpFiles : CALLANIXForm
    {
        /// <summary>
        /// Owns the context menu, which is created with this container, and is disposed in Dispose.
        /// </summary>
        private IContainer components;
        private SaveFileDialog CaseFileSaveDialog;
        private StatusStrip statusStrip1;
        private FlowLayoutPanel flowLayoutPanel1;
        private SpringToolStripProgressBar CaseFileDownloadProgress;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem copyToClipboardToolStripMenuItem;

        /// <summary>
        /// Created once and kept across rebuilds; InitUI disposes every other child of the panel
        /// but re-adds this one.
        /// </summary>
        ThemedLinkLabel HeaderBlurb = new ThemedLinkLabel();

        public HelpFiles(CALLANIXFormState state)
            : base(state)
        {
            // Must run first, because the blurb below uses contextMenuStrip1 and InitUI fills
            // flowLayoutPanel1.
            InitializeComponent();

            // Header blurb
            HeaderBlurb.Text = "If you require any additional information or support, please feel free to contact us at help@tradedesk.example.";
            HeaderBlurb.LinkClicked += new LinkLabelLinkClickedEventHandler(HeaderBlurb_LinkClicked);
            // LinkArea is a start index and a length, so only that span of characters is
            // clickable; changing the text means recounting both values.
            HeaderBlurb.LinkArea = new LinkArea(88, 22);
            HeaderBlurb.AutoSize = true;
            HeaderBlurb.Padding = new Padding(8, 4, 8, 4);
            HeaderBlurb.ContextMenuStrip = contextMenuStrip1;

            InitUI();

            AddResetHandler(() =>
            {
                InitUI();
            });

            // Apply color scheme when the window is first loaded
            ApplyColorSchemeFromClientSettings();
            // Apply color scheme changes when client settings change
            AddClientSettingsUpdateHandler(ApplyColorSchemeFromClientSettings);
        }

        void InitUI()
        {
            // Entries with no Order sort after numbered ones through int.MaxValue, and ties sort
            // by name: orders 2, none, 1 give 1, 2, none. A null Section falls into "General Help
            // Files".
            var links = Game.State.HelpFiles
                .Select(f => new CaseFileParameter() { Modified = f.Modified, Name = f.Name, Order = f.Order, Section = f.Section ?? "General Help Files" })
                .OrderBy(f => f.Order ?? int.MaxValue)
                .ThenBy(f => f.Name)
                .ToArray();
            // Distinct keeps first-seen order, so sections appear in the order of their earliest
            // sorted file.
            var sections = links.Select(f => f.Section).Distinct();

            // The controls are collected before Clear so they can be disposed afterwards, because
            // Clear only detaches them.
            var removed = flowLayoutPanel1.Controls.Cast<Control>().Where(c => c != HeaderBlurb).ToArray();
            flowLayoutPanel1.Controls.Clear();
            foreach (Control control in removed) control.Dispose();
            flowLayoutPanel1.Controls.Add(HeaderBlurb);
            foreach (var section in sections)
            {
                flowLayoutPanel1.Controls.Add(new Label()
                {
                    AutoSize = true,
                    Text = section + ":",
                    Font = new Font(Font, FontStyle.Bold),
                    Padding = new Padding(8, 4, 8, 4)
                });
                AppendLinks(
                    links.Where(f => f.Section == section)
                        .Select(f => f.Name)
                        .ToArray()
                );
            }
        }

        /// <summary>
        /// Adds one row panel per link to flowLayoutPanel1. A null or empty array adds a single "No
        /// supporting case files." label instead.
        /// </summary>
        void AppendLinks(string[] links)
        {
            if (links != null && links.Length > 0)
            {
                for (int i = 0; i < links.Length; i++)
                {
                    // The display text is the unescaped last path segment, for example
                    // "docs/Case%20One.pdf" shows as "Case One.pdf", while Tag keeps the raw
                    // string for opening.
                    string linkName = Uri.UnescapeDataString(Path.GetFileName(links[i]));
                    string link = links[i];

                    var linkLabel = new ThemedLinkLabel()
                    {
                        AutoSize = true,
                        Text = linkName,
                        TabStop = true,
                        Tag = link
                    };
                    // Hooks Click rather than LinkClicked, so a click anywhere on the label opens
                    // the file.
                    linkLabel.Click += OnLinkClick;
                    var row = new FlowLayoutPanel()
                    {
                        FlowDirection = FlowDirection.LeftToRight,
                        AutoSize = true,
                        AutoSizeMode = AutoSizeMode.GrowAndShrink,
                        Padding = new Padding(8, 4, 8, 4),
                        Margin = new Padding(0)
                    };
                    row.Controls.Add(linkLabel);

                    flowLayoutPanel1.Controls.Add(row);
                }
            }
            else
                flowLayoutPanel1.Controls.Add(new Label()
                {
                    AutoSize = true,
                    Text = "No supporting case files.",
                    Padding = new Padding(8, 4, 8, 4)
                });
        }

        void OnLinkClick(object sender, EventArgs e)
        {
            // Open case file
            string url = ((ThemedLinkLabel)sender).Tag.ToString();
            try
            {
                // Any exception from the shell, of any kind, falls through to the
                // save-and-download path below.
                Process.Start(url);
            }
            catch
            {
                string fileName = Uri.UnescapeDataString(Path.GetFileName(url));
                string extension = Path.GetExtension(fileName);
                // The name and extension come from the same unescaped last segment that is shown
                // on the link.
                CaseFileSaveDialog.DefaultExt = extension;
                CaseFileSaveDialog.FileName = fileName;

                if (CaseFileSaveDialog.ShowDialog() == DialogResult.OK)
                {
                    // Kept for this download, since a second one may change the dialog's name.
                    string path = CaseFileSaveDialog.FileName;
                    CaseFileDownloadProgress.Value = 0;

                    statusStrip1.Visible = true;
                    WebClient client = new WebClient();
                    // WebClient can raise its events off the UI thread, so each progress update is
                    // marshalled to the main thread.
                    client.DownloadProgressChanged +=
                        (s, ee) => ThreadHelper.BeginInvokeIfRequired(ThreadHelper.MainThread,
                            () => { CaseFileDownloadProgress.Value = ee.ProgressPercentage; });
                    client.DownloadFileCompleted +=
                        (s, ee) =>
                        {
                            ThreadHelper.BeginInvokeIfRequired(ThreadHelper.MainThread,
                            () =>
                                {
                                    // The inner exception's message is appended after a blank
                                    // line, because the outer message alone often gives little
                                    // detail.
                                    if (ee.Error != null)
                                    {
                                        string errorMessage = ee.Error.Message;
                                        if (ee.Error.InnerException != null)
                                        {
                                            errorMessage += "\n\n" + ee.Error.InnerException.Message;
                                        }
                                        DialogHelper.ShowError(errorMessage, "Error");
                                    }
                                    else
                                    {
                                        Process.Start(path);
                                    }
                                    // The strip is hidden and the bar reset on both success and
                                    // failure.
                                    statusStrip1.Visible = false;
                                    CaseFileDownloadProgress.Value = 0;
                                });
                            // Runs right after the UI update is queued, without waiting for it,
                            // because the queued work only uses event data and form controls.
                            client.Dispose();
                        };
                    client.DownloadFileAsync(new Uri(url), path);
                }
            }
        }


        private void HeaderBlurb_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Only a left click opens the mail client; right clicks are left to the context menu.
            if ((e.Button & MouseButtons.Left) != 0)
            {
                Process.Start("mailto:help@tradedesk.example");
            }
        }

        private void copyToClipboardToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Clipboard.SetText("help@tradedesk.example");
        }

        private void ApplyColorSchemeFromClientSettings()
        {
            var colorScheme = ClientSettingsManager.CurrentColorScheme;
            // Called at construction and on every client-settings update, so the progress bar
            // follows the current color scheme.
            CaseFileDownloadProgress.ForeColor = colorScheme.ProgressBarForeground;
            CaseFileDownloadProgress.BackColor = colorScheme.ProgressBarBackground;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            // The base class disposes the form's child controls.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the status strip starts hidden, and OnLinkClick shows it only while a
        /// download runs.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(HelpFiles));
            this.CaseFileSaveDialog = new SaveFileDialog();
            this.statusStrip1 = new StatusStrip();
            this.CaseFileDownloadProgress = new SpringToolStripProgressBar();
            this.flowLayoutPanel1 = new FlowLayoutPanel();
            this.contextMenuStrip1 = new ContextMenuStrip(this.components);
            this.copyToClipboardToolStripMenuItem = new ToolStripMenuItem();
            this.statusStrip1.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new ToolStripItem[] { this.CaseFileDownloadProgress });
            this.statusStrip1.Location = new Point(0, 141);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new Size(349, 22);
            this.statusStrip1.SizingGrip = false;
            this.statusStrip1.TabIndex = 3;
            this.statusStrip1.Text = "statusStrip1";
            this.statusStrip1.Visible = false;
            // 
            // CaseFileDownloadProgress
            // 
            this.CaseFileDownloadProgress.Name = "CaseFileDownloadProgress";
            this.CaseFileDownloadProgress.Size = new Size(345, 16);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Dock = DockStyle.Fill;
            this.flowLayoutPanel1.FlowDirection = FlowDirection.TopDown;
            this.flowLayoutPanel1.Location = new Point(0, 0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Padding = new Padding(0, 8, 0, 8);
            this.flowLayoutPanel1.Size = new Size(349, 163);
            this.flowLayoutPanel1.TabIndex = 4;
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new ToolStripItem[] { this.copyToClipboardToolStripMenuItem });
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new Size(181, 48);
            // 
            // copyToClipboardToolStripMenuItem
            // 
            this.copyToClipboardToolStripMenuItem.Name = "copyToClipboardToolStripMenuItem";
            this.copyToClipboardToolStripMenuItem.Size = new Size(180, 22);
            this.copyToClipboardToolStripMenuItem.Text = "Copy To Clipboard";
            this.copyToClipboardToolStripMenuItem.Click += new EventHandler(this.copyToClipboardToolStripMenuItem_Click);
            // 
            // HelpFiles
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.ClientSize = new Size(349, 163);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.statusStrip1);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MinimumSize = new Size(250, 39);
            this.Name = "HelpFiles";
            this.Text = "Help Files";
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
