/*
 * Holds the game's shared constants: command identifiers, combinable state bit flags, field and
 * solar-system distances, object sizes, ranges, speeds and UI fractions of screen height. The wrap
 * helpers treat the play field as repeating every fieldDiameter (280) and the universe as
 * repeating every universeDiameter (56000). The two-argument forms pick whichever copy of a point
 * lies nearer a target. adjustUniverseOffset moves a universe offset by one field diameter when
 * the camera has wrapped across the field.
 */
namespace app.core
{
	internal static partial class specs
	{
		public enum commands
		{
			none,
			licenseGood,
			licenseBad,
			licenseError,
			toggleFullscreen,
			togglePause,
			toggleHelp,
			toggleMute,
			toggleOptions,
			toggleInfo,
			stageRestart,
			stageSelect,
			newGame,
			titleScreen,
			helpNext,
			helpPrevious,
			quitApp
		}
		//
		public const int STATE_NORMAL = 0;
		/// <summary>
		/// These are bit flags that can be OR-ed together; STATE_NORMAL is the value with no flag
		/// set.
		/// </summary>
		public const int STATE_ACTIVE = 0x00000001;
		public const int STATE_DISABLED = 0x00000002;
		public const int STATE_UNSUPPORTED = 0x00000004;

		//
		#region Generic distance constants
		public const int maxLights = 5;
		//
		public const float fieldDepth = 100F;
		/// <summary>
		/// Each diameter is exactly twice its radius, because the wrap helpers compare with the
		/// radius and then add or subtract the diameter; changing one without the other breaks the
		/// fold.
		/// </summary>
		public const float fieldRadius = 140F;
		public const float fieldDiameter = 280F;
		public const float universeRadius = 28000F;
		public const float universeDiameter = 56000F;
		public const float solarSystemRadius = 8000F;
		public const float solarSystemDiameter = 16000F;
		public const float nearPlane = 3F;
		public const float farPlane = 380F;
		public const float farUniversePlane = 32000F;
		/// <summary>
		/// Folds a point that has left the field back by one diameter, so 150 becomes -130 and -145
		/// becomes 135. Only one diameter is applied, so 500 becomes 220 and is still outside the
		/// field.
		/// </summary>
		public static float wrapLocation(float location)
		{
			if (location > fieldRadius)
				return location - fieldDiameter;
			else if (location < -fieldRadius)
				return location + fieldDiameter;
			else return location;
		}
		/// <summary>
		/// Returns location or its copy one field diameter away toward target, whichever is nearer
		/// target. With location 130 and target -130, traveled is -260 and the copy is -150; -150 -
		/// (-130) = -20 exceeds -260, so -150 is returned. A traveled of zero takes the second
		/// branch and keeps location.
		/// </summary>
		public static float wrapLocation(float location, float target)
		{
			float location2;
			double traveled = target - location;
			if (traveled > 0)
			{
				location2 = location + fieldDiameter;
				if ((location2 - target) < traveled)
					return location2;
			}
			else
			{
				location2 = location - fieldDiameter;
				if ((location2 - target) > traveled)
					return location2;
			}
			return location;
		}
		/// <summary>
		/// This is the same single fold as wrapLocation at universe scale, so 28100 becomes -27900.
		/// </summary>
		public static float wrapUniverse(float location)
		{
			if (location > universeRadius)
				return location - universeDiameter;
			else if (location < -universeRadius)
				return location + universeDiameter;
			else return location;
		}
		public static float wrapUniverse(float location, float target)
		{
			float location2;
			double traveled = target - location;
			if (traveled > 0)
			{
				location2 = location + universeDiameter;
				if ((location2 - target) < traveled)
					return location2;
			}
			else
			{
				location2 = location - universeDiameter;
				if ((location2 - target) > traveled)
					return location2;
			}
			return location;
		}
		/// <summary>
		/// A drop in the camera's wrapped coordinate moves the offset down by 280, a rise moves it
		/// up, and equal values leave it alone. The result is folded back into range: -27900 - 280
		/// = -28180 reaches -28000, so 56000 is added to give 27820.
		/// </summary>
		public static float adjustUniverseOffset(float universeOffset, float cameraBeforeWrap, float cameraAfterWrap)
		{
			if (cameraAfterWrap < cameraBeforeWrap)
			{
				universeOffset -= fieldDiameter;
				if (universeOffset <= -universeRadius)
					universeOffset += universeDiameter;
			}
			else if (cameraAfterWrap > cameraBeforeWrap)
			{
				universeOffset += fieldDiameter;
				if (universeOffset >= universeRadius)
					universeOffset -= universeDiameter;
			}
			return universeOffset;
		}
		//
		public const float sizeShip = 4F;
		public const float sizeAsteroidMax = 10F;
		public const float sizeAsteroidMin = 3.5F;
		public const float sizeLaser = 2F;
		public const float sizeFireball = 4F;
		public const float sizeUFO = 5F;
		public const float sizePowerUp = 6F;
		public const float sizeShockwave = 60F;
		public const float sizeRepulse = 16F;
		public const float sizeTitle = 30F;
		public const float sizeScoreNormal = 4F;
		public const float sizeScoreLarge = 5F;
		public const float sizeScoreDeltaX = 4F;
		public const float sizeScoreDeltaY = -16F;
		public const float sizeScoreDeltaZ = 0F;
		//
		public const double volumeOneThird = 1d / 3d;
		/// <summary>
		/// This is 3.5 cubed, 42.875.
		/// </summary>
		public const double volumeAsteroidMin = sizeAsteroidMin * sizeAsteroidMin * sizeAsteroidMin;
		//
		public const float sunSize = 1000F;
		public const float planetSizeEarth = 100F;
		public const float planetSizeMercury = 50F;
		public const float planetSizeVenus = 95F;
		public const float planetSizeMars = 70F;
		public const float planetSizeJupiter = 500F;
		public const float planetSizeSaturn = 300F;
		public const float planetDepth = 300F;
		public const float sunLocX = 12000F;
		/// <summary>
		/// The sun sits at (12000, -12000, -300).
		/// </summary>
		public const float sunLocY = -sunLocX;
		public const float sunLocZ = -planetDepth;
		/// <summary>
		/// Planets are placed relative to the sun's X and Earth's coordinates: Earth (2000, -2000),
		/// Mercury (7500, -5000), Venus (5750, -1250), Mars (0, 1750), Jupiter (-5000, -3250) and
		/// Saturn (-6500, 5750).
		/// </summary>
		public const float planetLocEarthX = sunLocX - 10000F;
		public const float planetLocEarthY = -planetLocEarthX;
		public const float planetLocMercuryX = sunLocX - 4500F;
		public const float planetLocMercuryY = planetLocEarthY - 3000F;
		public const float planetLocVenusX = sunLocX - 6250F;
		public const float planetLocVenusY = planetLocEarthY + 750F;
		public const float planetLocMarsX = sunLocX - 12000F;
		public const float planetLocMarsY = planetLocEarthX - 250F;
		public const float planetLocJupiterX = planetLocEarthX - 7000F;
		public const float planetLocJupiterY = planetLocEarthY - 1250F;
		public const float planetLocSaturnX = planetLocEarthX - 8500F;
		public const float planetLocSaturnY = planetLocEarthX + 3750F;
		//
		public const float radiusEmptyStageInit = 48F; // The amount of space to veer away from in a stage.
		public const float radiusShockwave = 80F; // The size of vehicles that shockwaves collide with.
		public const float radiusRepulse = 50F;
		public const float radiusFireball = 16F;
		//
		public const float scaleShipAcceleration = 3.6F;
		public const float scaleShipShield = 1.5F;
		public const float scaleShipRepulse = 8F;
		public const float scaleRadarRange = 0.85F;
		public const float scaleRadarBlip = 1.0F;
		public const float scaleRadarShipBlip = 1.5F;
		//
		public const float rangeLightSource = 130F;
		/// <summary>
		/// This is 150, ten units outside the field radius.
		/// </summary>
		public const float rangeOffscreenSpawn = fieldRadius + 10F;
		public const float rangeShipLaser = 50F;
		public const float rangeUfoLaser = 40F;
		public const float rangeSoundBump = 60F;
		public const float rangeSoundExplosion = 80F;
		public const float rangeSoundUfoEngine = 140F;
		public const float rangeSoundUfoLaser = 90F;
		//
		public const float speedShipAccelMax = 72F;
		public const float speedAsteroidMin = 4.2F;
		public const float speedAsteroidMax = 21F;
		public const float speedCockpitMax = 80F;
		public const float speedDemoMax = 72F;
		public const float speedUfoMax = 24F;
		public const float speedLaser = 120F;
		public const float speedRepulseLinear = 3F;
		public const float speedRepulseExponential = 30F;
		#endregion Generic constants

		//
		#region UI constants
		// All SIZES are fractions of screens height, thus 
		// iPhone 4-inch (640x1136)	vs iPhone classic (640x960) has a 1.18x larger control area.
		public const float uiButtonBigRadius = 0.09F;
		public const float uiButtonSmallRadius = 0.07F;
		public const float uiButtonBigMargin = 0.06F;
		public const float uiButtonSmallMargin = 0.03F;
		public const float uiButtonEdgeMargin = 0.015F;
		#endregion UI constants
	}
}
