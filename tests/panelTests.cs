/*
 * Drives the one shared game through the fixture to test the help pages, the options panel, and
 * the keys and menus used in play. Helpers reach the form's menus and the game's fields by name
 * through get and set. They also turn an options row into a screen point from the near plane's
 * bounds. Each test starts from the title through startStage or toTitle. Tests that change shared
 * features, the sample model or options values put them back before they end.
 */
using System.IO;
using System.Threading;
using System.Windows.Forms;
using app.core;
using app.ui;
using platform.launch;
using rendering.model;
using tools.platform;
using Xunit;
using static game.tests.gameFixture;

namespace game.tests
{
	/// <summary>
	/// Jobs 5 to 7: the help pages, the options panel and the keys in play, sent the way Form1
	/// sends them to the one running game.
	/// </summary>
	[Collection("game")]
	public class panelTests
	{
		private gameFixture fixture;

		public panelTests(gameFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>Esc to the title, Enter to stage select, Enter to start; help counts as seen unless told, and unseen is left open.</summary>
		void startStage(bool helpSeen = true)
		{
			fixture.toTitle();
			// helpHasBeenSeen is set through fixture.run before the stage starts; false makes the
			// help pages open at the stage.
			fixture.run(() => set(typeof(asteroids), "helpHasBeenSeen", helpSeen));
			fixture.key(Keys.Enter);
			fixture.key(Keys.Enter);
		}

		/// <summary>Opens one of Form1's menus, as a press on the menu bar does, and returns its items' names.</summary>
		string[] openMenu(string menuName)
		{
			return fixture.run(() =>
			{
				ToolStripMenuItem menu = (ToolStripMenuItem)get(fixture.form, menuName);
				// Showing the drop-down raises DropDownOpening, which Form1 handles for each menu,
				// so the items and their check marks are current before they are read.
				menu.ShowDropDown();
				menu.HideDropDown();
				string[] names = new string[menu.DropDownItems.Count];
				for (int i = 0; i < names.Length; i++)
					names[i] = (menu.DropDownItems[i] is ToolStripMenuItem && ((ToolStripMenuItem)menu.DropDownItems[i]).Checked ? "*" : "") + menu.DropDownItems[i].Text;
				return names;
			});
		}

		void menuClick(string menuName, string itemName)
		{
			// The menu is opened first so its items are current; then every item whose text
			// matches is clicked.
			openMenu(menuName);
			fixture.run(() =>
			{
				ToolStripMenuItem menu = (ToolStripMenuItem)get(fixture.form, menuName);
				foreach (ToolStripItem item in menu.DropDownItems)
					if (item.Text == itemName)
						item.PerformClick();
			});
		}

		options gameOptions
		{
			get { return (options)get(fixture.game, "gameOptions"); }
		}

		/// <summary>Row's slider at a fraction of its width, or its Reset button, laid out as options.processOptions lays them; held, the press is not released.</summary>
		void clickOptionsRow(int row, float fraction, bool reset, bool held = false)
		{
			float l = (float)get(fixture.game, "nearPlaneL"), r = (float)get(fixture.game, "nearPlaneR");
			float b = (float)get(fixture.game, "nearPlaneB"), t = (float)get(fixture.game, "nearPlaneT");
			// Sizes follow the near plane: a character is 1/36 of its height, a row 1/12, a side
			// frame 1/8 of its width, and the inset 1/6 of a row. With a height of 2, for example,
			// a row is 1/6 and the inset 1/36.
			float charSize = (t - b) / 36, frameHeight = (t - b) / 12, frameWidth = (r - l) * 0.125f, inset = frameHeight / 6;
			float leftX = l + frameWidth - inset, rightX = r - frameWidth + inset;
			// Each row lies one frameHeight below the row before, starting two insets above the
			// first frame line under the top.
			float downY = t - frameHeight + inset + inset - row * frameHeight;
			int[] point;
			// Reset is 1.5 characters past the slider's right end and 0.6 of a character up. The
			// slider point is the given fraction of the way from leftX to rightX, a quarter row
			// up.
			if (reset)
				point = uiPoint(fixture.game, rightX + charSize * 1.5f, downY + charSize * 0.6f);
			else
				point = uiPoint(fixture.game, leftX + (rightX - leftX) * fraction, downY + frameHeight * 0.25f);
			// A held press is never released here, so the slider stays grabbed until the test
			// calls release.
			if (held)
				fixture.press(point[0], point[1]);
			else
				fixture.click(point[0], point[1]);
		}

		[Fact]
		public void helpPagesComeAtTheFirstStageAndTheirFirstCloseSavesAndStarts()
		{
			startStage(false);
			Assert.True((bool)get(fixture.game, "helpIsActive"));
			// With help unseen, the stage opens help on page 0.
			Assert.Equal(0, help.helpState);

			// Help control 1 goes forward and control 0 goes back. Two presses forward reach 2,
			// one back gives 1, and the second forward press after that, made on page 2, closes
			// help.
			fixture.pressControl(helpInstance, 1);
			fixture.pressControl(helpInstance, 1);
			Assert.Equal(2, help.helpState);
			fixture.pressControl(helpInstance, 0);
			Assert.Equal(1, help.helpState);
			fixture.pressControl(helpInstance, 1);
			fixture.pressControl(helpInstance, 1);

			Assert.False((bool)get(fixture.game, "helpIsActive"));
			Assert.True((bool)get(typeof(asteroids), "helpHasBeenSeen"));
			// Closing help the first time saves help-shown to the preferences and moves the game
			// on to getReady.
			Assert.True(new myPrefs(Form1.prefsFileName).readBoolean("help-shown", false));
			Assert.Equal(asteroids.gameStates.getReady, fixture.game.gameState);
		}

		[Fact]
		public void optionsRowsSetTheirValuesAndResetRestoresThem()
		{
			startStage();
			fixture.key(Keys.Tab);
			Assert.True(gameOptions.optionsAreOn);

			// Row 4 at 30% sets its value to 0.3, and the first asteroid model's diffuse red
			// follows it. Reset brings both back to 0.75.
			clickOptionsRow(4, 0.3f, false);
			mdlModel asteroid = ((mdlModel[])get(typeof(asteroids), "asteroidModels"))[0];
			Assert.Equal(0.3f, gameOptions.optionsValues[4], 2);
			Assert.Equal(0.3f, asteroid.materialArray[0].materialDiffuse[0], 2);
			clickOptionsRow(4, 0, true);
			Assert.Equal(0.75f, gameOptions.optionsValues[4]);
			Assert.Equal(0.75f, asteroid.materialArray[0].materialDiffuse[0]);

			// Escape closes options and leaves the stage in getReady.
			fixture.key(Keys.Escape);
			Assert.False(gameOptions.optionsAreOn);
			Assert.Equal(asteroids.gameStates.getReady, fixture.game.gameState);
		}

		[Fact]
		public void aCameraSliderHeldWhileTheGameGoesToTheTitleLetsTheFramesGoOn()
		{
			startStage();
			float before = gameOptions.optionsValues[0];
			fixture.key(Keys.Tab);
			// The camera slider on row 0 is pressed and held while two Escapes take the game back
			// to the title.
			clickOptionsRow(0, 0.5f, false, true);
			fixture.key(Keys.Escape);
			fixture.key(Keys.Escape);
			// options open over the title, where the held camera row is dimmed
			Thread tab = new Thread(() => fixture.key(Keys.Tab));
			tab.Start();
			Assert.True(tab.Join(10000), "the frame did not end");
			// Releases the held press, closes options and restores row 0's value so later tests
			// see the camera as before.
			fixture.release(0, 0);
			fixture.key(Keys.Escape);
			Assert.False(gameOptions.optionsAreOn);
			fixture.run(() => gameOptions.setOptionsValue(0, before));
		}

		[Fact]
		public void keysInPlayToggleAndCycleTheirSettings()
		{
			startStage();
			// Each setting is read before any key is sent, so every expected value can be given
			// relative to it.
			bool cockpit = (bool)get(fixture.game, "cockpitView");
			bool helpOn = options.optionsHelpOn;
			int shield = (int)get(fixture.game, "shieldIndex");
			int setup = (int)get(typeof(asteroids), "gameSetup");
			int background = (int)get(typeof(asteroids), "gameBackground");

			fixture.key(Keys.Oemtilde, '~');
			fixture.key(Keys.Space, ' ');
			fixture.key(Keys.Oemplus, '+');
			fixture.key(Keys.Right);
			fixture.key(Keys.Down);
			Assert.NotEqual(cockpit, (bool)get(fixture.game, "cockpitView"));
			Assert.NotEqual(helpOn, options.optionsHelpOn);
			// Shields and setups cycle through four values and backgrounds through three, so each
			// key forward gives (old + 1) modulo that count, and the second set of keys undoes the
			// first.
			Assert.Equal((shield + 1) % 4, (int)get(fixture.game, "shieldIndex"));
			Assert.Equal((setup + 1) % 4, (int)get(typeof(asteroids), "gameSetup"));
			Assert.Equal((background + 1) % 3, (int)get(typeof(asteroids), "gameBackground"));
			fixture.key(Keys.Oemtilde, '`');
			fixture.key(Keys.Space, ' ');
			fixture.key(Keys.OemMinus, '-');
			fixture.key(Keys.Left);
			fixture.key(Keys.Up);
			Assert.Equal(cockpit, (bool)get(fixture.game, "cockpitView"));
			Assert.Equal(helpOn, options.optionsHelpOn);
			Assert.Equal(shield, (int)get(fixture.game, "shieldIndex"));
			Assert.Equal(setup, (int)get(typeof(asteroids), "gameSetup"));
			Assert.Equal(background, (int)get(typeof(asteroids), "gameBackground"));

			item[] items = (item[])get(fixture.game, "itemList");
			int score = (int)get(fixture.game, "scoreTotal");
			Assert.Contains(items, i => i.type == item.itemType.asteroid);
			// Delete removes every asteroid but keeps the ship and leaves the score as it was.
			fixture.key(Keys.Delete);
			Assert.DoesNotContain(items, i => i.type == item.itemType.asteroid);
			Assert.Equal(item.itemType.ship, items[(int)get(fixture.game, "shipIndex")].type);
			Assert.Equal(score, (int)get(fixture.game, "scoreTotal"));
		}

		[Fact]
		public void shieldsSetupsAndBackgroundsWrapAtBothEnds()
		{
			startStage();
			menuClick("featuresMenu", "Shield: Cube");
			// The chosen shield shows as checked. '=' then moves on to sphere and '-' moves back,
			// as Right and Left do for models and Down and Up for backgrounds.
			Assert.Contains("*Shield: Cube", openMenu("featuresMenu"));
			fixture.key(Keys.Oemplus, '=');
			Assert.True(asteroids.featureIsActive(asteroids.features.shieldSphere));
			fixture.key(Keys.OemMinus, '-');
			Assert.True(asteroids.featureIsActive(asteroids.features.shieldCube));

			menuClick("featuresMenu", "Models: Refraction");
			fixture.key(Keys.Right);
			Assert.True(asteroids.featureIsActive(asteroids.features.modelsDefault));
			fixture.key(Keys.Left);
			Assert.True(asteroids.featureIsActive(asteroids.features.modelsRefraction));

			menuClick("featuresMenu", "Background: Desert");
			fixture.key(Keys.Down);
			Assert.True(asteroids.featureIsActive(asteroids.features.backgroundSpace));
			fixture.key(Keys.Up);
			Assert.True(asteroids.featureIsActive(asteroids.features.backgroundDesert));
			// Only one background is active at a time.
			Assert.False(asteroids.featureIsActive(asteroids.features.backgroundSpace));

			fixture.run(() =>
			{
				// Puts back the sphere shield, default models and space background.
				asteroids.invokeFeature(asteroids.features.backgroundSpace);
				asteroids.invokeFeature(asteroids.features.modelsDefault);
				asteroids.invokeFeature(asteroids.features.shieldSphere);
			});
		}

		[Fact]
		public void sampleModelsAreListedWhenTheirFileExistsAndTakeMaterialEffects()
		{
			// Creating sampleFiles[2]'s folder with sampleFiles[3]'s file in it is what makes the
			// sample appear in the menu.
			string dir = "source-data/samples/" + asteroids.sampleFiles[2];
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, asteroids.sampleFiles[3]), "v 0 0 0\nv 1 0 0\nv 0 1 0\nf 1 2 3\n");
			try
			{
				startStage();
				// None comes first and is checked while no sample is loaded; only samples whose
				// file exists follow it.
				Assert.Equal(new[] { "*None", "Ornithopter" }, openMenu("samplesMenu"));
				menuClick("samplesMenu", "Ornithopter");
				// Allows up to 300 frames for the sample to reach readyToRender.
				for (int i = 0; i < 300 && ((mdlModel)get(typeof(asteroids), "sampleModel")).getState() != mdlModel.modelState.readyToRender; i++)
					fixture.frames(1);
				mdlModel sample = (mdlModel)get(typeof(asteroids), "sampleModel");
				Assert.Equal(mdlModel.modelState.readyToRender, sample.getState());

				menuClick("materialsMenu", "Mirror: 100%");
				// "Mirror: 100%" sets material index 4 and makes reflect -1, and choosing an
				// intensity afterward keeps reflect at -1.
				Assert.Equal(4, asteroids.sampleMatIndex);
				Assert.Equal(-1f, sample.materialArray[0].materialReflect);
				menuClick("materialsMenu", "Material Colors: 25%");
				Assert.Equal(1, asteroids.sampleIntensityIndex);
				Assert.Equal(-1f, sample.materialArray[0].materialReflect);
			}
			finally
			{
				fixture.run(() =>
				{
					// Puts the material choices back and unloads the sample before its folder is
					// deleted; the null check after the finally confirms the unload.
					asteroids.setSampleMaterials(3);
					asteroids.setSampleMaterials(asteroids.sampleNumIntensities + 1);
					asteroids.setSampleModel(0);
				});
				Directory.Delete("source-data/samples", true);
				if (Directory.GetFileSystemEntries("source-data").Length == 0) Directory.Delete("source-data");
			}
			Assert.Null(get(typeof(asteroids), "sampleModel"));
		}

