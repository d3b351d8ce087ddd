/*
 * Runs the scripted help demo. initIntro stops the ship and places two asteroids near it.
 * processHelp is then called each frame to move a virtual touch along a timed path and feed
 * presses and releases into the game. drawHelp renders that touch, a mouse or finger icon and a
 * text prompt. The public static fields carry the touch position, depth and press flags from
 * processHelp to drawHelp, and helpState (0, 1 or 2) selects the path, the asteroid layout and the
 * prompt. classInit must run first; the model and text objects are built once, either there or
 * lazily on the first drawHelp call.
 */
using rendering.core;
using rendering.model;
using model = rendering.model;
using app.core;
using specs = app.core.specs;

namespace app.ui
{
	static class help
	{
		// remember state
		public static int helpState = 0;
		/// <summary>
		/// Seconds since initIntro last reset it, summed from the render engine's elapsed time;
		/// processHelp compares it with the end of each phase.
		/// </summary>
		public static float helpTime = 0f;
		/// <summary>
		/// Touch position in viewport coordinates, computed by processHelp and unprojected by
		/// drawHelp; helpTouchZ below runs from 1 while hovering to 0 while pressed and enlarges
		/// the finger icon.
		/// </summary>
		public static float helpTouchX = 0f;
		public static float helpTouchY = 0f;
		public static float helpTouchZ = 0f;
		/// <summary>
		/// Whether the first and second simulated touches are down; processHelp checks them so each
		/// press or release is sent only once, when the state changes.
		/// </summary>
		public static bool helpTouch1 = false;
		public static bool helpTouch2 = false;
		/// <summary>
		/// Per-frame counters for the press pulse in drawHelp, reset to zero whenever the matching
		/// touch is up.
		/// </summary>
		public static float helpTouchTime1 = 0f;
		public static float helpTouchTime2 = 0f;

		// misc settings
		static bool helpShowMouse = false;

		/* class methods */

