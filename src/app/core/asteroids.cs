/*
 * Caution: This source code file has a different indentation/tabstop setting than most others (which is 4 spaces).
 * Tools/macros/scripts that process the file may need to be adjusted accordingly!
 */
using System;
using rendering.core;
using rendering.model;
using tools.platform;
using app.ui;
using app.module;
using app.core;

namespace app.core
{
    class asteroids
    {
		// object model:  singletons
		private static asteroids gameInstance = null;
		private static asteroids helpInstance = null;
		private static asteroids helpOwner = null;
		
		// object model  primary objects
		public gameStates gameState;
		public renderer renderEngine;
		private lighting lightsGame, lightsPlanets, lightsTitle;
		private camera camGame3D, camGame2D, camUI3D, camUI2D;
        private float nearPlaneT, nearPlaneL, nearPlaneB, nearPlaneR;
        private bool renderingAltView;
		private float[] gameBounds = new float[4] { 0, 0, 256, 256 };
		private float universeX, universeY;

		// object model:  child objects
	    private titleScreen gameTitleScreen;
	    private stageSelect gameStageSelect;
	    private solarSystem gameSolarSystem;
	    private radar gameRadar;
	    private status gameStatus;
	    private options gameOptions = new options();
	    private control[] controlList = new control[numControls];
	    private item[] itemList = new item[itemMaxNum];
		private projectile[] laserList = new projectile[laserMaxNum];
		private effect[] effectList = new effect[effectMaxNum];
		private particleFamily[] particleList = new particleFamily[particleMaxNum];
		private message[] messageList = new message[messageMaxNum];
		
		// object model:  environment
		public enum gameStates
		{
			titleScreen = 0,
			stageSelect,
			getReady,
			playing,
			gameOver
		};
		private enum scoring
		{
			asteroidSmall = 0,
			asteroidMedium,
			asteroidLarge,
			ufo
		};
		private enum backgrounds
		{
			space = 0,
			stormydays,
			desert,
			numBackgrounds
		};
		private enum setups
		{
			normal = 0,
			multiplyReflection,
			addReflection,
			refract,
			numSetups
		};
		private static backgrounds gameBackground = backgrounds.space;
		private static setups gameSetup = setups.normal;
		private static bool classIsInitialized = false;
		private static bool classIsPrepared = false;

        // preferences
        private static myPrefs appPrefs;
        private static bool helpHasBeenSeen;

        // misc constants
        private const int numControls = 5;
		private const int asteroidNumModels = 30;
		private const int shieldNumModels = 4;
        private const int itemMaxNum = 64;
		private const int laserMaxNum = 40;
		private const int laserLightMaxNum = 7;
		private const int effectMaxNum = 24;
		private const int particleMaxNum = 80;
		private const int messageMaxNum = 24;
        public const int sampleNumIntensities = 8;
        private const float getReadyDuration = 5.333f;
        private const double mathRadianToDegrees = 57.29577951308232;
        private const double mathDegreesToRadian = 0.017453292519943295;

        // running game state
        private bool helpIsActive;
        private float getReadyFade;
        private float getReadyTime;
        private float ufoTimeStart;
        private float ufoTimeRemaining;
        private float powerUpTimeStart;
        private float powerUpTimeRemaining;
        private int shieldIndex;
        private bool gameIsPaused;
        private bool cockpitView;
		private float shipDamageRatio = (1.0f / 240.0f);
        private float scoreTime;
        private int scoreTotal;
        private int scoreShowing;
        private int scoreHigh;
        private int shipIndex;
        private float shipRepulseAnimTime;
        private float shipRepulseRemaining;
        private float shipHealth;
        private float shipShield;
        private float shipAccelerationX, shipAccelerationY;
        private float shipThrustValue, shipThrustChaseValue;
        private float shipSmokeTrailTime;
        private float laserCooldown;
        private int laserNextLightIndex;
        private int effectNextIndex;
        private int particleNextIndex;
        private int messageNextIndex;
		private float[] reusableArray = new float[3];

		// feature:  feedback message
		private static float feedbackTime;

        // lighting
        private float[] lightDiffuseColor = new float[3];
        private float[] lightSpecularColor = new float[3];
        private static float[] lightWhite = new float[3] { 1.0f, 1.0f, 1.0f };
        private static float[] lightDiffuseShield = new float[3] { 0.5f, 0.5f, 0.5f };
        private static float[] lightSpecularShield = new float[3] { 1.0f, 1.0f, 1.0f };
        private static float[] lightDiffuseSpark = new float[3] { 0.02f, 0.02f, 0.02f };
        private static float[] lightSpecularSpark = new float[3] { 0.01f, 0.01f, 0.01f };
        private static float[] lightDiffuseExplosion = new float[3] { 0.3f, 0.24f, 0.21f };
        private static float[] lightSpecularExplosion = new float[3] { 0.72f, 0.7f, 0.69f };
        private static float[] lightDiffuseShockwave = new float[3] { 0.24f, 0.21f, 0.3f };
        private static float[] lightSpecularShockwave = new float[3] { 0.7f, 0.69f, 0.72f };

        // int messages
        private static int messageScoreAsteroid1;
        private static int messageScoreAsteroid2;
        private static int messageScoreAsteroid3;
        private static int messageScoreUfo;

        // samples
        private static double sampleAngleX = 0.0;
        private static double sampleAngleY = 0.0;
        private static double sampleAngleZ = 0.0;
        private static float sampleScale = 1.0f;
        private static bool sampleInUniverse = false;
        private static bool sampleTracking = false;
        private static float sampleTrackX;
        private static float sampleTrackY;
        public static int sampleIndex = 0;
        public static string[] sampleFiles = new string[]
        {   // display name, file path
            "None", "None",                                                                                     // 0
            "Ornithopter", "ornithopter.obj",                                                                   // 2
            "Ender Battlecruiser", "ender-battlecruiser.obj",                                                   // 4
            "Star Wars X-Wing", "starwars-spaceship-x-wing.obj",                                                // 6
            "Seed Ship (no textures)", "seed-ship.obj",                                                         // 8
            "Atmo Fighter", "atmo-fighter.obj",                                                                 // 10
            "United Federation Gallactic Cruiser", "united-federation-gallactic-cruiser.obj",                   // 12
            "Class II Gallactic Cruiser", "gallactic-cruiser.obj",                                              // 14
            "Stunt Glyder", "stunt-glyder.obj",                                                                 // 16
            "Sun Glyder", "sun-glyder.obj",                                                                     // 18
            "Fury Starshuttle", "fury-flying.obj",                                                              // 20
            "Shuttle Rayder Sydonia", "shuttle-rayder-sydonia.obj",                                             // 22
            "Flying Disk", "flying-disk.obj",                                                                   // 24
            "Flying Disk 2", "flying-disk-flying.obj",                                                          // 26
            "Xna UFO", "xna-ufo.obj",                                                                           // 28
            "UH-60 Blackhawk", "blackhawk.obj",                                                                 // 30
            "Grumman F-14 Tomcat", "f14-tomcat.obj",                                                            // 32
            "Robo Warrior", "robo-warrior.obj",                                                                 // 34
            "GAZ-2975 Tiger", "gaz-2975-tiger.obj",                                                             // 36
            "Lamborghini Aventador", "new-avent.obj",                                                           // 38
            "Mercedes-Benz SLS", "sls-amg.obj",                                                                 // 40
            "NFSHP2 - Hummer", "hummer.obj",                                                                    // 42
            "VW Bus", "vw-bus.obj",                                                                             // 44
            "Audi RS6", "audi-rs6.obj",                                                                         // 46
            "Viper RT10", "viper-rt10.obj",                                                                     // 48
            "Viper GTS", "viper-gts.obj",                                                                       // 50
            "Nascar 32", "nascar-32.obj",                                                                       // 52
            "McLaren MP4-12C", "mclaren-mp4-12c.obj",                                                           // 54
            "Jeep Grand Cherokee 2006", "jeep-grand-cherokee-2006.obj",                                         // 56
            "CeAZ C ZA 1958", "ceaz-c-za-1958.obj",                                                             // 58
            "Lara Croft - Bikini", "new-lara-bikini.obj",                                                       // 60
            "Lara Croft - Reborn (Clean)", "Lara_Croft_v1.obj",                                                 // 62
            "Lara Croft - Reborn (Dirty)", "Lara_Croft.obj",                                                    // 64
            "Lara Croft - Legends", "TRL Lara.obj",                                                             // 66
            "Vanille - FF XIII", "vanille.obj",                                                                 // 68
            "Faith - Mirror's Edge", "faith.obj",                                                               // 70
            "Nilin - Remember Me", "nilin.obj",                                                                 // 72
            "Organodron City", "organodron-city.obj",                                                           // 74
            "The City", "the-city.obj",                                                                         // 76
            "Skyscraper", "skyscraper.obj",                                                                     // 78
            "Old House", "old-house.obj",                                                                       // 80
            null, null
        };
        public static int sampleIntensityIndex = 3;
        public static int sampleMatIndex = 0;
        public static string[] sampleMaterialNames = new string[]
        {
            "Material Colors: 0%", "Material Colors: 25%", "Material Colors: 50%", "Material Colors: 100%",           // 0-7
            "Material Colors: 150%", "Material Colors: 200%", "Material Colors: 400%", "Material Colors: 800%",
            "", "Normal", "Plasma: Cyan", "Plasma: Orange", "Plasma: Green",                                            // 9-12
            "Mirror: 100%", "Mirror: 200%",                                                                             // 13-14
            "Multiply Reflection: 10%", "Multiply Reflection: 15%", "Multiply Reflection: 25%", "Multiply Reflection: 50%", "Multiply Reflection: 75%",        // 15-19
            "Multiply Reflection: 90%", "Multiply Reflection: 100%", "Multiply Reflection: 150%",
            "Add Reflection: 10%", "Add Reflection: 25%", "Add Reflection: 50%", "Add Reflection: 75%",                // 23-26
            "Add Reflection: 100%", "Add Reflection: 150%", "Add Reflection: 200%",
            "Refractive index: 1.0", "Refractive index: 1.01", "Refractive index: 1.03", "Refractive index: 1.1",       // 30-33
            "Refractive index: 1.25", "Refractive index: 1.5", "Refractive index: 3.0",
            null
        };

		// feature settings
	    public enum features
	    {
	        backgroundSpace = 0,
	        backgroundAboveTheClouds = 1,
	        backgroundDesert = 2,
	        sep1 = 3,
	        modelsDefault = 4,
	        modelsMultiplyReflection = 5,
	        modelsAddReflection = 6,
	        modelsRefraction = 7,
	        sep2 = 8,
	        shieldSphere = 9,
	        shieldIcosahedron = 10,
	        shieldTorus = 11,
	        shieldCube = 12
	    }
		public static string[] featureNames = new string[]
	    {
			"Background: Space",
			"Background: Above the Clouds",
			"Background: Desert",
	        "",
			"Models: Default",
			"Models: Multiply Reflection",
			"Models: Add Reflection / Mirror",
			"Models: Refraction",
			"",
	        "Shield: Sphere",
	        "Shield: Icosahedron",
	        "Shield: Torus",
	        "Shield: Cube",
	        null
	    };

		// game models (loaded only once)
		private static mdlModel[] asteroidModels = new mdlModel[asteroidNumModels];
		private static mdlModel[] shieldModels = new mdlModel[shieldNumModels];
		private static mdlModel backModel = null;
		private static mdlModel gridModel = null;
		private static mdlModel shipModel = null;
		private static mdlModel thrustModel = null;
		private static mdlModel ufoModel = null;
		private static mdlModel powerUpModel = null;
		private static mdlModel powerUpSymbolModel = null;
		private static textModel textGetReady = null;
		private static textModel textYouLose = null;
		private static textModel textFeedback = null;
		private static textModel textLabelScore = null;
		private static textModel textLabelHiScore = null;
		private static textModel textCurrentScore = null;
		private static textModel textHighScore = null;
		private static textModel textCopyright = null;
		private static textModel textVersion = null;
		private static textModel textFPS = null;
		
		// samples (loaded as needed)
		private static mdlModel sampleModel = null;
        private static mdlMaterial[] sampleMaterials = null;

		#region initialization

		public asteroids()
		{
			int ii;

	        // Only a game made after classStartup has fully succeeded becomes gameInstance. The
	        // help instance is created while classIsPrepared is held false, so it is never
	        // registered.
	        if (classIsInitialized && classIsPrepared && gameInstance == null)
			{
				gameInstance = this;
			}

			gameTitleScreen = new titleScreen();
			gameStageSelect = new stageSelect();
			gameSolarSystem = new solarSystem();
			gameRadar= new radar();
			gameStatus = new status();

            if (!appAudio.audioMuted)
            {
                playSound(appAudio.soundEffect.thrustLoop, 0.0f, 0.0);
                playSound(appAudio.soundEffect.ufoLoop, 0.0f, 0.0);
            }

			for (ii = 0; ii < numControls; ++ii)
			{
				controlList[ii] = new control(control.controlType.icon, control.iconType.none, specs.commands.none);
			}
			for (ii = 0; ii < itemMaxNum; ++ii)
			{
				itemList[ii] = new item();
			}
			for (ii = 0; ii < laserMaxNum; ++ii)
			{
				laserList[ii] = new projectile();
			}
			for (ii = 0; ii < effectMaxNum; ++ii)
			{
				effectList[ii] = new effect();
			}
			for (ii = 0; ii < particleMaxNum; ++ii)
			{
				particleList[ii] = new particleFamily();
			}
			for (ii = 0; ii < messageMaxNum; ++ii)
			{
				messageList[ii] = new message();
			}
			
			// Four light setups and four cameras. The fourth light setup is not given a name here.
			renderEngine = new renderer(4, 3);
			lightsGame = renderEngine.lightSetups[0];
			lightsPlanets = renderEngine.lightSetups[1];
			lightsTitle = renderEngine.lightSetups[2];
			camGame3D = renderEngine.cameras[0];
			camGame2D = renderEngine.cameras[1];
			camUI3D = renderEngine.cameras[2];
			camUI2D = renderEngine.cameras[3];

			gameBounds = new float[4] { 0, 0, 256, 256 };
			gameOptions.initOptions(asteroidModels, asteroidNumModels);
			laserNextLightIndex = 0;
			
			// Every instance starts on the title screen with the demo running.
			processCommand(specs.commands.titleScreen, 0);
		}

		//
		// class initialization
		//
		
		private static double mathGetAngle(double deltaX, double deltaY)
		{
			return (Math.Atan2(deltaY, deltaX) * mathRadianToDegrees);
		}
		
		private static void postProcessAsteroids(mdlModel theModel)
		{
			mdlMaterial material;

			// A model with no meshes or groups is replaced by a plain icosphere with a grey
			// material, so every asteroid slot has something to draw.
			if (theModel.numMeshes == 0 || theModel.numGroups == 0)
			{	// substitute simple model
				int groupIndex = theModel.addIcosphere(0, 0, -1, true, false);
				int materialIndex = theModel.addNewMaterial();
				theModel.groupArray[groupIndex].materialIndex = materialIndex;
				material = theModel.materialArray[materialIndex];
				material.materialAmbient[0] = material.materialAmbient[1] = material.materialAmbient[2] = 0.5f;
				material.materialDiffuse[0] = material.materialDiffuse[1] = material.materialDiffuse[2] = 0.6f;
				material.materialSpecular[0] = material.materialSpecular[1] = material.materialSpecular[2] = 0.1f;
				material.materialShininess = 20.0f;
				return;
			}
			
			theModel.offsetCenterToZero(1.0f);
			int index = theModel.addNewMaterial();
			theModel.groupArray[0].materialIndex = index;
			material = theModel.materialArray[index];
			material.textureNameDiffuse = "textures/am2-d.jpg";
			material.textureNameSpecular = "textures/am2-s.jpg";
			material.textureNameNormals = "textures/am2-n.jpg";
			material.textureRepeat = true;
			material.materialAmbient[0] = material.materialAmbient[1] = material.materialAmbient[2] = 0.65f;
			material.materialDiffuse[0] = material.materialDiffuse[1] = material.materialDiffuse[2] = 0.75f;
			material.materialSpecular[0] = material.materialSpecular[1] = material.materialSpecular[2] = 0.25f;
			material.materialShininess = 4.0f;
	    }
		
	    private static void postProcessPowerUp(mdlModel theModel)
	    {
	        int index, groupIndex;
	        mdlMaterial material;
	        mdlMesh workingMesh;
	        float[] mat16 = new float[16];
			float powerUpScale = 0.1f;
			
			index = theModel.addNewMaterial();
			material = theModel.materialArray[index];
			material.materialAmbient[0] = material.materialDiffuse[0] = material.materialSpecular[0] = 1.0f;
			material.materialAmbient[1] = material.materialDiffuse[1] = material.materialSpecular[1] = 0.2f;
			material.materialAmbient[2] = material.materialDiffuse[2] = material.materialSpecular[2] = 1.0f;
			material.materialShininess = 40.0f;
			material.materialAlpha = 0.8f;
			
			groupIndex = theModel.addIcosphere(0, 1, -1, false, false);
			theModel.groupArray[groupIndex].materialIndex = index;
			workingMesh = theModel.meshArray[theModel.groupArray[groupIndex].meshIndex];
			matrix4x4.loadIdentity(mat16);
			matrix4x4.translateMatrix(mat16, 1.0f, 0.0f, 0.0f);
			matrix4x4.scaleMatrix(mat16, powerUpScale, powerUpScale, powerUpScale);
			workingMesh.applyMatrix(mat16, false);
			// The two small spheres have their normals flipped so they are lit from the inside.
			for (int ii = 0; ii < workingMesh.numNormals; ++ii)
			{
				workingMesh.normalArray[ii] = -workingMesh.normalArray[ii];
			}
			
			groupIndex = theModel.addIcosphere(0, 1, -1, false, false);
			theModel.groupArray[groupIndex].materialIndex = index;
			workingMesh = theModel.meshArray[theModel.groupArray[groupIndex].meshIndex];
			matrix4x4.loadIdentity(mat16);
			matrix4x4.translateMatrix(mat16, -1.0f, 0.0f, 0.0f);
			matrix4x4.scaleMatrix(mat16, powerUpScale, powerUpScale, powerUpScale);
			workingMesh.applyMatrix(mat16, false);
			for (int ii = 0; ii < workingMesh.numNormals; ++ii)
			{
				workingMesh.normalArray[ii] = -workingMesh.normalArray[ii];
			}
		}
		
	    private static void postProcessToZUp(mdlModel theModel)
	    {
	        // The loaded models are turned so that they face the game's z-up layout.
	        theModel.rotate(90.0, 1.0f, 0.0f, 0.0f);
	        theModel.rotate(90.0, 0.0f, 0.0f, 1.0f);
	    }

		private static void postProcessCenterToZero(mdlModel theModel)
		{
			theModel.offsetCenterToZero(1.0f);
		}

		private static void postProcessSample(mdlModel theModel)
	    {
			// Entries in sampleFiles come in pairs: display name at index × 2 and file name at
			// index × 2 + 1.
			string nameLower = sampleFiles[sampleIndex * 2 + 1].ToLower();
			int ii;
			bool turnOffCullingForSomeModels = false;
			bool makeSomeMaterialsTranslucent = false;
			
			theModel.offsetCenterToZero(1.0f);
			
			// The listed models have their culling turned off for all materials except translucent
			// ones.
			if (nameLower.Contains("gallactic") && nameLower.Contains("cruiser") && !nameLower.Contains("federation"))
			{
				turnOffCullingForSomeModels = true;
			}
			else if (nameLower.Contains("flying-disk-flying"))
			{
				turnOffCullingForSomeModels = true;
			}
			else if (nameLower.Contains("robo") && nameLower.Contains("warrior"))
			{
				turnOffCullingForSomeModels = true;
			}
			else if (nameLower.Contains("sls") && nameLower.Contains("amg"))
			{
				turnOffCullingForSomeModels = true;
			}
			else if (nameLower.Contains("viper") && nameLower.Contains("gts"))
			{
				turnOffCullingForSomeModels = true;
			}
			else if (nameLower.Contains("audi") && nameLower.Contains("rs6"))
			{
				turnOffCullingForSomeModels = true;
			}
			else if (nameLower.Contains("cherokee") && nameLower.Contains("2006"))
			{
				turnOffCullingForSomeModels = true;
			}
			else if (nameLower.Contains("fury") && nameLower.Contains("flying"))
			{
				turnOffCullingForSomeModels = true;
			}
			else if (nameLower.Contains("shuttle") && nameLower.Contains("sydonia"))
			{
				turnOffCullingForSomeModels = true;
			}
			else if (nameLower.Contains("xna") && nameLower.Contains("ufo"))
			{
				turnOffCullingForSomeModels = true;
			}
			else if (nameLower.Contains("corvette") && nameLower.Contains("1953"))
			{
				turnOffCullingForSomeModels = true;
			}
			else if (nameLower.Contains("thunderbird") && nameLower.Contains("1957"))
			{
				turnOffCullingForSomeModels = true;
			}
			
			if (turnOffCullingForSomeModels)
			{
				for (ii = 0; ii < theModel.numMaterials; ii++)
				{
					if (theModel.materialArray[ii].culling != mdlMaterial.cullType.translucent)
					{
						theModel.materialArray[ii].culling = mdlMaterial.cullType.noCull;
					}
			    }
			}
	        
			if (nameLower.Contains("lara"))
			{
				makeSomeMaterialsTranslucent = true;
			}
			else if (nameLower.Contains("nilin"))
			{
				makeSomeMaterialsTranslucent = true;
			}
			else if (nameLower.Contains("faith"))
			{
				makeSomeMaterialsTranslucent = true;
			}
			
			if (!nameLower.Contains("ornithopter"))
			{
				theModel.adjustTranslucentMaterials(makeSomeMaterialsTranslucent);
			}
			
			// Only applied when the model has at least four materials, since slot 3 is used
			// directly.
			if (nameLower.Contains("trl") && nameLower.Contains("lara") && theModel.numMaterials >= 4)
			{
				theModel.materialArray[3].culling = mdlMaterial.cullType.noCull;
			}
	    }
		
	    private static void createStaticMessages()
	    {
		    mdlMaterial material;
	        
			messageScoreAsteroid1 = message.registerStaticMessage("100", true, false);
			material = message.staticMessages[messageScoreAsteroid1].model.materialArray[0];
			material.materialAmbient[0] = material.materialDiffuse[0] = 0.75f;
			material.materialAmbient[1] = material.materialDiffuse[1] = 0.75f;
			material.materialAmbient[2] = material.materialDiffuse[2] = 0.75f;
			
			messageScoreAsteroid2 = message.registerStaticMessage("200", true, false);
			material = message.staticMessages[messageScoreAsteroid2].model.materialArray[0];
			material.materialAmbient[0] = material.materialDiffuse[0] = 0.85f;
			material.materialAmbient[1] = material.materialDiffuse[1] = 0.85f;
			material.materialAmbient[2] = material.materialDiffuse[2] = 0.85f;
	        
			messageScoreAsteroid3 = message.registerStaticMessage("300", true, false);
			material = message.staticMessages[messageScoreAsteroid3].model.materialArray[0];
			material.materialAmbient[0] = material.materialDiffuse[0] = 1.0f;
			material.materialAmbient[1] = material.materialDiffuse[1] = 1.0f;
			material.materialAmbient[2] = material.materialDiffuse[2] = 1.0f;
			
			messageScoreUfo = message.registerStaticMessage("1,000", true, true);
			material = message.staticMessages[messageScoreUfo].model.materialArray[0];
			material.materialAmbient[0] = material.materialDiffuse[0] = 0.2f;
			material.materialAmbient[1] = material.materialDiffuse[1] = 0.35f;
			material.materialAmbient[2] = material.materialDiffuse[2] = 0.1f;
	    }

	    #endregion

	    #region ui

