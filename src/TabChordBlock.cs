/*
 * Shows one chord block: its x and z scale set length and string span, two text labels with shadow
 * copies show the chord name, and its vertex colors fade toward a new color. SetColor only records
 * the fade's start and target, and Update moves it forward each frame and writes the colors into
 * the mesh.
 */
using UnityEngine;

public class TabChordBlock : MonoBehaviour
{
    public GameObject chordBlock;
    Transform chordBlockTransform;
    /// <summary>
    /// MeshFilter.mesh returns this block's own mesh instance, so recoloring one block leaves the
    /// others unchanged.
    /// </summary>
    Mesh chordBlockMesh;

    public TextMesh mainLabel;
    public TextMesh mainLabelShadow;
    public TextMesh secondaryLabel;
    public TextMesh secondaryLabelShadow;

    Color32 targetColor;
    Color32 startColor;
    /// <summary>
    /// The color currently on the mesh. It becomes the start of the next fade, so an interrupted
    /// fade continues from what is shown.
    /// </summary>
    Color32 previouslySetColor;
    Color32 originalColor;

    private float colorFade = 1.0f;
    /// <summary>
    /// The blended color is recomputed only when the fade passes this mark, which then moves 0.1
    /// further on, so the color changes in steps of about a tenth.
    /// </summary>
    private float nextApplicableColorFade = 1.0f; // The next applicable time to fade the color from start to end

    void Awake()
    {
        chordBlockTransform = chordBlock.GetComponent<Transform>();
        chordBlockMesh = chordBlock.GetComponent<MeshFilter>().mesh;

        if (vertexColorBuffer == null)
        {
            vertexColorBuffer = new Color32[chordBlockMesh.vertexCount];
        }
    }

    /// <summary>
    /// Shared by every block and sized once from the vertex count of the first block that wakes.
    /// </summary>
    static Color32[] vertexColorBuffer;

    public void SetChordBlockStringSpan(float stringSpanZ)
    {
        ComponentUtility.SetLocalScaleZ(stringSpanZ, chordBlockTransform);
    }

    public void SetBlockWidth(float width)
    {
        ComponentUtility.SetLocalScaleX(width, chordBlockTransform);
    }

    public void SetChordTextLabels(string mainText, string secondaryText)
    {
        bool showMainText = string.IsNullOrEmpty(mainText) == false;
        // The secondary label shows only when there is also a main label.
        bool showSecText = showMainText && string.IsNullOrEmpty(secondaryText) == false;

        mainLabel.gameObject.SetActive(showMainText);
        secondaryLabel.gameObject.SetActive(showSecText);

        if (showMainText)
        {
            mainLabel.text = mainText;
            mainLabelShadow.text = mainText;
        }

        if (showSecText)
        {
            secondaryLabel.text = secondaryText;
            secondaryLabelShadow.text = secondaryText;
        }
    }

    static void SetSingleColorToBuffer(Color32[] buffer, Color32 color)
    {
        var count = buffer.Length;

        for (int i = 0; i != count; i++)
        {
            buffer[i] = color;
        }
    }

    void SetMeshColors(Color32 color)
    {
        SetSingleColorToBuffer(vertexColorBuffer, color);
        chordBlockMesh.colors32 = vertexColorBuffer;
    }

    public void SetColor(Color32 newColor)
    {
        startColor = previouslySetColor;
        targetColor = newColor;
        colorFade = 0.0f;
        nextApplicableColorFade = 0.0f;
    }

    void Update()
    {
        if(colorFade < 1.0f)
        {
            // At 6 per second a full fade takes about 1/6 s. Example: at 60 fps each frame adds
            // about 0.1.
            colorFade += Time.smoothDeltaTime * 6.0f;
            if (colorFade >= 1.0f)
            {
                // The fade ends exactly on the target color.
                previouslySetColor = targetColor;
                nextApplicableColorFade = colorFade;
            }
            else if (colorFade > nextApplicableColorFade)
            {
                previouslySetColor = Color32.Lerp(startColor, targetColor, colorFade);
                nextApplicableColorFade = colorFade + 0.1f;
            }

            SetMeshColors(previouslySetColor);
        }
    }
}
