using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using FENLEVIA;
using FENLEVIA.Logic;
using Object = UnityEngine.Object;

namespace Example
{
    /// <summary>
    /// Settings the host may change; null keeps the engine's default.
    /// </summary>
    public class Settings
    {
        public string prefsFile, language, platform, crosspromo;
    }

    /// <summary>
    /// Plays Unity's part: starts the game's start object, runs frames and delivers input the way the
    /// event system would. Methods that can fail return a message line, or null when done.
    /// </summary>
    public class Driver
    {
        static readonly string defPrefs = Host.prefsFile, defWww = Host.wwwFolder;
        static readonly FieldInfo slotPos = typeof(Shape).GetField("originalLocalPos", BindingFlags.Instance | BindingFlags.NonPublic);
        static Driver current;

        /// <summary>Every Debug line since Start.</summary>
        public readonly List<string> log = new List<string>();

        public static Driver Start(Settings s)
        {
            if (current != null) { Host.Logged -= current.log.Add; }
            Host.Reset();
            Host.prefsFile = s.prefsFile ?? defPrefs;
            Host.wwwFolder = s.crosspromo ?? defWww;
            // Unknown names (e.g. a locale in LANGUAGE) keep the default.
            if (Enum.TryParse(s.language, true, out SystemLanguage lang)) { Application.systemLanguage = lang; }
            if (Enum.TryParse(s.platform == "iOS" ? "IPhonePlayer" : s.platform, true, out RuntimePlatform p)) { Application.platform = p; }
            current = new Driver();
            Host.Logged += current.log.Add;
            // What Unity does when it loads the first scene.
            new GameObject("GameMain").AddComponent<GameMain>();
            Frames(5);
            return current;
        }

        static void Frames(int n)
        {
            for (int i = 0; i < n; i++) { Host.Frame(); }
        }

        /// <summary>Runs one command line; returns what it prints (null for nothing).</summary>
        public string Run(string line)
        {
            string[] a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0) { return null; }
            switch (a[0] + a.Length)
            {
                case "wait2": Wait(float.Parse(a[1], System.Globalization.CultureInfo.InvariantCulture)); return null;
                case "press2": return Press(a[1]);
                case "toggle3": return Toggle(a[1], a[2] == "on");
                case "drag4": return Drag(int.Parse(a[1]), int.Parse(a[2]), int.Parse(a[3]));
                case "tap2": return Tap(int.Parse(a[1]));
                case "back1": Back(); return null;
                case "pause2": Pause(a[1] == "on"); return null;
                case "board1": return Board();
            }
            return "unknown command: " + line;
        }

        public void Wait(float seconds) { Host.Run(seconds); }

        public void Back()
        {
            Host.KeyDown(KeyCode.Escape);
            Host.Frame();
        }

        public void Pause(bool on)
        {
            Host.SendApplicationPause(on);
            Host.Frame();
        }

