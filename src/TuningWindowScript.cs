/*
 * Builds and drives a scrollable list of instrument tunings in Unity UI. ShortTuningList.OnPressed
 * passes an instrument index to SetTuningList, which clears tuningGrid and creates rows: one per
 * standard tuning, plus one header per tuning pack. AddToTuningList fills each open pack's
 * sub-rows from its note table, and they are collapsed at once. Each pack's rows live in a
 * TuningListItem array whose slot 0 is the header; TuningListItem events expand or collapse those
 * arrays by header name and report picks to ChooseOtherTuning. ChooseItem finds a picked row by
 * its GameObject name, and lock state comes from SaveShop flags read at build time.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class TuningWindowScript : MonoBehaviour
{
    /// <summary>
    /// GUITAR_STANDARD and GUITAR_CUSTOM are also given as GameObject names to their rows, and
    /// those names are what ChooseItem and DisableItem look up.
    /// </summary>
    public const string GUITAR_STANDARD = "a0__stan0"; 
    public const string GUITAR_CUSTOM = "d0__cust0";

    /// <summary>
    /// Each subset constant is both the name passed to SetHeader for a pack header and the case
    /// label in ShowTuningSubLevel that picks that pack's item array, so a new pack needs an entry
    /// in both places.
    /// </summary>
    public const string GUITAR_SUBSET_1 = "a1__powe0";
    public const string GUITAR_SUBSET_2 = "b1__open0";
    public const string GUITAR_SUBSET_BONUS = "c1__extr0";

	public const string UKULELE_SUBSET_1 = "d1__ukul0";
	public const string CAVAQUINHO_SUBSET_1 = "e1__cava0";
	public const string BASS4_SUBSET_1 = "f1__bass4_0";
	public const string BASS5_SUBSET_1 = "g1__bass5_0";

	public const string GUITAR7_SUBSET_1 = "h1__guit7_0";
	public const string GUITAR12_SUBSET_1 = "i1__guit12_0";
	public const string VIOLIN_SUBSET_1 = "j1__vili0";

	public const string BANJO4_SUBSET_1 = "m1__banj4_0";
	public const string BANJO5_SUBSET_1 = "n1__banj5_0";
	public const string BALALAIKA_SUBSET_1 = "o1__bala0";
	public const string MANDOLIN_SUBSET_1 = "p1__mand0";


    /// <summary>
    /// Prefixes for sub-row tuning names: AddToTuningList appends the 1-based row number, so the
    /// first row built from bundle1TuningsSet is passed to SetSubLevel as "powe1".
    /// </summary>
    private const string bundle1TuningsSetName = "powe";
    private const string bundle2TuningsSetName = "open";
    private const string guitarBonusTuningsSetName = "extr";
	private const string ukulele1TuningsSetName = "ukul";
	private const string cavaquinho1TuningsSetName = "cava";
	private const string bass41TuningsSetName = "bass4_";
	private const string bass51TuningsSetName = "bass5_";
	private const string banjo41TuningsSetName = "banj4_";
	private const string banjo51TuningsSetName = "banj5_";
	private const string balalaika1TuningsSetName = "bala";
	private const string mandolin1TuningsSetName = "mand";

	private const string guitar71TuningsSetName = "guit7_";
	private const string guitar121TuningsSetName = "guit12_";
	private const string violin1TuningsSetName = "fidd";


	/// <summary>
	/// Indexed by row position to give each generated GameObject name a letter, which caps a pack
	/// at 26 sub-rows; the custom slots use indices 1 to 3.
	/// </summary>
	public static string[] alphabet = { "a", "b", "c", "d", "e", "f", "g", "h", "i", "j", "k", "l", "m", "n", "o","p", "q", "r", "s", "t", "u", "v", "w", "x", "y", "z"};
    /// <summary>
    /// Prefab for every row in tuningGrid. InstantiateNewItem casts its transform to RectTransform
    /// and reads its LayoutElement, so it must carry both.
    /// </summary>
    public GameObject tuningPref;
    public GameObject tuningCustomNewPref;
    public GameObject tuningCustomPref;
    public Transform tuningGrid;
    /// <summary>
    /// Second place ChooseItem looks for a row by name, after tuningGrid.
    /// </summary>
    public Transform top3Grid;
    /// <summary>
    /// Holds the rows built by AddCustomTuningRows. The clear in SetTuningList covers only
    /// tuningGrid, so these rows are replaced only by the next AddCustomTuningRows call.
    /// </summary>
    public Transform customSavedGrid;
    public GameObject deleteWindow;

    public Transform rootSettings;
    /// <summary>
    /// Minimum height given to every new row. It is set in Start, so any row built before Start
    /// runs gets 0.
    /// </summary>
    private float itemHeight;

    /// <summary>
    /// Tuning most recently picked in this window, set by ChooseItem even when no row matches;
    /// CancelTuning compares it with TuningsAndInstruments.Instance.choosedTuning to decide whether
    /// to revert.
    /// </summary>
    private string choosedTuningTemp = string.Empty;

    /// <summary>
    /// Item arrays keep slot 0 for a header and later slots for sub-rows or extra standard rows.
    /// They are reused across rebuilds, so only the slots of the instrument built last point at
    /// live rows.
    /// </summary>
    TuningListItem[] strandardTuningItems = new TuningListItem[1];
    /// <summary>
    /// Each pack array is one slot longer than its note table has rows (here 9 slots for 8 rows),
    /// and AddToTuningList derives the row count from that length.
    /// </summary>
    TuningListItem[] bundle1TuningItems = new TuningListItem[9];
    /// <summary>
    /// One row per tuning with one note value per string in column order; row m becomes sub-row m +
    /// 1 and its values are passed unchanged to SetSubLevel.
    /// </summary>
    int[,] bundle1TuningsSet =
    {
            { 38, 45, 50, 55, 59, 64 },
            { 38, 45, 50, 55, 59, 62 },
            { 38, 45, 50, 55, 57, 62 },
            { 38, 45, 50, 50, 57, 62 },
            { 37, 44, 49, 54, 58, 63 },
            { 36, 43, 48, 53, 57, 62 },
            { 35, 42, 47, 52, 56, 61 },
            { 33, 40, 45, 50, 54, 59 },
    };

    TuningListItem[] bundle2TuningItems = new TuningListItem[11];
    int[,] bundle2TuningsSet =
    {
            { 36, 43, 48, 55, 60, 64 },
            { 40, 47, 52, 56, 59, 64 },
            { 36, 41, 48, 53, 57, 65 },
            { 38, 43, 50, 55, 59, 62 },
            { 40, 45, 49, 52, 57, 64 },
            { 40, 45, 52, 57, 61, 64 },
            { 40, 45, 52, 57, 60, 64 },
            { 40, 47, 52, 55, 59, 64 },
            { 38, 45, 50, 54, 57, 62 },
            { 38, 45, 50, 53, 57, 62 },
    };
    TuningListItem[] guitarBonusTuningItems = new TuningListItem[8];
    int[,] guitarBonusTuningsSet =
    {
			{ 39, 44, 49, 54, 58, 63 },
			{ 38, 43, 48, 53, 57, 62 },
			{ 41, 46, 51, 56, 60, 65 },
			{ 42, 47, 52, 57, 61, 66 },
			{ 38, 43, 50, 55, 60, 62 },
			{ 40, 45, 50, 55, 60, 65 },
			{ 36, 43, 50, 57, 64, 67 },
    };

    /// <summary>
    /// Header, then the three saved slots, then the new-tuning row; all but the header are filled
    /// by AddCustomTuningRows.
    /// </summary>
    TuningListItem[] customTuningItems = new TuningListItem[5];
	/// <summary>
	/// Shared by the ukulele and cavaquinho standard rows built in case 2.
	/// </summary>
	TuningListItem[] ukeAndCavaStrandardTuningItems = new TuningListItem[2];
	TuningListItem[] ukulele1TuningItems = new TuningListItem[7];
	int[,] ukulele1TuningsSet =
	{
		{ 69, 62, 66, 71 },
		{ 55, 60, 64, 69 },
		{ 57, 62, 66, 69 },
		{ 67, 60, 64, 67 },
		{ 66, 59, 63, 68 },
		{ 68, 61, 65, 70 },
	};
	TuningListItem[] cavaquinho1TuningItems = new TuningListItem[4];
	int[,] cavaquinho1TuningsSet =
	{
		{62, 67, 71, 76},
		{67, 72, 71, 74},
		{69, 69, 73, 76}
	};
	TuningListItem[] bassStrandardTuningItems = new TuningListItem[2];
	TuningListItem[] bass41TuningItems = new TuningListItem[6];
	int[,] bass41TuningsSet =
	{
		{ 26, 33, 38, 43 },
		{ 27, 32, 37, 42 },
		{ 24, 31, 36, 41 },
		{ 24, 33, 38, 43 },
		{ 23, 28, 33, 38 },
	};
	TuningListItem[] bass51TuningItems = new TuningListItem[4];
	int[,] bass51TuningsSet =
	{
		{22, 27, 32, 37, 42},
		{21, 26, 31, 36, 41},
		{28, 33, 38, 43, 48}
	};


	TuningListItem[] folkStrandardTuningItems = new TuningListItem[4];
	TuningListItem[] banjo41TuningItems = new TuningListItem[5];
	int[,] banjo41TuningsSet =
	{
		{43, 50, 57, 64},
		{48, 55, 59, 62},
		{36, 43, 50, 57},
		{28, 33, 38, 43}
	};
	TuningListItem[] banjo51TuningItems = new TuningListItem[12];
	int[,] banjo51TuningsSet =
	{
		{67, 48, 55, 59, 62},
		{67, 48, 55, 48, 62},
		{67, 50, 55, 48, 62},
		{66, 50, 54, 57, 62},
		{67, 50, 55, 59, 64},
		{67, 50, 55, 57, 62},
		{66, 50, 55, 57, 62},
		{67, 52, 57, 50, 64},
		{67, 50, 55, 58, 62},
		{67, 48, 55, 48, 64},
		{67, 48, 53, 57, 60}
	};
	TuningListItem[] balalaika1TuningItems = new TuningListItem[8];
	int[,] balalaika1TuningsSet =
	{
		{60, 64, 67},
		{55, 59, 62},
		{52, 52, 57},
		{40, 45, 50},
		{28, 33, 38},
		{57, 57, 62},
		{45, 45, 52}
	};
	TuningListItem[] mandolin1TuningItems = new TuningListItem[2];
	int[,] mandolin1TuningsSet =
	{
		{43, 43, 50, 50, 57, 57, 64, 64}
	};
	TuningListItem[] guitar7And12StrandardTuningItems = new TuningListItem[2];
	TuningListItem[] guitar71TuningItems = new TuningListItem[4];
	int[,] guitar71TuningsSet =
	{
	    { 33, 40, 45, 50, 55, 59, 64 },
		{ 38, 43, 47, 50, 55, 59, 62 },
		{ 36, 40, 45, 50, 55, 59, 64 }
	};
	TuningListItem[] guitar121TuningItems = new TuningListItem[14];
	int[,] guitar121TuningsSet =
	{
		{  50, 38, 57, 45, 62, 50, 67, 55, 59, 59, 64, 64 },
        {  50, 38, 57, 45, 62, 50, 67, 55, 59, 59, 62, 62 },
        {  50, 38, 57, 45, 62, 50, 67, 55, 57, 57, 62, 62 },
        {  48, 36, 55, 43, 60, 48, 65, 53, 57, 57, 62, 62 },
        {   49, 37, 56, 44, 61, 49, 66, 54, 58, 58, 63, 63 },
        {   47, 35, 54, 42, 59, 47, 64, 52, 56, 56, 61, 61 },
        {             50, 38, 57, 45, 62, 50, 66, 54, 57, 57, 62, 62 },
		{                 48, 36, 55, 43, 60, 48, 67, 55, 60, 60, 64, 64 },
        {      50, 38, 55, 43, 62, 50, 67, 55, 59, 59, 62, 62 },
        {      52, 40, 59, 47, 64, 52, 68, 56, 59, 59, 64, 64 },
        {  51, 39, 56, 44, 61, 49, 66, 54, 58, 58, 63, 63 },
        {          50, 38, 55, 43, 60, 48, 65, 53, 57, 57, 62, 62 },
        {  45, 33, 52, 40, 57, 45, 62, 50, 54, 54, 59, 59 }
	};
	TuningListItem[] violinStrandardTuningItems = new TuningListItem[4];
	TuningListItem[] violin1TuningsItems = new TuningListItem[9];
	int[,] violin1TuningsSet =
	{
        { 53, 60, 67, 74 },
        { 55, 62, 67, 71 },
        { 55, 62, 67, 74 },
        { 55, 62, 69, 74 },
        { 50, 62, 69, 74 },
        { 57, 62, 69, 76 },
        { 57, 64, 69, 76 },
        { 57, 64, 69, 73 }
	};

	/// <summary>
	/// Last index passed to SetTuningList. It starts at -2 so the first call, even one with -1, is
	/// not taken as a repeat and still clears the grid.
	/// </summary>
	int prevInstrument = -2;
    void Awake()
    {
        // SetTuningList is driven by ShortTuningList presses, while the three TuningListItem
        // events drive picking, expanding and collapsing.
        TuningListItem.OnChangeTuning += ChooseOtherTuning;
        TuningListItem.OnHideItems += HideItems;
        TuningListItem.OnShowItems += ShowItems;
        ShortTuningList.OnPressed += SetTuningList;
    }
    
    void Start()
    {
        // Row height is the parent's top offset with its sign flipped: with offsetMax.y at -90
        // each row gets a minHeight of 90. The cast throws if that parent has no RectTransform.
        itemHeight = (((RectTransform)rootSettings.transform.parent).offsetMax.y * (-1));
    }

    private void OnDestroy()
    {
        // These are static events, which hold a reference to this component; removing the handlers
        // stops them calling into it after it is destroyed.
        TuningListItem.OnChangeTuning -= ChooseOtherTuning;
        TuningListItem.OnHideItems -= HideItems;
        TuningListItem.OnShowItems -= ShowItems;
        ShortTuningList.OnPressed -= SetTuningList;
    }



    /// <summary>
    /// Coroutine that resets the list and then reselects the stored tuning, with end-of-frame waits
    /// between the steps.
    /// </summary>
    private IEnumerator StarPoint()
    {
        yield return new WaitForEndOfFrame();

        // -1 matches no case in SetTuningList, so this only empties tuningGrid, provided -1 was
        // not the last index.
        SetTuningList(-1);

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        // By now the deferred Destroy calls have run, so the search in ChooseItem sees only
        // current rows.
        ChooseItem(TuningsAndInstruments.Instance.choosedTuning);
    }

    


    /// <summary>
    /// Creates one row from tuningPref under tuningGrid and hands it back through the ref argument;
    /// callers then read its TuningListItem.
    /// </summary>
    private void InstantiateNewItem(ref GameObject A )
    {
        A = Instantiate(tuningPref);
        // SetParent keeps the world position by default, which is why the local layout values are
        // copied from the prefab and the scale is forced back to one afterwards.
        A.transform.SetParent(tuningGrid);


        RectTransform C = (RectTransform)A.transform;
        RectTransform B = (RectTransform)tuningPref.transform;
        C.anchoredPosition3D = B.anchoredPosition3D;
        C.offsetMax = B.offsetMax;
        C.offsetMin = B.offsetMin;
        C.localScale = Vector3.one;

        // GetComponent returns null when the prefab has no LayoutElement, and this line would then
        // throw.
        A.GetComponent<LayoutElement>().minHeight = itemHeight;
    }

    /// <summary>
    /// Rebuilds tuningGrid for one instrument index. Repeating the last index returns at once and
    /// leaves the rows and their expanded state alone; an index with no case only empties the grid.
    /// </summary>
    private void SetTuningList(int A)
    {
        GameObject m = null;
        TuningListItem t = null;

        if (prevInstrument != A)
        {
            prevInstrument = A;
            // Passing true includes inactive rows such as collapsed sub-rows. The list also holds
            // grandchildren, which go with their parents, and Destroy runs at the end of the
            // frame, so until then the old rows can still be found by name.
            Transform[] allChildren = tuningGrid.GetComponentsInChildren<Transform>(true);

            foreach (var child in allChildren)
            {
                // GetComponentsInChildren also returns the grid's own transform, which must
                // survive.
                if (child != tuningGrid)
                {
                    Destroy(child.gameObject);
                }
            }
        }
        else
        {
            return;
        }
        // Each case adds rows in display order. First come the standard rows, always unlocked,
        // then for each pack a header. Its sub-rows are added only when one of the SaveShop flags
        // opens that pack, and they are collapsed right after being built, so every pack starts
        // closed.
        switch (A)
        {
            // "GUITAR"
            case 0:
                #region GUITAR
                // Standards -DEFAULT-
                #region Standards 
                InstantiateNewItem(ref m);
                t = m.GetComponent<TuningListItem>();
                // Only standard rows get an explicit GameObject name here; pack headers keep
                // whatever name Instantiate or SetHeader gives them.
                m.name = GUITAR_STANDARD;
                if (t != null) 
                {
                    
                    t.SetHeader(GUITAR_STANDARD, true);
                    strandardTuningItems[0] = t;
                }
                #endregion
                #region Bundle 1
                InstantiateNewItem(ref m);
                t = m.GetComponent<TuningListItem>();
                if (t != null) 
                {
                    
                    // Bundle 1 counts as open when guitarCustomOpen, bundle1Open or proVersion is
                    // set, and the same test gates building its rows below.
                    t.SetHeader(GUITAR_SUBSET_1, SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.bundle1Open || SaveShop.Instance.proVersion);
                    bundle1TuningItems[0] = t;
                }

                if (SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.bundle1Open || SaveShop.Instance.proVersion)
                {
                    // With F = "a2" the rows are named "a2a_powe1", "a2b_powe2" and so on.
                    AddToTuningList(bundle1TuningsSetName, bundle1TuningsSet, bundle1TuningItems, (SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.bundle1Open || SaveShop.Instance.proVersion),6, "a2");
                    // The rows are active when made; hiding them here keeps the pack collapsed
                    // until OnShowItems arrives with this header name.
                    HideItems(GUITAR_SUBSET_1);
                }
                #endregion
                #region Bundle 2
                InstantiateNewItem(ref m);
                t = m.GetComponent<TuningListItem>();
                if (t != null)
                {
                    t.SetHeader(GUITAR_SUBSET_2, SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.bundle2Open || SaveShop.Instance.proVersion);
                    bundle2TuningItems[0] = t;
                }

                if (SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.bundle2Open || SaveShop.Instance.proVersion)
                {
                    AddToTuningList(bundle2TuningsSetName, bundle2TuningsSet, bundle2TuningItems, (SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.bundle2Open || SaveShop.Instance.proVersion), 6, "b2");
                    HideItems(GUITAR_SUBSET_2);
                }
                
                #endregion
                #region Guitar Special Tunings
				InstantiateNewItem(ref m);
                t = m.GetComponent<TuningListItem>();
                if (t != null)
                {
                    // The bonus pack has no flag of its own and opens with either bundle flag.
                    t.SetHeader(GUITAR_SUBSET_BONUS, SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.bundle1Open || SaveShop.Instance.bundle2Open || SaveShop.Instance.proVersion);
                    guitarBonusTuningItems[0] = t;
                }

                if (SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.bundle1Open || SaveShop.Instance.bundle2Open || SaveShop.Instance.proVersion)
                {
                    AddToTuningList(guitarBonusTuningsSetName, guitarBonusTuningsSet, guitarBonusTuningItems, (SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.bundle1Open || SaveShop.Instance.bundle2Open || SaveShop.Instance.proVersion), 6, "c2");
                    HideItems(GUITAR_SUBSET_BONUS);
                }
                #endregion
                #endregion
                break;

            // "CUSTOM"
            case 1:
                #region CUSTOM
                InstantiateNewItem(ref m);
                t = m.GetComponent<TuningListItem>();
                m.name = GUITAR_CUSTOM;
                if (t != null)
                {

                    // The custom header is built in tuningGrid, but its rows go to customSavedGrid
                    // through AddCustomTuningRows.
                    t.SetHeader(GUITAR_CUSTOM, SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.proVersion);
                    customTuningItems[0] = t;
                }
                // Unlike the packs, custom rows are built even when locked: the lock state is
                // passed to each row instead, and nothing collapses them here.
                AddCustomTuningRows(SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.proVersion);
                #endregion
                break;

			// "UKULELE"
			case 2:
				#region DOWNTUNE
				// Standards -DEFAULT-
				#region Dtune 
			    InstantiateNewItem(ref m);
				t = m.GetComponent<TuningListItem>();
			    // Ukulele and cavaquinho each get one standard row here, stored in slots 0 and 1
			    // of a shared array.
			    m.name = "d2a_ukul_";
			    if (t != null)
			    {
			        t.SetHeader("d2a_ukul_", true);
			        ukeAndCavaStrandardTuningItems[0] = t;
			    }

                InstantiateNewItem(ref m);
				t = m.GetComponent<TuningListItem>();
			    m.name = "e2a_cava_";
			    if (t != null)
			    {
			        t.SetHeader("e2a_cava_", true);
                    ukeAndCavaStrandardTuningItems[1] = t;
			    }

                #endregion
                #region Bundle 1
			        InstantiateNewItem(ref m);
					t = m.GetComponent<TuningListItem>();
					if (t != null) 
					{
						t.SetHeader(UKULELE_SUBSET_1, SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.ukulele1Open || SaveShop.Instance.proVersion);
						ukulele1TuningItems[0] = t;
					}

					if (SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.ukulele1Open || SaveShop.Instance.proVersion)
					{
						AddToTuningList(ukulele1TuningsSetName, ukulele1TuningsSet, ukulele1TuningItems, (SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.ukulele1Open || SaveShop.Instance.proVersion) ,4, "d2");
						HideItems(UKULELE_SUBSET_1);
					}
				#endregion
                #region WTF
                    InstantiateNewItem(ref m);
					t = m.GetComponent<TuningListItem>();
					if (t != null) 
					{
						t.SetHeader(CAVAQUINHO_SUBSET_1, SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.cavaquinho1Open || SaveShop.Instance.proVersion);
						cavaquinho1TuningItems[0] = t;
					}
					if (SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.cavaquinho1Open || SaveShop.Instance.proVersion)
					{
						AddToTuningList(cavaquinho1TuningsSetName, cavaquinho1TuningsSet, cavaquinho1TuningItems, (SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.cavaquinho1Open || SaveShop.Instance.proVersion) ,4, "e2");
						HideItems(CAVAQUINHO_SUBSET_1);
					}
                #endregion

				#endregion
				break;

			// "BASS"
			case 3:
				#region Stand
				// Standards -DEFAULT-
				#region Standards 
				
				InstantiateNewItem(ref m);
				t = m.GetComponent<TuningListItem>();
				// The 4- and 5-string standard rows share bassStrandardTuningItems.
				m.name = "f2a_bass4_";
				if (t != null) 
				{
					
					t.SetHeader("f2a_bass4_", true);
					bassStrandardTuningItems[0] = t;
				}

                InstantiateNewItem(ref m);
                t = m.GetComponent<TuningListItem>();
                m.name = "g2a_bass5_";
                if (t != null)
                {
                    t.SetHeader("g2a_bass5_", true);
                    bassStrandardTuningItems[1] = t;
                }
				#endregion
				#region 41
				InstantiateNewItem(ref m);
				t = m.GetComponent<TuningListItem>();
				if (t != null) 
				{
					t.SetHeader(BASS4_SUBSET_1, SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.bass41Open || SaveShop.Instance.proVersion);
					bass41TuningItems[0] = t;
				}

				if (SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.bass41Open || SaveShop.Instance.proVersion)
				{
					AddToTuningList(bass41TuningsSetName, bass41TuningsSet, bass41TuningItems, (SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.bass41Open || SaveShop.Instance.proVersion), 4, "f2");
					HideItems(BASS4_SUBSET_1);
				}
				#endregion
				#region 51
				InstantiateNewItem(ref m);
				t = m.GetComponent<TuningListItem>();
                if (t != null)
                {
                    t.SetHeader(BASS5_SUBSET_1, SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.bass51Open || SaveShop.Instance.proVersion);
                    bass51TuningItems[0] = t;
                }

                if (SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.bass51Open || SaveShop.Instance.proVersion)
				{
					// Each bass51TuningsSet row has five columns, matching the E == 5 branch of
					// AddToTuningList.
					AddToTuningList(bass51TuningsSetName, bass51TuningsSet, bass51TuningItems, (SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.bass51Open || SaveShop.Instance.proVersion),5, "g2");
					HideItems(BASS5_SUBSET_1);
				}
				#endregion
				#endregion
				break;




			// "VIOLIN"
			case 4:
				#region Stand
				// Standards -DEFAULT-
				#region Standards 
				
				InstantiateNewItem(ref m);
				t = m.GetComponent<TuningListItem>();
				// Four standard rows share violinStrandardTuningItems, in slots 0 to 3.
				m.name = "j2a_vili_";
				if (t != null) 
				{
					
					t.SetHeader("j2a_vili_", true);
					violinStrandardTuningItems[0] = t;
				}

    			InstantiateNewItem(ref m);
				t = m.GetComponent<TuningListItem>();
				m.name = "j2b_vila_"; 
				if (t != null) 
				{
					t.SetHeader("j2b_vila_", true);
					violinStrandardTuningItems[1] = t;
				}

    			InstantiateNewItem(ref m);
				t = m.GetComponent<TuningListItem>();
				m.name = "j2c_cell_";
				if (t != null) 
				{
					t.SetHeader("j2c_cell_", true);
					violinStrandardTuningItems[2] = t;
				}

                InstantiateNewItem(ref m);
                t = m.GetComponent<TuningListItem>();
                m.name = "j2d_fidd_";
                if (t != null)
                {
                    t.SetHeader("j2d_fidd_", true);
                    violinStrandardTuningItems[3] = t;
                }
				#endregion
				#region FIDDLE11
				InstantiateNewItem(ref m);
				t = m.GetComponent<TuningListItem>();
				if (t != null) 
				{
					t.SetHeader(VIOLIN_SUBSET_1, SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.violin1Open || SaveShop.Instance.proVersion);
					violin1TuningsItems[0] = t;
				}

				if (SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.violin1Open || SaveShop.Instance.proVersion)
				{
					// The sub-rows take the "fidd" prefix while the header uses VIOLIN_SUBSET_1,
					// so sub-row names do not share the header's stem.
					AddToTuningList(violin1TuningsSetName, violin1TuningsSet, violin1TuningsItems, (SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.violin1Open || SaveShop.Instance.proVersion) ,4, "j2");
					HideItems(VIOLIN_SUBSET_1);
				}
				#endregion
				#endregion
				break;

			// "GUITAR 7 / GUITAR 12"
			case 5:
                #region stand
				// Standards -DEFAULT-
				#region Standards 
				
				InstantiateNewItem(ref m);
				t = m.GetComponent<TuningListItem>();
				m.name = "h2a_guit7_";
				if (t != null) 
				{
					
					t.SetHeader("h2a_guit7_", true);
					guitar7And12StrandardTuningItems[0] = t;
				}

				InstantiateNewItem(ref m);
				t = m.GetComponent<TuningListItem>();
				m.name = "i2a_guit12_";
				if (t != null) 
				{
					t.SetHeader("i2a_guit12_", true);
					guitar7And12StrandardTuningItems[1] = t;
				}
				#endregion
				#region GUITAR7
				InstantiateNewItem(ref m);
				t = m.GetComponent<TuningListItem>();
				if (t != null) 
				{
					// The guitar 7 and guitar 12 packs also open with guitars1Open.
					t.SetHeader(GUITAR7_SUBSET_1, SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.guitar71Open || SaveShop.Instance.proVersion || SaveShop.Instance.guitars1Open);
					guitar71TuningItems[0] = t;
				}

				if (SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.guitar71Open || SaveShop.Instance.proVersion || SaveShop.Instance.guitars1Open)
				{
					AddToTuningList(guitar71TuningsSetName, guitar71TuningsSet, guitar71TuningItems, (SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.guitar71Open || SaveShop.Instance.proVersion || SaveShop.Instance.guitars1Open), 7, "h2");
					HideItems(GUITAR7_SUBSET_1);
				}
				#endregion
				#region GUITAR12
				InstantiateNewItem(ref m);
				t = m.GetComponent<TuningListItem>();
                if (t != null)
                {
                    t.SetHeader(GUITAR12_SUBSET_1, SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.guitar121Open || SaveShop.Instance.proVersion || SaveShop.Instance.guitars1Open);
                    guitar121TuningItems[0] = t;
                }

                if (SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.guitar121Open || SaveShop.Instance.proVersion || SaveShop.Instance.guitars1Open)
				{
					// Twelve columns per row, read by the E == 12 branch.
					AddToTuningList(guitar121TuningsSetName, guitar121TuningsSet, guitar121TuningItems, (SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.guitar121Open || SaveShop.Instance.proVersion || SaveShop.Instance.guitars1Open), 12, "i2");
					HideItems(GUITAR12_SUBSET_1);
				}
				#endregion
				#endregion
				break;

			// Four standard rows go into folkStrandardTuningItems, followed by the mandolin,
			// balalaika, banjo 4 and banjo 5 packs, each of which also opens with otherInstr1Open.
			case 6:
				#region stand
				// Standards -DEFAULT-
				#region Standards 

				InstantiateNewItem(ref m);
				t = m.GetComponent<TuningListItem>();
				m.name = "p2a_mand_"; 
				if (t != null) 
				{
					
					t.SetHeader("p2a_mand_", true);
					folkStrandardTuningItems[0] = t;
				}

				InstantiateNewItem(ref m);
				t = m.GetComponent<TuningListItem>();
				m.name = "o2a_bala_";
				if (t != null) 
				{
					t.SetHeader("o2a_bala_", true);
					folkStrandardTuningItems[1] = t;
				}

				InstantiateNewItem(ref m);
				t = m.GetComponent<TuningListItem>();
				m.name = "m2a_banj4_";
				if (t != null) 
				{
					t.SetHeader("m2a_banj4_", true);
					folkStrandardTuningItems[2] = t;
				}

    			InstantiateNewItem(ref m);
				t = m.GetComponent<TuningListItem>();
				m.name = "n2a_banj5_";
				if (t != null) 
				{
					t.SetHeader("n2a_banj5_", true);
					folkStrandardTuningItems[3] = t;
				}
		
				#endregion
				#region MANDOLIN
				InstantiateNewItem(ref m);
				t = m.GetComponent<TuningListItem>();
				if (t != null) 
				{
					t.SetHeader(MANDOLIN_SUBSET_1, SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.mandolin1Open || SaveShop.Instance.proVersion || SaveShop.Instance.otherInstr1Open);
					mandolin1TuningItems[0] = t;
				}
				if (SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.mandolin1Open || SaveShop.Instance.proVersion || SaveShop.Instance.otherInstr1Open)
				{
					// The one mandolin row has eight columns, so E is 8, and the pack gets a
					// single sub-row because mandolin1TuningItems has 2 slots.
					AddToTuningList(mandolin1TuningsSetName, mandolin1TuningsSet, mandolin1TuningItems, (SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.mandolin1Open || SaveShop.Instance.proVersion || SaveShop.Instance.otherInstr1Open) ,8, "p2");
					HideItems(MANDOLIN_SUBSET_1);
				}
				#endregion
				#region BALALAIKA
				InstantiateNewItem(ref m);
				t = m.GetComponent<TuningListItem>();
				if (t != null) 
				{
					t.SetHeader(BALALAIKA_SUBSET_1, SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.balalaika1Open || SaveShop.Instance.proVersion || SaveShop.Instance.otherInstr1Open);
					balalaika1TuningItems[0] = t;
				}
				if (SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.balalaika1Open || SaveShop.Instance.proVersion || SaveShop.Instance.otherInstr1Open)
				{
					// Three columns per balalaika row, handled by the E == 3 branch.
					AddToTuningList(balalaika1TuningsSetName, balalaika1TuningsSet, balalaika1TuningItems, (SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.balalaika1Open || SaveShop.Instance.proVersion || SaveShop.Instance.otherInstr1Open),3 , "o2");
					HideItems(BALALAIKA_SUBSET_1);
				}
				#endregion
				#region BANJO 4
				InstantiateNewItem(ref m);
				t = m.GetComponent<TuningListItem>();
				if (t != null) 
				{
					t.SetHeader(BANJO4_SUBSET_1, SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.banjo41Open || SaveShop.Instance.proVersion || SaveShop.Instance.otherInstr1Open);
					banjo41TuningItems[0] = t;
				}
				if (SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.banjo41Open || SaveShop.Instance.proVersion || SaveShop.Instance.otherInstr1Open)
				{
					AddToTuningList(banjo41TuningsSetName, banjo41TuningsSet, banjo41TuningItems, (SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.banjo41Open || SaveShop.Instance.proVersion || SaveShop.Instance.otherInstr1Open),4, "m2");
					HideItems(BANJO4_SUBSET_1);
				}
				#endregion
				#region BANJO 5
				InstantiateNewItem(ref m);
				t = m.GetComponent<TuningListItem>();
				if (t != null) 
				{
					t.SetHeader(BANJO5_SUBSET_1, SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.banjo51Open || SaveShop.Instance.proVersion || SaveShop.Instance.otherInstr1Open);
					banjo51TuningItems[0] = t;
				}
				if (SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.banjo51Open || SaveShop.Instance.proVersion || SaveShop.Instance.otherInstr1Open)
				{
					AddToTuningList(banjo51TuningsSetName, banjo51TuningsSet, banjo51TuningItems, (SaveShop.Instance.guitarCustomOpen || SaveShop.Instance.banjo51Open || SaveShop.Instance.proVersion || SaveShop.Instance.otherInstr1Open),5, "n2");
					HideItems(BANJO5_SUBSET_1);
				}
				#endregion
				#endregion
				break;


		}
	}

    /// <summary>
    /// Fills the sub-rows of one pack. C[0] is the header, so the loop makes C.Length - 1 rows,
    /// taking row m of B for slot m + 1. B must have at least C.Length - 1 rows, and each row must
    /// have at least E columns. E is the string count; only 3, 4, 5, 6, 7, 8 and 12 call
    /// SetSubLevel. Any other E makes rows that are stored and named but never filled.
    /// </summary>
    /// <summary>
    /// The custom header's rows in customSavedGrid: the three saved slots (CT_0..CT_2, each row
    /// named as its tuning was saved, an empty one hidden), then the row that makes a new one.
    /// </summary>
    private void AddCustomTuningRows(bool isOpen)
    {
        // Destroy is deferred to the end of the frame, so removing rows while looping over the
        // children does not disturb the loop.
        foreach (Transform row in customSavedGrid)
            Destroy(row.gameObject);
        for (int slot = 0; slot < 3; slot++)
        {
            // A slot never saved reads as "empty", and its row is named "d0" plus the slot's
            // letter (slot 0 gives "d0b_empty"). ShowTuningList skips that name, and any saved
            // name containing "empty", when expanding.
            string name = PlayerPrefs.GetString("CT_" + slot + "_Name", "empty");
            GameObject row = Instantiate(tuningCustomPref);
            row.transform.SetParent(customSavedGrid);
            row.name = name == "empty" ? "d0" + alphabet[slot + 1] + "_empty" : name;
            // The row takes however many values ParseNotes returns as its string count.
            int[] notes = TuningsAndInstruments.ParseNotes(PlayerPrefs.GetString("CT_" + slot + "_Midi", string.Empty));
            // Slots 1 to 3 of customTuningItems hold saved slots 0 to 2, leaving slot 0 for the
            // header made in SetTuningList.
            customTuningItems[slot + 1] = row.GetComponent<TuningListItem>();
            customTuningItems[slot + 1].SetSubCustom(name, isOpen, notes, notes.Length);
        }
        // The new-tuning row is added last, so it follows the saved rows in the grid and takes
        // slot 4.
        customTuningItems[4] = Instantiate(tuningCustomNewPref).GetComponent<TuningListItem>();
        customTuningItems[4].transform.SetParent(customSavedGrid);
        customTuningItems[4].SetSubNewCustom();
    }

    /// <summary>
    /// A is the tuning-name prefix, B the note table, C the pack's item array, D the lock state
    /// given to every row, E the string count and F the GameObject name prefix.
    /// </summary>
    private void AddToTuningList(string A, int[,] B, TuningListItem[] C, bool D, int E, string F = "")
    {
        GameObject k = null;
        for (int m = 0; m < C.Length - 1; m++)
        {
            InstantiateNewItem(ref k);
            TuningListItem n = k.GetComponent<TuningListItem>();
            if (n != null)
            {
                // Each branch copies the first E columns of row m into a new array; any columns
                // past E are ignored.
                if (E == 6)
                    n.SetSubLevel(A + (m + 1), D, new int[] { B[m, 0], B[m, 1], B[m, 2], B[m, 3], B[m, 4], B[m, 5] }, E);
                else if (E == 4)
                    n.SetSubLevel(A + (m + 1), D, new int[] { B[m, 0], B[m, 1], B[m, 2], B[m, 3] }, E);
                else if (E == 5)
                    n.SetSubLevel(A + (m + 1), D, new int[] { B[m, 0], B[m, 1], B[m, 2], B[m, 3], B[m, 4] }, E);
                else if (E == 12)
                    n.SetSubLevel(A + (m + 1), D, new int[] { B[m, 0], B[m, 1], B[m, 2], B[m, 3], B[m, 4], B[m, 5], B[m, 6], B[m, 7], B[m, 8], B[m, 9], B[m, 10], B[m, 11] }, E);
                else if (E == 7)
                    n.SetSubLevel(A + (m + 1), D, new int[] { B[m, 0], B[m, 1], B[m, 2], B[m, 3], B[m, 4], B[m, 5], B[m, 6] }, E);
                else if (E == 8)
                    n.SetSubLevel(A + (m + 1), D, new int[] { B[m, 0], B[m, 1], B[m, 2], B[m, 3], B[m, 4], B[m, 5], B[m, 6], B[m, 7] }, E);
                else if (E == 3)
                    n.SetSubLevel(A + (m + 1), D, new int[] { B[m, 0], B[m, 1], B[m, 2] }, E);
                C[m + 1] = n;
            }
            // The name is set even when the row has no TuningListItem. With F = "b2", A = "open"
            // and m = 2 it becomes "b2c_open3", the name ChooseItem searches for.
            k.name = F + alphabet[m] + "_" + A + (m + 1);
        }
    }

    


    /// <summary>
    /// Looks for a row by name in three places in turn: direct children of tuningGrid
    /// (Transform.Find, which also sees inactive ones), then active descendants of top3Grid, then
    /// active descendants of customSavedGrid. Within each loop the last match wins.
    /// </summary>
    public void ChooseItem(string A)
    {
        Transform B = tuningGrid.Find(A);
        if (B == null)
        {
            Transform[] allChildren = top3Grid.GetComponentsInChildren<Transform>();

            foreach (var child in allChildren)
            {
                if (child.name == A)
                {
                    B = child;
                }
            }
        }

        if (B == null)
        {
            Transform[] allChildren = customSavedGrid.GetComponentsInChildren<Transform>();

            foreach (var child in allChildren)
            {
                if (child.name == A)
                {
                    B = child;
                }
            }
        }

        // The name is kept as the pending pick even when no row matches, and CancelTuning later
        // compares against it.
        choosedTuningTemp = A;

        if (B != null)
        {
            TuningListItem C = B.GetComponent<TuningListItem>();
            if (C != null)
            {
                // A row found without a TuningListItem changes nothing. Otherwise the settings
                // name and the window check come first, then the row's notes are copied and
                // ApplyTuning runs.
                GuitarTunaSettings.Instance.tuningName = A;
                TuningsAndInstruments.Instance.CheckWindowApplyTuning(A);

                TuningsAndInstruments.Instance.midi = C.midi;
                TuningsAndInstruments.Instance.ApplyTuning();
            }
        }
    }

    /// <summary>
    /// Makes a row's "Ok" child image fully transparent. Only direct children of tuningGrid are
    /// searched, so rows in the other grids keep their mark. "Custom" maps to the row named
    /// "CustomGuitar", and a missing row, child or image leaves everything unchanged.
    /// </summary>
    private void DisableItem(string A)
    {
        Transform B;

        if(A == "Custom")
            B = tuningGrid.Find("CustomGuitar");
        else
            B = tuningGrid.Find(A);
        
        /// disable choosed tuning from shows the window JiC
        if (B != null)
        {
            Transform C = B.Find("Ok");
            if (C != null)
            {
                Image I = C.GetComponent<Image>();
                if (I != null)
                {
                    I.color = new Color(0, 0, 0, 0);
                }
            }
        }
    }

    public void DisableItemsBeforeGoingToCustomWindow()
    {
        // Both names are cleared because ChooseItem can set choosedTuningTemp to a different name
        // than the stored tuning.
        DisableItem(TuningsAndInstruments.Instance.choosedTuning);
        DisableItem(choosedTuningTemp);
    }

    /// <summary>
    /// Re-applies a lock state to a whole pack: the header is reset under its current name, then
    /// each sub-row gets ChangeStatus. Every slot must hold a row, so this suits only a pack whose
    /// rows were built.
    /// </summary>
    public void ChangeTuningStateList(TuningListItem[] A, bool B)
    {
        A[0].SetHeader(A[0].transform.name, B);
        for (int i = 1; i < A.GetLength(0); i++)
        {
            A[i].ChangeStatus(B);
        }
    }

    /// <summary>
    /// Expands or collapses a pack by activating its sub-rows and never touches the header in slot
    /// 0. The slot 0 check also catches a header destroyed by a rebuild, since destroyed Unity
    /// objects compare equal to null.
    /// </summary>
    public void ShowTuningList(TuningListItem[] A, bool B)
    {
        if (A == null)
        {
            Debug.LogWarning("ShowTuningList : items == null");
            return;
        }
        if (A[0] == null)
        {
            Debug.LogWarning("ShowTuningList : items[0] == null");
            return;
        }
        for (int i = 1; i < A.GetLength(0); i++)
        {
            // Rows with "empty" in their name are left as they are in both directions, so unsaved
            // custom slots never appear when a pack expands.
            if(!A[i].transform.name.Contains("empty"))
                A[i].gameObject.SetActive(B);
        }
    }

    /// <summary>
    /// Picking the tuning that is already active does nothing; otherwise the name becomes the
    /// pending pick and is applied through ChooseItem.
    /// </summary>
    private void ChooseOtherTuning(string A) { if (A == GuitarTunaSettings.GetInstance().tuningName) return; choosedTuningTemp = A; ChooseItem(choosedTuningTemp); }

    /// <summary>
    /// Reverts a pending pick by clearing its mark and selecting the stored tuning again; when the
    /// two names already match, nothing happens.
    /// </summary>
    private void CancelTuning()
    {
        if (choosedTuningTemp != TuningsAndInstruments.Instance.choosedTuning)
        {
            DisableItem(choosedTuningTemp);
            ChooseItem(TuningsAndInstruments.Instance.choosedTuning);
        }
    }

    /// <summary>
    /// Handler for TuningListItem.OnShowItems; HideItems below serves OnHideItems and the collapse
    /// done after each pack is built.
    /// </summary>
    private void ShowItems(string A)
    {
        ShowTuningSubLevel(A, true);
    }

    private void HideItems(string A)
    {
        ShowTuningSubLevel(A, false);
    }
    
    /// <summary>
    /// Maps a header name to its item array. Names without a case, such as the standard rows, do
    /// nothing.
    /// </summary>
    private void ShowTuningSubLevel(string A, bool B)
    {
        switch (A)
        {
            case GUITAR_SUBSET_1:
                ShowTuningList(bundle1TuningItems, B);
                break;
            case GUITAR_SUBSET_2:
                ShowTuningList(bundle2TuningItems, B);
                break;
            case GUITAR_SUBSET_BONUS:
                ShowTuningList(guitarBonusTuningItems, B);
                break;
            case GUITAR_CUSTOM:
                ShowTuningList(customTuningItems, B);
                break;
            case UKULELE_SUBSET_1:
                ShowTuningList(ukulele1TuningItems, B);
                break;
            case CAVAQUINHO_SUBSET_1:
                ShowTuningList(cavaquinho1TuningItems, B);
                break;
            case BASS4_SUBSET_1:
                ShowTuningList(bass41TuningItems, B);
                break;
            case BASS5_SUBSET_1:
                ShowTuningList(bass51TuningItems, B);
                break;
            case VIOLIN_SUBSET_1:
                ShowTuningList(violin1TuningsItems, B);
                break;
            case BANJO4_SUBSET_1:
                ShowTuningList(banjo41TuningItems, B);
                break;
            case BANJO5_SUBSET_1:
                ShowTuningList(banjo51TuningItems, B);
                break;
            case GUITAR7_SUBSET_1:
                ShowTuningList(guitar71TuningItems, B);
                break;
            case GUITAR12_SUBSET_1:
                ShowTuningList(guitar121TuningItems, B);
                break;
            case MANDOLIN_SUBSET_1:
                ShowTuningList(mandolin1TuningItems, B);
                break;
            case BALALAIKA_SUBSET_1:
                ShowTuningList(balalaika1TuningItems, B);
                break;
        }
    }
}
