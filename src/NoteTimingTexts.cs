/*
 * Shows short floating labels from a pool of four copies of textPrototype, reused in turn. A text
 * with alpha above zero rises every frame and loses alpha every third frame. Once alpha reaches
 * zero or below, it stops moving and is left alone until PlayTimingTextAnimation reuses it.
 */
using UnityEngine;

// Shows the timing-related text at a given position. Usually this
// happens when a note is hit; in such a case the text appears near
// the hitting line. The text then floats upwards for a short amount of
// time while fading out. 
public class NoteTimingTexts : MonoBehaviour
{
    /// <summary>
    /// Alpha changes are batched to one frame in three; Update multiplies the step by 3 to keep the
    /// overall fade rate.
    /// </summary>
    private const int updateAlphaEveryNthFrame = 3;

    public GameObject textPrototype;
    private Color resetColor;
    
    private GameObject[] textsPool;
    private TextMesh[] textMeshCache;
    private Transform[] textTransformsCache;
    
    private int nextTextId = 0;

    public float movementSpeed = 1.0f;
    public float textAlphaChangeSpeed = 1.0f;
    public float beginningLabelVerticalOffset = 0.5f;
    public bool playParticles = false;

    private int alphaUpdateFrame = 0;
    /// <summary>
    /// With four slots, a fifth label within the fade time replaces the oldest one still visible.
    /// </summary>
    private int poolSize = 4;

    void Start () 
    {
        ComponentUtility.InstantiateArrayBasedOnPrototype(ref textsPool, textPrototype, poolSize, true, true);

        TextMesh proto = textPrototype.GetComponent<TextMesh>();
        // The copies are made before this, so they keep the prototype's original color, which
        // becomes resetColor below.
        proto.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        proto.text = "EearlyLltPfc Abi!God";

        textMeshCache = new TextMesh[poolSize];
        textTransformsCache = new Transform[poolSize];

        for (int textId = 0; textId < poolSize; textId++)
        {
            textMeshCache[textId] = textsPool[textId].GetComponent<TextMesh>();
            textTransformsCache[textId] = textsPool[textId].transform;
        }

        // Captured before the alpha is zeroed, so reuse restores the full original opacity.
        resetColor = textMeshCache[0].color;

        for (int textId = 0; textId < poolSize; textId++)
        {
            Color currentColor = textMeshCache[textId].color;
            currentColor.a = 0.0f;
            textMeshCache[textId].color = currentColor;
            // Parked at x = -20 while invisible.
            textTransformsCache[textId].localPosition = new Vector3(-20.0f, 0.0f, 0.0f);
        }
	}
	
	void Update () 
    {
        float smoothDT = UnityEngine.Time.smoothDeltaTime;
        float heightChange = smoothDT * movementSpeed;
        float alphaChangeAmount = smoothDT * textAlphaChangeSpeed;

        alphaUpdateFrame++;
        if (alphaUpdateFrame >= updateAlphaEveryNthFrame)
        {
            alphaUpdateFrame = 0;
        }

        for (int textId = 0; textId < poolSize; textId++)
        {
            Color currentColor = textMeshCache[textId].color;

            if (currentColor.a > 0.0f)
            {
                Vector3 pos = textTransformsCache[textId].localPosition;
                pos.y += heightChange;
                textTransformsCache[textId].localPosition = pos;

                if (alphaUpdateFrame == 0)
                {
                    // With textAlphaChangeSpeed 1 and a 0.016 s smoothed frame, each update
                    // removes 0.048. A label starting at alpha 1 needs 21 updates, or 63 frames,
                    // about 1 s.
                    currentColor.a -= (alphaChangeAmount * 3);
                    textMeshCache[textId].color = currentColor;
                }
            }
        }
	}

    public void PlayTimingTextAnimation(Vector3 position, string text)
    {
        // reset and set the text mesh       
        TextMesh currentMesh = textMeshCache[nextTextId];
        currentMesh.color = resetColor;
        currentMesh.text = text;

        Transform currentTransform = textTransformsCache[nextTextId];

        // reset and set the text position
        currentTransform.localPosition = position;

        MGP3DCameraRotator cameraRotator = SingletonBehaviour<MGP3DCameraRotator>.Instance;
        Vector3 eulerAngles = Vector3.zero;
        if (cameraRotator != null)
        {
            // Pitches the text to the camera tilt so it faces the camera; without a rotator it
            // stays unrotated.
            eulerAngles.x = cameraRotator.GetCurrentCameraTiltDegrees();
        }
        currentTransform.localEulerAngles = eulerAngles;
        // Translate uses local space, so the offset is applied along the tilted up axis.
        currentTransform.Translate(beginningLabelVerticalOffset * Vector3.up);

        UpdateNextTextId();
    }

    private void UpdateNextTextId()
    {
        nextTextId++;
        if (nextTextId >= poolSize)
        {
            nextTextId = 0;
        }
    }
}