	    private void setControlBounds()
        {
            camera camera;
            float actualUnit, bigRadius, bigMargin, smallMargin, edgeMargin, smallRadius;
            float leftX, bottomY;

            renderEngine.activeCamera = camUI2D;
            camera = renderEngine.activeCamera;
            camera.envNearTop = nearPlaneT;
            camera.envNearLeft = nearPlaneL;
            camera.envNearBottom = nearPlaneB;
            camera.envNearRight = nearPlaneR;

	        actualUnit = camera.nearSizeMin();
	        smallMargin = actualUnit * specs.uiButtonSmallMargin;
	        bigMargin = actualUnit * specs.uiButtonBigMargin;
	        bigRadius = actualUnit * specs.uiButtonBigRadius;
	        edgeMargin = actualUnit * specs.uiButtonEdgeMargin;
	        smallRadius = actualUnit * specs.uiButtonSmallRadius;

			if (gameOptions.optionsAreOn)
            {
				leftX = (camera.envNearLeft + edgeMargin + smallRadius);
	            bottomY = (camera.envNearBottom + edgeMargin + smallRadius);
	            
	            controlList[0].setDimensions(leftX, bottomY, smallRadius);
            }
            else if (this == helpInstance)
            {
	            bottomY = (camera.nearCenterY() - actualUnit * 0.3f);
	            leftX = (camera.nearCenterX() - actualUnit * 0.2f);
	            controlList[0].setDimensions(leftX, bottomY, smallRadius);
	            leftX = (camera.nearCenterX() + actualUnit * 0.2f);
	            controlList[1].setDimensions(leftX, bottomY, smallRadius);
	            leftX = (camera.envNearLeft + edgeMargin + smallRadius);
	            bottomY = (camera.envNearBottom + edgeMargin + smallRadius);
	            controlList[2].setDimensions(leftX, bottomY, smallRadius);
	        }
            else if (gameState == gameStates.titleScreen || gameState == gameStates.stageSelect)
	        {
				leftX = (camera.envNearLeft + edgeMargin + smallRadius);
	            bottomY = (camera.envNearBottom + edgeMargin + smallRadius);
	            
	            controlList[0].setDimensions(camera.nearCenterX(), camera.envNearBottom + camera.nearSizeY() * 0.3f,
					bigRadius);
	            
				controlList[1].setDimensions(leftX, bottomY, smallRadius);
	            controlList[2].setDimensions(leftX + smallMargin + (smallRadius + smallRadius), bottomY, smallRadius);
	        }
            else
            {
				leftX = (camera.envNearLeft + edgeMargin + bigRadius);
	            bottomY = (camera.envNearBottom + edgeMargin + bigRadius);
				controlList[0].setDimensions(leftX, bottomY, bigRadius);
	            controlList[1].setDimensions(leftX, bottomY + bigMargin + (bigRadius + bigRadius), bigRadius);
	            controlList[2].setDimensions(leftX, bottomY + bigMargin + (bigRadius + bigRadius) + smallMargin + (bigRadius + bigRadius), bigRadius);
	            controlList[3].setDimensions(leftX + bigRadius + bigMargin + smallRadius, bottomY, smallRadius);
	            controlList[4].setDimensions(leftX + bigRadius + bigMargin + smallRadius + smallMargin + (smallRadius + smallRadius), bottomY, smallRadius);
	        }
        }
		
		private void setControls()
		{
			int ii;
			
			setControlBounds();

			if (helpIsActive && this != helpInstance)
			{
				helpInstance.setControls();
			}
			
			if (gameOptions.optionsAreOn)
			{
				controlList[0].icon = control.iconType.back;
				controlList[0].command = specs.commands.toggleOptions;
				for (ii = 1; ii < numControls; ii++)
				{
					controlList[ii].visible = false;
				}
	            return;
			}
			
			if (this == helpInstance || helpIsActive)
			{
				if (help.helpState == 0)
				{
					controlList[0].visible = false;
				}
				else
				{
					controlList[0].icon = control.iconType.back;
					controlList[0].command = specs.commands.helpPrevious;
					controlList[0].visible = true;
				}
				if (help.helpState == 2)
				{
					controlList[1].icon = control.iconType.checkmark;
					controlList[1].command = specs.commands.toggleHelp;
				}
				else
				{
					controlList[1].icon = control.iconType.forward;
					controlList[1].command = specs.commands.helpNext;
				}
				controlList[1].visible = true;
				controlList[2].icon = (appAudio.audioMuted ? control.iconType.soundOff : control.iconType.soundOn);
				controlList[2].command = specs.commands.toggleMute;
				controlList[2].visible = true;
				for (ii = 3; ii < numControls; ii++)
				{
					controlList[ii].visible = false;
				}
				return;
			}
			
			switch (gameState)
			{
			    case gameStates.titleScreen:
			        controlList[0].icon = control.iconType.play;
					controlList[0].command = specs.commands.stageSelect;
			        controlList[1].icon = control.iconType.info;
					controlList[1].command = specs.commands.toggleInfo;
		            controlList[2].icon = (appAudio.audioMuted ? control.iconType.soundOff : control.iconType.soundOn);
					controlList[2].command = specs.commands.toggleMute;
					controlList[0].visible = controlList[1].visible = controlList[2].visible = true;
					for (ii = 3; ii < numControls; ii++)
					{
						controlList[ii].visible = false;
					}
			        break;
				case gameStates.stageSelect:
			        controlList[0].icon = control.iconType.play;
					controlList[0].command = specs.commands.stageRestart;
			        controlList[1].icon = control.iconType.back;
					controlList[1].command = specs.commands.titleScreen;
		            controlList[2].icon = (appAudio.audioMuted ? control.iconType.soundOff : control.iconType.soundOn);
					controlList[2].command = specs.commands.toggleMute;
					controlList[0].visible = controlList[1].visible = controlList[2].visible = true;
					for (ii = 3; ii < numControls; ii++)
					{
						controlList[ii].visible = false;
					}
					break;
				case gameStates.getReady:
			    case gameStates.playing:
			        controlList[0].icon = (gameIsPaused ? control.iconType.play : control.iconType.pause);
					controlList[0].command = specs.commands.togglePause;
			        controlList[1].icon = control.iconType.restart;
					controlList[1].command = specs.commands.stageRestart;
			        controlList[2].icon = control.iconType.stages;
					controlList[2].command = specs.commands.stageSelect;
		            controlList[3].icon = (appAudio.audioMuted ? control.iconType.soundOff : control.iconType.soundOn);
					controlList[3].command = specs.commands.toggleMute;
		            controlList[4].icon = control.iconType.help;
					controlList[4].command = specs.commands.toggleHelp;
					controlList[0].visible = true;
					for (ii = 1; ii < numControls; ii++)
					{
						controlList[ii].visible = gameIsPaused;
					}
			        break;
				case gameStates.gameOver:
			        controlList[0].icon = control.iconType.restart;
					controlList[0].command = specs.commands.stageRestart;
			        controlList[1].icon = control.iconType.stages;
					controlList[1].command = specs.commands.stageSelect;
		            controlList[3].icon = (appAudio.audioMuted ? control.iconType.soundOff : control.iconType.soundOn);
					controlList[3].command = specs.commands.toggleMute;
					controlList[0].visible = controlList[1].visible = controlList[3].visible = true;
					controlList[2].visible = controlList[4].visible = false;
					break;
				default:
					for (ii = 0; ii < numControls; ii++)
					{
						controlList[ii].visible = false;
					}
					break;
			}
		}
		
		/// <summary>
		/// On the title screen only title music, clicks and (during the intro) the thrust loop get
		/// through. On stage select only its music and clicks get through.
		/// </summary>
		private void playSound(appAudio.soundEffect whichSound, float volume, double theTime)
		{
			if (appAudio.audioMuted)
			{
				return;
			}
			if (gameState == gameStates.titleScreen)
			{
				if (whichSound != appAudio.soundEffect.titleScreen && whichSound != appAudio.soundEffect.click)
				{
					if (!gameTitleScreen.introIsActive || whichSound != appAudio.soundEffect.thrustLoop)
					{
						return;
					}
				}
			}
			if (gameState == gameStates.stageSelect)
			{
				if (whichSound != appAudio.soundEffect.stageSelect && whichSound != appAudio.soundEffect.click)
				{
					return;
				}
			}

			appAudio.playSound(whichSound, volume, theTime);
		}

		#endregion

		#region core

		/// <summary>
		/// Linear search for a slot whose type is none. Returns -1 when all itemMaxNum slots are in
		/// use, and every caller must check for that.
		/// </summary>
		private int unusedItemIndex()
		{
			int ii;
			for (ii = 0; ii < itemMaxNum && itemList[ii].type != item.itemType.none; ii++) ;
			if (ii >= itemMaxNum)
			{
				return -1;
			}
			else
			{
				return ii;
			}
		}

		private void initStage(bool demoMode)
        {
            item theItem;
			int ii;
            int numAsteroids = 48;
            bool runningInWindow = this == helpInstance;
	        bool runningDemo = (demoMode && gameState == gameStates.titleScreen);

            gameIsPaused = false;
			renderEngine.paused = gameIsPaused;
	        gameOptions.optionsAreOn = false;
			
			scoreTime = 0.0f;
            scoreTotal = 0;
	        scoreShowing = 0;
			scoreHigh = 123456;
	        textCurrentScore.setText(scoreTotal.ToString());
	        textHighScore.setText(scoreHigh.ToString());
	        
	        if (demoMode)
	        {
	            getReadyTime = 0.0f;
                gameSolarSystem.offsetX = 2000.0f;
	            gameSolarSystem.offsetY = -2000.0f;
	        }
	        else if (runningInWindow)
	        {
		        gameState = gameStates.playing;
	            getReadyTime = 0.0f;
                gameSolarSystem.offsetX = 2000.0f;
	            gameSolarSystem.offsetY = -2000.0f;
	        }
	        else
	        {
		        gameState = gameStates.getReady;
	            getReadyTime = asteroids.getReadyDuration;
	            getReadyFade = 1.0f;
                gameSolarSystem.offsetX = 2000.0f;
	            gameSolarSystem.offsetY = -2000.0f;
	        }
            ufoTimeStart = 30.0f;
            ufoTimeRemaining = ufoTimeStart;
            powerUpTimeStart = 8.0f;
            powerUpTimeRemaining = powerUpTimeStart;
			
			for (ii = 0; ii < itemMaxNum; ++ii)
			{
				itemList[ii].type = item.itemType.none;
			}

			// All slots were cleared just above, so this always returns slot 0 for the ship.
			shipIndex = unusedItemIndex();
			theItem = itemList[shipIndex];
	        theItem.reset();
	        theItem.type = (demoMode ? item.itemType.demoShip : item.itemType.ship);
	        theItem.model = shipModel;
	        theItem.modelRadius = specs.sizeShip;
	        // The wide collision radius is in place while asteroids are spawned below, because
	        // placement checks against the whole item list. Afterwards it is reduced to 1.5 × the
	        // model radius.
	        if (runningInWindow || runningDemo)
                theItem.collisionRadius = theItem.modelRadius;
            else
	            theItem.collisionRadius = theItem.modelRadius * 12.0f;
	        if (demoMode)
            {
                theItem.curLocX = -200.0f;
                theItem.curLocY = -1000.0f;
            }
            else
            {
                if (cockpitView)
                {
                    theItem.curLocX = -200.0f;
                    theItem.curLocY = -900.0f;
                }
                else
                {
                    theItem.curLocX = -100.0f;
                    theItem.curLocY = -300.0f;
                }
            }
            if (demoMode)
            {
	            theItem.targetX = 0.0f;
	            theItem.targetY = 36.0f;
                theItem.targetTime = 4.16667f;
	            theItem.velocityX = 0.0f;
	            theItem.velocityY = 0.0f;
            }
            else
            {
	            if (cockpitView)
		            theItem.velocityX = 4.8f;
				else
		            theItem.velocityX = 7.2f;
	            theItem.velocityY = 9.6f;
	            theItem.targetX = theItem.velocityX;
	            theItem.targetY = theItem.velocityY;
            }
	        theItem.rotation = item.rotationType.auto;
	        theItem.angleX = 0.0;
	        theItem.angleY = 0.0;
            if (theItem.targetX == 0.0f && theItem.targetY == 0.0f)
                theItem.angleZ = 90.0;
            else
                theItem.angleZ = asteroids.mathGetAngle(theItem.targetX, theItem.targetY);
            shipRepulseAnimTime = 0.0f;
	        shipRepulseRemaining = 0.0f;
	        if (demoMode)
            {
	            shipHealth = 0.5f;
	            shipShield = 0.5f;
            }
            else
            {
	            shipHealth = 1.0f;
	            shipShield = (runningInWindow ? 0.0f : 1.0f);
            }
	        shipAccelerationX = 0.0f;
	        shipAccelerationY = 0.0f;
	        shipThrustValue = 0.0f;
	        shipThrustChaseValue = 0.0f;
	        shipSmokeTrailTime = 0.0f;
			
			for (ii = 0; ii < laserMaxNum; ++ii)
			{
				laserList[ii].active = false;
			}
            laserCooldown = 0.0f;
			
			for (ii = 0; ii < effectMaxNum; ++ii)
			{
				effectList[ii].type = effect.effectType.none;
			}
			
			for (ii = 0; ii < particleMaxNum; ++ii)
			{
				particleList[ii].reset();
			}

			for (ii = 0; ii < messageMaxNum; ++ii)
			{
				messageList[ii].active = false;
			}

	        if (!runningInWindow && !runningDemo)
	        {
		        for (ii = 0; ii < numAsteroids; ++ii)
		        {
			        spawnAsteroid(null, true, true);
		        }
		        spawnUFO();
		        spawnPowerUp();
	        }
			
	        if (runningInWindow)
            {
                help.initIntro(this, itemList[shipIndex]);
            }
	        if (runningDemo)
	        {
                gameTitleScreen.initIntro(this, itemList[shipIndex]);
            }
            else
            {
                gameTitleScreen.abortIntro();
            }

            universeX = universeY = 0.0f;
	        theItem = itemList[shipIndex];
            // This wraps the ship into the 280-wide field, [-140, 140), and accumulates the shift
            // in universeX/Y. For example, Y = -1000 becomes 120 after four +280 steps, with
            // universeY = 1120. Far-away scenery such as the solar system uses this offset.
            while (theItem.curLocX >= specs.fieldRadius)
            {
                theItem.curLocX -= specs.fieldDiameter;
                universeX -= specs.fieldDiameter;
            }
            while (theItem.curLocX <= -specs.fieldRadius)
            {
                theItem.curLocX += specs.fieldDiameter;
                universeX += specs.fieldDiameter;
            }
            while (theItem.curLocY >= specs.fieldRadius)
            {
                theItem.curLocY -= specs.fieldDiameter;
                universeY -= specs.fieldDiameter;
            }
            while (theItem.curLocY <= -specs.fieldRadius)
            {
                theItem.curLocY += specs.fieldDiameter;
                universeY += specs.fieldDiameter;
            }
            renderEngine.cameraLocX = theItem.curLocX;
            renderEngine.cameraLocY = theItem.curLocY;

            if (!runningInWindow && !runningDemo)
	        {
		        for (ii = 0; ii < itemMaxNum; ++ii)
		        {
			        theItem = itemList[ii];
			        // Every item is advanced by the negative get-ready time before play starts.
			        theItem.processItem(-getReadyTime);
		        }
		        theItem = itemList[shipIndex];
		        theItem.collisionRadius = theItem.modelRadius * specs.scaleShipShield;
	        }
			gameStatus.reset(shipHealth, shipShield);
        }
		
		/// <summary>
		/// The message cursor only moves forward here. Once it passes the end, the slot with the
		/// least time remaining is reused instead.
		/// </summary>
		private int getMessageIndex()
		{
			while (messageNextIndex < messageMaxNum && messageList[messageNextIndex].active)
			{
				++messageNextIndex;
			}
			if (messageNextIndex >= messageMaxNum)
			{	// recycle oldest message
				int oldestIndex = 0;
				for (int ii = 1; ii < messageMaxNum; ++ii)
				{
					if (messageList[ii].timeRemaining < messageList[oldestIndex].timeRemaining)
					{
						oldestIndex = ii;
					}
				}
				return oldestIndex;
			}
			else
			{
				return messageNextIndex;
			}
		}
		
		/// <summary>
		/// When every effect slot is busy, the one with the least time remaining is overwritten, so
		/// a new effect is never lost.
		/// </summary>
		private int getEffectIndex()
		{
			while (effectNextIndex < effectMaxNum && effectList[effectNextIndex].type != effect.effectType.none)
			{
				++effectNextIndex;
			}
			if (effectNextIndex >= effectMaxNum)
			{	// recycle oldest effect
				int oldestIndex = 0;
				for (int ii = 1; ii < effectMaxNum; ++ii)
				{
					if (effectList[ii].timeRemaining < effectList[oldestIndex].timeRemaining)
					{
						oldestIndex = ii;
					}
				}
				return oldestIndex;
			}
			else
			{
				return effectNextIndex;
			}
		}
        
        /// <summary>
        /// Passing a familyIndex below 0 claims a free particle family. Returns -1 when all
        /// families are in use. Passing back the returned index adds more particles to that same
        /// family.
        /// </summary>
        private int initiateExplosion(particle.particleType type, float radius, float locX, float locY, float locZ, int numParticles, int familyIndex)
        {
			if (familyIndex < 0)
			{
				while (particleNextIndex < particleMaxNum && particleList[particleNextIndex].numMembers > 0)
				{
					++particleNextIndex;
				}
				if (particleNextIndex >= particleMaxNum)
				{
					return -1;
				}
				familyIndex = particleNextIndex;
			}
	        particleList[familyIndex].setSpecs(radius, locX, locY, locZ);
            while (numParticles-- > 0)
            {
                particleList[familyIndex].initiateParticle(type);
            }
            return familyIndex;
        }
	
	    private void initiateProjectile(float startX, float startY, float startZ, float endX, float endY, float endZ, float speed, int owner, int lightIndex)
	    {
	        int theIndex;
	        projectile.projectileType type;
	
			for (theIndex = 0; theIndex < laserMaxNum; ++theIndex)
			{
				if (!laserList[theIndex].active)
				{
					break;
				}
			}
			if (theIndex >= laserMaxNum)
			{
				return;
			}
	        
	        if (owner == shipIndex)
	        {
	            if (gameStatus.fireballRemaining > 0)
	                type = projectile.projectileType.fireball;
	            else
	                type = projectile.projectileType.laserGreen;
	        }
	        else
	        {
	            type = projectile.projectileType.laserRed;
			}

	        laserList[theIndex].initiateProjectile(type, startX, startY, startZ, endX, endY, endZ, speed, owner, lightIndex);
	        // Shots inherit the owner's velocity, so they stay ahead of a moving ship.
	        laserList[theIndex].velocityX += itemList[owner].velocityX;
	        laserList[theIndex].velocityY += itemList[owner].velocityY;
	    }
	
	    private void initiateLaserFromShip(float targetX, float targetY)
	    {
	        item theShip;
	        double radiusX, radiusY, radiusZ;
	        double shotX, shotY, shotZ;
	        double shootingAngle, ca, sa;
	        double currentX, currentY;
	
	        if (gameStatus.fireballRemaining > 0)
	            playSound(appAudio.soundEffect.fireball, 0.5f, renderEngine.currentTime);
	        else
	            playSound(appAudio.soundEffect.shipLaser, 0.5f, renderEngine.currentTime);
	
			theShip = itemList[shipIndex];
			radiusX = theShip.modelRadius * 0.2;
			radiusY = theShip.modelRadius * 0.97;
			radiusZ = theShip.modelRadius * 0.33;
	
	        // Pitch (angleX) and heading (angleZ) are prepared as sine/cosine pairs. They rotate
	        // the four barrel offsets from the ship's frame into the world.
	        shootingAngle = -theShip.angleX * mathDegreesToRadian;
	        ca = Math.Cos(shootingAngle);
	        sa = Math.Sin(shootingAngle);
	
	        shootingAngle = theShip.angleZ * mathDegreesToRadian;
	        currentX = Math.Cos(shootingAngle);
	        currentY = Math.Sin(shootingAngle);
	
	        // Cooldowns: rapid fire 0.117 s, rapid fireball 0.167 s, fireball 0.267 s, normal 0.2
	        // s. Each rapid shot uses up one rapid-fire charge, and each fireball shot uses up one
	        // fireball charge.
	        if (gameStatus.rapidFireRemaining > 0)
	        {
	            --gameStatus.rapidFireRemaining;
	            if (gameStatus.fireballRemaining > 0)
	            {
	                --gameStatus.fireballRemaining;
	                laserCooldown = 0.16667f;
	            }
	            else
	            {
	                laserCooldown = 0.116667f;
	            }
	        }
	        else if (gameStatus.fireballRemaining > 0)
	        {
	            --gameStatus.fireballRemaining;
	            laserCooldown = 0.26667f;
	        }
	        else
	        {
	            laserCooldown = 0.2f;
	        }
	
	        // In cockpit view the aim point is 2.5 times further out and the shot speed is 2.5
	        // times higher.
	        float scale = specs.speedLaser; // speed
	        if (cockpitView)
	        {
	            targetX = (float)currentX * specs.rangeShipLaser * 2.5f + theShip.curLocX;
	            targetY = (float)currentY * specs.rangeShipLaser * 2.5f + theShip.curLocY;
	            scale = scale * 2.5f;
	        }
			else
	        {
	            targetX = (float)currentX * specs.rangeShipLaser + theShip.curLocX;
	            targetY = (float)currentY * specs.rangeShipLaser + theShip.curLocY;
	        }
	
	        if (gameStatus.fireballRemaining > 0)
	        {
	            shotX = currentX * radiusX;
	            shotY = currentY * radiusX;
	            initiateProjectile((float)shotX + theShip.curLocX, (float)shotY + theShip.curLocY, 0.0f, targetX, targetY, 0.0f, scale, shipIndex, laserNextLightIndex);
	        }
	        else
	        {
	            // Each of the four barrels is offset by ±radiusZ and ±radiusY, rotated first by
	            // pitch and then by heading. A fireball uses one centred shot instead.
	            shotZ = ca * radiusZ - sa * radiusY;
	            shotY = sa * radiusZ + ca * radiusY;
	            shotX = currentX * radiusX - currentY * shotY;
	            shotY = currentY * radiusX + currentX * shotY;
	            initiateProjectile((float)shotX + theShip.curLocX, (float)shotY + theShip.curLocY, (float)shotZ, targetX, targetY, 0.0f, scale, shipIndex, laserNextLightIndex);
	
	            shotZ = ca * -radiusZ - sa * radiusY;
	            shotY = sa * -radiusZ + ca * radiusY;
	            shotX = currentX * radiusX - currentY * shotY;
	            shotY = currentY * radiusX + currentX * shotY;
	            initiateProjectile((float)shotX + theShip.curLocX, (float)shotY + theShip.curLocY, (float)shotZ, targetX, targetY, 0.0f, scale, shipIndex, laserNextLightIndex);
	
	            shotZ = ca * radiusZ - sa * -radiusY;
	            shotY = sa * radiusZ + ca * -radiusY;
	            shotX = currentX * radiusX - currentY * shotY;
	            shotY = currentY * radiusX + currentX * shotY;
	            initiateProjectile((float)shotX + theShip.curLocX, (float)shotY + theShip.curLocY, (float)shotZ, targetX, targetY, 0.0f, scale, shipIndex, laserNextLightIndex);
	
	            shotZ = ca * -radiusZ - sa * -radiusY;
	            shotY = sa * -radiusZ + ca * -radiusY;
	            shotX = currentX * radiusX - currentY * shotY;
	            shotY = currentY * radiusX + currentX * shotY;
	            initiateProjectile((float)shotX + theShip.curLocX, (float)shotY + theShip.curLocY, (float)shotZ, targetX, targetY, 0.0f, scale, shipIndex, laserNextLightIndex);
	        }
	
	        // All shots of one volley share one light slot. The slot index cycles through 0 to 6,
	        // so at most seven volleys are lit at once.
	        if (++laserNextLightIndex >= laserLightMaxNum)
	        {
	            laserNextLightIndex = 0;
			}
	    }
	
