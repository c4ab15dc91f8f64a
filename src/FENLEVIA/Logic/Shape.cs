/*
 * Drives one draggable piece in the tray: it lays pooled blocks out in a grid, lifts the piece
 * above the finger while it is dragged, and turns a tap into a clockwise quarter turn. The
 * generator calls InitShape and then runs ShowShape to slide the piece into its slot. Pointer
 * events start PressDownUpdate, which follows the pointer and reports each frame through
 * OnUpdateShape; OnPointerUp then asks OnCheckingBoard whether the piece landed, and either hands
 * it back through OnDestoryShape or sends it home. blockArr is the logical grid, indexed [column,
 * row], and RotateShape keeps it in step with the visual rotation, while ReleaseShape clears the
 * board and generator callbacks so a pooled instance can be set up again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using FENLEVIA.Sdb;
using FENLEVIA.Util;
using UnityEngine.EventSystems;
using FENLEVIA.GameScene;

namespace FENLEVIA.Logic
{
    public class Shape : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        /// <summary>
        /// Scale of the views child while the piece sits in the tray; a drag raises it to
        /// pressScale, and a failed drop or a cancel resets it.
        /// </summary>
        [Range(0, 1)]
        [SerializeField] private float initSclae = 0.7f;
        [Range(0, 1)]
        [SerializeField] private float pressScale = 0.9f;
        /// <summary>
        /// Parent of every block transform; scaling it resizes the drawn piece without touching the
        /// shape's own transform.
        /// </summary>
        [SerializeField] private Transform views;
        /// <summary>
        /// Multiplied by 100 and added to fingerShowHeight, the lift that keeps a dragged piece
        /// above the finger.
        /// </summary>
        [SerializeField] private float fingerMargin;
        [SerializeField] private float shapeMargin;

        /// <summary>
        /// Set by the generator on every spawn and cleared by ReleaseShape; the bool tells the
        /// receiver whether to refill the slot at once.
        /// </summary>
        public System.Action<Shape, bool> OnDestoryShape;
        public System.Action<Shape> OnUpdateShape;
        public System.Action<Shape> OnCheckingBoard = (Shape a) => { };
        public System.Action<Shape> OnClickedShape;
        public System.Action OnCancelItemUse;

        /// <summary>
        /// Logical grid of this piece, indexed [column, row], with null in empty cells; after a
        /// rotation its dimensions follow the rotated grid.
        /// </summary>
        public OnBoardBlock[,] blockArr { get; private set; }
        public ArrayLayout shapeArrLayout { get; private set; }
        public int shapeID { get; private set; }
        /// <summary>
        /// Block transforms and types in the row-major order in which the blocks were taken from
        /// the pool; rotation does not reorder them.
        /// </summary>
        public List<Transform> blockTrsList { get; private set; }
        public List<OnBlockType> blockTypeList { get; private set; }

        public bool isCanMove;
        public bool isCanRotate;
        public bool isCanDrag;

        public bool isFingerDown { get; private set; }
        public bool isUsingItem;
        /// <summary>
        /// Read by OnPointerUp right after OnCheckingBoard runs; this class only ever sets it
        /// false, so the board callback decides whether a drop counts.
        /// </summary>
        public bool isAttached;
        public bool isDragging;

        /// <summary>
        /// Next unused index into the pool array passed to InitShape; AcceptShape takes blocks from
        /// it in order.
        /// </summary>
        private int blockArrIdx = 0;
        private float blockSize;
        private Vector3 orignalSize;
        private Tweener moveTweener;
        private Vector2 originalLocalPos;
        private Camera cam;
        private Coroutine pressDown_Co;

        /// <summary>
        /// Vertical offset, in canvas units before scaling, between the pointer and the dragged
        /// piece; it is recomputed from the grid height on build and on every rotation.
        /// </summary>
        private float fingerShowHeight;
        private bool isTuto;
        private RectTransform canvasTrs;
        private Vector2 canvasSize;
        private Vector2 canvasScale;

        /// <summary>
        /// Non-null while ShowShape runs; the generator reads it to know whether a piece is still
        /// sliding in.
        /// </summary>
        public Coroutine showRoutine;

        /// <summary>
        /// Caches the camera and the canvas size and scale once; the lists are created here and
        /// only cleared on later InitShape calls, so a pooled instance reuses them.
        /// </summary>
        private void Awake()
        {
            cam = Camera.main;
            blockTrsList = new List<Transform>();
            blockTypeList = new List<OnBlockType>();

            canvasTrs = Singleton<InGameController>.Instance.canvas;
            canvasSize = Singleton<InGameController>.Instance.canvas.sizeDelta;
            canvasScale = Singleton<InGameController>.Instance.canvas.localScale;
        }

        /// <summary>
        /// Prepares a pooled piece for a new layout and resets its drag, attach and item state.
        /// </summary>
        public void InitShape(ArrayLayout shapeArr, int shapeID, OnBoardBlock[] blockPoolList, Color shapeColor, bool isTuto = false)
        {
            shapeArrLayout = shapeArr;
            this.shapeID = shapeID;
            this.isTuto = isTuto;
            // In tutorial mode isCanRotate and isCanDrag are left untouched, so locks set through
            // SetLockShapes hold.
            if (!isTuto)
            {
                isCanRotate = true;
                isCanDrag = true;
            }
            blockTrsList.Clear();
            blockTypeList.Clear();
            isCanMove = true;
            blockArrIdx = 0;
            transform.rotation = Quaternion.identity;
            // Pieces five or more cells wide or tall sit at 0.9 scale in the tray; a drag resets
            // the scale to 1.
            if (shapeArr.width >= 5 || shapeArr.height >= 5)
                orignalSize = new Vector3(0.9f, 0.9f, 0.9f);
            else
                orignalSize = Vector3.one;

            transform.localScale = orignalSize;

            // A null or empty pool array leaves blockSize at its previous value.
            if (blockPoolList != null && blockPoolList.Length > 0)
            {
                blockSize = blockPoolList[0].rectTrs.rect.width;
            }
            AcceptShape(blockPoolList, shapeColor);
            isAttached = false;
            isUsingItem = false;
            isDragging = false;
            // Stops any running scale tween on views before forcing the tray scale, so an
            // unfinished press animation cannot overwrite it.
            views.DOKill();
            views.localScale = new Vector3(initSclae, initSclae, initSclae);
        }

        /// <summary>
        /// Places one pooled block per true cell, scanning rows top to bottom and columns left to
        /// right, so the pool array must hold at least as many blocks as there are true cells and
        /// is consumed in that order. The row count must match the layout height and each row
        /// length its width, since blockArr is sized from width and height.
        /// </summary>
        private void AcceptShape(OnBoardBlock[] blockPoolList, Color shapeColor)
        {
            IntVec2 shapeArrCnt = new IntVec2(shapeArrLayout.width, shapeArrLayout.height);
            Vector2 startPos = new Vector2(
                            GameUtil.GetDivideStartPos(blockSize, shapeMargin, shapeArrCnt.x, true)
                            , GameUtil.GetDivideStartPos(blockSize, shapeMargin, shapeArrCnt.y, false)
                         );
            Vector2 currPos = startPos;

            // Distance between the centres of neighbouring blocks.
            float blockIndvSize = blockSize + shapeMargin;

            blockArr = new OnBoardBlock[shapeArrCnt.x, shapeArrCnt.y];
            // Example: fingerMargin 1, blockSize 100, shapeMargin 10 and 3 rows give 100 + 110 × 3
            // × 0.55 = 281.5.
            fingerShowHeight = (fingerMargin * 100) + (blockIndvSize * (shapeArrCnt.y * 0.55f));

            for (int row = 0; row < shapeArrLayout.rows.Length; row++)
            {
                ArrayLayout.rowData rowData = shapeArrLayout.rows[row];
                currPos.x = startPos.x;
                for (int col = 0; col < rowData.row.Length; col++)
                {
                    blockArr[col, row] = null;
                    if (rowData.row[col])
                    {
                        OnBoardBlock onBlock = blockPoolList[blockArrIdx];
                        onBlock.transform.SetParent(views);
                        onBlock.transform.localPosition = currPos;
                        onBlock.InitOnBoardBlock(shapeID, shapeColor);
                        blockArrIdx++;
                        blockArr[col, row] = onBlock;
                        blockTrsList.Add(onBlock.transform);
                        blockTypeList.Add(onBlock.blockType);
                    }
                    currPos.x += blockIndvSize;
                }
                // Rows go downward, so y drops by one step per row.
                currPos.y -= blockIndvSize;
            }
        }

        /// <summary>
        /// Completes any previous move so the new tween starts from a settled position, records the
        /// target as the home that failed drops and CancelShape return to, and clears showRoutine
        /// when the 0.3 second slide ends.
        /// </summary>
        public IEnumerator ShowShape(Vector2 spawnLocalPos)
        {
            CompleteTweener(moveTweener);
            originalLocalPos = spawnLocalPos;
            moveTweener = transform.DOLocalMove(spawnLocalPos, 0.3f);
            yield return moveTweener.WaitForCompletion();
            showRoutine = null;
        }

        /// <summary>
        /// Invokes a pending item-cancel callback once, then drops the board and generator
        /// callbacks so the next InitShapePrefab adds its handlers to empty delegates. Blocks go
        /// back to blockPool only when one is passed; otherwise they are left where they are.
        /// </summary>
        public void ReleaseShape(DynamicOnBoardBlockPool blockPool = null)
        {
            if (OnCancelItemUse != null) { OnCancelItemUse(); }
            OnCancelItemUse = null;

            // Destroy all Event
            OnCheckingBoard = null;
            OnDestoryShape = null;

            // Control Shape
            OnUpdateShape = null;
            CompleteTweener(moveTweener);

            if (blockPool == null)
                return;

            for (int row = 0; row < blockArr.GetLength(1); row++)
            {
                for (int col = 0; col < blockArr.GetLength(0); col++)
                {
                    if (blockArr[col, row] != null)
                    {
                        blockPool.PushBlock(blockArr[col, row]);
                    }
                }
            }
        }

        /// <summary>
        /// Forwards the activation flag and fade time to every non-null cell of the current grid.
        /// </summary>
        public void SetActivate(bool isActivate, float fadeTime)
        {
            for (int row = 0; row < blockArr.GetLength(1); row++)
            {
                for (int col = 0; col < blockArr.GetLength(0); col++)
                {
                    if (blockArr[col, row] != null)
                    {
                        blockArr[col, row].ActivateBlock(isActivate, fadeTime);
                    }
                }
            }
        }
        /// <summary>
        /// World position of the press, the reference point for the drag threshold in
        /// PressDownUpdate.
        /// </summary>
        private Vector2 firstFingerPos;
        public void OnPointerDown(PointerEventData eventData)
        {
            // With isCanMove false the press is ignored entirely.
            if (!isCanMove) { return; }
            // In item mode the press goes to OnClickedShape, and no drag or tap state is recorded.
            if (isUsingItem)
            { OnClickedShape(this); return; }

            firstFingerPos = cam.ScreenToWorldPoint(Input.mousePosition);
            isFingerDown = true;
            isDragging = false;
            // Without isCanDrag no tracking coroutine starts, so the matching release can only
            // rotate the piece.
            if (isCanDrag)
            {
                pressDown_Co = StartCoroutine(PressDownUpdate());
            }
        }

        /// <summary>
        /// Turns a press into a drag: it brings the piece in front of its siblings, finishes
        /// pending moves, enlarges views to pressScale, snaps the piece above the pointer and
        /// shrinks each block to 0.95. Setting isDragging ends the first loop in PressDownUpdate.
        /// With isUseItem true it does nothing.
        /// </summary>
        private void FingerStart(bool isUseItem = false)
        {
            if (isUseItem)
                return;
            transform.SetAsLastSibling();
            CompleteTweener(moveTweener);
            transform.DOComplete();
            views.DOScale(pressScale, 0.1f);
            transform.position = GetCurrMousePoint(new Vector2(0, fingerShowHeight));
            SetScaleBlockList(0.95f, 0.1f);
            isDragging = true;
            transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Runs in two phases: first it waits for the pointer to move more than 0.05 world units
        /// from firstFingerPos, then it follows the pointer every frame and calls OnUpdateShape,
        /// which must be set. A release before the threshold leaves isDragging false and counts as
        /// a tap.
        /// </summary>
        private IEnumerator PressDownUpdate()
        {
            while (isFingerDown && isDragging == false)
            {
                float distance = GameUtil.GetVector2Distance(firstFingerPos, cam.ScreenToWorldPoint(Input.mousePosition));
                if (distance > 0.05f)
                { FingerStart(); }

                yield return null;
            }

            while (isDragging)
            {
                // Finishes a slide-in that is still running so it cannot pull the piece away from
                // the pointer.
                CompleteTweener(moveTweener);

                transform.position = GetCurrMousePoint(new Vector2(0, fingerShowHeight));
                OnUpdateShape(this);
                yield return null;
            }
        }


        /// <summary>
        /// Acts only after a press this piece accepted. OnCheckingBoard runs first because its
        /// result, isAttached, picks the branch: an attached piece goes to OnDestoryShape with
        /// refill false, a dragged but unattached piece returns to originalLocalPos at tray scale,
        /// and a plain tap rotates the piece when that is allowed.
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            if (!isCanMove || !isFingerDown) { return; }
            if (isUsingItem) { return; }

            // Stopped before the flags reset, so the follow loop cannot move the piece after the
            // drop has been judged.
            if(pressDown_Co != null) { StopCoroutine(pressDown_Co); }

            SetScaleBlockList(1f, 0.1f);

            if (isDragging)
            {
                OnCheckingBoard(this);
            }

            if (isAttached)
            {
                views.DOScale(1f, 0.1f);
                OnDestoryShape(this, false);
            }
            else if (isDragging)
            {
                views.DOKill();
                views.localScale = new Vector3(initSclae, initSclae, initSclae);
                transform.DOLocalMove(originalLocalPos, 0.2f);
                transform.localScale = orignalSize;
            }
            else if (isCanRotate)
            {
                Singleton<SoundManager>.Instance.PlayEffect(EffectSound.ShapeRotate);
                RotateShape();
            }
            isFingerDown = false;
            isDragging = false;
        }

        /// <summary>
        /// Sends the piece home the same way a failed drop does, but without the board check or the
        /// pointer-state guards.
        /// </summary>
        public void CancelShape()
        {
            views.DOKill();
            views.localScale = new Vector3(initSclae, initSclae, initSclae);
            transform.DOLocalMove(originalLocalPos, 0.2f);
            transform.localScale = orignalSize;
            isFingerDown = false;
            isDragging = false;
        }

        /// <summary>
        /// Jumps an active tween to its end; null or already killed tweens are ignored.
        /// </summary>
        private void CompleteTweener(Tweener tween)
        {
            if (tween == null) { return; }
            if (tween.IsActive())
            {
                tween.Complete();
            }
        }
        /// <summary>
        /// Maps the pointer to canvas units: viewport position times canvas size times canvas
        /// scale, plus the offset scaled the same way. Example: viewport (0.5, 0.5) on a 1080×1920
        /// canvas at scale 0.01 gives (5.4, 9.6), and an offset of (0, 281.5) adds 2.815 to y.
        /// Callers assign the result to transform.position.
        /// </summary>
        private Vector2 GetCurrMousePoint(Vector2 overPos = default(Vector2)) // 캔버스에서의 마우스 포인트
        {
            Vector2 currMousePos = cam.ScreenToViewportPoint(Input.mousePosition);
            Vector2 canvasRealSize = new Vector2(canvasSize.x * canvasScale.x, canvasSize.y * canvasScale.y);
            Vector2 retVector = new Vector2(
                 currMousePos.x * canvasRealSize.x
                , currMousePos.y * canvasRealSize.y
            );

            overPos = new Vector2(overPos.x * canvasScale.x, overPos.y * canvasScale.y);
            retVector += overPos;

            return retVector;
        }

        /// <summary>
        /// Tweens the scale of each block on its own, leaving the scale of views as it is.
        /// </summary>
        private void SetScaleBlockList(float newScale, float time = 0.1f)
        {
            for (int i = 0; i < blockTrsList.Count; i++)
            {
                blockTrsList[i].DOScale(newScale, time);
            }
        }

        /// <summary>
        /// Replaces blockArr with its rotated grid and recomputes fingerShowHeight, since the row
        /// count changes after a quarter turn of a non-square grid. With isShow true it first
        /// finishes running tweens and then animates a relative -90 degree turn around z, which is
        /// clockwise on screen; with false only the data changes. In tutorial mode each call raises
        /// the shared rotation counter.
        /// </summary>
        public void RotateShape(bool isShow = true)
        {
            if (isShow)
                transform.DOComplete();

            blockArr = GameUtil.RotateToRightArray<OnBoardBlock>(blockArr);
            IntVec2 shapeArrCnt = new IntVec2(blockArr.GetLength(0), blockArr.GetLength(1));
            float blockIndvSize = blockSize + shapeMargin;
            fingerShowHeight = (fingerMargin * 100) + (blockIndvSize * (shapeArrCnt.y * 0.55f));
            if (isShow)
                transform.DORotate(new Vector3(0f, 0f, -90f), 0.3f).SetRelative();

            if (isTuto)
            {
                InGameData.Instance.currTutoRotateCnt++;
            }
        }

    }
}
