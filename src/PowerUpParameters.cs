/*
 * Abstract base for per-power settings that round-trip through a string. The static Instantiate
 * factory maps a power type to its concrete subclass. GetTooltipText branches on m_ePower, which
 * each subclass constructor sets, and casts this object to that subclass to build localized
 * tooltip text.
 */
using System.Text;
using UnityEngine;

public abstract class PowerUpParameters
{
	/// <summary>
	/// Starts at 0 and is overwritten by each subclass constructor; GetTooltipText relies on it
	/// matching the concrete type.
	/// </summary>
	protected GameEnums.Power m_ePower = 0;

	public abstract string Serialize();
	public abstract void Deserialize(string serializationString);

	protected PowerUpParameters() { }

	public static PowerUpParameters Instantiate(GameEnums.Power powerUp)
	{
		switch(powerUp)
		{
			case GameEnums.Power.Reveal:
				return new PowerUpRevealParameters();
			case GameEnums.Power.Shield:
				return new PowerUpShieldParameters();
			// Any power without a parameters class yields null, so callers must check the result.
			default:
				return null;
		}
	}

	public string GetTooltipText(CardAsset.Quality eQuality, bool bAddSpeed)
	{
		lwLanguageManager langMng = lwSingletonMonoBehaviour<GameSingleton>.instance.langManager;
		string sTooltipText = null;

		if (m_ePower == GameEnums.Power.Reveal)
		{
			PowerUpRevealParameters paramsReveal = this as PowerUpRevealParameters;
			// The unclamped count is read on purpose, because GetCount(true) turns a negative
			// count into 8. A negative stored count, such as -1, selects the Full key, while
			// %COUNT% still receives the clamped total: (8-1)*1+1 = 8.
			bool bFull = paramsReveal.GetCount(false) < 0;
			string sKey = string.Empty;

			switch (paramsReveal.eDirection)
			{
				case PowerUpRevealParameters.Direction.Col:
					sKey = bFull ? GameParams.localizationKeys.brickRevealColumnFull : GameParams.localizationKeys.brickRevealColumn;
					break;
				case PowerUpRevealParameters.Direction.Row:
					sKey = bFull ? GameParams.localizationKeys.brickRevealRowFull : GameParams.localizationKeys.brickRevealRow;
					break;
				case PowerUpRevealParameters.Direction.Random:
					sKey = GameParams.localizationKeys.brickRevealRandom;
					break;
				case PowerUpRevealParameters.Direction.I:
					sKey = GameParams.localizationKeys.brickRevealI;
					break;
				case PowerUpRevealParameters.Direction.H:
					sKey = GameParams.localizationKeys.brickRevealH;
					break;
				case PowerUpRevealParameters.Direction.CrossA:
					sKey = GameParams.localizationKeys.brickRevealCrossA;
					break;
				case PowerUpRevealParameters.Direction.CrossB:
					sKey = GameParams.localizationKeys.brickRevealCrossB;
					break;
				case PowerUpRevealParameters.Direction.DiagA:
					sKey = GameParams.localizationKeys.brickRevealDiagA;
					break;
				case PowerUpRevealParameters.Direction.DiagB:
					sKey = GameParams.localizationKeys.brickRevealDiagB;
					break;
                case PowerUpRevealParameters.Direction.Square:
                    sKey = GameParams.localizationKeys.brickRevealSquare;
                    break;
                default:
					sKey = GameParams.localizationKeys.brickRevealDefault;
					break;
			}
			// %COUNT% becomes the number of unique cells over all loops, not the raw count.
			sTooltipText = langMng.GetString(sKey).Replace("%COUNT%", paramsReveal.GetCellCount().ToString());
		}
		else if (m_ePower == GameEnums.Power.Shield)
		{
			PowerUpShieldParameters paramsShield = this as PowerUpShieldParameters;

			// Exactly one error uses the singular message; any other value uses the plural message
			// with the number inserted.
			if (paramsShield.errorCount == 1)
			{
				sTooltipText = langMng.GetString(GameParams.localizationKeys.brickShieldOneError);
			}
			else
			{
				sTooltipText = langMng.GetString(GameParams.localizationKeys.brickShieldTwoPlusError).Replace("%COUNT%", paramsShield.errorCount.ToString());
			}
		}

		// The result is empty when neither power branch matched or the localized string was empty,
		// and the speed line is only appended to non-empty text.
		if (string.IsNullOrEmpty(sTooltipText))
		{
			return string.Empty;
		}

		if (bAddSpeed)
		{
			sTooltipText = sTooltipText + "\n" + langMng.GetString(GameParams.localizationKeys.brickSpeedMessage);
		}
		return sTooltipText;
	}
}