	    private void initiateLaserFromUFO(int itemIndex)
	    {
	        float diffX, diffY;
	        float deltaX, deltaY;
	        float distance;
	        int lightIndex = -1;
	        float scale;
	        item ufo;
	
	        ufo = itemList[itemIndex];
	        diffX = specs.wrapLocation(ufo.curLocX - renderEngine.cameraLocX);
	        diffY = specs.wrapLocation(ufo.curLocY - renderEngine.cameraLocY);
	        distance = (float)Math.Sqrt(diffX * diffX + diffY * diffY);
	        if (distance < specs.rangeSoundUfoLaser)
	        {
	            // The volume falls off with distance from the camera: 1.0 at the camera and 0.05
	            // at 90 units.
	            distance = 1.0f - distance / specs.rangeSoundUfoLaser;
	            distance = distance * 0.95f + 0.05f;
	            playSound(appAudio.soundEffect.ufoLaser, distance, renderEngine.currentTime);
	        }
	        if (distance < specs.rangeLightSource)
	        {
	            lightIndex = laserNextLightIndex;
	            if (++laserNextLightIndex >= laserLightMaxNum)
	            {
	                laserNextLightIndex = 0;
	            }
	        }
	
	        // The ship position is first wrapped to the copy nearest the UFO, so the UFO shoots
	        // the short way across the field edge.
	        deltaX = specs.wrapLocation(itemList[shipIndex].curLocX, ufo.curLocX);
	        deltaY = specs.wrapLocation(itemList[shipIndex].curLocY, ufo.curLocY);
	        diffX = deltaX - ufo.curLocX;
	        diffY = deltaY - ufo.curLocY;
	        distance = (float)Math.Sqrt(diffX * diffX + diffY * diffY);
			// The aim point is set 40 units from the UFO towards the ship, or 80 units on the
			// title and stage-select screens. It is not aimed at the ship's exact position.
			scale = specs.rangeUfoLaser / distance;
	        if (gameState == gameStates.titleScreen || gameState == gameStates.stageSelect)
			{
				scale *= 2.0f;
	        }
	        deltaX = diffX * scale + ufo.curLocX;
	        deltaY = diffY * scale + ufo.curLocY;
	        
	        initiateProjectile(ufo.curLocX, ufo.curLocY, -1.5f, deltaX, deltaY, 0.0f, specs.speedLaser, itemIndex, lightIndex);
	    }
		
        private void addToScore(scoring whatScored, float locX, float locY, float locZ)
        {
			int messageIndex = -1;
            int points;
			float size = specs.sizeScoreNormal, solidDuration = 0.5f, fadeDuration = 1.0f;

			if (this == helpInstance)
	        {
		        return;
	        }

            switch (whatScored)
            {
				case scoring.asteroidSmall:
					size *= 0.93f;
					messageIndex = messageScoreAsteroid1;
					points = 100;
					break;
                case scoring.asteroidMedium:
					messageIndex = messageScoreAsteroid2;
					points = 200;
					break;
                case scoring.asteroidLarge:
					size *= 1.07f;
					messageIndex = messageScoreAsteroid3;
					points = 300;
					break;
				case scoring.ufo:
					size = specs.sizeScoreLarge;
					solidDuration = 1.0f;
					messageIndex = messageScoreUfo;
					points = 1000;
					break;
				default:
					points = 0;
					break;
            }

			if (messageIndex >= 0)
			{
				messageList[getMessageIndex()].initiateMessage(
					messageIndex,
					size, solidDuration, fadeDuration,
					locX, locY, locZ,
					specs.sizeScoreDeltaX, specs.sizeScoreDeltaY, specs.sizeScoreDeltaZ);
			}
            scoreTotal += points;
        }
		
        private void blastItem(int itemIndex, float impactX, float impactY, int effectID, bool chainReaction, bool playerScored)
	    {
		    item hitItem;
		    int partDust, partMetal, partStone;
			int index;

			hitItem = itemList[itemIndex];
		    if (hitItem.type == item.itemType.asteroid)
		    {
			    partDust = 8;
			    partMetal = 0;
			    partStone = 8;
		    }
		    else if (itemIndex == shipIndex)
		    {
			    if (shipHealth == 0.0f)
			    {
				    partDust = 0;
				    partMetal = 12;
				    partStone = 0;
			    }
			    else if (shipShield > 0.0f)
			    {
				    partDust = 8;
				    partMetal = 0;
				    partStone = 0;
			    }
			    else
			    {
				    partDust = 6;
				    partMetal = 6;
				    partStone = 0;
			    }
		    }
		    else if (hitItem.type == item.itemType.powerUp)
		    {
			    partDust = 0;
			    partMetal = 32;
			    partStone = 0;
		    }
		    else
		    {
			    partDust = 5;
				partMetal = 15;
			    partStone = 0;
		    }
		
		    if (effectID != 0)
		    {   // simultaneous explosions produce less debris
                partDust = (partDust * 3 / 4);
                partMetal = (partMetal * 3 / 4);
                partStone = (partStone * 3 / 4);
		    }
		
			// The dust, metal and stone particles share one family. The index from the first call
			// is passed to the next, and it falls back to a fresh search if that call returned -1.
			index = -1;
		    if (partDust > 0)
		    {
                index = initiateExplosion(particle.particleType.dustCloud, hitItem.modelRadius * 2, impactX, impactY, 0.0f, partDust, index);
		    }
		    if (partMetal > 0)
		    {
                index = initiateExplosion(particle.particleType.metalFlake, hitItem.modelRadius * 5, impactX, impactY, 0.0f, partMetal, index);
            }
		    if (partStone > 0)
		    {
                index = initiateExplosion(particle.particleType.pebble, hitItem.modelRadius * 2, impactX, impactY, 0.0f, partStone, index);
		    }
		
		    if (chainReaction)
		    {
				effectList[getEffectIndex()].initiateEffect(effect.effectType.chainExplosion, 0.6667f, 1.0f, 0.0f, hitItem.modelRadius * 4.0f, impactX, impactY, 0.0f);
		    }
		    else if (hitItem.type == item.itemType.ufo)
		    {
				effectList[getEffectIndex()].initiateEffect(effect.effectType.explosion, 1.333f, 1.0f, 0.0f, hitItem.modelRadius * 4.0f, impactX, impactY, 0.0f);
		    }
		    else
		    {
				effectList[getEffectIndex()].initiateEffect(effect.effectType.lightExplosion, 0.5f, 1.0f, 0.0f, hitItem.modelRadius * 4.0f, impactX, impactY, 0.0f);
		    }
		
		    if (itemIndex == shipIndex)
		    {
			    // A direct hit on the ship removes 0.075 of shield first, then health.
			    inflictShipDamage(15.0f / 200.0f);
			    hitItem.effectID = effectID;
		    }
		    else if (hitItem.type == item.itemType.asteroid && effectID != -1)
		    {
			    double oldMass, massA, massB;
			    item remainingItem;

			    oldMass = hitItem.modelRadius * hitItem.modelRadius * hitItem.modelRadius;
				oldMass *= 0.75;
			    // The mass here is 0.75 × r³, compared against 343/4 = 85.75. For example, r = 4
			    // gives 48, so the asteroid is removed outright. r = 5 gives 93.75, so it splits.
			    // The cut-off radius is about 4.85.
			    if (oldMass < (343.0 / 4.0))
			    {
					if (playerScored)
	                    addToScore(scoring.asteroidSmall, impactX, impactY, 0.0f);
				    hitItem.type = item.itemType.none;
			    }
			    else
			    {
					if (playerScored)
					{
		                // An asteroid counts as large when 0.375 × mass ≥ 85.75, which means a
		                // radius of about 6.73 or more. Below that it scores as medium; below
		                // about 4.85 it scores as small.
		                if (oldMass * 0.5 * 0.75 < (343.0 / 4.0))
		                    addToScore(scoring.asteroidMedium, impactX, impactY, 0.0f);
		                else
		                    addToScore(scoring.asteroidLarge, impactX, impactY, 0.0f);
		            }
			        // Each fragment gets at least 343/8 = 42.875 of mass, and the two always add
			        // up to oldMass. For r = 8, oldMass = 384, so massA falls in [42.875, 341.125]
			        // and massB is the rest.
			        massA = oldMass - specs.volumeAsteroidMin;
			        massA = renderer.randomDouble() * (massA - specs.volumeAsteroidMin) + specs.volumeAsteroidMin;
			        massB = oldMass - massA;
			
			        spawnAsteroid(hitItem, false, false);
			        // The fragment radius is the cube root of its share. For massA = 64 the radius
			        // is 4. Because the 0.75 factor is not undone, fragments come out slightly
			        // smaller in total than the parent.
			        hitItem.modelRadius = (float)Math.Pow(massA, specs.volumeOneThird);
			        hitItem.collisionRadius = hitItem.modelRadius;
			        // Only direct projectile hits (effectID 0) make fragments briefly
			        // invulnerable. Chain-reaction fragments can be hit again at once.
			        if (effectID == 0)
			        {
				        hitItem.invulnerableTime = 3;
	                }
			        hitItem.effectID = effectID;
    				
			        // If the item table is full, the second fragment is dropped. The first
			        // fragment has already been re-sized in place, so the asteroid still shrinks.
			        index = unusedItemIndex();
			        if (index < 0) return;
			        remainingItem = hitItem;
			        hitItem = itemList[index];
			        spawnAsteroid(hitItem, true, false);
			        hitItem.modelRadius = (float)Math.Pow(massB, specs.volumeOneThird);
			        hitItem.collisionRadius = hitItem.modelRadius;
			        hitItem.curLocX = remainingItem.curLocX;
			        hitItem.curLocY = remainingItem.curLocY;
					if (effectID == 0)
					{
		                hitItem.invulnerableTime = 3;
					}
			        hitItem.effectID = effectID;
    				
			        float distance, flyBy;

			        // The fragments are pushed apart to just over the sum of their radii (× 0.51
			        // each side). The offset has a random sideways part (flyBy), and the forward
			        // part keeps the total distance constant.
			        distance = (remainingItem.collisionRadius + hitItem.collisionRadius) * 0.51f;
			        flyBy = ((renderer.randomFloat() * 2.0f) - 1.0f) * distance;
			        distance = (float)Math.Sqrt(distance * distance - flyBy * flyBy);
			
			        remainingItem.curLocX = specs.wrapLocation(remainingItem.curLocX + flyBy);
			        remainingItem.curLocY = specs.wrapLocation(remainingItem.curLocY + distance);
			        hitItem.curLocX = specs.wrapLocation(hitItem.curLocX - flyBy);
			        hitItem.curLocY = specs.wrapLocation(hitItem.curLocY - distance);
    				
		            // Fragments may land on neighbours after the shove, so both are separated from
		            // everything else.
		            remainingItem.removeOverlap(itemList, itemMaxNum);
			        hitItem.removeOverlap(itemList, itemMaxNum);
			    }
		    }
		    else
		    {
			    if (playerScored && hitItem.type == item.itemType.ufo)
				    addToScore(scoring.ufo, impactX, impactY, 0.0f);
			    hitItem.type = item.itemType.none;
	        }
	    }
		
		private int setLighting()
		{
			camera theCamera = renderEngine.activeCamera;
	        lighting theLighting = renderEngine.activeLights;
	        item theItem = itemList[shipIndex];
            double angle;
			int lightNumActive = 0;
			int ii, jj;

            theLighting.reset();
			
			{	// floodlights
				float[] diffuse = { gameOptions.optionsValues[7], gameOptions.optionsValues[7], gameOptions.optionsValues[7] };
				float[] specular = { gameOptions.optionsValues[8], gameOptions.optionsValues[8], gameOptions.optionsValues[8] };
                angle = (theItem.angleZ + 180.0) * mathDegreesToRadian;
                int index = lightNumActive;
				theLighting.setLightSource(theCamera, index,
					(float)Math.Cos(angle) * theItem.modelRadius * 2.0f + theItem.curLocX,
					(float)Math.Sin(angle) * theItem.modelRadius * 2.0f + theItem.curLocY,
					theItem.modelRadius * 2.0f, 280.0f, diffuse, specular);
                int optionsNum;
                // During game over, the working copies in slots 12 to 14 drive the floodlight
                // attenuation. inflictShipDamage seeds them from 9 to 11, and processFrame then
                // drifts them.
                if (gameState == gameStates.gameOver)
                    optionsNum = 12;
                else
                    optionsNum = 9;
                float coreAttenuation = gameOptions.optionsValues[optionsNum];
                // The option values for the centre and halo terms are squared, and the halo term
                // is squared again (a fourth power), so slider movement has a nonlinear effect.
                float centerAttenuation = (gameOptions.optionsValues[optionsNum + 1]) * (gameOptions.optionsValues[optionsNum + 1]);
                float haloAttenuation = (gameOptions.optionsValues[optionsNum + 2]) * (gameOptions.optionsValues[optionsNum + 2]);
                haloAttenuation *= haloAttenuation;
                theLighting.setLightAttenuation(index,
					coreAttenuation, centerAttenuation, haloAttenuation);
				
				if (gameOptions.optionsValues[3] != 1.0f)
				{
					angle = theItem.angleZ * mathDegreesToRadian;
					theLighting.setLightSpotlight(theCamera, index,
							(float)Math.Cos(angle), (float)Math.Sin(angle), -0.1f, 90.0 * gameOptions.optionsValues[3], 0.001f);
				}
				else
				{   // everything works correctly if we just turn off the spot light...
					theLighting.setLightSpotlight(theCamera, index, 0.0f, 0.0f, 0.0f, 0.0, 0.0f);
				}
				++lightNumActive;
			}
			
            if (shipThrustValue > 0.001f)
            {
				float[] diffuse = { shipThrustValue * 0.4f, shipThrustValue * 0.3f, shipThrustValue * 0.1f };
                angle = (theItem.angleZ + 180.0) * mathDegreesToRadian;
				int index = lightNumActive;
				theLighting.setLightSource(theCamera, index,
					(float)Math.Cos(angle) * theItem.modelRadius * 1.55f + theItem.curLocX,
					(float)Math.Sin(angle) * theItem.modelRadius * 1.55f + theItem.curLocY,
					0.0f,  8.0f, diffuse, diffuse);
				theLighting.setLightAttenuation(index,
					0.005f, 0.01f, 0.0005f);
				theLighting.setLightSpotlight(theCamera, index,
					0.0f, 0.0f, 0.0f, 0.0, 0.0f);
                ++lightNumActive;
            }
            
            int[] laserLightMapping;
			int[] laserLightNumProjectiles;
            float[] laserLightSumX, laserLightSumY;
			effect theEffect;

			laserLightSumX = new float[laserLightMaxNum];
			laserLightSumY = new float[laserLightMaxNum];
			laserLightMapping = new int[laserLightMaxNum];
			laserLightNumProjectiles = new int[laserLightMaxNum];
			for (ii = 0; ii < laserLightMaxNum; ++ii)
			{
				laserLightSumX[ii] = laserLightSumY[ii] = 0.0f;
				laserLightNumProjectiles[ii] = 0;
			}
			
			for (jj = 0; jj < laserMaxNum; ++jj)
	        {
				if (laserList[jj].active)
				{
					ii = laserList[jj].lightingIndex;
					if (ii >= 0)
					{
						laserLightMapping[ii] = jj;
						// Shots that share a light slot are averaged into one light at their mean
						// position, measured near the camera's copy of the field.
						laserLightSumX[ii] += specs.wrapLocation(laserList[jj].curLocX, renderEngine.cameraLocX);
						laserLightSumY[ii] += specs.wrapLocation(laserList[jj].curLocY, renderEngine.cameraLocY);
						++(laserLightNumProjectiles[ii]);
					}
				}
			}
			
			// No more than 32 lights are set, and each later group stops once that limit is
			// reached.
			for (ii = 0; ii < laserLightMaxNum && lightNumActive < lighting.lightMaxNum; ++ii)
			{
				if (laserLightNumProjectiles[ii] > 0)
				{
					theLighting.setLightSource(theCamera, lightNumActive, 
						laserLightSumX[ii] / laserLightNumProjectiles[ii],
						laserLightSumY[ii] / laserLightNumProjectiles[ii],
						0.0f, 4.0f,
						projectile.getLightDiffuse(laserList[laserLightMapping[ii]].type),
						projectile.getLightSpecular(laserList[laserLightMapping[ii]].type));
                    theLighting.setLightAttenuation(lightNumActive, 0.0f, 0.003f, 0.001f);
                    ++lightNumActive;
				}
			}
			
			float[] diffuseColor, specularColor;
			float lightRadius;
	        for (ii = 0; ii < effectMaxNum && lightNumActive < lighting.lightMaxNum; ++ii)
	        {
				theEffect = effectList[ii];
			    if (theEffect.type == effect.effectType.lightExplosion)
			    {
				    diffuseColor = lightDiffuseExplosion;
				    specularColor = lightSpecularExplosion;
				    lightRadius = theEffect.radiusEnd + theEffect.radiusEnd;
					theLighting.setLightAttenuation(lightNumActive, 0.0005f, 0.005f, 0.000025f);
			    }
			    else if (theEffect.type == effect.effectType.lightSpark)
			    {
				    diffuseColor = lightDiffuseSpark;
				    specularColor = lightSpecularSpark;
                    lightRadius = theEffect.radiusEnd + theEffect.radiusEnd;
					theLighting.setLightAttenuation(lightNumActive, 0.0f, 0.003f, 0.003f);
					// The offsets of lightSpark effects are stored relative to the ship. They are
					// made absolute just long enough to place the light, then restored below.
					theEffect.locationX += itemList[shipIndex].curLocX;
					theEffect.locationY += itemList[shipIndex].curLocY;
			    }
			    else if (theEffect.type == effect.effectType.chainExplosion || theEffect.type == effect.effectType.explosion)
			    {
				    diffuseColor = lightDiffuseExplosion;
				    specularColor = lightSpecularExplosion;
                    lightRadius = theEffect.radiusEnd + theEffect.radiusEnd;
					theLighting.setLightAttenuation(lightNumActive, 0.0001f, 0.002f, 0.000025f);
			    }
			    else if (theEffect.type == effect.effectType.shockwave)
			    {
				    diffuseColor = lightDiffuseShockwave;
				    specularColor = lightSpecularShockwave;
                    lightRadius = theEffect.radiusEnd + theEffect.radiusEnd;
					theLighting.setLightAttenuation(lightNumActive, 0.0001f, 0.001f, 0.000005f);
			    }
			    else
			    {
					continue;
			    }
				
			    // The brightness ramps up over the first tenth of the effect's timeScale and down
			    // over the rest, then is squared. For example, 0.95 gives 0.25, 0.9 gives 1.0 and
			    // 0.45 gives 0.25.
			    float intensity = theEffect.timeScale;
			    if (intensity > 0.9f)
			    {
				    intensity = (1.0f - intensity) * 10.0f;
			    }
			    else
			    {
				    intensity = intensity * 1.1111112f;
			    }
			    intensity *= intensity;
		
			    this.lightDiffuseColor[0] = diffuseColor[0] * intensity;
			    this.lightDiffuseColor[1] = diffuseColor[1] * intensity;
			    this.lightDiffuseColor[2] = diffuseColor[2] * intensity;
			    this.lightSpecularColor[0] = specularColor[0] * intensity;
			    this.lightSpecularColor[1] = specularColor[1] * intensity;
			    this.lightSpecularColor[2] = specularColor[2] * intensity;

				theLighting.setLightSource(theCamera, lightNumActive, 
					specs.wrapLocation(theEffect.locationX, renderEngine.cameraLocX),
					specs.wrapLocation(theEffect.locationY, renderEngine.cameraLocY),
					theEffect.locationZ, lightRadius,
					this.lightDiffuseColor, this.lightSpecularColor);
				
			    if (theEffect.type == effect.effectType.lightSpark)
			    {
					theEffect.locationX -= itemList[shipIndex].curLocX;
					theEffect.locationY -= itemList[shipIndex].curLocY;
			    }
				
				++lightNumActive;
	        }
	
            float[] ufoDiffuse = { 0.0f, 0.2f, 0.2f };
            float[] ufoSpecular = { 0.1f, 0.3f, 0.3f };
            float[] powerUpDiffuse = { 0.1f, 0.02f, 0.1f };
            float[] powerUpSpecular = { 0.2f, 0.01f, 0.2f };
            item ufoItem;
            for (ii = 0; ii < itemMaxNum && lightNumActive < lighting.lightMaxNum; ++ii)
		    {
                ufoItem = itemList[ii];
                if (ufoItem.type == item.itemType.ufo)
                {
                    angle = (ufoItem.angleZ + 180.0) * mathDegreesToRadian;
                    theLighting.setLightSource(theCamera, lightNumActive,
                        (float)Math.Cos(angle) * ufoItem.modelRadius * 0.5f + specs.wrapLocation(ufoItem.curLocX, renderEngine.cameraLocX),
                        (float)Math.Sin(angle) * ufoItem.modelRadius * 0.5f + specs.wrapLocation(ufoItem.curLocY, renderEngine.cameraLocY),
						15.0f, 20.0f, ufoDiffuse, ufoSpecular);
				    theLighting.setLightAttenuation(lightNumActive, 0.005f, 0.005f, 0.0005f);
				    ++lightNumActive;
                }
				else if (ufoItem.type == item.itemType.powerUp)
				{
				    // The power-up lights are placed in the spinning model's own frame, on both
				    // ends (x = ±1.02) and pointing outward. This matches where the flipped
				    // spheres are drawn.
				    theCamera.push();
				    theCamera.setLoc(specs.wrapLocation(ufoItem.curLocX, renderEngine.cameraLocX),
					    specs.wrapLocation(ufoItem.curLocY, renderEngine.cameraLocY), 0.0f);
				    theCamera.setAngle(renderEngine.timingAngle(ufoItem.spinDurationX, ufoItem.spin360X), 1.0, 0.0, 0.0);
				    theCamera.setAngle(renderEngine.timingAngle(ufoItem.spinDurationY, ufoItem.spin360Y), 0.0, 1.0, 0.0);
				    theCamera.setAngle(renderEngine.timingAngle(2.0, 180.0), 1.0, 0.0, 0.0);
				    theCamera.setScale(ufoItem.modelRadius, ufoItem.modelRadius, ufoItem.modelRadius);
                    theLighting.setLightSource(theCamera, lightNumActive, 1.02f, 0.0f, 0.0f, 48.0f, powerUpDiffuse, powerUpSpecular);
                    theLighting.setLightSpotlight(theCamera, lightNumActive, 0.0f, 0.0f, 1.0f, 25.0, 32.0f);
                    theLighting.setLightAttenuation(lightNumActive, 0.0005f, 0.0005f, 0.00005f);
				    ++lightNumActive;
                    theLighting.setLightSource(theCamera, lightNumActive, -1.02f, 0.0f, 0.0f, 48.0f, powerUpDiffuse, powerUpSpecular);
                    theLighting.setLightSpotlight(theCamera, lightNumActive, 0.0f, 0.0f, -1.0f, 25.0, 32.0f);
                    theLighting.setLightAttenuation(lightNumActive, 0.0005f, 0.0005f, 0.00005f);
				    ++lightNumActive;
				    theCamera.pop();
				}
            }
			theItem = itemList[shipIndex];
			// The shield light is added last and starts disabled. renderGame turns on slot
			// lightIndex − 1 only while drawing the shield, under the same normal/space
			// conditions.
			if (gameSetup == setups.normal && gameBackground == backgrounds.space && lightNumActive < lighting.lightMaxNum)
            {
                theCamera.push();
                theCamera.setLoc(theItem.curLocX, theItem.curLocY, 0.0f);
                theCamera.setAngle(theItem.angleX, 0.0f, 1.0f, 0.0f);
                theCamera.setAngle(5.0, 1.0f, 0.0f, 0.0f);
                theCamera.setLoc(-theItem.curLocX, -theItem.curLocY, 0.0f);
                theLighting.setLightSource(theCamera, lightNumActive, theItem.curLocX, theItem.curLocY,
                    theItem.modelRadius * -2.5f, theItem.collisionRadius, lightDiffuseShield, lightSpecularShield);
                theLighting.setLightAttenuation(lightNumActive, 0.1f, 0.02f, 0.0005f);
                theLighting.setLightEnabled(lightNumActive, false);
                theCamera.pop();
                ++lightNumActive;
            }
            
            return lightNumActive;
		}

	    #endregion

	    #region sample model
		
	    private void renderSample(bool inUniverse)
	    {
			if (sampleModel == null)
			{
				return;
			}
            if (inUniverse != sampleInUniverse)
            {
				return;
            }

		    float scale;

		    mdlModel.modelState currentState = sampleModel.getState();
		    if (currentState == mdlModel.modelState.readyToPrepare)
		    {
			    sampleModel.prepareForRender();

                currentState = sampleModel.getState();
				// Materials are applied only after the sample has been prepared. Calls made before
				// that only record the chosen indexes.
				setSampleMaterials(sampleIntensityIndex);
				setSampleMaterials(sampleMatIndex + sampleNumIntensities + 1);
			}

		    if (currentState != mdlModel.modelState.readyToRender) return;
		
		    camera camera = renderEngine.activeCamera;
            if (inUniverse)
	            scale = 140.0f * 8.0f * asteroids.sampleScale;
            else
		        scale = 140.0f * 0.3f * asteroids.sampleScale;
		    camera.push();
            if (inUniverse)
            {
                camera.setLoc(
                    specs.wrapUniverse(0.0f, renderEngine.cameraLocX - universeX) + universeX,
                    specs.wrapUniverse(scale/ asteroids.sampleScale, renderEngine.cameraLocY - universeY) + universeY,
					scale * -0.125f);
            }
			else
	        {
				camera.setLoc(0.0f, 0.0f, scale * -0.25f);
            }
			
		    camera.setAngle(asteroids.sampleAngleZ, 0.0, 0.0, 1.0);
		    camera.setAngle(asteroids.sampleAngleX + 40.0, 1.0, 0.0, 0.0);
		    camera.setAngle(asteroids.sampleAngleY + renderEngine.timingAngle(10.0, 360.0/10.0), 0.0, 1.0, 0.0);
		
		    camera.setScale(scale, scale, scale);
			renderEngine.activeLights.setLightsForLocation(camera, specs.maxLights);
		
		    sampleModel.render(renderEngine);
		
		    camera.pop();
	    }
	
