using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Centres a scroll list on one of its items: the item's position is moved to the list's centre,
/// and closestItem (1-based) and closestTransform name the item at the centre. A swipe to the left
/// centres the next item, to the right the one before.
/// </summary>
public class UGUICenterOnChild : MonoBehaviour, IEndDragHandler
{
	/// <summary>
	/// How far a drag goes before it moves to another item.
	/// </summary>
	const float SwipeDistance = 50f;

	/// <summary>
	/// The scrolled content whose children are the items; this object's transform when unset.
	/// </summary>
	public Transform content;

	public int closestItem;

	public Transform closestTransform;

	Transform Content
	{
		get { return content != null ? content : transform; }
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		float dragged = eventData.position.x - eventData.pressPosition.x;
		if (Mathf.Abs(dragged) >= SwipeDistance)
		{
			CenterOnElement(closestItem - 1 + (dragged < 0f ? 1 : -1));
		}
	}

	public void CenterOnFirstElement()
	{
		CenterOnElement(0);
	}

	public void CenterOnElement(int index)
	{
		if (index < 0 || index >= Content.childCount)
		{
			return;
		}
		CenterOnElement(Content.GetChild(index));
	}

	public void CenterOnElement(Transform target)
	{
		if (target == null || target.parent != Content)
		{
			return;
		}
		Vector3 position = Content.localPosition;
		position.x = -target.localPosition.x;
		Content.localPosition = position;
		closestTransform = target;
		closestItem = target.GetSiblingIndex() + 1;
	}
}
