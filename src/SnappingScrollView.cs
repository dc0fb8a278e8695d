using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A horizontal scroll view that snaps to whole pages; CurrentPage is zero-based and
/// CurrentPageChanged tells of each new page. A swipe to the left goes to the next page, to the
/// right to the one before.
/// </summary>
public class SnappingScrollView : MonoBehaviour, IEndDragHandler
{
	/// <summary>
	/// How far a drag goes before it turns the page.
	/// </summary>
	const float SwipeDistance = 50f;

	public int pageCount = 1;

	public int CurrentPage { get; private set; }

	public event EventHandler CurrentPageChanged;

	public void OnEndDrag(PointerEventData eventData)
	{
		float dragged = eventData.position.x - eventData.pressPosition.x;
		if (Mathf.Abs(dragged) >= SwipeDistance)
		{
			GoToPage(CurrentPage + (dragged < 0f ? 1 : -1));
		}
	}

	/// <summary>
	/// Where a swipe ends: snaps to the page, kept within the pages there are.
	/// </summary>
	public void GoToPage(int page)
	{
		page = Mathf.Clamp(page, 0, Mathf.Max(pageCount - 1, 0));
		if (page == CurrentPage)
		{
			return;
		}
		CurrentPage = page;
		if (CurrentPageChanged != null)
		{
			CurrentPageChanged(this, EventArgs.Empty);
		}
	}
}
