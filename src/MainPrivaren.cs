/*
 * Drives a promotional tab whose layout and texts depend on the settings singleton's AbTestGroup.
 * Slide views and both button clicks are reported through SendToFlurry, tagged with the scroll
 * view's current page and the group. Groups above 1 keep one of two slider objects and resize the
 * layout elements. Other groups may replace label texts with non-empty A/B strings. Each button
 * waits half a second, then plays a video or sends a click carrying a store or web address.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MainPrivaren : MonoBehaviour {
	public Text firstButtonLabel;
	public Text secondButtonLabel;
	public Text headline;
	public Text item1;
	public Text item2;
	public Text item3;
	public Text persuasive;
	public GameObject sliderZero_1;
	public GameObject sliderZero_2;
	public RectTransform leftDot;
	public RectTransform rightDot;
	public LayoutElement[] layoutElements;
	public HorizontalLayoutGroup horizontalLayoutGroup;
	public SnappingScrollView snappingScrollView;
	
	private float distance;
	/// <summary>
	/// Starts at -1 so the first page-change event is always reported; after that, only moves to a
	/// different page are reported.
	/// </summary>
	private int prevPage = -1;
	
	private void Awake () {
		// Subscribed here and removed in OnDestroy, so a destroyed component is not left on the
		// event.
		if( null != snappingScrollView ) {
			snappingScrollView.CurrentPageChanged += HandleCurrentPageChanged;
		}
	}
	
	private void OnDestroy () {
		if( null != snappingScrollView ) {
			snappingScrollView.CurrentPageChanged -= HandleCurrentPageChanged;
		}
	}
	
	private void Start() {
		// Only first time when entering tab - this is A/B Test to see how many users are seeing the different YS tabs
		if(SingletonBehaviour<GuitarTunaSettings>.Instance.AbTestGroup == 1) {
			UnityEngine.Debug.LogWarning ("ABTest_1: SlideOpened_1, 1");
			SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry ("ABTest_1", "SlideOpened_1", "1");
			
		} else if (null != snappingScrollView) {
			// Other groups tag the opening with the visible page. For example, page index 0 in
			// group 3 logs SlideOpened_1 with "3".
			UnityEngine.Debug.LogWarning ("ABTest_1: SlideOpened_" + (snappingScrollView.CurrentPage + 1) + ", " + SingletonBehaviour<GuitarTunaSettings>.Instance.AbTestGroup.ToString());
			SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry ("ABTest_1", "SlideOpened_" + (snappingScrollView.CurrentPage + 1),
				SingletonBehaviour<GuitarTunaSettings>.Instance.AbTestGroup.ToString() );
		}
		
		// Groups above 1 keep one slider: group 2 removes sliderZero_2, and any higher group
		// removes sliderZero_1. The early return then skips the A/B text overrides.
		if (SingletonBehaviour<GuitarTunaSettings>.Instance.AbTestGroup > 1) {
			if(SingletonBehaviour<GuitarTunaSettings>.Instance.AbTestGroup == 2) {
				Destroy (sliderZero_2);
			} else {
				Destroy (sliderZero_1);
			}
			// Every layout element gets the dot spacing as its preferred width. The layout group
			// is disabled while the widths change and enabled again afterwards.
			distance = Vector2.Distance (leftDot.localPosition, rightDot.localPosition);
			horizontalLayoutGroup.enabled = false;
			foreach (LayoutElement le in layoutElements) {
				le.preferredWidth = distance;
			}
			horizontalLayoutGroup.enabled = true;
			return;
		}
		// For group 1 or below, each non-empty A/B string switches off the label's LocalizeUGUI
		// component and is written directly; an empty string leaves the localized text.
		if (ABTests.listABText [ABText.PRIVAREN_BUTTON_2].Length != 0) {
			var localize2 = secondButtonLabel.GetComponent<LocalizeUGUI>();
			localize2.enabled = false;
			secondButtonLabel.text = ABTests.listABText [ABText.PRIVAREN_BUTTON_2];
		}
		if (ABTests.listABText [ABText.PRIVAREN_BUTTON_1].Length != 0) {
			var localize1 = firstButtonLabel.GetComponent<LocalizeUGUI>();
			localize1.enabled = false;
			firstButtonLabel.text = ABTests.listABText [ABText.PRIVAREN_BUTTON_1];
		}
		if (ABTests.listABText [ABText.PRIVAREN_HEADLINE].Length != 0) {
			var localizeHeader = headline.GetComponent<LocalizeUGUI>();
			localizeHeader.enabled = false;
			headline.text = ABTests.listABText [ABText.PRIVAREN_HEADLINE];
		}
		if (ABTests.listABText [ABText.PRIVAREN_BENEFIT_1].Length != 0) {
			var localizeItem1 = item1.GetComponent<LocalizeUGUI>();
			localizeItem1.enabled = false;
			item1.text = ABTests.listABText [ABText.PRIVAREN_BENEFIT_1];
		}
		if (ABTests.listABText [ABText.PRIVAREN_BENEFIT_2].Length != 0) {
			var localizeItem2 = item2.GetComponent<LocalizeUGUI>();
			localizeItem2.enabled = false;
			item2.text = ABTests.listABText [ABText.PRIVAREN_BENEFIT_2];
		}
		if (ABTests.listABText [ABText.PRIVAREN_BENEFIT_3].Length != 0) {
			var localizeItem3 = item3.GetComponent<LocalizeUGUI>();
			localizeItem3.enabled = false;
			item3.text = ABTests.listABText [ABText.PRIVAREN_BENEFIT_3];
		}
		if (ABTests.listABText [ABText.PRIVAREN_PERSUASIVE].Length != 0) {
			var localizePress = persuasive.GetComponent<LocalizeUGUI>();
			localizePress.enabled = false;
			persuasive.text = ABTests.listABText [ABText.PRIVAREN_PERSUASIVE];
		}
	}
	
	private void HandleCurrentPageChanged( object sender, System.EventArgs e ) {
		// Reports only while Privaren is the current menu and only when the page differs from the
		// last one seen. prevPage is updated on every event that passes the menu check.
		if( GUIStarterAndLoader.currentMenu == AppConstants.MainScreens.Privaren && null != snappingScrollView ) {
			if(prevPage != snappingScrollView.CurrentPage) {
				UnityEngine.Debug.LogWarning ("ABTest_1: SlideOpened_" + (snappingScrollView.CurrentPage + 1) + ", " + SingletonBehaviour<GuitarTunaSettings>.Instance.AbTestGroup.ToString());
				SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry ("ABTest_1", "SlideOpened_" + (snappingScrollView.CurrentPage + 1),
				                                                       SingletonBehaviour<GuitarTunaSettings>.Instance.AbTestGroup.ToString() );
			}
			prevPage = snappingScrollView.CurrentPage;
		}
	}
	
	public void ButtonOnePressed() {
		// When offline, a tap shows the warning and sends no analytics, click or video.
		if( Application.internetReachability == NetworkReachability.NotReachable ) {
			WarningPopUp.ShowWarningWindow( true, "offlineTitle", "offlineTextAndroid", 0 );
			return;
		}
		SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("PrivarenVideoClicked");
		if (null != snappingScrollView) {
			UnityEngine.Debug.LogWarning ("ABTest_1: VideoClicked_" + (snappingScrollView.CurrentPage + 1) + ", " + SingletonBehaviour<GuitarTunaSettings>.Instance.AbTestGroup.ToString());
			SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry ("ABTest_1", "VideoClicked_" + (snappingScrollView.CurrentPage + 1),
				SingletonBehaviour<GuitarTunaSettings>.Instance.AbTestGroup.ToString() );
		} else {
			// Without a scroll view, the click is recorded as page 1 of group 1.
			UnityEngine.Debug.LogWarning ("ABTest_1: VideoClicked_1, 1");
			SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry ("ABTest_1", "VideoClicked_1", "1");
		}
		StartCoroutine(ButtonOne());
	}
	
	private IEnumerator ButtonOne(){
		// After the delay, the click is sent with no link and the false flag. VideoPlayer.Play
		// then gets both a direct video address and a desktop address.
		yield return new WaitForSeconds(0.5f);
		ABTests.GetInstance().SendClick (ABText.PRIVAREN_TAB, null, false);
		string videoUrl = "https://cdn.lessonsapp.example/GuitarTunaVideos/guitar-piano-ad-version2-1080p.mp4";
		string videoUrlDesktop = "https://www.youtube.com/watch?v=Dgvwut0Zj2Y?rel=0&autoplay=1&playsinline=0";
		SingletonBehaviour<VideoPlayer>.Instance.Play(videoUrl,videoUrlDesktop);
	}
	
	/// <summary>
	/// Unlike ButtonOnePressed, no connectivity check is made before reporting.
	/// </summary>
	public void ButtonTwoPressed() {
		SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry("PrivarenButtonClicked");
		if (null != snappingScrollView) {
			UnityEngine.Debug.LogWarning ("ABTest_1: YSClicked_" + (snappingScrollView.CurrentPage + 1) + ", " + SingletonBehaviour<GuitarTunaSettings>.Instance.AbTestGroup.ToString());
			SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry ("ABTest_1", "YSClicked_" + (snappingScrollView.CurrentPage + 1),
				SingletonBehaviour<GuitarTunaSettings>.Instance.AbTestGroup.ToString() );
		} else {
			UnityEngine.Debug.LogWarning ("ABTest_1: YSClicked_1, 1");
			SingletonBehaviour<FlurryStuff>.Instance.SendToFlurry ("ABTest_1", "YSClicked_1", "1");
		}
		StartCoroutine(ButtonTwo());
	}

	private IEnumerator ButtonTwo(){
		yield return new WaitForSeconds(0.5f);
		// Sends a store link when AppInstallChecker.B() is true and the website otherwise, both
		// with the true flag.
		if(AppInstallChecker.B()) {
			ABTests.GetInstance().SendClick (ABText.PRIVAREN_TAB,"market://details?id=com.example.lessonsapp",true);
		}else{
			ABTests.GetInstance().SendClick (ABText.PRIVAREN_TAB,"http://www.lessonsapp.example",true);
		}
	}
}
