/*
 * Maps each soundEffect value to a preloaded mySound player and sends play, stop and volume
 * requests to it. classInit must run first: it fills playerList from three parallel tables kept in
 * enum order, and it resets the shared state used to vary asteroid impacts. playSound, stopSound
 * and setVolume all go through getPlayerIndex. That method turns asteroidBump into one of its
 * variants, while every other effect maps straight to its own slot.
 */
using System;

using tools.platform;

namespace app.core {
    static class appAudio {

        /// <summary>
        /// Member values double as indexes into playerList and into each table in classInit, so a
        /// new member needs a matching entry in every table and a larger numSounds. asteroidBump
        /// through asteroidBump5 must stay consecutive, because getPlayerIndex reaches them by
        /// adding a random offset to asteroidBump.
        /// </summary>
        public enum soundEffect {
            titleScreen = 0,
            stageSelect,
            getReady,
            thrustLoop,
            ufoLoop,
            click,
            shipLaser,
            ufoLaser,
            fireball,
            asteroidBump,
            asteroidBump2,
            asteroidBump3,
            asteroidBump4,
            asteroidBump5,
            genericBump,
            genericDie,
            shieldBump,
            shieldDie,
            shipDie,
            ufoDie,
            powerUpDie,
            powerUpShockwave,
            powerUpRapidFire,
            powerUpRepulse,
            powerUpFireball,
            powerUpShield,
            powerUpHealth,
        };

        /// <summary>
        /// Must equal the number of soundEffect members (27). The tables in classInit are created
        /// with this size, so an initializer with a different number of entries fails to compile.
        /// </summary>
        public const int numSounds = 27;
        public static bool audioMuted;


        static float audioMasterVolume;

        /// <summary>
        /// Time of the last fresh variant pick. A value of -1 means no pick has happened yet.
        /// </summary>
        static double prevAsteroidBumpTime;
        /// <summary>
        /// Indexes of the last two variants picked, newest first. A value of -1 means none, so the
        /// first two picks exclude nothing real.
        /// </summary>
        static int prevAsteroidBump1, prevAsteroidBump2;

        private static bool classIsInitialized = false;
        static mySound[] playerList = new mySound[numSounds];


        static int getPlayerIndex(soundEffect whichSound, double theTime) {
            if (whichSound == soundEffect.asteroidBump) {

                // A negative time (used by stop and setVolume), or a call within 0.2 s of the last
                // pick, reuses the last variant so rapid hits sound consistent. Before any pick,
                // stop and setVolume take the first variant.
                if (theTime < 0 || ((theTime - prevAsteroidBumpTime < 0.2) && prevAsteroidBump1 >= 0)) {
                    // bypass random algo. use this bump sound instead.
                    return prevAsteroidBump1 >= 0 ? prevAsteroidBump1 : (int)whichSound;
                }

                int dest;

                // The loop rejects both recent variants, so a new pick always differs from them.
                // For example, after picks 10 and then 12, only 9, 11 or 13 can come back.
                do { // keep picking random asteroids that don't match the previous two
                    dest = (int)whichSound;
                    dest += (int)(mySystem.procRandom() * 5.0);
                } while (dest == prevAsteroidBump1 || dest == prevAsteroidBump2);

                // The time is stored only on a fresh pick, not on a reuse. With hits every 0.1 s,
                // the hits at 0.0 and 0.1 share a variant, and the hit at 0.2 picks a new one
                // because 0.2 - 0.0 is not below 0.2.
                prevAsteroidBumpTime = theTime;
                prevAsteroidBump2 = prevAsteroidBump1;
                prevAsteroidBump1 = dest;
                return dest;
            }

            return (int)whichSound;
        }


        /// <summary>
        /// The flag is set only after all players exist, so any later call returns at once. Each
        /// player gets its file, a number of channels and a repeat interval, all taken from the
        /// same table position.
        /// </summary>
        public static void classInit() {

            if (classIsInitialized == true) {
                return; // class is already initialized. no more work to do.
            }

            audioMasterVolume = 1;
            prevAsteroidBumpTime = -1;
            prevAsteroidBump1 = prevAsteroidBump2 = -1;

            audioMuted = false;


            String[] fileName = new String[numSounds] { 
                "title-screen.mp3", "stage-select.mp3", "get-ready.mp3", "thrust-loop.wav", "ufo-loop.wav", 
                "click.wav", "laser.wav", "ufo-laser.wav", "fireball.wav", 
                "008969009-break-stone-var2 (crop).wav", "036716149-boulder-impact-stones-02.mp3",
                "036716193-boulder-impact-stones-05.mp3", "036714276-boulder-impact-stones-10.mp3",
                "036715036-boulder-impact-stones-17.mp3",
                "generic-bump.wav", "generic-die.wav", "shield-bump.wav", "shield-die.mp3",
                "ship-die.wav", "ufo-die.wav", "power-up-die.wav", "power-up-shockwave.mp3",
                "power-up-rapid-fire.wav", "power-up-repulse.wav", "power-up-fireball.wav",
                "power-up-shield.wav", "power-up-health.mp3"};

            // num simultaneous channels per sound
            int[] numChannels = new int[numSounds] {
                1, 1, 1, 1, 1,
                2, 4, 2, 2,
                1, 1, 1, 1,
                1,
                3, 6, 2, 2,
                1, 2, 2, 2,
                2, 2, 2, 
                2, 2, };

            // interval to wait until allowing this sound to repeat
            int[] stepInterval = new int[numSounds] {
                1, 1, 1, 1, 1,
                4, 4, 12, 8,
                15, 15, 15, 15,
                15,
                12, 12, 12, 12,
                20, 12, 12, 12,
                12, 12, 12,
                12, 12, };




            for (int countdown = 0; countdown < numSounds; countdown++) {

                playerList[countdown] = new mySound("sounds", fileName[countdown],
                                                        numChannels[countdown],
                                                        stepInterval[countdown]);
            }

            classIsInitialized = true;
        }


        public static void playSound(soundEffect whichSound, float volume, double theTime) {

            // While muted, the request is dropped entirely. Nothing is queued, and no asteroid
            // variant is picked.
            if (audioMuted == true) {
                return;
            }

            if (whichSound == soundEffect.asteroidBump) {
                // The halving happens before the master volume is applied. With a master volume of
                // 1, a request at 0.8 plays at 0.4.
                volume *= 0.5f; // asteroid bump was too loud
            }

            int player = getPlayerIndex(whichSound, theTime);

            // Looping is switched on again at every play of the two loop effects. Only stopSound
            // ends them.
            if (whichSound == soundEffect.thrustLoop ||
                whichSound == soundEffect.ufoLoop) {
                playerList[player].setLooping(true);
            }

            // The time is scaled by 60 and truncated before it reaches the player. For example,
            // 1.5 becomes 90.
            playerList[player].play((int)(theTime * 60), 0, volume * audioMasterVolume);
        }

        /// <summary>
        /// Passing -1 stops a new variant from being picked. For asteroidBump, this acts on the
        /// variant played most recently, or on the first variant if none has played.
        /// </summary>
        public static void stopSound(soundEffect whichSound) {
            int player = getPlayerIndex(whichSound, -1);
            playerList[player].stop();
        }

        /// <summary>
        /// The value goes to the player unchanged. It skips the master volume, the asteroid halving
        /// and the mute check.
        /// </summary>
        public static void setVolume(soundEffect whichSound, float volume) {
            int player = getPlayerIndex(whichSound, -1);
            playerList[player].setVolume(volume);
        }
    }
}
