/*
 * Lists the game's case files as clickable links and lets the user open or save them. Regular case
 * files carry their URI in Tag and are opened directly, or else downloaded with a progress bar
 * shown in the status strip. Custom and ad hoc files carry their list index and are fetched as
 * bytes from the service on a pool thread. The list is rebuilt on construction, on reset and
 * whenever an ad hoc case file is added, and the progress bar follows the color scheme.
 */
namespace CALLANIX
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Security;
    using System.Threading;
    using System.Windows.Forms;
    using Color = System.Drawing.Color;

	public partial class CaseFiles : CALLANIXForm
    {
        #region Private Members (1) 

        private IContainer components = null;

        #endregion Private Members 

        #region Public Constructors (1) 
        

        public CaseFiles(CALLANIXFormState state) : base(state)
        {
            {
                this.InitializeComponent();

                InitUI();

                // A reset rebuilds the links from the game state as it is then.
                AddResetHandler(() => {
                    InitUI();
                });

                // The added file's name is ignored; the whole list is rebuilt, and the handler is
                // removed on FormClosed so the game event stops calling into a closed form.
                Action<string> newFileHandler = (file) => 
                {
                    InitUI();
                };

                Game.AdHocCaseFileAdded += newFileHandler;

                this.FormClosed += (sender, e) =>
                {
                    Game.AdHocCaseFileAdded -= newFileHandler;
                };
            }

            // Applied once now, then again on every settings update.
            ApplyColorSchemeFromClientSettings();
            AddClientSettingsUpdateHandler(ApplyColorSchemeFromClientSettings);
        }

        #endregion Public Constructors 

        #region Private Methods (7)

        private void InitUI() {
            // Controls.Clear removes child controls without disposing them, so the old labels are
            // copied out first and disposed afterwards, freeing them on each rebuild.
            var removed = flowLayoutPanel1.Controls.Cast<Control>().ToArray();
            flowLayoutPanel1.Controls.Clear();
            foreach(Control control in removed) control.Dispose();
            
            // Custom and ad hoc files are listed only when HasCaseFiles is true; otherwise a
            // single placeholder label is shown.
            if(Game.State.HasCaseFiles) {
                foreach(CaseFileParameter caseFileObj in Game.State.CaseFiles) {
                    // The label shows the unescaped last path segment, so a name ending in
                    // Case%20Notes.pdf shows as Case Notes.pdf, while Tag keeps the full name for
                    // opening.
                    string fileName = Uri.UnescapeDataString(Path.GetFileName(caseFileObj.Name));
                    string uri = caseFileObj.Name;
                    ThemedLinkLabel caseFile = new ThemedLinkLabel {
                        AutoSize = true,
                        Text = fileName,
                        TabStop = true,
                        Padding = new Padding(8, 4, 8, 4),
                        Tag = uri
                    };
                    caseFile.Click += OnLinkClickCaseFile;
                    flowLayoutPanel1.Controls.Add(caseFile);
                }          
                
                // Tag holds the list index, which OnLinkClickCustomCaseFile converts back and
                // passes to the service.
                for(int i = 0; i < Game.State.CustomCaseFiles.Count; i++) {
                    ThemedLinkLabel caseFile = new ThemedLinkLabel {
                        AutoSize = true,
                        Text = Game.State.CustomCaseFiles[i],
                        TabStop = true,
                        Padding = new Padding(8, 4, 8, 4),
                        Tag = i
                    };
                    caseFile.Click += OnLinkClickCustomCaseFile;
                    flowLayoutPanel1.Controls.Add(caseFile);
                }

                for(int i = 0; i < Game.State.AdHocCaseFiles.Count; i++) {
                    // Null or empty entries are skipped, but i is still the tag, so it matches the
                    // list position: entries a.pdf, empty, b.doc give labels tagged 0 and 2.
                    if(!string.IsNullOrEmpty(Game.State.AdHocCaseFiles[i])) {
                        ThemedLinkLabel caseFile = new ThemedLinkLabel {
                            AutoSize = true,
                            Text = Game.State.AdHocCaseFiles[i],
                            TabStop = true,
                            Padding = new Padding(8, 4, 8, 4),
                            Tag = i
                        };
                        caseFile.Click += OnLinkClickAdHocCaseFile;
                        flowLayoutPanel1.Controls.Add(caseFile);
                    }
                }
            }
            else {
                flowLayoutPanel1.Controls.Add( new Label {
                    AutoSize = true,
                    Text = "No supporting case files.",
                    Padding = new Padding(8, 4, 8, 4)
                });
            }            
        }

        /// <summary>
        /// First asks the shell to open the URI; if that throws for any reason, it offers a save
        /// dialog and downloads the file asynchronously instead.
        /// </summary>
        private void OnLinkClickCaseFile(object sender, System.EventArgs e) {
            string uri = ((ThemedLinkLabel)sender).Tag.ToString();
            
            try {                
                Process.Start(uri);
            }
            catch {
                // Uses the same unescaped name as the label, and its extension, including the dot,
                // becomes the dialog's default.
                string fileName = Uri.UnescapeDataString(Path.GetFileName(uri));
                string extension = Path.GetExtension(fileName);
                CaseFileSaveDialog.DefaultExt = extension;
                CaseFileSaveDialog.FileName = fileName;
                if(CaseFileSaveDialog.ShowDialog() == DialogResult.OK) {
                    // Kept for this download, since a second one may change the dialog's name.
                    string path = CaseFileSaveDialog.FileName;
                    CaseFileDownloadProgress.Value = 0;
                    statusStrip1.Visible = true;
                    // Both download events hand their work to the main thread before touching the
                    // progress bar or status strip.
                    WebClient client = new WebClient();
                    client.DownloadProgressChanged += (s, ee) => {
                        ThreadHelper.BeginInvokeIfRequired(ThreadHelper.MainThread, () => {
                            CaseFileDownloadProgress.Value = ee.ProgressPercentage;
                        });
                    };
                    client.DownloadFileCompleted += (s, ee) => {
                        ThreadHelper.BeginInvokeIfRequired(ThreadHelper.MainThread, () => {
                            // A failure shows the error message plus any inner exception message;
                            // a success opens the file at the path captured before the download
                            // started.
                            if(ee.Error != null) {
                                string errorMessage = ee.Error.Message;
                                if(ee.Error.InnerException != null) {
                                    errorMessage += "\n\n" + ee.Error.InnerException.Message;
                                }
                                DialogHelper.ShowError(errorMessage, "Error");
                            }
                            else {
                                Process.Start(path);
                            }
                            
                            // The status strip is hidden and the bar reset in both outcomes.
                            statusStrip1.Visible = false;
                            CaseFileDownloadProgress.Value = 0;
                        });
                        // The client is disposed once its completion work has been queued.
                        client.Dispose();
                    };

                    client.DownloadFileAsync(new Uri(uri), path);
                }
            }
        }

        /// <summary>
        /// Saves a custom case file chosen by the label's index. The label is disabled while the
        /// pool thread fetches, writes and opens the file, and the finally block re-enables it on
        /// the main thread whether or not that worked.
        /// </summary>
        private void OnLinkClickCustomCaseFile(object sender, System.EventArgs e) {
            ThemedLinkLabel ll = ((ThemedLinkLabel)sender);
            int index = Convert.ToInt32(ll.Tag.ToString());
            string fileName = ll.Text;
            string extension = Path.GetExtension(fileName);
            CaseFileSaveDialog.DefaultExt = extension;
            CaseFileSaveDialog.FileName = fileName;
            if(CaseFileSaveDialog.ShowDialog() == DialogResult.OK) {
                ll.Enabled = false;

                ThreadPool.QueueUserWorkItem((x) => {
                    try {
                        string saveFileName = CaseFileSaveDialog.FileName;

                        byte[] bytes = ServiceManager.Execute((xx) => {
                            return xx.GetCustomCaseFile(index);
                        });
                        // WriteAllBytes replaces any existing file at the chosen path before it is
                        // opened.
                        File.WriteAllBytes(saveFileName, bytes);
                        Process.Start(saveFileName);
                    }
                    catch (Exception ex) {
                        // A failure in fetching, writing or opening is reported as an error
                        // dialog.
                        DialogHelper.ShowError(ex.Message, "Error");
                    }
                    finally {
                        ThreadHelper.BeginInvokeIfRequired(ThreadHelper.MainThread, () => {
                            ll.Enabled = true;
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Works like the custom-file handler but fetches through GetAdHocCaseFile, with the index
        /// counting skipped empty entries too.
        /// </summary>
        private void OnLinkClickAdHocCaseFile(object sender, System.EventArgs e) {
            ThemedLinkLabel ll = ((ThemedLinkLabel)sender);
            int index = Convert.ToInt32(ll.Tag.ToString());
            string fileName = ll.Text;
            string extension = Path.GetExtension(fileName);
            CaseFileSaveDialog.DefaultExt = extension;
            CaseFileSaveDialog.FileName = fileName;
            if(CaseFileSaveDialog.ShowDialog() == DialogResult.OK) {
                ll.Enabled = false;

                ThreadPool.QueueUserWorkItem((x) => {
                    try {
                        string saveFileName = CaseFileSaveDialog.FileName;

                        byte[] bytes = ServiceManager.Execute((xx) => {
                            return xx.GetAdHocCaseFile(index);
                        });
                        File.WriteAllBytes(saveFileName, bytes);
                        Process.Start(saveFileName);
                    }
                    catch (Exception ex) {
                        DialogHelper.ShowError(ex.Message, "Error");
                    }
                    finally {
                        ThreadHelper.BeginInvokeIfRequired(ThreadHelper.MainThread, () => {
                            ll.Enabled = true;
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Called from the constructor and on each settings update so the download bar matches the
        /// scheme.
        /// </summary>
        private void ApplyColorSchemeFromClientSettings() {
            CaseFileDownloadProgress.ForeColor = ClientSettingsManager.CurrentColorScheme.ProgressBarForeground;
            CaseFileDownloadProgress.BackColor = ClientSettingsManager.CurrentColorScheme.ProgressBarBackground;
        }


        protected override void Dispose(bool disposing) {
            // Disposes the designer container only on an explicit dispose, then lets the base form
            // clean up.
            if(disposing && (components != null)) {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The status strip starts hidden and is shown only while a regular case file downloads;
        /// the panel stacks links top-down without wrapping and auto-sizes the form to fit them.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CaseFiles));
            this.CaseFileSaveDialog = new System.Windows.Forms.SaveFileDialog();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.CaseFileDownloadProgress = new CALLANIX.SpringToolStripProgressBar();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.CaseFileDownloadProgress});
            this.statusStrip1.Location = new System.Drawing.Point(0, 141);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(349, 22);
            this.statusStrip1.SizingGrip = false;
            this.statusStrip1.TabIndex = 3;
            this.statusStrip1.Text = "statusStrip1";
            this.statusStrip1.Visible = false;
            // 
            // CaseFileDownloadProgress
            // 
            this.CaseFileDownloadProgress.Name = "CaseFileDownloadProgress";
            this.CaseFileDownloadProgress.Size = new System.Drawing.Size(345, 16);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Padding = new System.Windows.Forms.Padding(0, 8, 0, 8);
            this.flowLayoutPanel1.Size = new System.Drawing.Size(349, 141);
            this.flowLayoutPanel1.TabIndex = 4;
            this.flowLayoutPanel1.WrapContents = false;
            // 
            // CaseFiles
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(349, 163);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.statusStrip1);
            this.ForeColor = System.Drawing.SystemColors.ControlText;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(250, 39);
            this.Name = "CaseFiles";
            this.Text = "Case Files";
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion Private Methods 

        /// <summary>
        /// Reused for every save, so its FileName holds the last chosen path.
        /// </summary>
        private SaveFileDialog CaseFileSaveDialog;
        private StatusStrip statusStrip1;
        private FlowLayoutPanel flowLayoutPanel1;
        private SpringToolStripProgressBar CaseFileDownloadProgress;
    }
}
