using System;
using System.Reflection;
using System.Windows.Forms;
using app.core;
using app.module;
using app.ui;
using rendering.core;
using Xunit;
using static game.tests.gameFixture;

namespace game.tests
{
	/// <summary>
	/// Jobs 2 to 4: title and stage select, playing a stage, and the game's own controls, with
	/// input sent the way Form1 sends it. Controls are pressed at their screen positions; then
	/// the rules these rest on (splitting and scoring, collisions, wrapping).
	/// </summary>
	[Collection("game")]
	public class playTests
	{
		private gameFixture fixture;

		public playTests(gameFixture fixture)
		{
			this.fixture = fixture;
		}

		private object call(string name, params object[] args)
		{
			MethodInfo method = typeof(asteroids).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance);
			return fixture.run(() => method.Invoke(fixture.game, args));
		}

		private item[] items
		{
			get { return (item[])get(fixture.game, "itemList"); }
		}

		private item ship
		{
			get { return items[(int)get(fixture.game, "shipIndex")]; }
		}

		private int score
		{
			get { return (int)get(fixture.game, "scoreTotal"); }
		}

		// Window pixels (y down) of a point the game's 3D camera put at twoD x, y (y up).
		private int[] screenPoint(float x, float y)
		{
			float[] bounds = (float[])get(fixture.game, "gameBounds");
			return new int[] { (int)x, (int)(bounds[1] + bounds[3] - y) };
		}

		// Steps the game by seconds of play in frames of a quarter second.
		private void wait(double seconds)
		{
			fixture.run(() =>
			{
				for (double done = 0; done < seconds; done += 0.25)
				{
					fixture.now += 0.25;
					appEntry.mainDrawScreen(fixture.now);
				}
			});
		}

		// Title, stage select, start; then through "Get Ready" into play.
		private void play()
		{
			fixture.startStage();
			Assert.Equal(asteroids.gameStates.getReady, fixture.game.gameState);
			for (int ii = 0; ii < 40 && fixture.game.gameState == asteroids.gameStates.getReady; ii++)
				wait(0.25);
			Assert.Equal(asteroids.gameStates.playing, fixture.game.gameState);
		}

		private int count(item.itemType type)
		{
			int found = 0;
			foreach (item theItem in items)
				if (theItem.type == type)
					found++;
			return found;
		}

		private int activeLasers(projectile.projectileType type)
		{
			int found = 0;
			foreach (projectile laser in (projectile[])get(fixture.game, "laserList"))
				if (laser.active && laser.type == type)
					found++;
			return found;
		}

		// Enter and Esc between the two are startTests.keysReachTheGameInItsCodes
		[Fact]
		public void playAndBackControlsMoveBetweenTitleAndStageSelect()
		{
			fixture.toTitle();
			Assert.Equal(asteroids.gameStates.titleScreen, fixture.game.gameState);
			fixture.pressControl(fixture.game, 0);
			Assert.Equal(asteroids.gameStates.stageSelect, fixture.game.gameState);
			fixture.pressControl(fixture.game, 1);
			Assert.Equal(asteroids.gameStates.titleScreen, fixture.game.gameState);
		}

		[Fact]
		public void pressOnEmptySpaceMovesTheShipAndDoubleClickFires()
		{
			play();
			ship.velocityX = ship.velocityY = 0;
			fixture.frames(1);
			// a spot 250 pixels right of the ship that no item covers, with no item near enough
			// to the ship to meet it on the way
			float spotX = ship.twoD_X + 250, spotY = ship.twoD_Y;
			foreach (item theItem in items)
				if (theItem != ship && (Math.Abs(specs.wrapLocation(theItem.curLocX - ship.curLocX)) < 40 && Math.Abs(specs.wrapLocation(theItem.curLocY - ship.curLocY)) < 40
					|| theItem.twoD_Visible && Math.Abs(theItem.twoD_X - spotX) < theItem.twoD_Radius && Math.Abs(theItem.twoD_Y - spotY) < theItem.twoD_Radius))
					theItem.type = item.itemType.none;
			int[] spot = screenPoint(spotX, spotY);
			fixture.press(spot[0], spot[1]);
			fixture.frames(30);
			Assert.Equal(item.itemStatus.trackingMove, ship.status);
			Assert.True(ship.velocityX > 10 && Math.Abs(ship.velocityY) < ship.velocityX / 4);
			fixture.release(spot[0], spot[1]);
			Assert.Equal(item.itemStatus.none, ship.status);

			fixture.press(spot[0], spot[1], 2);
			Assert.Equal(item.itemStatus.trackingFire, ship.status);
			Assert.Equal(4, activeLasers(projectile.projectileType.laserGreen));
			fixture.release(spot[0], spot[1]);
		}

