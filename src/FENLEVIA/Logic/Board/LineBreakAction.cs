using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FENLEVIA.Logic
{
    /// <summary>
    /// The line-clear animation. Each cleared line breaks outward from the cells of the piece just
    /// dropped, one cell per step; a boom block fires its lasers and sends a break along its row or
    /// column from its cell. Every block that left the board goes back to its pool before the end.
    /// </summary>
    public class LineBreakAction : BoardActionBase
    {
        private class BoomRay
        {
            public IntVec2 pos;
            public IntVec2 step;
            public Direction dir;
        }

        private const float StepTime = 0.04f;
        // A laser grows for 0.5s and fades for 0.6s before it is pooled.
        private const float LaserTime = 1.2f;

        private OnBoardBlock[,] animationBoard;
        // A cell is animated once per clear: a layer block that survived would otherwise break.
        private bool[,] isHandled;
        // Blocks hit but still on the board when the clear began (a layer block that survived).
        private OnBoardBlock[,] stayBlocks;
        private float endWait;

        public LineBreakAction(GameBoard gameBoard) : base(gameBoard) { }

        public override IEnumerator PlayAnimation(OnBoardBlock[,] animationBoard)
        {
            this.animationBoard = animationBoard;
            int width = animationBoard.GetLength(0);
            int height = animationBoard.GetLength(1);
            isHandled = new bool[width, height];
            stayBlocks = new OnBoardBlock[width, height];
            for (int y = 0; y < height; ++y)
            {
                for (int x = 0; x < width; ++x)
                {
                    if (animationBoard[x, y] != null && gameBoard.GetBlockByOnBoard(new IntVec2(x, y)) == animationBoard[x, y])
                    {
                        stayBlocks[x, y] = animationBoard[x, y];
                    }
                }
            }
            endWait = 0.4f;
            var rays = new List<BoomRay>();
            int sourceIdx = 0;
            int laserIdx = 0;
            gameBoard.laserList.Clear();
            gameBoard.FireEatingParticle();

            for (int step = 0; step < Math.Max(width, height) || rays.Count > 0; ++step)
            {
                for (int i = 0; i < gameBoard.horizontalLines.Count; ++i)
                {
                    for (int x = 0; x < width; ++x)
                    {
                        BreakLineCell(new IntVec2(x, gameBoard.horizontalLines[i]), true, step);
                    }
                }
                for (int i = 0; i < gameBoard.verticalLines.Count; ++i)
                {
                    for (int y = 0; y < height; ++y)
                    {
                        BreakLineCell(new IntVec2(gameBoard.verticalLines[i], y), false, step);
                    }
                }

                // Boom breaks move one cell per step and end past the board edge.
                for (int i = rays.Count - 1; i >= 0; --i)
                {
                    rays[i].pos += rays[i].step;
                    if (!BreakCell(rays[i].pos, DestroyBlockState.Boom, rays[i].dir))
                    {
                        rays.RemoveAt(i);
                    }
                }

                // Boom blocks reached in this step start their breaks and show their lasers.
                for (; sourceIdx < gameBoard.boomAniPosList.Count; ++sourceIdx)
                {
                    var source = gameBoard.boomAniPosList[sourceIdx];
                    if (source.boomDir != BoomDir.Height)
                    {
                        rays.Add(new BoomRay { pos = source.pos, step = new IntVec2(-1, 0), dir = Direction.Left });
                        rays.Add(new BoomRay { pos = source.pos, step = new IntVec2(1, 0), dir = Direction.Right });
                    }
                    if (source.boomDir != BoomDir.Width)
                    {
                        rays.Add(new BoomRay { pos = source.pos, step = new IntVec2(0, -1), dir = Direction.Up });
                        rays.Add(new BoomRay { pos = source.pos, step = new IntVec2(0, 1), dir = Direction.Down });
                    }
                }
                for (; laserIdx < gameBoard.laserList.Count; ++laserIdx)
                {
                    gameBoard.ShowBoomLaser(laserIdx, LaserTime);
                }
                yield return new WaitForSeconds(StepTime);
            }

            // What is left: blocks that stayed on the board are dropped from animationBoard, any
            // other block is broken now.
            for (int y = 0; y < height; ++y)
            {
                for (int x = 0; x < width; ++x)
                {
                    var block = animationBoard[x, y];
                    if (block == null)
                    {
                        continue;
                    }
                    if (block == stayBlocks[x, y])
                    {
                        animationBoard[x, y] = null;
                    }
                    else
                    {
                        BreakAway(new IntVec2(x, y), block);
                    }
                }
            }
            yield return new WaitForSeconds(endWait);
        }

        /// <summary>
        /// Breaks a cell of a cleared line when it is step cells away from the nearest dropped cell
        /// of that line; the dropped cells themselves break first.
        /// </summary>
        private void BreakLineCell(IntVec2 pos, bool isRow, int step)
        {
            var lastBlockPosList = gameBoard.lastBlockPosList;
            int offset = int.MaxValue;
            for (int i = 0; i < lastBlockPosList.Count; ++i)
            {
                var last = lastBlockPosList[i];
                if (isRow ? last.y != pos.y : last.x != pos.x)
                {
                    continue;
                }
                int d = isRow ? last.x - pos.x : last.y - pos.y;
                if (Math.Abs(d) < Math.Abs(offset))
                {
                    offset = d;
                }
            }
            if (Math.Abs(offset) != step)
            {
                return;
            }
            Direction dir = isRow ? (offset > 0 ? Direction.Left : Direction.Right) : (offset > 0 ? Direction.Up : Direction.Down);
            BreakCell(pos, step == 0 ? DestroyBlockState.First : DestroyBlockState.Normal, dir);
        }

        /// <returns> false past the board edge. </returns>
        private bool BreakCell(IntVec2 pos, DestroyBlockState state, Direction dir)
        {
            if (pos.x < 0 || pos.y < 0 || pos.x >= isHandled.GetLength(0) || pos.y >= isHandled.GetLength(1))
            {
                return false;
            }
            if (isHandled[pos.x, pos.y])
            {
                return true;
            }
            isHandled[pos.x, pos.y] = true;

            var block = animationBoard[pos.x, pos.y];
            if (block != null && block == stayBlocks[pos.x, pos.y] && gameBoard.GetBlockByOnBoard(pos) != block)
            {
                // A block that stayed but was replaced since (PlayReplaceBlockAni) is pooled already.
                animationBoard[pos.x, pos.y] = null;
            }
            var isPlayed = gameBoard.PlayDestoryAnimation(pos, state, dir);
            // PlayDestoryAnimation fires a boom block's lasers but leaves the block itself here.
            if (block is BoomBlock && animationBoard[pos.x, pos.y] == block)
            {
                BreakAway(pos, block);
                endWait = BreakTime;
            }
            return isPlayed;
        }

        private void BreakAway(IntVec2 pos, OnBoardBlock block)
        {
            gameBoard.AddEndAniBlock(pos, block);
            gameBoard.PlayBreakAni(block);
        }
    }
}
