/*
 * Draws round icon buttons from one shared textured model and tracks a touch on each. classInit
 * builds the static model once, with one rect group per icon and every group disabled.
 * classStartup then hands the model to the renderer, and it returns false if classInit has not
 * run. Each control keeps a centre, a radius and a tracking state. process sends draw actions to
 * drawControl, which enables only its own group for one render, and uses pointInside to decide
 * whether a press or release counts.
 */
using System;
using app.core;
using tools.platform;
using rendering.core;
using rendering.model;

namespace app.ui {
	class control {
		/// <summary>
		/// Shared by all controls; set on the first constructor call so the model is built only
		/// once.
		/// </summary>
		static bool classIsInitialized = false;
		/// <summary>
		/// True only after the renderer accepted the model; it is reset on failure so classStartup
		/// can try again.
		/// </summary>
		static bool classIsPrepared = false;
		/// <summary>
		/// One model holds every icon; its material shader and group enable flags are changed and
		/// restored around each draw.
		/// </summary>
		static mdlModel iconModel;

		public enum controlType {
			none,
			icon,
		}

		/// <summary>
		/// Order matters: drawControl uses group (int)icon - 1, so pause (1) draws group 0 and
		/// options (13) draws group 12; none has no group.
		/// </summary>
		public enum iconType {
			none,
			pause,
			play,
			restart,
			next,
			stages,
			soundOn,
			soundOff,
			back,
			checkmark,
			help,
			info,
			forward,
			options
		}

		/// <summary>
		/// process takes one of these per call; idle rechecks the point during a press without
		/// starting or ending it.
		/// </summary>
		public enum action {
			none,
			draw,
			idle,
			touchPress,
			touchRelease
		}

		public controlType type;
		public iconType icon;
		public specs.commands command;
		public float locX, locY;
		public float radius;
		public bool visible;
		/// <summary>
		/// isTracking means a press landed inside and no release has come yet; trackingIsGood means
		/// the last press or idle point was inside the circle.
		/// </summary>
		public bool isTracking;
		public bool trackingIsGood;

		/// <summary>
		/// Calls classInit first, so the shared model exists before any control can draw.
		/// </summary>
		public control(controlType type, iconType icon, specs.commands command, float locX, float locY, float radius) {
			classInit();

			this.type = type;
			this.icon = icon;
			this.command = command;
			this.locX = locX;
			this.locY = locY;
			this.radius = radius;
			visible = true;
			isTracking = false;
			trackingIsGood = false;
		}

		/// <summary>
		/// Leaves position and radius at zero; with radius 0 pointInside matches only the exact
		/// centre until setDimensions is called.
		/// </summary>
		public control(controlType type, iconType icon, specs.commands command) 
			: this(type, icon, command, 0.0f, 0.0f, 0.0f){
		}

		public static void classInit() {
			if (classIsInitialized) {
				return;
			}
			classIsInitialized = true;
			iconModel = new mdlModel();
		
			// Every group shares this single material; drawControl swaps its shader for the
			// highlight.
			int materialIndex = iconModel.addNewMaterial();
			mdlMaterial materialPtr = iconModel.materialArray[materialIndex];
			materialPtr.shaderType = rendering.core.shaderSetup.shaderRequest.uiButton;
			materialPtr.textureNameDiffuse = "textures/buttons.png";
			materialPtr.materialDiffuse[0] = materialPtr.materialDiffuse[1] = materialPtr.materialDiffuse[2] = 1.0f;
			materialPtr.suppressDepth = true;

			// The thirteen rects take 0.25 cells of the texture, going down each column before the
			// next one; their order must match iconType.
			int groupIndex = iconModel.addRect(-1, -1, 1, 1,  0.00f, 0.00f,     0.25f, 0.25f, -1, false, false);
			iconModel.groupArray[groupIndex].materialIndex = materialIndex;
			// Each group starts disabled; drawControl enables one at a time.
			iconModel.groupArray[groupIndex].disabled = true;
			groupIndex = iconModel.addRect(-1, -1, 1, 1,      0.00f, 0.25f,     0.25f, 0.5f, -1, false, false);
			iconModel.groupArray[groupIndex].materialIndex = materialIndex;
			iconModel.groupArray[groupIndex].disabled = true;
			groupIndex = iconModel.addRect(-1, -1, 1, 1,      0.00f, 0.5f,      0.25f, 0.75f, -1, false, false);
			iconModel.groupArray[groupIndex].materialIndex = materialIndex;
			iconModel.groupArray[groupIndex].disabled = true;
			groupIndex = iconModel.addRect(-1, -1, 1, 1,      0.00f, 0.75f,     0.25f, 1.0f, -1, false, false);
			iconModel.groupArray[groupIndex].materialIndex = materialIndex;
			iconModel.groupArray[groupIndex].disabled = true;
			groupIndex = iconModel.addRect(-1, -1, 1, 1,      0.25f, 0.00f,     0.50f, 0.25f, -1, false, false);
			iconModel.groupArray[groupIndex].materialIndex = materialIndex;
			iconModel.groupArray[groupIndex].disabled = true;
			groupIndex = iconModel.addRect(-1, -1, 1, 1,      0.25f, 0.25f,     0.50f, 0.5f, -1, false, false);
			iconModel.groupArray[groupIndex].materialIndex = materialIndex;
			iconModel.groupArray[groupIndex].disabled = true;
			groupIndex = iconModel.addRect(-1, -1, 1, 1,      0.25f, 0.5f,      0.50f, 0.75f, -1, false, false);
			iconModel.groupArray[groupIndex].materialIndex = materialIndex;
			iconModel.groupArray[groupIndex].disabled = true;
			groupIndex = iconModel.addRect(-1, -1, 1, 1,      0.25f, 0.75f,     0.50f, 1.0f, -1, false, false);
			iconModel.groupArray[groupIndex].materialIndex = materialIndex;
			iconModel.groupArray[groupIndex].disabled = true;
			groupIndex = iconModel.addRect(-1, -1, 1, 1,      0.50f, 0.00f,     0.75f, 0.25f, -1, false, false);
			iconModel.groupArray[groupIndex].materialIndex = materialIndex;
			iconModel.groupArray[groupIndex].disabled = true;
			groupIndex = iconModel.addRect(-1, -1, 1, 1,      0.50f, 0.25f,     0.75f, 0.5f, -1, false, false);
			iconModel.groupArray[groupIndex].materialIndex = materialIndex;
			iconModel.groupArray[groupIndex].disabled = true;
			groupIndex = iconModel.addRect(-1, -1, 1, 1,      0.50f, 0.5f,      0.75f, 0.75f, -1, false, false);
			iconModel.groupArray[groupIndex].materialIndex = materialIndex;
			iconModel.groupArray[groupIndex].disabled = true;
			groupIndex = iconModel.addRect(-1, -1, 1, 1,      0.50f, 0.75f,     0.75f, 1.0f, -1, false, false);
			iconModel.groupArray[groupIndex].materialIndex = materialIndex;
			iconModel.groupArray[groupIndex].disabled = true;
			groupIndex = iconModel.addRect(-1, -1, 1, 1,      0.75f, 0.00f,     1.0f, 0.25f, -1, false, false);
			iconModel.groupArray[groupIndex].materialIndex = materialIndex;
			iconModel.groupArray[groupIndex].disabled = true;

			iconModel.setReadyState();
		}

