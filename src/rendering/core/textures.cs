/*
 * Keeps a fixed table of up to 384 textures in parallel arrays indexed by slot, and moves each
 * requested slot through readyToLoad, loading, readyToPrepare, preparing, prepared and
 * readyToRender, or to failed. getIndex finds or registers a texture by file and path and marks it
 * requested. process, called repeatedly, starts loading and bitmap preparation, polls each
 * myTexture through getState while it works, and finalizes prepared textures under a per-call
 * limit. getTexture hands out a texture only once it is readyToRender, and disposeTexture returns
 * a slot to readyToLoad but keeps its registration.
 */
using rendering.platform;
using tools.platform;

namespace rendering.core
{
        static class textures
        {
                /// <summary>
                /// Loading and preparing are the only states in which getState asks the texture
                /// object for progress; for process, readyToRender and failed are final.
                /// </summary>
                public enum textureState
                {
                        none = 0, readyToLoad, loading, readyToPrepare, preparing, prepared, readyToRender, failed
                };

                /// <summary>
                /// Size of every parallel array; each method rejects slots outside 0..383.
                /// </summary>
                private const int textureMax = 384;

                private static myTexture[] textureArray = new myTexture[textureMax];
                private static textureState[] textureStatus = new textureState[textureMax];

                private static string[] texturePathName = new string[textureMax];
                private static string[] textureFileName = new string[textureMax];

                /// <summary>
                /// process advances only requested slots; getIndex and requestTexture set the flag
                /// and disposeTexture clears it.
                /// </summary>
                private static bool[] textureRequested = new bool[textureMax];

                private static bool[] textureSmooth = new bool[textureMax];
                private static bool[] textureRepeat = new bool[textureMax];
                private static bool[] textureMipmap = new bool[textureMax];
                private static bool[] textureIsCubeMap = new bool[textureMax];

                /// <summary>
                /// The first getIndex call clears the table and sets this flag.
                /// </summary>
                private static bool textureInitted = false;
                /// <summary>
                /// One past the highest slot ever filled; process and the search in getIndex scan
                /// only the slots below it.
                /// </summary>
                private static int textureNum;

                /// <summary>
                /// Creates a fresh myTexture for a slot in readyToLoad and starts its load; the
                /// slot stays loading until getState sees the object report readyToPrepare or
                /// failed.
                /// </summary>
                private static void loadFile(int textureIndex)
                {
                        if (textureIndex < 0 || textureIndex >= textureMax)
                                return;

                        if (textureStatus[textureIndex] != textureState.readyToLoad)
                                return;

                        textureStatus[textureIndex] = textureState.loading;

                        textureArray[textureIndex] = new myTexture();
                        textureArray[textureIndex].specIsCubeMap = textureIsCubeMap[textureIndex];

                        textureArray[textureIndex].loadFromFile(texturePathName[textureIndex], textureFileName[textureIndex]);
                }

                /// <summary>
                /// Second step, same pattern: moves readyToPrepare to preparing and asks the
                /// texture to prepare its bitmap, and getState picks up the outcome.
                /// </summary>
                private static void prepareBitmap(int textureIndex)
                {
                        if (textureIndex < 0 || textureIndex >= textureMax)
                                return;

                        if (textureStatus[textureIndex] != textureState.readyToPrepare)
                                return;

                        textureStatus[textureIndex] = textureState.preparing;

                        textureArray[textureIndex].prepareBitmap();
                }

                /// <summary>
                /// Final step, counted against the main-thread limit in process; it creates the
                /// render texture with the slot's smooth, repeat and mipmap settings and sets
                /// readyToRender directly, without polling.
                /// </summary>
                private static void prepareForRender(int textureIndex)
                {
                        if (textureIndex < 0 || textureIndex >= textureMax)
                                return;

                        if (textureStatus[textureIndex] != textureState.prepared)
                                return;

                        textureArray[textureIndex].createTexture(textureSmooth[textureIndex], textureRepeat[textureIndex], textureMipmap[textureIndex]);
                        textureStatus[textureIndex] = textureState.readyToRender;
                }

