/*
 * Provides the Windows Forms platform layer. systemInit stores the main form, which procGetValue,
 * procFullScreen, procSetCursor and procLaunchURL then read, so it must be called before them. One
 * Random instance is shared by procRandom and is replaced whenever a seed is drawn through
 * procGetValue or set through procSetValue, so a saved seed can restart a sequence. Integer
 * identifiers select which state is read or written, and a key table names every code from 0 to
 * 127.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using platform.launch;

namespace tools.platform
{
    /// <summary>
    /// Performs platform-specific work for:
    /// 1. Launching background tasks in new threads
    /// 2. Getting and setting platform state
    /// 3. Getting random values
    /// 4. Getting file stream objects from platform services.
    /// </summary>
    static class mySystem
    {

		/*
		ENUMERATIONS AND CONSTANTS
		*/
		// platform value identifiers
		public const Int32 VALUE_INITIALIZED = 0;
		/// <summary>
		/// These are the whatValue identifiers for procGetValue and procSetValue. Each method
		/// handles only some of them; procGetValue returns 0 for the rest, and procSetValue does
		/// nothing for them.
		/// </summary>
		public const Int32 VALUE_IN_BACKGROUND = 1;
		public const Int32 VALUE_MINIMIZED = 2;
		public const Int32 VALUE_RANDOM_SEED = 3;
		public const Int32 VALUE_DATE = 4;
		public const Int32 VALUE_LANGUAGE = 5;
		public const Int32 VALUE_ACTIVE_GAME = 6;
		public const Int32 VALUE_ACTIVE_LANGUAGE = 7;
		public const Int32 VALUE_QUIT_APP = 8;

		/// <summary>
		/// The static platform field below is fixed to pc for this layer.
		/// </summary>
		public enum platformChoice
		{
			java,
			android,
			ios,
			macintosh,
			pc,
			windows
		}

		/// <summary>
		/// One constant for each code from 0 to 127 in order; codes without a named key are named
		/// by their number.
		/// </summary>
		public const Int32 SYSTEM_KEY_NONE = 0; /* GLUT Key shortcuts */
		public const Int32 SYSTEM_KEY_HOME = 1;
		public const Int32 SYSTEM_KEY__002 = 2;
		public const Int32 SYSTEM_KEY_ENTER = 3;
		public const Int32 SYSTEM_KEY_END = 4;
		public const Int32 SYSTEM_KEY_HELP = 5;
		public const Int32 SYSTEM_KEY__006 = 6;
		public const Int32 SYSTEM_KEY_BELL = 7;
		public const Int32 SYSTEM_KEY_BACK = 8;
		public const Int32 SYSTEM_KEY_TAB = 9;
		public const Int32 SYSTEM_KEY_LINE_FEED = 10;
		public const Int32 SYSTEM_KEY_PAGE_UP = 11;
		public const Int32 SYSTEM_KEY_PAGE_DOWN = 12;
		public const Int32 SYSTEM_KEY_RETURN = 13;
		public const Int32 SYSTEM_KEY__014 = 14;
		public const Int32 SYSTEM_KEY__015 = 15;
		public const Int32 SYSTEM_KEY_FUNCTION_KEY = 16;
		public const Int32 SYSTEM_KEY__017 = 17;
		public const Int32 SYSTEM_KEY__018 = 18;
		public const Int32 SYSTEM_KEY__019 = 19;
		public const Int32 SYSTEM_KEY__020 = 20;
		public const Int32 SYSTEM_KEY__021 = 21;
		public const Int32 SYSTEM_KEY__022 = 22;
		public const Int32 SYSTEM_KEY__023 = 23;
		public const Int32 SYSTEM_KEY__024 = 24;
		public const Int32 SYSTEM_KEY__025 = 25;
		public const Int32 SYSTEM_KEY__026 = 26;
		public const Int32 SYSTEM_KEY_ESCAPE = 27;
		public const Int32 SYSTEM_KEY_LEFT = 28;
		public const Int32 SYSTEM_KEY_RIGHT = 29;
		public const Int32 SYSTEM_KEY_UP = 30;
		public const Int32 SYSTEM_KEY_DOWN = 31;
		public const Int32 SYSTEM_KEY_SPACE = 32;
		public const Int32 SYSTEM_KEY_1_shift = 33;
		public const Int32 SYSTEM_KEY_QUOTE = 34;
		public const Int32 SYSTEM_KEY_3_shift = 35;
		public const Int32 SYSTEM_KEY_4_shift = 36;
		public const Int32 SYSTEM_KEY_5_shift = 37;
		public const Int32 SYSTEM_KEY_7_shift = 38;
		public const Int32 SYSTEM_KEY_APOSTROPHE = 39;
		public const Int32 SYSTEM_KEY_9_shift = 40;
		public const Int32 SYSTEM_KEY_0_shift = 41;
		public const Int32 SYSTEM_KEY_8_shift = 42;
		public const Int32 SYSTEM_KEY_PLUS = 43;
		public const Int32 SYSTEM_KEY_COMMA = 44;
		public const Int32 SYSTEM_KEY_MINUS = 45;
		public const Int32 SYSTEM_KEY_PERIOD = 46;
		public const Int32 SYSTEM_KEY_SLASH = 47;
		public const Int32 SYSTEM_KEY_0 = 48;
		public const Int32 SYSTEM_KEY_1 = 49;
		public const Int32 SYSTEM_KEY_2 = 50;
		public const Int32 SYSTEM_KEY_3 = 51;
		public const Int32 SYSTEM_KEY_4 = 52;
		public const Int32 SYSTEM_KEY_5 = 53;
		public const Int32 SYSTEM_KEY_6 = 54;
		public const Int32 SYSTEM_KEY_7 = 55;
		public const Int32 SYSTEM_KEY_8 = 56;
		public const Int32 SYSTEM_KEY_9 = 57;
		public const Int32 SYSTEM_KEY_COLON = 58;
		public const Int32 SYSTEM_KEY_SEMI_COLON = 59;
		public const Int32 SYSTEM_KEY_LESS_THAN = 60;
		public const Int32 SYSTEM_KEY_EQUAL = 61;
		public const Int32 SYSTEM_KEY_GREATER_THAN = 62;
		public const Int32 SYSTEM_KEY_QUESTION_MARK = 63;
		public const Int32 SYSTEM_KEY_2_shift = 64;
		public const Int32 SYSTEM_KEY_A = 65;
		public const Int32 SYSTEM_KEY_B = 66;
		public const Int32 SYSTEM_KEY_C = 67;
		public const Int32 SYSTEM_KEY_D = 68;
		public const Int32 SYSTEM_KEY_E = 69;
		public const Int32 SYSTEM_KEY_F = 70;
		public const Int32 SYSTEM_KEY_G = 71;
		public const Int32 SYSTEM_KEY_H = 72;
		public const Int32 SYSTEM_KEY_I = 73;
		public const Int32 SYSTEM_KEY_J = 74;
		public const Int32 SYSTEM_KEY_K = 75;
		public const Int32 SYSTEM_KEY_L = 76;
		public const Int32 SYSTEM_KEY_M = 77;
		public const Int32 SYSTEM_KEY_N = 78;
		public const Int32 SYSTEM_KEY_O = 79;
		public const Int32 SYSTEM_KEY_P = 80;
		public const Int32 SYSTEM_KEY_Q = 81;
		public const Int32 SYSTEM_KEY_R = 82;
		public const Int32 SYSTEM_KEY_S = 83;
		public const Int32 SYSTEM_KEY_T = 84;
		public const Int32 SYSTEM_KEY_U = 85;
		public const Int32 SYSTEM_KEY_V = 86;
		public const Int32 SYSTEM_KEY_W = 87;
		public const Int32 SYSTEM_KEY_X = 88;
		public const Int32 SYSTEM_KEY_Y = 89;
		public const Int32 SYSTEM_KEY_Z = 90;
		public const Int32 SYSTEM_KEY_SQUARE_OPEN = 91;
		public const Int32 SYSTEM_KEY_BACK_SLASH = 92;
		public const Int32 SYSTEM_KEY_SQUARE_CLOSE = 93;
		public const Int32 SYSTEM_KEY_6_shift = 94;
		public const Int32 SYSTEM_KEY_UNDER_SCORE = 95;
		public const Int32 SYSTEM_KEY_TILDE = 96;
		public const Int32 SYSTEM_KEY_a = 97;
		public const Int32 SYSTEM_KEY_b = 98;
		public const Int32 SYSTEM_KEY_c = 99;
		public const Int32 SYSTEM_KEY_d = 100;
		public const Int32 SYSTEM_KEY_e = 101;
		public const Int32 SYSTEM_KEY_f = 102;
		public const Int32 SYSTEM_KEY_g = 103;
		public const Int32 SYSTEM_KEY_h = 104;
		public const Int32 SYSTEM_KEY_i = 105;
		public const Int32 SYSTEM_KEY_j = 106;
		public const Int32 SYSTEM_KEY_k = 107;
		public const Int32 SYSTEM_KEY_l = 108;
		public const Int32 SYSTEM_KEY_m = 109;
		public const Int32 SYSTEM_KEY_n = 110;
		public const Int32 SYSTEM_KEY_o = 111;
		public const Int32 SYSTEM_KEY_p = 112;
		public const Int32 SYSTEM_KEY_q = 113;
		public const Int32 SYSTEM_KEY_r = 114;
		public const Int32 SYSTEM_KEY_s = 115;
		public const Int32 SYSTEM_KEY_t = 116;
		public const Int32 SYSTEM_KEY_u = 117;
		public const Int32 SYSTEM_KEY_v = 118;
		public const Int32 SYSTEM_KEY_w = 119;
		public const Int32 SYSTEM_KEY_x = 120;
		public const Int32 SYSTEM_KEY_y = 121;
		public const Int32 SYSTEM_KEY_z = 122;
		public const Int32 SYSTEM_KEY_BRACE_OPEN = 123;
		public const Int32 SYSTEM_KEY_I_BEAM = 124;
		public const Int32 SYSTEM_KEY_BRACE_CLOSE = 125;
		public const Int32 SYSTEM_KEY_TILDE_shift = 126;
		public const Int32 SYSTEM_KEY_DELETE = 127;

		// platform
		public static platformChoice platform = platformChoice.pc;
		public static bool appIsFree = true;

		// app version is for public display only
		public static string appVersionString = "0.15.3.3";


		/*
		FUNCTIONS
		*/

		private static Form1 windowsForm;

		// save form object for future calls
		public static void systemInit (Form1 theForm)
		{
			// Every method that reads the form dereferences this field, so it must be set before
			// any of them is called.
			windowsForm = theForm;
		}

		// begin a task in a new thread
		public static void beginTaskInNewThread (Action theTask)
		{
			// Runs the action on the default scheduler, that is a thread-pool thread; the returned
			// Task is not kept, so callers cannot wait on it.
			Task.Factory.StartNew(theTask, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
		}

		// gets a run-time platform value as an Int32
		public static Int32 procGetValue (Int32 whatValue)
		{
			// nullify HTML5 targeting
			if (whatValue == VALUE_LANGUAGE)
				return 0;

			// current background state
			else
			if (whatValue == VALUE_IN_BACKGROUND)
				return (windowsForm.isInBackground ? 1 : 0);

			// current minimized state
			else
			if (whatValue == VALUE_MINIMIZED)
				return ((windowsForm.WindowState == System.Windows.Forms.FormWindowState.Minimized) ? 1 : 0);

			// random value system
			else
			if (whatValue == VALUE_RANDOM_SEED)
			{
				// burn extra mostly chaotic time and math
				Int32 onSeed = Environment.TickCount % 3000;
				// The discard count comes from a tick-count remainder below 3000. For example,
				// 1234 throws away 1233 values before the seed is drawn, while a remainder of 0 or
				// below (TickCount can be negative) throws away none. The drawn double times 1e9
				// stays within Int32.
				while ((onSeed = (onSeed - 1)) > 0)
					systemRandom.NextDouble();
				onSeed = (Int32)(systemRandom.NextDouble() * 1000000000d);
				// Reseeding with the returned value means that passing it back through
				// procSetValue restarts the same sequence.
				systemRandom = new Random(onSeed);
				return onSeed;
			}

			// current date
			else
			if (whatValue == VALUE_DATE)
			{
				Int32 deviceDate = 0; // not used at the moment
				return deviceDate;
			}

			// default
			return 0;
		}

		// sets a run-time platform state value
		public static void procSetValue (Int32 whatValue, Int32 theValue)
		{
			// Identifiers not matched below fall through and change nothing.
			if (whatValue == VALUE_RANDOM_SEED)
			{
				systemRandom = new Random(theValue);
				return;
			}
			else
			if (whatValue == VALUE_INITIALIZED)
				return; // ignored on this platform
			if (whatValue == VALUE_ACTIVE_GAME)
				return; // ignored on this platform
			if (whatValue == VALUE_ACTIVE_LANGUAGE)
				return; // not used
			// Exit signals the forms' message loops to end; this method returns straight after the
			// call.
			if (whatValue == VALUE_QUIT_APP)
			{
				System.Windows.Forms.Application.Exit();
				return;
			}
		}

		/// <summary>
		/// Seeded from the tick count when the class loads, and replaced by each seeding through
		/// procGetValue or procSetValue.
		/// </summary>
		private static Random systemRandom = new Random(Environment.TickCount);
		public static double procRandom ()
		{
			return systemRandom.NextDouble();
		}

		// returns a new file with no file extension added
		public static myFile newFileFromResource (string pathName, string fileName)
		{
			return new myFile (pathName, fileName);
		}

		// toggle full screen in some way
		// 1 == force off, 2 == force on, 3 == toggle
		public static bool procFullScreen (Int32 action)
		{
			// Actions 1 and 2 toggle only when the state differs, 3 always toggles, and any other
			// value changes nothing; the return value is the state after any change.
			if (action == 1 && windowsForm.fsFullScreenOn)
				windowsForm.toggleFullScreen();
			else
			if (action == 2 && ! windowsForm.fsFullScreenOn)
				windowsForm.toggleFullScreen();
			else
			if (action == 3)
				windowsForm.toggleFullScreen();
			return windowsForm.fsFullScreenOn;
		}

		// cursor visibility
		public static bool cursorIsVisible = true;
		/// <summary>
		/// cursorIsOn records whether this class last called Show or Hide, so each Hide is matched
		/// by exactly one Show.
		/// </summary>
		private static bool cursorIsOn = true;
		private static bool cursorIsInApp = false;
		public static void procSetCursor(bool visible)
		{
			// Work is done only when the requested visibility or the form's cursor-in-app flag has
			// changed since the last call.
			if
			(
				(visible != cursorIsVisible)
				||
				(cursorIsInApp != windowsForm.cursorInApp)
			)
			{
				cursorIsVisible = visible;
				cursorIsInApp = windowsForm.cursorInApp;
				// The cursor is hidden only when hiding is requested and the pointer is inside the
				// app; once it leaves, the next call shows it again.
				if (cursorIsVisible || (! cursorIsInApp))
				{
					if (! cursorIsOn)
					{
						System.Windows.Forms.Cursor.Show();
						cursorIsOn = true;
					}
				}
				else
				{
					if (cursorIsOn)
					{
						System.Windows.Forms.Cursor.Hide();
						cursorIsOn = false;
					}
				}
			}
		}

		// launch a URL if desired
		public static bool procLaunchURL(string url)
		{
			// Full screen is forced off first; any exception from starting the process is
			// discarded, and true is returned in every case.
			procFullScreen(1);
			try { System.Diagnostics.Process.Start(url); }
			catch { }
			return true;
		}
    }
}