	    #endregion
	
	    #region backdrop

	    private void renderBackground(double cameraAngleX, double cameraAngleY, double cameraAngleZ)
	    {
		    float minX, minY;
		    camera camera;

			camera = renderEngine.activeCamera;
			minX = camera.nearSizeX() * 0.5f;
			minY = camera.nearSizeY() * 0.5f;

		    float scaleX, scaleY;
		    scaleX = camera.nearSquareScaleX();
		    scaleY = camera.nearSquareScaleY();
		
            matrix4x4.loadIdentity(shaderSetup.transformUVMatrix);
            matrix4x4.rotateMatrix(shaderSetup.transformUVMatrix, -90.0, 1.0f, 0.0f, 0.0f);
            matrix4x4.scaleMatrix(shaderSetup.transformUVMatrix, -1.0f, 1.0f, 1.0f);
			matrix4x4.rotateMatrix(shaderSetup.transformUVMatrix, -cameraAngleZ, 0.0f, 0.0f, 1.0f);
			matrix4x4.rotateMatrix(shaderSetup.transformUVMatrix, -cameraAngleY, 0.0f, 1.0f, 0.0f);
			matrix4x4.rotateMatrix(shaderSetup.transformUVMatrix, -cameraAngleX, 1.0f, 0.0f, 0.0f);
			// The reflection matrix is taken before the aspect scale, so reflections follow the
			// camera angles but not the viewport shape.
			matrix4x4.copyMatrix(shaderSetup.reflectMatrix, shaderSetup.transformUVMatrix);
		    matrix4x4.scaleMatrix(shaderSetup.transformUVMatrix, scaleX, scaleY, 1.0f);
		
		    camera.push();
		    camera.setLoc(camera.envNearLeft + minX, camera.envNearBottom + minY, 0.0f);
		    camera.setScale(minX, minY, 1.0f);
		    backModel.render(renderEngine);
		    camera.pop();
	    }

		private void renderGrid()
		{
			camera camera;
			float scale = 280.0f;
			
			camera = renderEngine.activeCamera;
			camera.push();
			camera.setScale(scale, scale, scale);
			gridModel.render(renderEngine);
			camera.pop();
        }

	    #endregion

	    #region game
		
		private void renderGame(double cameraAngleX, float getReadyRatio, int lightIndex)
        {
			camera theCamera = renderEngine.activeCamera;
            item theItem;
            float dirX, dirY, radius;
	        int ii;
            
            renderEngine.activeLights = lightsPlanets;
			lightsPlanets.reset();
            lightsPlanets.setLightAttenuation(0, 1.0f, 0.0f, 0.0f);
            dirX = specs.wrapUniverse(specs.sunLocX - gameSolarSystem.offsetX, renderEngine.cameraLocX - universeX) + universeX;
            dirY = specs.wrapUniverse(specs.sunLocY - gameSolarSystem.offsetY, renderEngine.cameraLocY - universeY) + universeY;

			radius = -300.0f;
            theCamera.push();
            theCamera.setAngle(-cameraAngleX, 1.0f, 0.0f, 0.0f);
            lightsPlanets.setLightSource(theCamera, 0, dirX, -radius, -dirY, 28000.0f, lightWhite, lightWhite);
            theCamera.pop();
	
            // The far plane is pushed out only while the distant solar system and the in-universe
            // sample are drawn. It is restored to 380 for the playfield.
            theCamera.matrixChangeFarPlane(specs.farUniversePlane);
            gameSolarSystem.renderSolarSystem(renderEngine, cameraAngleX, universeX, universeY);

	        renderSample(true);

	        theCamera.matrixChangeFarPlane(specs.farPlane);
			renderEngine.activeLights = lightsGame;
	    	render3DTextMessage(getReadyRatio);
            if (gameState == gameStates.stageSelect)
            {
            	gameStageSelect.renderInGame(renderEngine, itemList[shipIndex].angleZ);
            }
	        
	        renderGrid();
	        renderSample(false);
	        
	        for (ii = 0; ii < itemMaxNum; ++ii)
		    {
			    if (itemList[ii].type != item.itemType.none)
			    {
				    itemList[ii].renderItem(renderEngine, null, 1.0f, !renderingAltView);
				    if (itemList[ii].type == item.itemType.powerUp)
				    {
					    // This relies on the power-up subtypes starting at shockwave and following
					    // the same order as the symbol textures loaded in classInit.
					    powerUpSymbolModel.groupArray[0].materialIndex = itemList[ii].subType - item.itemSubType.shockwave;
					    itemList[ii].renderItem(renderEngine, powerUpSymbolModel, 1.0f, false);
				    }
			    }
		    }
		    if (shipThrustValue > 0.001f)
		    {
			    theItem = itemList[shipIndex];
                thrustModel.materialArray[0].materialAlpha = shipThrustValue * 0.9f;
                thrustModel.materialArray[1].materialAlpha = shipThrustValue * 0.4f;
			    theItem.setVertexScale(-0.9f, shipThrustValue);
			    theItem.renderItem(renderEngine, thrustModel, 1.0f, false);
			    theItem.setVertexScale(0.0f, 1.0f);
		    }
		    for (ii = 0; ii < laserMaxNum; ++ii)
		    {
			    if (laserList[ii].active)
			    {
				    laserList[ii].renderProjectile(renderEngine);
			    }
		    }
		    for (ii = 0; ii < effectMaxNum; ++ii)
		    {
			    if (effectList[ii].type != effect.effectType.none)
			    {
				    effectList[ii].renderEffect(renderEngine);
			    }
		    }
		    for (ii = 0; ii < particleMaxNum; ++ii)
		    {
			    if (particleList[ii].numMembers > 0)
			    {
				    particleList[ii].renderFamily(renderEngine);
			    }
		    }
		    for (ii = 0; ii < messageMaxNum; ++ii)
		    {
			    if (messageList[ii].active)
			    {
				    messageList[ii].renderMessage(renderEngine, true);
			    }
		    }
		    if (shipShield > 0.0f)
		    {
	            int shieldIndex = this.shieldIndex;

				// This assumes the shield light is the last one setLighting added, as it is under
				// exactly these conditions.
				if (gameSetup == setups.normal && gameBackground == backgrounds.space && lightIndex > 0)
	            {
	                lightsGame.setLightEnabled(lightIndex - 1, true);
	            }
	            mdlMaterial material = shieldModels[shieldIndex].materialArray[0];
	            if (gameSetup == setups.normal)
	                if (gameBackground == backgrounds.space)
	                {
			            material.materialAlpha = 0.6f * shipShield + 0.4f;
			            material.materialReflect = 0.0f;
	                }
	                else
	                {
			            material.materialAlpha = 0.4f * shipShield + 0.6f;
			            material.materialReflect = 0.5f * shipShield + 0.1f;
	                }
	            else if (gameSetup == setups.addReflection)
	            {
			        material.materialAlpha = 0.8f * shipShield + 0.2f;
			        material.materialReflect = -1.0f;
	            }
	            else
	            {
			        material.materialAlpha = 0.4f * shipShield + 0.6f;
			        material.materialReflect = 0.5f * shipShield + 0.1f;
	            }
		        itemList[shipIndex].renderItem(renderEngine, shieldModels[shieldIndex], specs.scaleShipShield, false);
	            if (lightIndex > 0)
	            {
	                lightsGame.setLightEnabled(lightIndex - 1, false);
	            }
		    }
	    }
	
	    private void renderUI2D(bool demoMode)
	    {
		    camera theCamera;
		    float minUnit, minGap;
		
		    theCamera = renderEngine.activeCamera;
		    minGap = 0.0f;
		
		    minUnit = theCamera.nearSizeMin();
			if (!gameOptions.optionsAreOn && !demoMode && this != helpInstance)
			{
				minGap = minUnit * 0.13f;
				gameStatus.renderStatus(renderEngine,
					theCamera.envNearLeft + minGap * 0.05f,
					theCamera.envNearTop - minGap * 0.05f,
					minGap);
		        minGap = minUnit * 0.15f;
		        if (cockpitView)
		        {
		            gameRadar.renderRadar(renderEngine, itemList, itemMaxNum, shipIndex,
					    theCamera.envNearRight - minGap * 1.1f,
					    theCamera.envNearBottom + minGap * 1.1f,
					    minGap, -itemList[shipIndex].angleZ - 90.0);
                }
                else
		        {
		            gameRadar.renderRadar(renderEngine, itemList, itemMaxNum, shipIndex,
					    theCamera.envNearRight - minGap * 1.1f,
					    theCamera.envNearBottom + minGap * 1.1f,
					    minGap, gameOptions.optionsValues[2] * 360.0 - 180.0);
		        }
			}
		
		    for (int ii = 0; ii < numControls; ++ii)
		    {	// draw always
			    controlList[ii].process(renderEngine, control.action.draw, 0.0f, 0.0f);
		    }

			if (!gameOptions.optionsAreOn && this == helpInstance)
			{
				help.drawHelp(renderEngine, helpInstance);
			}
		
	        minUnit = theCamera.nearSizeMin();
			if (feedbackTime > 0.0f)
	        {
	            float feedbackScale = minUnit * 0.05f;

	            theCamera.push();
	            theCamera.setLoc(theCamera.nearCenterX(), theCamera.envNearTop - theCamera.nearSizeY() * 0.05f, 0.0f);
		        theCamera.setScale(feedbackScale, feedbackScale, feedbackScale);
				if (feedbackTime < 1.0f)
				{
					textFeedback.model.materialArray[0].materialAlpha = feedbackTime * 0.65f;
				}
				else
				{
					textFeedback.model.materialArray[0].materialAlpha = 0.65f;
				}
				// The feedback text alpha is squared. A dark copy is drawn first, then a white
				// copy offset slightly up and to the left. It fades out over the last second of
				// feedbackTime.
				textFeedback.model.materialArray[0].materialAlpha *= textFeedback.model.materialArray[0].materialAlpha;
				textFeedback.model.materialArray[0].materialDiffuse[0] = textFeedback.model.materialArray[0].materialDiffuse[1] = textFeedback.model.materialArray[0].materialDiffuse[2] = 0.0f;
				textFeedback.render(renderEngine);
				textFeedback.model.materialArray[0].materialDiffuse[0] = textFeedback.model.materialArray[0].materialDiffuse[1] = textFeedback.model.materialArray[0].materialDiffuse[2] = 1.0f;
				if (feedbackTime < 1.0f)
				{
					textFeedback.model.materialArray[0].materialAlpha = feedbackTime;
				}
				else
				{
					textFeedback.model.materialArray[0].materialAlpha = 1.0f;
				}
				theCamera.setLoc(-0.03f, -0.04f, 0.0f);
	            textFeedback.render(renderEngine);
	            theCamera.pop();
	        }

	        float textScale = minUnit * 0.06f;
			if (!gameOptions.optionsAreOn && !options.optionsHelpOn && !demoMode && this != helpInstance)
			{   // score and high score
	            float labelTextScale = textScale * 0.6f;
	            float textX = theCamera.envNearRight - textScale * 0.05f;
	            float textY = theCamera.envNearTop - labelTextScale * 0.6f;
	            theCamera.push();
	            theCamera.setLoc(textX - labelTextScale * textLabelHiScore.halfWidth, textY, 0.0f);
	            theCamera.setScale(labelTextScale, labelTextScale, labelTextScale);
		        textLabelHiScore.render(renderEngine);
		        theCamera.pop();
                textY -= labelTextScale;
	            theCamera.push();
	            theCamera.setLoc(textX - textScale * textHighScore.halfWidth, textY, 0.0f);
	            theCamera.setScale(textScale, textScale, textScale);
		        textHighScore.render(renderEngine);
		        theCamera.pop();
                textY -= labelTextScale;
	            theCamera.push();
	            theCamera.setLoc(textX - labelTextScale * textLabelScore.halfWidth, textY, 0.0f);
	            theCamera.setScale(labelTextScale, labelTextScale, labelTextScale);
		        textLabelScore.render(renderEngine);
		        theCamera.pop();
                textY -= labelTextScale;
	            theCamera.push();
	            theCamera.setLoc(textX - textScale * textCurrentScore.halfWidth, textY, 0.0f);
	            theCamera.setScale(textScale, textScale, textScale);
		        textCurrentScore.render(renderEngine);
		        theCamera.pop();
			}

		    // copyright
		    if (gameState == gameStates.titleScreen)
		    {
		        textScale = minUnit * 0.016667f;
	            theCamera.push();
	            theCamera.setLoc(theCamera.nearCenterX(), theCamera.envNearBottom + textScale * 0.35f, 0.0f);
		        theCamera.setScale(textScale, textScale, textScale);
		        textCopyright.render(renderEngine);
		        theCamera.pop();
			
		        textScale = minUnit * 0.03333f;
	            theCamera.push();
	            theCamera.setLoc(theCamera.envNearRight - textScale * (0.05f + textVersion.halfWidth), theCamera.envNearBottom + textScale * 0.35f, 0.0f);
		        theCamera.setScale(textScale, textScale, textScale);
		        textVersion.render(renderEngine);
		        theCamera.pop();
		    }
		
		    // FPS
		    textScale = minUnit * 0.05f;
		    theCamera.push();
		    theCamera.setLoc(theCamera.envNearRight -textScale * (0.05f + textFPS.halfWidth),
			    theCamera.envNearBottom + textScale * (gameState == gameStates.titleScreen? 1.2f : 0.35f), 0.0f);
		    theCamera.setScale(textScale, textScale, textScale);
		    textFPS.render(renderEngine);
		    theCamera.pop();

			gameOptions.drawOptions(renderEngine, this);
	    }
		
		private void inflictShipDamage(float amount)
		{
			if (shipShield > 0.0f)
			{
	            gameStatus.prevTimeShield = renderEngine.currentTime;
	            gameStatus.prevShield = shipShield;
				shipShield -= amount;
				if (shipShield <= 0.0f)
				{
					shipShield = 0.0f;
                    // Once the shield is gone, the collision radius shrinks to 0.9 × the model
                    // radius. Picking up a shield restores 1.5 ×.
                    itemList[shipIndex].collisionRadius = itemList[shipIndex].modelRadius * 0.9f;
					playSound(appAudio.soundEffect.shieldDie, 1.0f, renderEngine.currentTime);
					initiateExplosion(particle.particleType.glassFlake, 18.0f, itemList[shipIndex].curLocX, itemList[shipIndex].curLocY, 0.0f, 32, -1);
				}
				gameStatus.shipShield = shipShield;
			}
			else if (shipHealth > 0.0f)
			{
	            gameStatus.prevTimeHealth = renderEngine.currentTime;
	            gameStatus.prevHealth = shipHealth;
				shipHealth -= amount;
				if (shipHealth <= 0.0f)
				{
					shipHealth = 0.0f;
					gameState = gameStates.gameOver;
		            // The "You Lose" text starts at the camera's position without the universe
		            // offset, then drifts towards the ship at 0.5% of the gap per frame.
		            textYouLose.textValueX = renderEngine.cameraLocX - universeX;
		            textYouLose.textValueY = renderEngine.cameraLocY - universeY;
					setControls();
					playSound(appAudio.soundEffect.genericDie, 1.0f, renderEngine.currentTime);
					playSound(appAudio.soundEffect.shipDie, 1.0f, renderEngine.currentTime);
		            // The current attenuation options are copied into slots 12 to 14. The
		            // game-over lighting then drifts them without touching the player's settings.
		            gameOptions.optionsValues[12] = gameOptions.optionsValues[9];
	                gameOptions.optionsValues[13] = gameOptions.optionsValues[10];
	                gameOptions.optionsValues[14] = gameOptions.optionsValues[11];
				}
				gameStatus.shipHealth = shipHealth;
			}
		}

	    private void render3DTextMessage(float getReadyRatio)
        {
            textModel theMessage;
            camera theCamera;
            float currentX, currentY;
            float textZ, textScale;

            if (gameState == gameStates.getReady)
            {
                theMessage = textGetReady;
                textGetReady.model.materialArray[0].materialAlpha = getReadyFade;
            }
            else if (gameState == gameStates.gameOver)
            {
                theMessage = textYouLose;
            }
            else
            {
                return;
            }

			theCamera = renderEngine.activeCamera;
            theCamera.push();
            textZ = -10.0f;
            if (gameState == gameStates.getReady)
	        {
				textScale = 10.0f;
				if (cockpitView)
		        {
					currentX = itemList[shipIndex].curLocX + 60.0f * getReadyRatio - 4.0f;
					currentY = itemList[shipIndex].curLocY + 80.0f * getReadyRatio - 4.0f;
					theCamera.setLoc(currentX, currentY, textZ);
					theCamera.setAngle(-60.0 * getReadyRatio, 0.0, 0.0, 1.0);
					theCamera.setAngle(80.0 * getReadyRatio, 1.0, 0.0, 0.0);
                }
                else
		        {
					currentX = itemList[shipIndex].curLocX;
					currentY = itemList[shipIndex].curLocY + 20.0f;
					theCamera.setLoc(currentX, currentY, textZ);
					theCamera.setAngle(80.0 * getReadyRatio, 1.0, 0.0, 0.0);
		        }
            }
            else
            {
                textScale = 15.0f;
                currentX = specs.wrapUniverse(theMessage.textValueX, renderEngine.cameraLocX - universeX);
                currentY = specs.wrapUniverse(theMessage.textValueY, renderEngine.cameraLocY - universeY);
                theCamera.setLoc(currentX + universeX, currentY + universeY, textZ);
            }
            theCamera.setScale(textScale, textScale, textScale);
			renderEngine.activeLights.setLightsForLocation(theCamera, specs.maxLights);
            theMessage.render(renderEngine);
            theCamera.pop();
        }

	    #endregion

	    #region class lifespan