		//### start section for functions which are customized per platform ###//
		#region click section tag for automated search
		static void createModelHelp()
		{
			// drawHelp calls this every frame, so after the first build every call must return
			// here.
			if (helpModel != null)
				return;

			helpModel = new mdlModel();
			helpModel.filePath = "models/help";

			int tempIndex;
			mdlMaterial tempMat;
			int rectNum;

			// Materials are added in order, so their indices are 0 mouse, 1 touch, 2 pointer, 3
			// location, and drawHelp selects them by these numbers; each is full white with depth
			// and mipmaps switched off.
			tempIndex = helpModel.addNewMaterial();
			tempMat = helpModel.materialArray[tempIndex];
			tempMat.textureNameDiffuse = "mouse.png";
			tempMat.materialDiffuse[0] = tempMat.materialDiffuse[1] = tempMat.materialDiffuse[2] = 1f;
			tempMat.suppressDepth = true;
			tempMat.textureMipmap = false;

			tempIndex = helpModel.addNewMaterial();
			tempMat = helpModel.materialArray[tempIndex];
			tempMat.textureNameDiffuse = "touch.png";
			tempMat.materialDiffuse[0] = tempMat.materialDiffuse[1] = tempMat.materialDiffuse[2] = 1f;
			tempMat.suppressDepth = true;
			tempMat.textureMipmap = false;

			tempIndex = helpModel.addNewMaterial();
			tempMat = helpModel.materialArray[tempIndex];
			tempMat.textureNameDiffuse = "pointer.png";
			tempMat.materialDiffuse[0] = tempMat.materialDiffuse[1] = tempMat.materialDiffuse[2] = 1f;
			tempMat.suppressDepth = true;
			tempMat.textureMipmap = false;

			tempIndex = helpModel.addNewMaterial();
			tempMat = helpModel.materialArray[tempIndex];
			tempMat.textureNameDiffuse = "location.png";
			tempMat.materialDiffuse[0] = tempMat.materialDiffuse[1] = tempMat.materialDiffuse[2] = 1f;
			tempMat.suppressDepth = true;
			tempMat.textureMipmap = false;

			// drawHelp treats this 2D rect as group 0 and swaps its material per sprite. The four
			// quads that follow become groups 1 to 4, all on the mouse texture and differing only
			// in which 0 to 0.5 or 0.5 to 1 ranges they pass. They start disabled so that only the
			// pointer pass turns one on.
			rectNum = helpModel.addRect2D(1f, 1f, 1f, -1);
			helpModel.groupArray[rectNum].materialIndex = 1;
			helpModel.groupArray[rectNum].disabled = false;

			rectNum = helpModel.addRect(-1f, 0f, 0f, 1f, 0f, 0f, 0.5f, 0.5f, -1, false, false);
			helpModel.groupArray[rectNum].materialIndex = 0;
			helpModel.groupArray[rectNum].disabled = true;

			rectNum = helpModel.addRect(-1f, 0f, 0f, 1f, 0f, 0.5f, 0.5f, 1f, -1, false, false);
			helpModel.groupArray[rectNum].materialIndex = 0;
			helpModel.groupArray[rectNum].disabled = true;

			rectNum = helpModel.addRect(-1f, 0f, 0f, 1f, 0.5f, 0f, 1f, 0.5f, -1, false, false);
			helpModel.groupArray[rectNum].materialIndex = 0;
			helpModel.groupArray[rectNum].disabled = true;

			rectNum = helpModel.addRect(-1f, 0f, 0f, 1f, 0.5f, 0.5f, 1f, 1f, -1, false, false);
			helpModel.groupArray[rectNum].materialIndex = 0;
			helpModel.groupArray[rectNum].disabled = true;

			// The model is marked ready before the text models are built; classStartup later hands
			// it to the renderer.
			helpModel.setReadyState();

			textHelpMove = new textModel("To move your ship\r\ntouch empty space", false, false, false);
			textHelpMove.model.setReadyState();
			textHelpFire = new textModel("To fire your lasers\r\ntouch an object", false, false, false);
			textHelpFire.model.setReadyState();
			// The toggle prompt follows the input mode given to classInit; toggleShowMouse
			// rewrites it later.
			if (helpShowMouse)
				textHelpToggle = new textModel("To toggle move / fire\r\ntap the right mouse button", false, false, false);
			else
				textHelpToggle = new textModel("To toggle move / fire\r\ntap with another finger", false, false, false);
			textHelpToggle.model.setReadyState();
		}
		#endregion
		//### built-in characters for beginning and ending sections ###//

		static bool classIsInitialized = false;
		/// <summary>
		/// Null until createModelHelp runs, which classStartup checks before preparing it.
		/// </summary>
		static mdlModel helpModel = null;
		static textModel textHelpMove = null;
		static textModel textHelpFire = null;
		static textModel textHelpToggle = null;
		/// <summary>
		/// Output buffer for cam.unprojectPoint, overwritten on every drawHelp call.
		/// </summary>
		static float[] reusableArray = new float[3];

		// launch thread must call the classInit function before any other method is called.
		public static void classInit(bool createModelsNow, bool showMouse)
		{
			// Repeat calls are ignored, so the showMouse value of the first call stays in effect.
			if (classIsInitialized)
				return;
			helpShowMouse = showMouse;
			classIsInitialized = true;
			// When false, the models are built on the first drawHelp call instead.
			if (createModelsNow)
				createModelHelp();
		}

		//### end section for functions which are customized per platform ###//

		// call startup to prepare models immediately before the first frame renders.
		// this must happen on the render thread, but it can happen after the game has
		// begun rendering, in which case the game will not render drawn items in
		// this class until after the class isReadyState.
		public static bool classStartup()
		{
			// Returns false until classInit has run; the model is only prepared here if it already
			// exists.
			if (! classIsInitialized)
				return false;
			if (helpModel != null)
				renderer.prepareModelForRender(helpModel);
			return true;
		}

