/*
 * Plays FMOD Studio sound effects and a single music track on top of lwSoundManager. Each public
 * Play method casts its enum value to an index and passes it to PlaySound. PlaySound builds an
 * event path from BANK_NAMES and EVENT_NAMES, then either reuses an instance that is already
 * playing or starts a self-releasing one. Music goes through SetCurrentAmb and StopCurrentAmb into
 * PlayAmb and StopAmb, which share m_fmodMusic and m_eCurrentAmb. Init must run first; until then
 * play methods return null or do nothing, and volume setters skip.
 */
using UnityEngine;

public class SoundManager : lwSoundManager
{
	/// <summary>
	/// Indexed by Bank ordinal, then by a sound enum ordinal, so the outer order must follow Bank
	/// and each inner array must list its enum's values in the same order. A name added to an enum
	/// but not here at the same position makes PlaySound build another event's path or index past
	/// the end.
	/// </summary>
	private static readonly string[][] EVENT_NAMES = new string[][] {
		new string[] { "BoostAnim", "BoostDroped", "BoostDisppeared", "RevealBoostShapeAndRand", "RevealBoostShape", "RevealBoostRand", "SCBoost", "MultiplierTriggered", "MultiplierPlayed", "MultiplierPlayedEnded", "ShieldTriggered", "ShieldError", "ShieldEnd", "Time" },
		new string[] { "IceBlockDestroyed", "BombCounter", "BombExplode", "BombDiffuse", "GridTurn", "GridTurnReversed", "PatternHalfBroken", "PatternBroken" },
		new string[] { "PtsToPlayerScore", "PtsReachedPlayerScore", "ChestLandVictoryScreen", "Victory", "Lose", "PlayfieldExplode", "SoftCurrencyIncreased", "SoftCurrencyFinished", "ContinueRetry" },
		new string[] { "Play", "GeneralAccept", "GeneralDecline", "PressBtn", "OpenWindow", "CloseWindow", "ShuffleStart", "ShuffleBricksSound1", "ShuffleBricksSound2", "ShuffleEndSoft", "ShuffleEndTutoChest", "ShuffleEndBasicChest", "ShuffleEndStandardChest", "ShuffleEndGoodChest", "ShuffleEndAmazingChest", "ShuffleEndCommonPet", "ShuffleEndRarePet", "ShuffleEndEpicPet", "ShuffleEndLegendaryPet", "ShuffleEndLuckyAnimal", "StorePurchase", "ChestToSlot", "SoftToHeader", "SoftToHeaderEnd", "ExpToHeaderStart", "ExpToHeaderLoop", "ExpToHeaderEnd", "ExpDecreaseStart", "ExpDecreaseLoop", "ExpDecreaseEnd", "LevelUpAppears", "LevelUpIncrease", "LevelUpReward", "ChestOpening", "ChestStandardReward", "ChestCommonCard", "ChestRareCard", "ChestEpicCard", "ChestLengendaryCard", "ColUpgradeBtn", "ColUpgradeAnim", "ColLastUpgrade", "ColFavoriteBtn" },
		new string[] { "Tooltip" },
		new string[] { "Pause", "Resume", "ReturnHome" },
		new string[] { "LastColorMode", "LastColorImpact1", "LastColorImpact2", "LastColorImpact3", "LastColorImpact4", "LastColorImpact5", "ChangeColor", "ColRowComplete1", "ColRowComplete2", "ColRowComplete3", "CellSelect1", "CellSelect2", "CellSelect3", "CellSelect4", "CellSelect5", "CellDraw1", "CellDraw2", "CellDraw3", "CellDraw4", "CellDraw5", "CellDraw6", "CellDraw7", "CellDraw8", "CellMiss", "ColorComplete1", "ColorComplete2", "ColorComplete3", "ScoreIncrease", "ScoreGoalReached", "ScoreGoalReached2", "ScoreGoalReached3", "PositivePopupDisplayed" },
		new string[] { "Ingame1", "Ingame2", "Ingame3", "Main1", "Main2" },
	};

