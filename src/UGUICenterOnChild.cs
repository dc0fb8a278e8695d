using UnityEngine;

/// <summary>
/// Centres a scroll list on one of its items: the item's position is moved to the list's centre,
/// and closestItem (1-based) and closestTransform name the item at the centre.
/// </summary>
public class UGUICenterOnChild : MonoBehaviour
{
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