		// call initIntro to set up an asteroid before the intro starts on stage 0
		public static void initIntro(asteroids gameInstance, item shipItem)
		{
			// init vars
			helpTime = 0f;
			helpTouchTime1 = 0f;
			helpTouchTime2 = 0f;
			helpTouch1 = false;
			helpTouch2 = false;

			// stop the ship
			item ship = shipItem;
			// Zeroing velocity and target holds the ship still, and the fixed 90 degree angle
			// gives every run the same starting heading.
			ship.velocityX = 0f;
			ship.velocityY = 0f;
			ship.targetX = ship.velocityX;
			ship.targetY = ship.velocityY;
			ship.angleZ = 90.0;

			// set up asteroids
			item ast;
			// Two asteroids, of radius 10 and 5, are placed at fixed offsets from the ship, with
			// one layout for helpState 1 and another for every other state; each coordinate passes
			// through specs.wrapLocation.
			ast = gameInstance.spawnAsteroid(null, false, false);
			ast.modelRadius = 10f;
			// Collision radius is matched to the model radius so hits follow the drawn size.
			ast.collisionRadius = ast.modelRadius;
			if (helpState == 1)
			{
				ast.curLocX = specs.wrapLocation(shipItem.curLocX + 10f);
				ast.curLocY = specs.wrapLocation(shipItem.curLocY + 20f);
			}
			else
			{
				ast.curLocX = specs.wrapLocation(shipItem.curLocX - 5f);
				ast.curLocY = specs.wrapLocation(shipItem.curLocY + 25f);
			}
			ast = gameInstance.spawnAsteroid(null, false, false);
			ast.modelRadius = 5f;
			ast.collisionRadius = ast.modelRadius;
			if (helpState == 1)
			{
				ast.curLocX = specs.wrapLocation(shipItem.curLocX + 35f);
				ast.curLocY = specs.wrapLocation(shipItem.curLocY + 10f);
			}
			else
			{
				ast.curLocX = specs.wrapLocation(shipItem.curLocX + 60f);
				ast.curLocY = specs.wrapLocation(shipItem.curLocY + 45f);
			}
		}

