/*
 * Lays out one text label per string at the given x positions, made from an inactive prototype.
 * Each SetTexts call destroys the previous labels and creates a fresh set, so xPositions needs at
 * least as many entries as texts.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TextTimeGrid : MonoBehaviour
{
    public GameObject textPrototype;
    GameObject[] textsPool;
    TextMesh[] textMeshReferences;

    void Start () {
        textPrototype.SetActive(false);
	}

    public void SetTexts(IList<string> texts, IList<float> xPositions, float yPos = 0)
    {
        ComponentUtility.DestroyAllChilds(textsPool);
        ComponentUtility.InstantiateArrayBasedOnPrototype(ref textsPool, textPrototype, texts.Count, true, false);

        textMeshReferences = ComponentUtility.GetComponentFromEach<TextMesh>(textsPool);
        
        for (int i = 0; i < textsPool.Length; ++i)
        {
            Transform textTransform = textsPool[i].transform;
            textTransform.localPosition = new Vector3(xPositions[i], yPos);
            textTransform.localEulerAngles = Vector3.zero;
            textMeshReferences[i].text = texts[i];
        }
    }

    public void SetTextColor(int id, Color color)
    {
        // After ClearTexts the references are null, and color changes are ignored.
        if (textMeshReferences != null)
        {
            textMeshReferences[id].color = color;
        }
    }

    public void ClearTexts()
    {
        ComponentUtility.DestroyAllChilds(textsPool);
        textMeshReferences = null;
    }
}
