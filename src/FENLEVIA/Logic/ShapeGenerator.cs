/*
 * Keeps a tray of blockCount shapes filled, building each one from a pooled Shape and pooled
 * blocks and wiring its callbacks to the GameBoard and back to PushToShapePool. New shapes come
 * from a weighted random draw over the shapes unlocked by the current break-line count, or, when a
 * slot is refilled, from the shapes the board reports as able to land. PreInit must run first,
 * since it builds the pools, reads the setting and shape tables and subscribes to break-line
 * changes; InitShapeGenerator or InitForTutorial then deals the first tray. Shapes used up without
 * refill leave their slot empty until the whole tray is gone, and then ReloadBlocks deals a full
 * new set. GetSaveShapeData and the saved-data AddBlock overload carry the tray, with rotation and
 * block types, across a save.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FENLEVIA.Sdb;
using FENLEVIA.Util;
using FENLEVIA.Base;
using FENLEVIA.Tutorial;
using UnityEngine.UI;

namespace FENLEVIA.Logic
{
    public class ShapeGenerator : MPObject
    {
        [SerializeField] private Shape shapePrefab;
        /// <summary>
        /// Number of tray slots, also passed as the size when the shape pool is created.
        /// </summary>
        [SerializeField] private int blockCount;
        [SerializeField] private GameBoard gameBoard;
        [SerializeField] private DynamicOnBoardBlockPool blockPool;
        [SerializeField] private Text debugText;

        private List<int> debugList;
        /// <summary>
        /// Shape IDs the random draw must skip during the current tray; ReloadBlocks replaces its
        /// contents with currBlockIgnoreList after each full deal.
        /// </summary>
        public List<int> blockIgnoreList { get; private set; }
        private ShapeData[] totalShapes;
        public List<Shape> shapeList { get; private set; }
        /// <summary>
        /// Shapes whose requireLine the current break-line count reaches; canUseShapesFrequency
        /// holds the sum of their weights.
        /// </summary>
        private List<ShapeData> canUseShapes;
        /// <summary>
        /// The part of canUseShapes the board accepts, minus gameSetting.ignoreBlockIDs; refills
        /// draw from it.
        /// </summary>
        private List<ShapeData> canLandShapeList;
        /// <summary>
        /// IDs from gameSetting.ignoreOverlapIDs drawn during the deal in progress; they are barred
        /// for the rest of that deal and, through blockIgnoreList, for the next one.
        /// </summary>
        private List<int> currBlockIgnoreList;
        float canUseShapesFrequency = 0;
        private ObjectPool<Shape> shapePool;
        private GameSetting gameSetting;
        private ShapeArray shapeConstData;
        private TestDefaultSkinData defaultSkin;
        private Vector2 shapeStartPos;
        /// <summary>
        /// Slot pitch, the shape prefab width plus the 50 unit margin; for example, a prefab 300
        /// wide gives slots 350 apart.
        /// </summary>
        private float widthAndMargin;
        private int randomSeed;
        private List<int> randCanLandShapeList = new List<int>();
        public override void PreInit()
        {
            base.PreInit();
            debugList = new List<int>();

            gameSetting = SdbInstance<GameSetting>.Get();
            defaultSkin = SdbInstance<TestDefaultSkinData>.Get();
            shapePool = new ObjectPool<Shape>(shapePrefab, "Shape", transform, blockCount, blockCount / 2);
            shapeList = new List<Shape>();
            canUseShapes = new List<ShapeData>();
            canLandShapeList = new List<ShapeData>();
            currBlockIgnoreList = new List<int>();
            blockIgnoreList = new List<int>();

            // From here on every break-line change rebuilds canUseShapes.
            PreInitBlockSetting();
            InitShapeData();
            blockPool.PreInitDynamicBlockpool();

            // shapeStartPos gets the first slot's x for blockCount slots of prefab width spaced by
            // this margin.
            float margin = 50;
            shapeStartPos = new Vector2(
              GameUtil.GetDivideStartPos(shapePrefab.GetComponent<RectTransform>().rect.width, margin, blockCount, true)
                 , 0
            );

            widthAndMargin = shapePrefab.GetComponent<RectTransform>().rect.width + margin;

        }

        private void PreInitBlockSetting()
        {
            InGameData.Instance.OnNotifyChangedBreakLine += this.SetCanUseShapeList;
        }
        private void InitShapeData()
        {
            shapeConstData = SdbInstance<ShapeArray>.Get();
            totalShapes = shapeConstData.shapes;
            for (int i = 0; i < totalShapes.Length; i++)
            {
                // One zero counter per shape, used by WriteDebugText.
                debugList.Add(0);
            }
        }

        /// <summary>
        /// Deals the tutorial tray: slot i gets shapeIDs[i] with rotation index 0, so the array
        /// needs at least blockCount entries. Setting isInit makes the next InitShapeGenerator skip
        /// its own deal.
        /// </summary>
        public void InitForTutorial(int[] shapeIDs)
        {
            // 초기 블럭 생성 하는 함수
            Vector2 currPos = shapeStartPos;
            for (int i = 0; i < blockCount; i++)
            {
                AddBlock(currPos, false, shapeIDs[i], 0, true);
                currPos.x += widthAndMargin;
            }
            isInit = true;
        }

        public void InitShapeGenerator(SaveShapeData[] saveShape, List<int> blockIgnoreList)
        {
            // The caller's list is stored by reference, so ReloadBlocks later rewrites that same
            // list.
            this.blockIgnoreList = blockIgnoreList;
            SetCanUseShapeList(InGameData.Instance.BreakLineCount);
            UpdateCanLandShapeData();
            // When a tutorial or an earlier call has already dealt the tray, only the two shape
            // lists above are refreshed.
            if (isInit) { return; }

            base.Init();

            // Generator Start 일때 동작 하는 부분
            Vector2 currPos = shapeStartPos;
            // Saved shapes fill the slots from the left.
            for (int i = 0; i < saveShape.Length; i++)
            {
                AddBlock(currPos, saveShape[i]);
                currPos.x += widthAndMargin;
            }
            // Deals a full random tray only when no saved shape was restored; otherwise it returns
            // at once.
            ReloadBlocks();
        }

        /// <summary>
        /// Each live shape goes back to the pool with its blocks returned to blockPool, before the
        /// block pool itself is released.
        /// </summary>
        public override void Release()
        {
            base.Release();
            for (int i = 0; i < shapeList.Count; i++)
            {
                shapePool.Push(shapeList[i]);
                shapeList[i].ReleaseShape(blockPool);
            }
            shapeList.Clear();

            blockPool.ReleaseDynamicBlockPool();
        }

        /// <summary>
        /// Runs only with an empty tray. The draws below read blockIgnoreList and
        /// currBlockIgnoreList; afterwards the IDs collected in this deal become the ignore list
        /// for the next deal and the collector is cleared.
        /// </summary>
        private void ReloadBlocks()
        {
            if (!IsEmptyList()) { return; }

            Vector2 currPos = shapeStartPos;
            for (int i = 0; i < blockCount; i++)
            {
                AddBlock(currPos);
                currPos.x += widthAndMargin;
            }
            blockIgnoreList.Clear();
            blockIgnoreList.AddRange(currBlockIgnoreList);
            currBlockIgnoreList.Clear();
        }

        /// <summary>
        /// Fades every block in the tray, then waits a fixed 0.2 seconds whatever blockFadeTime is.
        /// </summary>
        public IEnumerator DisableAllBlock(float blockFadeTime)
        {
            for (int i = 0; i < shapeList.Count; i++)
            {
                shapeList[i].SetActivate(false, blockFadeTime);
            }
            yield return new WaitForSeconds(0.2f);
        }

        /// <summary>
        /// Chooses the shape by mode: with isCheckBoard, a landable shape other than shapeID, the
        /// previous one; with shapeID 999, a weighted random draw; otherwise the table entry for
        /// shapeID, as in the tutorial. rotIdx -1 picks a random starting rotation; any other value
        /// is the number of quarter turns.
        /// </summary>
        private void AddBlock(Vector2 spawnPos, bool isCheckBoard = false, int shapeID = 999, int rotIdx = -1, bool isTuto = false)
        {
            OnBoardBlock[] blocks;
            ShapeData selectedShape;
            if (isCheckBoard) // 보드판 체크
            {
                selectedShape = GetShapeDataFromBoard(shapeID);
                blocks = GetBlocksByShape(selectedShape.shapeArr);
            }
            else if (shapeID == 999) // 랜덤으로
            {
                selectedShape = GetRandomShapeData();
                blocks = GetBlocksByShape(selectedShape.shapeArr);
            }
            else // 튜토리얼 모드 일때
            {
                selectedShape = shapeConstData.shapes[shapeID];
                blocks = GetBlocksByShape(shapeConstData.shapes[shapeID].shapeArr);
            }

            InitShapePrefab(spawnPos, RotationShapeArr(selectedShape.shapeArr, selectedShape.rotateCnt, rotIdx), selectedShape.shapeId, blocks, isTuto);
        }

        /// <summary>
        /// Restores a saved shape: the saved grid already holds its rotation, so none is applied,
        /// and its block types are matched to the cells in row-major order.
        /// </summary>
        private void AddBlock(Vector2 spawnPos, SaveShapeData saveData)
        {
            OnBoardBlock[] blocks = GetBlocksByShape(GameUtil.BoolArrayToArrLayout(saveData.blockArr), saveData.onBlockTypes.ToArray());
            InitShapePrefab(spawnPos, GameUtil.BoolArrayToArrLayout(saveData.blockArr), saveData.shapeID, blocks, false);
        }

        /// <summary>
        /// Spawns the shape at local x 700 and lets ShowShape slide it into its slot. Handlers are
        /// added with +=, and ReleaseShape nulls them, so a reused shape carries one handler of
        /// each kind. showRoutine receives the new coroutine so IsShowingAnimation can see it.
        /// </summary>
        private void InitShapePrefab(Vector2 spawnPos, ArrayLayout shapeArr, int shapeID, OnBoardBlock[] blocks, bool isTuto)
        {
            Color shapeColor = defaultSkin.GetShapeColor(shapeID);

            Shape spawnedShape = shapePool.Pop();
            spawnedShape.InitShape(shapeArr, shapeID, blocks, shapeColor, isTuto);
            spawnedShape.transform.localPosition = new Vector2(700f, 0f);
            shapeList.Add(spawnedShape);
            spawnedShape.OnCheckingBoard += gameBoard.CheckingBoard;
            spawnedShape.OnDestoryShape += PushToShapePool;
            spawnedShape.OnUpdateShape += gameBoard.UpdateShape;

            spawnedShape.showRoutine = RestartCo(spawnedShape.showRoutine, spawnedShape.ShowShape(spawnPos));
        }

        private ArrayLayout RotationShapeArr(ArrayLayout shapeArr, int totalRotCnt, int idx = -1)
        {
            // Random.Range with int bounds excludes the upper bound, so a shape with rotateCnt 4
            // starts with 0 to 3 quarter turns and one with rotateCnt 1 always with 0.
            int rotateCnt = idx == -1 ? Random.Range(0, totalRotCnt) : idx;
            bool[,] array = GameUtil.ArrLayoutToBoolArray(shapeArr);
            // Shape Start InitPos Rotate (Num * 90degree clock)
            for (int i = 0; i < rotateCnt; i++)
            {
                array = GameUtil.RotateToRightArray<bool>(array);
            }
            return GameUtil.BoolArrayToArrLayout(array);
        }

        private bool IsEmptyList()
        {
            return shapeList.Count == 0;
        }

        /// <summary>
        /// Called through each shape's OnDestoryShape. With isReFill the shape's blocks return to
        /// blockPool, and a new landable shape different from the old one is spawned at once at the
        /// old shape's local position. Without it the blocks are left as they are, and the tray is
        /// only redealt once it is empty. Either way the board then checks for game over against
        /// the remaining shapes.
        /// </summary>
        private void PushToShapePool(Shape shape, bool isReFill)
        {
            shapePool.Push(shape);
            shapeList.Remove(shape);
            if (isReFill)
            {
                shape.ReleaseShape(blockPool);
                AddBlock(shape.transform.localPosition, isReFill, shape.shapeID);
            }
            else
            {
                shape.ReleaseShape();
                if (IsEmptyList())
                {
                    ReloadBlocks();
                }
            }
            gameBoard.CheckGameOver(shapeList.ToArray(), true);
        }

        /// <summary>
        /// Example: requireLine values 0, 5 and 10 with newLine 6 admit the first two shapes and
        /// add up their frequencies.
        /// </summary>
        private void SetCanUseShapeList(int newLine)
        {
            canUseShapes.Clear();
            canUseShapesFrequency = 0;
            for (int i = 0; i < totalShapes.Length; i++)
            {
                if (newLine >= totalShapes[i].requireLine)
                {
                    canUseShapesFrequency += totalShapes[i].frequency;
                    canUseShapes.Add(totalShapes[i]);
                }
            }
            Debug.Log("FULL FRE: " + (canUseShapesFrequency * 100).ToString());
        }

        public bool IsHaveCanLandShapeData()
        {
            return canLandShapeList.Count > 0;
        }

        /// <summary>
        /// True while the slide-in coroutine of any shape is still running.
        /// </summary>
        public bool IsShowingAnimation()
        {
            for (int i = 0; i < shapeList.Count; i++)
            {
                if (shapeList[i].showRoutine != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Rebuilds canLandShapeList from canUseShapes, keeping the shapes for which
        /// gameBoard.IsOverlapedShape returns true and whose ID is not in
        /// gameSetting.ignoreBlockIDs. It reads canUseShapes, so InitShapeGenerator calls it after
        /// SetCanUseShapeList.
        /// </summary>
        public void UpdateCanLandShapeData()
        {
            canLandShapeList.Clear();
            for (int i = 0; i < canUseShapes.Count; i++)
            {
                if (gameBoard.IsOverlapedShape(canUseShapes[i].shapeArr, canUseShapes[i].rotateCnt))
                {
                    //IGNORE  LIST Check
                    bool isIgnored = false;
                    for (int j = 0; j < gameSetting.ignoreBlockIDs.Length; j++)
                    {
                        //ignore쪽으로
                        if (gameSetting.ignoreBlockIDs[j] == canUseShapes[i].shapeId)
                        {
                            isIgnored = true;
                            break;
                        }
                    }
                    if (isIgnored)
                        continue;

                    canLandShapeList.Add(canUseShapes[i]);
                }
            }
        }
        /// <summary>
        /// Returns null only when the shape table was never loaded; otherwise it returns an entry
        /// of canUseShapes chosen by weight.
        /// </summary>
        private ShapeData GetRandomShapeData()
        {
            if (totalShapes == null)
            {
                Debug.LogError("Shape Data is NULL!!!!");
                return null;
            }

            //IGNORE LIST Check
            return canUseShapes[GetRandomShapeIdxByFrequency()];
        }

        /// <summary>
        /// Candidates start as a copy of canLandShapeList, minus prevShapeID and every ID already
        /// in the tray; the loop runs backwards so removals do not skip entries. Returns null when
        /// nothing can land at all.
        /// </summary>
        private ShapeData GetShapeDataFromBoard(int prevShapeID)
        {
            if (!IsHaveCanLandShapeData())
            {
                return null;
            }

            List<ShapeData> tempLandShapeList = new List<ShapeData>(canLandShapeList);
            for (int i = tempLandShapeList.Count - 1; i >= 0; i--)
            {
                if (tempLandShapeList[i].shapeId == prevShapeID)
                {
                    tempLandShapeList.Remove(tempLandShapeList[i]);
                    continue;
                }

                for (int j = 0; j < shapeList.Count; j++)
                {
                    if (tempLandShapeList[i].shapeId == shapeList[j].shapeID)
                    {
                        tempLandShapeList.Remove(tempLandShapeList[i]);
                        break;
                    }
                }
            }
            // If nothing distinct remains, falls back to the first slot's shape, then to the
            // previous shape, when either still fits, then to any shape that fits.
            if (tempLandShapeList.Count == 0)
            {
                if (shapeList.Count > 0) // 한 슬롯이 비어 있는데 해당 필드삽입 모양이 다른 블럭을 보고 있을 때
                {
                    // totalShapes is indexed by shape id (shapes[i].shapeId == i).
                    ShapeData shapeData = totalShapes[shapeList[0].shapeID];
                    for (int i = 0; i < canLandShapeList.Count; i++)
                    {
                        if (shapeData.shapeId == canLandShapeList[i].shapeId)
                        {
                            return shapeData;
                        }
                    }
                }

                ShapeData shapeDataByPrevID = totalShapes[prevShapeID];
                for (int i = 0; i < canLandShapeList.Count; i++)
                {
                    if (shapeDataByPrevID.shapeId == canLandShapeList[i].shapeId)
                    {
                        return shapeDataByPrevID;
                    }
                }
                // As a last resort any landable shape is allowed, even one already shown; the list
                // is only read from here on, so sharing it without a copy leaves canLandShapeList
                // intact.
                tempLandShapeList = canLandShapeList;
            }
            return tempLandShapeList[Random.Range(0, tempLandShapeList.Count)];
        }

        /// <summary>
        /// Takes one pooled block per true cell of shapeArr. With isExternal every block is normal.
        /// With no blockData, at most one random cell becomes a LayerBlock2, and only when the
        /// special-block cycle for the current break-line count allows it. With blockData, entry i
        /// sets the type of the i-th true cell, so it needs at least that many entries.
        /// </summary>
        public OnBoardBlock[] GetBlocksByShape(ArrayLayout shapeArr, OnBlockType[] blockData = null, bool isExternal = false)
        {
            int count = 0;
            for (int row = 0; row < shapeArr.rows.Length; row++)
            {
                bool[] rowVal = shapeArr.rows[row].row;
                for (int col = 0; col < rowVal.Length; col++)
                {
                    if (rowVal[col])
                    {
                        count++;
                    }
                }
            }
            OnBoardBlock[] tempBlock = new OnBoardBlock[count];

            if (isExternal)
            {
                for (int i = 0; i < count; i++)
                {
                    tempBlock[i] = blockPool.GetBlock(OnBlockType.NormalBlock);
                }
                return tempBlock;
            }
            bool isSpawn = false;
            int spawnIdx = 99;

            RandomLineCycle cycle = gameSetting.specialBlockCycleDic[OnBlockType.LayerBlock2];

            if (blockData == null)
            {
                if (GameUtil.IsSpawnSpecialBlock(cycle, InGameData.Instance.BreakLineCount))
                {
                    isSpawn = true;
                    spawnIdx = Random.Range(0, count);
                }

                for (int i = 0; i < count; i++)
                {
                    if (isSpawn && spawnIdx == i)
                    {
                        tempBlock[i] = blockPool.GetBlock(OnBlockType.LayerBlock2);
                    }
                    else
                    {
                        tempBlock[i] = blockPool.GetBlock(OnBlockType.NormalBlock);
                    }
                }

            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    if (blockData[i] == OnBlockType.LayerBlock2)
                        tempBlock[i] = blockPool.GetBlock(OnBlockType.LayerBlock2);
                    else
                        tempBlock[i] = blockPool.GetBlock(OnBlockType.NormalBlock);
                }
            }

            return tempBlock;
        }

        /// <summary>
        /// Returns an index into canUseShapes, not a shape ID. Weights are scaled by 100 and
        /// truncated, and a draw in [0, total) picks the first shape whose running sum reaches it.
        /// Example: weights 0.5, 0.3 and 0.2 give sums 50, 80 and 100 and draws 0 to 99, so draws 0
        /// to 50 pick the first, 51 to 80 the second and 81 to 99 the third. Draws repeat until the
        /// ID is in neither ignore list.
        /// </summary>
        private int GetRandomShapeIdxByFrequency()
        {
            int shapeID = 0;
            int retIdx = 0;
            bool isValid = false;

            while (!isValid)
            {
                Debug.Log("AAA: " + (int)(canUseShapesFrequency * 100));
                // Ratio 를 정수로 바꾸기 위해서 100을 곱함 ex) 2.7 -> 270
                int randFrequency = Random.Range(0, (int)(canUseShapesFrequency * 100));
                Debug.Log("randFrequency: " + randFrequency);
                // 100 사이의 rand 숫자, ratio 합인 100이 넘을 때 처음으로 막히는 범위의 숫자 인덱스를 선택
                int frequencySum = 0;
                for (int i = 0; i < canUseShapes.Count; i++)
                {
                    // int형으로 변환 시키기 위해 100을 곱함 ex) 2.7 -> 270 
                    frequencySum += (int)(canUseShapes[i].frequency * 100);
                    if (randFrequency <= frequencySum)
                    {
                        shapeID = canUseShapes[i].shapeId;
                        retIdx = i;
                        break;
                    }
                }

                //맞고 있는 모양 확인 예외처리 
                isValid = true;
                for (int i = 0; i < blockIgnoreList.Count; i++)
                {
                    if (blockIgnoreList[i] == shapeID)
                    {
                        Debug.Log("_____IGNORE!!_____" + shapeID);
                        isValid = false;
                        break;
                    }
                }

                //생성중 난관처리
                for (int i = 0; i < currBlockIgnoreList.Count; i++)
                {
                    if (currBlockIgnoreList[i] == shapeID)
                    {
                        Debug.Log("_____IGNORE!!___Curr__" + shapeID);
                        isValid = false;
                        break;
                    }
                }
            }

            // A picked ID is recorded once for each matching entry in ignoreOverlapIDs.
            int[] ignoreIDs = gameSetting.ignoreOverlapIDs;
            for (int i = 0; i < ignoreIDs.Length; i++)
            {
                if (ignoreIDs[i] == shapeID)
                {
                    currBlockIgnoreList.Add(shapeID);
                }
            }

            Debug.Log("RET IDX: " + retIdx);
            return retIdx;
        }

        /// <summary>
        /// Hands the tray to the item, then switches every shape into item mode: a press calls the
        /// item's OnClickedShape instead of starting a drag, and ReleaseShape later fires
        /// OnCancelUsingItem once.
        /// </summary>
        public void UseItem(ShapeItemInterface shapeItem)
        {
            shapeItem.StartItemUsing(shapeList.ToArray());
            for (int i = 0; i < shapeList.Count; i++)
            {
                shapeList[i].isUsingItem = true;
                shapeList[i].OnClickedShape = shapeItem.OnClickedShape;
                shapeList[i].OnCancelItemUse = shapeItem.OnCancelUsingItem;
            }
        }
        public bool IsUsingItem()
        {
            for (int i = 0; i < shapeList.Count; i++)
            {
                if (shapeList[i].isUsingItem)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// isCanMove false makes every shape ignore pointer down and up.
        /// </summary>
        public void SetCanUseShapes(bool isCan)
        {
            for (int i = 0; i < shapeList.Count; i++)
            {
                shapeList[i].isCanMove = isCan;
            }
        }

        /// <summary>
        /// Walks each grid row by row, left to right, the same order AcceptShape filled it in, so
        /// onBlockTypes lines up with the blockData indexes GetBlocksByShape reads on restore. The
        /// grid saved is the current one, so it may be rotated. onBlockTypes is cleared, not
        /// created, so SaveShapeData must construct that list itself.
        /// </summary>
        public List<SaveShapeData> GetSaveShapeData()
        {
            List<SaveShapeData> save = new List<SaveShapeData>();
            for (int i = 0; i < shapeList.Count; i++)
            {
                SaveShapeData saveShape = new SaveShapeData();
                OnBoardBlock[,] blocks = shapeList[i].blockArr;
                saveShape.blockArr = new bool[blocks.GetLength(0), blocks.GetLength(1)];
                saveShape.shapeID = shapeList[i].shapeID;
                saveShape.onBlockTypes.Clear();
                for (int row = 0; row < blocks.GetLength(1); row++)
                {
                    for (int col = 0; col < blocks.GetLength(0); col++)
                    {
                        if (blocks[col, row] != null)
                        {
                            saveShape.blockArr[col, row] = true;
                            saveShape.onBlockTypes.Add(blocks[col, row].blockType);
                        }
                    }
                }
                save.Add(saveShape);
            }
            return save;
        }

        /// <summary>
        /// Sends every shape back to its slot, then clears the colouring on the board.
        /// </summary>
        public void AllCancelShpaes()
        {
            for (int i = 0; i < shapeList.Count; i++)
            {
                shapeList[i].CancelShape();
            }
            gameBoard.ClearBoardColor();
        }

        /// <summary>
        /// idx -1 applies the lock to every tray slot; any other value is an index into shapeList.
        /// </summary>
        public void SetLockShapes(ShapeLockType lockType, bool enable, int idx = -1)
        {
            if(idx == -1)
            {
                for (int i = 0; i < shapeList.Count; i++)
                {
                    SetLockShape(lockType, enable, i);
                }
            }
            else
            {
                SetLockShape(lockType, enable, idx);
            }

        }

        /// <summary>
        /// Drag and Rotate each set one flag, and All sets both.
        /// </summary>
        private void SetLockShape(ShapeLockType lockType, bool enable, int idx)
        {
            switch (lockType)
            {
                case ShapeLockType.Drag:
                    shapeList[idx].isCanDrag = enable;
                    break;
                case ShapeLockType.Rotate:
                    shapeList[idx].isCanRotate = enable;
                    break;
                case ShapeLockType.All:
                    shapeList[idx].isCanDrag = enable;
                    shapeList[idx].isCanRotate = enable;
                    break;
            }
        }

        /// <summary>
        /// Adds one to the counter at idx, then writes all per-shape counters to debugText.
        /// </summary>
        private void WriteDebugText(int idx)
        {
            string debugStr = string.Empty;
            for (int i = 0; i < debugList.Count; i++)
            {
                if(i == idx)
                {
                    debugList[i] = debugList[i] + 1;
                }
                debugStr += "ID[" + i + "]:" + debugList[i] + " / ";
            }
            debugText.text = debugStr;
        }
    }
}
