/*
 * Builds one toggle per available language from a prefab keyed by its culture, groups the toggles
 * and preselects the current language. Turning a toggle on switches the language and saves its
 * index. Languages without a prefab are skipped with a warning.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Debug = UnityEngine.Debug;

public class LanguageSelector : UIBehaviour
{
	[SerializeField]
	private PrefabDictionary  m_langPrefabs;

	[SerializeField]
	private LayoutGroup	m_layoutGroup;

	[SerializeField]
	private ToggleGroup m_toggleGroup;

	protected override void Start()
	{
		base.Start();

		lwLanguageManager langManager = GameSingleton.instance.langManager;
		int nMax = langManager.nLanguageCount;
		string sCurrentLanguage = langManager.currentLanguage.m_sLanguageCulture;

		// Switch-off is allowed while toggles are added and preset, then turned off at the end so
		// the group keeps one language selected.
		m_toggleGroup.allowSwitchOff = true;

		for (int i = 0; i < nMax; ++i)
		{
			string sLanguageCulture = langManager[i].m_sLanguageCulture;

			GameObject goPrefab = m_langPrefabs[sLanguageCulture];
			if (goPrefab == null)
			{
				Debug.LogWarning( "No prefab found for language '" + sLanguageCulture + "'.");
				continue;
			}

			GameObject goInstance = GameObject.Instantiate(goPrefab) as GameObject;
			RectTransform tr = goInstance.GetComponent<RectTransform>();
			Toggle uiToggle = goInstance.GetComponentInChildren<Toggle>();

			uiToggle.group = m_toggleGroup;

			// Select after throwing event
			uiToggle.isOn = sLanguageCulture == sCurrentLanguage;
			uiToggle.onValueChanged.AddListener( lwCurry.BindLast<bool, string>(OnLanguageSelected, sLanguageCulture).Invoke );

			tr.SetParent(m_layoutGroup.transform, false);
		}

		m_toggleGroup.allowSwitchOff = false;
	}

	private void OnLanguageSelected(bool bValue, string sLanguageCulture)
	{
		// A group change also turns the previous toggle off. Only the toggle turned on applies its
		// language.
		if (!bValue) return;

		GameSingleton pGame = GameSingleton.instance;
		pGame.langManager.SetLanguage(sLanguageCulture);
		pGame.save.m_nLanguage = pGame.langManager.nCurrentLanguageIndex;
		pGame.Save(GameSave.Context.OnLanguageSelected);
	}

}
