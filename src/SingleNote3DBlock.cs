/*
 * Draws one note as three rectangle meshes (start cap, stretched middle, end cap), plus a fret
 * label and an expression marker. SetNoteWidth splits the width between the pieces, moves the
 * right-hand vertices of each mesh and positions the label and marker. SetNoteColor only records a
 * target color. Update then fades toward it and writes the color into the vertex colors of all
 * three meshes.
 */
using UnityEngine;

public class SingleNote3DBlock : MonoBehaviour
{

	public TextMesh fretLabel;
	public TextMesh fretLabelShadow;
	public GameObject start;
	public GameObject middle;
	public GameObject end;
	public SingleNote3DExpression expression;
	private MeshWithVertices startMesh, middleMesh, endMesh;
	/// <summary>
	/// Shared by all instances and sized once from the first start mesh's vertex count; it is
	/// assigned to every mesh, so each must have that same vertex count.
	/// </summary>
	private static Color32[] vertexColorBuffer;

	private Color32 targetColor;
	private Color32 startColor;
	private Color32 previouslySetColor;
	private Color32 originalColor;
	private float colorFade = 1;
	private float nextApplicableColorFade = 1;

	void Awake()
	{
		// MeshFilter.mesh gives each object its own mesh instance, so the vertex and color edits
		// below do not affect other blocks.
		startMesh = new MeshWithVertices(start.GetComponent<MeshFilter>().mesh);
		middleMesh = new MeshWithVertices(middle.GetComponent<MeshFilter>().mesh);
		endMesh = new MeshWithVertices(end.GetComponent<MeshFilter>().mesh);
        if (vertexColorBuffer == null) {
            vertexColorBuffer = new Color32[startMesh.mesh.vertexCount];
        }
	}

	static float capWidth = 0.5f;

	static void SetSingleColorToBuffer(Color32[] buffer, Color32 color)
	{
		int arrayCount = buffer.Length;
		for (int i = 0; i != arrayCount; i++)
		{
			buffer[i] = color;
		}
	}

	void SetMeshColors(Color32 color)
	{
		SetSingleColorToBuffer(vertexColorBuffer, color);
		startMesh.mesh.colors32 = vertexColorBuffer;
		middleMesh.mesh.colors32 = vertexColorBuffer;
		endMesh.mesh.colors32 = vertexColorBuffer;
	}

	public void SetFretLabelText(string label)
	{
		fretLabel.text = label;
		fretLabelShadow.text = label;

		// Two-character labels shrink only when the label sits left of 0.5; SetNoteWidth places it
		// at half the note width, so this happens for notes narrower than 1.
		float newCharacterSize = 0.2F;

        if (label.Length > 1) {
            if (fretLabel.transform.localPosition.x < 0.5f) {
                newCharacterSize = 0.16F;
            }
        }

		fretLabel.characterSize = newCharacterSize;
		fretLabelShadow.characterSize = newCharacterSize;
	}

	/// <summary>
	/// Returns the start, middle and end widths in x, y and z. Width 2 with both caps gives (0.5,
	/// 1, 0.5). Width 0.6 gives afterWidth -0.4, split as (0.3, 0, 0.3). Width 0.3 with only a
	/// start cap gives (0.3, 0, 0).
	/// </summary>
	Vector3 GetMeshWidths(float noteWidth, bool startEnabled, bool endEnabled)
	{
		float afterWidth = noteWidth;
		if (startEnabled)
		{
			afterWidth -= capWidth;
		}
		if (endEnabled)
		{
			afterWidth -= capWidth;
		}
		
		Vector3 rt = new Vector3((startEnabled ? (capWidth) : (0)), afterWidth, (endEnabled ? (capWidth) : (0)));

		if (afterWidth < 0)
		{
			rt.y = 0;
			if (startEnabled && endEnabled)
			{
				float halfWidth = 0.5F * afterWidth;
				rt.x += halfWidth;
				rt.z += halfWidth;
			}
			else if (startEnabled)
			{
				rt.x += afterWidth;
			}
			else if (endEnabled)
			{
				rt.z += afterWidth;
			}
		}

		return rt;
	}

