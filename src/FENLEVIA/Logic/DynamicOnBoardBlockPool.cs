/*
 * Keeps one object pool per block type and records every block it hands out, so the board can
 * fetch blocks by type and return them all at once. PreInitDynamicBlockpool must run first, since
 * it builds the three pools and the issued list that the other methods use. A returned block has
 * its tweens killed, is reparented under this object, is reset with ReleaseBlock and is pushed
 * into the pool matching its blockType.
 */
using FENLEVIA.Util;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace FENLEVIA.Logic
{
    public class DynamicOnBoardBlockPool : MonoBehaviour
    {
        [SerializeField]
        private OnBoardBlock normalBlockPrefab;
        [SerializeField]
        private OnBoardBlock boomBlockPrefab;
        [SerializeField]
        private OnBoardBlock layerBlockPrefab;

        /// <summary>
        /// Keys are only NormalBlock, BoomBlock and LayerBlock2; GetBlock with any other type
        /// except None reaches a dictionary lookup that throws KeyNotFoundException.
        /// </summary>
        private Dictionary<OnBlockType, ObjectPool<OnBoardBlock>> blockPoolDic;
        private ObjectPool<OnBoardBlock> normalBlockPool;
        private ObjectPool<OnBoardBlock> boomBlockPool;
        private ObjectPool<OnBoardBlock> layer2BlockPool;

        /// <summary>
        /// Every block issued by GetBlock and not yet pushed back; ReleaseDynamicBlockPool returns
        /// them all.
        /// </summary>
        private List<OnBoardBlock> blockList;

        public void PreInitDynamicBlockpool()
        {
            blockPoolDic = new Dictionary<OnBlockType, ObjectPool<OnBoardBlock>>();
            normalBlockPool = new ObjectPool<OnBoardBlock>(normalBlockPrefab, "NormalBlock", this.transform, 100, 10);
            boomBlockPool = new ObjectPool<OnBoardBlock>(boomBlockPrefab, "BoomBlock", this.transform, 10, 10);
            layer2BlockPool = new ObjectPool<OnBoardBlock>(layerBlockPrefab, "layerBlock", this.transform, 10, 10);
            blockPoolDic.Add(OnBlockType.NormalBlock, normalBlockPool);
            blockPoolDic.Add(OnBlockType.BoomBlock, boomBlockPool);
            blockPoolDic.Add(OnBlockType.LayerBlock2, layer2BlockPool);
            blockList = new List<OnBoardBlock>();
        }

        public void ReleaseDynamicBlockPool()
        {
            if (blockList.Count == 0)
                return;

            for (int i = 0; i < blockList.Count; i++)
            {
                // listRemove is false because the whole list is cleared afterwards instead of
                // being edited while it is iterated.
                PushBlock(blockList[i], false);
            }
            blockList.Clear();
        }

        private void Update()
        {
            // Debug aid: pressing Space logs the current counts of the normal and boom pools.
            if (Input.GetKeyDown(KeyCode.Space))
            {
                Debug.Log("normalPoolCnt: " + normalBlockPool.GetCurPoolCount());
                Debug.Log("boomPoolCnt: " + boomBlockPool.GetCurPoolCount());
            }
        }

        public OnBoardBlock GetBlock(OnBlockType bt)
        {
            if (bt == OnBlockType.None)
                return null;

            OnBoardBlock ob = blockPoolDic[bt].Pop();
            // Stamped so PushBlock can find the right pool when the block comes back.
            ob.blockType = bt;

            blockList.Add(ob);

            return ob;
        }

        public void PushBlock(OnBoardBlock block, bool listRemove = true)
        {
            if (block == null)
                return;

            block.transform.DOKill();
            block.transform.SetParent(this.transform);
            block.transform.rotation = Quaternion.identity;
            block.ReleaseBlock();
            // Uses the block's current blockType, so it must still match the type the block was
            // popped with.
            blockPoolDic[block.blockType].Push(block);
            if (listRemove)
                blockList.Remove(block);
        }
    }
}
