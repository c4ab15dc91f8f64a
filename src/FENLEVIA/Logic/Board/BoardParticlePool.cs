/*
 * Plays pooled particle bursts on the board. InitBoardParticlePool builds one pool per prefab and
 * must run before FireParticle. FireParticle pops a particle, moves it to the position, gives it
 * the shape's colours, plays it, and starts a coroutine that pushes it back after
 * particleLifeTime.
 */
using System.Collections;
using UnityEngine;
using FENLEVIA.Util;

namespace FENLEVIA.Logic
{
    /// <summary>
    /// Pooled particle bursts on the board, one pool per BoardParticleType, coloured with the
    /// shape's gradient.
    /// </summary>
    public class BoardParticlePool : Singleton<BoardParticlePool>
    {
        // Indexed by BoardParticleType.
        [SerializeField]
        private ParticleSystem[] particlePrefabs;
        [SerializeField]
        private float particleLifeTime = 1f;

        private ObjectPool<ParticleSystem>[] pools;

        public void InitBoardParticlePool()
        {
            pools = new ObjectPool<ParticleSystem>[particlePrefabs.Length];
            for (int i = 0; i < particlePrefabs.Length; ++i)
            {
                // Each pool is named after the enum value at the same index, so the prefab order
                // must follow BoardParticleType.
                pools[i] = new ObjectPool<ParticleSystem>(particlePrefabs[i], ((BoardParticleType)i).ToString(), transform, 3, 3);
            }
        }

        public void FireParticle(BoardParticleType type, Vector3 pos, int shapeID)
        {
            // The type value is the array index, so a type with no prefab at that index throws
            // IndexOutOfRangeException.
            var pool = pools[(int)type];
            var particle = pool.Pop();
            particle.transform.position = pos;
            CustomGradient cg = Singleton<SkinManager>.Instance.GetGradient(shapeID);
            var module = particle.main;
            // This two-colour MinMaxGradient picks each particle's start colour at random between
            // the two ends of the gradient.
            module.startColor = new ParticleSystem.MinMaxGradient(cg.startColor, cg.endColor);
            particle.Play();
            StartCoroutine(PushAfterPlay(pool, particle));
        }

        private IEnumerator PushAfterPlay(ObjectPool<ParticleSystem> pool, ParticleSystem particle)
        {
            yield return new WaitForSeconds(particleLifeTime);
            pool.Push(particle);
        }
    }
}