		[Fact]
		public void helpFromItsControlClosesWithoutRestartingOnceSeen()
		{
			startStage();
			asteroids game = fixture.game;
			// Controls 0 and then 4 open help from play. Help opens on page 0 with its control 0
			// hidden.
			fixture.pressControl(game, 0);
			fixture.pressControl(game, 4);
			Assert.True((bool)get(game, "helpIsActive"));
			Assert.Equal(0, help.helpState);
			Assert.False(((control[])get(helpInstance, "controlList"))[0].visible);

			fixture.pressControl(helpInstance, 1);
			fixture.pressControl(helpInstance, 1);
			// On the last page control 1 shows a checkmark. Pressing it closes help, and the game
			// stays paused without the stage restarting, since help was already seen.
			Assert.Equal(control.iconType.checkmark, ((control[])get(helpInstance, "controlList"))[1].icon);
			fixture.pressControl(helpInstance, 1);
			Assert.False((bool)get(game, "helpIsActive"));
			Assert.True((bool)get(game, "gameIsPaused"));
		}

		[Fact]
		public void aControlDrawsTheOptionsIcon()
		{
			fixture.toTitle();
			control info = ((control[])get(fixture.game, "controlList"))[1];
			// Draws one frame with the options icon on the info control; the finally puts the info
			// icon back for later tests.
			info.icon = control.iconType.options;
			try
			{
				fixture.frames(1);
			}
			finally
			{
				info.icon = control.iconType.info;
			}
		}

		[Fact]
		public void theInfoControlOpensOptionsWhoseCameraRowsIgnorePressesOnTheMenus()
		{
			startStage();
			// Escape from play goes to the title, where control 1 opens options.
			fixture.key(Keys.Escape);
			fixture.pressControl(fixture.game, 1);
			Assert.True(gameOptions.optionsAreOn);
			float before = gameOptions.optionsValues[0];
			// A press at 90% on camera row 0 must leave its value unchanged here.
			clickOptionsRow(0, 0.9f, false);
			Assert.Equal(before, gameOptions.optionsValues[0]);

			// Control 0 closes options, and the game stays on the title.
			fixture.pressControl(fixture.game, 0);
			Assert.False(gameOptions.optionsAreOn);
			Assert.Equal(asteroids.gameStates.titleScreen, fixture.game.gameState);
		}
	}
}