		/// <summary>
		/// Returns false if classInit never ran, true at once if already prepared, otherwise the
		/// result of renderer.prepareModelForRender.
		/// </summary>
		public static bool classStartup() {
			if (!classIsInitialized) {
				return false;
			}
			if (classIsPrepared) {
				return true;
			}
			// Set before the call and cleared on failure, so a failed prepare leaves a later call
			// free to retry.
			classIsPrepared = true;

			if (!rendering.core.renderer.prepareModelForRender(iconModel)) {
				classIsPrepared = false;
			}
			return classIsPrepared;
		}

		private void drawControl(renderer renderEngine) {
			if (!visible) {
				return;
			}

			camera activeCamera = renderEngine.activeCamera;

			switch (icon) {
			case iconType.none:
				// nothing to draw
				break;
			case iconType.pause:
			case iconType.play:
			case iconType.restart:
			case iconType.next:
			case iconType.stages:
			case iconType.soundOn:
			case iconType.soundOff:
			case iconType.back:
			case iconType.checkmark:
			case iconType.help:
			case iconType.info:
			case iconType.forward:
			case iconType.options:								
				// Icons start at 1 in iconType while groups start at 0; for example back (8) maps
				// to group 7.
				int groupIndex = (int)icon - 1;
				iconModel.groupArray[groupIndex].disabled = false;
                if (isTracking && trackingIsGood) {
                    // Pressed and still inside: the shared material gets the highlight shader, and
                    // every plain draw switches it back.
                    iconModel.materialArray[0].shaderType = rendering.core.shaderSetup.shaderRequest.uiButtonHilite;
                } else {
                    iconModel.materialArray[0].shaderType = rendering.core.shaderSetup.shaderRequest.uiButton;
                }
				// Push and pop keep this position and scale to this icon only; the rects span
				// -1..1, so a scale of radius draws the icon 2 × radius wide.
				activeCamera.push();
				activeCamera.setLoc(locX, locY, 0.0f);
                if (isTracking && trackingIsGood) {
                    // Grows the pressed icon by 8%: radius 40 draws at 43.2.
                    activeCamera.setScale(radius * 1.08f, radius * 1.08f, 1.0f);
                } else {
                    activeCamera.setScale(radius, radius, 1.0f);
                }
				iconModel.render(renderEngine);
				activeCamera.pop();
				// Disabled again so the next control's draw shows only its own group.
				iconModel.groupArray[groupIndex].disabled = true;
				break;
			}
		}

		public void setDimensions(float locX, float locY, float radius) {
            this.locX = locX;
            this.locY = locY;
            this.radius = radius;
		}

        /// <summary>
        /// Inclusive circle test: with centre (100,100) and radius 20, point (112,116) is at
        /// distance 20 and counts as inside. Hidden controls never match.
        /// </summary>
        public bool pointInside(float locX, float locY) {
            if (!visible) {
                return false;
            }
            float diffX = locX - this.locX;
            float diffY = locY - this.locY;
            float distance = (float)Math.Sqrt((diffX * diffX) + (diffY * diffY));
            if (distance > this.radius) {
                return false;    // we are outside
            }
            return true;
        }

		/// <summary>
		/// Returns true for a draw. For a touch it returns whether the touch is judged inside, and
		/// it starts tracking on a press inside and ends it on release.
		/// </summary>
		public bool process(renderer renderEngine, action theAction, float locX, float locY) {
			if (!visible) {
				return false;
			}

			if (theAction == action.draw) {
				drawControl(renderEngine);
				return true;
			}

            // Idle, release and none are ignored unless a press is being tracked.
            if (theAction != action.touchPress && !isTracking) {
                return false;
            }

            // A release keeps the inside/outside result of the last press or idle, so the release
            // point itself is not tested.
            if (theAction != action.touchRelease) {
                trackingIsGood = pointInside(locX, locY);
            }

            // A press outside leaves isTracking as it was; any release ends tracking.
            if (trackingIsGood && theAction == action.touchPress) {
                isTracking = true;
            } else if (theAction == action.touchRelease) {
                isTracking = false;
            }

			return trackingIsGood;
		}
	}
}