	/// <summary>
	/// Path prefixes in Bank order: PlaySound joins one with a space and an event name, so
	/// Bricks.BombExplode becomes "event:/Bricks BombExplode".
	/// </summary>
	private static readonly string[] BANK_NAMES = new string[] { "Boost", "Bricks", "EndGame", "Menu", "Tutorial", "IngameUI", "Ingame", "Amb" };

	private FMOD.Studio.System m_fmodSystem = null;
	/// <summary>
	/// The only music instance; PlayAmb overwrites it and StopAmb fades whatever it holds at the
	/// time.
	/// </summary>
	private FMOD.Studio.EventInstance m_fmodMusic = null;
	/// <summary>
	/// Amb.Count is the no-ambiance sentinel, set by Init and StopCurrentAmb.
	/// </summary>
	private Amb m_eCurrentAmb = Amb.Count;

	private enum Bank
	{
		Boost,
		Bricks,
		EndGame,
		Menu,
		Tutorial,
		IngameUI,
		Ingame,
		Amb,
		Count
	};

	public enum Ingame {
		LastColorMode,
		LastColorImpact1,
		LastColorImpact2,
		LastColorImpact3,
		LastColorImpact4,
		LastColorImpact5,
		ChangeColor,
		ColRowComplete1,
		ColRowComplete2,
		ColRowComplete3,
		CellSelect1,
		CellSelect2,
		CellSelect3,
		CellSelect4,
		CellSelect5,
		CellDraw1,
		CellDraw2,
		CellDraw3,
		CellDraw4,
		CellDraw5,
		CellDraw6,
		CellDraw7,
		CellDraw8,
		CellMiss,
		ColorComplete1,
		ColorComplete2,
		ColorComplete3,
		ScoreIncrease,
		ScoreGoalReached,
		ScoreGoalReached2,
		ScoreGoalReached3,
		PositivePopupDisplayed,
	};

	public enum Bricks {
		IceBlockDestroyed,
		BombCounter,
		BombExplode,
		BombDiffuse,
		GridTurn,
		GridTurnReversed,
		PatternHalfBroken,
		PatternBroken,
	};

	public enum Boost {
		BoostAnim,
		BoostDroped,
		BoostDisppeared,
		RevealBoostShapeAndRand,
		RevealBoostShape,
		RevealBoostRand,
		SCBoost,
		MultiplierTriggered,
		MultiplierPlayed,
		MultiplierPlayedEnded,
		ShieldTriggered,
		ShieldError,
		ShieldEnd,
		Time
	};

	public enum EndGame {
		PtsToPlayerScore,
		PtsReachedPlayerScore,
		ChestLandVictoryScreen,
		Victory,
		Lose,
		PlayfieldExplode,
		SoftCurrencyIncreased,
		SoftCurrencyFinished,
		ContinueRetry
	};

	public enum Tutorial {
		Tooltip
	};

	public enum Menu {
		Play,
		GeneralAccept,
		GeneralDecline,
		PressBtn,
		OpenWindow,
		CloseWindow,
		ShuffleStart,
		ShuffleBricksSound1,
		ShuffleBricksSound2,
		ShuffleEndSoft,
		ShuffleEndTutoChest,
		ShuffleEndBasicChest,
		ShuffleEndStandardChest,
		ShuffleEndGoodChest,
		ShuffleEndAmazingChest,
		ShuffleEndCommonPet,
		ShuffleEndRarePet,
		ShuffleEndEpicPet,
		ShuffleEndLegendaryPet,
		ShuffleEndLuckyAnimal,
		StorePurchase,
		ChestToSlot,
		SoftToHeader,
		SoftToHeaderEnd,
		ExpToHeaderStart,
		ExpToHeaderLoop,
		ExpToHeaderEnd,
		ExpDecreaseStart,
		ExpDecreaseLoop,
		ExpDecreaseEnd,
		LevelUpAppears,
		LevelUpIncrease,
		LevelUpReward,
		ChestOpening,
		ChestStandardReward,
		ChestCommonCard,
		ChestRareCard,
		ChestEpicCard,
		ChestLengendaryCard,
		ColUpgradeBtn,
		ColUpgradeAnim,
		ColLastUpgrade,
		ColFavoriteBtn
	};

