using System;
using System.Collections;
using UnityEngine;
using FENLEVIA.Logic;
using FENLEVIA.UI;
using FENLEVIA.Util;

namespace FENLEVIA.Tutorial
{
    /// <summary>
    /// One step of Resources/TutorialData: board rows of shape ids (0 is empty), the pieces' shape
    /// ids, the piece that may move and what it teaches (Drag: land it on openCells; Rotate: turn
    /// it rotateCount times).
    /// </summary>
    [Serializable]
    public class TutorialStep
    {
        public int[][] board;
        public int[] shapes;
        public int piece;
        public ShapeLockType teach;
        public int rotateCount;
        public IntVec2[] openCells;
    }

    [Serializable]
    public class TutorialData
    {
        public TutorialStep[] steps;
    }

    /// <summary>
    /// Plays the first-play tutorial on the in-game board: each step shows its TutorialPopup group
    /// and layout and waits until the piece has landed or turned as asked. After the last step, or
    /// a tap on the popup, isFirstTutorial is saved as false and OnTutorialEnd starts a normal round.
    /// </summary>
    public class FirstPlayTutorial
    {
        private MonoBehaviour runner;
        private GameBoard gameBoard;
        private ShapeGenerator shapeGenerator;
        private Action OnTutorialEnd;
        private TutorialStep[] steps;
        private TutorialPopup popup;
        private Coroutine stepRoutine;

        public FirstPlayTutorial(MonoBehaviour runner, GameBoard gameBoard, ShapeGenerator shapeGenerator, Action OnTutorialEnd)
        {
            this.runner = runner;
            this.gameBoard = gameBoard;
            this.shapeGenerator = shapeGenerator;
            this.OnTutorialEnd = OnTutorialEnd;
            steps = FastJson.Deserialize<TutorialData>(Resources.Load<TextAsset>("TutorialData").text).steps;
        }

        public void StartTutorial()
        {
            popup = Singleton<PopupManager>.Instance.GetPopup(PopupType.TutorialPopup) as TutorialPopup;
            popup.OnSkipPopup = EndTutorial;
            Singleton<PopupManager>.Instance.ShowPopup(PopupType.TutorialPopup);
            stepRoutine = runner.StartCoroutine(StepRoutine());
        }

        /// <summary>
        /// Leaves the board empty and unlocked without ending the tutorial (the round is left).
        /// </summary>
        public void StopTutorial()
        {
            if (stepRoutine != null)
            {
                runner.StopCoroutine(stepRoutine);
                stepRoutine = null;
            }
            popup.OnSkipPopup = delegate { };
            ReleaseLayout();
        }

        private IEnumerator StepRoutine()
        {
            for (int i = 0; i < steps.Length; i++)
            {
                if (i > 0)
                {
                    popup.NextTutorial();
                    ReleaseLayout();
                }
                SetLayout(steps[i]);

                while (!IsStepDone(steps[i]))
                {
                    yield return null;
                }
                // The landed or turned piece stays in view for a moment before the next layout.
                yield return new WaitForSeconds(0.5f);
            }
            stepRoutine = null;
            EndTutorial();
        }

        private void SetLayout(TutorialStep step)
        {
            var board = new int[step.board[0].Length, step.board.Length];
            for (int y = 0; y < step.board.Length; y++)
            {
                for (int x = 0; x < step.board[y].Length; x++)
                {
                    board[x, y] = step.board[y][x];
                }
            }
            gameBoard.InitForTutorial(board, null);
            gameBoard.AllLockBoard(step.openCells, false);
            gameBoard.tutoDragCount = 0;
            InGameData.Instance.currTutoRotateCnt = 0;

            shapeGenerator.InitForTutorial(step.shapes);
            shapeGenerator.SetLockShapes(ShapeLockType.All, false);
            shapeGenerator.SetLockShapes(step.teach, true, step.piece);
        }

        private bool IsStepDone(TutorialStep step)
        {
            if (step.teach == ShapeLockType.Rotate)
            {
                return InGameData.Instance.currTutoRotateCnt >= step.rotateCount;
            }
            return gameBoard.tutoDragCount > 0;
        }

        private void ReleaseLayout()
        {
            gameBoard.Release();
            gameBoard.AllLockBoard(false);
            shapeGenerator.Release();
        }

        private void EndTutorial()
        {
            StopTutorial();
            GameDataManager2.userInfo_Cache.isFirstTutorial.val = false;
            Singleton<GameDataManager2>.Instance.SaveCache(DataType.UserInfo);
            runner.StartCoroutine(HidePopup());
            OnTutorialEnd();
        }

        private IEnumerator HidePopup()
        {
            var popupManager = Singleton<PopupManager>.Instance;
            if (!popupManager.popupStack.Contains(PopupType.TutorialPopup))
            {
                yield break;
            }
            // PopHidePopup is refused while the show animation runs.
            while (!popup.isShown)
            {
                yield return null;
            }
            popupManager.PopHidePopup();
        }
    }
}
