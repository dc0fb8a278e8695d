using System;
using UnityEngine;

/// <summary>
/// A horizontal scroll view that snaps to whole pages; CurrentPage is zero-based and
/// CurrentPageChanged tells of each new page.
/// </summary>
public class SnappingScrollView : MonoBehaviour
{
	public int pageCount = 1;

	public int CurrentPage { get; private set; }

	public event EventHandler CurrentPageChanged;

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
