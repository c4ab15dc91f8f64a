// Stands in for DOTween Pro's DOTweenAnimation component: a punch-scale animation set in the inspector.
using UnityEngine;

namespace DG.Tweening
{
    public class DOTweenAnimation : MonoBehaviour
    {
        public Vector3 endValueV3 = new Vector3(0.2f, 0.2f, 0.2f);
        public float duration = 0.5f;

        public void DOPlay()
        {
            transform.DOKill(true);
            transform.DOPunchScale(endValueV3, duration, 10, 1);
        }
    }
}