	    public static void classInit(myPrefs appPrefs, string copyrightString, string versionString)
		{
	        // Runs only once; later calls return without reloading anything.
	        if (classIsInitialized) return;

            asteroids.appPrefs = appPrefs;
            helpHasBeenSeen = appPrefs.readBoolean("help-shown", false);

			mdlMaterial material;
	        int index, ii;

	        for (ii = 0; ii < asteroidNumModels; ++ii)
		    {
			    asteroidModels[ii] = null;
	        }

	        classIsInitialized = true;
			
			help.classInit(
				!helpHasBeenSeen,
				(mySystem.platform == mySystem.platformChoice.macintosh || mySystem.platform == mySystem.platformChoice.pc || mySystem.platform == mySystem.platformChoice.java));
			titleScreen.classInit();
			stageSelect.classInit();
			solarSystem.classInit();
			radar.classInit();
			status.classInit();
			projectile.classInit();
			effect.classInit();
			particle.classInit();
			control.classInit();

            backModel = new mdlModel();
			index = backModel.addNewMaterial();
			material = backModel.materialArray[index];
			material.shaderType = shaderSetup.shaderRequest.transformUV;
			if (gameBackground == backgrounds.stormydays)
	            material.textureNameDiffuse = "skyboxes/stormy-days/stormydays.jpg";
			else if (gameBackground == backgrounds.desert)
	            material.textureNameDiffuse = "skyboxes/desert/desert.jpg";
			else
	            material.textureNameDiffuse = "skyboxes/space/spacebox.jpg";
			material.textureIsCubeMap = true;
			material.textureRepeat = false;
			material.textureMipmap = false;
			material.suppressDepth = true;
			index = backModel.addRect(-1.0f, -1.0f, 1.0f, 1.0f, 1.0f, -1.0f, -1.0f, 1.0f, -1, false, false);
			backModel.groupArray[index].materialIndex = 0;
			backModel.setReadyState();
			// Reflective materials sample the same cube map as the backdrop. setBackground keeps
			// this index in step when the texture changes.
			shaderSetup.reflectTextureIndex = material.textureIndexDiffuse;

            gridModel = new mdlModel();
			index = gridModel.addNewMaterial();
			material = gridModel.materialArray[index];
			material.textureNameDiffuse = "textures/grid256.png";
			material.culling = mdlMaterial.cullType.noCull;
			material.suppressDepth = true;
			material.textureRepeat = true;
			material.materialDiffuse[0] = 0.5f;
			material.materialDiffuse[1] = 0.8f;
			material.materialDiffuse[2] = 1.0f;
			material.materialAlpha = 0.3f;
			index = gridModel.addRect3D(1.0f, 1.0f, 20.0f, -1, false);
			gridModel.groupArray[index].materialIndex = 0;
			gridModel.setReadyState();

			shipModel = new mdlModel();
			shipModel.loadModel(asteroids.postProcessToZUp, "models/mirkha-fighter", "mirkha-fighter.obj");
			shipModel.setReadyState();
			
			int thrustRadials;
			float thrustOuterLength, thrustOuterRadius, thrustOuterHalf;
			float thrustInnerLength, thrustInnerRadius, thrustInnerHalf;
			float thrustBase, thrustSeparation, thrustInnerSeparation;
			thrustRadials = 6;
			thrustOuterLength = 0.5f;
			thrustOuterRadius = 0.02f;
			thrustOuterHalf = thrustOuterLength * 0.5f;
			thrustInnerLength = 0.4f;
			thrustInnerRadius = 0.08f;
			thrustInnerHalf = thrustInnerLength * 0.5f;
			thrustBase = -0.9f;
			thrustSeparation = 0.28f;
			thrustInnerSeparation = 0.13f;
			thrustModel = new mdlModel();
			index = thrustModel.addNewMaterial();
			material = thrustModel.materialArray[index];
			material.materialDiffuse[0] = 1.0f;
			material.materialDiffuse[1] = 1.0f;
			material.materialDiffuse[2] = 0.4f;
			material.materialAlpha = 0.9f;
			material.culling = mdlMaterial.cullType.noCull;
			material.suppressDepth = true;
			ii = thrustModel.addCone(thrustBase - thrustOuterHalf,
				-thrustSeparation, -thrustInnerSeparation, 
				thrustOuterLength, thrustOuterRadius, thrustRadials, -1);
			ii = thrustModel.addCone(thrustBase - thrustOuterHalf,
				thrustSeparation, -thrustInnerSeparation,
				thrustOuterLength, thrustOuterRadius, thrustRadials, ii);
			ii = thrustModel.addCone(thrustBase - thrustOuterHalf,
				thrustSeparation * 1.05f, thrustInnerSeparation * 1.05f,
				thrustOuterLength, thrustOuterRadius, thrustRadials, ii);
			ii = thrustModel.addCone(thrustBase - thrustOuterHalf,
				-thrustSeparation * 1.05f, thrustInnerSeparation * 1.05f,
				thrustOuterLength, thrustOuterRadius, thrustRadials, ii);
			thrustModel.groupArray[ii].materialIndex = index;
			index = thrustModel.addNewMaterial();
			material = thrustModel.materialArray[index];
			material.materialDiffuse[0] = 1.0f;
			material.materialDiffuse[1] = 0.6f;
			material.materialDiffuse[2] = 0.2f;
			material.materialAlpha = 0.4f;
			material.culling = mdlMaterial.cullType.noCull;
			material.suppressDepth = true;
			ii = thrustModel.addCone(thrustBase - thrustInnerHalf,
				-thrustSeparation, -thrustInnerSeparation,
				thrustInnerLength, thrustInnerRadius, thrustRadials, -1);
			ii = thrustModel.addCone(thrustBase - thrustInnerHalf,
				thrustSeparation, -thrustInnerSeparation,
				thrustInnerLength, thrustInnerRadius, thrustRadials, ii);
			ii = thrustModel.addCone(thrustBase - thrustInnerHalf,
				thrustSeparation * 1.05f, thrustInnerSeparation * 1.05f,
				thrustInnerLength, thrustInnerRadius, thrustRadials, ii);
			ii = thrustModel.addCone(thrustBase - thrustInnerHalf,
				-thrustSeparation * 1.05f, thrustInnerSeparation * 1.05f,
				thrustInnerLength, thrustInnerRadius, thrustRadials, ii);
			thrustModel.groupArray[ii].materialIndex = index;
			thrustModel.setReadyState();
			
			int groupIndex;
			for (ii = 0; ii < shieldNumModels; ++ii)
			{
				shieldModels[ii] = new mdlModel();
			    if (ii == 0)
                {
                    groupIndex = shieldModels[ii].addIcosphere(3, 1, -1, true, false);
                }
                else if (ii == 1)
                {
                    groupIndex = shieldModels[ii].addIcosphere(0, 1, -1, true, false);
                    shieldModels[ii].scale(1.1f);
                    shieldModels[ii].makeUniqueVertices(true);
                }
                else if (ii == 2)
                {
	                groupIndex = shieldModels[ii].addTorus(2.0f, 1.0f, 36, 36, -1, true);
                }
			    else
			    {
				    groupIndex = shieldModels[ii].addCube(0.8f, 0.8f, 0.8f, -1, true, true);
		        }
			    index = shieldModels[ii].addNewMaterial();
			    material = shieldModels[ii].materialArray[index];
			    material.shaderType = shaderSetup.shaderRequest.plasmaLight;
			    material.culling = mdlMaterial.cullType.translucent;
                // The torus is the only shield that writes depth.
                material.suppressDepth = (ii == 2 ? false : true);
                material.materialAmbient[0] = material.materialDiffuse[0] = 0.2f;
                material.materialAmbient[1] = material.materialDiffuse[1] = 0.3f;
                material.materialAmbient[2] = material.materialDiffuse[2] = 0.4f;
                material.materialAlpha = 0.5f;
                material.materialSpecular[0] = material.materialSpecular[1] = material.materialSpecular[2] = 0.65f;
                material.materialShininess = 60.0f;
                material.materialReflect = 1.0f;
			    shieldModels[ii].groupArray[groupIndex].materialIndex = index;
			    shieldModels[ii].setReadyState();
			}
			
			ufoModel = new mdlModel();
			ufoModel.loadModel(asteroids.postProcessToZUp, "models/ufo", "ufo.obj");
			ufoModel.setReadyState();
			
			powerUpModel = new mdlModel();
			powerUpModel.loadModel(asteroids.postProcessPowerUp, "models/power-up", "cargo-container.obj");
			powerUpModel.setReadyState();
			
			int numMaterials = 6;
			string[] filePaths = new string[]
			{
				"shockwave.png",
				"shield.png",
				"health.png",
				"rapid-fire.png",
				"repulse.png",
				"fireball.png"
			};
			powerUpSymbolModel = new mdlModel();
			powerUpSymbolModel.filePath = "models/power-up";
			for (ii = 0; ii < numMaterials; ++ii)
			{
				index = powerUpSymbolModel.addNewMaterial();
				material = powerUpSymbolModel.materialArray[index];
				material.textureNameDiffuse = filePaths[ii];
				material.materialDiffuse[0] = material.materialDiffuse[1] = material.materialDiffuse[2] = 1.0f;
				material.materialSpecular[0] = material.materialSpecular[1] = material.materialSpecular[2] = 0.15f;
				material.materialShininess = 100.0f;
				material.textureRepeat = false;
			}
			// index is taken back from the last symbol material to the first.
			index -= numMaterials - 1;
			groupIndex = powerUpSymbolModel.addRect3D(0.3f, 0.3f, 1.0f, -1, true);
			powerUpSymbolModel.groupArray[groupIndex].materialIndex = index;
			powerUpSymbolModel.rotate(180.0, 1.0f, 0.0f, 0.0f);
			powerUpSymbolModel.offset(0.0f, 0.0f, -0.3183935f);
			powerUpSymbolModel.offset(-0.66f, 0.4964817f, 0.0f);
			powerUpSymbolModel.rotate(-90.0, 1.0f, 0.0f, 0.0f);
			groupIndex = powerUpSymbolModel.addRect3D(0.15f, 0.15f, 1.0f, groupIndex, true);
			powerUpSymbolModel.rotate(90.0, 1.0f, 0.0f, 0.0f);
			powerUpSymbolModel.offset(0.66f, -0.4964817f, 0.0f);
			powerUpSymbolModel.offset(0.66f, -0.4964817f, 0.0f);
			powerUpSymbolModel.rotate(90.0, 1.0f, 0.0f, 0.0f);
			groupIndex = powerUpSymbolModel.addRect3D(0.15f, 0.15f, 1.0f, groupIndex, true);
			powerUpSymbolModel.rotate(-90.0, 1.0f, 0.0f, 0.0f);
			powerUpSymbolModel.offset(-0.66f, 0.4964817f, 0.0f);
			powerUpSymbolModel.offset(0.0f, 0.0f, -0.3183935f);
			groupIndex = powerUpSymbolModel.addRect3D(0.2f, 0.2f, 1.0f, groupIndex, true);
			powerUpSymbolModel.offset(0.0f, 0.0f, 0.3183935f);
			powerUpSymbolModel.setReadyState();
			
			textGetReady = new textModel("Get Ready", true, true, false);
			material = textGetReady.model.materialArray[0];
			material.materialAmbient[0] = material.materialAmbient[1] = material.materialAmbient[2] = 0.1f;
			material.materialDiffuse[0] = material.materialDiffuse[1] = material.materialDiffuse[2] = 0.55f;
			material.materialSpecular[0] = material.materialSpecular[1] = material.materialSpecular[2] = 0.1f;
			material.materialShininess = 20.0f;
	        textGetReady.model.setReadyState();
			
			textYouLose = new textModel("You Lose", true, true, false);
			material = textYouLose.model.materialArray[0];
			material.materialAmbient[0] = material.materialAmbient[1] = material.materialAmbient[2] = 0.4f;
			material.materialDiffuse[0] = material.materialDiffuse[1] = material.materialDiffuse[2] = 0.6f;
			material.materialSpecular[0] = material.materialSpecular[1] = material.materialSpecular[2] = 0.4f;
			material.materialShininess = 80.0f;
	        textYouLose.model.setReadyState();
			
			textFeedback = new textModel(null, false, false, false);
	        textFeedback.model.setReadyState();
			
	        textLabelScore = new textModel("Score", false, false, false);
	        material = textLabelScore.model.materialArray[0];
	        material.materialDiffuse[0] = 1.0f;
	        material.materialDiffuse[1] = 0.95f;
	        material.materialDiffuse[2] = 0.8f;
	        textLabelScore.model.setReadyState();
			
	        textLabelHiScore = new textModel("High Score", false, false, false);
	        material = textLabelHiScore.model.materialArray[0];
	        material.materialDiffuse[0] = 1.0f;
	        material.materialDiffuse[1] = 0.95f;
	        material.materialDiffuse[2] = 0.8f;
	        textLabelHiScore.model.setReadyState();

	        textCurrentScore = new textModel("0", false, false, false);
	        textCurrentScore.model.setReadyState();

	        textHighScore = new textModel("0", false, false, false);
	        textHighScore.model.setReadyState();

	        textCopyright = new textModel(copyrightString, false, false, false);
	        textCopyright.model.setReadyState();

	        textVersion = new textModel(versionString, false, false, false);
	        textVersion.model.setReadyState();

	        textFPS = new textModel("60", false, false, false);
	        textFPS.model.setReadyState();
			
		    for (ii = 0; ii < asteroidNumModels; ++ii)
		    {
				asteroidModels[ii] = new mdlModel();
				asteroidModels[ii].loadModel(postProcessAsteroids, "models/asteroids", "asteroid" + (ii + 1) + ".obj");
				asteroidModels[ii].setReadyState();
	        }
		}
		
		/// <summary>
		/// This can be called repeatedly until it returns true. Any subsystem that is not ready
		/// yet, or an unfinished model prepare cycle, leaves the class unprepared for the next
		/// call.
		/// </summary>
		public static bool classStartup()
        {
            if (!classIsInitialized) return false;
            if (classIsPrepared) return true;

	        classIsPrepared = true;

            renderer.prepareModelBeginCycle(8);

            if (!help.classStartup()) classIsPrepared = false;
			if (!titleScreen.classStartup()) classIsPrepared = false;
			if (!stageSelect.classStartup()) classIsPrepared = false;
			if (!solarSystem.classStartup()) classIsPrepared = false;
			if (!radar.classStartup()) classIsPrepared = false;
			if (!status.classStartup()) classIsPrepared = false;
			if (!projectile.classStartup()) classIsPrepared = false;
			if (!effect.classStartup()) classIsPrepared = false;
			if (!particle.classStartup()) classIsPrepared = false;
			if (!control.classStartup()) classIsPrepared = false;

		    for (int ii = 0; ii < asteroidNumModels; ++ii)
			{
				renderer.prepareModelForRender(asteroidModels[ii]);
		    }
	        for (int ii = 0; ii < shieldNumModels; ++ii)
			{
				renderer.prepareModelForRender(shieldModels[ii]);
		    }
			
			renderer.prepareModelForRender(backModel);
			renderer.prepareModelForRender(gridModel);
			renderer.prepareModelForRender(shipModel);
			renderer.prepareModelForRender(thrustModel);
			renderer.prepareModelForRender(ufoModel);
			renderer.prepareModelForRender(powerUpModel);
			renderer.prepareModelForRender(powerUpSymbolModel);
			
			renderer.prepareTextForRender(textGetReady);
			renderer.prepareTextForRender(textYouLose);
			renderer.prepareTextForRender(textFeedback);
			renderer.prepareTextForRender(textLabelScore);
			renderer.prepareTextForRender(textLabelHiScore);
			renderer.prepareTextForRender(textCurrentScore);
			renderer.prepareTextForRender(textHighScore);
			renderer.prepareTextForRender(textCopyright);
			renderer.prepareTextForRender(textVersion);
			renderer.prepareTextForRender(textFPS);
			
            if (!renderer.prepareModelEndCycle()) classIsPrepared = false;
			
			if (classIsPrepared)
            {
				// classIsPrepared is held false while the help instance is built, so its
				// constructor does not register it as gameInstance.
				classIsPrepared = false;
                gameInstance = null;
                asteroids.feedbackTime = 0.0f;
                appAudio.classInit();
                helpInstance = new asteroids();
                helpInstance.cockpitView = false;
                helpOwner = null;
                setSetup(gameSetup);
                createStaticMessages();
				classIsPrepared = true;
            }
            
            return classIsPrepared;
        }

        private static void setFeedbackMessage(string theMessage)
        {
	        if (!classIsPrepared || !classIsInitialized)
	        {
		        return;
	        }
		
	        textFeedback.setText(theMessage);
	        if (theMessage != null)
		        feedbackTime = 4.0f;
        }

	    private static void setBackground(backgrounds theBackground)
	    {
	        if (theBackground == gameBackground)
	            return;

	        gameBackground = theBackground;
            setSetup(gameSetup);
	        string texturePath = null;
	        switch (gameBackground)
	        {
	            case backgrounds.space:
					// The colon is turned into a line break so the label shows on two lines.
					setFeedbackMessage(asteroids.featureNames[0].Replace(": ", ":\r\n"));
	                texturePath = "skyboxes/space/spacebox.jpg";
	                break;
	            case backgrounds.stormydays:
					setFeedbackMessage(asteroids.featureNames[1].Replace(": ", ":\r\n"));
	                texturePath = "skyboxes/stormy-days/stormydays.jpg";
	                break;
	            case backgrounds.desert:
					setFeedbackMessage(asteroids.featureNames[2].Replace(": ", ":\r\n"));
	                texturePath = "skyboxes/desert/desert.jpg";
	                break;
				default:
					return;
	        }
	        
		    mdlMaterial material = backModel.materialArray[0];
	        if (texturePath != null && !texturePath.Equals(material.textureNameDiffuse))
	        {
		        // The shader is cleared and the old texture disposed before the new skybox is
		        // loaded in its place.
		        material.shader.useShader = null;
	            textures.disposeTexture(material.textureIndexDiffuse);
                material.textureNameDiffuse = texturePath;
                material.textureIndexDiffuse = textures.getIndex(null, material.textureNameDiffuse, material.textureIsCubeMap,
					true, material.textureRepeat, material.textureMipmap);
                textures.processAll(false);
                shaderSetup.reflectTextureIndex = material.textureIndexDiffuse;
	        }
	    }

	    private static void setSetup(setups theSetup)
	    {
	        gameSetup = theSetup;
	        stageSelect.setEnvironment((int)gameSetup, (gameBackground == backgrounds.space));
	        int ii;
	        
			// planet
		    mdlMaterial material = gridModel.materialArray[0];
	        switch (gameBackground)
		    {
		        case backgrounds.space:
				    material.materialDiffuse[0] = 0.5f;
				    material.materialDiffuse[1] = 0.8f;
				    material.materialDiffuse[2] = 1.0f;
				    material.materialAlpha = 0.3f;
		            break;
		        case backgrounds.stormydays:
				    material.materialDiffuse[0] = 0.85f;
				    material.materialDiffuse[1] = 0.85f;
				    material.materialDiffuse[2] = 0.85f;
				    material.materialAlpha = 0.5f;
		            break;
		        case backgrounds.desert:
				    material.materialDiffuse[0] = 0.9f;
				    material.materialDiffuse[1] = 0.8f;
				    material.materialDiffuse[2] = 0.75f;
				    material.materialAlpha = 0.5f;
		            break;
		    }

			// asteroids
	        	for (ii = 0; ii < asteroidNumModels; ++ii)
	        	{
				material = asteroidModels[ii].materialArray[0];
			
		            material.shader.useShader = null;
		            material.materialAmbient[0] = material.materialAmbient[1] = material.materialAmbient[2] = 0.65f;
		            material.materialDiffuse[0] = material.materialDiffuse[1] = material.materialDiffuse[2] = 0.75f;
		            material.materialSpecular[0] = material.materialSpecular[1] = material.materialSpecular[2] = 0.25f;
		            material.materialShininess = 4.0f;
		            material.materialReflect = 0.0f;
		        material.materialRefractiveIndex = 0.0f;
		            material.shaderType = shaderSetup.shaderRequest.normal;
		            if (gameBackground != backgrounds.space)
		            {
		                material.materialSpecular[0] = material.materialSpecular[1] = material.materialSpecular[2] = 0.4f;
		                material.materialShininess = 128.0f;
		            }
		            if (gameSetup == setups.multiplyReflection)
		            {
		                material.materialAmbient[0] = material.materialAmbient[1] = material.materialAmbient[2] = (gameBackground == backgrounds.space ? 1.0f : 0.7f);
		                material.materialDiffuse[0] = material.materialDiffuse[1] = material.materialDiffuse[2] = 1.0f;
		            material.materialReflect = (gameBackground == backgrounds.space ? 0.8f : 1.0f);
		        }
		        else if (gameSetup == setups.addReflection)
		        {
		                material.materialAmbient[0] = material.materialAmbient[1] = material.materialAmbient[2] = 0.0f;
		            material.materialReflect = -0.8f;
		        }
		        else if (gameSetup == setups.refract)
		        {
		            material.materialRefractiveIndex = 1.03f;
		        }
	        }

			// ship
	        	for (ii = 0; ii < shipModel.numMaterials; ++ii)
	        	{
				material = shipModel.materialArray[ii];

		    	    material.shader.useShader = null;
		    	    if (gameBackground == backgrounds.space)
                    {
		    				material.materialAmbient[0] = material.materialAmbient[1] = material.materialAmbient[2] = 1.0f;
		    				material.materialDiffuse[0] = material.materialDiffuse[1] = material.materialDiffuse[2] = 1.0f;
                        material.materialReflect = -0.6f;
                    }
		    	    else
		    	    {
		    				material.materialAmbient[0] = material.materialAmbient[1] = material.materialAmbient[2] = 0.5f;
		    				material.materialDiffuse[0] = material.materialDiffuse[1] = material.materialDiffuse[2] = 0.5f;
		                material.materialReflect = -0.5f;
		            }
	                material.materialRefractiveIndex = 0.0f;
	        }

	        // shields
	        	for (ii = 0; ii < shieldNumModels; ++ii)
	        	{
	                material = shieldModels[ii].materialArray[0];

		            material.shader.useShader = null;
	                material.materialAmbient[0] = material.materialDiffuse[0];
	                material.materialAmbient[1] = material.materialDiffuse[1];
	                material.materialAmbient[2] = material.materialDiffuse[2];
	                material.materialRefractiveIndex = 0.0f;
	                material.shaderType = shaderSetup.shaderRequest.plasmaLight;
		            if (gameSetup == setups.addReflection)
		            {
		    				material.materialAmbient[0] = material.materialAmbient[1] = material.materialAmbient[2] = 0.0f;
		                material.shaderType = shaderSetup.shaderRequest.normal;
		            }
		            else if (gameSetup == setups.refract)
		            {
	                    material.materialRefractiveIndex = 1.03f;
			            material.shaderType = shaderSetup.shaderRequest.normal;
		            }
	        }

			// enemy
	        	for (ii = 0; ii < ufoModel.numMaterials; ++ii)
	        	{
				material = ufoModel.materialArray[ii];
			
		            material.shader.useShader = null;
		            material.materialAmbient[0] = material.materialAmbient[1] = material.materialAmbient[2] = 0.3f;
		            material.materialReflect = -1.0f;
		        material.materialRefractiveIndex = 0.0f;
		            material.shaderType = shaderSetup.shaderRequest.normal;
		            if (gameSetup == setups.multiplyReflection)
		            {
		                material.materialAmbient[0] = material.materialAmbient[1] = material.materialAmbient[2] = 1.0f;
		                material.materialReflect = 1.0f;
		        }
		        else if (gameSetup == setups.addReflection)
		        {
		                material.materialAmbient[0] = material.materialAmbient[1] = material.materialAmbient[2] = 0.0f;
		                material.materialReflect = -1.0f;
		        }
		        else if (gameSetup == setups.refract)
		        {
		                material.materialAmbient[0] = material.materialAmbient[1] = material.materialAmbient[2] = 0.0f;
		            material.materialRefractiveIndex = 1.03f;
		            }
		        }

	        // power up
            int powerUpLast = powerUpModel.numMaterials - 1;
	        	for (ii = 0; ii < powerUpModel.numMaterials; ++ii)
	        	{
	                material = powerUpModel.materialArray[ii];
	                
		            material.shader.useShader = null;
                    if (ii != powerUpLast)
                    {
		    	            material.materialAmbient[0] = material.materialAmbient[1] = material.materialAmbient[2] = 0.8f;
		    	            material.materialDiffuse[0] = material.materialDiffuse[1] = material.materialDiffuse[2] = 0.8f;
                    }
	                material.materialReflect = -0.6f;
	                material.materialRefractiveIndex = 0.0f;
	                material.shaderType = shaderSetup.shaderRequest.normal;
		            if (gameSetup == setups.multiplyReflection)
		            {
                        if (ii != powerUpLast)
                        {
		    	                material.materialAmbient[0] = material.materialAmbient[1] = material.materialAmbient[2] = 1.0f;
		    	                material.materialDiffuse[0] = material.materialDiffuse[1] = material.materialDiffuse[2] = 1.0f;
                        }
                        material.materialReflect = 0.8f;
		            }
		            else if (gameSetup == setups.addReflection)
		            {
                        if (ii != powerUpLast)
                        {
		    	                material.materialAmbient[0] = material.materialAmbient[1] = material.materialAmbient[2] = 0.0f;
                        }
                        material.materialReflect = -0.8f;
		            }
		            else if (gameSetup == setups.refract)
		            {
	                    material.materialRefractiveIndex = 1.03f;
		            }
	        }

	        	for (ii = 0; ii < powerUpSymbolModel.numMaterials; ++ii)
	        	{
				material = powerUpSymbolModel.materialArray[ii];
				
	                material.shader.useShader = null;
		    			material.materialAmbient[0] = material.materialAmbient[1] = material.materialAmbient[2] = 1.0f;
	                material.materialReflect = -0.5f;
		            if (gameSetup == setups.multiplyReflection)
		            {
		                material.materialReflect = 0.75f;
		            }
		            else if (gameSetup == setups.addReflection)
		            {
		    				material.materialAmbient[0] = material.materialAmbient[1] = material.materialAmbient[2] = 0.5f;
	                    material.materialReflect = -0.5f;
		            }
		            else if (gameSetup == setups.refract)
		            {
		    				material.materialAmbient[0] = material.materialAmbient[1] = material.materialAmbient[2] = 0.5f;
	                    material.materialReflect = -0.5f;
		            }
	        }
	        
			// text
	        textYouLose.model.materialArray[0].materialReflect = (gameBackground == backgrounds.space ? -1.0f : 1.0f);
	        
			// sample
	        if (sampleModel != null)
	        {
		        for (ii = 0; ii < sampleModel.numMaterials; ++ii)
		        {
				    material = sampleModel.materialArray[ii];
				    material.shader.useShader = null;
			    }
	        }
	        
			// feedback 
	        if (gameSetup == setups.multiplyReflection)
			{
	            setFeedbackMessage(featureNames[5].Replace(": ", ":\r\n"));
	        }
	        else if (gameSetup == setups.addReflection)
			{
	            setFeedbackMessage(featureNames[6].Replace(": ", ":\r\n"));
	        }
	        else if (gameSetup == setups.refract)
			{
	            setFeedbackMessage(featureNames[7].Replace(": ", ":\r\n"));
	        }
	        else if (gameSetup == setups.normal)
			{
	            setFeedbackMessage(featureNames[4].Replace(": ", ":\r\n"));
	        }
	    }
	
	    #endregion
	    
	    #region app interface (non-input)

	    public void dispose()
	    {
	    }

	    public void unload()
	    {
	    }

		public void appSuspend(myPrefs prefs, double theTime)
		{
		}
		
		public void appResume(double theTime)
		{
		}

	    //
	    // out of app.class
	    //

	    public void setBounds(float[] gameRect)
	    {
		    // The shorter side of the viewport spans -1 to 1. For example, 800 × 600 gives right =
		    // 1.333 and top = 1.
		    if (gameRect[2] >= gameRect[3])
		    {
			    nearPlaneT = 1.0f;
			    nearPlaneR = gameRect[2] / gameRect[3];
		    }
		    else
		    {
			    nearPlaneR = 1.0f;
			    nearPlaneT = gameRect[3] / gameRect[2];
		    }
		    nearPlaneB = -nearPlaneT;
		    nearPlaneL = -nearPlaneR;

		    for (int ii = 0; ii < 4; ++ii)
		    {
				gameBounds[ii] = gameRect[ii];
			}

            // Only the instance that last showed help passes its bounds on to the shared help
            // instance.
            if (helpInstance != null && this == helpOwner)
            {
                helpInstance.setBounds(gameBounds);
            }

			setControlBounds();
        }
		
