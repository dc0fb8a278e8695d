/*
 * Keeps in a static field the UI element hit by the latest touch or click, raycasting against the
 * GraphicRaycaster on the object named Canvas. With several touches, the last touch that hits
 * anything wins. A mouse click counts only on the frame the left button goes down, and only when
 * no touch is active. When nothing is hit, result keeps its previous value.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;
 
public class MouseTouchPosition : MonoBehaviour {
    public static RaycastResult result;
    private GraphicRaycaster graphicRaycaster;
    private PointerEventData pointerEventData = new PointerEventData(null);
    private List<RaycastResult> results = new List<RaycastResult>();

    void Start() {
        graphicRaycaster = GameObject.Find("Canvas").gameObject.GetComponent<GraphicRaycaster>();
    }

    void Update() {
        if (Input.touchCount > 0) {
            for (int i = 0; i < Input.touchCount; i++) {
                pointerEventData.position = Input.GetTouch(i).position;
                results.Clear();

                graphicRaycaster.Raycast(pointerEventData, results);

                if (results.Count > 0) {
                    result = results[0]; 
                }
            }
        } else if (Input.GetMouseButtonDown(0)) {
            pointerEventData.position = Input.mousePosition;
            results.Clear();

            graphicRaycaster.Raycast(pointerEventData, results);

            if (results.Count > 0) {
                result = results[0]; 
            }
        }
    }
}
