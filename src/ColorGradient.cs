/*
 * Tints a UI graphic with a horizontal gradient, from LeftColor at the leftmost vertex to
 * RightColor at the rightmost. The triangle stream is read only to find the x extent, and the
 * shared vertices are then recoloured in place.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Graphic))]
public class ColorGradient : BaseMeshEffect
{
	public Color32 LeftColor = Color.white;

	public Color32 RightColor = Color.black;

	private UIVertex vertex;

	private List<UIVertex> vertices = new List<UIVertex>();

	public override void ModifyMesh(VertexHelper vh)
	{
		if (!this.IsActive() || vh.currentVertCount == 0)
		{
			return;
		}
		this.vertices.Clear();
		vh.GetUIVertexStream(this.vertices);
		float minX = this.vertices[0].position.x;
		float maxX = this.vertices[0].position.x;
		for (int i = 1; i < this.vertices.Count; i++)
		{
			float x = this.vertices[i].position.x;
			if (x > maxX)
			{
				maxX = x;
			}
			else if (x < minX)
			{
				minX = x;
			}
		}
		float width = maxX - minX;
		for (int j = 0; j < vh.currentVertCount; j++)
		{
			vh.PopulateUIVertex(ref this.vertex, j);
			// The blend factor is 0 at maxX (RightColor) and 1 at minX (LeftColor); with minX 0,
			// maxX 100 and x 25 it is 0.75, so mostly LeftColor.
			this.vertex.color = Color32.Lerp(this.RightColor, this.LeftColor, (maxX - this.vertex.position.x) / width);
			vh.SetUIVertex(this.vertex, j);
		}
	}
}
