using System.Collections;

namespace FENLEVIA.Logic
{
    /// <summary>
    /// A board animation that GameBoard.PlayBoardAnimation runs over the blocks leaving the board.
    /// </summary>
    public abstract class BoardActionBase
    {
        // Longest break animation of a block (a boom block's spin and pulse), after which every
        // block it started is back in its pool.
        protected const float BreakTime = 1.4f;

        protected GameBoard gameBoard;

        protected BoardActionBase(GameBoard gameBoard)
        {
            this.gameBoard = gameBoard;
        }

        public abstract IEnumerator PlayAnimation(OnBoardBlock[,] animationBoard);
    }
}
