/*
 * Controls one block: shows or hides its rod, gets or sets the rod's shared material color, which
 * every renderer using that material shows, and picks the dark or light mesh.
 */
using UnityEngine;

public class FretboardBlock : MonoBehaviour {

	public Renderer rodRenderer;

	public Mesh lightBlockMesh;
	public Mesh darkBlockMesh;

	public void SetRodEnabled(bool enable)
	{
		rodRenderer.gameObject.SetActive(enable);
	}

	public void  SetSharedRodColor(Color newColor)
	{
		rodRenderer.sharedMaterial.color = newColor;
	}

	public Color GetSharedRodColor()
	{
		return rodRenderer.sharedMaterial.color;
	}


	public void SetBasicColoring(bool isDark)
	{
		GetComponent<MeshFilter>().mesh = (isDark ? darkBlockMesh : lightBlockMesh);
	}
}
