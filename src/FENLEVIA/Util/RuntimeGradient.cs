/*
 * Builds a gradient texture from a serialized GTGradient and shows it in the sibling RawImage
 * during PreInit. Nothing happens if either the RawImage or the source is missing.
 */
using FENLEVIA.Base;
using RWDTools;
using UnityEngine;
using UnityEngine.UI;

namespace FENLEVIA.Util
{
	/// <summary>
	/// RawImage 출력 시 gradient texture 생성
	/// </summary>
	[RequireComponent( typeof(RawImage) )]
	public class RuntimeGradient : MPObject
	{
		[SerializeField] private GTGradient source;
		private Texture2D gradTexture;
		public override void PreInit()
		{
			base.PreInit();
			var image = GetComponent<RawImage>();
			if ( image == null || source == null ) return; 
			
			// These are separate checks, so the generator that matches the source's concrete type
			// produces the texture.
			if ( source is GTLinearGradient )
				gradTexture = GradientToolUtility.GenerateLinearGradientTexture( (GTLinearGradient)source );
			if ( source is GTQuadGradient )
				gradTexture = GradientToolUtility.GenerateQuadGradientTexture( (GTQuadGradient)source );
			if ( source is GTRadialGradient )
				gradTexture = GradientToolUtility.GenerateRadialGradientTexture( (GTRadialGradient)source );
			
			// HideAndDontSave keeps the generated texture out of the hierarchy and scene saving,
			// and out of unused-asset unloading.
			gradTexture.hideFlags = HideFlags.HideAndDontSave;
			image.texture = gradTexture;
		}
	}
}