		// process simulates touches during help
		public static void processHelp(asteroids helpInstance)
		{
			// calc touch path and timing
			float fromX = 0.7f, fromY = 0.1f;
			// Path points are in units of half the smaller viewport side, measured from the
			// viewport center. The touch glides from 'from' to 'to', drags to 'zoomTo', in state 2
			// drags on to 'zoomFrom', then returns to 'from'.
			float toX = 0.3f, toY = 0.3f;
			float zoomToX = 0.4f, zoomToY = -0.1f;
			float zoomFromX = 0.4f, zoomFromY = -0.1f;
			float wait = 0f, duration = 0f;
			// Only state 2 changes the drag target and sets a distinct point for its extra phase.
			if (helpState == 2)
			{
				// kill asteroids to right, down, corner
				toX = 0.4f;
				toY = 0.15f;
				zoomToX = 0.4f;
				zoomToY = 0.15f;
				zoomFromX = 0.5f;
				zoomFromY = -0.2f;
			}
			float u;
			
			// okSize is the smaller of viewport entries 2 and 3, so sc maps 1 to half that side.
			// Example: viewport 0,0,800,600 gives sc 300 and center (400, 300), so point (0.7,
			// 0.1) lands at (610, 330).
			float[] env = helpInstance.renderEngine.activeCamera.envViewport;
			float okSize = env[2];
			if (env[3] < okSize)
				okSize = env[3];
			float sc = okSize * 0.5f;
			float cX = env[0] + env[2] * 0.5f;
			float cY = env[1] + env[3] * 0.5f;

			// begin in upper right of the screen
			helpTime += helpInstance.renderEngine.elapsedTime;
			wait += duration;
			duration = 0.6667f;
			if (helpTime < wait + duration)
			{
				// u runs from 0 to 1 through the phase, and Z falls from 1 to 0 so the finger icon
				// shrinks as it lowers.
				u = (helpTime - wait) / duration;
				helpTouchX = fromX + (toX - fromX) * u;
				helpTouchY = fromY + (toY - fromY) * u;
				helpTouchZ = 1f - u;
				helpTouchX = cX + sc * helpTouchX;
				helpTouchY = cY + sc * helpTouchY;
				helpTouch1 = helpTouch2 = false;
				return;
			}

			// touch down
			double now = -helpInstance.renderEngine.currentTime;
			wait += duration;
			duration = 0.5f;
			if (helpTime < wait + duration)
			{
				helpTouchX = toX;
				helpTouchY = toY;
				helpTouchZ = 0f;
				helpTouchX = cX + sc * helpTouchX;
				helpTouchY = cY + sc * helpTouchY;
				// The press goes out only on the first frame of this phase; helpTouch1 then stays
				// true so later frames just hold it.
				if (!helpTouch1)
					helpInstance.processTouchPress(now, helpTouchX, helpTouchY, 1, false, false);
				helpTouch1 = true;
				helpTouch2 = false;
				return;
			}

			// move with touch
			wait += duration;
			duration = 1.6667f;
			if (helpTime < wait + duration)
			{
				u = (helpTime - wait) / duration;
				helpTouchX = toX + (zoomToX - toX) * u;
				helpTouchY = toY + (zoomToY - toY) * u;
				helpTouchZ = 0f;
				helpTouchX = cX + sc * helpTouchX;
				helpTouchY = cY + sc * helpTouchY;
				helpTouch1 = true;

				// In state 2 a second touch is pressed for u in [0.4, 0.7) and released once u
				// reaches 0.7, about 0.67 s to 1.17 s into this 1.6667 s drag.
				if (((helpState == 2) && (u >= 0.4f)) && (u < 0.7f))
				{
					if (!helpTouch2)
						helpInstance.processTouchPress(now, helpTouchX, helpTouchY, 1, true, false);
					helpTouch2 = true;
				}
				else
				if ((helpState == 2) && (u >= 0.7f))
				{
					if (helpTouch2)
						helpInstance.processTouchRelease(now, true);
					helpTouch2 = false;
				}
				else
					helpTouch2 = false;

				return;
			}

			// stop
			wait += duration;
			duration = 0.6667f;
			if (helpTime < wait + duration)
			{
				helpTouchX = zoomToX;
				helpTouchY = zoomToY;
				helpTouchZ = 0f;
				helpTouchX = cX + sc * helpTouchX;
				helpTouchY = cY + sc * helpTouchY;
				helpTouch1 = true;
				helpTouch2 = false;
				return;
			}

			// State 2 adds a further drag toward zoomFrom, holding a second touch for u in [0.4,
			// 0.6), about 1.07 s to 1.6 s into its 2.6667 s.
			if (helpState == 2)
			{
				// down and to the right
				wait += duration;
				duration = 2.6667f;
				if (helpTime < wait + duration)
				{
					u = (helpTime - wait) / duration;
					helpTouchX = zoomToX + (zoomFromX - zoomToX) * u;
					helpTouchY = zoomToY + (zoomFromY - zoomToY) * u;
					helpTouchZ = 0f;
					helpTouchX = cX + sc * helpTouchX;
					helpTouchY = cY + sc * helpTouchY;
					helpTouch1 = true;

					if (((u >= 0.4f) && (u < 0.6f)))
					{
						if (!helpTouch2)
							helpInstance.processTouchPress(now, helpTouchX, helpTouchY, 1, true, false);
						helpTouch2 = true;
					}
					else
					if ((helpState == 2) && (u >= 0.6f))
					{
						if (helpTouch2)
							helpInstance.processTouchRelease(now, true);
						helpTouch2 = false;
					}
					else
						helpTouch2 = false;

					return;
				}
			}

			// release both touches
			wait += duration;
			duration = 0.5f;
			// The touch glides back to 'from' while Z rises back to 1, and the first touch is
			// released once if it is still down.
			if (helpTime < wait + duration)
			{
				u = (helpTime - wait) / duration;
				helpTouchX = zoomFromX + (fromX - zoomFromX) * u;
				helpTouchY = zoomFromY + (fromY - zoomFromY) * u;
				helpTouchX = cX + sc * helpTouchX;
				helpTouchZ = u;
				helpTouchY = cY + sc * helpTouchY;
				if (helpTouch1)
					helpInstance.processTouchRelease(now, false);
				helpTouch1 = helpTouch2 = false;
				return;
			}

			// hover
			wait += duration;
			duration = 1.5f;
			if (helpTime < wait + duration)
			{
				helpTouchX = fromX;
				helpTouchY = fromY;
				helpTouchZ = 1f;
				helpTouchX = cX + sc * helpTouchX;
				helpTouchY = cY + sc * helpTouchY;
				helpTouch1 = helpTouch2 = false;
				return;
			}

			// Once the hover phase ends, every call sends a stage restart; helpTime is not reset
			// here, only in initIntro.
			helpInstance.processCommand(specs.commands.stageRestart, helpInstance.renderEngine.currentTime);
		}