		[Fact]
		public void pressOnAsteroidFiresLasersThatSplitItAndScore()
		{
			play();
			item target = Array.FindLast(items, theItem => theItem.type == item.itemType.asteroid);
			// a large asteroid parked 25 units ahead of a stopped ship
			double heading = ship.angleZ * Math.PI / 180;
			ship.velocityX = ship.velocityY = 0;
			target.modelRadius = target.collisionRadius = 8;
			target.velocityX = target.velocityY = 0;
			target.curLocX = specs.wrapLocation(ship.curLocX + 25 * (float)Math.Cos(heading));
			target.curLocY = specs.wrapLocation(ship.curLocY + 25 * (float)Math.Sin(heading));
			// nothing else to meet the volley or split meanwhile: no other item, no UFO shot in flight
			foreach (item theItem in items)
				if (theItem != ship && theItem != target)
					theItem.type = item.itemType.none;
			foreach (projectile shot in (projectile[])get(fixture.game, "laserList"))
				if (shot.type != projectile.projectileType.laserGreen)
					shot.active = false;
			fixture.frames(1);
			Assert.True(target.twoD_Visible);
			int[] point = screenPoint(target.twoD_X, target.twoD_Y);

			fixture.press(point[0], point[1]);
			Assert.Equal(item.itemStatus.trackingFire, ship.status);
			Assert.True(activeLasers(projectile.projectileType.laserGreen) >= 4);
			int asteroidsBefore = 0;
			for (int ii = 0; ii < 60 && score == 0; ii++)
			{
				asteroidsBefore = count(item.itemType.asteroid);
				fixture.frames(1);
			}
			Assert.Equal(300, score);
			Assert.Equal(asteroidsBefore + 1, count(item.itemType.asteroid));
			Assert.True(target.modelRadius < 8);
			fixture.release(point[0], point[1]);

			// the volley's last lasers can still split the pieces; the shown score then catches up
			for (int ii = 0; ii < 60 && activeLasers(projectile.projectileType.laserGreen) > 0; ii++)
				fixture.frames(1);
			fixture.frames(30);
			Assert.Equal(score.ToString(), get(get(typeof(asteroids), "textCurrentScore"), "currentText"));
			Assert.Equal("123456", get(get(typeof(asteroids), "textHighScore"), "currentText"));
		}

		[Fact]
		public void aPressAreaNearTheCameraIsTheObjectsSizeOnScreen()
		{
			// a 100-pixel view 2 units wide at the near plane 1: a radius 0.5 at depth 2 spans 12.5 pixels
			camera theCamera = new camera();
			theCamera.setViewPort(0, 0, 100, 100);
			theCamera.matrixFrustum(-1, 1, -1, 1, 1, 100);
			theCamera.reset(true);
			Assert.True(theCamera.boundsAreVisible(0, 0, -2, 0.5f, 0));
			Assert.Equal(12.5f, theCamera.twoD_Radius, 3);
		}

		[Fact]
		public void ufoFiresAndMoreUfosCome()
		{
			play();
			int ufos = count(item.itemType.ufo);
			Assert.Equal(1, ufos);
			for (int ii = 0; ii < 90 && activeLasers(projectile.projectileType.laserRed) == 0; ii++)
				fixture.frames(1);
			Assert.True(activeLasers(projectile.projectileType.laserRed) > 0);
			// room in the item list, which UFO shots that split asteroids and new power-ups fill
			for (int ii = 0, cleared = 0; ii < items.Length && cleared < 16; ii++)
				if (items[ii].type == item.itemType.asteroid)
				{
					items[ii].type = item.itemType.none;
					cleared++;
				}
			// a UFO of the stage can be shot down meanwhile, so a new one shows as a rise in the count
			bool cameMore = false;
			for (double waited = 0; waited < 32 && !cameMore; waited += 0.25)
			{
				ufos = count(item.itemType.ufo);
				wait(0.25);
				cameMore = count(item.itemType.ufo) > ufos;
			}
			Assert.True(cameMore);
		}

