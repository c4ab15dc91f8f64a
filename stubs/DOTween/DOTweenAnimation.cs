// Stands in for DOTween Pro's DOTweenAnimation component: a punch-scale animation set in the inspector.
using UnityEngine;

namespace DG.Tweening
{
    public class DOTweenAnimation : MonoBehaviour
    {
        public void DOPlay()
        {
            transform.DOKill(true);
            transform.DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.5f, 10, 1);
        }
    }
}
