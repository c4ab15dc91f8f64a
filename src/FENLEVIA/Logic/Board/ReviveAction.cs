using System.Collections;
using UnityEngine;

namespace FENLEVIA.Logic
{
    /// <summary>
    /// Breaks the blocks ReviveBoard removed, cell by cell through the hole, and returns them to
    /// the pool.
    /// </summary>
    public class ReviveAction : BoardActionBase
    {
        public ReviveAction(GameBoard gameBoard) : base(gameBoard) { }

        public override IEnumerator PlayAnimation(OnBoardBlock[,] animationBoard)
        {
            var holeList = gameBoard.holeAnimationList;
            for (int i = 0; i < holeList.Count; ++i)
            {
                var pos = holeList[i];
                var block = animationBoard[pos.x, pos.y];
                if (block == null)
                {
                    continue;
                }
                gameBoard.AddEndAniBlock(pos, block);
                gameBoard.PlayBreakAni(block);
                yield return new WaitForSeconds(0.02f);
            }
            yield return new WaitForSeconds(BreakTime);
        }
    }
}
