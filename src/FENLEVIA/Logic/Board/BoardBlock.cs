using UnityEngine;
using UnityEngine.UI;

namespace FENLEVIA.Logic
{
    /// <summary>
    /// One background cell of the board. Its colour shows the drop preview; a locked cell refuses drops.
    /// </summary>
    public class BoardBlock : MonoBehaviour
    {
        [SerializeField]
        private Image blockImage;

        public bool isLocked { get; set; }
        public RectTransform rectTrs { get { return transform as RectTransform; } }

        public void InitBlock(Color initColor)
        {
            isLocked = false;
            SetBlockColor(initColor);
        }

        public void SetBlockColor(Color color)
        {
            blockImage.color = color;
        }
    }
}
