namespace platform.launch
{
	partial class Form1
	{
		private System.ComponentModel.IContainer components = null;
		private OpenTK.GLControl glControl;
		private System.Windows.Forms.Timer frameTimer;
		private System.Windows.Forms.MenuStrip menuBar;
		private System.Windows.Forms.ToolStripMenuItem featuresMenu;
		private System.Windows.Forms.ToolStripMenuItem samplesMenu;
		private System.Windows.Forms.ToolStripMenuItem materialsMenu;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.glControl = new OpenTK.GLControl(new OpenTK.Graphics.GraphicsMode(32, 24, 8));
			this.frameTimer = new System.Windows.Forms.Timer(this.components);
			this.menuBar = new System.Windows.Forms.MenuStrip();
			this.featuresMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.samplesMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.materialsMenu = new System.Windows.Forms.ToolStripMenuItem();
			this.menuBar.SuspendLayout();
			this.SuspendLayout();
			//
			// menuBar
			//
			this.menuBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.featuresMenu, this.samplesMenu, this.materialsMenu });
			this.menuBar.Name = "menuBar";
			this.featuresMenu.Text = "Features";
			this.featuresMenu.DropDownOpening += new System.EventHandler(this.featuresMenu_DropDownOpening);
			this.samplesMenu.Text = "Samples";
			this.samplesMenu.DropDownOpening += new System.EventHandler(this.samplesMenu_DropDownOpening);
			this.materialsMenu.Text = "Materials";
			this.materialsMenu.DropDownOpening += new System.EventHandler(this.materialsMenu_DropDownOpening);
			//
			// glControl
			//
			this.glControl.BackColor = System.Drawing.Color.Black;
			this.glControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.glControl.Name = "glControl";
			this.glControl.VSync = true;
			this.glControl.Load += new System.EventHandler(this.glControl_Load);
			this.glControl.Resize += new System.EventHandler(this.glControl_Resize);
			this.glControl.MouseDown += new System.Windows.Forms.MouseEventHandler(this.glControl_MouseDown);
			this.glControl.MouseUp += new System.Windows.Forms.MouseEventHandler(this.glControl_MouseUp);
			this.glControl.MouseMove += new System.Windows.Forms.MouseEventHandler(this.glControl_MouseMove);
			this.glControl.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.glControl_MouseWheel);
			this.glControl.MouseEnter += new System.EventHandler(this.glControl_MouseEnter);
			this.glControl.MouseLeave += new System.EventHandler(this.glControl_MouseLeave);
			this.glControl.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.glControl_PreviewKeyDown);
			this.glControl.KeyDown += new System.Windows.Forms.KeyEventHandler(this.glControl_KeyDown);
			this.glControl.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.glControl_KeyPress);
			this.glControl.KeyUp += new System.Windows.Forms.KeyEventHandler(this.glControl_KeyUp);
			//
			// frameTimer
			//
			this.frameTimer.Interval = 15;
			this.frameTimer.Tick += new System.EventHandler(this.frameTimer_Tick);
			//
			// Form1
			//
			this.ClientSize = new System.Drawing.Size(1024, 768);
			this.Controls.Add(this.glControl);
			this.Controls.Add(this.menuBar);
			this.MainMenuStrip = this.menuBar;
			this.Name = "Form1";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "NEO Wars";
			this.Activated += new System.EventHandler(this.Form1_Activated);
			this.Deactivate += new System.EventHandler(this.Form1_Deactivate);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form1_FormClosed);
			this.menuBar.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