		public void renderFrame()
		{
			if (helpIsActive)
			{
				helpOwner = this;
				helpInstance.renderFrame();
				return;
			}
			
			float getReadyRatio = 0.0f;
			if (getReadyTime > 0.0f)
	        {
	            // The ratio runs from 1 at the start of get-ready down to 0 at the end, along a
	            // quadratic ease. With 5.333 s left it is 1; with 2.667 s left it is 1 − 0.5² =
	            // 0.75; at the end it is 0.
	            getReadyRatio = 1.0f - getReadyTime / asteroids.getReadyDuration;
	            getReadyRatio = 1.0f - getReadyRatio * getReadyRatio;
				// During get-ready the thrust flame follows the ratio, so the ship appears to be
				// braking into place.
				shipThrustValue = shipThrustChaseValue = getReadyRatio;
			}
			
			if (renderEngine.elapsedTime == 0.0f)
			{
			    textFPS.setText("0.0");
			}
			else
			{
		        // This gives frames per second in tenths, rounded. At elapsedTime 0.016667 the
		        // value is 600, shown as "60.0". At 0.04 it is 250, shown as "25.0".
		        int fps = (int)(10.0f / renderEngine.elapsedTime + 0.5f);
		        textFPS.setText((fps / 10).ToString() + "." + (fps % 10).ToString());
			}
			
			double cameraAngleX, cameraAngleY, cameraAngleZ;
            if (gameState == gameStates.titleScreen || gameState == gameStates.stageSelect)
            {
                cameraAngleX = -80.0;
                cameraAngleY = itemList[shipIndex].angleX;
                cameraAngleZ = 90.0 - itemList[shipIndex].angleZ;
            }
            else if (cockpitView)
            {
                cameraAngleX = -75.0;
                cameraAngleY = itemList[shipIndex].angleX;
                cameraAngleZ = 90.0 - itemList[shipIndex].angleZ;
		    }
			else
			{
                cameraAngleX = gameOptions.optionsValues[0] * 360.0 - 180.0;
                cameraAngleY = gameOptions.optionsValues[1] * 360.0 - 180.0;
                cameraAngleZ = gameOptions.optionsValues[2] * 360.0 - 180.0;
            }
            // During get-ready the tilt blends towards -85 degrees as the ratio goes from 1 to 0.
            cameraAngleX = cameraAngleX + (-85.0 - cameraAngleX) * getReadyRatio;
			
			if (gameBackground == backgrounds.space)
		    {
			    lightsGame.lightShaderAmbient[0] = lightsGame.lightShaderAmbient[1] = lightsGame.lightShaderAmbient[2] = 0.15f;
			    lightsPlanets.lightShaderAmbient[0] = lightsPlanets.lightShaderAmbient[1] = lightsPlanets.lightShaderAmbient[2] = 0.15f;
		    }
		    else
		    {
			    lightsGame.lightShaderAmbient[0] = lightsGame.lightShaderAmbient[1] = lightsGame.lightShaderAmbient[2] = 0.55f;
			    lightsPlanets.lightShaderAmbient[0] = lightsPlanets.lightShaderAmbient[1] = lightsPlanets.lightShaderAmbient[2] = 0.55f;
			}

			camera theCamera;
			theCamera = renderEngine.activeCamera = camGame3D;
			renderEngine.setViewPort(gameBounds);
			theCamera.matrixFrustum(nearPlaneL, nearPlaneR, nearPlaneB, nearPlaneT, specs.nearPlane, specs.farPlane);
			theCamera.reset(true);

		    renderEngine.cameraLocZ = 100.0f;
	        if (gameState == gameStates.titleScreen || gameState == gameStates.stageSelect)
	        {
		        renderEngine.cameraLocZ -= 90.0f;
	        }
	        else if (cockpitView)
	        {
		        renderEngine.cameraLocZ -= 80.0f;
	        }
	        else if (getReadyTime > 0.0f)
	        {
		        renderEngine.cameraLocZ -= 95.0f * getReadyRatio;
	        }
		    theCamera.setLoc(0.0f, 0.0f, -renderEngine.cameraLocZ);

		    theCamera.setWorldAngles(cameraAngleX, cameraAngleY, cameraAngleZ, false);
            if (gameState == gameStates.titleScreen || gameState == gameStates.stageSelect)
            {
                theCamera.setLoc(-renderEngine.cameraLocX, -renderEngine.cameraLocY, -1.00f);
            }
			else if (cockpitView)
			{
                theCamera.setLoc(-renderEngine.cameraLocX, -renderEngine.cameraLocY, -5.0f - 10.0f * getReadyRatio);
			}
			else
			{
                theCamera.setLoc(-renderEngine.cameraLocX, -renderEngine.cameraLocY, 0.0f);
			}
			
			theCamera.createUnprojectMatrix();

            renderEngine.activeLights = lightsGame;
            int lightIndex = setLighting();
            
			theCamera = renderEngine.activeCamera = camGame2D;
            // The depth buffer is cleared before the backdrop and again before the 3D UI, so each
            // layer draws over the one below.
            renderEngine.clearDepthBuffer();
			renderEngine.setViewPort(gameBounds);
			theCamera.matrixOrtho(nearPlaneL, nearPlaneR, nearPlaneB, nearPlaneT, 0.0f, 1.0f);
		    theCamera.reset(true);

			renderBackground(cameraAngleX, cameraAngleY, cameraAngleZ);

			renderEngine.activeCamera = camGame3D;
		    renderGame(cameraAngleX, getReadyRatio, lightIndex);

		    if (!gameOptions.optionsAreOn)
		    {
			    if (gameState == gameStates.titleScreen || gameState == gameStates.stageSelect)
			    {
				    theCamera = renderEngine.activeCamera = camUI3D;
				    renderEngine.clearDepthBuffer();
				    renderEngine.setViewPort(gameBounds);
				    theCamera.matrixFrustum(nearPlaneL, nearPlaneR, nearPlaneB, nearPlaneT, specs.nearPlane, specs.farPlane);
				    theCamera.reset(true);
				    theCamera.setLoc(0.0f, 0.0f, -100.0f);
				    theCamera.createUnprojectMatrix();
				
				    if (gameState == gameStates.titleScreen)
				    {
					    renderEngine.activeLights = lightsTitle;
					    gameTitleScreen.renderFrame(renderEngine, itemList[shipIndex], (gameBackground == backgrounds.space));
				    }
				    else if (gameState == gameStates.stageSelect)
				    {
					    gameStageSelect.renderFrame(renderEngine);
				    }
			    }
		    }

            theCamera = renderEngine.activeCamera = camUI2D;
			renderEngine.setViewPort(gameBounds);
			theCamera.matrixOrtho(nearPlaneL, nearPlaneR, nearPlaneB, nearPlaneT, 0.0f, 1.0f);
		    theCamera.reset(true);
			theCamera.createUnprojectMatrix();

		    renderUI2D(gameState == gameStates.titleScreen || gameState == gameStates.stageSelect);
		}
		
	    public void processFrame(double theTime, float touchX, float touchY)
        {
			if (helpIsActive)
			{
				helpOwner = this;
				helpInstance.processFrame(theTime, touchX, touchY);
				return;
			}
			
            item firstItem;
            int ii, jj;

			float elapsedTime = (float)(theTime - renderEngine.previousTime);
		    // Gaps over one second are treated as one 60 Hz frame. Gaps between 0.4 and 1 s are
		    // clamped to 0.4 s, so a single step never moves objects too far.
		    if (elapsedTime > 1.0f)
		    {	// likely breakpoint
	            elapsedTime = 1.0f / 60.0f;
	        }
	        else if (elapsedTime > 0.4f)
	        {	// though valid, may just be very busy
	            elapsedTime = 0.4f;
	        }
			renderEngine.elapsedTime = elapsedTime;
            renderEngine.previousTime = theTime;
            renderEngine.currentTime = theTime;

			firstItem = itemList[shipIndex];
			float touchLocX, touchLocY;
			renderEngine.activeCamera.unprojectPoint(touchX, touchY, 0.0f, reusableArray);
			touchLocX = reusableArray[0];
			touchLocY = reusableArray[1];
            
			gameOptions.processFrame(renderEngine, this, touchLocX, touchLocY);
			
	        for (ii = 0; ii < numControls; ++ii)
	        {   // only if there are animations
		        controlList[ii].process(renderEngine, control.action.idle, touchLocX, touchLocY);
	        }
			
			if (gameState == gameStates.titleScreen)
			{
				gameTitleScreen.processFrame(this, firstItem);
			}

            if (feedbackTime > 0.0f)
            {
                feedbackTime -= renderEngine.elapsedTime;
                if (feedbackTime < 0.0f)
                {
	                feedbackTime = 0.0f;
                }
            }

            if (scoreShowing < scoreTotal)
            {
	            // The shown score climbs by 100 points per tick, at 10 ticks per second (1000
	            // points per second). The fractional tick is carried over in scoreTime. The shown
	            // score never passes scoreTotal.
	            scoreTime += renderEngine.elapsedTime * 10.0f;
                ii = (int)scoreTime;
                scoreTime = scoreTime - ii;
	            scoreShowing += ii * 100;
                if (scoreShowing > scoreTotal) scoreShowing = scoreTotal;
                textCurrentScore.setText(scoreShowing.ToString());
            }
            else
            {
                scoreTime = 0.0f;
            }

            // While the player is holding to steer or fire, the press is replayed every frame as
            // tracking. This keeps the target and firing current even if the pointer does not
            // move.
            if (firstItem.status == item.itemStatus.trackingMove || firstItem.status == item.itemStatus.trackingFire || asteroids.sampleTracking)
            {
                if (this == helpInstance)
	            {
					processTouchPress(
						renderEngine.currentTime,
						help.helpTouchX, help.helpTouchY,
						1, false, false, true);
	            }
                else
	            {
					processTouchPress(
						renderEngine.currentTime,
						touchX, touchY,
						1, false, false, true);
	            }
			}
            
			// The free-slot cursors for effects and particles restart each frame. Slots freed
			// earlier in the array are then found again.
			effectNextIndex = 0;
			particleNextIndex = 0;

				// SHIP residual repulse
			float upperY, lowerY, valueScale;
	        if (shipRepulseRemaining > 0.0f)
	        {
				// While repulse is active, a pulse starts every 0.667 s. Its outer radius grows
				// with the time left: 25 s or more gives 32, and 10 s gives 4 + 28 × 0.4 = 15.2.
				if ((shipRepulseAnimTime -= renderEngine.elapsedTime) <= 0.0f)
				{
					lowerY = 4.0f;
					upperY = 32.0f;
					valueScale = shipRepulseRemaining * 0.04f;
					if (valueScale > 1.0f)
					{
						valueScale = 1.0f;
					}
					upperY = (upperY - lowerY) * valueScale + lowerY;
	                effectList[getEffectIndex()].initiateEffect(effect.effectType.repulse, 1.25f, specs.sizeRepulse, lowerY, upperY, firstItem.curLocX, firstItem.curLocY, 0.0f);
					shipRepulseAnimTime += 0.6667f;
				}
            }
	        if (gameIsPaused)
            {	// only show repulse field
                for (ii = 0; ii < effectMaxNum; ++ii)
                {
	                if (effectList[ii].type == effect.effectType.repulse)
	                {
		                effectList[ii].processEffect(renderEngine.elapsedTime);
						effectList[ii].locationX = itemList[shipIndex].curLocX;
						effectList[ii].locationY = itemList[shipIndex].curLocY;
					}
	            }
				return;
            }

	        if (gameState == gameStates.gameOver)
            {
                // Moves 1% of the remaining gap towards 0.16, 0.24 and 0 on each frame.
                gameOptions.optionsValues[12] = gameOptions.optionsValues[12] + (0.16f - gameOptions.optionsValues[12]) * 0.01f;
                gameOptions.optionsValues[13] = gameOptions.optionsValues[13] + (0.24f - gameOptions.optionsValues[13]) * 0.01f;
                gameOptions.optionsValues[14] = gameOptions.optionsValues[14] + (0f    - gameOptions.optionsValues[14]) * 0.01f;
            }

            if (this == helpInstance)
			{
				help.processHelp(helpInstance);
			}

            if (shipRepulseRemaining > 0.0f && gameState != gameStates.gameOver)
            {
                shipRepulseRemaining -= renderEngine.elapsedTime;
		        if (shipRepulseRemaining < 0.0f)
			        shipRepulseRemaining = 0.0f;
            }
	        if (laserCooldown > 0.0f)
	        {
				laserCooldown -= renderEngine.elapsedTime;
				if (laserCooldown < 0.0f)
				{
					laserCooldown = 0.0f;
				}
	        }

            if (gameState == gameStates.gameOver)
            {
                textYouLose.textValueX = specs.wrapUniverse(textYouLose.textValueX, firstItem.curLocX - universeX);
                textYouLose.textValueY = specs.wrapUniverse(textYouLose.textValueY, firstItem.curLocY - universeY);
                float speed = (firstItem.curLocX - universeX - textYouLose.textValueX) * 0.005f;
                textYouLose.textValueX = textYouLose.textValueX + speed;
                speed = (firstItem.curLocY - universeY - textYouLose.textValueY) * 0.005f;
                textYouLose.textValueY = textYouLose.textValueY + speed;
            }

	        // A wrecked ship leaves one dust puff every 0.0333 s.
	        if (shipHealth <= 0)
	        {
				if ((shipSmokeTrailTime -= renderEngine.elapsedTime) <= 0.0f)
				{
					initiateExplosion(particle.particleType.dustCloud, 8.0f,
						firstItem.curLocX, firstItem.curLocY, 0.0f, 1, -1);
					shipSmokeTrailTime += 0.0333f;
				}
	        }

	        if (shipAccelerationX != 0f || shipAccelerationY != 0f) 
	        {
                if (cockpitView)
                {
                    firstItem.velocityX = firstItem.velocityX + (shipAccelerationX - firstItem.velocityX) * renderEngine.elapsedTime;
                    firstItem.velocityY = firstItem.velocityY + (shipAccelerationY - firstItem.velocityY) * renderEngine.elapsedTime;
                }
                else
                {
                    firstItem.velocityX = firstItem.velocityX + shipAccelerationX * renderEngine.elapsedTime;
                    firstItem.velocityY = firstItem.velocityY + shipAccelerationY * renderEngine.elapsedTime;
		        }
            }
            else if (getReadyTime == 0.0f)
	        {
                // gradually slow down
		        float slowdown = (float)Math.Pow(0.9417362622231682, renderEngine.elapsedTime);
                firstItem.velocityX = firstItem.velocityX * slowdown;
                firstItem.velocityY = firstItem.velocityY * slowdown;
            }
	
	        for (ii = 0; ii < particleMaxNum; ++ii)
	        {   // move the particles
		        if (particleList[ii].numMembers > 0)
		        {
			        particleList[ii].processFamily(renderEngine.elapsedTime);
		        }
            }

			for (ii = 0; ii < messageMaxNum; ++ii)
			{   // animate messages
				if (messageList[ii].active)
				{
					messageList[ii].processMessage(renderEngine.elapsedTime);
				}
			}

            for (ii = 0; ii < laserMaxNum; ++ii)
            {   // move the projectiles
                if (laserList[ii].active)
				{
                    laserList[ii].processProjectile(renderEngine.elapsedTime);
	                // A fireball that expires leaves a chain explosion where it ended.
	                if (!laserList[ii].active && laserList[ii].type == projectile.projectileType.fireball)
	                {
						effectList[getEffectIndex()].initiateEffect(effect.effectType.chainExplosion, 1.0f, 1.0f, 8.0f, 16.0f, laserList[ii].curLocX, laserList[ii].curLocY, laserList[ii].curLocZ);
	                }
                }
	        }

		    item hitItem;
		    float objRadius, objX, objY, tempRadius, tempX, tempY, diffX, diffY, distance, avgX, avgY;
	        int hits, index;
	        bool fireball, playerHit;

            for (ii = 0; ii < itemMaxNum; ii++)
            {
				hitItem = itemList[ii];
	            if (hitItem.type == item.itemType.none || hitItem.type == item.itemType.demoShip) continue;
                objRadius = hitItem.collisionRadius;
                objX = hitItem.curLocX;
                objY = hitItem.curLocY;
                hits = 0;
                avgX = avgY = 0.0f;
                fireball = playerHit = false;
                for (jj = 0; jj < laserMaxNum; jj++)
	            {
                    if (!laserList[jj].active) continue;
	                if (laserList[jj].itemOwner == ii) continue;
		            // Each projectile is tested at its current position and at half a frame back.
		            // This lets fast shots hit small items they would otherwise step over.
		            for (float pp = 0; pp < 1.0f; pp = pp + 0.5f)
		            {
                        tempX = laserList[jj].curLocX - laserList[jj].velocityX * renderEngine.elapsedTime * pp;
                        diffX = specs.wrapLocation(tempX - objX);
			            if (diffX < objRadius && diffX > -objRadius)
                        {
                            tempY = laserList[jj].curLocY - laserList[jj].velocityY * renderEngine.elapsedTime * pp;
                            diffY = specs.wrapLocation(tempY - objY);
				            if (diffY < objRadius && diffY > -objRadius)
                            {
                                distance = (float)Math.Sqrt(diffX * diffX + diffY * diffY);
                                if (distance < objRadius)
		            {
                                    ++hits;
                                    avgX += tempX;
                                    avgY += tempY;
		                            if (laserList[jj].type == projectile.projectileType.fireball)
				    			        fireball = true;
				                    if (laserList[jj].itemOwner == shipIndex)
		                                playerHit = true;
                                    // A projectile that hits is used up even when the item is
                                    // invulnerable.
                                    laserList[jj].active = false;
                                }
				            }
				        }
	                }
		        }
                // All hits on one item in a frame are merged into a single blast at their average
                // position.
                if (hits > 0 && hitItem.invulnerableTime == 0)
                {
                    avgX /= hits;
                    avgY /= hits;
				    diffX = specs.wrapLocation(avgX - renderEngine.cameraLocX);
				    diffY = specs.wrapLocation(avgY - renderEngine.cameraLocY);
                    if (diffX < specs.rangeSoundExplosion && diffY < specs.rangeSoundExplosion)
                    {
                        distance = (float)Math.Sqrt(diffX * diffX + diffY * diffY);
                        if (distance < specs.rangeSoundExplosion)
                        {
                            distance = 1.0f - distance / specs.rangeSoundExplosion;
                            distance = distance * 0.95f + 0.05f;
                            if (hitItem.type == item.itemType.ufo)
                                playSound(appAudio.soundEffect.ufoDie, distance, renderEngine.currentTime);
                            else if (hitItem.type == item.itemType.powerUp)
                                playSound(appAudio.soundEffect.powerUpDie, distance, renderEngine.currentTime);
                            else
                                playSound(appAudio.soundEffect.genericDie, distance, renderEngine.currentTime);
                        }
                    }
					blastItem(ii, avgX, avgY, 0, fireball, playerHit);
                }
            }


            int numAsteroids = 0, numUFOs = 0, numPowerUps = 0;
            float volume = 0.0f;
            int otherIndex;
	        
            for (ii = 0; ii < itemMaxNum; ++ii)
            {
	            hitItem = itemList[ii];
	            // chainFactor is reset to 1 every frame before effects run. Each chain or
	            // shockwave overlapping an item in the same frame then halves it, so overlapping
	            // effects add less and less.
	            hitItem.chainFactor = 1.0f;
	            if (shipRepulseRemaining > 0.0f)
	            {
		            if (hitItem.type == item.itemType.asteroid || hitItem.type == item.itemType.ufo)
		            {
			            hitItem.repulseItem(specs.speedRepulseExponential, specs.radiusRepulse, itemList[shipIndex].curLocX, itemList[shipIndex].curLocY, itemList[shipIndex].velocityX, itemList[shipIndex].velocityY, true);
					}
	            }
				hitItem.processItem(renderEngine.elapsedTime);
				if (ii == shipIndex)
				{
					avgX = renderEngine.cameraLocX;
					avgY = renderEngine.cameraLocY;
                    renderEngine.cameraLocX = specs.wrapLocation(renderEngine.cameraLocX, hitItem.curLocX);
                    renderEngine.cameraLocY = specs.wrapLocation(renderEngine.cameraLocY, hitItem.curLocY);
                    // The universe offset is updated from the camera's position before and after
                    // wrapping, so backdrop objects stay put when the camera jumps by one field
                    // width.
                    universeX = specs.adjustUniverseOffset(universeX, avgX, renderEngine.cameraLocX);
                    universeY = specs.adjustUniverseOffset(universeY, avgY, renderEngine.cameraLocY);
	            }
                else if (hitItem.type == item.itemType.asteroid)
                {
                    ++numAsteroids;
                }
                else if (hitItem.type == item.itemType.powerUp)
                {
                    ++numPowerUps;
                }
                else if (hitItem.type == item.itemType.ufo)
                {
                    ++numUFOs;
                    diffX = specs.wrapLocation(hitItem.curLocX - renderEngine.cameraLocX);
                    diffY = specs.wrapLocation(hitItem.curLocY - renderEngine.cameraLocY);
                    distance = (float)Math.Sqrt(diffX * diffX + diffY * diffY);
                    if (distance < specs.rangeSoundUfoEngine)
                    {
                        distance = 1.0f - distance / specs.rangeSoundUfoEngine;
                        if (distance > volume)
                            volume = distance;
                    }
                }
				if (getReadyTime != 0.0f)
				{
					otherIndex = -1;
				}
				else
				{
					otherIndex = hitItem.findCollision(itemList, itemMaxNum);
				}
                if (otherIndex >= 0)
                {
	                // Power-ups are only collected by the ship during play. A collected power-up
	                // is removed and skips the bump handling.
	                if ((otherIndex == shipIndex || ii == shipIndex) && gameState == gameStates.playing && (itemList[otherIndex].type == item.itemType.powerUp || itemList[ii].type == item.itemType.powerUp))
	                {	// which item is the power up?
	                    if (otherIndex == shipIndex)
	                        otherIndex = ii;
	                    itemList[otherIndex].type = item.itemType.none;
	                    switch (itemList[otherIndex].subType)
	                    {
	                        case item.itemSubType.shockwave:
					            effectList[getEffectIndex()].initiateEffect(effect.effectType.shockwave, 2.5f, specs.sizeShockwave, 0.0f, specs.radiusShockwave, itemList[otherIndex].curLocX, itemList[otherIndex].curLocY, 0.0f);
	                            playSound(appAudio.soundEffect.powerUpShockwave, 1.0f, renderEngine.currentTime);
	                            break;
	                        case item.itemSubType.rapidFire:
	                            gameStatus.rapidFireRemaining += 80;
	                            playSound(appAudio.soundEffect.powerUpRapidFire, 1.0f, renderEngine.currentTime);
	                            break;
	                        case item.itemSubType.repulse:
	                            shipRepulseRemaining += 25.0f;
	                            playSound(appAudio.soundEffect.powerUpRepulse, 1.0f, renderEngine.currentTime);
	                            break;
	                        case item.itemSubType.fireball:
	                            gameStatus.fireballRemaining += 50;
	                            playSound(appAudio.soundEffect.powerUpFireball, 1.0f, renderEngine.currentTime);
	                            break;
	                        case item.itemSubType.shield:
	                            gameStatus.prevTimeShield = renderEngine.currentTime;
	                            gameStatus.prevShield = shipShield;
	                            shipShield += 0.3333f;
	                            if (shipShield > 1f) shipShield = 1f;
	                            gameStatus.shipShield = shipShield;
                                itemList[shipIndex].collisionRadius = itemList[shipIndex].modelRadius * specs.scaleShipShield;
	                            playSound(appAudio.soundEffect.powerUpShield, 1.0f, renderEngine.currentTime);
	                            break;
	                        case item.itemSubType.health:
	                            gameStatus.prevTimeHealth = renderEngine.currentTime;
	                            gameStatus.prevHealth = shipHealth;
	                            shipHealth += 0.3333f;
	                            if (shipHealth > 1f) shipHealth = 1f;
	                            gameStatus.shipHealth = shipHealth;
	                            playSound(appAudio.soundEffect.powerUpHealth, 1.0f, renderEngine.currentTime);
	                            break;
	                    }
	                    continue;
	                }

					avgX = specs.wrapLocation(itemList[otherIndex].curLocX - hitItem.curLocX) * 0.5f + hitItem.curLocX;
					avgY = specs.wrapLocation(itemList[otherIndex].curLocY - hitItem.curLocY) * 0.5f + hitItem.curLocY;
					avgX = specs.wrapLocation(avgX - renderEngine.cameraLocX);
					avgY = specs.wrapLocation(avgY - renderEngine.cameraLocY);

					if (avgX < specs.rangeSoundBump && avgY < specs.rangeSoundBump)
					{   // sufficiently close to camera to matter?
						distance = (float)Math.Sqrt(avgX * avgX + avgY * avgY);
						if (distance < specs.rangeSoundBump)
						{
							distance = 1.0f - distance / specs.rangeSoundBump;
							distance = distance * 0.95f + 0.05f;
							if ((otherIndex == shipIndex || ii == shipIndex) && shipShield > 0.0f)
							{
								playSound(appAudio.soundEffect.shieldBump, distance, renderEngine.currentTime);
							}
							else if (hitItem.type == item.itemType.asteroid && itemList[otherIndex].type == item.itemType.asteroid)
							{
								playSound(appAudio.soundEffect.asteroidBump, distance, renderEngine.currentTime);
							}
							else
							{
								playSound(appAudio.soundEffect.genericBump, distance, renderEngine.currentTime);
							}
						}
					}
					hitItem.reflectCollision(itemList[otherIndex], renderEngine.elapsedTime);

                    if (otherIndex == shipIndex || ii == shipIndex)
	                {
				        avgX = hitItem.velocityX - itemList[otherIndex].velocityX;
				        avgY = hitItem.velocityY - itemList[otherIndex].velocityY;
				        distance = (float)Math.Sqrt(avgX * avgX + avgY * avgY);
					    // Damage is proportional to the relative speed divided by 240. For
					    // example, a speed of 24 takes off 0.1.
					    inflictShipDamage(distance * shipDamageRatio);
						if (shipShield > 0.0f)
						{
							if (ii == shipIndex)
							{
				                diffX = specs.wrapLocation(itemList[otherIndex].curLocX - hitItem.curLocX);
				                diffY = specs.wrapLocation(itemList[otherIndex].curLocY - hitItem.curLocY);
							}
							else
							{
				                diffX = specs.wrapLocation(hitItem.curLocX - itemList[otherIndex].curLocX);
				                diffY = specs.wrapLocation(hitItem.curLocY - itemList[otherIndex].curLocY);
							}
							distance = (float)Math.Sqrt(diffX * diffX + diffY * diffY);
							// The spark is placed 6.3 units from the ship towards the other item,
							// stored relative to the ship.
							distance = 6.2999997f / distance;
							effectList[getEffectIndex()].initiateEffect(effect.effectType.lightSpark, 0.8333f, 1.0f, 0.0f, 2.0f, diffX * distance, diffY * distance, 0.0f);
						}
	                }
	            }
				
				// spinDurationX is used as the UFO's firing timer here. The first shot comes after
				// a random delay of up to 1 s, then one per second.
				if (hitItem.type == item.itemType.ufo && getReadyTime == 0.0f)
				{
					if ((hitItem.spinDurationX -= renderEngine.elapsedTime) <= 0.0f)
	                {
		                initiateLaserFromUFO(ii);
				        hitItem.spinDurationX = 1.0f;
	                }
				}
            }

	        bool isChainExplosion, isShockwave;
	        for (ii = 0; ii < effectMaxNum; ++ii)
	        {
		        effectList[ii].processEffect(renderEngine.elapsedTime);
		        if (effectList[ii].type == effect.effectType.repulse)
		        {	// move the repulse field with the ship
					effectList[ii].locationX = itemList[shipIndex].curLocX;
					effectList[ii].locationY = itemList[shipIndex].curLocY;
						continue;
		        }
		        else if (effectList[ii].type != effect.effectType.chainExplosion && effectList[ii].type != effect.effectType.shockwave)
		        {
			        continue;
		        }

                index = effectList[ii].uniqueID;
		        tempRadius = effectList[ii].radiusCurrent;
		        tempX = effectList[ii].locationX;
		        tempY = effectList[ii].locationY;
		        isChainExplosion = (effectList[ii].type == effect.effectType.chainExplosion);
		        isShockwave = (effectList[ii].type == effect.effectType.shockwave);
		
		        for (jj = 0; jj < itemMaxNum; ++jj)
		        {
				hitItem = itemList[jj];
			        if (hitItem.type == item.itemType.none || jj == shipIndex) continue;
			        distance = tempRadius + hitItem.collisionRadius * 0.6f;
			        diffX = specs.wrapLocation(hitItem.curLocX - tempX);
			        if (diffX >= distance || diffX <= -distance) continue;
                    diffY = specs.wrapLocation(hitItem.curLocY - tempY);
                    if (diffY >= distance || diffY <= -distance) continue;
			        objRadius = (float)Math.Sqrt(diffX * diffX + diffY * diffY);
			        if (objRadius >= distance) continue;
			
			        playerHit = false;
			        if (isChainExplosion)
			        {
				        // A chain explosion only blasts an item once its accumulated chainDuration
				        // reaches 0.4167 s. Items from the same effect (matching effectID) need
				        // 0.5833 s. Any other effect blasts them at once.
				        if ((hitItem.chainDuration += renderEngine.elapsedTime * hitItem.chainFactor) >= 0.416667f)
				        {	// can only be chained once
					        playerHit = true;
				        }
				        hitItem.chainFactor *= 0.5f;
			        }
			        else if (hitItem.effectID == index)
			        {
				        if ((hitItem.chainDuration += renderEngine.elapsedTime * hitItem.chainFactor) >= 0.583333f)
				        {
					        playerHit = true;
				        }
				        hitItem.chainFactor *= 0.5f;
			        }
			        else
			        {
				        playerHit = true;
			        }

			        if (playerHit)
			        {
				        diffX = specs.wrapLocation(hitItem.curLocX - renderEngine.cameraLocX);
				        diffY = specs.wrapLocation(hitItem.curLocY - renderEngine.cameraLocY);
				        if (diffX < specs.rangeSoundExplosion && diffY < specs.rangeSoundExplosion)
				        {
					        distance = (float)Math.Sqrt(diffX * diffX + diffY * diffY);
					        if (distance < specs.rangeSoundExplosion)
					        {
						        distance = 1.0f - distance / specs.rangeSoundExplosion;
						        distance = distance * 0.95f + 0.05f;
								if (hitItem.type == item.itemType.ufo)
									playSound(appAudio.soundEffect.ufoDie, distance, renderEngine.currentTime);
								else if (hitItem.type == item.itemType.powerUp)
									playSound(appAudio.soundEffect.powerUpDie, distance, renderEngine.currentTime);
								else
									playSound(appAudio.soundEffect.genericDie, distance, renderEngine.currentTime);
						    }
						}
						blastItem(jj, hitItem.curLocX, hitItem.curLocY, index, isChainExplosion, true);
			        }
			        else if (isShockwave)
			        {
				        hitItem.repulseItem(specs.speedRepulseLinear, distance, tempX, tempY, 0.0f, 0.0f, false);
			        }
		        }
	        }

	        for (ii = 0; ii < itemMaxNum; ++ii)
	        {
		        hitItem = itemList[ii];
		        // Chain time only decays on frames where no effect touched the item, that is, when
		        // the factor is still 1.
		        if (hitItem.chainDuration > 0.0f && hitItem.chainFactor == 1.0f)
		        {
 			        if ((hitItem.chainDuration -= renderEngine.elapsedTime) < 0.0f)
 			        {
				        hitItem.chainDuration = 0.0f;
 			        }
		        }
	        }
			
			// The thrust target decays to about 4.6% per second. The shown thrust then chases it
			// at a rate of 4.2 per second.
			shipThrustChaseValue *= (float)Math.Pow(0.046069798986952, renderEngine.elapsedTime);
            shipThrustValue = shipThrustValue + (shipThrustChaseValue - shipThrustValue) * 4.2f * renderEngine.elapsedTime;
            
			if (getReadyTime != 0.0f)
	        {
				if (!gameTitleScreen.introIsActive)
				{
				    appAudio.setVolume(appAudio.soundEffect.thrustLoop, 0.0f);
				}
				appAudio.setVolume(appAudio.soundEffect.ufoLoop, 0.0f);
			}
	        else
	        {
				if (!gameTitleScreen.introIsActive)
				{
				    appAudio.setVolume(appAudio.soundEffect.thrustLoop, shipThrustValue);
				}
				appAudio.setVolume(appAudio.soundEffect.ufoLoop, volume * volume);
	        }

			if (getReadyTime > 0.0f)
			{
	            getReadyTime = getReadyTime - renderEngine.elapsedTime;
	            if (getReadyTime < 0.0f)
	            {
		            getReadyTime = 0.0f;
		        }
		        // The shield fills from 0 to 1 over the get-ready period.
		        shipShield = 1.0f - getReadyTime / asteroids.getReadyDuration;
		        gameStatus.shipShield = shipShield;
			}


	        if (gameState == gameStates.titleScreen || gameState == gameStates.stageSelect)
	        {
				if (!gameTitleScreen.introIsActive)
				{
			        // On the menus the field is topped up to 32 asteroids, 3 UFOs and 3 power-ups,
			        // one of each per frame.
			        if (numAsteroids < 32)
			        {
				        spawnAsteroid(null, true, true);
			        }
			        if (numUFOs < 3)
			        {
				        spawnUFO();
			        }
			        if (numPowerUps < 3)
			        {
				        spawnPowerUp();
			        }
		        }
	        }
	        else if (gameState != gameStates.gameOver)
	        {
		        if (getReadyTime == 0.0f)
		        {
			        ufoTimeRemaining -= renderEngine.elapsedTime;
			        if (ufoTimeRemaining <= 0.0f)
			        {
				        spawnUFO();
				        // The gap between UFOs shrinks by 20% each time, from 30 s down to a
				        // minimum of 9 s. The gap between power-ups grows by 12.5%, from 8 s up to
				        // a maximum of 20 s.
				        ufoTimeStart *= 0.8f;
				        if (ufoTimeStart < 9.0f)
					        ufoTimeStart = 9.0f;
				        ufoTimeRemaining = ufoTimeStart;
			        }
		        }
		        if (getReadyTime == 0.0f)
		        {
			        powerUpTimeRemaining -= renderEngine.elapsedTime;
			        if (powerUpTimeRemaining <= 0.0f)
			        {
				        spawnPowerUp();
				        powerUpTimeStart *= 1.125f;
				        if (powerUpTimeStart > 20.0f)
					        powerUpTimeStart = 20.0f;
				        powerUpTimeRemaining = powerUpTimeStart;
			        }
		        }
	        }

            if (gameState == gameStates.getReady)
            {
                if (getReadyTime < 1.58333f)
                {
                    // The "Get Ready" text fades to about 8.6% per second once less than 1.58 s
                    // remain. Play starts when the rendered alpha, which render3DTextMessage
                    // copies from getReadyFade, drops below 0.001.
                    getReadyFade *= (float)Math.Pow(0.086352314485105, renderEngine.elapsedTime);
                    if (textGetReady.model.materialArray[0].materialAlpha < 0.001f)
                    {
                        getReadyFade = 1.0f;
                        gameState = gameStates.playing;
                    }
                }
            }

	        item theItem = itemList[shipIndex];
	        if (cockpitView)
	        {
				renderEngine.cameraLocX = theItem.curLocX;
				renderEngine.cameraLocY = theItem.curLocY;
	        }
	        else
	        {
		        // The camera closes 3.6 times the remaining gap per second. In cockpit view it
		        // locks onto the ship instead.
		        renderEngine.cameraLocX = renderEngine.cameraLocX + (theItem.curLocX - renderEngine.cameraLocX) * 3.6f * renderEngine.elapsedTime;
		        renderEngine.cameraLocY = renderEngine.cameraLocY + (theItem.curLocY - renderEngine.cameraLocY) * 3.6f * renderEngine.elapsedTime;
	        }
		}
		
