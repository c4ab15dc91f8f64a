/*
 * A UI Graphic that draws nothing but still exists as a raycast target.
 */
using UnityEngine.UI;

public class InvisibleGraphic : Graphic
{
	protected override void OnPopulateMesh( VertexHelper vh )
	{
		vh.Clear();
	}
}
