/*
 * A Graphic that builds no mesh, because UpdateGeometry is empty, yet reports a texture and
 * material taken from a child Graphic.
 */
using UnityEngine;
using UnityEngine.UI;

public class EmptyGraphic : Graphic
{
	private Texture texture;

	private Material renderingMaterial;

	public override Texture mainTexture
	{
		get
		{
			return this.texture;
		}
	}

	public override Material materialForRendering
	{
		get
		{
			return this.renderingMaterial;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		Graphic[] componentsInChildren = base.GetComponentsInChildren<Graphic>(true);
		// Index 0 is skipped because the object's own Graphic comes first. A later child with a
		// texture overwrites an earlier one, so the last match wins.
		for (int i = 1; i < componentsInChildren.Length; i++)
		{
			if (componentsInChildren[i].mainTexture != null)
			{
				this.texture = componentsInChildren[i].mainTexture;
				this.renderingMaterial = componentsInChildren[i].materialForRendering;
			}
		}
	}

	protected override void UpdateGeometry()
	{
	}
}