	public enum IngameUI
	{
		Pause,
		Resume,
		ReturnHome
	};

	public enum Amb
	{
		Ingame1,
		Ingame2,
		Ingame3,
		Main1,
		Main2,
		Count
	};


	/// <summary>
	/// Adds an FMOD StudioListener to this object, caches the Studio system that every other FMOD
	/// call here checks for null, and clears the ambiance state.
	/// </summary>
	public void Init()
	{
		lwSingletonMonoBehaviour<lwSoundManager>.SearchInstance();

		gameObject.AddComponent<FMODUnity.StudioListener>();

		m_fmodSystem = FMODUnity.RuntimeManager.StudioSystem;
		m_eCurrentAmb = Amb.Count;
	}

	/// <summary>
	/// Looks the bus up by path on each call; if Init has not run or no bus comes back, the volume
	/// stays as it was.
	/// </summary>
	public void SetVolumeSFX(float fVolume)
	{
		FMOD.Studio.Bus busSFX = null;
		
		if(m_fmodSystem != null)
		{
			m_fmodSystem.getBus("bus:/SFX", out busSFX);
		}
		
		if(busSFX != null)
		{
			busSFX.setVolume(fVolume);
		}
	}
	public void SetVolumeAMB(float fVolume)
	{
		FMOD.Studio.Bus busAMB = null;
		if(m_fmodSystem != null)
		{
			m_fmodSystem.getBus("bus:/AMB", out busAMB);
		}
		
		if(busAMB != null)
		{
			busAMB.setVolume(fVolume);
		}
	}

    /// <summary>
    /// Only changes the volume while the bus's current volume is above zero, so an ambiance muted
    /// with SetVolumeAMB(0) stays muted: a current volume of 0.8 with fVolume 0.3 gives 0.3, while
    /// a current volume of 0 ignores the call.
    /// </summary>
    public void ChangeAmbianceVolume(float fVolume, float fDuration = 2.5f)
    {
        FMOD.Studio.Bus busAMB = null;
        if (m_fmodSystem != null)
        {
            m_fmodSystem.getBus("bus:/AMB", out busAMB);
        }

        if (busAMB != null)
        {
            float fCurrentVolume = 0.0f;
            float fFinal = 0f;
            busAMB.getVolume(out fCurrentVolume, out fFinal);

            if (fCurrentVolume > 0f)
            {
                busAMB.setVolume(fVolume);
            }
        }
    }

	/// <summary>
	/// With bForce true a new instance always starts; with false, PlaySound may return an instance
	/// of the same event that is already playing.
	/// </summary>
	public SoundItem PlayBoost(Boost eSound, bool bLoop = false, bool bForce = true)
	{
		return PlaySound(Bank.Boost, (int)eSound, bLoop, bForce);
	}

	public SoundItem PlayBricks(Bricks eSound, bool bLoop = false, bool bForce = true)
	{
		return PlaySound(Bank.Bricks, (int)eSound, bLoop, bForce);
	}

	public SoundItem PlayEndGame(EndGame eSound, bool bLoop = false, bool bForce = true)
	{
		return PlaySound(Bank.EndGame, (int)eSound, bLoop, bForce);
	}

	public SoundItem PlayMenuUI(Menu eSound, bool bLoop = false, bool bForce = true)
	{
		return PlaySound(Bank.Menu, (int)eSound, bLoop, bForce);
	}
		
	public SoundItem PlayTutorial(Tutorial eSound, bool bLoop = false, bool bForce = true)
	{
		return PlaySound(Bank.Tutorial, (int)eSound, bLoop, bForce);
	}

	public SoundItem PlayInGameUI(IngameUI eSound, bool bLoop = false, bool bForce = true)
	{
		return PlaySound(Bank.IngameUI, (int)eSound, bLoop, bForce);
	}

