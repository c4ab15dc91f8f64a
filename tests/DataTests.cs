/*
 * Checks saving and loading of player data, the shape generator's draws, the special-block line
 * cycle, shape rotation, dictionary serialization and console logging. Data tests start the game
 * on a fresh or hand-edited prefs JSON file. They compare the caches in GameDataManager2 and the
 * saved records with CommonSetting values. Generator tests load a round with a chosen cleared-line
 * count, then redraw hands with InitShapeGenerator under a fixed Random seed. The last tests call
 * GameUtil, Serialization and ConsoleProDebug directly, with no game started.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FENLEVIA;
using FENLEVIA.Logic;
using FENLEVIA.Sdb;
using FENLEVIA.Util;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class DataTests
    {
        /// <summary>
        /// The prefs file is one JSON object whose values are the records, each stored as a JSON
        /// string of its own.
        /// </summary>
        static JObject Prefs(string file) { return JObject.Parse(File.ReadAllText(file)); }

        /// <summary>A first start, then the saved data changed by hand: 777 coins, no sound settings, 4 ended games, score 42.</summary>
        static string ChangedProfile()
        {
            string prefs = Game.NewPrefs();
            // The first start writes default records into the file, which are then edited below.
            Game.Start(prefs);
            JObject all = Prefs(prefs);
            JObject user = JObject.Parse((string)all["UserInfo"]);
            user["coin"]["val"] = 777;
            // Removing userSoundInfo leaves a record with a missing field, so the next load must
            // fill it from defaults.
            user.Remove("userSoundInfo");
            all["UserInfo"] = user.ToString();
            JObject ad = JObject.Parse((string)all["AdInfo"]);
            ad["gameEndCount"]["val"] = 4;
            all["AdInfo"] = ad.ToString();
            JObject situation = JObject.Parse((string)all["GameSituation"]);
            situation["inGameData"]["currScore"] = 42;
            all["GameSituation"] = situation.ToString();
            File.WriteAllText(prefs, all.ToString());
            return prefs;
        }

        [Fact]
        public void FirstStartWritesDefaultProfileAdInfoAndSituation()
        {
            string prefs = Game.NewPrefs();
            Game.Start(prefs);
            CommonSetting setting = SdbInstance<CommonSetting>.Get();

            UserInfo user = Game.Saved<UserInfo>(prefs, DataType.UserInfo);
            Assert.Equal(setting.beginCoin, user.coin.val);
            Assert.Equal(setting.beginStar, user.star.val);
            Assert.Equal(setting.initCharcterType, user.currCharacterType.val);
            Assert.Equal(new[] { setting.initCharcterType }, user.haveCharacterList);
            Assert.True(user.userSoundInfo.bgmOn && user.userSoundInfo.sfxOn);
            Assert.Equal(0, Game.Saved<AdInfo>(prefs, DataType.AdInfo).gameEndCount.val);
            GameSituation situation = Game.Saved<GameSituation>(prefs, DataType.GameSituation);
            // Cast flattens the two-dimensional board, so 64 empty cells means the whole 8 x 8
            // board starts empty.
            Assert.Equal(64, situation.boardData.Cast<SaveBlockData>().Count(b => b.onBlockType == OnBlockType.None));
            Assert.Equal(5, situation.inGameData.leftChangeItemCount);
        }

        [Fact]
        public void SecondStartLoadsSavedDataAndFillsMissingFieldsFromDefaults()
        {
            string prefs = ChangedProfile();
            Game.Start(prefs);
            Assert.Equal(777, GameDataManager2.userInfo_Cache.coin.val);
            Assert.Equal(4, GameDataManager2.adInfo_Cache.gameEndCount.val);
            // userSoundInfo was removed from the file, so bgmOn comes from the defaults.
            Assert.True(GameDataManager2.userInfo_Cache.userSoundInfo.bgmOn);
            Assert.Equal(42, GameDataManager2.gameSituation_Cache.inGameData.currScore);
        }

        [Fact]
        public void IsResetWipesSavedData()
        {
            string prefs = ChangedProfile();
            CommonSetting setting = SdbInstance<CommonSetting>.Get();
            // CommonSetting is shared across tests, so the finally block turns isReset off again
            // whether or not the start throws.
            setting.isReset = true;
            try
            {
                Game.Start(prefs);
            }
            finally
            {
                setting.isReset = false;
            }
            Assert.Equal(setting.beginCoin, GameDataManager2.userInfo_Cache.coin.val);
            Assert.Equal(0, GameDataManager2.adInfo_Cache.gameEndCount.val);
            // The wipe reaches the file as well: its coin is beginCoin again, not 777.
            Assert.Equal(setting.beginCoin, Game.Saved<UserInfo>(prefs, DataType.UserInfo).coin.val);
        }

        /// <summary>A saved round on the given board with no pieces and breakLine cleared lines; returns its generator.</summary>
        static ShapeGenerator Generator(string[] rows, int breakLine)
        {
            string prefs = Game.SavedRound(rows, new int[0]);
            // Change edits the store SavedRound just wrote, so Play loads the round with this line
            // count.
            Game.Change<GameSituation>(DataType.GameSituation, s => s.inGameData.breakLineCount = breakLine);
            Game.Play(prefs);
            return Game.Ctrl().shapeGenerator;
        }

        /// <summary>Draws fresh hands with the given ignore list; returns the shape ids of each hand.</summary>
        static List<int[]> Hands(ShapeGenerator gen, int count, IEnumerable<int> ignore)
        {
            var hands = new List<int[]>();
            for (int i = 0; i < count; i++)
            {
                // Each hand is drawn after Release, from an empty saved-shape array and a fresh
                // copy of the ignore list.
                gen.Release();
                gen.InitShapeGenerator(new SaveShapeData[0], new List<int>(ignore));
                hands.Add(gen.shapeList.Select(s => s.shapeID).ToArray());
            }
            return hands;
        }

        [Fact]
        public void ShapeDrawIsWeightedByFrequencyAmongUnlockedShapesNotIgnored()
        {
            // At 10 lines ids 0..10 are drawable (11 needs 20); all of them but 2 (frequency 1.0)
            // and 9 (0.5) are ignored.
            ShapeGenerator gen = Generator(Game.EmptyBoard, 10);
            // A fixed seed makes the 200 hands the same on every run, so the ratio bound is
            // stable.
            Random.InitState(5);
            int[] ids = Hands(gen, 200, Enumerable.Range(0, 11).Except(new[] { 2, 9 })).SelectMany(h => h).ToArray();
            Assert.All(ids, id => Assert.Contains(id, new[] { 2, 9 }));
            // Weights 1.0 and 0.5 give shape 2 an expected share of 1 / 1.5, about 0.667, inside
            // 0.6 to 0.73.
            Assert.InRange(ids.Count(id => id == 2) / (double)ids.Length, 0.6, 0.73);
        }

        [Fact]
        public void OverlapIgnoredShapeComesOncePerHandAndIsIgnoredInTheNext()
        {
            // Only 0 (in ignoreOverlapIDs) and 4 are drawable.
            ShapeGenerator gen = Generator(Game.EmptyBoard, 0);
            Random.InitState(5);
            // Every id from 0 to 7 except 0 and 4 is ignored.
            var ignore = Enumerable.Range(0, 8).Except(new[] { 0, 4 }).ToArray();
            bool seen = false;
            for (int i = 0; i < 60; i++)
            {
                int[] hand = Hands(gen, 1, ignore)[0];
                Assert.True(hand.Count(id => id == 0) <= 1);
                seen |= hand.Contains(0);
                // After a hand holding shape 0, blockIgnoreList holds just 0; after one without
                // it, the list is empty.
                Assert.Equal(hand.Contains(0) ? new List<int> { 0 } : new List<int>(), gen.blockIgnoreList);
            }
            // Over 60 seeded hands shape 0 must come up, so the checks above are not empty.
            Assert.True(seen);
        }

        [Theory]
        [InlineData("NNNNNNN.", false)] // only the 1x1 fits, and it is in ignoreBlockIDs
        [InlineData("NNNNNN..", true)] // a 1x2 fits
        public void IgnoredBlockIdsNeverCountAsLandable(string lastRow, bool canLand)
        {
            // Seven full rows, then the given last row: one free cell, or two side by side.
            string[] rows = Enumerable.Repeat("NNNNNNNN", 7).Append(lastRow).ToArray();
            Assert.Equal(canLand, Generator(rows, 0).IsHaveCanLandShapeData());
        }

        [Theory]
        [InlineData(7, 0, false, 0)] // below the first tier
        [InlineData(8, 0, true, 14)] // first tier
        [InlineData(30, 0, true, 34)] // the last tier and past it
        [InlineData(20, 21, false, 21)] // waits for the next spawn line
        public void SpecialBlockSpawnsByLineTier(int cleared, int next, bool spawn, int nextAfter)
        {
            // Two tiers: from 8 lines the step is 6, from 30 lines it is 4; min equals max, so
            // steps are fixed. At 8 cleared, next 0 becomes 8 + 6 = 14; at 30 it becomes 30 + 4 =
            // 34. At 7 nothing spawns and next stays 0; at 20 with next 21 it waits and stays 21.
            var cycle = new RandomLineCycle { requireLine = new[] { 8, 30 }, cycleRandMinLine = new[] { 6, 4 }, cycleRandMaxLine = new[] { 6, 4 }, nextClearedLine = next };
            Assert.Equal(spawn, GameUtil.IsSpawnSpecialBlock(cycle, cleared));
            Assert.Equal(nextAfter, cycle.nextClearedLine);
        }

        [Fact]
        public void SpecialBlockCycleDrawsWithinMinAndMax()
        {
            // One tier from 0 lines, with each step drawn between 3 and 5.
            var cycle = new RandomLineCycle { requireLine = new[] { 0 }, cycleRandMinLine = new[] { 3 }, cycleRandMaxLine = new[] { 5 } };
            var gaps = new HashSet<int>();
            for (int i = 0; i < 100; i++)
            {
                int line = cycle.nextClearedLine;
                Assert.True(GameUtil.IsSpawnSpecialBlock(cycle, line));
                // A spawn happens exactly at nextClearedLine, and the gap to the new value is
                // recorded.
                gaps.Add(cycle.nextClearedLine - line);
            }
            // Over 100 draws the gaps are exactly 3, 4 and 5, so both bounds are reached.
            Assert.Equal(new[] { 3, 4, 5 }, gaps.OrderBy(g => g));
        }

        static string Text(ArrayLayout a)
        {
            // Each row becomes # for set cells and . for empty ones, with rows joined by /.
            return string.Join("/", a.rows.Select(r => string.Concat(r.row.Select(c => c ? '#' : '.'))));
        }

        [Fact]
        public void RotateToRightTurnsShapeClockwiseThroughLayoutConversions()
        {
            ArrayLayout l = SdbInstance<ShapeArray>.Get().shapes[6].shapeArr;
            Assert.Equal("#./#./##", Text(l));
            bool[,] grid = GameUtil.ArrLayoutToBoolArray(l);
            // The grid is indexed [x, y]: x = 1, y = 2 is the set bottom-right cell, and x = 1, y
            // = 0 is the empty top-right one.
            Assert.True(grid[1, 2] && !grid[1, 0]);
            ArrayLayout turned = GameUtil.BoolArrayToArrLayout(GameUtil.RotateToRightArray(grid));
            // A clockwise turn swaps the sizes: 2 wide by 3 high becomes 3 wide by 2 high.
            Assert.Equal((3, 2), (turned.width, turned.height));
            Assert.Equal("###/#..", Text(turned));
            // grid is still unturned here, so four more turns must give back the starting shape.
            for (int i = 0; i < 4; i++) { grid = GameUtil.RotateToRightArray(grid); }
            Assert.Equal("#./#./##", Text(GameUtil.BoolArrayToArrLayout(grid)));
        }

        [Fact]
        public void SerializationKeepsPairsThroughSerializeCallbacks()
        {
            var dic = new Dictionary<string, int> { { "a", 1 }, { "b", 2 } };
            var s = new Serialization<string, int>(dic);
            s.OnBeforeSerialize();
            dic.Remove("a");
            dic["c"] = 3;
            s.OnAfterDeserialize();
            // OnBeforeSerialize captured a and b, and the later edits to dic do not show in the
            // rebuilt dictionary.
            Assert.Equal(new Dictionary<string, int> { { "a", 1 }, { "b", 2 } }, s.ToDictionary());
        }

        [Fact]
        public void ConsoleProDebugWritesFilterAndWatchCommands()
        {
            var lines = new List<string>();
            Host.Logged += lines.Add;
            try
            {
                ConsoleProDebug.LogToFilter("hello", "Board");
                ConsoleProDebug.Watch("score", "10");
            }
            finally
            {
                // The handler is removed in finally so later tests do not add to this list.
                Host.Logged -= lines.Add;
            }
            // Each message is followed by a newline and a CPAPI JSON command naming the filter or
            // watch; a watch line reads name : value.
            Assert.Equal(new[] {
                "hello\nCPAPI:{\"cmd\":\"Filter\" \"name\":\"Board\"}",
                "score : 10\nCPAPI:{\"cmd\":\"Watch\" \"name\":\"score\"}" }, lines);
        }
    }
}
