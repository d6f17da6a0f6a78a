/*
 * Builds and owns a level's view: its palette, grid view, HUD and transition manager. Init sets
 * the model and rebuilds the palette. It then creates and initializes the grid and starts a
 * coroutine. That coroutine waits for CreateHUD to instantiate the HUD, then wires the HUD to the
 * grid and to the transition manager's events. Restart and DestroyHUD remove that event handler
 * before wiring again or destroying the HUD. RecreatePalette picks level colors in a fixed order:
 * given colors, a constant palette, then random colors with extra slots chosen to differ most from
 * those already placed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;

public class LevelView : BaseView<LevelModel>
{
	[SerializeField] RectTransform m_hudRootTransform;

	/// <summary>
	/// Set by InstantiateHUD and cleared by DestroyHUD; stays null for game modes CreateHUD does
	/// not handle.
	/// </summary>
	[HideInInspector] HUD m_hud;

	Canvas m_canvas;
	
	GridView m_gridView;
	
	LevelTransitionManager m_transitionManager;

	Palette m_palette;

	Animator m_animBkg;

	public GridView gridView { get { return m_gridView; } }
	public Palette currentPaletteModel { get { return m_palette; } }
	public LevelTransitionManager transitionManager { get { return m_transitionManager; } }

	public bool bIsHudReady { get { return m_hud != null && m_hud.isHudReady; } }

	public HUD hud { get { return m_hud; } }
	public t_Hud GetHud<t_Hud>() where t_Hud : HUD { return m_hud as t_Hud; }

	public void Init(LevelModel model, ConstantColorPalette constantColors, Color[] colorArray = null)
	{
		// Order matters here: the model and palette must exist before the grid view is built and
		// initialized, and the HUD wiring is deferred to InitHudRoutine.
		SetModel(model);

		GridModel gridModel = model.gridModel;

		m_palette = new Palette(RecreatePalette(constantColors, colorArray, gridModel.nColorCount));

		CreateGridView();
		m_gridView.Init(gridModel, m_palette, constantColors, model.HasOptionsDefined(Level.Options.Turning));

		StartCoroutine(InitHudRoutine(gridModel, constantColors));
	}

	/// <summary>
	/// Waits one frame at a time until m_hud is set; if it already is, the wiring runs inside Init
	/// before Init returns.
	/// </summary>
	IEnumerator InitHudRoutine(GridModel gridModel, ConstantColorPalette constantColors)
	{
		while(m_hud == null) yield return null;
		m_hud.SetGridInfo(gridModel, m_palette, constantColors, m_gridView);
		m_transitionManager.Init(m_hud);
		m_transitionManager.m_onEventDlg += m_hud.OnTransitionEvent;
	}

	public void Restart(LevelModel lvlModel, ConstantColorPalette constantColors)
	{
		DestroyFrameView();

		// Remove old HUD callback
		m_transitionManager.m_onEventDlg -= m_hud.OnTransitionEvent;

		Init(lvlModel, constantColors);

		if(m_canvas != null)
		{
			SelreniaTools.AdjustCanvasCameraFromScreenRatio(GetComponent<CanvasScaler>(),
					 lwSingletonMonoBehaviour<GameSingleton>.instance.mainCamera);
		}
	}

	public void DestroyFrameView()
	{
		// Clean previous FrameView
		if(m_gridView != null)
		{
			Destroy(m_gridView.gameObject);
			m_gridView = null;
		}
	}

	public void SetBkgAnimIngame(bool bIngame)
	{
		if(m_animBkg != null)
		{
			m_animBkg.SetBool("Ingame", bIngame);
		}
	}

	public Vector2 ViewportToCanvasPosition(Vector2 vPos)
	{
		// Uses the canvas size with a centered pivot of (0.5, 0.5); m_canvas is only set in Awake
		// when this object has a Canvas.
		return SelreniaTools.ViewportToCanvasPosition(vPos,  m_canvas.GetComponent<RectTransform>().sizeDelta, new Vector2(0.5f,0.5f));
	}

	/// <summary>
	/// sVisibleClues is a comma list of kind:index pairs, where ROW in any case means a row and
	/// anything else a column. Example: "row:1,,col:4" gives row 1 and column 4, and the empty
	/// entry is skipped.
	/// </summary>
	public void SetCluesVisibles(bool bEnable, byte nColor, string sVisibleClues)
	{
		if(sVisibleClues == null) { return; }

		ClueColorView pClueColorView = m_gridView.GetClueColorView(nColor);

		if(bEnable)
		{
			string[] arrVisibleCluesSplitted = sVisibleClues.Split(',');
			List<ClueColorModel.ClueSequenceData> lstClueSequences = new List<ClueColorModel.ClueSequenceData>();
			for(int i=0; i<arrVisibleCluesSplitted.Length; i++)
			{
				if(arrVisibleCluesSplitted[i] != string.Empty)
				{
					string[] clueClueSplitted = arrVisibleCluesSplitted[i].Split(':');
					lstClueSequences.Add(new ClueColorModel.ClueSequenceData(clueClueSplitted[0].ToUpper() == "ROW", lwParseTools.ParseIntSafe(clueClueSplitted[1])));
				}
			}
			pClueColorView.SetCluesVisible(false, lstClueSequences);
		}
		else
		{
			pClueColorView.SetCluesVisible(true, null);
		}
	}

	// Create the HUD corresponding to the selected game mode
	public void CreateHUD()
	{
		// Classic uses HUD prefab index 0 and Blitz index 1; other modes create nothing, so
		// InitHudRoutine keeps waiting.
		switch(lwSingletonMonoBehaviour<GameSingleton>.instance.context.gameMode)
		{
			case GameContext.GameMode.Classic: InstantiateHUD(0); break;
			case GameContext.GameMode.Blitz: InstantiateHUD(1); break;
		}
	}

	public void DestroyHUD()
	{
		if(m_hud != null)
		{
			// Unsubscribing first leaves the transition manager with no handler on a destroyed
			// HUD.
			m_transitionManager.m_onEventDlg -= m_hud.OnTransitionEvent;
			m_hud.DestroyHudParts();
			Destroy(m_hud.gameObject);
			m_hud = null;
		}
	}

	void Awake()
	{
		// Canvas
		m_canvas = GetComponent<Canvas>();
		if(m_canvas != null)
		{
			m_canvas.worldCamera = Camera.main;
			SelreniaTools.AdjustCanvasCameraFromScreenRatio(GetComponent<CanvasScaler>(), lwSingletonMonoBehaviour<GameSingleton>.instance.mainCamera);
		}

		// The transition manager is added to this GameObject, so its coroutines run on this view
		// and stop with it.
		m_transitionManager = gameObject.AddComponent<LevelTransitionManager>();

		m_animBkg = gameObject.GetComponentInChildren<Animator>();
	}

	protected override void OnDestroy()
	{
		// Releases the palette and then the HUD after base cleanup; DestroyHUD also removes the
		// transition handler.
		base.OnDestroy();

		if(m_palette != null)
		{
			m_palette.Destroy();
			m_palette = null;
		}

		m_animBkg = null;

		DestroyHUD();
	}

	void InstantiateHUD(int hudIndex)
	{
		HUD hudPrefab = lwAssetHolder.GetArrayAssetElement<HUD>("HUD", hudIndex);
		// m_hud is set before Initialize runs, so a waiting InitHudRoutine continues on its next
		// frame.
		m_hud = GameObject.Instantiate(hudPrefab);

		lwTools.ReplaceGameObject(m_hud.gameObject, m_hudRootTransform);
		
		m_hud.Initialize();
	}

	void CreateGridView()
	{
		DestroyFrameView();

		GameObject instance = new GameObject("Grid");
		// Needs a child named Root; the new grid takes this view's size.
		lwTools.SetParent(instance.transform, transform.Find("Root"), Vector3.zero, Vector3.one);

		RectTransform instanceRectTransform = instance.AddComponent<RectTransform>();
		instanceRectTransform.sizeDelta = GetComponent<RectTransform>().sizeDelta;

		// Set the Grid to be under the HUD
		instance.transform.SetSiblingIndex(1);

		m_gridView = instance.AddComponent<GridView>();
	}

	public void RegeneratePalette(ConstantColorPalette constantPalette, Color[] colorArray = null)
	{
		// Keeps the current palette's color count.
		m_palette = new Palette(RecreatePalette(constantPalette, colorArray, m_palette.GetColorCount()));
	}

	public Color[] RecreatePalette(ConstantColorPalette constantPalette, Color[] colors = null, int nColorCount = -1)
	{
		ColorPaletteGenerator generator = null;

		// With -1 the count is 3, or the length of colors; otherwise the given count is
		// kept. Example: count 5 with 4 colors gives 5.
		nColorCount = nColorCount == -1 ? (colors == null ? 3 : colors.Length) : nColorCount;
		
		// Ok already elements
		if(colors != null && colors.Length == nColorCount)
		{
			// The caller's own array is returned, not a copy.
			return colors;
		}

		if(constantPalette != null) // If constant palette defined => return it
		{
			// Takes the first nColorCount tiles, forces them opaque and shuffles them, so the
			// palette needs at least that many tiles.
			Color[] constantColors = new Color[nColorCount];
			ConstantColorPalette.ColorTile[] colorTileArray = constantPalette.colorTileArray;
			for(int i=0; i<constantColors.Length; i++)
			{
				constantColors[i] = colorTileArray[i].cBase;
				constantColors[i].a = 1f;
			}
			constantColors.Shuffle();
			return constantColors;
		}
		else if(generator == null) // If no specific generator, do construct it
		{
			Color[] pal = new Color[nColorCount];

			int startIdx = 0;

			// If colors has given, fill the first elements
			if(colors != null)
			{
				int count = colors.Length;
				if(count > 0)
				{
					for(int i=0; i<count; i++)
					{
						Color32 color = colors[i];
						SelreniaTools.AddColor(pal, i, color.r, color.g, color.b);
					}
				}
				// Example: with 5 colors wanted and 3 given, slots 3 and 4 are chosen below.
				startIdx = count;
			}
			// else, fill the common color indexes
			else
			{
				SelreniaTools.FillRandomPalette(pal);
				// After a random fill, only counts above 8 get extra colors below.
				startIdx = 8;
			}

			// Extra colors are chosen only in play mode; outside it the remaining slots keep their
			// default value.
			if(startIdx < nColorCount && Application.isPlaying)
			{
				// Fill buffer
				Color[] colorBuffer = new Color[8];
				int i = 0;
				if(i < 8)
				{
					// Fill the rest of the buffer with common random colors
					Color[] buffer = new Color[8];
					SelreniaTools.FillRandomPalette(buffer);
					for(int j=i; j<8;j++)
					{
						colorBuffer[j] = buffer[j];
					}
				}
				bool bUseOnlyCommonColors = true;

				// Construct rest of the current random palette with the exclusion buffer
				for(int i2=startIdx; i2<nColorCount; i2++)
				{
					// Each slot takes the buffer color farthest from all colors placed so far, so
					// later picks account for earlier ones.
					Color32 color = GetMostDifferentColor(pal, i2, colorBuffer, bUseOnlyCommonColors ? 8 : i);
					SelreniaTools.AddColor(pal, i2, color.r, color.g, color.b);
				}
			}

			return pal;
		}
		else // else (if generator), use it...
		{
			Color[] arrLevelBaseColors = null;

			if(arrLevelBaseColors == null || arrLevelBaseColors.Length == 0)
			{
				arrLevelBaseColors = colors;
			}

			Color baseColor = arrLevelBaseColors == null || arrLevelBaseColors.Length == 0 ?
				UnityEngine.Random.ColorHSV() : arrLevelBaseColors[UnityEngine.Random.Range(0, arrLevelBaseColors.Length)];

			return generator.Generate(nColorCount, baseColor);
		}
	}

	/// <summary>
	/// For each candidate, takes its smallest distance to the first nFinalColorCount final colors;
	/// the largest such distance wins and ties keep the earliest. Returns Color.clear when there
	/// are no candidates.
	/// </summary>
	Color GetMostDifferentColor(Color[] finalColors, int nFinalColorCount, Color[] otherColors, int nOtherColorCount)
	{
		nOtherColorCount = Mathf.Min(nOtherColorCount, otherColors.Length);

		float maxDistance = float.MinValue;
		int idx;
		int iWinIdx = -1;

		Color[] tabFinalColors = new Color[nFinalColorCount];
		for(int i=0; i<nFinalColorCount; i++)
		{
			tabFinalColors[i] = finalColors[i];
		}

		for(int i=0; i<nOtherColorCount; i++)
		{
			float dist = SelreniaTools.GetColorMinDistance(otherColors[i], tabFinalColors, out idx);
			if(dist > maxDistance)
			{
				maxDistance = dist;
				iWinIdx = i;
			}
		}

		if(iWinIdx != -1) return otherColors[iWinIdx];
		return Color.clear;
	}
}