        public void processTouchPress(double theTime, float screenX, float screenY, int numClicks, bool rightClick, bool modifier, bool doingTracking)
        {
			if (helpIsActive)
			{
				helpOwner = this;
				helpInstance.processTouchPress(theTime, screenX, screenY, numClicks, rightClick, modifier, doingTracking);
				return;
			}
			
			bool testing = false;
			item firstItem;
			float wrapX, wrapY;
			float targetX, targetY, currentX, currentY, currentDist;

			// A negative time marks a synthetic press. It skips the on-screen controls and the
			// help mouse toggle but still steers the ship.
			if (theTime < 0.0)
			{
				theTime = -theTime;
				testing = true;
			}
			renderEngine.currentTime = theTime;

            // Presses outside the game rectangle are ignored. Drags that started inside still
            // count after they leave it.
            if (!doingTracking)
            {   // border must be respected unless tracking
                if (screenX < gameBounds[0] || screenX > gameBounds[0] + gameBounds[2] ||
                    screenY < gameBounds[1] || screenY > gameBounds[1] + gameBounds[3])
                {
                    return;
                }
            }
			
	        // handle sample tracking
	        if ((doingTracking && asteroids.sampleTracking) || (rightClick && asteroids.sampleModel != null && itemList[shipIndex].status != item.itemStatus.trackingMove && itemList[shipIndex].status != item.itemStatus.trackingFire))
	        {
		        // A double right-click resets the sample's rotation. A single right-click starts
		        // rotating it, half a degree per pixel dragged.
		        if (!asteroids.sampleTracking)
				{
					if (numClicks > 1)
					{
						asteroids.sampleAngleX = asteroids.sampleAngleY = asteroids.sampleAngleZ = 0.0;
					}
					else
					{
						asteroids.sampleTrackX = screenX;
						asteroids.sampleTrackY = screenY;
						asteroids.sampleTracking = true;
					}
				}
				else
				{
					asteroids.sampleAngleZ = asteroids.sampleAngleZ + (screenX - asteroids.sampleTrackX) * 0.5;
					asteroids.sampleAngleX = asteroids.sampleAngleX + (screenY - asteroids.sampleTrackY) * -0.5;
					// The angles are kept within [-180, 180].
					while (asteroids.sampleAngleX > 180.0f)
					{
						asteroids.sampleAngleX -= 360.0f;
					}
					while (asteroids.sampleAngleX < -180.0f)
					{
						asteroids.sampleAngleX += 360.0f;
					}
					while (asteroids.sampleAngleY > 180.0f)
					{
						asteroids.sampleAngleY -= 360.0f;
					}
					while (asteroids.sampleAngleY < -180.0f)
					{
						asteroids.sampleAngleY += 360.0f;
					}
					while (asteroids.sampleAngleZ > 180.0f)
					{
						asteroids.sampleAngleZ -= 360.0f;
					}
					while (asteroids.sampleAngleZ < -180.0f)
					{
						asteroids.sampleAngleZ += 360.0f;
					}
					asteroids.sampleTrackX = screenX;
					asteroids.sampleTrackY = screenY;
				}
				return;
	        }

            renderEngine.activeCamera = camUI2D;
            camera theCamera = renderEngine.activeCamera;
			
	        // On-screen controls and options are only checked on a real, non-tracking left press.
	        // A hit consumes the press.
	        if (!doingTracking && !rightClick && !testing)
	        {
		        theCamera.unprojectPoint(screenX, screenY, 0.0f, reusableArray);
                for (int ii = 0; ii < numControls; ++ii)
                {
			        if (controlList[ii].process(renderEngine, control.action.touchPress, reusableArray[0], reusableArray[1]))
			        {
				        playSound(appAudio.soundEffect.click, 1.0f, theTime);
				        return;
			        }
		        }
		        // can't use current settings because nothing's drawn yet
				theCamera.envNearTop = nearPlaneT;
		        theCamera.envNearLeft = nearPlaneL;
		        theCamera.envNearBottom = nearPlaneB;
		        theCamera.envNearRight = nearPlaneR;
		        if (gameOptions.processTouchPress(renderEngine, this, reusableArray[0], reusableArray[1]))
		        {
					return;
                }
			}

            if (this == helpInstance && !testing && !doingTracking)
            {
				help.toggleShowMouse();
				return;
            }

            if (getReadyTime > 0.0f)
            {
                return;
            }
			
            if (gameState == gameStates.titleScreen || gameState == gameStates.stageSelect)
            {
                return;
            }
			
	        if (gameIsPaused)
	        {
				if (doingTracking)
					return;
	        }

            theCamera = renderEngine.activeCamera = camGame3D;
			firstItem = itemList[shipIndex];
			
            if (cockpitView)
            {
                if (!theCamera.unprojectDirection2D(screenX, screenY, reusableArray))
		        {
			        return;
                }
		        reusableArray[0] = reusableArray[0] + renderEngine.cameraLocX;
		        reusableArray[1] = reusableArray[1] + renderEngine.cameraLocY;
            }
            else if (!theCamera.unprojectPoint(screenX, screenY, 0.0f, reusableArray))
	        {
				return;
	        }
	        targetX = reusableArray[0];
	        targetY = reusableArray[1];

			wrapX = specs.wrapLocation(targetX, firstItem.curLocX);
			wrapY = specs.wrapLocation(targetY, firstItem.curLocY);
	        
			shipAccelerationX = shipAccelerationY = 0.0f;
	        // A double-click fires and switches to fire-tracking, so holding keeps firing at the
	        // pointer.
	        if (numClicks > 1 && !rightClick && gameState != gameStates.gameOver)
	        {
                itemList[shipIndex].status = item.itemStatus.trackingFire;
                if (!gameIsPaused)
                {
                    initiateLaserFromShip(wrapX, wrapY);
                }
                return;
	        }
	        else if (rightClick && !doingTracking && gameState != gameStates.gameOver)
	        {
		        // While tracking, a right-click switches between moving and firing. Switching to
		        // moving also cancels the thrust.
		        if (firstItem.status == item.itemStatus.trackingMove || firstItem.status == item.itemStatus.trackingFire)
		        {
			        if (firstItem.status == item.itemStatus.trackingMove)
			        {
				        firstItem.status = item.itemStatus.trackingFire;
		                if (!gameIsPaused)
		                {
		                    initiateLaserFromShip(wrapX, wrapY);
		                }
                    }
			        else
			        {	// "move right away"
				        firstItem.status = item.itemStatus.trackingMove;
				        shipThrustChaseValue = 0.0f;
			        }
			        return;
		        }
	        }
	        
	        if (rightClick)
	        {
				return;
	        }
	        else if (doingTracking && itemList[shipIndex].status == item.itemStatus.trackingFire)
	        {
				firstItem.targetX = wrapX - firstItem.curLocX;
				firstItem.targetY = wrapY - firstItem.curLocY;
		        // Dragging in fire mode after game over releases the touch instead of firing.
		        if (gameState == gameStates.gameOver)
		        {   // game over!
			        processTouchRelease(theTime, false);
		        }
		        else if (laserCooldown <= 0.0f)
		        {
			        initiateLaserFromShip(wrapX, wrapY);
		        }
		        return;
	        }
	        else if (!doingTracking && gameState != gameStates.gameOver)
	        {
		    	// A press on a visible on-screen item, tested against its projected circle, fires
		    	// at that point rather than moving there.
		    	for (int jj = 0; jj < itemMaxNum; ++jj)
		        {
			        if (itemList[jj].type != item.itemType.none && jj != shipIndex && itemList[jj].twoD_Visible &&
				        screenX > itemList[jj].twoD_X - itemList[jj].twoD_Radius &&
				        screenX < itemList[jj].twoD_X + itemList[jj].twoD_Radius &&
				        screenY > itemList[jj].twoD_Y - itemList[jj].twoD_Radius &&
                        screenY < itemList[jj].twoD_Y + itemList[jj].twoD_Radius)
	                {
						currentX = screenX - itemList[jj].twoD_X;
						currentY = screenY - itemList[jj].twoD_Y;
						if (Math.Sqrt(currentX * currentX + currentY * currentY) < itemList[jj].twoD_Radius)
						{
				            if (!gameIsPaused)
                            {
                                initiateLaserFromShip(wrapX, wrapY);
                            }
		                    itemList[shipIndex].status = item.itemStatus.trackingFire;
	                        return;
						}
	                }
	            }
	        }

	        if (doingTracking && firstItem.status != item.itemStatus.trackingMove)
            {   // user clicked and dragged from non-active area
                return;
	        }
	
            firstItem.status = item.itemStatus.trackingMove;
            firstItem.targetX = wrapX - firstItem.curLocX;
            firstItem.targetY = wrapY - firstItem.curLocY;
            
            if (cockpitView)
            {
	            // In cockpit view, thrust depends on how far the touch is from the top centre of
	            // the view, divided by the shorter side and capped at 1. It is then scaled to an
	            // acceleration of up to 80 along the target direction.
	            currentX = screenX - (gameBounds[0] + gameBounds[2] * 0.5f);
	            currentY = screenY - gameBounds[1];
	            currentDist = (float)Math.Sqrt(currentX * currentX + currentY * currentY);
				if (gameBounds[2] >= gameBounds[3])
		            currentDist = currentDist / gameBounds[3];
				else
		            currentDist = currentDist / gameBounds[2];
	            if (currentDist > 1.0f)
	            {
		            currentDist = 1.0f;
	            }
	            shipThrustChaseValue = currentDist;
	            currentDist = currentDist * specs.speedCockpitMax;
	            shipAccelerationX = firstItem.targetX * currentDist;
	            shipAccelerationY = firstItem.targetY * currentDist;
            }
            else
            {
	            // Acceleration is 3.6 times the offset to the touch point, capped at 72, so
	            // touches 20 or more units away give full thrust. The thrust value is that
	            // fraction of 72.
	            shipAccelerationX = firstItem.targetX * specs.scaleShipAcceleration;
	            shipAccelerationY = firstItem.targetY * specs.scaleShipAcceleration;
	            currentDist = (float)Math.Sqrt(shipAccelerationX * shipAccelerationX + shipAccelerationY * shipAccelerationY);
	            if (currentDist > specs.speedShipAccelMax)
	            {
		            shipAccelerationX = shipAccelerationX * specs.speedShipAccelMax / currentDist;
		            shipAccelerationY = shipAccelerationY * specs.speedShipAccelMax / currentDist;
		            currentDist = specs.speedShipAccelMax;
	            }
                shipThrustChaseValue = currentDist / specs.speedShipAccelMax;
            }
        }

        public void processTouchPress(double theTime, float screenX, float screenY, int numClicks, bool rightClick, bool modifier)
        {
			processTouchPress(theTime, screenX, screenY, numClicks, rightClick, modifier, false);
		}
		
		public void processTouchRelease(double theTime, bool rightClick)
        {
			if (helpIsActive)
			{
				helpOwner = this;
				helpInstance.processTouchRelease(theTime, rightClick);
				return;
			}
			
			bool testing = false;
			
			if (theTime < 0.0)
			{
				theTime = -theTime;
				testing = true;
			}
			renderEngine.currentTime = theTime;

	        asteroids.sampleTracking = false;

	        if (!rightClick && !testing)
	        {
                for (int ii = 0; ii < numControls; ii++)
                {
			        if (controlList[ii].process(renderEngine, control.action.touchRelease, 0.0f, 0.0f))
			        {	// the user has pressed the button!
				        processCommand(controlList[ii].command, theTime);
			        }
		        }
		        gameOptions.processTouchRelease(renderEngine);
			}

            // On the help screen the game-state reset below is skipped, so the scripted demo keeps
            // control of the ship.
            if (this == helpInstance && !testing)
            {   // when tracking, clicking anywhere the mouse is first pressed causes both touch press and touch release events
                return;
            }
            // else running game...

            if (rightClick)
            {
                return;
            }

            itemList[shipIndex].status = item.itemStatus.none;
            shipAccelerationX = shipAccelerationY = 0.0f;
        }

        public void processWheelClick(double theTime, float screenX, float screenY, int numClicks, bool modifier)
        {
			asteroids.sampleInUniverse = !asteroids.sampleInUniverse;
			return;
		}
		
		public void processMouseWheel(float wheelDeltaY, float screenX, float screenY, bool modifier)
        {
            if (wheelDeltaY < 0.0f)
            {
                // Each wheel notch scales the sample by a factor of 1.1. Scrolling one way
                // enlarges it and the other way shrinks it.
                asteroids.sampleScale *= (float)Math.Pow(1.100000023841858, -wheelDeltaY);
            }
            else if (wheelDeltaY > 0.0f)
            {
                asteroids.sampleScale /= (float)Math.Pow(1.100000023841858, wheelDeltaY);
			}
		}
		
        public bool processKeyPress(double theTime, int keyCode, char theKey, bool modifier)
        {
			if (helpIsActive)
			{
				helpOwner = this;
				return helpInstance.processKeyPress(theTime, keyCode, theKey, modifier);
			}

            if (theKey == ' ')
            {
				options.optionsHelpOn = !options.optionsHelpOn;
                return true;
            }
            if (theKey == '~' || theKey == '`')
            {
                cockpitView = !cockpitView;
                return true;
            }
            if (theKey == '-' || theKey == '+' || theKey == '=')
            {
                if (theKey == '-')
                {
                    // The shield shape cycles through 0 to 3 in either direction, matching the
                    // four shield models and featureNames[9..12].
                    if (--shieldIndex < 0)
                        shieldIndex = shieldNumModels - 1;
                }
                else if (++shieldIndex >= shieldNumModels)
                {
                    shieldIndex = 0;
			    }
			    // print it
			    if (shieldIndex == 0) setFeedbackMessage(featureNames[9].Replace(": ", ":\r\n"));
			    else if (shieldIndex == 1) setFeedbackMessage(featureNames[10].Replace(": ", ":\r\n"));
			    else if (shieldIndex == 2) setFeedbackMessage(featureNames[11].Replace(": ", ":\r\n"));
			    else if (shieldIndex == 3) setFeedbackMessage(featureNames[12].Replace(": ", ":\r\n"));
                return true;
            }
            switch (keyCode)
            {
				case 3:
				case 13:	// enter
					if (gameState == gameStates.titleScreen)
					{	// move onto stage select
						processCommand(specs.commands.stageSelect, theTime);
					}
					else if (gameState == gameStates.stageSelect || gameState == gameStates.gameOver)
					{	// restart the stage
						processCommand(specs.commands.stageRestart, theTime);
					}
					else
					{
						return false;
					}
					break;
				case 27:	// escape key
		            processCommand(gameOptions.optionsAreOn ? specs.commands.toggleOptions : specs.commands.titleScreen, theTime);
					break;
				case 9:
					processCommand(specs.commands.toggleOptions, theTime);
					break;
				case 8:
				case 127:	// backspace key
	                // Blasts every item except the ship with effectID −1. Asteroids are then
	                // removed without splitting and nothing is scored.
	                for (int jj = 0; jj < itemMaxNum; ++jj)
	                {   // profiling game
		                if (jj != shipIndex && itemList[jj].type != item.itemType.none)
		                {
							blastItem(jj, itemList[jj].curLocX, itemList[jj].curLocY, -1, false, false);
						}
	                }
					break;

				case 28:	// left arrow
				    // The arrow keys cycle the setups and backgrounds with wrap-around, relying on
				    // the enum values being consecutive from 0.
				    setSetup((gameSetup == setups.normal) ? setups.refract : (gameSetup - 1));
					break;
				case 29:	// right arrow
				    setSetup((gameSetup + 1 >= setups.numSetups) ? setups.normal : (gameSetup + 1));
					break;
				case 30:	// up arrow
			        setBackground((gameBackground == backgrounds.space) ? backgrounds.desert : (gameBackground - 1));
					break;
				case 31:	// down arrow
		            setBackground((gameBackground + 1 >= backgrounds.numBackgrounds) ? backgrounds.space : (gameBackground + 1));
					break;
				
				default:
					return false;
			}
			return true;
		}

