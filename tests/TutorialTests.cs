using System.IO;
using System.Linq;
using Example;
using FENLEVIA;
using FENLEVIA.Logic;
using FENLEVIA.Tutorial;
using FENLEVIA.Util;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class TutorialTests
    {
        static TutorialStep[] Steps()
        {
            return FastJson.Deserialize<TutorialData>(File.ReadAllText(Path.Combine(Host.resourcesFolder, "TutorialData.json"))).steps;
        }

        /// <summary>The step's board as the driver prints it: rows top to bottom, 'N' where the data holds a shape id.</summary>
        static string[] Rows(TutorialStep step)
        {
            return step.board.Select(r => new string(r.Select(id => id == 0 ? '.' : 'N').ToArray())).ToArray();
        }

        static bool PopupOpen()
        {
            return Singleton<PopupManager>.Instance.popupStack.Contains(PopupType.TutorialPopup);
        }

        static float GroupAlpha(int step)
        {
            return GameObject.Find("TutorialStep" + step).GetComponent<CanvasGroup>().alpha;
        }

        static void DragTaughtPiece(Driver d, TutorialStep step)
        {
            Assert.Null(d.Drag(step.piece, step.openCells.Min(c => c.x), step.openCells.Min(c => c.y)));
        }

        /// <summary>A normal round: tutorial over and saved, popup closed, empty board, free pieces.</summary>
        static void AssertNormalRound(Driver d, string prefs)
        {
            Assert.False(PopupOpen());
            Assert.False(Game.Saved<UserInfo>(prefs, DataType.UserInfo).isFirstTutorial.val);
            Assert.False(Game.Ctrl().gameBoard.isTutorial);
            Assert.Equal(Game.EmptyBoard, Game.Rows(d));
            Assert.Equal(3, Game.Ctrl().shapeGenerator.shapeList.Count);
            // The board is unlocked again: a piece lands.
            Assert.Null(d.Drag(0, 0, 0));
            Assert.NotEqual(Game.EmptyBoard, Game.Rows(d));
        }

        [Fact]
        public void FirstPlayShowsTutorialWithTheDataLayout()
        {
            TutorialStep first = Steps()[0];
            Driver d = Game.Play(null);

            Assert.Contains("SHOW PopUP: TutorialPopup", d.log);
            Assert.True(PopupOpen());
            Assert.Equal(1f, GroupAlpha(0));
            Assert.True(Game.Ctrl().gameBoard.isTutorial);
            // Rows and columns as in the data file (a transposed layout differs).
            Assert.Equal(Rows(first), Game.Rows(d));
            Assert.Equal(first.shapes, Game.Ctrl().shapeGenerator.shapeList.Select(s => s.shapeID).ToArray());
        }

        [Fact]
        public void LandingAndRotatingWalksToNormalRound()
        {
            TutorialStep[] steps = Steps();
            string prefs = Game.NewPrefs();
            Driver d = Game.Play(prefs);

            DragTaughtPiece(d, steps[0]);
            // The landed piece completes the lines the step teaches to clear.
            Assert.Equal(Game.EmptyBoard, Game.Rows(d));
            d.Wait(1f);
            Assert.Equal(Rows(steps[1]), Game.Rows(d));
            Assert.Equal(steps[1].shapes, Game.Ctrl().shapeGenerator.shapeList.Select(s => s.shapeID).ToArray());
            Assert.Equal(0f, GroupAlpha(0));
            Assert.Equal(1f, GroupAlpha(1));

            // The rotate step waits for its turns.
            d.Wait(2f);
            Assert.True(PopupOpen());
            for (int i = 0; i < steps[1].rotateCount - 1; i++)
            {
                Assert.Null(d.Tap(steps[1].piece));
                d.Wait(1f);
                Assert.True(Game.Ctrl().gameBoard.isTutorial);
            }
            Assert.Null(d.Tap(steps[1].piece));
            d.Wait(1.5f);

            AssertNormalRound(d, prefs);
        }

        [Fact]
        public void TappingThePopupSkipsToNormalRound()
        {
            string prefs = Game.NewPrefs();
            Driver d = Game.Start(prefs);
            Assert.Null(d.Press("PlayButton"));
            // Tapped while the popup still animates in.
            d.Wait(0.2f);
            Assert.Null(d.Press("TutorialButton"));
            d.Wait(1.5f);

            AssertNormalRound(d, prefs);
        }

        [Fact]
        public void NextStartGoesStraightToNormalRound()
        {
            string prefs = Game.NewPrefs();
            Game.StartRound(prefs);
            Driver d = Game.Play(prefs);

            Assert.DoesNotContain("SHOW PopUP: TutorialPopup", d.log);
            AssertNormalRound(d, prefs);
        }

        [Fact]
        public void StepCountsOnlyTheTaughtMoveOnTheOpenCells()
        {
            TutorialStep first = Steps()[0];
            Driver d = Game.Play(null);
            string[] rows = Game.Rows(d);
            int other = first.piece == 2 ? 0 : 2;

            // The taught piece does not turn, the others do not move, locked cells refuse the drop.
            Assert.Null(d.Tap(first.piece));
            Assert.Null(d.Tap(other));
            Assert.Null(d.Drag(other, first.openCells.Min(c => c.x), first.openCells.Min(c => c.y)));
            Assert.Null(d.Drag(first.piece, 0, 0));
            d.Wait(1f);

            Assert.Equal(rows, Game.Rows(d));
            Assert.Equal(3, Game.Ctrl().shapeGenerator.shapeList.Count);
            Assert.Equal(0, InGameData.Instance.currTutoRotateCnt);
            Assert.Equal(0, Game.Ctrl().gameBoard.tutoDragCount);
        }

        [Fact]
        public void LeavingTheTutorialReplaysItFromTheFirstStep()
        {
            TutorialStep[] steps = Steps();
            string prefs = Game.NewPrefs();
            Driver d = Game.Play(prefs);
            DragTaughtPiece(d, steps[0]);
            d.Wait(1f);

            // The first back closes the popup, the second leaves the round.
            d.Back();
            d.Wait(0.5f);
            d.Back();
            d.Wait(1f);
            Assert.True(Game.Saved<UserInfo>(prefs, DataType.UserInfo).isFirstTutorial.val);
            Assert.Null(d.Press("PlayButton"));
            d.Wait(1.5f);

            Assert.True(PopupOpen());
            Assert.Equal(1f, GroupAlpha(0));
            Assert.Equal(0f, GroupAlpha(1));
            Assert.Equal(Rows(steps[0]), Game.Rows(d));
            // The pieces reused from the left step are locked again: none turns.
            for (int i = 0; i < 3; i++) { Assert.Null(d.Tap(i)); }
            Assert.Equal(0, InGameData.Instance.currTutoRotateCnt);
        }
    }
}
