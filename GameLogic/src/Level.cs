/*
 * Describes levels loaded from JSON configuration and picks the sequence of level ids for a match.
 * The static lookups scan Game.gameConfiguration.levels in list order and return the first match,
 * or null. GenerateMapPool uses game.random and the configuration flags to choose one of three
 * strategies: a fixed demo table, weighted templates, or a growing pool of lots. TutorialLevel
 * entries point at a Level by id and cache the resolved object. Their static helpers walk the
 * tutorial list in its configured order.
 */
using System.Linq;
using System;

using GameLogic.Math;
using System.Collections.Generic;
using GameLogic.Utility;

using Newtonsoft.Json;

namespace GameLogic
{
    /// <summary>
    /// With opt-in serialization, only fields marked JsonProperty are read from or written to JSON;
    /// the constants below are not.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Level
    {
        /// <summary>
        /// Only the lot-based branch of GenerateMapPool uses this as its number of draws; the other
        /// branches take their length from their table row or template.
        /// </summary>
        public const int NumberOfMapsInPool = 5;
        /// <summary>
        /// Marks an unfilled lot in GenerateMapPool; any level whose id equals this value would be
        /// treated as an empty lot.
        /// </summary>
        public const int NewMapID       = -1;
        public const int RandomID       = 0;
        public const int TeamSelectionGalleryID = 8;
        public const int PostMatchID    = 6;
        public const int MainMenuID     = 9;
        public const int TutorialSelectionID = 995;
        public const int SpectateID = 996;
        public const int RoleSelectID   = 997;
        public const int SkinSelectID   = 998;
        public const int LoadingID      = 999;
        public const int WaitingForConnectionsID = 1000;
        public const int CustomMatchLobbyID = 1001;
        public const int IntroLoad = 1002;

        [JsonProperty]
        public int id;

        [JsonProperty]
        public string name;

        [JsonProperty]
        public string assetName;

        [JsonProperty]
        public string levelImageName;

        [JsonProperty]
        public bool playable;

        [JsonProperty]
        public bool tiledLevel;

        [JsonProperty]
        public bool availableForPool;

        [JsonProperty]
        public string shortName;

        [JsonProperty]
        public int gateShaderIndex;

        [JsonProperty]
        public bool hiveOpensLeft;

        /// <summary>
        /// Linear scan by numeric id; returns the first level with that id, or null when none
        /// matches.
        /// </summary>
        public static Level GetLevelById(int levelId)
        {
            Level ret = null;

            for (int i = 0; i < Game.gameConfiguration.levels.Count; ++i)
            {
                if (Game.gameConfiguration.levels[i].id == levelId)
                {
                    ret = Game.gameConfiguration.levels[i];;
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Compares assetName with string ==, which is ordinal and case-sensitive; a null argument
        /// matches a level whose assetName is null.
        /// </summary>
        public static Level GetLevelByAssetName(string name)
        {
            Level ret = null;

            for (int i = 0; i < Game.gameConfiguration.levels.Count; ++i)
            {
                if (Game.gameConfiguration.levels[i].assetName == name)
                {
                    ret = Game.gameConfiguration.levels[i];;
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Same first-match scan as the other lookups, keyed on the display name field.
        /// </summary>
        public static Level GetLevelByName(string name)
        {
            Level ret = null;

            for (int i = 0; i < Game.gameConfiguration.levels.Count; ++i)
            {
                if (Game.gameConfiguration.levels[i].name == name)
                {
                    ret = Game.gameConfiguration.levels[i];;
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Matches against shortName, with the same case-sensitive, first-match, null-if-absent
        /// behaviour.
        /// </summary>
        public static Level GetLevelByShortHand(string name)
        {
            Level ret = null;

            for (int i = 0; i < Game.gameConfiguration.levels.Count; ++i)
            {
                if (Game.gameConfiguration.levels[i].shortName == name)
                {
                    ret = Game.gameConfiguration.levels[i];;
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// The branches are tried in order: switch demo, then templates, then lots; with beta set
        /// and templates off, no branch adds anything and an empty array is returned.
        /// </summary>
        public static int[] GenerateMapPool(GameLogic.Game game)
        {
            List<int> mapPool = new List<int>();
            // ToList makes a separate list, so the RemoveAt calls below shrink only this working
            // copy and never the configured levels.
            List<Level> playableMaps = Game.gameConfiguration.levels.Where(l => l.playable && l.availableForPool).ToList();

            if (Game.gameConfiguration.gameParams.switchDemo)
            {
                // Every row holds exactly five level ids; one row is drawn uniformly and becomes
                // the pool unchanged.
                List<List<int>> switchDemoMapTeamConfigs = new List<List<int>>()
                {
                    { new List<int>() { 2, 2, 4, 4, 4 } },
                    { new List<int>() { 2, 2, 7, 7, 7 } },
                    { new List<int>() { 2, 2, 11, 11, 11 } },
                    { new List<int>() { 2, 2, 15, 15, 15 } },
                    { new List<int>() { 2, 2, 14, 14, 14 } },

                    { new List<int>() { 4, 4, 2, 2, 2 } },
                    { new List<int>() { 4, 4, 7, 7, 7 } },
                    { new List<int>() { 4, 4, 11, 11, 11 } },
                    { new List<int>() { 4, 4, 15, 15, 15 } },
                    { new List<int>() { 4, 4, 14, 14, 14 } },

                    { new List<int>() { 7, 7, 2, 2, 2 } },
                    { new List<int>() { 7, 7, 4, 4, 4 } },
                    { new List<int>() { 7, 7, 11, 11, 11 } },
                    { new List<int>() { 7, 7, 15, 15, 15 } },
                    { new List<int>() { 7, 7, 14, 14, 14 } },

                    { new List<int>() { 11, 11, 2, 2, 2 } },
                    { new List<int>() { 11, 11, 4, 4, 4 } },
                    { new List<int>() { 11, 11, 7, 7, 7 } },
                    { new List<int>() { 11, 11, 15, 15, 15 } },
                    { new List<int>() { 11, 11, 14, 14, 14 } },

                    { new List<int>() { 15, 15, 2, 2, 2 } },
                    { new List<int>() { 15, 15, 4, 4, 4 } },
                    { new List<int>() { 15, 15, 7, 7, 7 } },
                    { new List<int>() { 15, 15, 11, 11, 11 } },
                    { new List<int>() { 15, 15, 14, 14, 14 } },
                };

                mapPool = switchDemoMapTeamConfigs.ElementAt(game.random.Next(switchDemoMapTeamConfigs.Count));
            }
            else if (Game.gameConfiguration.mapPoolParams.useMapTemplates)
            {
                // Maps a template slot index to the level chosen for it, so each repeated index in
                // a template resolves to the same level.
                Dictionary<int, int> templateMapIndexToMapIdDictionary = new Dictionary<int, int>();
                List<GameConfigurationSerializer.MapPoolTemplate> templates = Game.gameConfiguration.mapPoolTemplates;
                int totalWeight = 0;

                for (int t = 0; t < templates.Count; ++t)
                {
                    totalWeight += templates[t].weight;
                }

                // Weighted draw: for weights 3 and 1 the total is 4, a draw of 0 to 2 stops at the
                // first template and a draw of 3 stops at the second.
                int randomValue = game.random.Next(totalWeight);
                int weightCount = 0;
                // First throws InvalidOperationException on an empty template list; if the loop
                // never breaks, the last template stays selected.
                GameConfigurationSerializer.MapPoolTemplate randomTemplate = templates.First();

                for (int m = 0; m < templates.Count; ++m)
                {
                    randomTemplate = templates[m];
                    weightCount += randomTemplate.weight;
                    if (randomValue < weightCount)
                    {
                        break;
                    }
                }

                // Template entries are slot indexes, not level ids; for example {0,0,1,2,2} yields
                // A,A,B,C,C with three distinct levels.
                for (int i = 0; i < randomTemplate.template.Count; ++i)
                {
                    int index = randomTemplate.template[i];
                    int mapID = -1;

                    if (templateMapIndexToMapIdDictionary.ContainsKey(index))
                    {
                        mapID = templateMapIndexToMapIdDictionary[index];
                    }
                    else
                    {
                        int randomIndex = game.random.Next(playableMaps.Count);
                        mapID = playableMaps.ElementAt(randomIndex).id;
                        // Removing the pick ensures that different template indexes never get the
                        // same level.
                        playableMaps.RemoveAt(randomIndex);

                        templateMapIndexToMapIdDictionary[index] = mapID;
                    }

                    mapPool.Add(mapID);
                }
            }
            else if (!Game.gameConfiguration.gameParams.switchDemo && !Game.gameConfiguration.gameParams.beta)
            {
                // The lot list starts with newMapLotCount empty lots.
                List<int> mapLots = new List<int>();
                for (int i = 0; i < Game.gameConfiguration.mapPoolParams.newMapLotCount; ++i)
                {
                    mapLots.Add(NewMapID);
                }

                int mapCount = NumberOfMapsInPool;
                // Drawn lots are never removed, so empty lots stay drawable. For example, with two
                // empty lots and numberMapsPerSelection 3, a first draw picks level A and the list
                // becomes [-1,-1,A,A,A], giving A a 3-in-5 chance on the next draw.
                while (mapCount > 0)
                {
                    int mapLotIndex = game.random.Next(mapLots.Count);
                    int mapLot = mapLots.ElementAt(mapLotIndex);
                    int newMapID;

                    // If the map lot hasn't been filled, create a new map lot
                    if (mapLot == NewMapID)
                    {
                        int randomMapIndex = game.random.Next(playableMaps.Count());
                        newMapID = playableMaps.ElementAt(randomMapIndex).id;
                        for (int m = 0; m < Game.gameConfiguration.mapPoolParams.numberMapsPerSelection; ++m)
                        {
                            mapLots.Add(newMapID);
                        }

                        // The last remaining playable level is kept, so a later empty-lot draw
                        // still has a candidate.
                        if (playableMaps.Count > 1 && Game.gameConfiguration.mapPoolParams.removeMapFromMapPool)
                            playableMaps.RemoveAt(randomMapIndex);
                    }
                    // Otherwise reuse the map lot
                    else
                    {
                        newMapID = mapLot;
                    }

                    if (mapCount > 0)
                    {
                        mapPool.Add(newMapID);
                        --mapCount;
                    }
                }
            }

            return mapPool.ToArray();
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class TutorialLevel
    {
        [JsonProperty]
        public int levelId;

        [JsonProperty]
        public string spawnAs;

        [JsonProperty]
        public string winConditionTitle;

        [JsonProperty]
        public List<GameState.WinCondition> winConditions;

        /// <summary>
        /// Stays null until a lookup succeeds; if no level has this id, the scan repeats on every
        /// get.
        /// </summary>
        private Level _level;
        public Level level
        {
            get
            {
                if (_level == null)
                {
                    foreach (Level level in Game.gameConfiguration.levels)
                    {
                        if (this.levelId == level.id)
                        {
                            _level = level;
                            break;
                        }
                    }
                }

                return _level;
            }
        }

        /// <summary>
        /// Returns the configuration list itself, whose order defines the tutorial sequence.
        /// </summary>
        public static List<TutorialLevel> TutorialLevels()
        {
            return Game.gameConfiguration.tutorialLevels;
        }

        public static TutorialLevel TutorialLevelWithLevelID(int levelId)
        {
            foreach (TutorialLevel tutorialLevel in TutorialLevels())
            {
                if (levelId == tutorialLevel.levelId)
                {
                    return tutorialLevel;
                }
            }

            return null;
        }

        /// <summary>
        /// Indexing [0] throws ArgumentOutOfRangeException when no tutorial levels are configured.
        /// </summary>
        public static TutorialLevel FirstTutorialLevel()
        {
            return TutorialLevels()[0];
        }

        /// <summary>
        /// Matches by levelId, not by reference. With ids [a,b,c], b gives c, while c or an unknown
        /// id gives null.
        /// </summary>
        public static TutorialLevel NextTutorialLevel(TutorialLevel currentTutorialLevel)
        {
            TutorialLevel nextTutorialLevel = null;
            List<TutorialLevel> tutorialLevels = TutorialLevels();
            int index = -1;
            for (int i = 0; i < tutorialLevels.Count; ++i)
            {
                if (tutorialLevels[i].levelId == currentTutorialLevel.levelId)
                {
                    index = i;
                    break;
                }
            }

            if (index != -1 && index + 1 < tutorialLevels.Count())
            {
                index++;
                nextTutorialLevel = tutorialLevels[index];
            }

            return nextTutorialLevel;
        }
    }
}
