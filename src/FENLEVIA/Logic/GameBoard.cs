/*
 * Keeps a rectangular grid of puzzle cells, previews and lands dragged shapes on it, clears full
 * rows and columns, and drives the clearing animations and game-over checks. Three grids share the
 * same [column, row] indices: boardBlocks holds the background cells, onBoard the pieces occupying
 * cells, and animationBoard the pieces removed by a clear that still await their break animation,
 * while saveBlockData mirrors occupancy for saving. During a drag, UpdateShape picks and
 * highlights a landing origin, then CheckingBoard lands the shape there and runs the line check.
 * That check queues removals through DestroyBlock and resolves special pieces in ClearFullLines.
 * Animation routines later read animationBoard through PlayDestoryAnimation and return finished
 * pieces to the pool, and PreInit must run before InitGameBoard or InitForTutorial because it
 * creates the lists and grids they fill.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FENLEVIA.Base;
using FENLEVIA.Sdb;
using FENLEVIA.Util;
using UnityEngine;


namespace FENLEVIA.Logic
{
    public class GameBoard : MPObject
    {
        [SerializeField]
        private BoardBlock blockPrefab;

        [SerializeField]
        private Transform boardBGTrs;
        [SerializeField]
        private Transform onBlockTrs;

        [SerializeField]
        private IntVec2 boardSize;
        [SerializeField]
        private float blockMargin;
        [SerializeField]
        private DynamicOnBoardBlockPool blockPool;
        [SerializeField]
        private ShapeGenerator shapeGenerator;
        [SerializeField]
        private Color boardInitColor;
        [SerializeField]
        private BoomLaserPool boomLaserPool;
        [SerializeField]
        private ParticleSystem[] eatingParticles;

        public List<IntVec2> lastBlockPosList { get; private set; }
        public List<int> verticalLines { get; private set; }
        public List<int> horizontalLines { get; private set; }
        public List<SourceBlockData> boomAniPosList { get; private set; }
        public List<BoomLaser> laserList { get; private set; }
        public List<IntVec2> holeAnimationList { get; private set; }

        /// <summary>
        /// Indexed [column, row]; row 0 is the top row because SpawnBoardBlocks places each next
        /// row lower on screen.
        /// </summary>
        private BoardBlock[,] boardBlocks;
        /// <summary>
        /// Occupied cells, where null means free; landing, line checks, fit tests and IsClear all
        /// read this grid.
        /// </summary>
        private OnBoardBlock[,] onBoard;
        /// <summary>
        /// Receives each piece DestroyBlock touches, so break animations can still find it after
        /// its onBoard cell is emptied; PlayDestoryAnimation, AddEndAniBlock and Release clear its
        /// entries.
        /// </summary>
        private OnBoardBlock[,] animationBoard;
        /// <summary>
        /// The array passed to InitGameBoard (or the tutorial's fresh one), edited in place on
        /// every landing and removal and returned as is by GetSaveBoardData.
        /// </summary>
        private SaveBlockData[,] saveBlockData;
        /// <summary>
        /// Destroy-type special pieces queued by DestroyBlock during a clear; ClearFullLines drains
        /// it in passes and merges entries that share a position.
        /// </summary>
        private List<BoomInfo> boomBlockList;
        private Rect boardBlockRect;

        public System.Action<int> OnCheckGetStar;

        /// <summary>
        /// Landing origin from the last preview; 99 in x is the "no origin" mark that CheckingBoard
        /// refuses and that every landing resets to.
        /// </summary>
        private IntVec2 _closeBoardBlockMinPos = new IntVec2(99, 99);

        /// <summary>
        /// Positions of special pieces hit by both a full row and a full column in one clear;
        /// PlayDestoryAnimation fires a horizontal and a vertical laser at these.
        /// </summary>
        private List<IntVec2> crossBoomPosList;

        /// <summary>
        /// Break routines started by PlayDestoryAnimation, kept so Release can stop them; cleared
        /// when a board animation finishes.
        /// </summary>
        private List<Coroutine> blockAnimRoutine;
        /// <summary>
        /// Pieces whose break animation is still running; they are out of both grids, so Release
        /// returns them to the pool from here.
        /// </summary>
        private List<OnBoardBlock> endAniBlock;

        private Dictionary<BoardActionAni, BoardActionBase> boardActionDic;

        public Func<IEnumerator> OnStartClearAnimation;

        public int specialBlockCount { get; set; }
        public bool isBoardAnimating { get; set; }

        /// <summary>
        /// True unless the latest UpdateShape call ended with a valid highlighted placement;
        /// CheckingBoard refuses to land a shape while it is set.
        /// </summary>
        private bool isExceptionBlock;

        public bool isTutorial { get; private set; }
        public int tutoDragCount { get; set; }

        /// <summary>
        /// The lists must exist before SpawnBoardBlocks and any later Init call, since those
        /// methods only clear and fill them.
        /// </summary>
        public override void PreInit()
        {
            base.PreInit();
            boomLaserPool.PreInit();

            lastBlockPosList = new List<IntVec2>();
            blockAnimRoutine = new List<Coroutine>();

            verticalLines = new List<int>();
            horizontalLines = new List<int>();

            boomAniPosList = new List<SourceBlockData>();
            laserList = new List<BoomLaser>();
            holeAnimationList = new List<IntVec2>();

            crossBoomPosList = new List<IntVec2>();
            endAniBlock = new List<OnBoardBlock>();
            
            boomBlockList = new List<BoomInfo>();

            boardActionDic = new Dictionary<BoardActionAni, BoardActionBase>();
            // Each action is built with this board so it can call back into the animation helpers;
            // PlayBoardAnimation looks it up by kind and throws if a kind has no entry.
            boardActionDic.Add(BoardActionAni.BreakBlock, new LineBreakAction(this));
            boardActionDic.Add(BoardActionAni.Revive, new ReviveAction(this));

            SpawnBoardBlocks();
            Singleton<BoardParticlePool>.Instance.InitBoardParticlePool();
        }

        /// <summary>
        /// Builds the background cells once, left to right within a row and rows top to bottom, and
        /// allocates the three grids to the same size.
        /// </summary>
        private void SpawnBoardBlocks()
        {
            boardBlocks = new BoardBlock[boardSize.x, boardSize.y];
            onBoard = new OnBoardBlock[boardSize.x, boardSize.y];

            animationBoard = new OnBoardBlock[boardSize.x, boardSize.y];

            var spawnRect = blockPrefab.rectTrs.rect;            
            var startPosX = GameUtil.GetDivideStartPos(spawnRect.width, blockMargin, boardSize.x, true);
            var spawnPos = new Vector2(startPosX, GameUtil.GetDivideStartPos(spawnRect.height, blockMargin, boardSize.y, false));
            int count = 0;
            for (int i = 0; i < boardSize.y; ++i)
            {
                spawnPos.x = startPosX;
                for (int j = 0; j < boardSize.x; ++j)
                {
                    var block = Instantiate(blockPrefab, boardBGTrs, false);
                    // Cells are named 0, 1, 2 ... in row-major order; on a board 8 cells wide,
                    // column 2 of row 1 is named 10.
                    block.name = (count++).ToString();
                    block.InitBlock(boardInitColor);
                    block.transform.localPosition = spawnPos;
                    boardBlocks[j, i] = block;
                    onBoard[j, i] = null;
                    spawnPos.x += spawnRect.width + blockMargin;
                }
                // y shrinks per row, so the row index grows downward on screen;
                // GetCloseBoardBlockMinPos depends on this when it rounds even-height shapes.
                spawnPos.y -= spawnRect.height + blockMargin;
            }

            // The first cell's rect stands for every cell's size in IsInSideBoard.
            boardBlockRect = boardBlocks[0, 0].rectTrs.rect;
        }

        public void InitBeforeAnimation() { }

        /// <summary>
        /// Rebuilds pieces from saved data; cells saved as None stay empty and everything else gets
        /// a pooled piece of the saved type and shape.
        /// </summary>
        public void InitGameBoard(SaveBlockData[,] saveBlockData)
        {
            base.Init();
            isTutorial = false;
            this.saveBlockData = saveBlockData;
            isBoardAnimating = false;
            
            for (int i = 0; i < boardSize.y; ++i)
            {
                for (int j = 0; j < boardSize.x; ++j)
                {
                    if (saveBlockData[j, i].onBlockType == OnBlockType.None)
                    {
                        continue;
                    }

                    // InitBlock fills only onBoard; the save grid already holds these values.
                    InitBlock(new IntVec2(j, i), saveBlockData[j, i].onBlockType, saveBlockData[j, i].shapeID);
                }
            }
        }

        /// <summary>
        /// boardData is read as [column, row] and may be smaller than the board, in which case only
        /// its area is locked and filled.
        /// </summary>
        public void InitForTutorial(int[,] boardData, CharacterBase curChar)
        {
            for(int i=0;i<boardData.GetLength(1);++i)
            {
                for(int j=0;j<boardData.GetLength(0); ++j)
                {
                    // Every cell covered by boardData is locked, empty or not, so
                    // IsCorrectBlockOnBoard rejects all placements there until AllLockBoard
                    // unlocks chosen cells.
                    boardBlocks[j, i].isLocked = true;

                    // Zero marks an empty cell; any other value is used as the shape id of a
                    // normal piece.
                    if(boardData[j,i] == 0)
                    {
                        continue;
                    }
                    InitBlock(new IntVec2(j, i), OnBlockType.NormalBlock, boardData[j,i]);
                }
            }
            isTutorial = true;

            var gSituation = new GameSituation();
            gSituation.ResetGameSituation(InGameController.changeItemMax);

            // The save grid becomes a fresh situation's board data; since InitBlock writes only
            // onBoard, the tutorial pieces are not recorded in it.
            saveBlockData = gSituation.boardData;

        }

        /// <summary>
        /// Locks or unlocks every background cell; a locked cell rejects placement even when it is
        /// empty.
        /// </summary>
        public void AllLockBoard(bool isLock)
        {
            for(int i=0;i<boardBlocks.GetLength(1);++i)
            {
                for(int j=0;j<boardBlocks.GetLength(0); ++j)
                {
                    boardBlocks[j, i].isLocked = isLock;
                }
            }
        }

        /// <summary>
        /// Changes only the listed cells, each of which must lie inside the board or the array
        /// access throws.
        /// </summary>
        public void AllLockBoard(IntVec2[] posArr, bool isLock)
        {
            for(int i=0;i<posArr.Length;++i)
            {
                var pos = posArr[i];
                boardBlocks[pos.x, pos.y].isLocked = isLock;
            }
        }

        /// <summary>
        /// Takes a pooled piece of the given type, parents it under the piece layer at the cell's
        /// world position and colours it from the current skin for that shape id.
        /// </summary>
        private void InitBlock(IntVec2 pos, OnBlockType blockType, int shapeID)
        {
            var block = blockPool.GetBlock(blockType);
            block.transform.SetParent(onBlockTrs);
            block.transform.position = boardBlocks[pos.x, pos.y].transform.position;
            block.InitOnBoardBlock(shapeID, Singleton<SkinManager>.Instance.skinData.GetShapeColor(shapeID));
            onBoard[pos.x, pos.y] = block;
        }

        /// <summary>
        /// Returns every piece held by the board to the pool and marks every save cell as None, so
        /// the save grid comes back empty.
        /// </summary>
        public override void Release()
        {
            base.Release();
            // Stopping the routines before their completion callbacks run means the pieces they
            // held are returned to the pool only by the loops below.
            StopAllCoroutines();

            Debug.Log("animRoutineCnt: " + blockAnimRoutine.Count);
            for(int i=0;i<blockAnimRoutine.Count;++i)
            {
                StopCoroutine(blockAnimRoutine[i]);
            }

            for(int i=0;i<endAniBlock.Count;++i)
            {
                Debug.Log("endAniBlockName: " + endAniBlock[i].name);
                blockPool.PushBlock(endAniBlock[i]);
            }
            endAniBlock.Clear();

            int blockCnt = 0;
            for (int i = 0; i < boardSize.y; ++i)
            {
                for (int j = 0; j < boardSize.x; ++j)
                {
                    saveBlockData[j, i].onBlockType = OnBlockType.None;

                    // A cell's onBoard piece is returned in preference to its animationBoard
                    // piece; both entries are cleared afterwards either way.
                    if(onBoard[j,i] != null)
                    {
                        blockPool.PushBlock(onBoard[j, i]);
                        blockCnt++;

                    }
                    else if(animationBoard[j,i] != null)
                    {
                        blockPool.PushBlock(animationBoard[j, i]);
                        blockCnt++;
                    }

                    onBoard[j, i] = null;
                    animationBoard[j, i] = null;
                }
            }
            boomLaserPool.Release();
        }

        public SaveBlockData[,] GetSaveBoardData()
        {
            return saveBlockData;
        }

        #region UPDATE_SHAPE_ON_BOARD
        /// <summary>
        /// Called repeatedly while a shape is dragged; it highlights the cells the shape would fill
        /// and stores their origin for CheckingBoard.
        /// </summary>
        public void UpdateShape(Shape shape)
        {
            var shapeTrs = shape.transform;
            var shapePos = shapeTrs.position;
            IntVec2 closeBoardPos = GetCloseBoardBlockPos(shapePos);
            // Marked as an exception up front and cleared only at the very end, so every early
            // return leaves CheckingBoard unable to land the shape.
            isExceptionBlock = true;
            if (isBoardAnimating)
            {
                return;
            }

            // Wipes the previous highlight each call, so only the current placement is shown.
            ClearBoardColor();
            
            var closeBoardBlockTrs = boardBlocks[closeBoardPos.x, closeBoardPos.y].transform;

            if (!IsInSideBoard(shapePos, closeBoardBlockTrs.position, closeBoardPos))
            {
                return;
            }

            var curShapeBlockArr = shape.blockArr;
            var shapeArrSize = new IntVec2(curShapeBlockArr.GetLength(0), curShapeBlockArr.GetLength(1));

            // Stored even when the fit test below fails; the still-set exception flag is what
            // stops such an origin from being used.
            _closeBoardBlockMinPos = GetCloseBoardBlockMinPos(shape, shapeArrSize, shapePos, closeBoardBlockTrs.position, closeBoardPos);

            if (!IsCorrectBlockOnBoard(shape.blockArr, _closeBoardBlockMinPos))
            {
                return;
            }

            for (int i = 0; i < shapeArrSize.y; ++i)
            {
                for (int j = 0; j < shapeArrSize.x; ++j)
                {
                    var shapeBlock = curShapeBlockArr[j, i];
                    if (shapeBlock == null)
                    {
                        continue;
                    }

                    // Shape cell [j, i] maps to board cell origin + (j, i); the fit test has
                    // already confirmed this lies inside the board.
                    var posOnBoard = new IntVec2(_closeBoardBlockMinPos.x + j, _closeBoardBlockMinPos.y + i);
                    var boardBlock = boardBlocks[posOnBoard.x, posOnBoard.y];
                    boardBlock.SetBlockColor(new Color(0.66f, 0.66f, 0.66f, 1f));
                }
            }
            isExceptionBlock = false;
        }

        /// <summary>
        /// Finds the background cell whose centre is nearest the shape's world position by
        /// comparing squared distances, which avoids square roots and orders the same as real
        /// distances.
        /// </summary>
        private IntVec2 GetCloseBoardBlockPos(Vector3 shapePos)
        {
            IntVec2 closeBoardPos = new IntVec2(0, 0);
            var minSqrMagn = (shapePos - boardBlocks[closeBoardPos.x, closeBoardPos.y].transform.position).sqrMagnitude;

            for (int i = 0; i < boardBlocks.GetLength(1); ++i)
            {
                for (int j = 0; j < boardBlocks.GetLength(0); ++j)
                {
                    var sqrMagn = (shapePos - boardBlocks[j, i].transform.position).sqrMagnitude;
                    // Strict comparison keeps the first cell found on ties, scanning rows top to
                    // bottom and columns left to right.
                    if (sqrMagn < minSqrMagn)
                    {
                        closeBoardPos = new IntVec2(j, i);
                        minSqrMagn = sqrMagn;
                    }
                }
            }

            return closeBoardPos;
        }

        /// <summary>
        /// Only a nearest cell on the board's outer edge can reject; for interior cells the shape
        /// always counts as inside.
        /// </summary>
        private bool IsInSideBoard(Vector2 shapePos, Vector2 closeBoardTrsPos, IntVec2 closeBoardPos)
        {
            var dist = new Vector2(Mathf.Abs(shapePos.x - closeBoardTrsPos.x), Mathf.Abs(shapePos.y - closeBoardTrsPos.y));
            if(closeBoardPos.x == 0 || closeBoardPos.x == boardSize.x-1 || closeBoardPos.y == 0
                 || closeBoardPos.y == boardSize.y-1)
            {
                // A shape too far from an edge cell on either axis is off the board: with cells
                // 100 wide, the x limit is 100/2 + 50 = 100, so a distance of 100 or more rejects.
                if(boardBlockRect.width / 2 + 50f <= dist.x || boardBlockRect.height / 2 + 50f <= dist.y)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Turns the nearest cell into the top-left cell of the shape's array so the shape is
        /// centred on the nearest cell; odd sizes centre exactly, even sizes round toward the side
        /// the shape lies on.
        /// </summary>
        private IntVec2 GetCloseBoardBlockMinPos(Shape shape, IntVec2 shapeArrSize, Vector3 shapePos,
            Vector3 closeBoardTrsPos, IntVec2 closeBoardPos)
        {
            IntVec2 closeMinPos = new IntVec2();
            if (shapeArrSize.x % 2 == 0)
            {
                // Even widths use the side of the cell's centre: width 2 with nearest column 5
                // gives origin 4 (columns 4-5) when the shape is left of the centre, else 5
                // (columns 5-6).
                closeMinPos.x = (shapePos.x - closeBoardTrsPos.x < 0) ? closeBoardPos.x - (shapeArrSize.x / 2)
                    : closeBoardPos.x - (shapeArrSize.x / 2 - 1);
            }
            else
            {
                // Odd width 3 with nearest column 5 gives 5 - 1 = 4, covering columns 4-6.
                closeMinPos.x = closeBoardPos.x - shapeArrSize.x / 2;
            }

            if (shapeArrSize.y % 2 == 0)
            {
                // Rows grow downward, so a shape below the cell's centre (smaller y) rounds to the
                // lower rows: height 2 with nearest row 3 gives origin 3 (rows 3-4) below the
                // centre, else 2 (rows 2-3).
                closeMinPos.y = (shapePos.y - closeBoardTrsPos.y < 0) ? closeBoardPos.y - (shapeArrSize.y / 2 - 1)
                    : closeBoardPos.y - (shapeArrSize.y / 2);
            }
            else
            {
                closeMinPos.y = closeBoardPos.y - shapeArrSize.y / 2;
            }

            return closeMinPos;
        }

        /// <summary>
        /// Returns whether the shape is can land on board.
        /// </summary>
        /// <param name="shapeArr"></param>
        /// <param name="closeBoardBlockMinPos"></param>
        /// <returns></returns>
        private bool IsCorrectBlockOnBoard(OnBoardBlock[,] shapeArr, IntVec2 closeBoardBlockMinPos)
        {
            // Empty shape cells are skipped before the bounds test, so an empty margin of the
            // shape may hang off the board; a filled cell that is off the board, locked or
            // occupied rejects the whole placement.
            IntVec2 boardPos = new IntVec2();
            for (int i = 0; i < shapeArr.GetLength(1); ++i)
            {
                for (int j = 0; j < shapeArr.GetLength(0); ++j)
                {
                    boardPos.x = closeBoardBlockMinPos.x + j;
                    boardPos.y = closeBoardBlockMinPos.y + i;

                    if (shapeArr[j, i] == null)
                    {
                        continue;
                    }

                    if (boardPos.x < 0 || boardPos.x >= boardSize.x
                        || boardPos.y < 0 || boardPos.y >= boardSize.y)
                    {
                        return false;
                    }

                    var block = boardBlocks[boardPos.x, boardPos.y];
                    if (block.isLocked || onBoard[boardPos.x, boardPos.y] != null)
                    {
                        return false;
                    }
                }
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Lands the shape at the origin chosen by the last successful UpdateShape; it does nothing
        /// while a board animation runs, when no origin is stored, or when the last preview was
        /// rejected.
        /// </summary>
        public void CheckingBoard(Shape shape)
        {
            if (isBoardAnimating)
            {
                Debug.Log("ANIMATING~~");
                return;
            }

            if (_closeBoardBlockMinPos.x == 99)
            {
                Debug.Log("EXCEPTING!");
                return;
            };
            if (isExceptionBlock)
            {
                return;
            }
            
            Singleton<SoundManager>.Instance.PlayEffect(EffectSound.LandBlock);

            OnBoardBlock[,] curShapeBlockArr = shape.blockArr;

            IntVec2 shapeArrSize = new IntVec2(curShapeBlockArr.GetLength(0), curShapeBlockArr.GetLength(1));

            // Cleared per landing so PlayDestoryAnimation can skip exactly the cells this shape
            // has just filled.
            lastBlockPosList.Clear();
            boomAniPosList.Clear();

            for (int i = 0; i < shapeArrSize.y; ++i)
            {
                for (int j = 0; j < shapeArrSize.x; ++j)
                {
                    OnBoardBlock shapeBlock = curShapeBlockArr[j, i];
                    if (shapeBlock == null)
                    {
                        continue;
                    }

                    var posOnBoard = new IntVec2(_closeBoardBlockMinPos.x + j, _closeBoardBlockMinPos.y + i);
                    BoardBlock boardBlock = boardBlocks[posOnBoard.x, posOnBoard.y];
                    // The shape's own piece objects move onto the board; no new pieces are taken
                    // from the pool.
                    shapeBlock.AttachBoard(onBlockTrs, boardBlock.transform.position);

                    //saveBoard and onBoard is same.
                    onBoard[posOnBoard.x, posOnBoard.y] = shapeBlock;
                    saveBlockData[posOnBoard.x, posOnBoard.y].onBlockType = shapeBlock.blockType;
                    saveBlockData[posOnBoard.x, posOnBoard.y].shapeID = shapeBlock.shapeID;

                    // Removes the preview highlight from each cell now filled.
                    boardBlock.SetBlockColor(boardInitColor);
                    lastBlockPosList.Add(new IntVec2(posOnBoard.x, posOnBoard.y));
                }
            }
            // Marks the shape as used up by the board.
            shape.isAttached = true;


            // Resetting the origin makes a second call without a new successful preview return
            // early.
            _closeBoardBlockMinPos = new IntVec2(99, 99);

            // Score uses the shape's block count, read from its transform list.
            InGameData.Instance.AddScoreBlock(shape.blockTrsList.Count);
            CheckBoardFullLines();
        }

        /// <summary>
        /// Check full rows and colums are got full blocks.
        /// </summary>
        private void CheckBoardFullLines()
        {
            // Scans rows, then columns, for cells that are all occupied; with no full line nothing
            // else happens.
            specialBlockCount = 0;
            horizontalLines.Clear();
            verticalLines.Clear();

            // A row and a column that are both full are listed separately, so their shared cell is
            // visited twice by ClearFullLines.
            for (int height = 0; height < boardBlocks.GetLength(1); ++height)
            {
                bool isLineBreak = true;
                for (int width = 0; width < boardBlocks.GetLength(0); ++width)
                {
                    if (onBoard[width, height] == null)
                    {
                        isLineBreak = false;
                        break;
                    }
                }
                if (isLineBreak)
                {
                    horizontalLines.Add(height);
                }
            }

            for (int width = 0; width < boardBlocks.GetLength(0); ++width)
            {
                bool isLineBreak = true;
                for (int height = 0; height < boardBlocks.GetLength(1); ++height)
                {
                    if (onBoard[width, height] == null)
                    {
                        isLineBreak = false;
                        break;
                    }
                }
                if (isLineBreak)
                {
                    verticalLines.Add(width);
                }
            }
            
            if (verticalLines.Count > 0 || horizontalLines.Count > 0)
            {
                for(int h=0;h<boardSize.y;++h)
                {
                    for(int w=0;w<boardSize.x;++w)
                    {
                        if(onBoard[w,h] != null)
                        {
                            // Every remaining piece is reset before clearing, since special
                            // handlers may act on pieces outside the full lines.
                            onBoard[w, h].InitBeforeCheck();
                        }
                    }
                }
                ClearFullLines();

                // The animation request comes after the grids are updated, so it reads the cleared
                // state and the pieces parked in animationBoard.
                Singleton<InGameController>.Instance.LineClearAnim();
            }
        }

        /// <summary>
        /// Removes all full lines, resolves special pieces, then reports line and special counts
        /// for scoring and stars.
        /// </summary>
        private void ClearFullLines()
        {
            boomBlockList.Clear();
            crossBoomPosList.Clear();

            #region BREAK_WIDTH
            for (int i = 0; i < horizontalLines.Count; ++i)
            {
                int posY = horizontalLines[i];
                for (int j = 0; j < boardBlocks.GetLength(1); ++j)
                {
                    // A cell in a full row and a full column is hit twice: a normal piece is
                    // already gone from onBoard by the second call, but a destroy-type special
                    // piece is still there and is queued again with the other direction.
                    DestroyBlock(new IntVec2(j, posY), true, true);
                }
            }
            #endregion

            #region BREAK_HEIGHT
            for (int i = 0; i < verticalLines.Count; ++i)
            {
                int posX = verticalLines[i];
                for (int j = 0; j < boardBlocks.GetLength(0); ++j)
                {
                    DestroyBlock(new IntVec2(posX, j), false, true);
                }
            }
            #endregion

            var sameSpecBlockList = new List<BoomInfo>();
            // Works in passes: each pass runs the queued pieces' handlers, which receive this
            // board, and anything they queue is handled in the next pass until a pass queues
            // nothing.
            while (boomBlockList.Count > 0)
            {
                sameSpecBlockList.Clear();
                for (int i = 0; i < boomBlockList.Count; ++i)
                {
                    var isExistList = false;

                    for (int j = 0; j < sameSpecBlockList.Count; ++j)
                    {
                        // Two entries at one position mean the piece was hit by both a row and a
                        // column; they merge into one entry with both directions, and the position
                        // is recorded for the cross laser.
                        if (sameSpecBlockList[j].boomPos == boomBlockList[i].boomPos)
                        {
                            sameSpecBlockList[j].boomDir = BoomDir.Both;
                            crossBoomPosList.Add(sameSpecBlockList[j].boomPos);
                            isExistList = true;
                            break;
                        }
                    }
                    if (isExistList)
                    {
                        continue;
                    }
                    
                    sameSpecBlockList.Add(boomBlockList[i]);
                }

                boomBlockList.Clear();

                for (int i = 0; i < sameSpecBlockList.Count; ++i)
                {
                    var pos = sameSpecBlockList[i].boomPos;
                    var dir = sameSpecBlockList[i].boomDir;

                    sameSpecBlockList[i].specBlock.OnDestoryBlock(this, boardSize, pos, dir);
                    sameSpecBlockList[i].isUsed = true;
                    // The piece leaves onBoard only now, after its handler has run.
                    onBoard[pos.x, pos.y] = null;
                }                
            }
            
            // After the loop this list holds the final pass, which is non-empty whenever any pass
            // ran, so the flag is set exactly when a destroy-type special piece was triggered.
            if (sameSpecBlockList.Count > 0)
            {
                InGameData.Instance.isBoomBlock = true;
            }
            InGameData.Instance.AddScoreLine(horizontalLines.Count + verticalLines.Count, specialBlockCount);

            // Receives lines plus specials, e.g. two lines and one special piece give 3; the
            // delegate must be assigned before any line is cleared.
            OnCheckGetStar(horizontalLines.Count + verticalLines.Count + specialBlockCount);
        }

        /// <summary>
        /// Removes the piece at a cell from play; isWidth records whether a row or a column hit it,
        /// and isFirstBreak marks the initial line pass as opposed to a later special effect.
        /// </summary>
        public void DestroyBlock(IntVec2 destroyPos, bool isWidth, bool isFirstBreak, bool isDeleteForce = false)
        {
            // Out-of-board positions are ignored, so special effects may request cells past the
            // edges.
            if (destroyPos.x < 0 || destroyPos.x >= boardSize.x
                || destroyPos.y < 0 || destroyPos.y >= boardSize.y)
            {
                return;
            }

            BoardBlock boardBlock = boardBlocks[destroyPos.x, destroyPos.y];
            OnBoardBlock onBlock = onBoard[destroyPos.x, destroyPos.y];

            if (onBlock == null)
            {
                return;
            }

            // Parked before any rule below, so even pieces that survive or are only queued can
            // still be animated.
            animationBoard[destroyPos.x, destroyPos.y] = onBlock;

            //No care. -> don't call BreakBlock()!
            if (isDeleteForce)
            {
                // Forced removal skips every special rule: the save entry and onBoard cell are
                // emptied at once, while the piece stays in animationBoard for the animation that
                // follows.
                saveBlockData[destroyPos.x, destroyPos.y].onBlockType = OnBlockType.None;
                onBoard[destroyPos.x, destroyPos.y] = null;
                return;
            }

                        
            //disruptSpecial block is destroyed before DestoryBlock. -> isBreaked checks second event.
            if (onBlock is IDisruptSpecialBlock)
            {
                // On a first-break pass, a disrupt piece already marked broken is left as it is;
                // otherwise OnDisruptBlock reports whether the piece is now finished.
                if (isFirstBreak && (onBlock as IDisruptSpecialBlock).isBreaked)
                {
                    return;
                }

                var isDestoryFinish = (onBlock as IDisruptSpecialBlock).OnDisruptBlock(isFirstBreak);
                if (!isDestoryFinish)
                {
                    // An unfinished disrupt piece stays in onBoard, and its save entry takes the
                    // type the piece reports for saving.
                    saveBlockData[destroyPos.x, destroyPos.y].onBlockType = (onBlock as IDisruptSpecialBlock).savingBlockType;
                    return;
                }
            }
            

            if (onBlock is IDestorySpecialBlock)
            {
                // Destroy-type special pieces are only queued here, with the direction of the
                // hitting line; their onBoard cell stays filled until ClearFullLines runs their
                // handler.
                boomBlockList.Add(new BoomInfo(onBlock as IDestorySpecialBlock, new IntVec2(destroyPos.x, destroyPos.y),
                    isWidth ? BoomDir.Width : BoomDir.Height));
                saveBlockData[destroyPos.x, destroyPos.y].onBlockType = OnBlockType.None;
            }
            else
            {
                if (onBlock != null)
                {
                    saveBlockData[destroyPos.x, destroyPos.y].onBlockType = OnBlockType.None;
                    onBoard[destroyPos.x, destroyPos.y] = null;
                }
            }
        }

        #region BOARD_ACTION_ANIMATION
        /// <summary>
        /// Holds isBoardAnimating for the whole animation so UpdateShape and CheckingBoard ignore
        /// input; the action works on animationBoard.
        /// </summary>
        public IEnumerator PlayBoardAnimation(BoardActionAni actionAni)
        {
            isBoardAnimating = true;

            yield return boardActionDic[actionAni].PlayAnimation(animationBoard);

            // Tracked break routines are dropped once the action finishes.
            blockAnimRoutine.Clear();
            isBoardAnimating = false;
        }

        

        public void FireEatingParticle()
        {
            for(int i=0;i<eatingParticles.Length;++i)
            {
                // Each particle system emits 20 particles at once.
                eatingParticles[i].Emit(20);
            }
        }
        
        /// <summary>
        /// Moves a piece from animationBoard into the running list; RemoveEndAniBlock or Release
        /// later returns it to the pool.
        /// </summary>
        public void AddEndAniBlock(IntVec2 pos, OnBoardBlock onBlock)
        {
            animationBoard[pos.x, pos.y] = null;
            endAniBlock.Add(onBlock);
        }

        public void RemoveEndAniBlock(OnBoardBlock onBlock)
        {
            endAniBlock.Remove(onBlock);
            blockPool.PushBlock(onBlock);
        }

        /// <summary>
        /// laserIdx indexes lasers collected by PlayDestoryAnimation; the show routine starts now
        /// and the laser is handed back to the pool with the given delay, while its laserList entry
        /// stays.
        /// </summary>
        public void ShowBoomLaser(int laserIdx, float delay)
        {
            BoomLaser curLaser = laserList[laserIdx];

            StartCoroutine(curLaser.ShowBoomLaser(0.5f, 0.6f));
            boomLaserPool.PushLaser(curLaser, delay);
        }
        
        public void PlayBreakAni(OnBoardBlock onBlock)
        {
            // When the break routine ends, the piece leaves the running list and goes back to the
            // pool.
            StartCoroutine(onBlock.BreakBlock(() => { RemoveEndAniBlock(onBlock); }));
        }

        /// <returns> returns whether play animation. </returns>
        public bool PlayDestoryAnimation(IntVec2 destroyPos, DestroyBlockState blockState = DestroyBlockState.Normal, 
            Direction dir = Direction.None)
        {
            // Off-board positions return false; in Normal state, cells filled by the shape just
            // landed also return false, so those pieces get no line-break animation.
            if (destroyPos.x < 0 || destroyPos.x >= boardSize.x
                || destroyPos.y < 0 || destroyPos.y >= boardSize.y)
            {
                return false;
            }
            if (blockState == DestroyBlockState.Normal)
            {
                for (int i = 0; i < lastBlockPosList.Count; ++i)
                {
                    if (destroyPos == lastBlockPosList[i])
                    {
                        return false;
                    }
                }
            }

            // Reads the parked piece, since onBoard no longer holds pieces removed by the clear.
            OnBoardBlock onBlock = animationBoard[destroyPos.x, destroyPos.y];

            if (onBlock == null)
            {
                // An empty cell still counts as animated for a boom, so a boom sweep carries on
                // across empty cells.
                if(blockState == DestroyBlockState.Boom)
                {
                    return true;
                }
                return false;
            }


            switch (onBlock.blockType)
            {
                case OnBlockType.NormalBlock:
                    // Tracked so Release can return it if the break routine is stopped; the break
                    // itself starts after the switch.
                    endAniBlock.Add(onBlock);
                    break;

                case OnBlockType.LayerBlock2:
                    var layerBlock = onBlock as LayerBlock;

                    //when first destroyed, two animation can be played before end.
                    var retVal = layerBlock.BreakLayerBlock(blockState == DestroyBlockState.First);
                    if (retVal)
                    {
                        return true;
                    }
                    break;

                case OnBlockType.BoomBlock:
                    var boomBlock = onBlock as BoomBlock;
                    // The flag makes a boom piece fire its lasers once even when several lines
                    // reach it.
                    if (boomBlock.isAnimated)
                    {
                        return true;
                    }
                    
                    var boomLaser = boomLaserPool.PopLaser();
                    
                    boomBlock.isAnimated = true;
                    laserList.Add(boomLaser);

                    for(int i=0;i< crossBoomPosList.Count;++i)
                    {
                        if (destroyPos == crossBoomPosList[i])
                        {
                            // The horizontal laser takes its y from column 4 of the hit row and
                            // the vertical laser its x from row 4 of the hit column; only that one
                            // coordinate is used.
                            boomLaser.InitBoomLaser(LaserDir.Horizontal, boomBlock.shapeID,
                            new Vector2(0, boardBlocks[4, destroyPos.y].transform.localPosition.y));

                            var widthLaser = boomLaserPool.PopLaser();
                            widthLaser.InitBoomLaser(LaserDir.Vertical, boomBlock.shapeID, 
                                new Vector2(boardBlocks[destroyPos.x, 4].transform.localPosition.x, 0));

                            boomAniPosList.Add(new SourceBlockData(destroyPos, BoomDir.Both));
                            laserList.Add(widthLaser);
                            return true;
                        }
                    }

                    // A hit travelling up or down fires a horizontal laser along the piece's row,
                    // and one travelling left or right a vertical laser along its column.
                    if (dir == Direction.Down || dir == Direction.Up)
                    {
                        boomLaser.InitBoomLaser(LaserDir.Horizontal, boomBlock.shapeID, 
                            new Vector2(0, boardBlocks[4, destroyPos.y].transform.localPosition.y));
                        boomAniPosList.Add(new SourceBlockData(destroyPos, BoomDir.Width));
                    }
                    else if (dir == Direction.Left || dir == Direction.Right)
                    {
                        boomLaser.InitBoomLaser(LaserDir.Vertical, boomBlock.shapeID, 
                            new Vector2(boardBlocks[destroyPos.x, 4].transform.localPosition.x, 0));
                        boomAniPosList.Add(new SourceBlockData(destroyPos, BoomDir.Height));
                    }
                    return true;
            }

            // Reached by normal pieces, by types the switch does not handle, and by a layer piece
            // whose BreakLayerBlock returned false; the cell is emptied and the break routine
            // returns the piece to the pool when it ends.
            animationBoard[destroyPos.x, destroyPos.y] = null;
            var coroutine = StartCoroutine(onBlock.BreakBlock(() => {
                blockPool.PushBlock(onBlock);
                endAniBlock.Remove(onBlock);
            }));
            blockAnimRoutine.Add(coroutine);

            return true;
        }
        #endregion

        /// <summary>
        /// Counts the shapes that fit somewhere in at least one orientation, then asks the
        /// controller to end or save the game; with isCallBack false it only refreshes the
        /// generator's landing data.
        /// </summary>
        public void CheckGameOver(Shape[] currShapes, bool isCallBack = true)
        {
            int overedShapeCnt = 0;
            bool isOvered = false;

            for(int i=0;i<currShapes.Length;++i)
            {
                isOvered = false;
                // Tests the shape and then calls RotateShape, four times, so each tested
                // orientation is the one before a rotation.
                for (int j = 0; j < 4; ++j)
                {
                    // IsOverlapedShape returns true when a free placement exists, so the count
                    // grows once per shape that fits in any tested orientation.
                    if (IsOverlapedShape(currShapes[i]) && !isOvered)
                    {
                        overedShapeCnt++;
                        isOvered = true;
                    }
                    currShapes[i].RotateShape(false);
                }
            }

            // Refreshed before the early return, so it is up to date in either mode.
            shapeGenerator.UpdateCanLandShapeData();
            if (!isCallBack)
            {
                return;
            }

            // No held shape fits: the game ends with true when the generator also reports no
            // landable shape data, otherwise with false and then a save.
            if (overedShapeCnt == 0)
            {
                if(!shapeGenerator.IsHaveCanLandShapeData())
                {
                    Singleton<InGameController>.Instance.OnGameOver(true);

                    return;
                }
                else
                {
                    Singleton<InGameController>.Instance.OnGameOver(false);
                }
            }

            // Saving is skipped only on the first game-over path, which returns before reaching
            // here.
            Singleton<InGameController>.Instance.SaveInGameData();
        }

        /// <summary> returns whether shape can be overlaped from boardSaveData.</summary>
        public bool IsOverlapedShape(Shape shape)
        {
            // Tries every origin that keeps the shape's array inside the board and returns true at
            // the first one where no filled shape cell meets an occupied cell.
            var curShapeArr = shape.blockArr;
            // For a board 8 wide and a shape 3 wide, 8 + 1 - 3 = 6 origins (0 to 5) are tried
            // along x.
            var minOverPos = new IntVec2(boardSize.x + 1 - curShapeArr.GetLength(0),
                boardSize.y + 1 - curShapeArr.GetLength(1));
            for (int i = 0; i < minOverPos.y; ++i)
            {
                for (int j = 0; j < minOverPos.x; ++j)
                {
                    if (!BlockOverlaped(curShapeArr, new IntVec2(j, i)))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary> returns whether shape can be overlaped from boardSaveData.</summary>
        public bool IsOverlapedShape(ArrayLayout shapeArrayLayout, int rotCount)
        {
            // Converts the layout to a bool grid, then tests rotCount orientations, rotating right
            // between tries; rotCount 0 returns false without testing.
            var curShapeArr = GameUtil.ArrLayoutToBoolArray(shapeArrayLayout);

            for(int i=0;i<rotCount;++i)
            {
                var minOverPos = new IntVec2(boardSize.x + 1 - curShapeArr.GetLength(0),
                boardSize.y + 1 - curShapeArr.GetLength(1));
                for (int j = 0; j < minOverPos.y; ++j)
                {
                    for (int k = 0; k < minOverPos.x; ++k)
                    {
                        if (!BlockOverlaped(curShapeArr, new IntVec2(k, j)))
                        {
                            return true;
                        }
                    }
                }

                // No rotation follows the last try, so exactly rotCount orientations are tested.
                if(i < rotCount-1)
                {
                    curShapeArr = GameUtil.RotateToRightArray(curShapeArr);
                }
            }
            
            return false;
        }

        /// <summary>
        /// Reports whether any filled cell of the shape, offset by the origin, lands on an occupied
        /// cell; the caller must keep the origin in range or the index throws.
        /// </summary>
        private bool BlockOverlaped(OnBoardBlock[,] curShapeArr, IntVec2 boardMinPos)
        {
            for (int i = 0; i < curShapeArr.GetLength(1); ++i)
            {
                for (int j = 0; j < curShapeArr.GetLength(0); ++j)
                {
                    if (curShapeArr[j, i] == null)
                    {
                        continue;
                    }
                    if (onBoard[boardMinPos.x + j, boardMinPos.y + i] != null)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private bool BlockOverlaped(ArrayLayout curShapeArr, IntVec2 boardMinPos)
        {
            // The layout is indexed rows[y].row[x], the reverse of the [x, y] order of the other
            // overloads.
            for(int i=0;i<curShapeArr.height;++i)
            {
                for(int j=0;j<curShapeArr.width;++j)
                {
                    if (!curShapeArr.rows[i].row[j])
                    {
                        continue;
                    }
                    if(onBoard[boardMinPos.x + j, boardMinPos.y + i] != null)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private bool BlockOverlaped(bool[,] boolArray, IntVec2 boardMinPos)
        {
            for (int i = 0; i < boolArray.GetLength(1); ++i)
            {
                for (int j = 0; j < boolArray.GetLength(0); ++j)
                {
                    if (!boolArray[j, i])
                    {
                        continue;
                    }
                    if (onBoard[boardMinPos.x + j, boardMinPos.y + i] != null)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Hands out a pooled piece of the given type without placing it on the board.
        /// </summary>
        public OnBoardBlock GetOnBoardBlock(OnBlockType blockType)
        {
            return blockPool.GetBlock(blockType);
        }

        /// <summary>
        /// Picks uniformly among cells saved as normal pieces, reading the save grid rather than
        /// onBoard.
        /// </summary>
        public IntVec2 GetRandomPosByNormalBlock()
        {
            var normalBlockPosList = new List<IntVec2>();
            for (int i = 0; i < boardSize.y; ++i)
            {
                for (int j = 0; j < boardSize.x; ++j)
                {
                    if (saveBlockData[j, i].onBlockType == OnBlockType.NormalBlock)
                    {
                        normalBlockPosList.Add(new IntVec2(j, i));
                    }
                }
            }

            if (normalBlockPosList.Count == 0)
            {
                // Throws when the board holds no normal piece, so callers must expect an exception
                // on such boards.
                throw new Exception();
            }

            return normalBlockPosList[UnityEngine.Random.Range(0, normalBlockPosList.Count)];
        }

        /// <summary>
        /// Returns the background cell's world position; out-of-board positions throw.
        /// </summary>
        public Vector2 GetBoardTrsPosByPos(IntVec2 pos)
        {
            if (pos.x < 0 || pos.x > boardSize.x - 1 || pos.y < 0 || pos.y > boardSize.y - 1)
            {
                throw new Exception();
            }

            return boardBlocks[pos.x, pos.y].transform.position;
        }

        /// <summary>
        /// Returns the piece at a cell, or null when empty; out-of-board positions throw.
        /// </summary>
        public OnBoardBlock GetBlockByOnBoard(IntVec2 pos)
        {
            if (pos.x < 0 || pos.x > boardSize.x - 1 || pos.y < 0 || pos.y > boardSize.y - 1)
            {
                throw new Exception();
            }

            return onBoard[pos.x, pos.y];
        }

        /// <summary>
        /// Changes only the saved type of an occupied cell; the piece object is swapped separately
        /// by PlayReplaceBlockAni, and empty cells are left alone.
        /// </summary>
        public void ReplaceBlock(OnBlockType replaceType, IntVec2 pos)
        {
            if (pos.x < 0 || pos.x > boardSize.x - 1 || pos.y < 0 || pos.y > boardSize.y - 1)
            {
                throw new Exception();
            }

            OnBoardBlock srcBlock = onBoard[pos.x, pos.y];
            if (srcBlock == null)
            {
                return;
            }

            saveBlockData[pos.x, pos.y].onBlockType = replaceType;
        }

        /// <summary>
        /// Swaps the piece at an occupied cell for replaceBlock; with isInitReplace it takes the
        /// old piece's shape id and colour, and the old piece goes back to the pool.
        /// </summary>
        public void PlayReplaceBlockAni(OnBoardBlock replaceBlock, IntVec2 pos, bool isInitReplace = true)
        {
            if (pos.x < 0 || pos.x > boardSize.x - 1 || pos.y < 0 || pos.y > boardSize.y - 1)
            {
                throw new Exception();
            }

            OnBoardBlock srcBlock = onBoard[pos.x, pos.y];
            if(srcBlock == null)
            {
                return;
            }
            onBoard[pos.x, pos.y] = null;

            replaceBlock.transform.SetParent(onBlockTrs, false);
            replaceBlock.transform.position = boardBlocks[pos.x, pos.y].transform.position;

            if (isInitReplace)
            {
                replaceBlock.InitOnBoardBlock(srcBlock.shapeID, srcBlock.GetBlockColor());
            }

            onBoard[pos.x, pos.y] = replaceBlock;
            // Returned last, after its shape id and colour have been read.
            blockPool.PushBlock(srcBlock);
        }

        /// <summary>
        /// Clears a random 5 by 5 area with forced removal, then plays the revive animation over
        /// those cells.
        /// </summary>
        public void ReviveBoard()
        {
            var holeSize = 5;
            var ranPos = new IntVec2();
            holeAnimationList.Clear();

            // Range excludes its maximum, so the hole fits: on a board 8 wide the left edge is 0
            // to 3, and 3 + 5 = 8.
            ranPos.x = UnityEngine.Random.Range(0, boardSize.x - holeSize + 1);
            ranPos.y = UnityEngine.Random.Range(0, boardSize.y - holeSize + 1);
            
            for(int i=ranPos.y;i<ranPos.y+holeSize;++i)
            {
                for(int j=ranPos.x;j<ranPos.x+holeSize;++j)
                {
                    // Forced removal skips special rules and parks each piece in animationBoard
                    // for the revive action.
                    DestroyBlock(new IntVec2(j, i), true, false, true);
                    // All 25 cells are listed whether or not they held a piece.
                    holeAnimationList.Add(new IntVec2(j, i));
                }
            }

            // Refreshed right after the hole is cut so the landing data reflects the freed space.
            shapeGenerator.UpdateCanLandShapeData();
            if (holeAnimationList.Count == 0)
            {
                return;
            }

            StartCoroutine(PlayBoardAnimation(BoardActionAni.Revive));
        }

        /// <summary>
        /// No bounds check here; out-of-board positions throw from the array access.
        /// </summary>
        public Transform GetBoardBlockTrs(IntVec2 pos)
        {
            return boardBlocks[pos.x, pos.y].transform;
        }

        /// <returns>checking board is all cleared </returns>
        public bool IsClear()
        {
            // The board counts as cleared only when no onBoard cell holds a piece; parked pieces
            // in animationBoard are not counted.
            for(int i=0;i<onBoard.GetLength(1);++i)
            {
                for(int j=0;j<onBoard.GetLength(0); ++j)
                {
                    if(onBoard[j,i] != null)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        #region UTILLS
        /// <summary>
        /// Resets every background cell to the start colour, removing any placement highlight.
        /// </summary>
        public void ClearBoardColor()
        {
            for (int i = 0; i < boardSize.y; ++i)
            {
                for (int j = 0; j < boardSize.x; ++j)
                {
                    boardBlocks[j, i].SetBlockColor(boardInitColor);
                }
            }
        }
        #endregion

        /// <summary>
        /// Fades out the placed pieces one row at a time from the top.
        /// </summary>
        public IEnumerator DisableAllBlock(float lineDelay, float blockFadeTime)
        {
            for (int height = 0; height < boardSize.y; ++height)
            {
                for (int i = 0; i < boardSize.x; ++i)
                {
                    if (onBoard[i, height] != null)
                    {
                        onBoard[i,height].ActivateBlock(false, blockFadeTime);
                    }
                }
                // The wait follows each row, the last included, so the routine takes rows ×
                // lineDelay seconds.
                yield return new WaitForSeconds(lineDelay);
            }
        }
    }
}
