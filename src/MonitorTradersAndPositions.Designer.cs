namespace CALLANIX
{
    partial class MonitorTradersAndPositions
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            System.Windows.Forms.DataVisualization.Charting.Series series1 = new System.Windows.Forms.DataVisualization.Charting.Series();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MonitorTradersAndPositions));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.TradersGrid = new Janus.Windows.GridEX.GridEX();
            this.GraphTabControl = new System.Windows.Forms.TabControl();
            this.RankingChartTab = new System.Windows.Forms.TabPage();
            this.MainChart = new CALLANIX.ThemedChart();
            this.ChartContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.showAllToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.showOnlyTopNToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.TimeSeriesChartTab = new System.Windows.Forms.TabPage();
            this.TimeSeriesChart = new CALLANIX.ThemedChart();
            this.ColumnShowHideContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.showAllColumnsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.togglePositionColumnsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.togglePLColumnsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toggleSharpeColumnsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.TradersContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.copyTableToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.showAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showConnectedToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toggleRiskColumnsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.TradersGrid)).BeginInit();
            this.GraphTabControl.SuspendLayout();
            this.RankingChartTab.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.MainChart)).BeginInit();
            this.ChartContextMenu.SuspendLayout();
            this.TimeSeriesChartTab.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.TimeSeriesChart)).BeginInit();
            this.ColumnShowHideContextMenu.SuspendLayout();
            this.TradersContextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.TradersGrid);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.GraphTabControl);
            this.splitContainer1.Size = new System.Drawing.Size(784, 562);
            this.splitContainer1.SplitterDistance = 261;
            this.splitContainer1.TabIndex = 0;
            // 
            // TradersGrid
            // 
            this.TradersGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TradersGrid.Location = new System.Drawing.Point(0, 0);
            this.TradersGrid.Name = "TradersGrid";
            this.TradersGrid.Size = new System.Drawing.Size(784, 261);
            this.TradersGrid.TabIndex = 2;
            // 
            // GraphTabControl
            // 
            this.GraphTabControl.Controls.Add(this.RankingChartTab);
            this.GraphTabControl.Controls.Add(this.TimeSeriesChartTab);
            this.GraphTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GraphTabControl.Location = new System.Drawing.Point(0, 0);
            this.GraphTabControl.Name = "GraphTabControl";
            this.GraphTabControl.SelectedIndex = 0;
            this.GraphTabControl.Size = new System.Drawing.Size(784, 297);
            this.GraphTabControl.TabIndex = 3;
            // 
            // RankingChartTab
            // 
            this.RankingChartTab.Controls.Add(this.MainChart);
            this.RankingChartTab.Location = new System.Drawing.Point(4, 22);
            this.RankingChartTab.Name = "RankingChartTab";
            this.RankingChartTab.Size = new System.Drawing.Size(776, 271);
            this.RankingChartTab.TabIndex = 0;
            this.RankingChartTab.Text = "Ranking";
            this.RankingChartTab.UseVisualStyleBackColor = true;
            // 
            // MainChart
            // 
            chartArea1.AxisX.Interval = 1D;
            chartArea1.AxisX.IntervalType = System.Windows.Forms.DataVisualization.Charting.DateTimeIntervalType.Number;
            chartArea1.AxisX.LabelStyle.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            chartArea1.AxisX.LineWidth = 2;
            chartArea1.AxisX.MajorGrid.Enabled = false;
            chartArea1.AxisX.MajorTickMark.Enabled = false;
            chartArea1.AxisX.TitleFont = new System.Drawing.Font("Segoe UI", 8.25F);
            chartArea1.AxisX2.TitleFont = new System.Drawing.Font("Segoe UI", 8.25F);
            chartArea1.AxisY.Crossing = 0D;
            chartArea1.AxisY.IsLabelAutoFit = false;
            chartArea1.AxisY.IsStartedFromZero = false;
            chartArea1.AxisY.LabelStyle.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            chartArea1.AxisY.LineColor = System.Drawing.Color.Empty;
            chartArea1.AxisY.MajorGrid.LineColor = System.Drawing.Color.Silver;
            chartArea1.AxisY.MajorTickMark.Enabled = false;
            chartArea1.AxisY.MinorGrid.Enabled = true;
            chartArea1.AxisY.MinorGrid.LineColor = System.Drawing.Color.Gainsboro;
            chartArea1.AxisY.MinorGrid.LineDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Dot;
            chartArea1.AxisY.Title = "P & L";
            chartArea1.AxisY.TitleFont = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            chartArea1.AxisY2.TitleFont = new System.Drawing.Font("Segoe UI", 8.25F);
            chartArea1.BorderColor = System.Drawing.Color.Empty;
            chartArea1.BorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            chartArea1.Name = "Default";
            this.MainChart.ChartAreas.Add(chartArea1);
            this.MainChart.ContextMenuStrip = this.ChartContextMenu;
            this.MainChart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MainChart.Location = new System.Drawing.Point(3, 3);
            this.MainChart.Name = "MainChart";
            this.MainChart.Palette = System.Windows.Forms.DataVisualization.Charting.ChartColorPalette.Pastel;
            series1.BorderColor = System.Drawing.Color.Black;
            series1.ChartArea = "Default";
            series1.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Bar;
            series1.Font = new System.Drawing.Font("Segoe UI", 8.25F);
            series1.Name = "Default";
            series1.XValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.String;
            this.MainChart.Series.Add(series1);
            this.MainChart.Size = new System.Drawing.Size(770, 265);
            this.MainChart.TabIndex = 1;
            this.MainChart.Text = "chart1";
            // 
            // ChartContextMenu
            // 
            this.ChartContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.showAllToolStripMenuItem1,
            this.showOnlyTopNToolStripMenuItem});
            this.ChartContextMenu.Name = "TradersContextMenu";
            this.ChartContextMenu.Size = new System.Drawing.Size(135, 48);
            // 
            // showAllToolStripMenuItem1
            // 
            this.showAllToolStripMenuItem1.Name = "showAllToolStripMenuItem1";
            this.showAllToolStripMenuItem1.Size = new System.Drawing.Size(134, 22);
            this.showAllToolStripMenuItem1.Text = "Show All";
            this.showAllToolStripMenuItem1.Click += new System.EventHandler(this.showAllToolStripMenuItem1_Click);
            // 
            // showOnlyTopNToolStripMenuItem
            // 
            this.showOnlyTopNToolStripMenuItem.Name = "showOnlyTopNToolStripMenuItem";
            this.showOnlyTopNToolStripMenuItem.Size = new System.Drawing.Size(134, 22);
            this.showOnlyTopNToolStripMenuItem.Text = "Show Top...";
            this.showOnlyTopNToolStripMenuItem.Click += new System.EventHandler(this.showOnlyTopNToolStripMenuItem_Click);
            // 
            // TimeSeriesChartTab
            // 
            this.TimeSeriesChartTab.Controls.Add(this.TimeSeriesChart);
            this.TimeSeriesChartTab.Location = new System.Drawing.Point(4, 22);
            this.TimeSeriesChartTab.Name = "TimeSeriesChartTab";
            this.TimeSeriesChartTab.Size = new System.Drawing.Size(776, 271);
            this.TimeSeriesChartTab.TabIndex = 1;
            this.TimeSeriesChartTab.Text = "Time Series";
            this.TimeSeriesChartTab.UseVisualStyleBackColor = true;
            // 
            // TimeSeriesChart
            // 
            this.TimeSeriesChart.ContextMenuStrip = this.ChartContextMenu;
            this.TimeSeriesChart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TimeSeriesChart.Location = new System.Drawing.Point(3, 3);
            this.TimeSeriesChart.Name = "TimeSeriesChart";
            this.TimeSeriesChart.Palette = System.Windows.Forms.DataVisualization.Charting.ChartColorPalette.Pastel;
            this.TimeSeriesChart.Size = new System.Drawing.Size(770, 265);
            this.TimeSeriesChart.TabIndex = 2;
            this.TimeSeriesChart.Text = "chart1";
            // 
            // ColumnShowHideContextMenu
            // 
            this.ColumnShowHideContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.showAllColumnsToolStripMenuItem,
            this.togglePLColumnsToolStripMenuItem,
            this.toggleSharpeColumnsToolStripMenuItem,
            this.toggleRiskColumnsToolStripMenuItem,
            this.togglePositionColumnsToolStripMenuItem,
            this.toolStripSeparator2});
            this.ColumnShowHideContextMenu.Name = "TradersContextMenu";
            this.ColumnShowHideContextMenu.Size = new System.Drawing.Size(207, 142);
            this.ColumnShowHideContextMenu.Closing += new System.Windows.Forms.ToolStripDropDownClosingEventHandler(this.ColumnShowHideContextMenu_Closing);
            // 
            // showAllColumnsToolStripMenuItem
            // 
            this.showAllColumnsToolStripMenuItem.Name = "showAllColumnsToolStripMenuItem";
            this.showAllColumnsToolStripMenuItem.Size = new System.Drawing.Size(206, 22);
            this.showAllColumnsToolStripMenuItem.Text = "Show All Columns";
            this.showAllColumnsToolStripMenuItem.Click += new System.EventHandler(this.showAllColumnsToolStripMenuItem_Click);
            // 
            // togglePositionColumnsToolStripMenuItem
            // 
            this.togglePositionColumnsToolStripMenuItem.Name = "togglePositionColumnsToolStripMenuItem";
            this.togglePositionColumnsToolStripMenuItem.Size = new System.Drawing.Size(206, 22);
            this.togglePositionColumnsToolStripMenuItem.Text = "Toggle Position Columns";
            this.togglePositionColumnsToolStripMenuItem.Click += new System.EventHandler(this.togglePositionColumnsToolStripMenuItem_Click);
            // 
            // togglePLColumnsToolStripMenuItem
            // 
            this.togglePLColumnsToolStripMenuItem.Name = "togglePLColumnsToolStripMenuItem";
            this.togglePLColumnsToolStripMenuItem.Size = new System.Drawing.Size(206, 22);
            this.togglePLColumnsToolStripMenuItem.Text = "Toggle P&&L Columns";
            this.togglePLColumnsToolStripMenuItem.Click += new System.EventHandler(this.togglePLColumnsToolStripMenuItem_Click);
            // 
            // toggleSharpeColumnsToolStripMenuItem
            // 
            this.toggleSharpeColumnsToolStripMenuItem.Name = "toggleSharpeColumnsToolStripMenuItem";
            this.toggleSharpeColumnsToolStripMenuItem.Size = new System.Drawing.Size(206, 22);
            this.toggleSharpeColumnsToolStripMenuItem.Text = "Toggle Sharpe Columns";
            this.toggleSharpeColumnsToolStripMenuItem.Click += new System.EventHandler(this.toggleSharpeColumnsToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(203, 6);
            // 
            // TradersContextMenu
            // 
            this.TradersContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.copyTableToolStripMenuItem,
            this.toolStripSeparator4,
            this.showAllToolStripMenuItem,
            this.showConnectedToolStripMenuItem});
            this.TradersContextMenu.Name = "TradersContextMenu";
            this.TradersContextMenu.Size = new System.Drawing.Size(205, 76);
            // 
            // copyTableToolStripMenuItem
            // 
            this.copyTableToolStripMenuItem.Name = "copyTableToolStripMenuItem";
            this.copyTableToolStripMenuItem.Size = new System.Drawing.Size(204, 22);
            this.copyTableToolStripMenuItem.Text = "Copy Table";
            this.copyTableToolStripMenuItem.Click += new System.EventHandler(this.copyTableToolStripMenuItem_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(201, 6);
            // 
            // showAllToolStripMenuItem
            // 
            this.showAllToolStripMenuItem.Checked = true;
            this.showAllToolStripMenuItem.CheckOnClick = true;
            this.showAllToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.showAllToolStripMenuItem.Name = "showAllToolStripMenuItem";
            this.showAllToolStripMenuItem.Size = new System.Drawing.Size(204, 22);
            this.showAllToolStripMenuItem.Text = "Show All Traders";
            this.showAllToolStripMenuItem.Click += new System.EventHandler(this.showAllToolStripMenuItem_Click);
            // 
            // showConnectedToolStripMenuItem
            // 
            this.showConnectedToolStripMenuItem.CheckOnClick = true;
            this.showConnectedToolStripMenuItem.Name = "showConnectedToolStripMenuItem";
            this.showConnectedToolStripMenuItem.Size = new System.Drawing.Size(204, 22);
            this.showConnectedToolStripMenuItem.Text = "Show Connected Traders";
            this.showConnectedToolStripMenuItem.Click += new System.EventHandler(this.showConnectedToolStripMenuItem_Click);
            // 
            // toggleRiskColumnsToolStripMenuItem
            // 
            this.toggleRiskColumnsToolStripMenuItem.Name = "toggleRiskColumnsToolStripMenuItem";
            this.toggleRiskColumnsToolStripMenuItem.Size = new System.Drawing.Size(206, 22);
            this.toggleRiskColumnsToolStripMenuItem.Text = "Toggle Risk Columns";
            this.toggleRiskColumnsToolStripMenuItem.Click += new System.EventHandler(this.toggleRiskColumnsToolStripMenuItem_Click);
            // 
            // MonitorTradersAndPositions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 562);
            this.Controls.Add(this.splitContainer1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MonitorTradersAndPositions";
            this.Text = "Traders & Positions Monitor";
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.TradersGrid)).EndInit();
            this.GraphTabControl.ResumeLayout(false);
            this.RankingChartTab.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.MainChart)).EndInit();
            this.ChartContextMenu.ResumeLayout(false);
            this.TimeSeriesChartTab.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.TimeSeriesChart)).EndInit();
            this.ColumnShowHideContextMenu.ResumeLayout(false);
            this.TradersContextMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.SplitContainer splitContainer1;
        private Janus.Windows.GridEX.GridEX TradersGrid;
        private System.Windows.Forms.ContextMenuStrip ColumnShowHideContextMenu;
        private System.Windows.Forms.ToolStripMenuItem showAllColumnsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem togglePLColumnsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem togglePositionColumnsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toggleSharpeColumnsToolStripMenuItem;
        private System.Windows.Forms.TabControl GraphTabControl;
        private System.Windows.Forms.TabPage RankingChartTab;
        private ThemedChart MainChart;
        private System.Windows.Forms.TabPage TimeSeriesChartTab;
        private ThemedChart TimeSeriesChart;
        private System.Windows.Forms.ContextMenuStrip ChartContextMenu;
        private System.Windows.Forms.ToolStripMenuItem showAllToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem showOnlyTopNToolStripMenuItem;
        private System.Windows.Forms.ContextMenuStrip TradersContextMenu;
        private System.Windows.Forms.ToolStripMenuItem copyTableToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem showAllToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem showConnectedToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toggleRiskColumnsToolStripMenuItem;
    }
}