		// draw renders the simulated touch
		public static void drawHelp(renderer renderEngine, asteroids helpInstance)
		{
			// presets
			camera cam = renderEngine.activeCamera;
			// Length of the press pulse in drawHelp calls, not in seconds.
			int touchDelay = 20;
			float touchX, touchY, touchOff, h2, v2;
			float nearSize = cam.nearSizeMin();

			// calc touch point projected
			cam.unprojectPoint(
				helpTouchX, helpTouchY, 0f,
				reusableArray);
			// Near-plane position of the touch; every sprite below is placed relative to it.
			float h1 = reusableArray[0];
			float v1 = reusableArray[1];

			// draw model which represents the virtual touch
			createModelHelp();

			// first touch
			if (helpTouch1)
			{
				
				float size;
				size = 1f;
				helpTouchTime1 += 1f;
				// Pulse trace with a delay of 20: call 1 gives 0.195, call 10 gives 1.5, call 15
				// gives 1.875 folded to 1.125, and call 19 gives 1.005. From call 20 on the size
				// stays 1, so the dot swells past full size and settles back.
				if (helpTouchTime1 < touchDelay)
				{
					size = 1f - (helpTouchTime1 / touchDelay);
					size *= size;
					size = ((1f - size) * 2f);
					if (size > 1.5f)
						size = (3f - size);
				}
				touchX = nearSize * 0.05f;
				touchOff = 0f;
				touchY = 0f;
				cam.push();
				cam.setLoc(h1 - touchOff * touchX, v1 - touchY * touchX, 0f);
				cam.setScale(touchX * size, touchX * size, 1f);
				// Group flags persist on the shared model, so each pass sets all five groups and
				// then the material of group 0.
				helpModel.groupArray[0].disabled = false;
				helpModel.groupArray[1].disabled =
				helpModel.groupArray[2].disabled =
				helpModel.groupArray[3].disabled =
				helpModel.groupArray[4].disabled = true;
				helpModel.groupArray[0].materialIndex = 3;
				helpModel.render(renderEngine);
				cam.pop();
			}
			else
				helpTouchTime1 = 0f;

			// second touch
			if (helpTouch2)
			{
				
				float size;
				size = 1f;
				helpTouchTime2 += 1f;
				if (helpTouchTime2 < touchDelay)
				{
					size = 1f - (helpTouchTime2 / touchDelay);
					size *= size;
					size = ((1f - size) * 2f);
					if (size > 1.5f)
						size = (3f - size);
				}

				// draw the second touch dot beside the first
				touchX = nearSize * 0.05f;
				// With the mouse shown, the second dot is based halfway between the near-plane
				// center and the first touch; with touches it is offset from the first dot itself.
				if (helpShowMouse)
				{
					touchOff = -6.2f;
					touchY = 2.5f;
					touchX = nearSize * 0.05f;
					h2 = cam.nearCenterX() + (h1 - cam.nearCenterX()) * 0.5f;
					v2 = cam.nearCenterY() + (v1 - cam.nearCenterY()) * 0.5f;
				}
				else
				{
					touchOff = 0.5f;
					touchY = 2.8f;
					h2 = h1;
					v2 = v1;
				}
				cam.push();
				cam.setLoc(h2 - touchOff * touchX, v2 - touchY * touchX, 0f);
				cam.setScale(touchX * size, touchX * size, 1f);
				helpModel.groupArray[0].disabled = false;
				helpModel.groupArray[1].disabled =
				helpModel.groupArray[2].disabled =
				helpModel.groupArray[3].disabled =
				helpModel.groupArray[4].disabled = true;
				helpModel.groupArray[0].materialIndex = 3;
				helpModel.render(renderEngine);
				cam.pop();
			}
			else
				helpTouchTime2 = 0f;

			// draw mouse or touch icon
			if (helpShowMouse)
			{
				touchX = nearSize * 0.05f;
				touchOff = -0.95f;
				touchY = 0.95f;
			}
			else
			{
				// The finger icon grows with helpTouchZ: 0.2 of nearSize when pressed and 0.22
				// when hovering.
				touchX = nearSize * 0.2f + nearSize * 0.02f * helpTouchZ;
				touchOff = -0.63f;
				touchY = 0.88f;
			}
			cam.push();
			cam.setLoc(h1 - touchOff * touchX, v1 - touchY * touchX, 0f);
			cam.setScale(touchX, touchX, 1f);
			helpModel.groupArray[0].disabled = false;
			helpModel.groupArray[1].disabled =
			helpModel.groupArray[2].disabled =
			helpModel.groupArray[3].disabled =
			helpModel.groupArray[4].disabled = true;
			// Material 2 (pointer) is used for the mouse, material 1 (touch) for the finger.
			helpModel.groupArray[0].materialIndex = helpShowMouse ? 2 : 1;
			helpModel.render(renderEngine);
			cam.pop();

			// draw pointers which represent increased precision
			if (helpShowMouse)
			{
				// One of the four mouse-texture quads is shown, picked by which touches are down:
				// group 4 for both, group 3 for only the second, group 2 for only the first, and
				// group 1 for none.
				touchX = nearSize * 0.3f;
				touchOff = -0.5f;
				touchY = 0.4f;
				h2 = cam.nearCenterX() + (h1 - cam.nearCenterX()) * 0.5f;
				v2 = cam.nearCenterY() + (v1 - cam.nearCenterY()) * 0.5f;
				cam.push();
				cam.setLoc(h2 - touchOff * touchX, v2 - touchY * touchX, 0f);
				cam.setScale(touchX, touchX, 1f);
				helpModel.groupArray[0].disabled = helpModel.groupArray[1].disabled =
				helpModel.groupArray[2].disabled = helpModel.groupArray[3].disabled =
				helpModel.groupArray[4].disabled = true;
				if (helpTouch1 && helpTouch2)
					helpModel.groupArray[4].disabled = false;
				else
				if (helpTouch2)
					helpModel.groupArray[3].disabled = false;
				else
				if (helpTouch1)
					helpModel.groupArray[2].disabled = false;
				else
					helpModel.groupArray[1].disabled = false;
				helpModel.render(renderEngine);
				cam.pop();
			}

			// write text prompt
			touchX = nearSize * 0.09f;
			cam.push();
			cam.setLoc(cam.nearCenterX(), cam.envNearTop - (nearSize * 0.14f), 0f);
			cam.setScale(touchX, touchX, 1f);
			// States outside 0 to 2 draw no prompt.
			if (helpState == 0)
				textHelpMove.render(renderEngine);
			else
			if (helpState == 1)
				textHelpFire.render(renderEngine);
			else
			if (helpState == 2)
				textHelpToggle.render(renderEngine);
			cam.pop();
		}

		public static void toggleShowMouse()
		{
			// This needs textHelpToggle to exist, so createModelHelp must have run first; the flag
			// also changes the drawHelp layout from the next frame.
			helpShowMouse = ! helpShowMouse;
			if (helpShowMouse)
				textHelpToggle.setText("To toggle move / fire\r\ntap the right mouse button");
			else
				textHelpToggle.setText("To toggle move / fire\r\ntap with another finger");
		}

	} // end class help
} // end namespace app.ui