        /// <summary>Pointer down, up and click on the named Button, as a tap on it would.</summary>
        public string Press(string name)
        {
            Button b = Find<Button>(name, out string fail);
            if (b == null) { return "press " + name + fail; }
            Send<IPointerDownHandler>(b.gameObject, h => h.OnPointerDown(new PointerEventData()));
            Host.Frame();
            Send<IPointerUpHandler>(b.gameObject, h => h.OnPointerUp(new PointerEventData()));
            bool interactable = b.interactable;
            for (Transform t = b.transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>()) { interactable &= g.interactable; }
            }
            if (interactable) { b.onClick.Invoke(); }
            Host.Frame();
            return interactable ? null : "press " + name + ": not interactable";
        }

        public string Toggle(string name, bool on)
        {
            Toggle t = Find<Toggle>(name, out string fail);
            if (t == null) { return "toggle " + name + fail; }
            t.isOn = on;
            Host.Frame();
            return null;
        }

        /// <summary>Drags the piece in the slot until its cell grid's top-left sits over board cell x (column), y (row), then releases it.</summary>
        public string Drag(int slot, int x, int y)
        {
            Shape s = Piece(slot);
            if (s == null) { return "drag " + slot + ": no piece"; }
            // Over the centre of the cells the piece must cover, nudged right and up so that for an even
            // width or height GetCloseBoardBlockMinPos picks x and y as the first column and row.
            Hold(s, x + (s.blockArr.GetLength(0) - 1) / 2f, y + (s.blockArr.GetLength(1) - 1) / 2f, 1, 1);
            Send<IPointerUpHandler>(s.gameObject, h => h.OnPointerUp(new PointerEventData()));
            Frames(5);
            return null;
        }

        /// <summary>
        /// Presses the piece and drags it until its centre is over board point (x, y), in cells, plus
        /// (dx, dy) pixels; the finger stays down.
        /// </summary>
        public static void Hold(Shape s, float x, float y, float dx, float dy)
        {
            GameBoard board = Object.FindObjectOfType<InGameController>().gameBoard;
            Vector2 p0 = board.GetBoardTrsPosByPos(new IntVec2(0, 0)), step = board.GetBoardTrsPosByPos(new IntVec2(1, 1)) - p0;
            Vector3 from = s.transform.position;
            Host.mousePosition = from;
            Send<IPointerDownHandler>(s.gameObject, h => h.OnPointerDown(new PointerEventData()));
            Host.Frame();
            // A first small move starts the drag; the piece then floats above the finger.
            Host.mousePosition = from += new Vector3(0, 5, 0);
            Host.Frame();
            Vector3 to = new Vector3(p0.x + x * step.x + dx, p0.y + y * step.y + dy, 0) - (s.transform.position - from);
            for (int i = 1; i <= 10; i++)
            {
                Host.mousePosition = from + (to - from) * (i / 10f);
                Host.Frame();
            }
            Host.Frame();
        }

        /// <summary>Pointer down and up on the piece without moving: rotates it.</summary>
        public string Tap(int slot)
        {
            Shape s = Piece(slot);
            if (s == null) { return "tap " + slot + ": no piece"; }
            Host.mousePosition = s.transform.position;
            Send<IPointerDownHandler>(s.gameObject, h => h.OnPointerDown(new PointerEventData()));
            Host.Frame();
            Send<IPointerUpHandler>(s.gameObject, h => h.OnPointerUp(new PointerEventData()));
            Frames(5);
            return null;
        }

        /// <summary>The screen's stand-in: board rows, score and goods, the pieces in the slots.</summary>
        public string Board()
        {
            var sb = new StringBuilder();
            var scenes = Object.FindObjectOfType<GameSceneManager>();
            var ctrl = Object.FindObjectOfType<InGameController>();
            var user = GameDataManager2.userInfo_Cache;
            string goods = "coins " + user.coin.val + "  stars " + user.star.val;
            if (scenes.currSceneType != SceneType.InGameScene)
            {
                return goods + "\n(board not shown)";
            }
            for (int y = 0; y < 8; y++)
            {
                for (int x = 0; x < 8; x++)
                {
                    OnBoardBlock b = ctrl.gameBoard.GetBlockByOnBoard(new IntVec2(x, y));
                    // A layer block's first clear leaves a normal block behind in the same object.
                    sb.Append(b == null ? '.' : (b is IDisruptSpecialBlock l ? l.savingBlockType : b.blockType).ToString()[0]);
                }
                sb.Append('\n');
            }
            sb.Append("score " + InGameData.Instance.score + "  " + goods + "\npieces");
            for (int i = 0; i < 3; i++)
            {
                Shape s = Piece(i);
                sb.Append("  " + i + ":");
                if (s == null) { sb.Append('-'); continue; }
                sb.Append(s.shapeID + " ");
                for (int r = 0; r < s.blockArr.GetLength(1); r++)
                {
                    if (r > 0) { sb.Append('/'); }
                    for (int c = 0; c < s.blockArr.GetLength(0); c++) { sb.Append(s.blockArr[c, r] == null ? '.' : '#'); }
                }
            }
            return sb.ToString();
        }

        /// <summary>The piece whose home slot is left (0), middle (1) or right (2).</summary>
        static Shape Piece(int slot)
        {
            foreach (Shape s in Object.FindObjectOfType<InGameController>().shapeGenerator.shapeList)
            {
                float x = ((Vector2)slotPos.GetValue(s)).x;
                if ((x < -1 ? 0 : x > 1 ? 2 : 1) == slot) { return s; }
            }
            return null;
        }

        /// <summary>
        /// An active component on a GameObject of that name that can receive a raycast: every
        /// CanvasGroup up the parent chain blocks raycasts.
        /// </summary>
        static T Find<T>(string name, out string fail) where T : Component
        {
            fail = ": not found";
            foreach (T c in Object.FindObjectsOfType<T>())
            {
                if (c.name != name || !c.gameObject.activeInHierarchy) { continue; }
                fail = ": not clickable";
                bool hit = true;
                for (Transform t = c.transform; t != null; t = t.parent)
                {
                    foreach (CanvasGroup g in t.GetComponents<CanvasGroup>()) { hit &= g.blocksRaycasts; }
                }
                if (hit) { return c; }
            }
            return null;
        }

        /// <summary>Like ExecuteEvents.ExecuteHierarchy: the first object up the chain with a handler gets it.</summary>
        static void Send<T>(GameObject go, Action<T> call) where T : class
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                bool any = false;
                foreach (MonoBehaviour m in t.GetComponents<MonoBehaviour>())
                {
                    if (m is T h && m.enabled) { call(h); any = true; }
                }
                if (any) { return; }
            }
        }
    }
}
