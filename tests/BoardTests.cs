using System.Linq;
using Example;
using FENLEVIA;
using FENLEVIA.Logic;
using FENLEVIA.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The board: drops, the preview, line clears, layer and boom blocks, the landing and game-over rules.</summary>
    public class BoardTests
    {
        const string Empty = "........";
        static readonly Color Preview = new Color(0.66f, 0.66f, 0.66f, 1f);

        static Driver Play(string[] rows, params int[] pieces)
        {
            return Game.Play(Game.SavedRound(rows, pieces));
        }

        static GameBoard Board()
        {
            return Game.Ctrl().gameBoard;
        }

        static Shape Piece(int i)
        {
            return Game.Ctrl().shapeGenerator.shapeList[i];
        }

        static void Release(Driver d, Shape s)
        {
            s.OnPointerUp(new PointerEventData());
            d.Wait(0.1f);
        }

        static Color CellColor(int x, int y)
        {
            return Board().GetBoardBlockTrs(new IntVec2(x, y)).GetComponent<Image>().color;
        }

        /// <summary>Blocks waiting in the normal pool, as the pool logs them on the space key.</summary>
        static int NormalPoolCount(Driver d)
        {
            Host.KeyDown(KeyCode.Space);
            Host.Frame();
            return int.Parse(d.log.Last(l => l.StartsWith("normalPoolCnt: ")).Substring(15));
        }

        [Fact]
        public void DraggedPieceShowsThePreviewLandsScoresAndIsReplacedWhenAllThreeAreUsed()
        {
            Driver d = Play(Game.EmptyBoard, 4, 1, 2);
            Shape square = Piece(0);
            Driver.Hold(square, 2.5f, 2.5f, 1, 1);
            Assert.Equal(Preview, CellColor(2, 2));
            Assert.Equal(Preview, CellColor(3, 3));
            Assert.NotEqual(Preview, CellColor(4, 2));
            Assert.Equal(Empty, Game.Rows(d)[2]);

            Release(d, square);
            Assert.Equal("..NN....", Game.Rows(d)[2]);
            Assert.Equal("..NN....", Game.Rows(d)[3]);
            Assert.NotEqual(Preview, CellColor(2, 2));
            Assert.Equal(4, InGameData.Instance.score);

            Assert.Null(d.Drag(1, 0, 7));
            Assert.Single(Game.Ctrl().shapeGenerator.shapeList);
            Assert.Null(d.Drag(2, 0, 6));
            Assert.Equal("NNN.....", Game.Rows(d)[6]);
            Assert.Equal(9, InGameData.Instance.score);
            d.Wait(0.5f);
            Assert.Equal(3, Game.Ctrl().shapeGenerator.shapeList.Count);
            Assert.DoesNotContain(":-", d.Board());
        }

        [Theory]
        [InlineData(2, 7)]  // on occupied cells
        [InlineData(7, 0)]  // half off the right edge
        [InlineData(-4, 2)] // off the board
        public void DropOnOccupiedCellsOrOffTheBoardSendsThePieceBack(int x, int y)
        {
            string[] rows = { Empty, Empty, Empty, Empty, Empty, Empty, Empty, "NNNN...." };
            Driver d = Play(rows, 1, 4, 4);
            Vector3 home = Piece(0).transform.position;
            Assert.Null(d.Drag(0, x, y));
            d.Wait(0.5f);
            Assert.Equal(rows, Game.Rows(d));
            Assert.Equal(0, InGameData.Instance.score);
            Assert.Equal(3, Game.Ctrl().shapeGenerator.shapeList.Count);
            Assert.Equal(home, Piece(0).transform.position);
        }

        [Fact]
        public void FullRowAndColumnClearTogetherScoreGiveStarsAndReturnEveryBlock()
        {
            string col = ".......N";
            Driver d = Play(new[] { col, col, col, col, col, col, col, "NNNNNNN." }, 0, 4, 4);
            int pooled = NormalPoolCount(d);
            Assert.Null(d.Drag(0, 7, 7));
            d.Wait(2);
            Assert.All(Game.Rows(d), r => Assert.Equal(Empty, r));
            // One cell, then 10 x 2 lines x 2 lines.
            Assert.Equal(41, InGameData.Instance.score);
            Assert.Equal(2, GameDataManager2.userInfo_Cache.star.val);
            // The 14 board blocks and the dropped one are back in the pool.
            Assert.Equal(pooled + 15, NormalPoolCount(d));
        }

        [Fact]
        public void LayerBlockSurvivesItsFirstClearAsANormalBlockAndGoesOnTheSecond()
        {
            string col = "N.......";
            Driver d = Play(new[] { Empty, col, col, col, col, col, col, "LNNNNNN." }, 0, 0, 4);
            Assert.Null(d.Drag(0, 7, 7));
            d.Wait(2);
            Assert.Equal("N.......", Game.Rows(d)[7]);
            Assert.Equal(OnBlockType.NormalBlock, GameDataManager2.gameSituation_Cache.boardData[0, 7].onBlockType);

            // The column through it is filled: the second clear takes it.
            Assert.Null(d.Drag(1, 0, 0));
            d.Wait(2);
            Assert.All(Game.Rows(d), r => Assert.Equal(Empty, r));
            Assert.Equal(OnBlockType.None, GameDataManager2.gameSituation_Cache.boardData[0, 7].onBlockType);
        }

        [Fact]
        public void LayerBlockWhereTheClearedRowAndColumnCrossLosesOneLayer()
        {
            string col = ".N......";
            Driver d = Play(new[] { col, col, col, col, col, col, ".LNNNNNN", Empty }, 5, 4, 4);
            Assert.Null(d.Drag(0, 0, 6));
            d.Wait(2);
            Assert.Equal(new[] { Empty, Empty, Empty, Empty, Empty, Empty, ".N......", "N......." }, Game.Rows(d));
            Assert.Equal(OnBlockType.NormalBlock, GameDataManager2.gameSituation_Cache.boardData[1, 6].onBlockType);
        }

        [Fact]
        public void BoomBlockClearsItsCrossLineAndSetsOffABoomItReaches()
        {
            Driver d = Play(new[] { Empty, Empty, "N..B...N", Empty, ".....N..", "...N....", Empty, "NNNBNNN." }, 0, 4, 4);
            Assert.Null(d.Drag(0, 7, 7));
            d.Wait(3);
            // Row 7, the first boom's column 3 and the second boom's row 2 are gone.
            Assert.Equal(new[] { Empty, Empty, Empty, Empty, ".....N..", Empty, Empty, Empty }, Game.Rows(d));
            // One cell, then 10 x (1 line + 2 booms) x 1 line; a star for the line and each boom.
            Assert.Equal(31, InGameData.Instance.score);
            Assert.Equal(3, GameDataManager2.userInfo_Cache.star.val);
        }

        [Fact]
        public void BoomReachedByTwoChainedBoomsInOnePassFiresBothWays()
        {
            // The ## completes row 7 and columns 0 and 1. Booms (0,0) and (1,0) sweep row 0 and both
            // reach (3,0) and then (6,0): each is merged into one boom that fires row and column.
            string col = "NN......";
            Driver d = Play(new[] { "BB.B..B.", col, col, col, col, col, col, "..NBNNNN" }, 1, 4, 4);
            Assert.Null(d.Drag(0, 0, 7));
            d.Wait(3);
            Assert.All(Game.Rows(d), r => Assert.Equal(Empty, r));
            var both = Board().boomAniPosList.Where(s => s.boomDir == BoomDir.Both).Select(s => s.pos.x + "," + s.pos.y);
            Assert.Equal(new[] { "3,0", "6,0" }, both.OrderBy(p => p));
            // One laser for each of the three other booms, two for each merged one.
            Assert.Equal(7, Board().laserList.Count);
        }

        [Theory]
        [InlineData(1, -20, 1, 4, 3)]  // even width: the side of the nearest cell picks the column
        [InlineData(1, 20, 1, 5, 3)]
        [InlineData(2, 20, 1, 4, 3)]   // odd width: centred whatever the side
        [InlineData(4, 20, -20, 5, 3)] // even height: below the centre starts at its row
        [InlineData(4, 20, 20, 5, 2)]  // above it starts a row higher
        public void PieceLandsOnTheCellsNearestItsCentre(int shape, float dx, float dy, int minX, int minY)
        {
            Driver d = Play(Game.EmptyBoard, shape, 0, 0);
            Shape s = Piece(0);
            Driver.Hold(s, 5, 3, dx, dy);
            Release(d, s);
            string[] rows = Game.Rows(d);
            Assert.Equal(minY, System.Array.FindIndex(rows, r => r != Empty));
            Assert.Equal(minX, rows[minY].IndexOf('N'));
        }

        [Fact]
        public void HandThatFitsOnlyTurnedPlaysOn()
        {
            // #### fits only turned upright in the first column.
            const string Full = "NNNNNNNN", Slot = ".NNNNNNN";
            Play(new[] { Slot, Slot, Slot, Slot, Full, Full, Full, Full }, 3, 3, 3);
            Assert.Equal(GameEndState.None, InGameData.Instance.gameEndState);
            Assert.False(Object.FindObjectOfType<EndCounter>().IsPlaying);
        }
    }
}
