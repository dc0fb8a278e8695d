using UnityEngine;

/// <summary>
/// Guitar string light setter to renderer.
/// Simply sets the color of the lighting renderer for this string with color property name
/// </summary>
public class GuitarStringLightSetterToRenderer : MonoBehaviour {

	// set your string light renderers to exact id (array length must be at least 6)
	public Renderer[] stringLightRenderers;
	
	// the color property name in the shader: your shader "_Color" for instance
	public string rendererColorPropertyName = "_TintColor";

	// actual set method
	public void SetGuitarStringColor(int stringId, Color newColor)
	{
		if(stringLightRenderers != null && stringId < stringLightRenderers.Length && stringLightRenderers[stringId] != null)
		{
			// Blue is ignored: a colour with near-zero red and green hides the light even when
			// blue is high.
			if(newColor.r < 0.01f && newColor.g < 0.01f) // turn off light if too dark
			{
				stringLightRenderers[stringId].enabled = false;
				return;
			}
			
			stringLightRenderers[stringId].enabled = true;
			// Accessing .material gives the renderer its own material instance, so each string's
			// colour is set separately.
			stringLightRenderers[stringId].material.SetColor(rendererColorPropertyName, newColor);
		}
	}
}