	public void SetNoteWidth(float rt, bool startEnabled = true, bool endEnabled = true)
	{
		Vector3 modifiedWidths = GetMeshWidths(rt, startEnabled, endEnabled);
		// A middle width of zero means the caps already fill the note, so the middle piece is
		// hidden.
		bool middleEnabled = modifiedWidths.y > 0;

		if (startEnabled)
		{
			SetRectangleMeshWidth(startMesh, modifiedWidths.x);
		}

        if (middleEnabled) {
            ComponentUtility.SetLocalPositionX(modifiedWidths.x, middle.transform);
            SetRectangleMeshWidth(middleMesh, modifiedWidths.y);
		}

		if (endEnabled)
		{
			// The end cap is placed after the start and middle widths, so the three pieces sit
			// edge to edge.
			ComponentUtility.SetLocalPositionX(modifiedWidths.x + modifiedWidths.y, end.transform);
			SetRectangleMeshWidth(endMesh, modifiedWidths.z);
		}

		start.SetActive(startEnabled);
		middle.SetActive(middleEnabled);
		end.SetActive(endEnabled);
        float newNoteWidth = rt * 0.5f;
        if (newNoteWidth > 0.5f) {
            newNoteWidth = 0.5f;
        }

        ComponentUtility.SetLocalPositionX(newNoteWidth, fretLabel.transform);

        // Width 3 puts the marker at 2; widths below 1 put it at the width itself, e.g. 0.5 at
        // 0.5.
        float expressionPosition = 0.5f * (rt - 1) + 1;
        if (rt < 1) {
            expressionPosition = rt;
        }
        ComponentUtility.SetLocalPositionX(expressionPosition, expression.transform);

        // Widths of 0.8 or less give a non-positive arc width, which makes the expression hide its
        // arc.
        float arcWidth = rt-0.8f;
        expression.SetArcWidth (arcWidth);
	}

	/// <summary>
	/// Moves only vertices 0 and 3 to x = newWidth and leaves the others in place; the mesh sees
	/// the change only after rectangle.Update.
	/// </summary>
	void SetRectangleMeshWidth(MeshWithVertices rectangle, float newWidth)
	{
		Vector3[] newVertices = rectangle.vertices;
		Vector3 cache;

		cache = newVertices[0];
		cache.x = newWidth;
		newVertices[0] = cache;

		cache = newVertices[3];
		cache.x = newWidth;
		newVertices[3] = cache;

		rectangle.Update();
	}

	public void SetNoteColor(Color32 rt, bool setBgColor = true)
	{
		// Fading from the last applied color means a new color set mid-fade continues from what is
		// shown.
		startColor = previouslySetColor;
		targetColor = rt;
		colorFade = 0;
		nextApplicableColorFade = 0;

		// With setBgColor false, originalColor and the expression background keep their old
		// values; otherwise the background is the note color halfway to black.
		if (setBgColor)
		{
			originalColor = rt;
			Color32 expressionBgColor = Color32.Lerp(originalColor, Color.black, 0.5f);
			if (expression != null)
			{
				expression.SetLabelBgColor(expressionBgColor);
			}
		}
	}

	/// <summary>
	/// Holds a copy of the mesh vertices so they can be edited in place; edits reach the mesh only
	/// through Update.
	/// </summary>
	class MeshWithVertices
	{
		public readonly Mesh mesh;
		public readonly Vector3[] vertices;

		public MeshWithVertices(Mesh mesh)
		{
			this.mesh = mesh;
			this.vertices = mesh.vertices;
		}

		public void Update()
		{
			mesh.vertices = vertices;
			mesh.RecalculateBounds();
		}
	}

	void Update()
	{
		if (colorFade < 1)
		{
			// At 6 per second, a full fade takes about 1/6 s.
			colorFade += Time.smoothDeltaTime * 6f;
			if (colorFade >= 1)
			{
				previouslySetColor = targetColor;
				nextApplicableColorFade = colorFade;
			}
			else if (colorFade > nextApplicableColorFade)
			{
				// The blended color is recomputed only when the fade passes the next threshold,
				// 0.1 ahead, so the color changes in steps while the meshes are rewritten every
				// frame.
				previouslySetColor = Color32.Lerp(startColor, targetColor, colorFade);
				nextApplicableColorFade = colorFade + 0.1f;
			}
			SetMeshColors(previouslySetColor);
		}
	}
	
}