	public SoundItem PlayIngame(Ingame eSound, bool bLoop = false, bool bForce = true)
	{
		return PlaySound(Bank.Ingame, (int)eSound, bLoop, bForce);
	}

	public SoundItem PlayIngameLastColorImpact()
	{
		// Integer Random.Range excludes its upper bound, hence the +1: LastColorImpact1 is 1 and
		// LastColorImpact5 is 5, so Range(1, 6) yields 1 to 5. The other random helpers below rely
		// on the same pattern and on their variants being consecutive in the enum.
		int nNumExplosion = Random.Range((int)Ingame.LastColorImpact1, (int)Ingame.LastColorImpact5 + 1);
		return PlayIngame((Ingame)nNumExplosion);
	}

	public SoundItem PlayIngameColRowComplete()
	{
		int nNum = Random.Range((int)Ingame.ColRowComplete1, (int)Ingame.ColRowComplete3 + 1);
		return PlayIngame((Ingame)nNum);
	}

	public SoundItem PlayIngameCellSelect()
	{
		int nNum = Random.Range((int)Ingame.CellSelect1, (int)Ingame.CellSelect5 + 1);
		return PlayIngame((Ingame)nNum);
	}

	public SoundItem PlayIngameCellDraw(int nIndex)
	{
		// nIndex counts from CellDraw1 (ordinal 15) with no range check: 0 to 7 give CellDraw1 to
		// CellDraw8, while 8 gives ordinal 23, CellMiss.
		int nNum = (int)Ingame.CellDraw1 + nIndex;
		return PlayIngame((Ingame)nNum);
	}
	public SoundItem PlayIngameColorComplete()
	{
		int nNum = Random.Range((int)Ingame.ColorComplete1, (int)Ingame.ColorComplete3 + 1);
		return PlayIngame((Ingame)nNum);
	}
	public SoundItem PlayBricksSound()
	{
		int nNum = Random.Range((int)Menu.ShuffleBricksSound1, (int)Menu.ShuffleBricksSound2 + 1);
		return PlayMenuUI((Menu)nNum);
	}

	public SoundItem PlayOpeningSequenceChest(CardAsset.Quality eQuality)
	{
		// Common and Rare both play ChestCommonCard, Epic and Legendary both play
		// ChestLengendaryCard, and other values keep the default.
		Menu eSound = Menu.ChestCommonCard;
		switch(eQuality)
		{
		case CardAsset.Quality.Common:		eSound = Menu.ChestCommonCard; break;
		case CardAsset.Quality.Rare:		eSound = Menu.ChestCommonCard; break;
		case CardAsset.Quality.Epic:		eSound = Menu.ChestLengendaryCard; break;
		case CardAsset.Quality.Legendary:	eSound = Menu.ChestLengendaryCard; break;
		}
		return PlayMenuUI(eSound);
	}

	public SoundItem PlayShuffleCard(CardAsset.Quality eRarity = CardAsset.Quality.Common, bool bFavorite = false)
	{
		//show only lucky animal
		if(bFavorite)
		{
			return PlayMenuUI(Menu.ShuffleEndLuckyAnimal);
		}

		// Without the favorite flag, Epic shares the rare pet sound and any unlisted quality keeps
		// the common pet default.
		Menu eSound = Menu.ShuffleEndCommonPet;
		switch(eRarity)
		{
		case CardAsset.Quality.Common:		eSound = Menu.ShuffleEndCommonPet; break;
		case CardAsset.Quality.Rare:		eSound = Menu.ShuffleEndRarePet; break;
		case CardAsset.Quality.Epic:		eSound = Menu.ShuffleEndRarePet; break;
		case CardAsset.Quality.Legendary:	eSound = Menu.ShuffleEndLegendaryPet; break;
		}
		return PlayMenuUI(eSound);
	}