		[Fact]
		public void powerUpsActWhenTaken()
		{
			play();
			status gameStatus = (status)get(fixture.game, "gameStatus");
			call("inflictShipDamage", 0.5f);
			call("inflictShipDamage", 0.5f);
			call("inflictShipDamage", 0.5f);
			Assert.Equal(0.0f, (float)get(fixture.game, "shipShield"));
			Assert.Equal(0.5f, (float)get(fixture.game, "shipHealth"));
			int rapidFire = gameStatus.rapidFireRemaining, fireball = gameStatus.fireballRemaining;

			foreach (item.itemSubType kind in new[] { item.itemSubType.shockwave, item.itemSubType.shield, item.itemSubType.health, item.itemSubType.rapidFire, item.itemSubType.repulse, item.itemSubType.fireball })
			{
				item powerUp = fixture.run(() => fixture.game.spawnPowerUp());
				powerUp.subType = kind;
				powerUp.curLocX = ship.curLocX;
				powerUp.curLocY = ship.curLocY;
				powerUp.velocityX = ship.velocityX;
				powerUp.velocityY = ship.velocityY;
				fixture.frames(1);
				Assert.Equal(item.itemType.none, powerUp.type);
			}
			Assert.Contains((effect[])get(fixture.game, "effectList"), theEffect => theEffect.type == effect.effectType.shockwave);
			Assert.Equal(0.3333f, (float)get(fixture.game, "shipShield"), 3);
			Assert.Equal(0.8333f, (float)get(fixture.game, "shipHealth"), 3);
			Assert.Equal(rapidFire + 80, gameStatus.rapidFireRemaining);
			Assert.True((float)get(fixture.game, "shipRepulseRemaining") > 24);
			Assert.Equal(fireball + 50, gameStatus.fireballRemaining);
		}

		[Fact]
		public void damageWearsShieldThenHealthUntilYouLoseThenRestart()
		{
			play();
			item rock = Array.FindLast(items, theItem => theItem.type == item.itemType.asteroid);
			float lastShield = 1, lastHealth = 1;
			for (int ii = 0; ii < 20 && fixture.game.gameState == asteroids.gameStates.playing; ii++)
			{
				// an asteroid rams the ship from the right at 120 units a second
				ship.velocityX = ship.velocityY = 0;
				rock.velocityX = -120;
				rock.velocityY = 0;
				rock.curLocX = specs.wrapLocation(ship.curLocX + ship.collisionRadius + rock.collisionRadius - 1);
				rock.curLocY = ship.curLocY;
				fixture.frames(1);
				float shield = (float)get(fixture.game, "shipShield"), health = (float)get(fixture.game, "shipHealth");
				Assert.True(shield < lastShield || health < lastHealth);
				Assert.True(health == 1 || shield == 0);
				lastShield = shield;
				lastHealth = health;
			}
			Assert.Equal(asteroids.gameStates.gameOver, fixture.game.gameState);
			Assert.Equal(0.0f, lastHealth);
			status gameStatus = (status)get(fixture.game, "gameStatus");
			Assert.Equal(new[] { 0.0f, 0.0f }, new[] { gameStatus.shipShield, gameStatus.shipHealth });

			fixture.key(Keys.Enter);
			Assert.Equal(asteroids.gameStates.getReady, fixture.game.gameState);
			Assert.Equal(1.0f, (float)get(fixture.game, "shipHealth"));
		}

		[Fact]
		public void pauseResumeRestartAndStageSelectFromControls()
		{
			play();
			fixture.pressControl(fixture.game, 0);
			Assert.True((bool)get(fixture.game, "gameIsPaused"));
			float x = ship.curLocX, y = ship.curLocY;
			fixture.frames(10);
			Assert.Equal(x, ship.curLocX);
			Assert.Equal(y, ship.curLocY);

			fixture.pressControl(fixture.game, 0);
			Assert.False((bool)get(fixture.game, "gameIsPaused"));
			fixture.frames(10);
			Assert.NotEqual(y, ship.curLocY);

			fixture.pressControl(fixture.game, 0);
			fixture.pressControl(fixture.game, 1);
			Assert.Equal(asteroids.gameStates.getReady, fixture.game.gameState);
			Assert.False((bool)get(fixture.game, "gameIsPaused"));

			fixture.pressControl(fixture.game, 0);
			fixture.pressControl(fixture.game, 2);
			Assert.Equal(asteroids.gameStates.stageSelect, fixture.game.gameState);
		}

		// blastItem as a laser (effect 0), a chain (effect 5) or the blast-all key (effect -1) calls it
		private void blast(item theItem, int effectID, bool playerScored)
		{
			call("blastItem", Array.IndexOf(items, theItem), theItem.curLocX, theItem.curLocY, effectID, effectID == 5, playerScored);
		}

