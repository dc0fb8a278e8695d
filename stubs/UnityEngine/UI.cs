// Stand-in for UnityEngine.UI and UnityEngine.EventSystems: the UI components as plain value holders
// (nothing is drawn), the mesh-effect types, and a GraphicRaycaster that hits the active Graphics
// whose rectangle holds the pointer, topmost (last drawn) first.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position;
        public Vector2 pressPosition;
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public interface IEventSystemHandler { }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public Vector2 screenPosition;
        public int depth;
    }

    /// <summary>The stand-in's input module: a touch that began over a UI part and ends there or
    /// elsewhere is the end of a drag, sent to the first IEndDragHandler in that part's parents
    /// (the topmost part the raycast hits, as Unity's).</summary>
    public class EventSystem : UIBehaviour
    {
        static IEndDragHandler dragged;
        static Vector2 pressPosition;

        internal static void ProcessTouches()
        {
            if (Input.touchCount == 0) return;
            var touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Began)
            {
                pressPosition = touch.position;
                dragged = HandlerAt(touch.position);
            }
            else if (touch.phase == TouchPhase.Ended && dragged != null)
            {
                // The end is sent even if the touch never moved, while Unity calls OnEndDrag only
                // after a drag has begun past its threshold.
                var handler = dragged;
                dragged = null;
                handler.OnEndDrag(new PointerEventData(null) { position = touch.position, pressPosition = pressPosition });
            }
        }

        static IEndDragHandler HandlerAt(Vector2 position)
        {
            var hits = new List<RaycastResult>();
            foreach (var raycaster in FindObjectsOfType<UnityEngine.UI.GraphicRaycaster>())
                raycaster.Raycast(new PointerEventData(null) { position = position }, hits);
            for (var t = hits.Count > 0 ? hits[0].gameObject.transform : null; t != null; t = t.parent)
                foreach (var handler in t.GetComponents<MonoBehaviour>().OfType<IEndDragHandler>()) return handler;
            return null;
        }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public virtual Texture mainTexture { get { return null; } }
        public virtual Material materialForRendering { get { return null; } }
        public Material material;
        public RectTransform rectTransform { get { return (RectTransform)transform; } }
        protected virtual void UpdateGeometry() { }
        public virtual void SetAllDirty() { }
        public virtual void SetVerticesDirty() { }
    }

    public abstract class MaskableGraphic : Graphic { }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class Text : MaskableGraphic
    {
        public string text = "";
        public Font font;
        public int fontSize = 14;
        public FontStyle fontStyle;
        public bool resizeTextForBestFit;
        public TextAnchor alignment;
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
        public bool preserveAspect;
        public override Texture mainTexture { get { return sprite != null ? sprite.texture : null; } }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
        public Rect uvRect = new Rect(0, 0, 1, 1);
        public override Texture mainTexture { get { return texture; } }
    }

    public class Slider : UIBehaviour
    {
        public float minValue;
        public float maxValue = 1f;
        public bool wholeNumbers;
        float valueField;

        public float value
        {
            get { return valueField; }
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                // The value is clamped and rounded as in Unity, but no onValueChanged event is
                // raised, while Unity raises one when the value changes.
                valueField = wholeNumbers ? Mathf.Round(v) : v;
            }
        }
    }

    public class LayoutElement : UIBehaviour
    {
        public float preferredWidth = -1, preferredHeight = -1, minWidth = -1, minHeight = -1;
    }

    public class HorizontalLayoutGroup : UIBehaviour { public float spacing; }

    public class VerticalLayoutGroup : UIBehaviour { public float spacing; }

    public class RectMask2D : UIBehaviour { }

    public class CanvasScaler : UIBehaviour
    {
        public float scaleFactor = 1f;
        public Vector2 referenceResolution = new Vector2(1080, 1920);
    }

    public class GraphicRaycaster : UIBehaviour
    {
        /// <summary>Active Graphics under the pointer whose RectTransform (centred on its world
        /// position) holds it, the last in hierarchy order first, as the topmost drawn.</summary>
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var hits = new List<RaycastResult>();
            foreach (var g in GetComponentsInChildren<Graphic>())
            {
                // Only raycastTarget and activity are checked: masks and
                // CanvasGroup.blocksRaycasts are not, unlike Unity's raycaster.
                if (!g.raycastTarget || !g.isActiveAndEnabled) continue;
                var rt = g.rectTransform;
                var p = rt.position;
                var size = Vector3.Scale(rt.sizeDelta, rt.lossyScale);
                if (Math.Abs(eventData.position.x - p.x) <= Math.Abs(size.x) / 2f && Math.Abs(eventData.position.y - p.y) <= Math.Abs(size.y) / 2f)
                    hits.Add(new RaycastResult { gameObject = g.gameObject, screenPosition = eventData.position, depth = hits.Count });
            }
            hits.Reverse();
            resultAppendList.AddRange(hits);
        }
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Color32 color;
        public Vector2 uv0;
    }

    public class VertexHelper
    {
        readonly List<UIVertex> vertices = new List<UIVertex>();
        public VertexHelper() { }
        public VertexHelper(IEnumerable<UIVertex> vertices) { this.vertices.AddRange(vertices); }
        public int currentVertCount { get { return vertices.Count; } }
        public void AddVert(UIVertex v) { vertices.Add(v); }
        public void PopulateUIVertex(ref UIVertex vertex, int i) { vertex = vertices[i]; }
        public void SetUIVertex(UIVertex vertex, int i) { vertices[i] = vertex; }
        public void GetUIVertexStream(List<UIVertex> stream) { stream.AddRange(vertices); }
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
        public abstract void ModifyMesh(VertexHelper vh);
    }
}

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public sealed class Canvas : Behaviour { }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true, blocksRaycasts = true;
    }
}