                /// <summary>
                /// Returns none for an out-of-range index. For a slot that is loading or preparing,
                /// it first copies a readyToPrepare, prepared or failed state from the texture
                /// object into the table, so calling it also advances the bookkeeping.
                /// </summary>
                public static textureState getState(int textureIndex)
                {
                        if (textureIndex < 0 || textureIndex >= textureMax)
                                return textureState.none;

                        if (textureStatus[textureIndex] == textureState.loading || textureStatus[textureIndex] == textureState.preparing)
                        {
                                myTexture.textureState state = textureArray[textureIndex].getState();

                                if (state == myTexture.textureState.readyToPrepare)
                                        textureStatus[textureIndex] = textureState.readyToPrepare;
                                else if (state == myTexture.textureState.prepared)
                                        textureStatus[textureIndex] = textureState.prepared;
                                else if (state == myTexture.textureState.failed)
                                        textureStatus[textureIndex] = textureState.failed;
                        }

                        return textureStatus[textureIndex];
                }

                /// <summary>
                /// Only flags the slot; nothing loads until the next process call reaches it.
                /// </summary>
                public static void requestTexture(int textureIndex)
                {
                        if (textureIndex < 0 || textureIndex >= textureMax)
                                return;

                        textureRequested[textureIndex] = true;
                }

                /// <summary>
                /// Reuses an existing slot when file name and path both match (a null path matches
                /// only a null path), and otherwise takes the lowest slot with no file name. Either
                /// way the slot is marked requested. Returns -1 for a null file name or when all
                /// 384 slots hold names. The settings arguments apply only when a new slot is
                /// created.
                /// </summary>
                public static int getIndex(string pathName, string fileName, bool isCubeMap, bool smoothScaling,
                                           bool repeating, bool useMipmap)
                {
                        // one time initialization of this module...
                        int index;
                        int result = -1;

                        if (!textureInitted)
                        {
                                textureNum = 0;

                                for (index = 0; index < textureMax; index++)
                                {
                                        textureArray[index] = null;
                                        textureStatus[index] = textureState.none;

                                        texturePathName[index] = null;
                                        textureFileName[index] = null;

                                        textureRequested[index] = false;
                                }

                                textureInitted = true;
                        }

                        if (fileName == null)
                                return -1;

                        // ... find this texture in current pile...

                        for (index = 0; index < textureNum; index++)
                        {
                                result = index;

                                if (textureFileName[index] == null)
                                        result = -1;
                                else if (textureFileName[index] != null && !fileName.Equals(textureFileName[index]))
                                        result = -1;

                                else if ((pathName == null) != (texturePathName[index] == null))
                                        result = -1;
                                else if (pathName != null && !pathName.Equals(texturePathName[index]))
                                        result = -1;

                                else
                                {
                                        // Setting index to textureMax ends the loop with result
                                        // holding the match. If no entry matches, the last
                                        // comparison leaves result at -1; with textureNum 0 the
                                        // loop is skipped and result stays -1.
                                        index = textureMax;
                                }
                        }

                        // ... not found?... so create it...

                        if (result < 0)
                        {
                                // The free-slot search covers the whole table, not just below
                                // textureNum. A slot is free only while its file name is null, and
                                // disposeTexture leaves names in place.
                                for (result = 0; result < textureMax; result++)
                                {
                                        if (textureFileName[result] == null)
                                                break;
                                }

                                if (result < textureMax)
                                {
                                        textureArray[result] = null;

                                        texturePathName[result] = pathName;
                                        textureFileName[result] = fileName;

                                        textureSmooth[result] = smoothScaling;
                                        textureRepeat[result] = repeating;
                                        textureMipmap[result] = useMipmap;

                                        textureIsCubeMap[result] = isCubeMap;

                                        // Example: filling slot 5 while textureNum is 3 raises
                                        // textureNum to 6, so slots 3 and 4 are scanned from then
                                        // on as well.
                                        if (result >= textureNum)
                                                textureNum = result + 1;

                                        textureStatus[result] = textureState.readyToLoad;
                                }
                                else
                                {
                                        result = -1;
                                }
                        }

                        // request the found or created texture...

                        if (result >= 0)
                        {
                                requestTexture(result);
                        }

                        return result;
                }