		[Fact]
		public void blastsSplitAsteroidsByMassAndScoreBySize()
		{
			fixture.toTitle();
			item rock = Array.Find(items, theItem => theItem.type == item.itemType.asteroid);
			int score0 = score, asteroids0 = count(item.itemType.asteroid);
			item fragment = items[(int)call("unusedItemIndex")];

			// large (radius 6.73 and up): 300 and two fragments that keep 0.75 r³ between them
			rock.modelRadius = rock.collisionRadius = 8;
			blast(rock, 0, true);
			Assert.Equal(score0 + 300, score);
			Assert.Equal(asteroids0 + 1, count(item.itemType.asteroid));
			Assert.Equal(item.itemType.asteroid, fragment.type);
			Assert.Equal(0.75 * 512, Math.Pow(rock.modelRadius, 3) + Math.Pow(fragment.modelRadius, 3), 1);
			Assert.True(rock.modelRadius >= 3.49f && fragment.modelRadius >= 3.49f);
			Assert.Equal(new[] { 3, 3 }, new[] { rock.invulnerableTime, fragment.invulnerableTime });

			// medium splits for 200; a chain's fragments are not invulnerable
			rock.modelRadius = rock.collisionRadius = 6;
			rock.invulnerableTime = 0;
			blast(rock, 5, true);
			Assert.Equal(score0 + 500, score);
			Assert.Equal(asteroids0 + 2, count(item.itemType.asteroid));
			Assert.Equal(0, rock.invulnerableTime);

			// small (under 4.85) goes for 100; a UFO for 1000
			rock.modelRadius = rock.collisionRadius = 4;
			blast(rock, 0, true);
			Assert.Equal(item.itemType.none, rock.type);
			Assert.Equal(score0 + 600, score);
			item ufo = fixture.run(() => fixture.game.spawnUFO());
			blast(ufo, 0, true);
			Assert.Equal(item.itemType.none, ufo.type);
			Assert.Equal(score0 + 1600, score);

			// blast-all: a large asteroid is removed whole and nothing scores
			fragment.modelRadius = fragment.collisionRadius = 8;
			blast(fragment, -1, false);
			Assert.Equal(item.itemType.none, fragment.type);
			Assert.Equal(score0 + 1600, score);
		}

		private static item rock(float x, float y, float radius)
		{
			item theItem = new item();
			theItem.type = item.itemType.asteroid;
			theItem.curLocX = x;
			theItem.curLocY = y;
			theItem.modelRadius = theItem.collisionRadius = radius;
			return theItem;
		}

		[Fact]
		public void collisionsFindTheDeepestOverlapAcrossTheEdgeAndBounce()
		{
			item a = rock(0, 0, 5), b = rock(8, 0, 5), c = rock(0, 6, 5), touching = rock(-10, 0, 5);
			item[] list = { a, b, c, touching };
			Assert.Equal(2, a.findCollision(list, list.Length));
			c.type = item.itemType.none;
			Assert.Equal(1, a.findCollision(list, list.Length));
			b.type = item.itemType.demoShip;
			Assert.Equal(-1, a.findCollision(list, list.Length));

			item left = rock(-139, 0, 2), right = rock(139, 0, 2);
			Assert.Equal(1, left.findCollision(new[] { left, right }, 2));

			b.type = item.itemType.asteroid;
			a.velocityX = 10;
			b.velocityX = -10;
			a.reflectCollision(b, 0);
			Assert.Equal(-10, a.velocityX, 3);
			Assert.Equal(10, b.velocityX, 3);
			a.removeOverlap(list, list.Length);
			Assert.Equal(-1, a.findCollision(list, list.Length));

			// centres that coincide are still pushed apart
			item d = rock(50, 50, 5), e = rock(50, 50, 5);
			d.removeOverlap(new[] { d, e }, 2);
			Assert.True(Math.Abs(e.curLocX - d.curLocX) + Math.Abs(e.curLocY - d.curLocY) >= 10);
		}

		[Fact]
		public void itemsAndTheCameraWrapAtTheFieldsEdge()
		{
			Assert.Equal(-139, specs.wrapLocation(141));
			Assert.Equal(139, specs.wrapLocation(-141));
			Assert.Equal(100, specs.wrapLocation(100));
			Assert.Equal(150, specs.wrapLocation(-130, 130));
			Assert.Equal(-150, specs.wrapLocation(130, -130));
			Assert.Equal(10, specs.wrapLocation(10, 20));

			item moving = rock(139, -139, 4);
			moving.velocityX = 60;
			moving.velocityY = -60;
			moving.processItem(0.1f);
			Assert.Equal(-135, moving.curLocX, 3);
			Assert.Equal(135, moving.curLocY, 3);

			// the ship crosses the edge: the camera wraps with it and the universe offset moves a field
			play();
			renderer renderEngine = fixture.game.renderEngine;
			ship.curLocX = 139.5f;
			ship.velocityX = 60;
			ship.velocityY = 0;
			renderEngine.cameraLocX = 139.5f;
			float universeX = (float)get(fixture.game, "universeX");
			fixture.frames(1);
			Assert.True(ship.curLocX < -130);
			Assert.True(renderEngine.cameraLocX < -130);
			Assert.Equal(universeX - 280, (float)get(fixture.game, "universeX"));
		}
	}
}