	public SoundItem PlayShuffleChest(GameInventory.Chest eChest)
	{
		// All three bags use the soft-currency ending, Common and Starter share the basic chest
		// ending, and unlisted chest types keep that basic default.
		Menu eSound = Menu.ShuffleEndBasicChest;
		switch(eChest)
		{
		case GameInventory.Chest.Bag:		eSound = Menu.ShuffleEndSoft; break;
		case GameInventory.Chest.Common:	eSound = Menu.ShuffleEndBasicChest; break;
		case GameInventory.Chest.Rare:		eSound = Menu.ShuffleEndStandardChest; break;
		case GameInventory.Chest.Epic:		eSound = Menu.ShuffleEndGoodChest; break;
		case GameInventory.Chest.Legendary:	eSound = Menu.ShuffleEndAmazingChest; break;
		case GameInventory.Chest.Tutorial:	eSound = Menu.ShuffleEndTutoChest; break;
		case GameInventory.Chest.Starter:	eSound = Menu.ShuffleEndBasicChest; break;
		case GameInventory.Chest.Bag2:		eSound = Menu.ShuffleEndSoft; break;
		case GameInventory.Chest.Bag3:		eSound = Menu.ShuffleEndSoft; break;
		}
		return PlayMenuUI(eSound);
	}

	/// <summary>
	/// Acts only when neither main track is current; m_eCurrentAmb then can't be Main1, so the
	/// ternary picks Main1.
	/// </summary>
	public void SetAmbMain(float fFadeInDuration = 0.5f, float fFadeOutDuration = 0.5f)
	{
		if(IsPlayingAmbMain() == false)
		{
			Amb eAmb = (m_eCurrentAmb == Amb.Main1) ? Amb.Main2 : Amb.Main1;
			SetCurrentAmb(eAmb, fFadeInDuration, fFadeOutDuration, false);
		}
	}
	/// <summary>
	/// Unforced, it starts music only when none is current. The random pick among Ingame1 to
	/// Ingame3 can equal the current track, in which case SetCurrentAmb returns early and the music
	/// keeps playing.
	/// </summary>
	public void SetCoreLoopAmbianceSound(bool bForce, float fFadeDuration = 0.25f)
	{
		if(bForce || m_eCurrentAmb == Amb.Count)
		{
			Amb eAmb = (Amb)Random.Range((int)Amb.Ingame1, (int)Amb.Ingame3 + 1);
			SetCurrentAmb(eAmb, 0.75f, 0.75f, true);
		}
	}
		
	/// <summary>
	/// Stopping must come first: StopCurrentAmb reads m_eCurrentAmb before it is reassigned, and
	/// StopAmb fades m_fmodMusic, which PlayAmb then replaces with the new instance.
	/// </summary>
	public void SetCurrentAmb(Amb eAmb, float fFadeIn = 5.0f, float fFadeOut = 2.0f, bool bLoop = true)
	{
		if(eAmb == m_eCurrentAmb)
			return;

		StopCurrentAmb(fFadeOut);
		m_eCurrentAmb = eAmb;
		PlayAmb(eAmb, fFadeIn, bLoop);
	}

	public void StopCurrentAmb(float fFadeDuration = 2.0f)
	{
		// The field is reset to Count before the fade is scheduled, so state reads as no ambiance
		// while the old track fades; with Count already set nothing happens.
		Amb eAmbToDel = m_eCurrentAmb;
		if(m_eCurrentAmb != Amb.Count)
		{
			m_eCurrentAmb = Amb.Count;
			StopAmb(eAmbToDel, fFadeDuration);
		}
	}

	public void StopAmbAll()
	{
		StopCurrentAmb(2.0f);
	}

	//
	// Private
	//

	private void PlayAmb(Amb eAmb, float fFadeDuration, bool bLoop = true)
	{
		if(m_fmodSystem == null)
			return;

		// Ingame1 to Ingame3 share the ingame music event; Main1, Main2 and any other value use
		// the menu event.
		string sPath = "event:/Music Menu";
		switch(eAmb)
		{
		case Amb.Ingame1:
		case Amb.Ingame2:
		case Amb.Ingame3:
			sPath = "event:/Music Ingame";
			break;
		}

		m_fmodMusic = FMODUnity.RuntimeManager.CreateInstance(sPath);
		m_fmodMusic.start();
	}