                /// <summary>
                /// Returns null until the slot is readyToRender, so callers get null during
                /// loading, after a failure and after disposeTexture.
                /// </summary>
                public static myTexture getTexture(int textureIndex)
                {
                        if (textureIndex < 0 || textureIndex >= textureMax)
                                return null;

                        if (textureStatus[textureIndex] != textureState.readyToRender)
                                return null;

                        return textureArray[textureIndex];
                }

                /// <summary>
                /// Reads the flag from any existing texture object, whatever its state, so before
                /// loading finishes the answer is whatever the object holds at that moment.
                /// </summary>
                public static bool textureHasAlpha(int textureIndex)
                {
                        if (textureIndex < 0 || textureIndex >= textureMax)
                                return false;

                        if (textureArray[textureIndex] == null)
                                return false;

                        return textureArray[textureIndex].specHasAlpha;
                }

                /// <summary>
                /// Releases the object and returns the slot to readyToLoad while keeping its file
                /// name and settings, so getIndex still finds it and a new request reloads it
                /// through process.
                /// </summary>
                public static void disposeTexture(int textureIndex)
                {
                        if (textureIndex < 0 || textureIndex >= textureMax)
                                return;

                        if (textureArray[textureIndex] != null)
                        {
                                textureArray[textureIndex].dispose();
                                textureArray[textureIndex] = null;
                        }

                        textureRequested[textureIndex] = false;

                        textureStatus[textureIndex] = textureState.readyToLoad;
                }

                /// <summary>
                /// Moves every requested slot at most one step per call and returns true only when
                /// each requested slot is readyToRender or failed, or also prepared when
                /// multiThreadSafe is set. A limit of zero, below zero or above 256 becomes 256.
                /// Example: with a limit of 3 and five prepared textures, three become
                /// readyToRender and the call returns false.
                /// </summary>
                public static bool process(int maxMainThreadTasks, bool multiThreadSafe)
                {
                        if (maxMainThreadTasks <= 0 || maxMainThreadTasks > 256)
                                maxMainThreadTasks = 256;

                        bool result = true;

                        for (int textureIndex = 0; textureIndex < textureNum; textureIndex++)
                        {
                                if (textureRequested[textureIndex])
                                {
                                        textureState state = getState(textureIndex);
                                        bool doneTask = false;

                                        switch (state)
                                        {
                                                case textureState.readyToLoad:
                                                        loadFile(textureIndex);
                                                        doneTask = true;
                                                        break;
                                                case textureState.readyToPrepare:
                                                        prepareBitmap(textureIndex);
                                                        doneTask = true;
                                                        break;
                                                case textureState.prepared:
                                                        // When multiThreadSafe is set, prepared textures are
                                                        // left for another caller to finalize and do not
                                                        // count as unfinished.
                                                        if (maxMainThreadTasks > 0 && !multiThreadSafe)
                                                        {
                                                                prepareForRender(textureIndex);
                                                                doneTask = true;
                                                                maxMainThreadTasks--;
                                                        }
                                                        break;
                                                default:
                                                        break;
                                        }

                                        // Re-reading the state lets a step that finishes at once
                                        // count toward this call's result.
                                        if (doneTask)
                                                state = getState(textureIndex);

                                        if (state != textureState.readyToRender && state != textureState.failed)
                                        {
                                                if (!multiThreadSafe || state != textureState.prepared)
                                                {
                                                        result = false;
                                                }
                                        }
                                }
                        }

                        return result;
                }

                public static bool process(int maxMainThreadTasks)
                {
                        return process(maxMainThreadTasks, false);
                }

                /// <summary>
                /// Repeats process with the 256 limit until it reports done, for at most 1999999
                /// passes, and returns false if the passes run out; each pass polls straight away
                /// without waiting.
                /// </summary>
                public static bool processAll(bool multiThreadSafe)
                {
                        int tries = 2000000;

                        while (--tries > 0)
                        {
                                if (process(0, multiThreadSafe))
                                        return true;
                        }

                        return false;
                }
        }
}
