/*
 * An empty MonoBehaviour whose Start and Update hooks contain no code.
 */
using UnityEngine;

namespace FENLEVIA.UI
{
    public class CoinCell : MonoBehaviour
    {
        private void Start()
        {
        }

        private void Update()
        {
        }
    }
}
