/*
 * Hosts the game in a Windows Forms window that contains an OpenTK GL control. The constructor
 * fills the menus from the asteroids name tables. Once the control loads, the engine starts and a
 * timer drives one appEntry.mainDrawScreen per tick, timed by a stopwatch started with the form.
 * Mouse, wheel and key events become appEntry calls, activation changes suspend or resume the app,
 * and closing stops the timer before the engine is unloaded.
 */
using System.Windows.Forms;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Input;
using System.Diagnostics;
using app.core;
using tools.platform;

namespace platform.launch
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Preferences live in this file in the working directory, the folder that holds
        /// source-data.
        /// </summary>
        public const string prefsFileName = "prefs.txt";

        // read by mySystem
        public bool isInBackground = false;
        public bool cursorInApp = false;
        public bool fsFullScreenOn = false;

        /// <summary>
        /// This is set only after engineInit returns. The resize, timer, activation and close
        /// handlers check it, because Windows Forms can raise those events before the GL control
        /// has loaded.
        /// </summary>
        private bool engineStarted = false;
        /// <summary>
        /// Every time value passed to the engine comes from this one clock, so frames and
        /// suspend/resume share a time base.
        /// </summary>
        private Stopwatch clock = Stopwatch.StartNew();
        /// <summary>
        /// These hold the border and window state from before full screen, which are restored when
        /// full screen is left.
        /// </summary>
        private FormBorderStyle fsSavedBorder;
        private FormWindowState fsSavedState;
        // the mouse buttons held after the last press or release
        private MouseButtons buttonsHeld = MouseButtons.None;

        public Form1()
        {
            InitializeComponent();
            // The name tables end at a null entry. Each item's Tag is its index in its table, and
            // the click handlers hand that index back to asteroids.
            for (int i = 0; asteroids.featureNames[i] != null; i++)
                addMenuItem(featuresMenu, asteroids.featureNames[i], i, featureClicked);
            for (int i = 0; asteroids.sampleMaterialNames[i] != null; i++)
                addMenuItem(materialsMenu, asteroids.sampleMaterialNames[i], i, materialClicked);
        }

        /// <summary>
        /// The menu bar offers the game's features, the sample models found under
        /// source-data/samples/ and the sample materials; an empty name is a separator.
        /// </summary>
        private static ToolStripMenuItem addMenuItem(ToolStripMenuItem menu, string name, int index, System.EventHandler clicked)
        {
            // A separator gets no Tag and the caller gets null, so any handler that reads Tag has
            // to skip separators.
            if (name.Length == 0)
            {
                menu.DropDownItems.Add(new ToolStripSeparator());
                return null;
            }
            ToolStripMenuItem item = new ToolStripMenuItem(name);
            item.Tag = index;
            item.Click += clicked;
            menu.DropDownItems.Add(item);
            return item;
        }

        private void featuresMenu_DropDownOpening(object sender, System.EventArgs e)
        {
            // Check marks are read from the game each time the menu opens rather than tracked on
            // click; the type test skips separators.
            foreach (ToolStripItem item in featuresMenu.DropDownItems)
                if (item is ToolStripMenuItem)
                    ((ToolStripMenuItem)item).Checked = asteroids.featureIsActive((asteroids.features)(int)item.Tag);
        }

        private void samplesMenu_DropDownOpening(object sender, System.EventArgs e)
        {
            // The menu is rebuilt on every open, so only samples that currently exist are listed.
            // sampleFiles holds two entries per sample and the even one is shown, so sample 3 is
            // named by sampleFiles[6].
            samplesMenu.DropDownItems.Clear();
            for (int i = 0; asteroids.sampleFiles[i * 2] != null; i++)
                if (asteroids.sampleExists(i))
                    addMenuItem(samplesMenu, asteroids.sampleFiles[i * 2], i, sampleClicked).Checked = (i == asteroids.sampleIndex);
        }

        private void materialsMenu_DropDownOpening(object sender, System.EventArgs e)
        {
            foreach (ToolStripItem item in materialsMenu.DropDownItems)
            {
                // Separators have a null Tag and become -1, which is skipped. The menu lists the
                // intensity entries first and the materials after them, and each item is checked
                // against the current index of its own group.
                int which = item.Tag == null ? -1 : (int)item.Tag;
                if (which >= 0)
                    ((ToolStripMenuItem)item).Checked = (which < asteroids.sampleNumIntensities) ? (which == asteroids.sampleIntensityIndex) : (which - 9 == asteroids.sampleMatIndex);
            }
        }

        private void featureClicked(object sender, System.EventArgs e)
        {
            // Menu clicks are dropped until startup has finished.
            if (appEntry.mainIsDoneStartup())
                asteroids.invokeFeature((asteroids.features)(int)((ToolStripItem)sender).Tag);
        }

        private void sampleClicked(object sender, System.EventArgs e)
        {
            if (appEntry.mainIsDoneStartup())
                asteroids.setSampleModel((int)((ToolStripItem)sender).Tag);
        }

        private void materialClicked(object sender, System.EventArgs e)
        {
            if (appEntry.mainIsDoneStartup())
                asteroids.setSampleMaterials((int)((ToolStripItem)sender).Tag);
        }

        private double seconds()
        {
            return clock.Elapsed.TotalSeconds;
        }

        // the GL context exists once the control is loaded
        private void glControl_Load(object sender, System.EventArgs e)
        {
            // The load event is the first point where the context exists. The steps run in order:
            // system setup before engineInit, engineStarted set before setBounds so that call is
            // not skipped, and the timer started last so no tick finds the engine unready.
            glControl.MakeCurrent();
            // GL errors are left to the driver as in a release build of OpenTK: a debug build
            // would turn each one into an exception.
            glControl.Context.ErrorChecking = false;
            mySystem.systemInit(this);
            appEntry.engineInit(new myPrefs(prefsFileName), 512, false);
            engineStarted = true;
            setBounds();
            frameTimer.Start();
        }

        private void setBounds()
        {
            if (engineStarted)
                appEntry.mainSetScreenBounds(0, 0, glControl.ClientSize.Height, glControl.ClientSize.Width, false);
        }

        private void glControl_Resize(object sender, System.EventArgs e)
        {
            setBounds();
        }

        private void frameTimer_Tick(object sender, System.EventArgs e)
        {
            if (!engineStarted || glControl.IsDisposed)
                return;
            // The context is made current on every tick, and buffers are swapped only when
            // mainDrawScreen reports that it drew a frame.
            glControl.MakeCurrent();
            if (appEntry.mainDrawScreen(seconds()))
                glControl.SwapBuffers();
        }

        public void toggleFullScreen()
        {
            // Entering full screen saves the border and state, then switches to a borderless
            // maximized window; leaving restores the saved pair. The flag flips last, so it tells
            // which branch the next call will take.
            if (!fsFullScreenOn)
            {
                fsSavedBorder = FormBorderStyle;
                fsSavedState = WindowState;
                FormBorderStyle = FormBorderStyle.None;
                WindowState = FormWindowState.Maximized;
            }
            else
            {
                FormBorderStyle = fsSavedBorder;
                WindowState = fsSavedState;
            }
            fsFullScreenOn = !fsFullScreenOn;
        }

        private void Form1_Activated(object sender, System.EventArgs e)
        {
            // The background flag changes even before the engine starts; only the engine call
            // waits for it.
            isInBackground = false;
            if (engineStarted)
                appEntry.appResume(seconds());
        }

        private void Form1_Deactivate(object sender, System.EventArgs e)
        {
            isInBackground = true;
            if (engineStarted)
                appEntry.appSuspend(seconds());
        }

        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The timer stops first so that no tick reaches the engine during or after unloading.
            frameTimer.Stop();
            if (engineStarted)
            {
                appEntry.mainUnload();
                appEntry.dispose();
            }
        }

        private void glControl_MouseEnter(object sender, System.EventArgs e)
        {
            cursorInApp = true;
        }

        private void glControl_MouseLeave(object sender, System.EventArgs e)
        {
            cursorInApp = false;
        }

        private static bool modifierDown()
        {
            // Any held modifier counts, Shift included.
            return Control.ModifierKeys != Keys.None;
        }

        private static appEntry.mouseButton buttonFor(MouseButtons button)
        {
            switch (button)
            {
                case MouseButtons.Right: return appEntry.mouseButton.right;
                case MouseButtons.Middle: return appEntry.mouseButton.middle;
                case MouseButtons.XButton1: return appEntry.mouseButton.extra1;
                case MouseButtons.XButton2: return appEntry.mouseButton.extra2;
                // Left, and any value not listed (such as two buttons at once), reaches the game
                // as the left button.
                default: return appEntry.mouseButton.left;
            }
        }

        // Under Mono a mouse event's Button carries every button held, so the button pressed is
        // the one not held before, and the button released the one no longer held.
        private void glControl_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // With Left held and Right pressed, e.Button is Left|Right, buttonsHeld is Left, and
            // pressed is Right. If no new button is found, e.Button itself is mapped.
            MouseButtons pressed = e.Button & ~buttonsHeld;
            buttonsHeld |= e.Button;
            appEntry.mainClickDown(buttonFor(pressed == MouseButtons.None ? e.Button : pressed), e.X, e.Y, e.Clicks, modifierDown());
        }

        private void glControl_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // The held set is re-read from the live mouse state, so a release missed earlier
            // cannot leave a button marked as held.
            buttonsHeld = Control.MouseButtons;
            MouseButtons released = e.Button & ~buttonsHeld;
            appEntry.mainClickUp(buttonFor(released == MouseButtons.None ? e.Button : released), e.X, e.Y, e.Clicks, modifierDown());
        }

        private void glControl_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            appEntry.mainMouseMoved(e.X, e.Y);
        }

        // a notch away from the user is a negative step, as the game reads it
        private void glControl_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Windows reports 120 per notch, so a delta of +120 reaches the game as -1.0 and -240
            // as +2.0.
            appEntry.mainWheelMoved(-e.Delta / 120f, e.X, e.Y, modifierDown());
        }

        /// <summary>
        /// The code of mySystem's SYSTEM_KEY_* scheme for a key that types no character, or
        /// SYSTEM_KEY_NONE; printable keys arrive through KeyPress as their character.
        /// </summary>
        public static int keyCodeFor(Keys key)
        {
            switch (key)
            {
                case Keys.Enter: return mySystem.SYSTEM_KEY_RETURN;
                case Keys.Escape: return mySystem.SYSTEM_KEY_ESCAPE;
                case Keys.Tab: return mySystem.SYSTEM_KEY_TAB;
                case Keys.Back: return mySystem.SYSTEM_KEY_BACK;
                case Keys.Delete: return mySystem.SYSTEM_KEY_DELETE;
                case Keys.Left: return mySystem.SYSTEM_KEY_LEFT;
                case Keys.Right: return mySystem.SYSTEM_KEY_RIGHT;
                case Keys.Up: return mySystem.SYSTEM_KEY_UP;
                case Keys.Down: return mySystem.SYSTEM_KEY_DOWN;
                case Keys.Home: return mySystem.SYSTEM_KEY_HOME;
                case Keys.End: return mySystem.SYSTEM_KEY_END;
                case Keys.PageUp: return mySystem.SYSTEM_KEY_PAGE_UP;
                case Keys.PageDown: return mySystem.SYSTEM_KEY_PAGE_DOWN;
                default: return mySystem.SYSTEM_KEY_NONE;
            }
        }

        // lets Tab and the arrows reach the game instead of moving the focus
        private void glControl_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (keyCodeFor(e.KeyCode) != mySystem.SYSTEM_KEY_NONE)
                e.IsInputKey = true;
        }

        /// <summary>
        /// F11 toggles full screen and Ctrl+Q quits, through appEntry's platform commands; other
        /// keys that type no character go to the game here.
        /// </summary>
        private void glControl_KeyDown(object sender, KeyEventArgs e)
        {
            // F11 and Ctrl+Q are sent as commands instead of as key presses.
            if (e.KeyCode == Keys.F11)
                appEntry.mainCommandProcess(specs.commands.toggleFullscreen);
            else if (e.KeyCode == Keys.Q && e.Control)
                appEntry.mainCommandProcess(specs.commands.quitApp);
            else
            {
                int keyCode = keyCodeFor(e.KeyCode);
                if (keyCode == mySystem.SYSTEM_KEY_NONE)
                    return;
                // The mapped code goes both as the key code and, cast to char, as the character.
                // Here the modifier flag comes from the event itself, not from modifierDown.
                appEntry.mainKeyDown(keyCode, (char)keyCode, e.Modifiers != Keys.None);
            }
            // Suppressing KeyPress stops a handled key from also arriving as a character. Unmapped
            // keys returned above, so their KeyPress still fires.
            e.SuppressKeyPress = true;
        }

        private void glControl_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            // Only characters from space up to just below the DELETE code pass; control characters
            // are left to KeyDown.
            if (e.KeyChar >= ' ' && e.KeyChar < (char)mySystem.SYSTEM_KEY_DELETE)
                appEntry.mainKeyDown(e.KeyChar, e.KeyChar, modifierDown());
        }

        private void glControl_KeyUp(object sender, KeyEventArgs e)
        {
            // Key-up is sent only for keys that keyCodeFor maps, so characters typed through
            // KeyPress get no key-up here.
            int keyCode = keyCodeFor(e.KeyCode);
            if (keyCode != mySystem.SYSTEM_KEY_NONE)
                appEntry.mainKeyUp(keyCode, (char)keyCode, e.Modifiers != Keys.None);
        }
    }
}