        public void processKeyRelease(double theTime, int keyCode, char theKey, bool modifier)
        {
        }

		public void processCommand(specs.commands command, double theTime)
        {
			bool playsounds = false;
			
			switch (command)
			{
				case specs.commands.togglePause:
					gameIsPaused = !gameIsPaused;
					renderEngine.paused = gameIsPaused;
					playsounds = true;
					break;
				case specs.commands.toggleHelp:
					if (this != helpInstance)
					{
						helpOwner = this;
						helpIsActive = !helpIsActive;
						if (helpIsActive)
						{
							help.helpState = 0;
							helpInstance.setBounds(gameBounds);
							helpInstance.initStage(false);
						}
					}
					else
					{
						if (helpOwner != null)
						{
							helpOwner.helpIsActive = false;
                            if (!helpHasBeenSeen)
                            {
                                helpHasBeenSeen = true;
                                asteroids.appPrefs.writeBoolean("help-shown", helpHasBeenSeen);
                                asteroids.appPrefs.flush();
								// The first time help is closed, the flag is saved and the stage
								// is restarted in the instance that opened help.
								helpOwner.processCommand(specs.commands.stageRestart, theTime);
                            }
						}
					}
			        playsounds = true;
					break;
				case specs.commands.helpNext:
					help.helpState++;
					helpInstance.initStage(false);
					break;
				case specs.commands.helpPrevious:
					help.helpState--;
					helpInstance.initStage(false);
					break;
				case specs.commands.toggleInfo:
				case specs.commands.toggleOptions:
					gameOptions.optionsAreOn = !gameOptions.optionsAreOn;
					break;
				case specs.commands.toggleMute:
					appAudio.audioMuted = !appAudio.audioMuted;
					playsounds = true;
					break;
				case specs.commands.stageRestart:
					if (this == helpInstance)
					{
						initStage(false);
					}
					else if (!helpHasBeenSeen)
                    {
                        processCommand(specs.commands.toggleHelp, theTime);
                    }
					else
					{
						initStage(false);
						playsounds = true;
						appAudio.stopSound(appAudio.soundEffect.titleScreen);
						appAudio.stopSound(appAudio.soundEffect.stageSelect);
						playSound(appAudio.soundEffect.getReady, 1.0f, theTime);
					}
					break;
				case specs.commands.titleScreen:
					gameState = gameStates.titleScreen;
					initStage(true);
					playsounds = true;
					appAudio.stopSound(appAudio.soundEffect.stageSelect);
					appAudio.stopSound(appAudio.soundEffect.getReady);
					appAudio.stopSound(appAudio.soundEffect.titleScreen);
					break;
				case specs.commands.stageSelect:
					if (gameState == gameStates.titleScreen)
					{	// destroy the intro
						gameState = gameStates.stageSelect;
						gameTitleScreen.abortIntro();
					}
					else
					{
						gameState = gameStates.stageSelect;
	                    initStage(true);
						playsounds = true;
					}
					appAudio.stopSound(appAudio.soundEffect.titleScreen);
					appAudio.stopSound(appAudio.soundEffect.getReady);
	                playSound(appAudio.soundEffect.stageSelect, 1.0f, theTime);
					break;
			}
			
			setControls();
			if (this == helpInstance && helpOwner != null)
			{
				helpOwner.setControls();
			}
			
			if (playsounds)
			{
                if (appAudio.audioMuted)
                {
	                appAudio.stopSound(appAudio.soundEffect.titleScreen);
	                appAudio.stopSound(appAudio.soundEffect.stageSelect);
	                appAudio.stopSound(appAudio.soundEffect.getReady);
	            }
	            // The looping sounds only run during live, unpaused play. The exception is the
	            // title intro, which keeps the thrust loop.
	            if (appAudio.audioMuted || (gameIsPaused && !helpIsActive) || (gameState == gameStates.titleScreen ||  gameState == gameStates.stageSelect))
	            {
					if (!gameTitleScreen.introIsActive)
					{
	                    appAudio.stopSound(appAudio.soundEffect.thrustLoop);
                    }
					else
					{
	                    playSound(appAudio.soundEffect.thrustLoop, 0.0f, theTime);
	                }
	                appAudio.stopSound(appAudio.soundEffect.ufoLoop);
	            }
	            else
	            {
	                playSound(appAudio.soundEffect.thrustLoop, 0.0f, theTime);
	                playSound(appAudio.soundEffect.ufoLoop, 0.0f, theTime);
	            }
			}
        }

        /// <summary>
        /// Values below sampleNumIntensities choose a colour intensity. Higher values choose an
        /// effect at which − 9, since entry 8 is a blank separator. For example, 13 ("Mirror:
        /// 100%") gives sampleMatIndex 4, which is the fourth branch below.
        /// </summary>
        public static void setSampleMaterials(int which)
        {
			int ii;

			// If the sample is missing or still loading, only the chosen indexes are stored. They
			// are applied after it has been prepared.
			if (sampleModel == null || sampleModel.getState() != mdlModel.modelState.readyToRender)
			{
				setFeedbackMessage("Sample material:\r\n" + sampleMaterialNames[which]);
			    if (which < sampleNumIntensities)
			    {
				    sampleIntensityIndex = which;
			    }
			    else
			    {
				    sampleMatIndex = which - sampleNumIntensities - 1;
			    }
				return;
			}

			// add extra material for new groups
			if (sampleModel.numMaterials == 0)
			{
				ii = sampleModel.addNewMaterial();
			    sampleModel.materialArray[ii].materialSpecular[0] = sampleModel.materialArray[ii].materialSpecular[1] = sampleModel.materialArray[ii].materialSpecular[2] = 0.01f;
			    sampleModel.materialArray[ii].materialShininess = 80.0f;
			    for (int jj = 0; jj < sampleModel.numGroups; jj++)
			    {
				    sampleModel.groupArray[jj].materialIndex = ii;
				}
			}

			// handle original source materials
			if (sampleMaterials == null)
            {
				// With intensity index 0 and no copy yet, nothing is changed.
				if (which == 0) return;
				sampleMaterials = new mdlMaterial[sampleModel.numMaterials];
				for (ii = 0; ii < sampleModel.numMaterials; ii++)
				{
					sampleMaterials[ii] = new mdlMaterial();
					sampleMaterials[ii].copyMaterial(sampleModel.materialArray[ii]);
				}
			}

	        // set current materials
	        for (ii = 0; ii < sampleModel.numMaterials; ii++)
	        {
				mdlMaterial material = sampleModel.materialArray[ii];
				mdlMaterial.cullType cullType = material.culling;
				bool depth = material.suppressDepth;
				bool alpha = material.checkTextureForAlpha;
		        // Culling, depth and alpha settings are kept from the current material.
		        // postProcessSample adjusts these after load, and the copy would otherwise lose
		        // them.
		        material.copyMaterial(sampleMaterials[ii]);
				material.culling = cullType;
				material.suppressDepth = depth;
				material.checkTextureForAlpha = alpha;
	        }
	        
	        if (which < sampleNumIntensities)
	        {
		        if (sampleIntensityIndex != which)
		        {
			        setFeedbackMessage("Sample material:\r\n" + sampleMaterialNames[which]);
		        }
		        sampleIntensityIndex = which;
	        }
	        else
	        {
		        if (sampleMatIndex != which - sampleNumIntensities - 1)
		        {
			        setFeedbackMessage("Sample material:\r\n" + sampleMaterialNames[which]);
		        }
		        sampleMatIndex = which - sampleNumIntensities - 1;
	        }
	        
	        int ll;
	        const int maxIntensityValues = sampleNumIntensities;
	        // Multipliers matching the first eight sampleMaterialNames entries, for example index
	        // 3 = 100%.
	        float[] intensityValues = new float[maxIntensityValues] { 0.0f, 0.25f, 0.5f, 1.0f, 1.5f, 2f, 4f, 8f };
	        for (ii = 0; ii < sampleModel.numMaterials; ii++)
	        {
	            mdlMaterial material = sampleModel.materialArray[ii];
	            for (ll = 0; ll < 3; ll++)
	            {
		                material.materialDiffuse[ll] *= intensityValues[sampleIntensityIndex];
		                material.materialAmbient[ll] *= intensityValues[sampleIntensityIndex];
		            material.materialSpecular[ll] *= intensityValues[sampleIntensityIndex];
	            }
	        }
			if (sampleMatIndex == 0)
				return;
	        
	        for (ii = 0; ii < sampleModel.numMaterials; ii++)
	        {
	            mdlMaterial material = sampleModel.materialArray[ii];
		
	            material.shader.useShader = null;
	            if (material.materialShininess == 0.0f)
	            {
		            material.materialShininess = 128.0f;
	            }
	            // This counts down through the effect list. Steps 1 to 3 are plasma colours, 4 to
	            // 5 mirrors, 6 to 13 multiply reflection, 14 to 20 add reflection (negative
	            // reflect) and 21 to 27 refractive indexes.
	            which = sampleMatIndex;
	            if (--which == 0)
		        {
			        material.textureIndexDiffuse = -1;
			        material.materialDiffuse[0] = 0.2f;
			        material.materialDiffuse[1] = 0.3f;
			        material.materialDiffuse[2] = 0.4f;
			        material.materialSpecular[0] = material.materialSpecular[1] = material.materialSpecular[2] = 0.65f;
			        material.materialShininess = 60.0f;
			        material.materialReflect = 1.0f;
			        material.shaderType = shaderSetup.shaderRequest.plasmaLight;
			        material.culling = mdlMaterial.cullType.translucent;
		        }
		        else if (--which == 0)
		        {
			        material.textureIndexDiffuse = -1;
			        material.materialDiffuse[0] = 0.4f;
			        material.materialDiffuse[1] = 0.3f;
			        material.materialDiffuse[2] = 0.2f;
			        material.materialSpecular[0] = material.materialSpecular[1] = material.materialSpecular[2] = 0.65f;
			        material.materialShininess = 60.0f;
			        material.materialReflect = 1.0f;
			        material.shaderType = shaderSetup.shaderRequest.plasmaLight;
			        material.culling = mdlMaterial.cullType.translucent;
		        }
		        else if (--which == 0)
		        {
			        material.textureIndexDiffuse = -1;
			        material.materialDiffuse[0] = 0.3f;
			        material.materialDiffuse[1] = 0.4f;
			        material.materialDiffuse[2] = 0.2f;
			        material.materialSpecular[0] = material.materialSpecular[1] = material.materialSpecular[2] = 0.65f;
			        material.materialShininess = 60.0f;
			        material.materialReflect = 1.0f;
			        material.shaderType = shaderSetup.shaderRequest.plasmaLight;
			        material.culling = mdlMaterial.cullType.translucent;
		        }
		        else if (--which == 0)
		        {
					material.materialAmbient[0] = material.materialAmbient[1] = material.materialAmbient[2] = 0.0f;
					material.materialDiffuse[0] = material.materialDiffuse[1] = material.materialDiffuse[2] = 0.0f;
					material.materialReflect = -1.0f;
				}
		        else if (--which == 0)
		        {
					material.materialAmbient[0] = material.materialAmbient[1] = material.materialAmbient[2] = 0.0f;
					material.materialDiffuse[0] = material.materialDiffuse[1] = material.materialDiffuse[2] = 0.0f;
					material.materialReflect = -2.0f;
				}
		        else if (--which == 0)
		        {
			        material.materialReflect = 0.1f;
		        }
		        else if (--which == 0)
		        {
			        material.materialReflect = 0.15f;
		        }
		        else if (--which == 0)
		        {
			        material.materialReflect = 0.25f;
		        }
		        else if (--which == 0)
		        {
			        material.materialReflect = 0.5f;
		        }
		        else if (--which == 0)
		        {
			        material.materialReflect = 0.75f;
		        }
		        else if (--which == 0)
		        {
			        material.materialReflect = 0.9f;
		        }
		        else if (--which == 0)
		        {
			        material.materialReflect = 1.0f;
		        }
		        else if (--which == 0)
		        {
			        material.materialReflect = 1.5f;
		        }
		        else if (--which == 0)
		        {
			        material.materialReflect = -0.1f;
		        }
		        else if (--which == 0)
		        {
			        material.materialReflect = -0.25f;
		        }
		        else if (--which == 0)
		        {
			        material.materialReflect = -0.5f;
		        }
		        else if (--which == 0)
		        {
			        material.materialReflect = -0.75f;
		        }
		        else if (--which == 0)
		        {
			        material.materialReflect = -1.0f;
		        }
		        else if (--which == 0)
		        {
			        material.materialReflect = -1.5f;
		        }
		        else if (--which == 0)
		        {
			        material.materialReflect = -2.0f;
		        }
		        else if (--which == 0)
		        {
			        material.materialRefractiveIndex = 1.0f;
		        }
		        else if (--which == 0)
		        {
			        material.materialRefractiveIndex = 1.01f;
		        }
		        else if (--which == 0)
		        {
			        material.materialRefractiveIndex = 1.03f;
		        }
		        else if (--which == 0)
		        {
			        material.materialRefractiveIndex = 1.1f;
		        }
		        else if (--which == 0)
		        {
			        material.materialRefractiveIndex = 1.25f;
		        }
		        else if (--which == 0)
		        {
			        material.materialRefractiveIndex = 1.5f;
		        }
		        else if (--which == 0)
		        {
			        material.materialRefractiveIndex = 3.0f;
		        }
	        }
        }

		public static bool sampleExists(int index)
		{
			if (sampleFiles == null) return false;
			if (index == 0) return true;
            // Samples live in a folder named after the display name (even entry), with the file
            // name from the odd entry.
            return (myFile.fileExists("samples/" + sampleFiles[index * 2], sampleFiles[index * 2 + 1]));
		}

        public static void setSampleModel(int index)
        {
			if (sampleFiles == null) return;
            if (index == sampleIndex) return;
	        // A model still waiting to be prepared is left alone. The request is dropped, and
	        // sampleIndex keeps its old value.
	        if (sampleModel != null && sampleModel.getState() == mdlModel.modelState.readyToPrepare)
            {   // could still be in progress (used by different thread)
                return;
	        }
			
			mdlModel tempModel = sampleModel;
			sampleModel = null;
			if (sampleMaterials != null)
			{
			    for (int ii = 0; ii < tempModel.numMaterials; ii++)
			    {
			        sampleMaterials[ii].dispose(true);
				    sampleMaterials[ii] = null;
			    }
				sampleMaterials = null;
			}
			if (tempModel != null)
			{
				tempModel.dispose();
				tempModel = null;
			}

			setFeedbackMessage("Sample model:\r\n" + sampleFiles[index * 2]);
			sampleIndex = index;

			if (sampleIndex == 0)
			{
				return;
			}
				
			sampleModel = new mdlModel();
			sampleModel.loadModel(asteroids.postProcessSample,
				"samples/" + sampleFiles[sampleIndex * 2],
				sampleFiles[sampleIndex * 2 + 1]);
				
		    sampleModel.setReadyState();
		}

		public static bool featureIsActive(features theFeature)
        {
			bool result = false;

			switch (theFeature)
			{
				case features.backgroundSpace:
					result = (gameBackground == backgrounds.space);
					break;
				case features.backgroundAboveTheClouds:
					result = (gameBackground == backgrounds.stormydays);
					break;
				case features.backgroundDesert:
					result = (gameBackground == backgrounds.desert);
					break;
				case features.modelsDefault:
					result = (gameSetup == setups.normal);
					break;
				case features.modelsMultiplyReflection:
					result = (gameSetup == setups.multiplyReflection);
					break;
				case features.modelsAddReflection:
					result = (gameSetup == setups.addReflection);
					break;
				case features.modelsRefraction:
					result = (gameSetup == setups.refract);
					break;
				case features.shieldSphere:
				case features.shieldIcosahedron:
				case features.shieldTorus:
				case features.shieldCube:
					if (gameInstance != null)
					{
						// The shield features map to shieldIndex 0 to 3 in enum order.
						result = ((int)theFeature - (int)features.shieldSphere == gameInstance.shieldIndex);
					}
					break;
			}
			
			return result;
        }

		public static void invokeFeature(features theFeature)
        {
			int index;
			
			switch (theFeature)
			{
				case features.backgroundSpace:
				    setBackground(backgrounds.space);
					break;
				case features.backgroundAboveTheClouds:
				    setBackground(backgrounds.stormydays);
					break;
				case features.backgroundDesert:
				    setBackground(backgrounds.desert);
					break;
				case features.modelsDefault:
				    setSetup(setups.normal);
					break;
				case features.modelsMultiplyReflection:
				    setSetup(setups.multiplyReflection);
					break;
				case features.modelsAddReflection:
				    setSetup(setups.addReflection);
					break;
				case features.modelsRefraction:
				    setSetup(setups.refract);
					break;
				case features.shieldSphere:
				case features.shieldIcosahedron:
				case features.shieldTorus:
				case features.shieldCube:
					if (gameInstance != null)
					{
	                    index = (int)theFeature - (int)features.shieldSphere;
	                    if (index != gameInstance.shieldIndex)
	                    {
	                        gameInstance.shieldIndex = index;
		                    setFeedbackMessage(asteroids.featureNames[(int)theFeature]);
	                    }
					}
					break;
				default:
					break;
			}
        }

	    public item spawnAsteroid(item useItem, bool setVelocity, bool setDimensions)
		{
			if (useItem == null)
			{
	        	int index = unusedItemIndex();
	        	if (index < 0) return null;
	        	useItem = itemList[index];
			    useItem.reset();
		    }
		    useItem.type = item.itemType.asteroid;
		    useItem.model = asteroidModels[renderer.randomInt(asteroidNumModels)];
		    if (setVelocity)
		    {
				float minVelocity = specs.speedAsteroidMin;
				float maxVelocity = specs.speedAsteroidMax;
				float velocityRange = maxVelocity - minVelocity;
			    double travelAngle = renderer.randomDouble() * Math.PI * 2.0 - Math.PI;
			    float items_velocity = renderer.randomFloat() * velocityRange + minVelocity;
			    useItem.velocityX = (float)Math.Cos(travelAngle) * items_velocity;
			    useItem.velocityY = (float)Math.Sin(travelAngle) * items_velocity;
		    }
		    useItem.rotation = item.rotationType.spinning;
		    useItem.spinDurationX = renderer.randomFloat() * 60.0f - 30.0f;
		    useItem.spinDurationY = renderer.randomFloat() * 60.0f - 30.0f;
			// Each spin duration is pushed at least 1.667 away from zero.
			useItem.spinDurationX += (useItem.spinDurationX < 0.0f ? -1.6667f : 1.6667f);
			useItem.spinDurationY += (useItem.spinDurationY < 0.0f ? -1.6667f : 1.6667f);
		    useItem.notifyNewSpinDuration();
            if (setDimensions)
            {
                // Asteroid radii range from 3.5 to 10.
                useItem.modelRadius = specs.sizeAsteroidMin + renderer.randomFloat() * (specs.sizeAsteroidMax - specs.sizeAsteroidMin);
                useItem.collisionRadius = useItem.modelRadius;
            
	            if (gameState == gameStates.titleScreen || gameState == gameStates.stageSelect || cockpitView)
                {
                    useItem.setRandomLocation(renderEngine, itemList, itemMaxNum, 0.0f, itemList[shipIndex]);
                }
                else
                {
                    useItem.setRandomLocation(renderEngine, itemList, itemMaxNum, 0.0f, null);
                }
            }
		    useItem.twoD_X = 0.0f;
		    useItem.twoD_Y = 0.0f;
		    useItem.twoD_Z = 0.0f;
		    useItem.twoD_Radius = 0.0f;
		    useItem.twoD_Visible = false;
		    useItem.chainDuration = 0.0f;
		    useItem.chainFactor = 0.0f;
			return useItem;
	    }
	    
	    public item spawnUFO()
        {
	        item returnValue;
	
	        int index = unusedItemIndex();
	        if (index < 0)
				return null;
	        returnValue = itemList[index];
			returnValue.reset();
	        returnValue.type = item.itemType.ufo;
            returnValue.model = ufoModel;
	        returnValue.modelRadius = specs.sizeUFO;
	        returnValue.collisionRadius = returnValue.modelRadius;
	        returnValue.velocityX = 0.0f;
	        returnValue.velocityY = 0.0f;
	        returnValue.rotation = item.rotationType.auto;
	        returnValue.angleX = 0.0;
	        returnValue.angleY = 0.0;
	        returnValue.angleZ = 0.0;
            returnValue.spinDurationX = renderer.randomFloat();
			
            if (gameState == gameStates.titleScreen || gameState == gameStates.stageSelect || cockpitView)
            {
                returnValue.setRandomLocation(renderEngine, itemList, itemMaxNum, 0.0f, itemList[shipIndex]);
            }
            else
            {
                // During play, new UFOs and power-ups are placed with a 150-unit spacing argument.
                // On the menus and in cockpit view the ship is passed in instead.
                returnValue.setRandomLocation(renderEngine, itemList, itemMaxNum, specs.rangeOffscreenSpawn, null);
            }
            return returnValue;
        }
	
	    public item spawnPowerUp()
        {
	        item returnValue;
	        double random;
	
	        int index = unusedItemIndex();
	        if (index < 0)
				return null;
	        returnValue = itemList[index];
			returnValue.reset();
	        returnValue.type = item.itemType.powerUp;
            returnValue.model = powerUpModel;
	        random = renderer.randomDouble();
	        // At full health and shield the roll is limited to [0, 0.8), so only the four weapon
	        // power-ups can appear.
	        if (shipHealth == 1.0f && shipShield == 1.0f)
	            random *= 0.80000001192092896;
	        if (random < 0.2)
	            returnValue.subType = item.itemSubType.shockwave;
	        else if (random < 0.4)
	            returnValue.subType = item.itemSubType.rapidFire;
	        else if (random < 0.6)
	            returnValue.subType = item.itemSubType.repulse;
	        else if (random < 0.8)
	            returnValue.subType = item.itemSubType.fireball;
	        else if (shipHealth == 1.0f)
	            returnValue.subType = item.itemSubType.shield;
	        else if (shipShield == 1.0f)
	            returnValue.subType = item.itemSubType.health;
	        else if (random < 0.9)
	            returnValue.subType = item.itemSubType.health;
	        else
	            returnValue.subType = item.itemSubType.shield;
	        returnValue.modelRadius = specs.sizePowerUp;
	        returnValue.collisionRadius = returnValue.modelRadius * 0.75f;
	        returnValue.velocityX = (renderer.randomFloat() * 2.0f - 1.0f) * returnValue.modelRadius * 6.0f;
	        returnValue.velocityY = (renderer.randomFloat() * 2.0f - 1.0f) * returnValue.modelRadius * 6.0f;
	        returnValue.rotation = item.rotationType.spinning;
	        returnValue.spinDurationX = renderer.randomFloat() * 60.0f - 30.0f;
	        returnValue.spinDurationY = renderer.randomFloat() * 60.0f - 30.0f;
			// Each spin duration is pushed at least 3.333 away from zero.
			returnValue.spinDurationX += (returnValue.spinDurationX < 0.0f ? -3.333f : 3.333f);
			returnValue.spinDurationY += (returnValue.spinDurationY < 0.0f ? -3.333f : 3.333f);
	        returnValue.notifyNewSpinDuration();
            if (gameState == gameStates.titleScreen || gameState == gameStates.stageSelect || cockpitView)
            {
                returnValue.setRandomLocation(renderEngine, itemList, itemMaxNum, 0.0f, itemList[shipIndex]);
            }
            else
            {
                returnValue.setRandomLocation(renderEngine, itemList, itemMaxNum, specs.rangeOffscreenSpawn, null);
            }
            return returnValue;
        }
        
	    #endregion
	}
}