	private void StopAmb(Amb eAmb, float fFadeDuration)
	{
		if(m_fmodMusic != null)
		{
			FMOD.ChannelGroup channelGroup;
			m_fmodMusic.getChannelGroup(out channelGroup);
			if(channelGroup != null)
			{
				FMOD.System system;
				ulong dspClockStart;
				ulong dspClockEnd;
				ulong dspClock;
				int rate;
				FMOD.SPEAKERMODE speakerMode;
				int speakerModeChannelCount;
				channelGroup.getSystemObject(out system);
				system.getSoftwareFormat(out rate, out speakerMode, out speakerModeChannelCount);
				channelGroup.getDSPClock(out dspClockStart, out dspClock);
				// The fade is scheduled in DSP clock ticks, one per output sample, so seconds
				// times the mixer rate gives its length: at 48000 Hz a 2.0 s fade ends 96000 ticks
				// after now.
				dspClockEnd = dspClockStart + (ulong)Mathf.RoundToInt(rate * fFadeDuration);

				// Ramps from full volume now to silence at dspClockEnd, and with its last argument
				// true, setDelay stops the group's channels at that same tick.
				channelGroup.addFadePoint(dspClockStart, 1.0f);
				channelGroup.addFadePoint(dspClockEnd, 0.0f);
				channelGroup.setDelay(0, dspClockEnd, true);
			}
		}
	}

	private bool IsAmbMain(Amb eAmb)
	{
		return eAmb == Amb.Main1 || eAmb == Amb.Main2;
	}

	private bool IsPlayingAmbMain()
	{
		return IsAmbMain(m_eCurrentAmb);
	}


	private void OnAmbMainEvent(lwAudioSource.SoundCallback eTypeSoundCbk)
	{
		if(eTypeSoundCbk == lwAudioSource.SoundCallback.Callback_Stopped &&
			IsPlayingAmbMain())
		{
			//loop!
			SetAmbMain(0.5f, 0.5f);
		}
	}
		
	/// <summary>
	/// Without Init it returns null. For example, Bank.Menu with index 3 builds "event:/Menu
	/// PressBtn".
	/// </summary>
	private SoundItem PlaySound(Bank eBank, int nIndex, bool bLoop, bool bForce)
	{
		if(m_fmodSystem == null)
			return null;

		string sName = "event:/"+BANK_NAMES[(int)eBank]+" "+EVENT_NAMES[(int)eBank][nIndex];
		FMOD.Studio.EventInstance new_fmodSound = null;

		// Unforced calls scan the event's instances and take the first one in PLAYING state,
		// returning it without restarting it, so the sound is not layered over itself.
		if(!bForce)
		{
			FMOD.Studio.EventDescription description = FMODUnity.RuntimeManager.GetEventDescription(sName);
			if(description != null)
			{
				FMOD.Studio.EventInstance[] instances = null;
				description.getInstanceList(out instances); 
				
				if(instances != null)
				{
					for(int i=0,imax=instances.Length; i<imax; ++i)
					{
						FMOD.Studio.PLAYBACK_STATE state = default(FMOD.Studio.PLAYBACK_STATE);
						instances[i].getPlaybackState(out state);
						if(state == FMOD.Studio.PLAYBACK_STATE.PLAYING)
						{
							//already a playing instance created
							new_fmodSound = instances[i];
							break;
						}
					}
				}
			}
		}

		// The new instance is released right after start: FMOD destroys a released instance once
		// it stops, so one-shots need no cleanup. If creation fails, the SoundItem wraps null
		// rather than the method returning null.
		if(new_fmodSound == null)
		{
			new_fmodSound = FMODUnity.RuntimeManager.CreateInstance(sName);
			if(new_fmodSound != null)
			{
				new_fmodSound.start();
				new_fmodSound.release();
			}
		}

		return new SoundItem(new_fmodSound);
	}
}
