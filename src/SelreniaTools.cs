/*
 * Static helpers for a Unity game's UI and visuals, grouped by task. They cover colour packing,
 * palette building and colour distances; mapping screen and canvas coordinates; texture effects
 * such as upscaling, striped degrading and box blur; and many time-driven coroutines that tween
 * alpha, scale, position, rotation, UV rects, fill and camera size. Apart from FadeIn, FadeOut,
 * LoadText and LoadBinaryGridsFromAssetHolder, which start themselves on GameSingleton.instance or
 * lwAssetHolder.instance, the IEnumerator methods must be passed to StartCoroutine by the caller.
 * Most tweens measure progress with Time.time and set their exact end value once the loop exits.
 * The only static state is the four-corner buffer that GetWorldRect reuses.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Text;
using System.Globalization;
using System.Collections.Generic;
using System.IO;
using UnityEngine.UI;
using ParticlePlayground;
using TMPro;

/// <summary>
/// Selrenia tools.
/// </summary>
public static class SelreniaTools
{
	///////// PRIVATE ////////
	private static readonly Vector3[] vCorners = new Vector3[4];

	///////////////////////////////////
	//		COLOR FUNCTIONS		//
	//////////////////////////////////
	#region color_functions
	/// <summary>
	/// Converts color to RGB888.
	/// </summary>
	/// <returns>The RGB888 value.</returns>
	/// <param name="c">color.</param>
	public static uint ToRGB888(Color c)
	{
		// Each channel in 0..1 is scaled to 0..255 and truncated, not rounded, and alpha is
		// ignored. For example Color(1, 0.5, 0) gives r=255, g=127 (127.5 truncated) and b=0.
		int r = (int)(c.r * 255.0f);
		int g = (int)(c.g * 255.0f);
		int b = (int)(c.b * 255.0f);
		
		// Packs the channels as 0xRRGGBB with blue in the low byte, so the example above becomes
		// 0xFF7F00 (16744192). Channels outside 0..1 are not clamped first, so they can spill into
		// the neighbouring byte.
		return (uint)(b + (g << 8) + (r << 16));
	}
	
	/// <summary>
	/// Converts RGB888 to color.
	/// </summary>
	/// <returns>The RGB888 color.</returns>
	/// <param name="nVal">RGB888 value.</param>
	public static Color InRGB888(uint nVal)
	{
		// Reverses ToRGB888 by peeling off the low byte as blue, then green, then red. Bits above
		// the 24th are discarded.
		byte b = (byte)(nVal & 0xff);
		nVal >>= 8;
		byte g = (byte)(nVal & 0xff);
		nVal >>= 8;
		byte r = (byte)(nVal & 0xff);
		
		// Alpha is always 1 because RGB888 carries no alpha. A round trip therefore loses alpha
		// and the fraction lost when the channels were truncated.
		return new Color((float)r / 255f, (float)g / 255f, (float)b / 255f, 1);
	}

	/// <summary>
	/// Colors to string
	/// </summary>
	/// <param name="cValue">color value</param>
	/// <returns>The string value</returns>
	public static string ColorToString(Color cValue)
	{
		// X6 writes six upper-case hex digits, zero-padded. Color(1, 0.5, 0) becomes "FF7F00",
		// which StringToColor reads back.
		string sValue = string.Format("{0:X6}", ToRGB888(cValue));
		return sValue;
	}

	public static string[] ColorsToStrings(Color[] cColors)
	{
		// A null array yields null rather than an empty array. Otherwise each element is converted
		// in order, so index i of the result matches index i of the input.
		if (cColors == null)
		{
			return null;
		}

		string[] sColors = new string[cColors.Length];
		for (int i = 0; i < cColors.Length; i++)
		{
			sColors[i] = ColorToString(cColors[i]);
		}
		return sColors;
	}

	public static Color StringToColor(string sValue)
	{
		// Parses the text as base-16. Any character that is not a hex digit makes Convert throw a
		// FormatException, and the value is then unpacked by InRGB888 with alpha 1.
		int c = Convert.ToInt32(sValue, 16);
		Color col = InRGB888((uint)c);

		return col;
	}
	
	public static Color[] StringsToColors(string[] sColors)
	{
		// Null in gives null out. One malformed entry makes StringToColor throw, so no partial
		// array is returned.
		if (sColors == null)
		{
			return null;
		}
		
		Color[] colors = new Color[sColors.Length];
		for (int i = 0; i < sColors.Length; i++)
		{
			colors[i] = StringToColor(sColors[i]);
		}
		return colors;
	}
	
	public static float GetLuminance(Color c)
	{
		// Weighted sum with the Rec. 601 luma weights, which add up to 1. White gives 1, black
		// gives 0 and pure green gives 0.587. Alpha plays no part.
		float fLum = c.r * 0.299f + c.g * 0.587f + c.b * 0.114f;
		return fLum;
	}

	/// <summary>
	/// Return text color from background color
	/// </summary>
	/// <param name="c">Background color</param>
	/// <returns>Text color</returns>
	public static Color GetTextColorFromBkgColor(Color c)
	{
		Color textColor = Color.black;

		// The black assigned just above is replaced at once, so the dark option is always
		// GameConstants.COLOR_CLUE_MAGNETS.
		textColor = GameConstants.COLOR_CLUE_MAGNETS;

		float fLuminance = GetLuminance(c);
		// Backgrounds brighter than GameParams.COLOR_THRESHOLD_LUMINANCE get the dark clue colour
		// and all others get white. A luminance exactly equal to the threshold counts as dark and
		// gets white.
		return (fLuminance > GameParams.COLOR_THRESHOLD_LUMINANCE ? textColor : Color.white);
	}

	public static Color GetTextColorFromBkgColor(Color c, float threshold)
	{
		Color textColor = Color.black;
		// Same choice as the overload above, but the caller supplies the luminance threshold
		// instead of the GameParams value.
		textColor = GameConstants.COLOR_CLUE_MAGNETS;
		
		float fLuminance = GetLuminance(c);
		return (fLuminance > threshold ? textColor : Color.white);
	}

	/// <summary>
	/// Gets the color of the pending card.
	/// </summary>
	/// <returns>The pending color.</returns>
	/// <param name="color">Color.</param>
	public static Color GetPendingColor(Color color)
	{
		// Returns white whatever colour is passed in.
		return Color.white;
	}

	/// <summary>
	/// Gets the color of the other color filter.
	/// </summary>
	/// <returns>The other color filter.</returns>
	/// <param name="color">Color.</param>
	public static Color GetOtherColorFilter(Color color)
	{
		// Light colours, whose luminance is above the shared threshold, are shifted darker by
		// STRIPED_COLORS_MORE_DARKER. Dark colours are shifted lighter by
		// STRIPED_COLORS_MORE_LIGHTER, so the stripe colour always contrasts with its base.
		bool bIsColorLight = GetLuminance(color) > GameParams.COLOR_THRESHOLD_LUMINANCE;
		float fCoeffLum = bIsColorLight ? - GameParams.STRIPED_COLORS_MORE_DARKER : GameParams.STRIPED_COLORS_MORE_LIGHTER;
		return ChangeColorLuminance(color, fCoeffLum);
	}
	
	/// <summary>
	/// Gets the color of the grid mesh.
	/// </summary>
	/// <returns>The grid mesh color.</returns>
	/// <param name="color">Cell color</param>
	public static Color GetGridMeshColor(Color color)
	{
		// The cell colour is ignored, so every cell gets the same grid colour.
		return GameConstants.COLOR_GRID_MAGNETS;
	}
	
	public static Color ChangeColorLuminance(Color c, float fLumAdd)
	{
		// Adds the same offset to each of r, g and b and clamps each one to 0..1; alpha is
		// untouched. For example (0.9, 0.5, 0.1) with +0.2 becomes (1, 0.7, 0.3).
		c.r = Mathf.Clamp01(c.r + fLumAdd);
		c.g = Mathf.Clamp01(c.g + fLumAdd);
		c.b = Mathf.Clamp01(c.b + fLumAdd);
		return c;
	}
	
	public static float SquareDistanceColors(Color c1, Color c2)
	{
		// Squared Euclidean distance in RGB, ignoring alpha, and the same formula as
		// GetColorDistance. The range is 0 to 3, so thresholds must be squared values.
		float fDeltaR = c1.r - c2.r;
		float fDeltaG = c1.g - c2.g;
		float fDeltaB = c1.b - c2.b;
		return fDeltaR * fDeltaR + fDeltaG * fDeltaG + fDeltaB * fDeltaB;
	}
	#endregion color_functions

	/////////////////////////////////////
	//		CANVAS FUNCTIONS		//	
	////////////////////////////////////
	#region canvas_functions
	public static Vector2 MouseToCanvasPosition(Vector2 vMouse, Vector2 vCanvasSize, Vector2 vAnchor)
	{
		// Screen pixels go to viewport 0..1 and then to canvas units relative to the anchor. With
		// a 1080x1920 screen and canvas, anchor (0.5, 0.5) and the mouse at (540, 480), the
		// viewport point is (0.5, 0.25) and the canvas point is (0, -480).
		Vector2 vEvtPos = MouseToViewPortPosition(vMouse);
		vEvtPos = ViewportToCanvasPosition(vEvtPos, vCanvasSize, vAnchor);
		return vEvtPos;
	}

	public static Vector2 MouseToViewPortPosition(Vector2 vMouse)
	{
		Vector2 vEvtPos = vMouse;
		// Divides by the current Screen size, so the result is only in 0..1 for positions that lie
		// on the screen.
		vEvtPos.x /= Screen.width;
		vEvtPos.y /= Screen.height;
		return vEvtPos;
	}

	public static Vector2 ViewportToCanvasPosition(Vector2 vPos, Vector2 vCanvasSize, Vector2 vAnchor)
	{
		// Scales to canvas size and subtracts the anchor's share of it. With anchor (0, 0) the
		// origin is the bottom-left corner; with (0.5, 0.5) it is the centre.
		vPos.x = vPos.x * vCanvasSize.x - (vCanvasSize.x * vAnchor.x);
		vPos.y = vPos.y * vCanvasSize.y - (vCanvasSize.y * vAnchor.y);
		return vPos;
	}
	
	public static Canvas GetMainCanvas(Transform tr)
	{
		// Checks tr itself first, then each parent in turn. It returns the nearest Canvas, which
		// may be a nested one rather than the root, and null when the chain has none.
		while (tr != null)
		{
			Canvas cv = tr.GetComponent<Canvas>();
			if (cv != null)
			{
				return cv;
			}
			
			tr = tr.parent;
		}
		
		return null;
	}
	#endregion canvas_functions

	////////////////////////////////////
	//		TXT FUNCTIONS		//
	///////////////////////////////////
	#region text_functions
	public static IEnumerator LoadText(string sArrayName, int nIndex, Action<string> action, bool bJustCache = false)
	{
		// Waits on lwAssetHolder's element loader, run on lwAssetHolder.instance. The loaded
		// TextAsset is turned into a string before reaching action, so action gets an empty
		// string, never null, when the asset or its text is missing.
		yield return lwAssetHolder.instance.StartCoroutine(lwAssetHolder.GetArrayAssetElement<TextAsset>(sArrayName, nIndex, 
			(TextAsset value) => 
			{
				string sText = GetTextFromTextAsset(value);
				
				if (action != null)
				{
					action(sText);
				}
			}, bJustCache));
	}

	public static string GetTextFromTextAsset(TextAsset ta)
	{
		if (ta != null)
		{
			// Null assets and null or empty text both become string.Empty, so callers only ever
			// need to check for an empty string.
			string sBytes = ta.text;
			if(!string.IsNullOrEmpty(sBytes))
			{
				return sBytes;
			}
		}
		
		return string.Empty;
	}
	#endregion text_functions

	///////////////////////////////////
	//		FADE FUNCTIONS		//
	//////////////////////////////////
	#region fade_functions
	public static void FadeIn(CanvasGroup canvasGroup, float fDuration, Action cbk = null, float fDelayAfterFade = 0)
	{
		LogFade("FadeIn " + canvasGroup);
		// The routine runs on GameSingleton.instance, so it stops if that object is disabled or
		// destroyed, not when the caller is.
		GameSingleton.instance.StartCoroutine(FadeInRoutine(canvasGroup, fDuration, cbk, fDelayAfterFade));
	}
	
	public static IEnumerator FadeInRoutine(CanvasGroup canvasGroup, float fDuration, Action cbk = null, float fDelayAfterFade = 0)
	{
		if (canvasGroup != null)
		{
			float fTime = 0;
			// Alpha rises linearly from 0 by the scaled Time.deltaTime of each frame. When
			// fDuration is 0 or less the loop is skipped and alpha jumps straight to 1.
			while (fTime < fDuration)
			{
				float fAlpha = fTime / fDuration;
				// The group is checked every frame through Unity's overloaded null test. If the
				// object is destroyed mid-fade, the routine stops without running cbk.
				if (canvasGroup == null)
				{
					yield break;
				}
				
				canvasGroup.alpha = fAlpha;
				fTime += Time.deltaTime;
				yield return null;
			}
			
			if (canvasGroup == null)
			{
				yield break;
			}
			
			// The last frame's alpha is below 1 because of the strict comparison, so the exact
			// final value is set here.
			canvasGroup.alpha = 1;
		}

		// If canvasGroup was null from the start, the fade is skipped but the optional delay and
		// cbk still run.
		if (fDelayAfterFade > 0)
		{
			yield return new WaitForSeconds(fDelayAfterFade);
		}

		if (cbk != null)
		{
			cbk();
		}
	}

	public static void FadeOut(CanvasGroup canvasGroup, float fDuration, Action cbk = null, float fDelayAfterFade = 0)
	{
		LogFade("FadeOut " + canvasGroup);
		GameSingleton.instance.StartCoroutine(FadeOutRoutine(canvasGroup, fDuration, cbk, fDelayAfterFade));
	}

	public static IEnumerator FadeOutRoutine(CanvasGroup canvasGroup, float fDuration, Action cbk = null, float fDelayAfterFade = 0)
	{
		if (canvasGroup != null)
		{
			// Disable all interactions while fading out 
			canvasGroup.interactable = false;

			// interactable is not set back to true at the end, so whoever shows the group again
			// must restore it.
			float fTime = 0;
			while (fTime < fDuration)
			{
				// Mirror of FadeInRoutine: alpha falls linearly from 1 using scaled deltaTime, and
				// a duration of 0 or less jumps straight to 0.
				float fAlpha = 1 - (fTime / fDuration);
				if (canvasGroup == null)
				{
					yield break;
				}
				
				canvasGroup.alpha = fAlpha;
				fTime += Time.deltaTime;
				yield return null;
			}
			
			if (canvasGroup == null)
			{
				yield break;
			}
			
			canvasGroup.alpha = 0;
		}
		
		if (fDelayAfterFade > 0)
		{
			yield return new WaitForSeconds(fDelayAfterFade);
		}
		
		if (cbk != null)
		{
			cbk();
		}
	}
	#endregion fade_functions

	////////////////////////////////////
	//		UV FUNCTIONS		//
	///////////////////////////////////
	#region uv_functions
	public static IEnumerator ChangeUVRoutine(RawImage img, Rect startR, Rect endR, float fDuration)
	{
		if (img != null)
		{
			// The start rect is applied before the first yield, so the image never shows its
			// previous UV for a frame.
			img.uvRect = startR;
			
			float fTime = Time.time;
			while (Time.time - fTime < fDuration)
			{
				// Progress is measured against Time.time, so it follows timeScale. Position and
				// size of the UV rect are interpolated separately.
				float fRatio = (Time.time - fTime) / fDuration;
				Vector2 v2Pos = Vector2.Lerp(startR.position, endR.position, fRatio);
				Vector2 v2Size = Vector2.Lerp(startR.size, endR.size, fRatio);
				img.uvRect = new Rect(v2Pos, v2Size);

				// Hack for image refreshment
				img.enabled = true;
				img.SetAllDirty();
				img.SetLayoutDirty();
				img.gameObject.SetActive(false);
				img.gameObject.SetActive(true);

				yield return null;
			}
			
			// Applies the exact end rect once the elapsed time passes fDuration. A null image
			// makes the routine end at once.
			img.uvRect = endR;
		}
	}
	#endregion uv_functions

	////////////////////////////////////
	//		CAM FUNCTIONS		//
	///////////////////////////////////
	#region cam_functions
	public static void AdjustCanvasCameraFromScreenRatio(CanvasScaler canvasScaler, Camera camera)
	{
		// Orthographic size depends on the screen ratio, which is limited to a given value
		float fScreenRatio = Mathf.Min(GameSingleton.instance.fScreenRatio, GameConstants.CANVAS_RATIO_MIN);
		float fMatchWidth = GameConstants.SCREEN_DEFAULT_WIDTH;
		// The reference height is derived from the fixed design width and the capped ratio (width
		// over height). With a width of 1080 and a capped ratio of 0.5 the height is 2160, and the
		// camera's orthographic size becomes 1080.
		float fMatchHeight = fMatchWidth / fScreenRatio;
		
		if (canvasScaler != null)
		{
			canvasScaler.referenceResolution = new Vector2(fMatchWidth, fMatchHeight);
			// A value of 1 makes the CanvasScaler scale by height only, so the computed reference
			// height maps to the full screen height.
			canvasScaler.matchWidthOrHeight = 1;
			
			RectTransform rt = canvasScaler.GetComponent<RectTransform>();
			if (rt != null)
			{
				// The canvas width uses the real, uncapped screen ratio, so the canvas covers the
				// whole screen even when the reference height came from the capped ratio.
				rt.sizeDelta = new Vector2(fMatchHeight * GameSingleton.instance.fScreenRatio, fMatchHeight);
			}
		}
		
		if (camera != null)
		{
			// Orthographic size is half the visible height in world units, so one world unit
			// matches one canvas unit vertically.
			camera.orthographicSize = fMatchHeight * 0.5f;
		}
	}

	public static void AdjustCanvasCameraFromScreenHeight(CanvasScaler canvasScaler, Camera camera)
	{
		float fMatchWidth = GameConstants.SCREEN_DEFAULT_WIDTH;
		float fMatchHeight = GameConstants.SCREEN_DEFAULT_HEIGHT;
		
		if (canvasScaler != null)
		{
			canvasScaler.referenceResolution = new Vector2(fMatchWidth, fMatchHeight);
			canvasScaler.matchWidthOrHeight = 1;
			
			RectTransform rt = canvasScaler.GetComponent<RectTransform>();
			if (rt != null)
			{
				// Same set-up as AdjustCanvasCameraFromScreenRatio, but the height is the fixed
				// design height and only the width follows the actual screen ratio.
				rt.sizeDelta = new Vector2(fMatchHeight * GameSingleton.instance.fScreenRatio, fMatchHeight);
			}
		}
		
		if (camera != null)
		{
			camera.orthographicSize = fMatchHeight * 0.5f;
		}
	}

	#endregion cam_functions

	//////////////////////////////////
	//		LEVEL			//
	/////////////////////////////////
	#region level_functions
	public static string GetOldLevelName(string sStripNameId, int nLevelId, int nLevelCount)
	{
		// nLevelId is zero-based, so level 0 of 10 shows as "<localized strip name> 1/10".
		return GameSingleton.instance.langManager.GetString(sStripNameId) + " " + (nLevelId + 1) + "/" + nLevelCount;
	}

	public static void GetRandomLevel(GridCollectionManager.GridModelFoundCbk onGridModelFoundCbk)
	{
		int nFilterThemeId = -1;
		int nMaxDifficulty = 0;
		
		// Runs a search with fixed criteria and delivers the result only through
		// onGridModelFoundCbk. Nothing is returned here.
		GameSingleton.instance.gridCollectionManager.SearchWithCriteria(nFilterThemeId, nMaxDifficulty, -1, -1, 0, int.MaxValue, 0, 250, onGridModelFoundCbk);
	}
	#endregion level_functions

	//////////////////////////////////
	//		TEXTURE			//
	//////////////////////////////////
	#region texture_functions
	/// <summary>
	/// Makes the texture crisp.
	/// </summary>
	/// <returns>Crisp texture</returns>
	/// <param name="src">Src source Texture</param>
	private static Texture2D MakePixelArtTexture(Texture2D src)
	{
		// Copies all pixels into a new RGB24 texture, which drops alpha. Point filtering and
		// clamping keep pixel edges hard. The source must be readable for GetPixels to work.
		Texture2D tex = new Texture2D (src.width, src.height, TextureFormat.RGB24, false);
		tex.SetPixels (src.GetPixels ());
		tex.filterMode = FilterMode.Point;
		tex.wrapMode = TextureWrapMode.Clamp;
		tex.Apply ();
		
		return tex;
	}
	#endregion texture_functions

	////////////////////////////////
	//		SPRITES		//
	///////////////////////////////
	#region sprite_functions	
	private static string CheckUrlPath(string sPath)
	{
		return sPath;
	}
	
	public static void OnPngLoaded(Image image, Texture2D texture, Action action = null )
	{
		// The sprite covers the whole texture with a centred pivot. action runs right after the
		// sprite is assigned.
		image.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
		if (action != null)
		{
			action();
		}
	}

	public static void LoadBinaryGridsFromAssetHolder(string sName, Action<MemoryStream> action)
	{
		// The lookup path is the grid name under "AssetBundles/Grids/" in the "GeneratedGrid"
		// array. The load runs on lwAssetHolder.instance, so this call returns before the data is
		// ready.
		string sAssetPath = "AssetBundles/Grids/" + sName;
		lwAssetHolder.instance.StartCoroutine(lwAssetHolder.GetArrayAssetElement<TextAsset>("GeneratedGrid", sAssetPath,
			(TextAsset textAsset) =>
			{
				OnBinaryGridsLoaded(textAsset, action);
			}, true, true));
	}

	private static void OnBinaryGridsLoaded(TextAsset textAsset, Action<MemoryStream> action = null)
	{
		if (textAsset != null)
		{
			// The stream wraps the asset's bytes and is handed to action, which then owns it. If
			// the asset failed to load, action is never called.
			MemoryStream memStr = new MemoryStream(textAsset.bytes);

			if (action != null)
			{
				action(memStr);
			}
		}
	}

	/// <summary>
	/// Gets the clip length of animator.
	/// </summary>
	/// <returns>The clip length of animator.</returns>
	/// <param name="anim">Animator</param>
	/// <param name="sState">State.</param>
	public static float GetClipLengthOfAnimator(Animator anim, string sState)
	{
		if (anim != null)
		{
			RuntimeAnimatorController rnac = anim.runtimeAnimatorController;
			if ((rnac != null) && (rnac.animationClips != null))
			{
				int nCount = rnac.animationClips.Length;
				if (nCount > 0)
				{
					for (int i = 0; i < nCount; i++)
					{
						AnimationClip clip = rnac.animationClips[i];
						// Compares clip names, not state names, with exact ordinal string
						// equality. The first clip with a matching name wins.
						if (clip.name == sState)
						{
							return clip.length;
						}
					}
				}
			}
		}
		// -1 means no animator, no controller, or no clip with that name. Callers must check for
		// it before using the value as a duration.
		return -1;
	}

	/// <summary>
	/// Sets the sprite rect.
	/// </summary>
	/// <param name="img">Image.</param>
	/// <param name="tex">Texture.</param>
	/// <param name="rect">Rect.</param>
	/// <param name="v2Pivot">V2 pivot.</param>
	public static void SetSpriteRect(Image img, Texture2D tex, Rect? rect = null, Vector2? v2Pivot = null)
	{
		if (rect == null)
		{
			// The default rect is the whole texture, and the default pivot set below is the centre
			// in normalized coordinates.
			rect = new Rect(0, 0, tex.width, tex.height);
		}
		
		if (v2Pivot == null)
		{
			v2Pivot = new Vector2(0.5f, 0.5f);
		}

		// A new Sprite object is created on every call.
		img.sprite = Sprite.Create(tex, (Rect)rect, (Vector2)v2Pivot);
	}

	/// <summary>
	/// Sets the sprite rect with a ratio between first and second rect
	/// </summary>
	/// <param name="img">Image.</param>
	/// <param name="tex">Texture.</param>
	/// <param name="rect1">Rect 1.</param>
	/// <param name="rect2">Rect 2.</param>
	/// <param name="fRatio">F ratio.</param>
	/// <param name="v2Pivot">V2 pivot.</param>
	public static void SetSpriteRectRatio(Image img, Texture2D tex, Rect rect1, Rect rect2, float fRatio, Vector2? v2Pivot = null)
	{
		Rect rect = new Rect();

		if (v2Pivot == null)
		{
			v2Pivot = new Vector2(0.5f, 0.5f);
		}

		// Vector2.Lerp clamps fRatio to 0..1. With rect1 (0,0,100,100), rect2 (50,50,200,200) and
		// ratio 0.5, the sprite rect is (25,25,150,150).
		rect.position = Vector2.Lerp(rect1.position, rect2.position, fRatio);
		rect.size = Vector2.Lerp(rect1.size, rect2.size, fRatio);

		SetSpriteRect(img, tex, rect, v2Pivot);
	}
	#endregion sprite_functions

	//////////////////////////////
	//		FX		//
	/////////////////////////////
	#region fx_functions
	public static Texture2D UpScaleTexture(Texture2D tex, int nMulX, int nMulY, int nSelreniaParam = 0, bool bDesaturate = false)
	{
		// The output is nMulX by nMulY times the source size. A 4x3 texture with multipliers of 2
		// becomes 8x6.
		int nNewWidth = nMulX*tex.width;
		int nNewHeight = nMulY*tex.height;
		
		// RGB24 drops alpha. Point filtering keeps the enlarged blocks sharp.
		Texture2D texNew = new Texture2D(nNewWidth, nNewHeight, TextureFormat.RGB24, false);
		texNew.wrapMode = TextureWrapMode.Clamp;
		texNew.filterMode = FilterMode.Point;
		for (int y = 0; y < nNewHeight; ++y)
		{
			for (int x = 0; x < nNewWidth; ++x)
			{
				// Nearest-neighbour mapping: every output pixel reads source pixel (x / nMulX, y /
				// nMulY), so with a multiplier of 2 the output x of 5 reads source column 2.
				int nDivX = x / nMulX;
				int nDivY = y / nMulY;
				// Integer Random.Range excludes its maximum, so the jitter is -p to p-1, and a
				// parameter of 0 adds nothing. Coordinates pushed off the edge are handled by
				// GetPixel according to the source's wrap mode.
				nDivX += UnityEngine.Random.Range(-nSelreniaParam, nSelreniaParam);
				nDivY += UnityEngine.Random.Range(-nSelreniaParam, nSelreniaParam);
				
				Color color = tex.GetPixel(nDivX, nDivY);
				if (bDesaturate)
				{
					// Optional desaturation halves the HSL saturation and keeps hue and lightness.
					HSLColor c = new HSLColor(color);
					c.s *= 0.5f;
					color = c.ToColor();
				}
				
				texNew.SetPixel(x, y, color);
			}
		}
		
		texNew.Apply();
		
		return texNew;
	}

	public static Texture2D DegradeTexture(Texture2D tex, int nMulX, int nMulY, TextureFormat texFormat = TextureFormat.RGB24, int nSelreniaParam = 0, bool bDesaturate = false)
	{
		int nNewWidth = nMulX*tex.width;
		int nNewHeight = nMulY*tex.height;
		
		Texture2D texNew = new Texture2D(nNewWidth, nNewHeight, texFormat, false);
		texNew.wrapMode = TextureWrapMode.Clamp;
		texNew.filterMode = FilterMode.Point;

		// Source rows are taken in groups of five. The last two rows of each group, where the row
		// number mod 5 is 3 or 4, are shifted sideways to form stripes.
		int nFreqChange = 5;
		
		for (int y = 0; y < nNewHeight; ++y)
		{
			for (int x = 0; x < nNewWidth; ++x)
			{
				int nDivX = x / nMulX;
				int nDivY = y / nMulY;

				float fSatCoeff = 0.6f;
				float fLumCoeff = 0.8f;

				// Source row 8 gives 8 % 5 = 3, so it is inside a stripe; row 7 gives 2, so it is
				// not.
				if ( (nDivY % nFreqChange >= nFreqChange - 2) && (nDivY % nFreqChange <= nFreqChange - 1) )
				{
					// Groups with an even index (row / 5) shift by +3 columns and odd ones by -3.
					// Row 8 is in group 1, so it reads three columns to the left; row 13 is in
					// group 2 and reads three to the right.
					nDivX = (nDivX + ( ((nDivY / nFreqChange) % 2 == 0) ? nFreqChange-2 : -(nFreqChange-2) ) ) % nNewWidth;
					fSatCoeff = UnityEngine.Random.Range(0.4f, 0.6f);
				}
				
				// Saturation and luminance scaling only apply when bDesaturate is set. Stripe rows
				// get a random saturation factor between 0.4 and 0.6 instead of the fixed 0.6.
				Color color = tex.GetPixel(nDivX, nDivY);
				if (bDesaturate)
				{
					HSLColor c = new HSLColor(color);
					c.s *= fSatCoeff;
					c.l *= fLumCoeff;
					color = c.ToColor();
				}
				
				texNew.SetPixel(x, y, color);
			}
		}
		
		texNew.Apply();
		
		return texNew;
	}


	#region box_blur_functions
	public static Texture2D FastBlur(Texture2D tex, int radius, int iterations, int nReduceFactor = 1)
	{
		// Works on a flat pixel array in row-major order, bottom row first, which is the layout
		// GetPixels returns. The source texture must be readable.
		Color[] colors = tex.GetPixels ();
		int nW = tex.width;
		int nH = tex.height;

		if (nReduceFactor > 1)
		{
			// Downsamples first, so the blur passes run on a smaller array.
			colors = ReduceColorArray(colors, nW, nH, nReduceFactor);
		}

		// Integer division matches the size that ReduceColorArray produced, because it drops the
		// same remainder.
		nW /= nReduceFactor;
		nH /= nReduceFactor;

		
		// Each iteration runs a horizontal pass and then a vertical pass of the same radius, so
		// repeated iterations soften the image further.
		for (int r = 0; r < iterations; ++r)
		{
			colors = BlurImage (colors, nW, nH, radius, true);
			colors = BlurImage (colors, nW, nH, radius, false);
		}

		if (nReduceFactor > 1)
		{
			// Only a reduced image gets a new Texture2D. With a factor of 1 the source texture
			// itself is overwritten and returned, so callers who need the original should pass a
			// copy.
			tex = new Texture2D(nW, nH, tex.format, false);
		}

		tex.SetPixels (colors);
		tex.Apply ();
		
		return tex;
	}
	
	private static Color[] ReduceColorArray(Color[] colors, int nW, int nH, int nFactor)
	{
		// The remainder columns and rows are skipped.
		int nReducedW = nW / nFactor;
		int nReducedH = nH / nFactor;
		// Each output pixel is the plain average of an nFactor x nFactor block, alpha included.
		Color[] reducedColors = new Color[nReducedW*nReducedH];
		Color cumul = Color.clear;
		int nNewIndex, ii, jj, nPixCumul;
		for (int j = 0; j < nReducedH; ++j)
		{
			for (int i = 0; i < nReducedW; ++i)
			{
				cumul = Color.clear;
				nNewIndex = i + j*nReducedW;
				for (ii = 0; ii < nFactor; ++ii)
				{
					for (jj = 0; jj < nFactor; ++jj)
					{
						// Source index of the block pixel: for i=1, j=2, factor 3 and offsets
						// (0,0) it is 3 + 6*nW.
						nPixCumul = i*nFactor + ii + (j*nFactor + jj)*nW;
						cumul += colors[nPixCumul];	
					}
				}
				
				cumul /= nFactor*nFactor;
				reducedColors[nNewIndex] = cumul;
			}
		}
		
		return reducedColors;
	}
	
	private static Color[] BlurImage(Color[] colors, int nW, int nH, int blurSize, bool bHorizontal)
	{
		Color cumul = Color.clear;
		int nIndex, i, j;
		int nCumulCount = 0;
		int nIndexPixel = 0;
		int nIndexWin = 0;
		// Writes into a separate array so that every window reads the pass's input, not pixels
		// already blurred in this pass.
		Color[] newColors = new Color[colors.Length];
		
		if (bHorizontal)
		{
			for (j = 0; j < nH; ++j)
			{
				for (i = 0; i < nW; ++i)
				{
					nIndexPixel = i + j*nW;
					ResetPixel(ref cumul, ref nCumulCount);
					AddPixel(colors[nIndexPixel], ref cumul, ref nCumulCount);
					
					// The window covers blurSize-1 neighbours on each side, 2*blurSize-1 pixels in
					// all, and is cut at the image edges. A blurSize of 3 averages 5 pixels in the
					// middle but only 3 at column 0. A blurSize of 0 or 1 copies the pixel.
					for (nIndex = i + 1; (nIndex < i + blurSize) && (nIndex < nW); ++nIndex)
	                {
						nIndexWin = nIndex + j*nW;
						AddPixel(colors[nIndexWin], ref cumul, ref nCumulCount);
	                }
					for (nIndex = i - 1; (nIndex > i - blurSize) && (nIndex >= 0); --nIndex)
					{
						nIndexWin = nIndex + j*nW;
						AddPixel(colors[nIndexWin], ref cumul, ref nCumulCount);
					}
					
					// Dividing by the number of pixels actually added means edge pixels are
					// averaged over fewer samples rather than padded.
					CalcPixel(ref cumul, ref nCumulCount);
					
					newColors[nIndexPixel] = cumul;
				}
			}
		}
		else
		{
			for (i = 0; i < nW; ++i)
			{
				for (j = 0; j < nH; ++j)
				{
					ResetPixel(ref cumul, ref nCumulCount);
					nIndexPixel = i + j*nW;
					AddPixel(colors[nIndexPixel], ref cumul, ref nCumulCount);
					
					// Same window as the horizontal pass, applied along a column; the stride
					// between rows is nW.
					for (nIndex = j + 1; (nIndex < j + blurSize) && (nIndex < nH); ++nIndex)
	                {
						nIndexWin = i + nIndex*nW;
						AddPixel(colors[nIndexWin], ref cumul, ref nCumulCount);
	                }
					for (nIndex = j - 1; (nIndex > j - blurSize) && (nIndex >= 0); --nIndex)
					{
						nIndexWin = i + nIndex*nW;
						AddPixel(colors[nIndexWin], ref cumul, ref nCumulCount);
					}
					
					CalcPixel(ref cumul, ref nCumulCount);
					
					newColors[nIndexPixel] = cumul;
				}
			}
		}
		
		return newColors;
	}
	
	private static void AddPixel(Color pixel, ref Color cumul, ref int nCount)
	{
		// Only r, g and b are summed. Alpha in the accumulator is never touched by AddPixel,
		// ResetPixel or CalcPixel.
		cumul.r += pixel.r;
		cumul.g += pixel.g;
		cumul.b += pixel.b;
		++nCount;
	}
	
	private static void ResetPixel(ref Color cCumul, ref int nCumulCount)
	{
		cCumul.r = 0;
		cCumul.g = 0;
		cCumul.b = 0;
		nCumulCount = 0;
	}
	
	private static void CalcPixel(ref Color cCumul, ref int nCumulCount)
	{
		// nCumulCount is at least 1 here because the centre pixel is always added first.
		cCumul.r /= nCumulCount;
		cCumul.g /= nCumulCount;
		cCumul.b /= nCumulCount;
	}
	#endregion box_blur_functions

	public static Texture2D CopyTexture(Texture2D tex)
	{
		// The copy is always ARGB32 regardless of the source format, and it keeps the source's
		// filter and wrap modes. The source must be readable.
		Texture2D newTex = new Texture2D(tex.width, tex.height, TextureFormat.ARGB32, false);
		newTex.filterMode = tex.filterMode;
		newTex.wrapMode = tex.wrapMode;
		newTex.SetPixels(tex.GetPixels());
		newTex.Apply();
		return newTex;
	}

	public static void MakeHoleInTexture(Texture2D tex, Rect holeRect, Color color)
	{
		int nWidth = tex.width;
		int nHeight = tex.height;
		// holeRect is given in normalized 0..1 texture coordinates and converted to pixels. On a
		// 100x100 texture, (0.1, 0.2, 0.3, 0.4) becomes x 10..40 and y 20..60.
		holeRect.x *= nWidth;
		holeRect.y *= nHeight;
		holeRect.width *= nWidth;
		holeRect.height *= nHeight;

		
		for (int j = 0; j < nHeight; ++j)
		{
			for (int i = 0; i < nWidth; ++i)
			{
				// Rect.Contains includes the minimum edge and excludes the maximum, so the example
				// fills columns 10..39 and rows 20..59. The texture is changed in place and
				// uploaded by Apply.
				if (holeRect.Contains(new Vector2(i, j)))
				{
					tex.SetPixel(i, j, color);
				}
			}
		}
		
		tex.Apply();
	}

	public static Color GetMainColorOfTexZone(Texture2D tex, Rect zone)
	{
		int nStartX = Mathf.Clamp((int)zone.x, 0, tex.width - 1);
		int nStartY = Mathf.Clamp((int)zone.y, 0, tex.height - 1);
		// zone is in pixels. Both corners are clamped inside the texture, and the end coordinates
		// are exclusive, so column width-1 and row height-1 are never sampled.
		int nEndX = Mathf.Clamp(nStartX + (int)zone.size.x, 0, tex.width - 1);
		int nEndY = Mathf.Clamp(nStartY + (int)zone.size.y, 0, tex.height - 1);

		Dictionary<Color, int> colorDatas = new Dictionary<Color, int>();

		for (int j = nStartY; j < nEndY; ++j)
		{
			for (int i = nStartX; i < nEndX; ++i)
			{
				Color c = tex.GetPixel(i, j);

				// A colour's count starts at 0 when it is first seen and rises by one for each
				// repeat. Only exact float equality merges colours.
				if (colorDatas.ContainsKey(c))
				{
					++colorDatas[c];
				}
				else
				{
					colorDatas.Add(c, 0);
				}
			}
		}

		// White is the fallback: if no colour repeats, every count stays 0, nothing beats
		// nMaxValue, and white is returned. Ties keep the first key reached by the dictionary's
		// enumeration.
		Color cMaxKey = Color.white;
		int nMaxValue = 0;

		foreach (Color c in colorDatas.Keys)
		{
			int nValue = colorDatas[c];
			if (nValue > nMaxValue)
			{
				cMaxKey = c;
				nMaxValue = nValue;
			}
		}

		colorDatas.Clear();
		colorDatas = null;

		return cMaxKey;
	}
	#endregion fx_functions

	//////////////////////////////
	//		TRANSFORMATIONS	//
	//////////////////////////////
	#region transform_functions
	public static IEnumerator ShakeRoutine(Transform tr, float fDuration, float fAmplitude, float fDeltaTime = 0)
	{
		// The start position is saved so it can be restored. Offsets are random points inside a
		// unit circle in local X and Y, scaled by fAmplitude.
		Vector3 v3StartPos = tr.localPosition;
		float fTime = Time.time;
		while (Time.time - fTime < fDuration)
		{
			// In edit mode the routine only waits out the duration, because position changes are
			// made only while the application is playing.
			if (Application.isPlaying)
			{
				tr.localPosition = v3StartPos + (Vector3)UnityEngine.Random.insideUnitCircle * fAmplitude;
			}

			// A positive fDeltaTime holds each offset for that long; otherwise a new offset is
			// chosen every frame.
			if (fDeltaTime > 0)
			{
				yield return new WaitForSeconds(fDeltaTime);
			}
			else
			{
				yield return null;
			}
		}

		// Always ends exactly at the saved position, so repeated shakes do not drift.
		tr.localPosition = v3StartPos;
	}
	#endregion transform_functions

	////////////////////////////////
	//		XML FUNCTIONS		//
	///////////////////////////////
	#region xml_functions
	public static Vector2 ReadVector2InXml(lwXmlReader reader, string sAttribute)
	{
		string sAttr = reader.GetAttribute(sAttribute);
		string[] sE = sAttr.Split(',');
		// Expects "x,y". Any other number of comma-separated parts gives Vector2.zero.
		if (sE.Length == 2)
		{
			float f1 = 0;
			// TryParse uses the current culture, and a part that fails to parse becomes 0, so
			// "1.5,abc" can give (1.5, 0).
			float.TryParse(sE[0], out f1);
			float f2 = 0;
			float.TryParse(sE[1], out f2);
			return new Vector2(f1, f2);
		}
		return Vector2.zero;
	}
	#endregion xml_functions

	////////////////////////////////
	//		ANIM FUNCTIONS		//
	///////////////////////////////
	#region anim_functions
	public static IEnumerator FadeImageRoutine(Image img, float fDuration, float fDelay = 0, float fStartAlpha = 1, float fEndAlpha = 0, Action action = null)
	{
		// The start alpha is applied before the delay, so the image holds that alpha while
		// waiting.
		ChangeAlpha(img, fStartAlpha);

		if (fDelay > 0)
		{
			yield return new WaitForSeconds(fDelay);
		}

		// Time.time is sampled after the delay, so the fade lasts the full fDuration, and the end
		// alpha is set exactly before action runs.
		float fTime = Time.time;
		while (Time.time - fTime < fDuration)
		{
			float fRatio = (Time.time - fTime) / fDuration;
			ChangeAlpha(img, Mathf.Lerp(fStartAlpha, fEndAlpha, fRatio));
			yield return null;
		}

		ChangeAlpha(img, fEndAlpha);

		if (action != null)
		{
			action();
		}
	}

	public static IEnumerator FadeSpriteRoutine(SpriteRenderer spr, float fDuration, float fDelay = 0, float fStartAlpha = 1, float fEndAlpha = 0)
	{
		// Same timing as FadeImageRoutine, but for a SpriteRenderer and with no completion
		// callback.
		ChangeAlpha(spr, fStartAlpha);
		if (fDelay > 0)
		{
			yield return new WaitForSeconds(fDelay);
		}
		
		float fTime = Time.time;
		while (Time.time - fTime < fDuration)
		{
			float fRatio = (Time.time - fTime) / fDuration;
			ChangeAlpha(spr, Mathf.Lerp(fStartAlpha, fEndAlpha, fRatio));
			yield return null;
		}
		
		ChangeAlpha(spr, fEndAlpha);
	}

	public static void ChangeAlpha(Image img, float fAlpha)
	{
		Color col = img.color;
		col.a = fAlpha;
		img.color = col;
	}

	public static void ChangeAlpha(SpriteRenderer spr, float fAlpha)
	{
		Color col = spr.color;
		col.a = fAlpha;
		spr.color = col;
	}

	public static IEnumerator ScaleRoutine(GameObject go, float fDuration, float fDelay = 0, float fStartScale = 1, float fEndScale = 0)
	{
		// Sets the start scale before the delay and interpolates linearly on Time.time;
		// ChangeScale keeps z at 1.
		ChangeScale(go, fStartScale);
		
		if (fDelay > 0)
		{
			yield return new WaitForSeconds(fDelay);
		}
		
		float fTime = Time.time;
		while (Time.time - fTime < fDuration)
		{
			float fRatio = (Time.time - fTime) / fDuration;
			ChangeScale(go, Mathf.Lerp(fStartScale, fEndScale, fRatio));
			yield return null;
		}
		
		ChangeScale(go, fEndScale);
	}
	
	public static IEnumerator LerpRoutine(float fStart, float fEnd, float fDuration, bool bSmooth, Action<float> cbkLerp, Action cbkEnd = null)
	{
		// bSmooth picks Mathf.SmoothStep, which eases in and out, instead of linear Mathf.Lerp.
		// Both take (from, to, t).
		Func<float, float, float, float> lerpFunc;
		if (bSmooth)
		{
			lerpFunc = Mathf.SmoothStep;
		}
		else
		{
			lerpFunc = Mathf.Lerp;
		}
		
		float fStartTime = Time.time;
		// cbkLerp is called every frame without a null check, so it is required. The final call
		// passes fEnd exactly, and cbkEnd runs after it.
		while (Time.time < fDuration + fStartTime)
		{
			float fRatio = (Time.time - fStartTime) / fDuration;
			cbkLerp(lerpFunc(fStart, fEnd, fRatio));
			yield return null;
		}
		
		cbkLerp(fEnd);
		
		if (cbkEnd != null)
		{
			cbkEnd();
		}
	}
	
	public static IEnumerator MoveRoutine(GameObject go, float fDuration, Vector3 v3Start, Vector3 v3End, float fDelay = 0)
	{
		// The object is moved to the world-space start before the delay and set to v3End after the
		// loop.
		go.transform.position = v3Start;
		
		if (fDelay > 0)
		{
			yield return new WaitForSeconds(fDelay);
		}
		
		float fTime = Time.time;
		while (Time.time - fTime < fDuration)
		{
			float fRatio = (Time.time - fTime) / fDuration;
			go.transform.position = Vector3.Lerp(v3Start, v3End, fRatio);
			yield return null;
		}
		
		go.transform.position = v3End;
	}

	public static IEnumerator InfiniteInterpolation(RectTransform rt, Vector3 vStart, Vector3 v3End, float fDuration, bool bSmooth)
	{
		// Ping-pongs forever and never ends by itself; the caller must stop the coroutine. The z
		// of both vectors is dropped when assigned to anchoredPosition.
		rt.anchoredPosition = vStart;
		float fStartTime = Time.time;
		while (true)
		{
			float fRatio = (Time.time - fStartTime) / fDuration;
			// When a leg finishes, the endpoints swap and the start time moves forward one
			// duration, so the next leg continues in phase. A ratio of 1.2 becomes 0.2 of the way
			// back.
			if (fRatio > 1)
			{
				Vector3 vTmp = v3End;
				v3End = vStart;
				vStart = vTmp;
				--fRatio;
				fStartTime += fDuration;
			}

			// When bSmooth is true the position moves linearly with Vector2.Lerp; when false each
			// axis uses Mathf.SmoothStep.
			if (bSmooth)
			{
				rt.anchoredPosition = Vector2.Lerp(vStart, v3End, fRatio);
			}
			else
			{
				rt.anchoredPosition = new Vector2(Mathf.SmoothStep(vStart.x, v3End.x, fRatio), Mathf.SmoothStep(vStart.y, v3End.y, fRatio));
			}
			yield return null;
		}	
	}

	
	public static IEnumerator RotateRoutine(GameObject go, float fDuration, float fDelay = 0, Quaternion qStart = new Quaternion(), Quaternion qEnd = new Quaternion(), Action action = null)
	{
		// Rotation is set in local space before the delay. Quaternion.Lerp normalizes its result,
		// and qEnd is set exactly before action runs.
		go.transform.localRotation = qStart;
		
		if (fDelay > 0)
		{
			yield return new WaitForSeconds(fDelay);
		}
		
		float fTime = Time.time;
		while (Time.time - fTime < fDuration)
		{
			float fRatio = (Time.time - fTime) / fDuration;
			go.transform.localRotation = Quaternion.Lerp(qStart, qEnd, fRatio);
			yield return null;
		}
		
		go.transform.localRotation = qEnd;
		
		if (action != null)
		{
			action();
		}
	}

	public static void ChangeScale(GameObject go, float fScale)
	{
		// Uniform scale in x and y only; z is always 1.
		go.transform.localScale = new Vector3(fScale, fScale, 1);
	}

	public static IEnumerator FadeCanvasGroupRoutine(CanvasGroup group, float fDuration, float fDelay = 0, float fStartAlpha = 1, float fEndAlpha = 0, Action action = null)
	{
		// Alpha changes go through ChangeAlpha, which ignores a null group, so the timing and the
		// callback still run when group is null.
		ChangeAlpha(group, fStartAlpha);
		
		if (fDelay > 0)
		{
			yield return new WaitForSeconds(fDelay);
		}
		
		float fTime = Time.time;
		while (Time.time - fTime < fDuration)
		{
			float fRatio = (Time.time - fTime) / fDuration;
			ChangeAlpha(group, Mathf.Lerp(fStartAlpha, fEndAlpha, fRatio));
			yield return null;
		}
		
		ChangeAlpha(group, fEndAlpha);
		
		if (action != null)
		{
			action();
		}
	}

	public static void ChangeAlpha(CanvasGroup group, float fAlpha)
	{
		if (group != null)
		{
			group.alpha = fAlpha;
		}
	}
	#endregion anim_functions

	//////////////////////////////
	//		CELL/CLUE FUNCTIONS	//
	//////////////////////////////
	#region cell_clue_functions
	/// <summary>
	/// Determines whether the specified row/column is a used clue.
	/// </summary>
	/// <returns>
	/// <c>true</c> if the specified bRow row/column is a used clue; otherwise, <c>false</c>.
	/// </returns>
	/// <param name="bRow">If set to <c>true</c> b row.</param>
	/// <param name="usedClues">Used clues.</param>
	public static bool IsRowColUsedClue(bool bRow, GameEnums.UsedClues usedClues)
	{
		// All matches both rows and columns; Row matches only rows and Col only columns; any other
		// value returns false.
		if (usedClues == GameEnums.UsedClues.All)
		{
			return true;
		}
		if (bRow && usedClues == GameEnums.UsedClues.Row)
		{
			return true;
		}
		if (!bRow && usedClues == GameEnums.UsedClues.Col)
		{
			return true;
		}
		return false;
	}
	#endregion cell_clue_functions

	//////////////////////////////
	//		COROUTINES		//
	////////////////////////////	
	#region coroutines
	public delegate bool CanUpdateTimeDelegate();
	
	public static IEnumerator BlinkImageRoutine(Image img, float fDuration, float fFrequency, float fDelay = 0, CanUpdateTimeDelegate dlg = null)
	{	
		// Alpha follows start * (cos(2π * f * ratio) * 0.5 + 0.5): it starts at full and reaches 0
		// at each half cycle. fFrequency counts cycles over the whole duration.
		if (fDelay > 0)
		{
			yield return new WaitForSeconds(fDelay);
		}

		float fStartAlpha = img.color.a;
		float fElapsedTime = 0;
		while (fElapsedTime < fDuration)
		{
			// While dlg returns false, the elapsed time does not advance, so the blink freezes on
			// its current alpha and the total run grows by the paused time.
			if ((dlg == null) || (dlg()))
			{
				float fRatio = fElapsedTime / fDuration;
				
				// With a duration of 2 and a frequency of 2, at 0.5 s the ratio is 0.25, the
				// cosine is cos(π) = -1, and alpha is 0.
				float fSin = Mathf.Cos( fRatio * Mathf.PI * 2 * fFrequency) * 0.5f + 0.5f;
				ChangeAlpha(img, fSin * fStartAlpha);
				
				fElapsedTime += Time.deltaTime;
			}
			yield return null;
		}

		// The alpha captured when the blink started is restored at the end.
		ChangeAlpha(img, fStartAlpha);
	}

	public static IEnumerator BlinkTextRoutine(TextMeshProUGUI text, float fDuration, float fFrequency, float fDelay = 0)
	{
		if (fDelay > 0)
		{
			yield return new WaitForSeconds(fDelay);
		}
		
		float fStartAlpha = text.color.a;
		float fTime = Time.time;		
		// A negative fDuration blinks forever. The ratio is then raw seconds, so fFrequency means
		// cycles per second instead of cycles over the whole duration.
		while (fDuration < 0 || ( Time.time - fTime < fDuration) )
		{
			float fRatio = (fDuration < 0) ? (Time.time - fTime) : (Time.time - fTime) / fDuration;
			
			float fSin = Mathf.Cos( fRatio * Mathf.PI * 2 * fFrequency) * 0.5f + 0.5f;
			ChangeAlpha(text, fSin * fStartAlpha);
			
			yield return null;
		}
		
		ChangeAlpha(text, fStartAlpha);
	}

	public static void ChangeAlpha(TextMeshProUGUI text, float fAlpha)
	{
		Color col = text.color;
		col.a = fAlpha;
		text.color = col;
	}
	
	public static IEnumerator FillImageRoutine(Image img, float fDuration, float fDelay = 0, float fStartFill = 1, float fEndFill = 0, bool bDisableImageAtEnd = false)
	{
		// The start fill is set before the delay, and the end fill is set exactly after the loop,
		// before the optional deactivation.
		img.fillAmount = fStartFill;
		
		if (fDelay > 0)
		{
			yield return new WaitForSeconds(fDelay);
		}
		
		float fTime = Time.time;
		while (Time.time - fTime < fDuration)
		{
			float fRatio = (Time.time - fTime) / fDuration;
			img.fillAmount = Mathf.Lerp(fStartFill, fEndFill, fRatio);
			yield return null;
		}
		img.fillAmount = fEndFill;
		
		if (bDisableImageAtEnd)
		{
			img.gameObject.SetActive(false);
		}
	}
	
	public static IEnumerator ZoomCamOrthoRoutine(Camera camera, float fDuration, float fDelay, float fStartOrtho, float fEndOrtho)
	{
		// The camera jumps to the start size before the delay and is set exactly to fEndOrtho at
		// the end.
		camera.orthographicSize = fStartOrtho;
		
		if (fDelay > 0)
		{
			yield return new WaitForSeconds(fDelay);
		}
		
		float fTime = Time.time;
		while (Time.time - fTime < fDuration)
		{
			float fRatio = (Time.time - fTime) / fDuration;
			camera.orthographicSize = Mathf.Lerp(fStartOrtho, fEndOrtho, fRatio);
			yield return null;
		}
		
		camera.orthographicSize = fEndOrtho;
	}
	
	public static IEnumerator SmoothPath(RectTransform rt, float fDelay, Vector2[] vPositions, float[] fDurations, Action cbk = null)
	{
		// There must be exactly one more position than durations, since segment i runs from
		// position i to i+1. Otherwise the routine exits at once without calling cbk.
		if (vPositions == null || fDurations == null || vPositions.Length != fDurations.Length + 1)
		{
			yield break;
		}
		
		rt.anchoredPosition = vPositions[0];
		
		if (fDelay > 0)
		{
			yield return new WaitForSeconds(fDelay);
		}
		
		for (int i = 0; i < fDurations.Length; ++i)
		{
			float fDuration = fDurations[i];
			float fStartTime = Time.time;
			float fEndTime = fStartTime + fDuration;
			// A segment ends on the frame before its end time would be passed. The next segment
			// starts from its own start point, and the final position is set after the loop.
			while (Time.time + Time.deltaTime < fEndTime)
			{
				// Equivalent to (Time.time - fStartTime) / fDuration, then eased with SmoothStep
				// on each axis.
				float fLerp = (Time.time + fDuration - fEndTime) / fDuration;
				
				rt.anchoredPosition = new Vector2(Mathf.SmoothStep(vPositions[i].x, vPositions[i+1].x, fLerp), Mathf.SmoothStep(vPositions[i].y, vPositions[i+1].y, fLerp));
				yield return null;
			}
		}
		
		rt.anchoredPosition = vPositions[vPositions.Length - 1];
		
		if (cbk != null)
		{
			cbk();
		}
	}
	
	public static Vector2 SinusMoveInterpolatedPosition(Vector2 startPosition, Vector2 endPosition, float t, float fSinFactor = 0.4f)
	{
		// t is clamped by early returns, so the endpoints are exact and the sine bulge only
		// applies between them.
		if (t <= 0)
		{
			return startPosition;
		}
		
		if (t >= 1)
		{
			return endPosition;
		}
		
		Vector3 vDir = endPosition - startPosition;
		float fMagnitude = vDir.magnitude;
		vDir.Normalize();
		// Crossing the direction with forward gives the perpendicular on the clockwise side:
		// direction (1,0) gives (0,-1). It is scaled by the distance times fSinFactor.
		Vector2 vOrtho = Vector3.Cross(vDir, Vector3.forward) * fMagnitude * fSinFactor;
		Vector2 vPos = startPosition + (endPosition - startPosition) * t;
		// The bulge peaks at t = 0.5. From (0,0) to (100,0) with a factor of 0.4, the midpoint is
		// (50,-40).
		vPos += Mathf.Sin(t * Mathf.PI) * vOrtho;
		return vPos;
	}
	
	public static IEnumerator SinusMove(RectTransform rt, Vector2 vStart, Vector2 vEnd, float fDuration, float fSinFactor = 0.4f, float fDelay = 0, Action cbk = null)
	{
		rt.anchoredPosition = vStart;

		if (fDelay > 0)
		{
			yield return new WaitForSeconds(fDelay);
		}

		// Same curve as SinusMoveInterpolatedPosition, with the perpendicular computed once after
		// the delay.
		Vector3 vDir = vEnd - vStart;
		float fMagnitude = vDir.magnitude;
		vDir.Normalize();
		Vector2 vOrtho = Vector3.Cross(vDir, Vector3.forward) * fMagnitude * fSinFactor;

		float fStartTime = Time.time;
		while (true)
		{
			// When progress reaches 1, the end position is set and the loop breaks before cbk
			// runs.
			float fElapsed = (Time.time - fStartTime) / fDuration;
			if (fElapsed < 1)
			{
				Vector2 vPos = vStart + (vEnd - vStart) * fElapsed;
				vPos += Mathf.Sin(fElapsed * Mathf.PI) * vOrtho;
				rt.anchoredPosition = vPos;
			}
			else
			{
				rt.anchoredPosition = vEnd;
				break;
			}
			yield return null;
		}

		if (cbk != null)
		{
			cbk();
		}
	}

	public static IEnumerator SinusMove(RectTransform rt, Transform start, Transform end, float fDuration, float fSinFactor = 0.4f, float fDelay = 0, Action cbk = null)
	{
		rt.anchoredPosition = start.position;

		if (fDelay > 0)
		{
			yield return new WaitForSeconds(fDelay);
		}

		float fStartTime = Time.time;
		while (true)
		{
			// The path is recomputed every frame from the two transforms' current world positions,
			// so moving endpoints are followed. Those world positions are written to
			// anchoredPosition as they are.
			Vector3 vDir = end.position - start.position;
			float fMagnitude = vDir.magnitude;
			vDir.Normalize();
			Vector2 vOrtho = Vector3.Cross(vDir, Vector3.forward) * fMagnitude * fSinFactor;

			float fElapsed = (Time.time - fStartTime) / fDuration;
			if (fElapsed < 1)
			{
				Vector2 vPos = start.position + (end.position - start.position) * fElapsed;
				vPos += Mathf.Sin(fElapsed * Mathf.PI) * vOrtho;
				rt.anchoredPosition = vPos;
			}
			else
			{
				rt.anchoredPosition = end.position;
				break;
			}
			yield return null;
		}

		if (cbk != null)
		{
			cbk();
		}
	}
	#endregion coroutines

	////////////////////////////////////
	//		PARTICLES			//
	///////////////////////////////////
	#region particles_functions
	public static IEnumerator ShowFxRewardRoutine( GameEnums.MenuFxPrefab eType, Transform trParent, Vector3 v3Emitter,
		Action cbkEnd = null, bool bEndEmission = false, float fDuration = 1f,
		string sLayerName = null, int nLayerOrder = 0, bool bDestroyFx = false)
	{
		// The prefab is the MenuFX array element at the enum's integer value. It is parented to
		// trParent, keeps the local scale of one, and is placed at local z -1000.
		GameObject fx = GameObject.Instantiate( lwAssetHolder.GetArrayAssetElement<GameObject>("MenuFX", (int)eType) ) as GameObject;
		fx.transform.SetParent(trParent);
		fx.transform.localPosition = Vector3.back * 1000f;
		fx.transform.localScale = Vector3.one;

		// When no layer name is given, the effect copies the sorting layer of the nearest Canvas
		// on trParent or above, with the order one higher so it draws on top.
		if (string.IsNullOrEmpty(sLayerName))
		{
			Canvas canvas = null;
			Transform tparent = trParent;
			// The loop has no null guard, so trParent must have a Canvas on itself or an ancestor
			// whenever sLayerName is empty.
			while ( !(canvas = tparent.GetComponent<Canvas>()) )
			{
				tparent = tparent.parent;
			}
			sLayerName = canvas.sortingLayerName;
			nLayerOrder = canvas.sortingOrder + 1;
		}

		// Both the standard particle renderers and the Particle Playground renderers get the same
		// layer and order, so every part of the effect sorts together.
		ParticleSystemRenderer[] particleSystems = fx.GetComponentsInChildren<ParticleSystemRenderer>();
		foreach (ParticleSystemRenderer ps in particleSystems)
		{
			ps.sortingLayerName = sLayerName;
			ps.sortingOrder = nLayerOrder;
		}
		
		PlaygroundParticlesC[] playgroundParticleSystems = fx.GetComponentsInChildren<PlaygroundParticlesC>();
		foreach (ParticlePlayground.PlaygroundParticlesC pg in playgroundParticleSystems)
		{
			pg.particleSystemRenderer2.sortingLayerName = sLayerName;
			pg.particleSystemRenderer2.sortingOrder = nLayerOrder;
		}

		// The prefab's root must carry AttractorParticles. The emitter goes to v3Emitter, and the
		// target depends on the effect type.
		AttractorParticles ap = fx.GetComponent<AttractorParticles>();
		ap.m_trEmitter.position = v3Emitter;
		switch (eType)
		{
		case GameEnums.MenuFxPrefab.SoftCurrencyParticles:
			{
				ap.m_trTarget.position = GameSingleton.instance.headMenu.softCurrencyCounter.transform.position;
			}
			break;
		case GameEnums.MenuFxPrefab.HardCurrencyParticles:
			{
				ap.m_trTarget.position = GameSingleton.instance.headMenu.hardCurrencyCounter.transform.position;
			}
			break;
		case GameEnums.MenuFxPrefab.ShuffleCurrencyParticles:
		{
				// For the shuffle effect, the target depends on the open menu: the LaunchMenu's
				// shuffle button or the ShopMenu's header counter. Any other menu leaves the
				// target where the prefab placed it.
				GameMenu currentMenu = GameSingleton.instance.context.currentMenu;
				if (currentMenu is LaunchMenu)
				{
					ap.m_trTarget.position = ((LaunchMenu)currentMenu).shuffleComponent.shuffleButton.transform.position;
				}
				else if (currentMenu is ShopMenu)
				{
					// In the shop, every Playground attractor manipulator gets strength 100.
					ap.m_trTarget.position = GameSingleton.instance.headMenu.shuffleCurrencyCounter.transform.position;
					foreach (ParticlePlayground.PlaygroundParticlesC pg in playgroundParticleSystems)
					{
						foreach (ParticlePlayground.ManipulatorObjectC mp in pg.manipulators)
						{
							if (mp.type == ParticlePlayground.MANIPULATORTYPEC.Attractor)
							{
								mp.strength = 100;
							}
	}
}
				}
				break;
			}
		}

		// The effect plays for fDuration seconds of scaled time before emission is stopped,
		// destruction happens or cbkEnd runs.
		yield return new WaitForSeconds(fDuration);

		if (bEndEmission)
		{
			for (int i = 0; i < playgroundParticleSystems.Length; ++i)
			{
				playgroundParticleSystems[i].Emit(false);
			}

			bool bIsAlive = true;
			// After emission stops, this polls each frame until no Playground system reports live
			// particles. This happens only when bEndEmission is set.
			while (bIsAlive)
			{
				bIsAlive = false;
				for (int i = 0; i < playgroundParticleSystems.Length; ++i)
				{
					bIsAlive |= playgroundParticleSystems[i].IsAlive();
				}
				yield return null;
			}
		}

		// The effect object is kept unless bDestroyFx is set; cbkEnd runs in both cases.
		if (bDestroyFx)
		{
			GameObject.Destroy(fx);
		}

		if (cbkEnd != null)
		{
			cbkEnd();
	}
	}

	public static void SetPlaygroundParticlesColor(PlaygroundParticlesC pgParticles, Color color)
	{
		if (pgParticles != null)
		{
			Gradient grad = pgParticles.lifetimeColor;
			
			// Copies the alpha and colour keys into new arrays, then replaces only the colours.
			// Key times and the alpha curve stay as they were.
			var alphaKeys = new GradientAlphaKey[grad.alphaKeys.Length];
			System.Array.Copy(grad.alphaKeys, alphaKeys, alphaKeys.Length);
			
			var colKeys = new GradientColorKey[grad.colorKeys.Length];
			System.Array.Copy(grad.colorKeys, colKeys, colKeys.Length);
			
			for ( int i = 0; i < colKeys.Length; ++i)
			{
				colKeys[i].color = color;
			}

			// SetKeys writes the modified keys back to the gradient object returned by
			// lifetimeColor.
			grad.SetKeys(colKeys, alphaKeys);
		}
	}
	#endregion particles_functions

	///////////////////////////////
	//     COROUTINES	 //
	//////////////////////////////
	#region coroutines
	public static IEnumerator Delay(float fDuration, Action cbk)
	{
		// With 0 or a negative duration, cbk runs on the coroutine's first step with no wait.
		if (fDuration > 0)
		{
			yield return new WaitForSeconds(fDuration);
		}
		
		if (cbk != null)
		{
			cbk();
		}
	}
	#endregion coroutines

	////////////////////////////////
	//     ZENLEVEL FUNCTIONS     //
	///////////////////////////////	
	#region zenlevel_functions
	public static void OpenZenlevelLegalURL(string sPage)
	{
		// The address joins a fixed base, the page name and the current language's culture code,
		// separated by slashes, and is opened through Application.OpenURL.
		Application.OpenURL("https://terms.example/"
		                    + sPage
		                    + "/"
		                    + GameSingleton.instance.langManager.currentLanguage.m_sLanguageCulture);
	}
	
	public static void OpenRatingURL()
	{
		// Opens a fixed store-details URI through Application.OpenURL.
		Application.OpenURL("market://details?id=com.example.mosaicgame");
	}
	#endregion zenlevel_functions

	//////////////////////////////////////
	//	PALETTES	//
	/////////////////////////////////////
	#region palette_functions
	public static void InitPaletteListFromString(string s, ref List<Color[]> palette)
	{
		// Null or empty input leaves palette exactly as it was. Any other input replaces it with a
		// new list.
		if (string.IsNullOrEmpty(s))
		{
			return;
		}

		// Palettes are separated by ';' and colours by '|'. "FF0000|00FF00;0000FF" yields two
		// palettes, the first with red and green.
		palette = new List<Color[]>();
		string[] paletteTab = s.Split(';');
		for (int i = 0; i < paletteTab.Length; ++i)
		{
			string[] colorTab = paletteTab[i].Split('|');
			Color[] colors = new Color[colorTab.Length];
			for (int j = 0; j < colorTab.Length; ++j)
			{
				// Each colour needs at least six hex digits, RRGGBB. A shorter or non-hex entry
				// throws from Substring or int.Parse, and the resulting colours are opaque.
				int r = int.Parse(colorTab[j].Substring(0, 2), NumberStyles.AllowHexSpecifier);
				int g = int.Parse(colorTab[j].Substring(2, 2), NumberStyles.AllowHexSpecifier);
				int b = int.Parse(colorTab[j].Substring(4, 2), NumberStyles.AllowHexSpecifier);
				colors[j] = new Color((float)r / 255, (float)g / 255, (float)b / 255);
			}
			palette.Add(colors);
		}
	}

	public static float GetColorDistance(Color c1, Color c2)
	{
		// Squared RGB distance without alpha, with a range of 0 to 3. Callers compare it with
		// squared thresholds.
		float fDeltaR = c1.r - c2.r;
		float fDeltaG = c1.g - c2.g;
		float fDeltaB = c1.b - c2.b;
		float fDist = fDeltaR*fDeltaR + fDeltaG*fDeltaG + fDeltaB*fDeltaB;

		return fDist;
	}

	public static float GetColorMinDistance(params Color[] colors)
	{
		// The smallest squared distance over all pairs. With fewer than two colours no pair exists
		// and float.MaxValue is returned.
		float fMinDist = float.MaxValue;
		for (int i = 0; i < colors.Length - 1; ++i)
		{
			for (int j = i + 1; j < colors.Length; ++j)
			{
				float fDistance = GetColorDistance(colors[i], colors[j]);
				if (fDistance < fMinDist)
				{
					fMinDist = fDistance;
				}
			}
		}
		
		return fMinDist;
	}

	public static float GetColorMetric(Color c1, Color c2)
	{
		float h1, s1, l1;
		// Converts to HSV, so the values named l are Value, not lightness.
		Color.RGBToHSV(c1, out h1, out s1, out l1);
		
		float h2, s2, l2;
		Color.RGBToHSV(c2, out h2, out s2, out l2);
		
		// Hue wraps around: for 0.95 and 0.05 the candidates are 0.9, 1.9 and 0.1, so the hue
		// difference is 0.1.
		float h = Mathf.Min(new float[]{Mathf.Abs(h1 - h2), h1 + 1 - h2, 1 - h1 + h2});
		float s = Mathf.Abs(s1 - s2);
		float l = Mathf.Abs(l1 - l2);
		
		// Hue is weighted 12, saturation 2 and value 3. Two colours 0.1 apart in hue and otherwise
		// equal score 1.2.
		return h*12 + s*2 + l*3;
	}

	public static float GetColorDifferentiationMetric(params Color[] colors)
	{
		// The smallest pairwise GetColorMetric, so one similar pair makes the whole set score low.
		// Fewer than two colours give float.MaxValue.
		float fMinDist = float.MaxValue;
		for (int i = 0; i < colors.Length - 1; ++i)
		{
			for (int j = i + 1; j < colors.Length; ++j)
			{
				float fDistance = GetColorMetric(colors[i], colors[j]);
				if (fDistance < fMinDist)
				{
					fMinDist = fDistance;
				}
			}
		}
		
		return fMinDist;
	}
	
	public static float GetColorMinDistance(Color c, Color[] colorArray, out int nIndex, int nExludedIndex = -1)
	{
		// A null array gives 0 with index -1; an empty one gives float.MaxValue with index -1.
		nIndex = -1;
		
		if (colorArray == null)
		{
			return 0;
		}

		float fMinDist = float.MaxValue;
		int nIndexFound = -1;
		int nColorCount = colorArray.Length;
		for (int i = 0; i < nColorCount; ++i)
		{
			// nExludedIndex lets a colour search its own array without matching itself. Ties keep
			// the lowest index.
			if (i == nExludedIndex)
			{
				continue;
			}
			
			float fDistance = GetColorDistance(c, colorArray[i]);
			if (fDistance < fMinDist)
			{
				fMinDist = fDistance;
				nIndexFound = i;
			}
		}
		
		nIndex = nIndexFound;
		return fMinDist;
	}

	public static float GetColorMaxDistance(Color c, Color[] colorArray, out int nIndex)
	{
		nIndex = -1;
		if (colorArray == null)
		{
			return 0;
		}

		// A null array gives 0 and an empty one float.MinValue, both with index -1. Ties keep the
		// lowest index.
		float fMaxDist = float.MinValue;
		int nIndexFound = -1;
		int nColorCount = colorArray.Length;
		for (int i = 0; i < nColorCount; ++i)
		{
			float fDistance = GetColorDistance(c, colorArray[i]);
			if (fDistance > fMaxDist)
			{
				fMaxDist = fDistance;
				nIndexFound = i;
			}
		}
		
		nIndex = nIndexFound;
		return fMaxDist;
	}

	public static void FillRandomPalette(Color[] palette)
	{
		if (palette != null)
		{
			int nPalCount = palette.Length;
			if (nPalCount > 0)
			{
				// The index picker is built for 8 entries, one per colour band below.
				lwRndArray rndArray = new lwRndArray( 8u );
				// Bands in order: red, green, blue, yellow, cyan, magenta, near-white, then a mid
				// grey from the last call. Each is written at the index rndArray chooses.
				AddRandomColor(palette, rndArray, 160, 255, 0, 40, 0, 40);
				AddRandomColor(palette, rndArray, 0, 40, 160, 255, 0, 40);
				AddRandomColor(palette, rndArray, 0, 40, 0, 40, 160, 255);
				AddRandomColor(palette, rndArray, 160, 255, 160, 255, 0, 40);
				AddRandomColor(palette, rndArray, 0, 40, 160, 255, 160, 255);
				AddRandomColor(palette, rndArray, 160, 255, 0, 40, 160, 255);
				AddRandomColor(palette, rndArray, 160, 255, 160, 255, 160, 255);
				// AddColor skips indexes at or beyond the palette length, so a palette shorter
				// than 8 keeps only the bands that land inside it.
				AddRandomColor(palette, rndArray, 80, 160, 80, 160, 80, 160);
			}
		}
	}

	public static Color[] GeneratePaletteColors(Color sourceColor, int nColorCount, float minHueDistance,
		float maxHueDistance, float minSaturation, float maxSaturation, float minLuminance, float maxLuminance)
	{
		// Zero colours give an empty array and one gives just the source. A negative count also
		// returns only the source, because the loop below does not run.
		if (nColorCount == 0)
		{
			return new Color[0];
		}
		else if (nColorCount == 1)
		{
			return new Color[]{ sourceColor };
		}

		// Only the source hue is used, read in HSL. The new colours are built with HSVToRGB, so
		// the saturation and luminance ranges act as HSV saturation and value.
		HSLColor hsl = HSLColor.FromColor(sourceColor);

		float fUpperHue = hsl.h;
		float fLowerHue = hsl.h;

		List<Color> palette = new List<Color>();

		palette.Add(sourceColor);

		// Even steps move above the last upper hue and odd steps below the last lower hue, so the
		// colours spread to both sides of the source. A count of 4 gives the source plus upper,
		// lower, upper.
		for (int i = 0; i < nColorCount - 1; ++i)
		{
			bool bUpperHue = (i % 2 == 0);
			float fDeltaHue = UnityEngine.Random.Range(minHueDistance, maxHueDistance);

			if (bUpperHue)
			{
				float fNewHue = fUpperHue + fDeltaHue;
				// Wraps hue into range: 0.9 plus a step of 0.2 gives 1.1, which becomes 0.1.
				while (fNewHue > 1)
				{
					--fNewHue;
				}
				fUpperHue = fNewHue;
				float fNewSaturation = UnityEngine.Random.Range(minSaturation, maxSaturation);
				float fNewLuminance = UnityEngine.Random.Range(minLuminance, maxLuminance);
				Color c = Color.HSVToRGB(fNewHue, fNewSaturation, fNewLuminance);
				palette.Add(c);
			}
			else
			{
				float fNewHue = fLowerHue - fDeltaHue;
				while (fNewHue < 0)
				{
					++fNewHue;
				}
				fLowerHue = fNewHue;
				float fNewSaturation = UnityEngine.Random.Range(minSaturation, maxSaturation);
				float fNewLuminance = UnityEngine.Random.Range(minLuminance, maxLuminance);
				Color c = Color.HSVToRGB(fNewHue, fNewSaturation, fNewLuminance);
				palette.Add(c);
			}
		}

		return palette.ToArray();
	}

	internal static void AddRandomColor(Color[] colors, lwRndArray rndArray, int nRedMin, int nRedMax, int nGreenMin, int nGreenMax, int nBlueMin, int nBlueMax)
	{
		// Picks one random value per channel from its min/max band and stores the colour at an
		// index chosen by rndArray.
		AddColor(colors, rndArray, lwRnd.MinMax(nRedMin, nRedMax), 
			lwRnd.MinMax(nGreenMin, nGreenMax), lwRnd.MinMax(nBlueMin, nBlueMax));
	}

	internal static void AddColor(Color[] colors, lwRndArray rndArray, int nRed, int nGreen, int nBlue)
	{
		// ChooseValue's result is cast to an int index. Indexes beyond the array are ignored by
		// the AddColor overload it calls.
		int nIndex = (int)rndArray.ChooseValue();
		AddColor(colors, nIndex, nRed, nGreen, nBlue);
	}

	public static void AddColor(Color[] colors, int nIndex, int nRed, int nGreen, int nBlue)
	{
		// The (byte) casts wrap values above 255, so 256 becomes 0. The colour is always opaque.
		Color c = new Color32((byte)nRed, (byte)nGreen, (byte)nBlue, 255);
		// An index at or beyond the length is ignored silently rather than throwing.
		if (nIndex < colors.Length)
		{
			colors[nIndex] = c;
		}
	}

	public static void AddColor(Color[] colors, int nIndex, Color c)
	{
		// Same length guard as the channel overload, for a ready-made Color.
		if (nIndex < colors.Length)
		{
			colors[nIndex] = c;
		}
	}
	#endregion palette_functions
	
	////////////////////////////////
	//     TEST FUNCTIONS     //
	///////////////////////////////
	#region test_grid_functions
	public static void SaveTexToPng(Texture2D tex, string sPath, string sFileName, bool bUseFileCount = true)
	{
		// sPath is appended directly to Application.dataPath with no separator, so it should begin
		// with '/'. The folder is created when missing.
		sPath = Application.dataPath + sPath;
		if (!Directory.Exists(sPath))
		{
			Directory.CreateDirectory(sPath);
		}

		string sFullPath;
		if (bUseFileCount)
		{
			// The prefix is the number of files already in the folder: three files give
			// "3_name.png". Without the count, an existing file with the same name is overwritten.
			int nFileCount = Directory.GetFiles(sPath).Length;
			sFullPath = sPath + "/" + nFileCount + "_" + sFileName + ".png";
		}
		else
		{
			sFullPath = sPath + "/" + sFileName + ".png";
		}

		File.WriteAllBytes(sFullPath, tex.EncodeToPNG());
	}
	#endregion test_grid_functions

	//////////////////////////////////
	//		FUNCTIONS		//
	//////////////////////////////////
	#region functions
	public static Color InterpolateColor(Color c0, Color c1, float fCoeff)
	{
		// Unclamped linear blend including alpha. A coefficient of 0.25 keeps 75% of c0, and
		// values outside 0..1 extrapolate.
		float fInvCoeff = 1 - fCoeff;
		float r = c0.r*fInvCoeff + c1.r*fCoeff;
		float g = c0.g*fInvCoeff + c1.g*fCoeff;
		float b = c0.b*fInvCoeff + c1.b*fCoeff;
		float a = c0.a*fInvCoeff + c1.a*fCoeff;
		return new Color(r, g, b, a);
	}
	#endregion functions

	/////////////////////////////////
	//		CUSTOM FUNCTIONS	//
	////////////////////////////////
	#region custom_functions
	// We use 90 degree increments in this
	public static Vec2i RotateIndexes(int nAngle, Vec2i source, int nWidth, int nHeight)
	{
		Vec2i rotSource = source;
		// -Vec2i.one marks "no index" and is returned unchanged, as is any angle other than 90,
		// 180 or 270.
		if (source != -Vec2i.one)
		{
			switch (nAngle)
			{
				// At 90 degrees, (x,y) maps to (H-1-y, x). In a 3-wide, 2-high grid, (0,0) becomes
				// (1,0).
				case 90: rotSource.x = nHeight - 1 - source.y; rotSource.y = source.x; break;
				case 180: rotSource.x = nWidth - 1 - source.x; rotSource.y = nHeight - 1 - source.y; break;
				case 270: rotSource.x = source.y; rotSource.y = nWidth - 1 - source.x; break;
			}
		}
		return rotSource;
	}

	public static string GetBuildInfos()
	{
		GameSingleton gs = GameSingleton.instance;
		
		// Format is "id: <user id>", a tab, then "v" followed by the version number.
		string s = "id: " + gs.network.nUserId + "\t" + "v" + lwVersion.GetVersionNumber();
		return s;
	}

	public static lwEffectScale GetBounceEffect()
	{
		return new lwEffectScale(Vector3.one, new Vector3(0.9f, 0.9f, 0.9f), 0.4f, lwEffectMgr.LoopType.PingPong, true, -1);
	}

	public static GameEnums.SpecialCheatCodesList ConvertSpecialCheatCode(string sLeft, string sRight)
	{
		// A code matches when sLeft equals the key of an enum name exactly and sRight has as many
		// characters as the name's final part. Count means no match.
		int nRightLength = sRight.Length;
		GameEnums.SpecialCheatCodesList[] specialCheatCodes = (GameEnums.SpecialCheatCodesList[])System.Enum.GetValues(typeof(GameEnums.SpecialCheatCodesList));
		GameEnums.SpecialCheatCodesList nFoundCheatCode = GameEnums.SpecialCheatCodesList.Count;
		for (int i = 0; i < specialCheatCodes.Length && nFoundCheatCode == GameEnums.SpecialCheatCodesList.Count; ++i)
		{
			string sKey;
			int nCheatCodeLength;
			// The loop stops at the first match. For a name "Foo_Bar_12", the key is "foobar" and
			// the total length is 8, so sRight must have 2 characters.
			if (ConvertSpecialCheatCodeToKey(specialCheatCodes[i], out sKey, out nCheatCodeLength) && (string.CompareOrdinal(sLeft, sKey) == 0) && (nRightLength == nCheatCodeLength - sKey.Length))
			{
				nFoundCheatCode = specialCheatCodes[i];
			}
		}
		return nFoundCheatCode;
	}

	public static bool ConvertSpecialCheatCodeToKey(GameEnums.SpecialCheatCodesList cheatCode, out string sKey, out int nLength)
	{
		string sCheatCode = cheatCode.ToString();
		string[] sKeys = sCheatCode.Split('_');
		if (sKeys.Length >= 2)
		{
			// The key is every '_'-separated part but the last, joined and lower-cased. The last
			// part only contributes its length. Names without '_' have no key and are skipped.
			sKey = string.Join(string.Empty, sKeys, 0, sKeys.Length - 1).ToLower();
			nLength = sKey.Length + sKeys[sKeys.Length - 1].Length;
			return true;
		}
		else
		{
			sKey = null;
			nLength = 0;
			return false;
		}
	}

	public static Canvas SetSorting(GameObject go, string sSortingName, int nSortingOrder = 0, bool bEnableInputs = false)
	{
		// An inactive object is activated, configured and then returned to its original active
		// state.
		bool bActive = go.activeSelf;
		if (!bActive)
		{
			go.SetActive(true);
		}

		Canvas canvas = go.GetComponent<Canvas>();
		if (canvas == null)
		{
			canvas = go.AddComponent<Canvas>();
		}
		canvas.overrideSorting = true;
		// A null or empty sSortingName keeps the canvas's current layer, but the sorting order is
		// always applied and override sorting is always on.
		if (!string.IsNullOrEmpty(sSortingName))
		{
			canvas.sortingLayerName = sSortingName;
		}
		canvas.sortingOrder = nSortingOrder;

		// A GraphicRaycaster is only added when inputs are requested and none exists; an existing
		// one is never removed here.
		if (bEnableInputs && go.GetComponent<GraphicRaycaster>() == null)
		{
			go.AddComponent<GraphicRaycaster>();
		}
		
		if (!bActive)
		{
			go.SetActive(false);
		}

		return canvas;
	}

	public static void UpdateSortingName(GameObject go, string sOldSortingName, string sNewSortingName)
	{
		// Includes go itself and active children only, since GetComponentsInChildren skips
		// inactive objects by default. Only canvases on sOldSortingName change.
		Canvas[] canvases = go.GetComponentsInChildren<Canvas>();

		if(canvases != null)
		{
			for(int i = 0, count = canvases.Length; i < count; i++)
			{
				Canvas c = canvases[i];
				if(c.sortingLayerName == sOldSortingName)
				{
					c.sortingLayerName = sNewSortingName;
				}
			}
		}
	}
	
	public static void RemoveSorting(GameObject go)
	{
		// The raycaster goes first because GraphicRaycaster requires a Canvas, so the Canvas
		// cannot be destroyed while one remains.
		GraphicRaycaster gr = go.GetComponent<GraphicRaycaster>();
		if (gr != null)
		{
			GameObject.DestroyImmediate(gr);
		}
		
		Canvas canvas = go.GetComponent<Canvas>();
		if (canvas != null)
		{
			GameObject.DestroyImmediate(canvas);
		}
	}

	public static Vector3 CleanAnchor(RectTransform rt)
	{
		// Corners 0 and 2 are bottom-left and top-right, so their midpoint is the rect's world
		// centre.
		Vector3[] corners = new Vector3[4];
		rt.GetWorldCorners(corners);
		Vector3 pos = (corners[0] + corners[2]) * 0.5f;
		// Pivot and both anchors are centred, then the saved centre is put back so the rect does
		// not move on screen.
		rt.pivot = rt.anchorMax = rt.anchorMin = new Vector2(0.5f, 0.5f);
		rt.position = pos;
		return pos;
	}

	public static void SetAllOverrideSortingInChildren(GameObject go, bool bOverride = false)
	{
		// Includes go's own Canvas and active children. With the default argument, override
		// sorting is switched off.
		Canvas[] cs = go.GetComponentsInChildren<Canvas>();
		for (int i = 0, count = cs.Length; i < count; ++i)
		{
			cs[i].overrideSorting = bOverride;
		}
	}
	
	public static bool Overlap(RectTransform rtContainer, RectTransform rtContent, float fOffset = 0)
	{
		Rect rContainer = GetWorldRect(rtContainer);
		Rect rContent = GetWorldRect(rtContent);
		
		// The content grows by fOffset on each axis and stays centred. A 100x50 rect with an
		// offset of 20 becomes 120x70, shifted by (-10,-10).
		Vector2 vOffset = Vector2.one * fOffset;
		rContent.size += vOffset;
		rContent.position -= vOffset * 0.5f;
		
		return rContainer.Overlaps(rContent);
	}

	public static Vector2 OffsetToBeContained(RectTransform rtContainer, RectTransform rtContent)
	{
		Rect rContainer = GetWorldRect(rtContainer);
		Rect rContent = GetWorldRect(rtContent);
		
		Vector2 vResult = Vector2.zero;
		// x is the content's overflow past the container's right or left edge: positive on the
		// right, negative on the left. Content from 90 to 120 inside 0..100 gives x = 20.
		if (rContainer.xMax < rContent.xMax)
		{
			vResult.x += rContent.xMax - rContainer.xMax;
		}
		if (rContainer.yMax < rContent.yMax)
		{
			// y uses the opposite sign: overflow past the top gives negative values and past the
			// bottom positive ones. Content from 90 to 120 inside 0..100 gives y = -20.
			vResult.y += rContainer.yMax - rContent.yMax;
		}
		if (rContent.xMin < rContainer.xMin)
		{
			vResult.x += rContent.xMin - rContainer.xMin;
		}
		if (rContent.yMin < rContainer.yMin)
		{
			vResult.y += rContainer.yMin - rContent.yMin;
		}

		return vResult;
	}

	public static Rect GetWorldRect(RectTransform rt)
	{
		// Fills the single static four-corner buffer, so calls must stay on the main thread and
		// must not overlap.
		rt.GetWorldCorners(vCorners);
		// The position is the world bottom-left corner, but the size is rt.rect.size in local
		// units, not scaled by parent transforms.
		return new Rect(vCorners[0], new Vector2(rt.rect.size.x, rt.rect.size.y));
	}

	public static int GetPlayedCardPoints()
	{
		// Falls back to 100 when the singleton is not valid or no card is being played.
		if (GameSingleton.IsInstanceValid() && GameSingleton.instance.context.currentCardModel != null)
		{
			return GameSingleton.instance.context.currentCardModel.GetCurrentCellPoints(0);
		}

		return 100;
	}

	public static int IntPow(int nValue, int nPow)
	{
		// Exponentiation by squaring for nPow ≥ 0, with int overflow wrapping unchecked. For 3^5
		// (binary 101), the result is 3, then 3*81 = 243.
		int nResult = 1;
		for (; nPow != 0; nPow >>= 1)
		{
			if ((nPow & 1) == 1)
			{
				nResult *= nValue;
			}
			nValue *= nValue;
		}
		
		return nResult;
	}
	
	public static void LogFade(string sLog)
	{
	}
	
	public static void SetAnimParamInt(Animator animator, string sParamName, int nValue)
	{
		// The parameter is only set when the animator exists, is initialized, is active in the
		// hierarchy and holds a different value. Otherwise the call does nothing.
		if (animator != null && animator.isInitialized && animator.gameObject.activeInHierarchy && animator.GetInteger(sParamName) != nValue)
		{
			animator.SetInteger(sParamName, nValue);
		}
	}
	
	public static void SetAnimParamInt(Animator animator, int nParamHash, int nValue)
	{
		if (animator != null && animator.isInitialized && animator.gameObject.activeInHierarchy && animator.GetInteger(nParamHash) != nValue)
		{
			animator.SetInteger(nParamHash, nValue);
		}
	}

	/// <summary>
	/// Same guard as the other setters; this overload is also an extension method on Animator.
	/// </summary>
	public static void SetAnimParamBool(this Animator animator, string sParamName, bool bValue)
	{
		if (animator != null && animator.isInitialized && animator.gameObject.activeInHierarchy && animator.GetBool(sParamName) != bValue)
		{
			animator.SetBool(sParamName, bValue);
		}
	}

	public static void SetAnimParamBool(Animator animator, int nParamHash, bool bValue)
	{
		if (animator != null && animator.isInitialized && animator.gameObject.activeInHierarchy && animator.GetBool(nParamHash) != bValue)
		{
			animator.SetBool(nParamHash, bValue);
		}
	}

	public static void SetAnimParamTrigger(Animator animator, int nParamHash)
	{
		// Triggers skip the equality check and fire whenever the animator is usable.
		if (animator != null && animator.isInitialized && animator.gameObject.activeInHierarchy)
		{
			animator.SetTrigger(nParamHash);
		}
	}

	public static string GetCardRarityName(GameInventory.Card rarity, bool bPlural)
	{
		// Looks up the localization key for the rarity and plural form, then the localized text.
		string sKey = GameParams.localizationKeys.GetCardRarityLocalizedKey(rarity, bPlural);
		return GameSingleton.instance.langManager.GetString(sKey);
	}

	public static float[] ConvertChestRewardsFromEnumToLogicalOrder(float[] fRewardRates)
	{
		List<float> fRewards = new List<float>();

		// Output slot i takes the input at the enum value of CHEST_REWARD_TYPES[i]. With types
		// [2,0,1], input [a,b,c] becomes [c,a,b].
		for (int i = 0; i < GameConstants.CHEST_REWARD_TYPES.Length; ++i)
		{
			fRewards.Add(fRewardRates[(int)GameConstants.CHEST_REWARD_TYPES[i]]);
		}

		return fRewards.ToArray();
	}

	public static float[] ConvertChestRewardsFromLogicalToEnumOrder(float[] fRewardRates)
	{
		// For each enum value i, finds its position j in CHEST_REWARD_TYPES. A value missing from
		// the list leaves index 0.
		int[] nIndex = new int[GameConstants.CHEST_REWARD_TYPES.Length];
		for (int i = 0; i < nIndex.Length; ++i)
		{
			for (int j = 0; j < GameConstants.CHEST_REWARD_TYPES.Length; ++j)
			{
				if ((int)GameConstants.CHEST_REWARD_TYPES[j] == i)
				{
					nIndex[i] = j;
					break;
				}
			}
		}

		List<float> fRewards = new List<float>();

		// Inverse of the enum-to-logical conversion: with types [2,0,1], [c,a,b] goes back to
		// [a,b,c].
		for (int i = 0; i < nIndex.Length; ++i)
		{
			fRewards.Add(fRewardRates[nIndex[i]]);
		}

		return fRewards.ToArray();
	}

	public static string GetFirstNameDisplay(PlayerRankModel model)
	{
		// A null model gives an empty string. Otherwise the stored name is used, or "Guest_" plus
		// the user id when the name is empty.
		if (model == null)
		{
			return string.Empty;
		}

		if (!string.IsNullOrEmpty(model.sName))
		{
			return SelreniaTools.GetFirstNameDisplay(model.sName);
		}

		return SelreniaTools.GetGuestName(model.nUserId);
	}

	public static string GetFirstNameDisplay(string sFullName)
	{
		if (string.IsNullOrEmpty(sFullName))
		{
			return sFullName;
		}

		string sFN = string.Empty;
		// Keeps the text before the first space; a name without a space is kept whole.
		int nIndex = sFullName.IndexOf(' ');
		if (nIndex >= 0)
		{
			sFN = sFullName.Substring(0, nIndex);
		}
		else
		{
			sFN = sFullName;
		}

		// Names of 12 or more characters are cut to 10 plus "...": "Abcdefghijklm" becomes
		// "Abcdefghij...", while 11 characters stay whole.
		if (sFN.Length >= 12)
		{
			sFN = sFN.Substring(0, 10) + "...";
		}

		return sFN;
	}

	public static string GetGuestName(int nUserId)
	{
		// Guest labels are "Guest_" followed by the numeric id, e.g. "Guest_42".
		return "Guest_" + nUserId;
	}

	public static string GetPlayerScoreText(int nScore)
	{
		// Zero or negative scores show nothing.
		if (nScore <= 0)
		{
			return string.Empty;
		}

		// "N0" adds the current culture's group separators with no decimals, so 1234567 is
		// "1,234,567" in an English culture.
		return nScore.ToString("N0");
	}

	public static string GetRankText(int nRank, bool bEndTextUpperCase)
	{
		string sRank = nRank.ToString();
		// Non-English languages get just the number. If the singleton is invalid, English suffixes
		// are used.
		if (GameSingleton.IsInstanceValid() && GameSingleton.instance.langManager.currentLanguage != lwCountryCode.GetlwCountry(SystemLanguage.English))
		{
			return sRank;
		}

		if (bEndTextUpperCase)
		{
			sRank += "<size=70%>";
		}

		string sEnd;
		// 11, 12 and 13 take "th"; other ranks take their suffix from the last digit, so 22 gives
		// "22nd" and 3 gives "3rd".
		switch (nRank)
		{
		case 11:
		case 12:
		case 13:
		{
			sEnd = "th";
			break;
		}
		default:
		{
			switch (nRank % 10)
			{
			case 1:
			{
				sEnd = "st";
				break;
			}
			case 2:
			{
				sEnd = "nd";
				break;
			}
			case 3:
			{
				sEnd = "rd";
				break;
			}
			default:
			{
				sEnd = "th";
				break;
			}
			}
			break;
		}
		}

		if (bEndTextUpperCase)
		{
			sEnd = sEnd.ToUpper();
		}
		sRank += sEnd;

		// The upper-case form shrinks the suffix with TextMeshPro size tags: 22 becomes
		// "22<size=70%>ND</size>".
		if (bEndTextUpperCase)
		{
			sRank += "</size>";
		}
		return sRank;
	}

	/// <summary>
	/// Gets the int array from xml file
	/// </summary>
	/// <param name="xr">Xml reader</param>
	/// <param name="sAttributeName">Attribute name</param>
	/// <returns>The int array</returns>
	public static int[] ParseXmlIntArray(lwXmlReader xr, string sAttributeName)
	{
		// The attribute holds a JSON array such as "[1,2,3]". A missing attribute defaults to an
		// empty string before deserializing.
		string sValue = xr.GetAttribute(sAttributeName, string.Empty);
		List<object> obj = lwJSON.Deserialize(sValue) as List<object>;
		int[] result = lwDicTools.GetValueListAsIntArray(obj);
		return result;
	}

	/// <summary>
	/// Gets the float array from xml file
	/// </summary>
	/// <param name="xr">Xml reader</param>
	/// <param name="sAttributeName">Attribute name</param>
	/// <returns>The float array</returns>
	public static float[] ParseXmlFloatArray(lwXmlReader xr, string sAttributeName)
	{
		string sValue = xr.GetAttribute(sAttributeName, string.Empty);
		List<object> obj = lwJSON.Deserialize(sValue) as List<object>;
		float[] result = lwDicTools.GetValueListAsFloatArray(obj);
		return result;
	}

	/// <summary>
	/// Parses the xml vec2i array as Vec2i object.
	/// </summary>
	/// <returns>The xml vec2i object.</returns>
	/// <param name="xr">Xml reader</param>
	/// <param name="sAttributeName">Attribute name.</param>
	public static Vec2i ParseXmlVec2i(lwXmlReader xr, string sAttributeName)
	{
		int[] values = ParseXmlIntArray(xr, sAttributeName);
		// Uses the first two values of the array as x and y.
		Vec2i result = new Vec2i(values[0], values[1]);
		return result;
	}

	public static float GetAngleFromDirection(Vector2 vDir, bool bDegree)
	{
		// Atan2 gives radians in (-π, π], measured counter-clockwise from +x: (0,1) gives π/2, or
		// 90 when bDegree is set.
		float fAngle = Mathf.Atan2(vDir.y, vDir.x);
		if (bDegree)
		{
			fAngle *= Mathf.Rad2Deg;
		}
		return fAngle;
	}

	public static Vector2 GetEllipseRadiusFromDirection(float fRadX, float fRadY, Vector2 vDir, bool bDegree)
	{
		// The angle is taken in radians whatever bDegree is.
		float fAngle = GetAngleFromDirection(vDir, false);
		float cos = Mathf.Cos(fAngle);
		float sin = Mathf.Sin(fAngle);
		// Polar form of an axis-aligned ellipse: the returned point lies on its edge in the given
		// direction. With radii 2 and 1, direction (1,0) gives (2,0) and (0,1) gives about (0,1).
		float rad = 1 / Mathf.Sqrt(cos*cos/(fRadX*fRadX) + sin*sin/(fRadY*fRadY));
		return new Vector2(cos * rad, sin * rad);
	}

	public static int GetCellIdWithAngle(int nC, int nW, int nH, GridView.TurningAngle eAngle)
	{
		// Cell ids are row-major. For 90 and 270 the source id is split using nH as the row
		// length, because the source grid is the rotated shape.
		int nNewC = nC;

		if (eAngle != GridView.TurningAngle.NoRotation)
		{
			int nX = 0, nY = 0;
			
			switch (eAngle)
			{
			// nW=3, nH=2, nC=1 gives x=1, y=0, and 1*3 + (3-0-1) = 5.
			case GridView.TurningAngle.Rotation90:
				nX = nC % nH;
				nY = nC / nH;
				nNewC = nX * nW + (nW - nY - 1);
				break;
			case GridView.TurningAngle.Rotation180:
				// 180 degrees reverses both axes: in a 3x2 grid, cell 0 becomes cell 5.
				nX = nC % nW;
				nY = nC / nW;
				nNewC = (nH - nY - 1) * nW + (nW - nX - 1);
				break;
			case GridView.TurningAngle.Rotation270:
				nX = nC % nH;
				nY = nC / nH;
				nNewC = (nH - nX - 1) * nW + nY;
				break;
			}
		}

		return nNewC;
	}

	public static int[] GetSkillRanksFromString(string sText, char cSeparator)
	{
		int[] nSkillRanks = null;
		// Null or empty text gives null. Any other text gives exactly three ranks.
		if (!string.IsNullOrEmpty(sText))
		{
			nSkillRanks = new int[3];
			string[] sSplit = sText.Split(cSeparator);
			// "2/5/1" with '/' gives [2,5,1], and each part that fails to parse becomes 0.
			if (sSplit.Length == 3)
			{
				for (int i = 0; i < 3; ++i)
				{
					nSkillRanks[i] = lwParseTools.ParseIntSafe(sSplit[i], 0);
				}
			}
			else
			{
				// Without exactly three parts, the whole text is parsed once per slot: "4" gives
				// [4,4,4], and unparsable text gives zeros.
				for (int i = 0; i < 3; ++i)
				{
					nSkillRanks[i] = lwParseTools.ParseIntSafe(sText, 0);
				}
			}
		}
		return nSkillRanks;
	}

	public static string GetStringFromSkillRanks(int[] nSkillRanks, string sSeparator)
	{
		string sSkillRanksText = string.Empty;
		// Anything other than a three-element array gives an empty string; otherwise the ranks are
		// joined with sSeparator, e.g. "2/5/1".
		if (nSkillRanks != null && nSkillRanks.Length == 3)
		{
			for (int i = 0; i < 3; ++i)
			{
				sSkillRanksText += (i > 0 ? sSeparator : string.Empty) + nSkillRanks[i];
			}
		}
		return sSkillRanksText;
	}

	public static string ParseStyleInText(string sTxt)
	{
		// Turns "[name]" into "<style=name>" and any "[/...]" into "</style>". "[b]Hi[/b]!"
		// becomes "<style=b>Hi</style>!".
		StringBuilder sb = new StringBuilder();
		string sCurrentStyle = string.Empty;
		for (int i = 0; i < sTxt.Length; ++i)
		{
			if (sTxt[i] == '[')
			{
				++i;
				if (i < sTxt.Length)
				{
					if (sTxt[i] == '/')
					{
						// The closing tag's name is not read; it is skipped using the length of
						// the last opened style name. Closing tags are only consumed correctly
						// when they match the last opened name.
						i += sCurrentStyle.Length + 1;
						sb.Append("</style>");
					}
					else
					{
						// Parse tag
						StringBuilder sbTag = new StringBuilder();
						// Copies up to the ']'; the loop's own increment then steps past it. A '['
						// at the very end of the text is dropped.
						for (; i < sTxt.Length && sTxt[i] != ']'; ++i)
						{
							sbTag.Append(sTxt[i]);
						}
						sCurrentStyle = sbTag.ToString();
						sb.Append("<style=" + sCurrentStyle + ">");
					}
				}
			}
			else
			{
				sb.Append(sTxt[i]);
			}
		}

		return sb.ToString();
	}

	public static string GetRangeString(Vec2i v2iRange)
	{
		// Equal bounds or an upper bound of 0 show one number: (3,3) and (3,0) give "3", while
		// (3,5) gives "3-5".
		if (v2iRange.x == v2iRange.y || v2iRange.y == 0)
		{
			return v2iRange.x.ToString();
		}
		else
		{
			return v2iRange.x + "-" + v2iRange.y;
		}
	}
	#endregion custom_functions
}
