using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Example;
using FENLEVIA;
using FENLEVIA.Logic;
using FENLEVIA.Util;
using UnityEngine;
using Xunit;

// The game keeps statics (singletons, caches): tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the game through the example's driver, each test with its own PlayerPrefs file.
    /// </summary>
    static class Game
    {
        public static readonly string[] EmptyBoard = Enumerable.Repeat("........", 8).ToArray();

        public static string NewPrefs()
        {
            string path = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".json");
            File.Delete(path);
            return path;
        }

        public static Driver Start(string prefs = null, string language = null, string platform = null, string crosspromo = null)
        {
            Driver d = Driver.Start(new Settings { prefsFile = prefs ?? NewPrefs(), language = language, platform = platform, crosspromo = crosspromo });
            d.Wait(3);
            // The downloaded cross-promotion interstitial shows on every start.
            d.Press("InterCloseButton");
            d.Wait(0.5f);
            return d;
        }

        /// <summary>Title, then play.</summary>
        public static Driver Play(string prefs)
        {
            Driver d = Start(prefs);
            Assert.Null(d.Press("PlayButton"));
            d.Wait(1.5f);
            return d;
        }

        public static InGameController Ctrl()
        {
            return UnityEngine.Object.FindObjectOfType<InGameController>();
        }

        /// <summary>The board's rows as the driver prints them, top to bottom.</summary>
        public static string[] Rows(Driver d)
        {
            return d.Board().Split('\n').Take(8).ToArray();
        }

        /// <summary>Title, play, and past the first-play tutorial (tapped away) into a normal round.</summary>
        public static Driver StartRound(string prefs = null)
        {
            Driver d = Play(prefs);
            d.Press("TutorialButton");
            d.Wait(1.5f);
            return d;
        }

        /// <summary>A record as the game saved it in the PlayerPrefs file.</summary>
        public static T Saved<T>(string prefs, DataType key)
        {
            return FastJson.Deserialize<T>(JsonDocument.Parse(File.ReadAllText(prefs)).RootElement.GetProperty(key.ToString()).GetString());
        }

        /// <summary>Changes a record in the PlayerPrefs store that SavedRound last wrote.</summary>
        public static void Change<T>(DataType key, Action<T> change)
        {
            T record = FastJson.Deserialize<T>(PlayerPrefs.GetString(key.ToString()));
            change(record);
            PlayerPrefs.SetString(key.ToString(), FastJson.Serialize(record));
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Writes a saved round (board rows top to bottom: '.' empty, 'N' normal, 'B' boom, 'L' layer;
        /// pieces by shape id) and a profile past the tutorial, so the next start continues it.
        /// </summary>
        public static string SavedRound(string[] rows, int[] pieces, int coins = 100)
        {
            string prefs = NewPrefs();
            Host.Reset();
            Host.prefsFile = prefs;
            var setting = SdbInstance<FENLEVIA.Sdb.CommonSetting>.Get();
            var user = new UserInfo(coins, 0, setting.initCharcterType);
            user.isFirstTutorial.val = false;
            var situation = new GameSituation();
            situation.ResetGameSituation(5);
            for (int y = 0; y < rows.Length; y++)
            {
                for (int x = 0; x < rows[y].Length; x++)
                {
                    char c = rows[y][x];
                    if (c == '.') { continue; }
                    situation.boardData[x, y].onBlockType = c == 'B' ? OnBlockType.BoomBlock : c == 'L' ? OnBlockType.LayerBlock2 : OnBlockType.NormalBlock;
                    situation.boardData[x, y].shapeID = 1;
                }
            }
            var shapes = SdbInstance<FENLEVIA.Sdb.ShapeArray>.Get().shapes;
            situation.shapeDatas = pieces.Select(id => Piece(shapes[id].shapeArr, id)).ToArray();
            PlayerPrefs.SetString(DataType.UserInfo.ToString(), FastJson.Serialize(user));
            PlayerPrefs.SetString(DataType.GameSituation.ToString(), FastJson.Serialize(situation));
            PlayerPrefs.Save();
            return prefs;
        }

        static SaveShapeData Piece(FENLEVIA.Sdb.ArrayLayout layout, int id)
        {
            var piece = new SaveShapeData { shapeID = id, blockArr = FENLEVIA.Util.GameUtil.ArrLayoutToBoolArray(layout) };
            foreach (bool cell in piece.blockArr) { if (cell) { piece.onBlockTypes.Add(OnBlockType.NormalBlock); } }
            return piece;
        }
    }
}
