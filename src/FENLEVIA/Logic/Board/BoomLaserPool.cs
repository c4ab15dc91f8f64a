/*
 * Pools the boom lasers and tracks the ones handed out. PreInit creates the pool and the list, and
 * it must run before PopLaser. PopLaser records each laser in usingLasers. PushLaser returns a
 * laser after a delay. Release cancels the pending returns and pushes back every laser still in
 * use.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FENLEVIA.Base;
using FENLEVIA.Util;

namespace FENLEVIA.Logic
{
    /// <summary>
    /// Lasers of boom blocks. Its transform must share the board cells' parent space, because
    /// lasers are placed at cell local positions.
    /// </summary>
    public class BoomLaserPool : MPObject
    {
        [SerializeField]
        private BoomLaser laserPrefab;

        private ObjectPool<BoomLaser> laserPool;
        private List<BoomLaser> usingLasers;

        public override void PreInit()
        {
            base.PreInit();
            laserPool = new ObjectPool<BoomLaser>(laserPrefab, "BoomLaser", transform, 4, 2);
            usingLasers = new List<BoomLaser>();
        }

        public override void Release()
        {
            base.Release();
            // The pending PushAfter coroutines are stopped first. Their lasers are still in
            // usingLasers, so the loop pushes each of them exactly once.
            StopAllCoroutines();
            for (int i = 0; i < usingLasers.Count; ++i)
            {
                laserPool.Push(usingLasers[i]);
            }
            usingLasers.Clear();
        }

        public BoomLaser PopLaser()
        {
            var laser = laserPool.Pop();
            usingLasers.Add(laser);
            return laser;
        }

        public void PushLaser(BoomLaser laser, float delay)
        {
            StartCoroutine(PushAfter(laser, delay));
        }

        private IEnumerator PushAfter(BoomLaser laser, float delay)
        {
            yield return new WaitForSeconds(delay);
            // The laser is removed from the list before it is pushed, so a later Release cannot
            // push it a second time.
            usingLasers.Remove(laser);
            laserPool.Push(laser);
        }
    }
}
