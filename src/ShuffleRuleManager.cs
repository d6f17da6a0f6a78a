/*
 * Picks the next card to deal, and its chest reward rates, by running data-driven rules over a
 * shared RuleContext. LoadDefinitions parses the SHUFFLE_RULES XML and builds one RuleHandler
 * subclass per RULE element; each handler reads its own PARAMS attributes. Apply runs the handlers
 * in load order and skips any whose shuffle mode does not match. Each handler may narrow the
 * context's availableCards list, rescale card weights, or store chest rate overrides and a grid
 * difficulty range in the context. A weighted random draw then picks the card, the stored
 * overrides adjust its chest rates, and the context's grid difficulty values are handed back.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class ShuffleRuleManager : ILoadLevelDesignFile
{
	//
	// Enumerations
	//

	private enum RuleType
	{
		/// <summary>
		/// Each value is matched by name against a RULE element's eRuleType attribute in
		/// ParseXmlRules. A new value also needs a case in that switch and a RuleHandler subclass.
		/// </summary>
		ForceCardRarityAndChestRatesOnGameAbort,
		ForceCardRarityOnConsecutiveAutomaticShuffles,
		ForceCardRarityOnConsecutiveCardRarities,
		ForceCardRarityOnShuffleCounter,
		ForceCardWeightOnLatestUnlockedTiers,
		ForceCardOnFirstShuffles,
		ExcludeCardOnRepeatingCards,
		ExcludeCardsOnRepeatingGridBricks,
		ForceChestRatesOnManualShuffle,
		ForceGridDifficultyWeightOnGridResultHistory,
		ForceCardNeededForQuest,
		
		/// <summary>
		/// Used as the fallback when eRuleType is missing or not recognised. No handler is built
		/// for it, so that RULE element is skipped.
		/// </summary>
		Count
	}
	
	/// <summary>
	/// Parsed from a RULE's eShuffleMode attribute; a missing attribute gives Any. The main Apply
	/// loop compares it with RuleContext.bManualShuffle to decide whether a handler runs.
	/// </summary>
	private enum ShuffleMode
	{
		Manual,
		Automatic,
		Any
	}
	
	/// <summary>
	/// Pairs a card with its draw weight. Weights start at 100 and rules scale them by percentages,
	/// so 100 means an unchanged chance relative to the other cards.
	/// </summary>
	public class WeightedCard
	{
		public CardModel cardModel;
		public int nWeight;
		
		public WeightedCard(CardModel cardModel)
		{
			this.cardModel = cardModel;
			// With every weight at 100 the draw is uniform until a weighting rule changes it.
			// Example: a 50 percent tier weight gives 50 * 100 / 100 = 50.
			this.nWeight = 100;
		}
	}
	
	/// <summary>
	/// nShuffleCount is compared with thresholds in RuleHandler_ForceCardNeededForQuest, which sets
	/// it back to 0 when it forces this card.
	/// </summary>
	public class QuestCardNeeded
	{
		public uint nCardId;
		public int nShuffleCount;
		
		public QuestCardNeeded(uint nCardId)
		{
			this.nCardId = nCardId;
			this.nShuffleCount = 0;
		}
	}

	/// <summary>
	/// Holds both inputs and outputs for one shuffle. The rule handlers read the history and flags,
	/// replace or edit availableCards, and write the chest override and grid difficulty fields. The
	/// main Apply method reads them back after every rule has run.
	/// </summary>
	public class RuleContext
	{
		public bool bManualShuffle;
		public bool bGameAbort;
		public int nLatestUnlockedTierIndex;
		public int nShuffleCounter;
		/// <summary>
		/// Ordered oldest to newest. Handlers read from the end to look at the most recent
		/// shuffles.
		/// </summary>
		public List<ShuffleManager.ShuffleResult> shuffleResults;
		/// <summary>
		/// The candidate pool. Filters replace this reference with a new list, but
		/// RemoveAvailableCard edits whichever list it currently points at. It must still hold at
		/// least one card when the rules finish.
		/// </summary>
		public List<WeightedCard> availableCards;
		public List<QuestCardNeeded> questCardNeededList;
		/// <summary>
		/// Null means no override. These arrays are the split entries from ParseXmlChestRates,
		/// stored by SetChestRateOverrides. When several rules set the same field, the last one to
		/// run wins.
		/// </summary>
		public string[] sLowChestRates;
		public string[] sHighChestRates;
		public Vec2i v2GridDifficultyRange;
		public int nGridDifficultyWeightRate;
		public int nUnlockedCardCount;
	}
	
	//
	// Protected classes
	//

	private class RuleHandler
	{
		/// <summary>
		/// Selects how FilterAvailableCardRarity compares each card's quality with the target. The
		/// comparison uses the enum's underlying integer order.
		/// </summary>
		protected enum FilterMode
		{
			Equal,
			NotEqual,
			LessThan,
			LessThanOrEqual,
			GreaterThan,
			GreaterThanOrEqual
		}

		/// <summary>
		/// Every handler subclass shares this base state and the helpers below. Subclasses override
		/// Read to load PARAMS and Apply to act on the context.
		/// </summary>
		private ShuffleMode m_eShuffleMode = ShuffleMode.Any;
		
		public ShuffleMode eShuffleMode
		{
			get					{ return m_eShuffleMode;	}
			set					{ m_eShuffleMode = value;	}
		}
		
		public virtual void Apply(RuleContext ruleContext)
		{
		}
		
		public virtual void Read(lwXmlReader xr)
		{
		}
		
		public void DebugLog(string sMessage, params object[] oParams)
		{
		}
		
		protected bool CanParse(lwXmlReader xr)
		{
			// Advances the reader and stops at the end of the stream or at the closing RULE tag.
			// This keeps each handler's Read loop inside its own RULE element. When a handler sees
			// several PARAMS elements, single-value handlers keep the last one.
			return xr.Read() &&
				   (xr.NodeType != lwXmlReader.lwXmlNodeType.EndElement || xr.Name != "RULE");
		}
		
		protected bool HasShuffledCardRarity(RuleContext ruleContext, CardAsset.Quality eCardRarity, int nShuffles)
		{
			// Looks only at the most recent nShuffles results. It returns false when the history
			// is shorter than nShuffles or when nShuffles is 0. Example: nShuffles 3 with 10
			// results checks indexes 9, 8 and 7.
			int nTotalShuffleCount = ruleContext.shuffleResults.Count;
			if(nTotalShuffleCount >= nShuffles)
			{
				for(int i=0; i<nShuffles; ++i)
				{
					if(ruleContext.shuffleResults[nTotalShuffleCount - 1 - i].cardModel.eQuality == eCardRarity)
					{
						return true;
					}
				}
			}
			
			return false;
		}
		
		protected bool HasAvailableCardRarity(RuleContext ruleContext, CardAsset.Quality eCardRarity)
		{
			int nAvailableCardCount = ruleContext.availableCards.Count;
			for(int i=0; i<nAvailableCardCount; ++i)
			{
				if(ruleContext.availableCards[i].cardModel.eQuality == eCardRarity)
				{
					return true;
				}
			}
			
			return false;
		}
		
		protected bool HasAvailableCardId(RuleContext ruleContext, uint nCardId)
		{
			int nAvailableCardCount = ruleContext.availableCards.Count;
			for(int i=0; i<nAvailableCardCount; ++i)
			{
				if(ruleContext.availableCards[i].cardModel.GetId() == nCardId)
				{
					return true;
				}
			}
			
			return false;
		}
		
		protected bool FilterAvailableCardRarity(RuleContext ruleContext, CardAsset.Quality eCardRarity, FilterMode eFilterMode)
		{
			// Like every Filter helper, this builds a new list and swaps it in only when at least
			// one card survives. A filter can never empty the pool. The return value says whether
			// the pool changed.
			List<WeightedCard> filteredCards = new List<WeightedCard>();
			
			int nAvailableCardCount = ruleContext.availableCards.Count;
			for(int i=0; i<nAvailableCardCount; ++i)
			{
				WeightedCard weightedCard = ruleContext.availableCards[i];
				
				CardAsset.Quality eFilteredRarity = weightedCard.cardModel.eQuality;
				if((eFilterMode == FilterMode.Equal				&& eFilteredRarity == eCardRarity)				 ||
				   (eFilterMode == FilterMode.NotEqual			&& eFilteredRarity != eCardRarity)				 ||
				   (eFilterMode == FilterMode.LessThan			&& eFilteredRarity <  eCardRarity)				 ||
				   (eFilterMode == FilterMode.LessThanOrEqual	&& eFilteredRarity <= eCardRarity)				 ||
				   (eFilterMode == FilterMode.GreaterThan		&& eFilteredRarity >  eCardRarity)				 ||
				   (eFilterMode == FilterMode.GreaterThanOrEqual&& eFilteredRarity >= eCardRarity))
				{
					filteredCards.Add(weightedCard);
				}
			}
			
			if(filteredCards.Count > 0)
			{
				ruleContext.availableCards = filteredCards;
				return true;
			}
			
			return false;
		}

		protected bool FilterAvailableGridBricks(RuleContext ruleContext, lwEnumFlag<GameEnums.GridBrick> xGridBricksToExclude)
		{
			lwEnumFlag<GameEnums.GridBrick> xNoBricksToExclude = new lwEnumFlag<GameEnums.GridBrick>();
			// An empty flag set means there is nothing to exclude, so the pool is left as it is
			// and false is returned.
			if(xGridBricksToExclude != xNoBricksToExclude)
			{
				List<WeightedCard> filteredCards = new List<WeightedCard>();
				
				int nAvailableCardCount = ruleContext.availableCards.Count;
				for(int i=0; i<nAvailableCardCount; ++i)
				{
					WeightedCard weightedCard = ruleContext.availableCards[i];

					// Keeps only cards that share no grid brick flag with the exclusion set.
					// Example: excluding {A} removes a card with bricks {A,B} and keeps one with
					// {B}.
					if((xGridBricksToExclude & weightedCard.cardModel.GetGridBrickFlags()) == xNoBricksToExclude)
					{
						filteredCards.Add(weightedCard);
					}					
				}
				
				if(filteredCards.Count > 0)
				{
					ruleContext.availableCards = filteredCards;
					return true;
				}
			}

			return false;
		}

		protected bool FilterAvailableCardShuffleCounters(RuleContext ruleContext, int[] nShuffleCounters)
		{
			List<WeightedCard> filteredCards = new List<WeightedCard>();
			
			int nAvailableCardCount = ruleContext.availableCards.Count;
			for(int i=0; i<nAvailableCardCount; ++i)
			{
				WeightedCard weightedCard = ruleContext.availableCards[i];
				
				// The threshold array is indexed by the quality's integer value, so it must have
				// an entry for every quality value. A threshold of -1 or below drops every card of
				// that quality. Otherwise a card stays only if its own shuffle counter is at or
				// below the threshold.
				int nShuffleCounterForThisCard = nShuffleCounters[(int)weightedCard.cardModel.eQuality];
				if(nShuffleCounterForThisCard >= 0					&&
				   weightedCard.cardModel.nShuffleCounter <= nShuffleCounterForThisCard)
				{
					filteredCards.Add(weightedCard);
				}
			}
			
			if(filteredCards.Count > 0)
			{
				ruleContext.availableCards = filteredCards;
				return true;
			}
			
			return false;
		}

		protected bool FilterAvailableCardPlayed(RuleContext ruleContext, bool bPlayed)
		{
			List<WeightedCard> filteredCards = new List<WeightedCard>();
			
			int nAvailableCardCount = ruleContext.availableCards.Count;
			for(int i=0; i<nAvailableCardCount; ++i)
			{
				WeightedCard weightedCard = ruleContext.availableCards[i];
				
				long nScoreCumul = weightedCard.cardModel.levelStats.m_nScoreCumul;
				// A card counts as played when its cumulative score is nonzero. bPlayed false
				// keeps only cards whose score is still 0.
				if((nScoreCumul != 0 && bPlayed) || (nScoreCumul == 0 && !bPlayed))
				{
					filteredCards.Add(weightedCard);
				}
			}
			
			if(filteredCards.Count > 0)
			{
				ruleContext.availableCards = filteredCards;
				return true;
			}
			
			return false;
		}

		protected bool FilterAvailableCardTier(RuleContext ruleContext, int nTierIndex)
		{
			List<WeightedCard> filteredCards = new List<WeightedCard>();
			
			int nAvailableCardCount = ruleContext.availableCards.Count;
			for(int i=0; i<nAvailableCardCount; ++i)
			{
				WeightedCard weightedCard = ruleContext.availableCards[i];

				if(weightedCard.cardModel.nTierIndex == nTierIndex)
				{
					filteredCards.Add(weightedCard);
				}
			}
			
			if(filteredCards.Count > 0)
			{
				ruleContext.availableCards = filteredCards;
				return true;
			}
			
			return false;
		}

		protected bool FilterAvailableCardId(RuleContext ruleContext, uint nCardId, FilterMode eFilterMode)
		{
			List<WeightedCard> filteredCards = new List<WeightedCard>();
			
			int nAvailableCardCount = ruleContext.availableCards.Count;
			for(int i=0; i<nAvailableCardCount; ++i)
			{
				WeightedCard weightedCard = ruleContext.availableCards[i];

				uint nFilteredCardId = weightedCard.cardModel.GetId();
				// Only Equal and NotEqual are handled here. Any other mode matches no card, so the
				// pool is left as it is and false is returned.
				if((eFilterMode == FilterMode.Equal		&& nFilteredCardId == nCardId)	||
				   (eFilterMode == FilterMode.NotEqual	&& nFilteredCardId != nCardId))
				{
					filteredCards.Add(weightedCard);
				}
			}
			
			if(filteredCards.Count > 0)
			{
				ruleContext.availableCards = filteredCards;
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// Unlike the filters, this removes the card from the current list in place. It can empty
		/// the list if that card was the only one, so callers check the count first.
		/// </summary>
		protected bool RemoveAvailableCard(RuleContext ruleContext, CardModel cardModel)
		{
			int nAvailableCardCount = ruleContext.availableCards.Count;
			for(int i=0; i<nAvailableCardCount; ++i)
			{
				WeightedCard weightedCard = ruleContext.availableCards[i];
				if(weightedCard.cardModel == cardModel)
				{
					// The method returns right after Remove, so the loop never reads past the
					// shortened list.
					ruleContext.availableCards.Remove(weightedCard);
					return true;
				}
			}
			
			return false;
		}

		protected void SetChestRateOverrides(RuleContext ruleContext, bool bLowToHigh, string[] sOverrides)
		{
			// Sets chest rates to be overriden:
			if(bLowToHigh)
			{
				// bLowToHigh picks the slot, and the main Apply applies the low slot before the
				// high one. Each slot holds only one override array, so a later rule replaces an
				// earlier one.
				ruleContext.sLowChestRates = sOverrides;
			}
			else
			{
				ruleContext.sHighChestRates = sOverrides;
			}
		}
	}
	
	//
	// RuleHandler derived classes
	//
		
	/*
		Force card rarity and chest rates on game abort:
	*/
	private class RuleHandler_ForceCardRarityAndChestRatesOnGameAbort : RuleHandler
	{
		/// <summary>
		/// Upper bound for the rarity on an aborted game. LessThanOrEqual keeps this rarity and
		/// every lower-valued one.
		/// </summary>
		private CardAsset.Quality m_eCardRarity;
		
		private bool m_bChestRateLowToHigh;
		private string[] m_sChestRateOverrides;
		
		/// <summary>
		/// Both effects apply only when bGameAbort is set. The rarity filter leaves the pool as it
		/// is when no card is at or below the rarity, but the chest overrides are still stored.
		/// </summary>
		public override void Apply(RuleContext ruleContext)
		{
			// If game aborted: 
			if(ruleContext.bGameAbort)
			{
				// Enforce card rarity:
				FilterAvailableCardRarity(ruleContext, m_eCardRarity, FilterMode.LessThanOrEqual);
				
				// Enforce chest rates:
				SetChestRateOverrides(ruleContext, m_bChestRateLowToHigh, m_sChestRateOverrides);
			}
		}

		public override void Read(lwXmlReader xr)
		{
			while(CanParse(xr))
			{
				if(xr.Name == "PARAMS")
				{
					m_eCardRarity = xr.GetAttributeEnum<CardAsset.Quality>("eCardRarity", CardAsset.Quality.Common);

					m_bChestRateLowToHigh = xr.GetAttributeBool("bChestRateLowToHigh", false);
					// A missing or non-bracketed nChestRates attribute gives null, which means no
					// chest override.
					m_sChestRateOverrides = ParseXmlChestRates(xr.GetAttribute("nChestRates", string.Empty));
				}
			}
		}
	}
	
	/*
		Force card rarity on consecutive automatic shuffles:
	*/
	private class RuleHandler_ForceCardRarityOnConsecutiveAutomaticShuffles : RuleHandler
	{
		/// <summary>
		/// One band of the rule. When the current run of automatic shuffles falls inside
		/// v2ShufflesRange (both ends inclusive), nCardRarityRates gives a percentage chance for
		/// each rarity index.
		/// </summary>
		private class Item
		{
			// Public interface:
			
			public Vec2i v2ShufflesRange;
			public int[] nCardRarityRates;
			
			public bool bChestRateLowToHigh;
			public string[] sChestRateOverrides;

			// Public methods:
			
			public Item(lwXmlReader xr)
			{
				this.v2ShufflesRange          = SelreniaTools.ParseXmlVec2i(xr, "nShufflesRange");
				this.nCardRarityRates         = SelreniaTools.ParseXmlIntArray(xr, "nCardRarityRates");
				
				this.bChestRateLowToHigh      = xr.GetAttributeBool("bChestRateLowToHigh", false);
				this.sChestRateOverrides      = ParseXmlChestRates(xr.GetAttribute("nChestRates", string.Empty));
			}
		}

		private List<Item> m_items = new List<Item>();
		
		public override void Apply(RuleContext ruleContext)
		{
			// Counts the trailing automatic shuffles, newest first, and stops at the most recent
			// manual one. Example: history manual, auto, auto, auto gives 3. An empty history
			// gives 0.
			int nConsecutiveShuffles = 0;
			
			int nTotalShuffleCount = ruleContext.shuffleResults.Count;
			for(int i = nTotalShuffleCount - 1; i >= 0; --i)
			{
				if(ruleContext.shuffleResults[i].bManualShuffle)
				{
					break;
				}
				else
				{
					nConsecutiveShuffles++;
				}
			}
			
			int nItemCount = m_items.Count;
			for(int i=0; i<nItemCount; ++i)
			{
				Item item = m_items[i];
				// Only the first item whose range contains the count is used. The break below runs
				// even when no rarity was forced, so later items are never tried.
				if(nConsecutiveShuffles >= item.v2ShufflesRange.x && nConsecutiveShuffles <= item.v2ShufflesRange.y)
				{
					// The draw is in 0..99. Subtracting each rarity rate and stopping below 0
					// gives each index exactly its rate. Example: rates [60,30,10] and a draw of
					// 70 give index 1.
					int nRandomRate = UnityEngine.Random.Range(0, 100);
					
					// If the rates add up to less than 100, a high draw never goes below zero and
					// no rarity is forced. Index j is cast straight to the quality enum, so the
					// position in the array is the quality value.
					int nCardRarityCount = item.nCardRarityRates.Length;
					for(int j=0; j<nCardRarityCount; ++j)
					{
						nRandomRate -= item.nCardRarityRates[j];
						if(nRandomRate < 0)
						{
							// Rule applies:
							// -------------

							// Convert index to CardAsset.Quality:
							CardAsset.Quality eCardRarity = (CardAsset.Quality)j;
							
							// If the drawn rarity has no available card, the walk continues to the
							// next rarity with a negative remainder, so the first higher
							// rarity index that is available gets forced.
							if(HasAvailableCardRarity(ruleContext, eCardRarity))
							{
								// The chest override is stored only when a rarity was actually
								// forced, that is, when the drawn or next higher available rarity
								// exists in the pool.
								FilterAvailableCardRarity(ruleContext, eCardRarity, FilterMode.Equal);
								
								SetChestRateOverrides(ruleContext, item.bChestRateLowToHigh, item.sChestRateOverrides);

								break;
							}
						}
					}
					
					break;
				}
			}
		}
		
		public override void Read(lwXmlReader xr)
		{
			m_items.Clear();
			
			while(CanParse(xr))
			{
				if(xr.Name == "PARAMS")
				{
					m_items.Add(new Item(xr));
				}
			}
		}
	}

	/*
		Force card rarity on consecutive card rarities:
    */
	private class RuleHandler_ForceCardRarityOnConsecutiveCardRarities : RuleHandler
	{
		/// <summary>
		/// Forces eCardRarity when none of the last nConsecutiveShuffles results had that rarity.
		/// </summary>
		private class Item
		{
			public int							nConsecutiveShuffles;
			public CardAsset.Quality			eCardRarity;

			// Public methods:
			
			public Item(lwXmlReader xr)
			{
				this.nConsecutiveShuffles				= xr.GetAttributeInt("nConsecutiveShuffles", 0);
				this.eCardRarity						= xr.GetAttributeEnum<CardAsset.Quality>("eCardRarity", CardAsset.Quality.Common);
			}
		}

		private List<Item> m_items = new List<Item>();

		public override void Apply(RuleContext ruleContext)
		{
			int nItemCount = m_items.Count;
			for(int i=0; i<nItemCount; ++i)
			{
				Item item = m_items[i];
				
				// Example: nConsecutiveShuffles 5 applies once the history holds at least 5
				// results. If none of the newest five had the item's rarity and the pool has some,
				// the pool is narrowed to that rarity.
				if(ruleContext.shuffleResults.Count >= item.nConsecutiveShuffles)
				{
					if(!HasShuffledCardRarity(ruleContext, item.eCardRarity, item.nConsecutiveShuffles))
					{
						if(HasAvailableCardRarity(ruleContext, item.eCardRarity))
						{
							FilterAvailableCardRarity(ruleContext, item.eCardRarity, FilterMode.Equal);

							// The first item that forces a rarity ends the rule, so items earlier
							// in the XML take priority.
							break;
						}
					}
				}
			}
		}
		
		public override void Read(lwXmlReader xr)
		{
			m_items.Clear();

			while(CanParse(xr))
			{
				if(xr.Name == "PARAMS")
				{
					m_items.Add(new Item(xr));
				}
			}
		}
	}
	
	/*
		Force card rarity in shuffle counters:
	*/
	private class RuleHandler_ForceCardRarityOnShuffleCounter : RuleHandler
	{
		/// <summary>
		/// Gives, per rarity, a random inclusive range that is subtracted from the global shuffle
		/// counter. The manual or automatic range is chosen from the current shuffle type.
		/// </summary>
		private class Item
		{
			// Public interface:

			public Vec2i v2AutomaticShuffleCounterRandom;
			public Vec2i v2ManualShuffleCounterRandom;
			public CardAsset.Quality eCardRarity;

			// Public methods:
			
			public Item(lwXmlReader xr)
			{
				this.v2AutomaticShuffleCounterRandom	= SelreniaTools.ParseXmlVec2i(xr, "nAutomaticShuffleCounterRandom");
				this.v2ManualShuffleCounterRandom		= SelreniaTools.ParseXmlVec2i(xr, "nManualShuffleCounterRandom");
				this.eCardRarity						= xr.GetAttributeEnum<CardAsset.Quality>("eCardRarity", CardAsset.Quality.Common);
			}
		}
		
		private List<Item> m_items = new List<Item>();
		
		public override void Apply(RuleContext ruleContext)
		{
			// Sizing by the enum's value count assumes the quality values run 0..count-1, as the
			// index casts below require.
			int nCardQualityCount = Enum.GetValues(typeof(CardAsset.Quality)).Length;
			int[] nShuffleCounters = new int[nCardQualityCount];
			
			for(int i=0; i<nCardQualityCount; ++i)
			{
				// -1 is the exclusion marker that FilterAvailableCardShuffleCounters checks for.
				// Rarities without an item keep it, so their cards are filtered out unless that
				// would empty the pool.
				nShuffleCounters[i] = -1;
			}
			
			// Collect all cards that shouldn't be awarded but having a shuffle counter too high,
			// and lead flow to award the lowest retained shuffle counter card rarity:

			int nItemCount = m_items.Count;
			for(int i=0; i<nItemCount; ++i)
			{
				Item item = m_items[i];
				Vec2i v2ShuffleCounterRange = ruleContext.bManualShuffle ? item.v2ManualShuffleCounterRandom : item.v2AutomaticShuffleCounterRandom;
				// Random.Range with int arguments excludes its maximum, so the +1 makes y
				// inclusive. Example: counter 20 and range (3,5) drawing 4 gives threshold 16,
				// which keeps a card of that rarity whose counter is 15 and drops one at 17. If
				// two items share a rarity, the later one's threshold wins.
				nShuffleCounters[(int)item.eCardRarity] = ruleContext.nShuffleCounter - UnityEngine.Random.Range(v2ShuffleCounterRange.x, v2ShuffleCounterRange.y + 1);
			}
			
			FilterAvailableCardShuffleCounters(ruleContext, nShuffleCounters);
		}
		
		public override void Read(lwXmlReader xr)
		{
			m_items.Clear();
			
			while(CanParse(xr))
			{
				if(xr.Name == "PARAMS")
				{
					m_items.Add(new Item(xr));
				}
			}
		}
	}

	/*
		Force card weight on latest unlocked tiers:
	*/
	private class RuleHandler_ForceCardWeightOnLatestUnlockedTiers : RuleHandler
	{
		/// <summary>
		/// Percent factors indexed by how many tiers a card sits below the latest unlocked tier.
		/// Index 0 is the latest tier itself.
		/// </summary>
		private int[] m_nAutomaticShuffleCardWeights;
		private int[] m_nManualShuffleCardWeights;

		public override void Read(lwXmlReader xr)
		{
			while(CanParse(xr))
			{
				if(xr.Name == "PARAMS")
				{
					this.m_nAutomaticShuffleCardWeights = SelreniaTools.ParseXmlIntArray(xr, "nAutomaticShuffleCardWeights");
					this.m_nManualShuffleCardWeights = SelreniaTools.ParseXmlIntArray(xr, "nManualShuffleCardWeights");
				}
			}
		}
		
		public override void Apply(RuleContext ruleContext)
		{
			int[] nTierWeights = ruleContext.bManualShuffle ? m_nManualShuffleCardWeights : m_nAutomaticShuffleCardWeights;
			
			// Adjust card weights from latest tier to previous:
			int nAvailableCardCount = ruleContext.availableCards.Count;
			for(int i=0; i<nAvailableCardCount; ++i)
			{
				WeightedCard weightedCard = ruleContext.availableCards[i];

				// Find weight depending on tier of the card - but only if there's enough weight rates...
				int nTierIndexDelta = ruleContext.nLatestUnlockedTierIndex - weightedCard.cardModel.nTierIndex;
				// Cards from tiers above the latest unlocked one, or further back than the array
				// reaches, keep their weight. Example: latest tier 4, card tier 3, weights
				// [100,50] gives delta 1, so weight 100 becomes 50 * 100 / 100 = 50.
				if(nTierIndexDelta >= 0 && nTierIndexDelta < nTierWeights.Length)
				{
					// Integer arithmetic truncates, so small weights scaled by small rates can
					// fall to 0. A card with weight 0 is never drawn unless the whole pool weighs
					// 0.
					weightedCard.nWeight = nTierWeights[nTierIndexDelta] * weightedCard.nWeight / 100;
				}
			}
		}
	}
	
	/*
		Force card on first shuffles:
	*/
	private class RuleHandler_ForceCardOnFirstShuffles : RuleHandler
	{
		/// <summary>
		/// Selects which filter an item applies. The meaning of sFilterParams depends on it.
		/// </summary>
		private enum FilterMethod
		{
			CardNeverPlayed,
			CardFromTier,
			CardFromRarity,

			Count
		}

		private class Item
		{
			// Public interface:

			public int nFirstShuffleCounter;
			
			public FilterMethod eFilterMethod;
			public string sFilterParams;
			
			// Public methods:
			
			public Item(lwXmlReader xr)
			{
				this.nFirstShuffleCounter            = xr.GetAttributeInt("nFirstShuffleCounter", 0);
				
				// A missing or unknown eFilterMethod gives Count, which matches no case in Apply,
				// so that item never filters.
				this.eFilterMethod                   = xr.GetAttributeEnum<FilterMethod>("eFilterMethod", FilterMethod.Count);
				this.sFilterParams                   = xr.GetAttribute("sFilterParams");
			}
		}
		
		private List<Item> m_items = new List<Item>();
		
		public override void Apply(RuleContext ruleContext)
		{
			int nItemCount = m_items.Count;
			for(int i=0; i<nItemCount; ++i)
			{
				Item item = m_items[i];
				// Matches only when the global shuffle counter equals the item's value exactly.
				// Each item fires on one specific shuffle.
				if(item.nFirstShuffleCounter == ruleContext.nShuffleCounter)
				{
					bool bFilteredCards = false;
					switch(item.eFilterMethod)
					{
						case FilterMethod.CardNeverPlayed:
							bFilteredCards = FilterAvailableCardPlayed(ruleContext, false);
							break;

						case FilterMethod.CardFromTier:
							// For CardFromTier, sFilterParams holds a tier index.
							int nTierIndex = lwParseTools.ParseIntSafe(item.sFilterParams, 0); // Zero if invalid...
							bFilteredCards = FilterAvailableCardTier(ruleContext, nTierIndex);
							break;
							
						case FilterMethod.CardFromRarity:
							// For CardFromRarity, sFilterParams holds a quality name.
							CardAsset.Quality eCardRarity = lwParseTools.ParseEnumSafe<CardAsset.Quality>(item.sFilterParams, CardAsset.Quality.Common); // Common rarity if invalid
							bFilteredCards = FilterAvailableCardRarity(ruleContext, eCardRarity, FilterMode.Equal);
							break;
					}
					
					// If the filter left the pool as it was, because no card matched, later items
					// with the same counter get their turn.
					if(bFilteredCards)
					{
						break;
					}
				}
			}
		}
		
		public override void Read(lwXmlReader xr)
		{
			m_items.Clear();
			
			while(CanParse(xr))
			{
				if(xr.Name == "PARAMS")
				{
					m_items.Add(new Item(xr));
				}
			}
		}
	}
	
	/*
		Exclude card on repeating cards:
	*/
	private class RuleHandler_ExcludeCardOnRepeatingCards : RuleHandler
	{
		/// <summary>
		/// Percent chance, 0 to 100, used on manual shuffles. The automatic rates are indexed by
		/// the latest unlocked tier, and a tier beyond the array gives rate 0, which means no
		/// exclusion.
		/// </summary>
		private int m_nManualShuffleRate;
		private int[] m_nAutomaticShuffleRates;

		public override void Apply(RuleContext ruleContext)
		{
			int nRate = 0;
			
			if(ruleContext.bManualShuffle)
			{
				nRate = m_nManualShuffleRate;
			}
			else if(ruleContext.nLatestUnlockedTierIndex < m_nAutomaticShuffleRates.Length)
			{
				nRate = m_nAutomaticShuffleRates[ruleContext.nLatestUnlockedTierIndex];
			}
			
			// The rate is a percentage: a draw in 0..99 below the rate removes the previously
			// dealt card from the pool, unless the pool holds only one card.
			if(UnityEngine.Random.Range(0, 100) < nRate)
			{
				int nTotalShuffleCount = ruleContext.shuffleResults.Count;
				// The second check keeps the pool from being emptied when the last dealt card is
				// the only candidate. If the last card is no longer in the pool, nothing is
				// removed.
				if(nTotalShuffleCount > 0 && ruleContext.availableCards.Count > 1)
				{
					CardModel lastCardModel = ruleContext.shuffleResults[nTotalShuffleCount - 1].cardModel;
					RemoveAvailableCard(ruleContext, lastCardModel);
				}
			}
		}
		
		public override void Read(lwXmlReader xr)
		{
			while(CanParse(xr))
			{
				if(xr.Name == "PARAMS")
				{
					this.m_nManualShuffleRate = xr.GetAttributeInt("nManualShuffleRate", 0);
					this.m_nAutomaticShuffleRates = SelreniaTools.ParseXmlIntArray(xr, "nAutomaticShuffleRates");
				}
			}
		}
	}
	
	/// <summary>
	/// Excludes cards that would repeat a grid brick present in every one of the last
	/// m_nConsecutiveShuffles dealt cards.
	/// </summary>
	private class RuleHandler_ExcludeCardsOnRepeatingGridBricks : RuleHandler
	{
		private int m_nConsecutiveShuffles;

		public override void Read(lwXmlReader xr)
		{
			while(CanParse(xr))
			{
				if(xr.Name == "PARAMS")
				{
					this.m_nConsecutiveShuffles = xr.GetAttributeInt("nConsecutiveShuffles", 0);
				}
			}
		}
		
		public override void Apply(RuleContext ruleContext)
		{
			int nTotalShuffleCount = ruleContext.shuffleResults.Count;
			// Example: with 2 consecutive shuffles, when the last two cards have bricks {A,B} and
			// {B,C}, the intersection is {B}. Cards containing B are then dropped, unless that
			// would empty the pool.
			if(nTotalShuffleCount >= m_nConsecutiveShuffles)
			{
				lwEnumFlag<GameEnums.GridBrick> xGridBricksToExclude = null;
				
				for(int i=0; i<m_nConsecutiveShuffles; ++i)
				{
					lwEnumFlag<GameEnums.GridBrick> xGridBricks = ruleContext.shuffleResults[nTotalShuffleCount - 1 - i].cardModel.GetGridBrickFlags();
					if(xGridBricksToExclude == null)
					{
						xGridBricksToExclude = xGridBricks;
					}
					else
					{
						// Each step narrows the set to the bricks that every card examined so far
						// has in common.
						xGridBricksToExclude &= xGridBricks;
					}
				}
				
				FilterAvailableGridBricks(ruleContext, xGridBricksToExclude);
			}
		}
	}

	/*
		Force chest rates on manual shuffle:
	*/
	private class RuleHandler_ForceChestRatesOnManualShuffle : RuleHandler
	{
		/// <summary>
		/// Same override format as the abort rule. It is stored only on manual shuffles, and a
		/// later rule writing the same slot replaces it.
		/// </summary>
		private bool m_bChestRateLowToHigh;
		private string[] m_sChestRateOverrides;

		public override void Read(lwXmlReader xr)
		{
			while(CanParse(xr))
			{
				if(xr.Name == "PARAMS")
				{
					m_bChestRateLowToHigh = xr.GetAttributeBool("bChestRateLowToHigh", false);
					m_sChestRateOverrides = ParseXmlChestRates(xr.GetAttribute("nChestRates", string.Empty));
				}
			}
		}
		
		public override void Apply(RuleContext ruleContext)
		{
			// If manual shuffle: 
			if(ruleContext.bManualShuffle)
			{
				// Enforce chest rates:
				SetChestRateOverrides(ruleContext, m_bChestRateLowToHigh, m_sChestRateOverrides);
			}
		}
	}
	
	/// <summary>
	/// Learns a difficulty band from recent wins and losses and reweights cards whose difficulty
	/// overlaps it. The band and a weight rate are also passed out through the context.
	/// </summary>
	private class RuleHandler_ForceGridDifficultyWeightOnGridResultHistory : RuleHandler
	{
		private int m_nGridResultHistorySizeMin;
		private int m_nGridResultHistorySizeMax;
		private int m_nCardWeightRate;
		private int m_nGridDifficultyWeightRate;
		/// <summary>
		/// Percent of the gap between the two medians that is trimmed from each side of the band.
		/// </summary>
		private int m_nGridDifficultyRangeMargin;
		
		public override void Read(lwXmlReader xr)
		{
			while(CanParse(xr))
			{
				if(xr.Name == "PARAMS")
				{
					m_nGridResultHistorySizeMin = xr.GetAttributeInt("nGridResultHistorySizeMin", 0);
					m_nGridResultHistorySizeMax = xr.GetAttributeInt("nGridResultHistorySizeMax", 0);
					m_nCardWeightRate = xr.GetAttributeInt("nCardWeightRate", 0);
					m_nGridDifficultyWeightRate = xr.GetAttributeInt("nGridDifficultyWeightRate", 0);
					m_nGridDifficultyRangeMargin = xr.GetAttributeInt("nGridDifficultyRangeMargin", 0);
				}
			}
		}

		public override void Apply(RuleContext ruleContext)
		{
			int nAggregatedShuffleCount = ruleContext.shuffleResults.Count;
			// The full history must hold at least the minimum size before anything is computed.
			if(nAggregatedShuffleCount >= m_nGridResultHistorySizeMin)
			{
				// Compute grid result history size
				
				int nResultedGridCount = 0;
				// GameResult.Count marks a shuffle with no recorded game result, so such entries
				// do not count toward the history size.
				for(int i=0; i<nAggregatedShuffleCount; ++i)
				{
					GameContext.GameResult eGameResult = ruleContext.shuffleResults[i].eGameResult;
					if(eGameResult != GameContext.GameResult.Count)
					{
						nResultedGridCount++;
					}
				}
				
				// Example: min 5, max 10 and 14 resulted grids gives a history size of 10. With
				// only 7 it is 7.
				int nHistorySize = Mathf.Clamp(nResultedGridCount, m_nGridResultHistorySizeMin, m_nGridResultHistorySizeMax);
				
				// Compute won and lost grid counts
				
				List<int> WonGrids = new List<int>();
				List<int> LostGrids = new List<int>();
				bool bHistoryFull = false;
				
				for(int i=0; i<nAggregatedShuffleCount; ++i)
				{
					// Walks from the newest result back. Wins and losses go to separate lists
					// until the combined count reaches nHistorySize.
					ShuffleManager.ShuffleResult shuffleResult = ruleContext.shuffleResults[nAggregatedShuffleCount - 1 - i];

					if(shuffleResult.eGameResult == GameContext.GameResult.Win)
					{
						WonGrids.Add(shuffleResult.nGridDifficulty);
					}
					else if(shuffleResult.eGameResult != GameContext.GameResult.Count)
					{
						LostGrids.Add(shuffleResult.nGridDifficulty);
					}
					
					if(WonGrids.Count + LostGrids.Count >= nHistorySize)
					{
						bHistoryFull = true;
						break;
					}
				}
				
				// The rule does nothing when the walk ran out of results before reaching the
				// history size.
				if(bHistoryFull)
				{
					// Compute range lower bound and range upper bound
					// (The 2 bounds can be identical)
					
					int nRangeLowerBound = ComputeMedian(WonGrids, 0);
					// The median of won difficulties becomes the lower bound and the median of
					// lost difficulties the upper bound. An empty list gives 0, which the checks
					// below treat as an open side.
					int nRangeUpperBound = ComputeMedian(LostGrids, 0);
					
					if(nRangeLowerBound != 0 && nRangeUpperBound != 0)
					{
						int nRangeBoundDiff = nRangeUpperBound - nRangeLowerBound;
						if(nRangeBoundDiff > 0)
						{
							// Example: lower 10, upper 20 and a margin of 20 give diff 10 and
							// margin 2, so the band becomes 12..18.
							int nRangeMargin = nRangeBoundDiff * m_nGridDifficultyRangeMargin / 100;
							nRangeLowerBound += nRangeMargin;
							nRangeUpperBound -= nRangeMargin;
						}
					}
					
					// The band is used when it is proper, or when either side is open (0). Equal
					// or inverted nonzero bounds leave both the context and the weights untouched.
					if(nRangeLowerBound < nRangeUpperBound || nRangeLowerBound == 0 || nRangeUpperBound == 0)
					{
						ruleContext.v2GridDifficultyRange = new Vec2i(nRangeLowerBound, nRangeUpperBound);
						ruleContext.nGridDifficultyWeightRate = m_nGridDifficultyWeightRate;

						// Apply rules:
		
						int nCardCount = ruleContext.availableCards.Count;
						for(int i=0; i<nCardCount; ++i)
						{
							WeightedCard wc = ruleContext.availableCards[i];
							
							Vec2i v2CardDifficulty = wc.cardModel.v2Difficulty;
							// A card matches when its difficulty interval [x,y] overlaps the band,
							// with an open side always matching. Matching cards have their weight
							// scaled by m_nCardWeightRate percent.
							if(v2CardDifficulty.x <= nRangeUpperBound || nRangeUpperBound == 0)
							{
								if(v2CardDifficulty.y >= nRangeLowerBound || nRangeLowerBound == 0)
								{
									wc.nWeight = m_nCardWeightRate * wc.nWeight / 100;
								}
							}
						}
					}
				}
			}
		}
		
		private int ComputeMedian(List<int> nValues, int nDefault = 0)
		{
			// Sorts the caller's list in place, which is harmless here because the lists are built
			// fresh inside Apply.
			nValues.Sort();

			int nValueCount = nValues.Count;
			if(nValueCount == 0)
			{
				return nDefault;
			}

			// Example: [3,5,8,10] has count 4 and mid index 2, giving (8+5) >> 1 = 6. [3,5,8]
			// gives 5.
			int nMidIndex = nValueCount >> 1;
			if((nValueCount & 1) == 0)
			{
				// For even value count, we'll return the average of the 2 values in the middle.
				return (nValues[nMidIndex] + nValues[nMidIndex - 1]) >> 1;
			}
			else
			{
				// For odd value count, we'll return value in the exact middle.
				return nValues[nMidIndex];
			}
		}
	}

	/*
		Force card needed for quests:
	*/
	private class RuleHandler_ForceCardNeededForQuest : RuleHandler
	{
		/// <summary>
		/// Fractions of the unlocked card count. They set the shuffle count at which a quest card
		/// is forced and the count up to which it is held back. If the attributes are absent they
		/// default to one third and one quarter.
		/// </summary>
		private float m_fCardCountRatioForce;
		private float m_fCardCountRatioExclude;

		public override void Read(lwXmlReader xr)
		{
			while(CanParse(xr))
			{
				if(xr.Name == "PARAMS")
				{
					this.m_fCardCountRatioForce   = xr.GetAttributeFloat("fCardCountRatioForce", 1.0f / 3.0f);
					this.m_fCardCountRatioExclude = xr.GetAttributeFloat("fCardCountRatioExclude", 0.25f);
				}
			}
		}
		
		public override void Apply(RuleContext ruleContext)
		{
			List<QuestCardNeeded> questCardNeededList = ruleContext.questCardNeededList;
			if(questCardNeededList != null)
			{
				// Example: 40 unlocked cards gives force at round(13.33)+1 = 14 and exclude up to
				// round(10)+1 = 11. Counts of 12 and 13 neither force nor exclude the card.
				int nShuffleCountForce = Mathf.RoundToInt(ruleContext.nUnlockedCardCount * m_fCardCountRatioForce) + 1;
				int nShuffleCountExclude = Mathf.RoundToInt(ruleContext.nUnlockedCardCount * m_fCardCountRatioExclude) + 1;
				
				int nQuestCardCount = questCardNeededList.Count;
				for(int i=0; i<nQuestCardCount; ++i)
				{
					QuestCardNeeded qc = questCardNeededList[i];
					// Quest cards are checked in list order, and the first one at or past the
					// force count that is in the pool wins. Excluded cards are filtered one at a
					// time, and a NotEqual filter that would empty the pool is skipped.
					if(qc.nShuffleCount >= nShuffleCountForce)
					{
						// Get out NOW if card isn't loaded in deck and shuffled consequently (we don't want to turn album if be can avoid it):
						if(HasAvailableCardId(ruleContext, qc.nCardId))
						{
							// ... and filter cards pool to keep only this quest needed card:
							FilterAvailableCardId(ruleContext, qc.nCardId, FilterMode.Equal);
							
							// Standard 'weightless' cards shouldn't stop the quest needed card shuffle count (let's put 'weightless' back to zero):
							qc.nShuffleCount = 0;
							
							// Only one card can be 'Equal'-filtered to account for the forcing rule flow:
							break;
						}
					}
					else if(qc.nShuffleCount <= nShuffleCountExclude)
					{
						// Filter out this quest needed card out for the next shuffles, up to nShuffleCountForce...
						FilterAvailableCardId(ruleContext, qc.nCardId, FilterMode.NotEqual);
					}
				}
			}
		}
	}
	
	//
	// Private members
	//

	private List<RuleHandler> m_rules = new List<RuleHandler>();
	
	//
	// Public methods
	//

	public void Apply(RuleContext ruleContext,
			out CardModel cardModel, out float[] fChestRates,
			out Vec2i v2GridDifficultyRange, out int nGridDifficultyWeightRate)
	{
		// Apply rules:
		int nRuleCount = m_rules.Count;
		// Handlers run in XML order, so an earlier filter limits what later rules can see and
		// weight.
		for(int i=0; i<nRuleCount; ++i)
		{
			RuleHandler handler = m_rules[i];
			
			if(handler.eShuffleMode == ShuffleMode.Any											||
				   (handler.eShuffleMode == ShuffleMode.Manual		&&  ruleContext.bManualShuffle)	||
				   (handler.eShuffleMode == ShuffleMode.Automatic	&& !ruleContext.bManualShuffle))
			{
				handler.Apply(ruleContext);
				
				// With one card left, later rules are skipped. Any chest or grid values they would
				// have stored are skipped with them.
				if(ruleContext.availableCards.Count == 1)
				{
					// There's only one possible card left: no need for further rule testing:
					break;
				}
			}
		}
		
		// Compute card weight:
		int nCardWeight = 0;
		// Summing the weights sets the range of the draw below. The sum is assumed to stay within
		// int range.
		int nAvailableCardCount = ruleContext.availableCards.Count;
		for(int i=0; i<nAvailableCardCount; ++i)
		{
			nCardWeight += ruleContext.availableCards[i].nWeight;
		}

		// Pick up weighted card:
		int nRandomWeight = UnityEngine.Random.Range(0, nCardWeight);
		// This default stands when the total weight never brings the draw below zero (all
		// weights 0).
		// The list must not be empty here, because indexing [0] would throw.
		cardModel = ruleContext.availableCards[0].cardModel;
		// Walks the cumulative weights. Example: weights [50,30,20] and a draw of 65 gives
		// 65-50=15, then 15-30 below 0, which picks the second card.
		for(int i=0; i<nAvailableCardCount; ++i)
		{
			WeightedCard weightedCard = ruleContext.availableCards[i];
			nRandomWeight -= weightedCard.nWeight;
			if(nRandomWeight < 0)
			{
				cardModel = weightedCard.cardModel;
				break;
			}
		}
		
		// Compute chest rates:
		fChestRates = cardModel.GetCurrentRewardPercents(0);
		// Overrides are applied in logical order, where low-to-high walks from index 0, and then
		// converted back to the enum order the caller expects.
		fChestRates = SelreniaTools.ConvertChestRewardsFromEnumToLogicalOrder(fChestRates);
		
		// Apply chest rate overrides:
		OverrideChestRates(ref fChestRates, ruleContext.sLowChestRates, true);
		// The low-to-high overrides run first, then the high-to-low ones walk from the other end,
		// so both can affect the same middle rates.
		OverrideChestRates(ref fChestRates, ruleContext.sHighChestRates, false);
		
		fChestRates = SelreniaTools.ConvertChestRewardsFromLogicalToEnumOrder(fChestRates);

		// Unchanged unless the grid difficulty rule ran and accepted a band. Otherwise they hold
		// whatever the caller put in the context.
		v2GridDifficultyRange = ruleContext.v2GridDifficultyRange;
		nGridDifficultyWeightRate = ruleContext.nGridDifficultyWeightRate;
	}
	
	//
	// ILoadLevelDesignFile implementation
	//
	
	public GameEnums.LevelDesignDocument	eDesignDocument	{ get { return GameEnums.LevelDesignDocument.ShuffleRules;	} }

	public void LoadDefinitions(string sData)
	{
		lwXmlReader xr = new lwXmlReader();
		// Rules are cleared only after Init succeeds. If the data cannot be opened, the previously
		// loaded rules stay in place.
		if(xr.Init(sData))
		{
			// Clear definitions:
			m_rules.Clear();

			while(xr.Read())
			{
				if(xr.IsNodeElement() && xr.Name == "SHUFFLE_RULES")
				{
					ParseXmlRules(xr);
				}
			}
			
			xr.Close();
		}
	}

	//
	// RuleHandler creator
	//
	
	private void ParseXmlRules(lwXmlReader xr)
	{
		// Stops at the closing RULES tag. A RULE with an unknown type is not read by a handler,
		// and this loop passes over its child elements because it only acts on RULE elements.
		while(xr.Read() &&
			  (xr.NodeType != lwXmlReader.lwXmlNodeType.EndElement
			  || xr.Name != "RULES"))
		{
			if(xr.IsNodeElement() && xr.Name == "RULE")
			{
				RuleType eRuleType = xr.GetAttributeEnum<RuleType>("eRuleType", RuleType.Count);
				
				RuleHandler ruleHandler = null;
				switch(eRuleType)
				{
					case RuleType.ForceCardRarityAndChestRatesOnGameAbort:
						ruleHandler = new RuleHandler_ForceCardRarityAndChestRatesOnGameAbort();
						break;
						
					case RuleType.ForceCardRarityOnConsecutiveAutomaticShuffles:
						ruleHandler = new RuleHandler_ForceCardRarityOnConsecutiveAutomaticShuffles();
						break;
				
					case RuleType.ForceCardRarityOnConsecutiveCardRarities:
						ruleHandler = new RuleHandler_ForceCardRarityOnConsecutiveCardRarities();
						break;
						
					case RuleType.ForceCardRarityOnShuffleCounter:
						ruleHandler = new RuleHandler_ForceCardRarityOnShuffleCounter();
						break;

					case RuleType.ForceCardWeightOnLatestUnlockedTiers:
						ruleHandler = new RuleHandler_ForceCardWeightOnLatestUnlockedTiers();
						break;

					case RuleType.ForceCardOnFirstShuffles:
						ruleHandler = new RuleHandler_ForceCardOnFirstShuffles();
						break;
				
					case RuleType.ExcludeCardOnRepeatingCards:
						ruleHandler = new RuleHandler_ExcludeCardOnRepeatingCards();
						break;

					case RuleType.ExcludeCardsOnRepeatingGridBricks:
						ruleHandler = new RuleHandler_ExcludeCardsOnRepeatingGridBricks();
						break;
						
					case RuleType.ForceChestRatesOnManualShuffle:
						ruleHandler = new RuleHandler_ForceChestRatesOnManualShuffle();
						break;

					case RuleType.ForceGridDifficultyWeightOnGridResultHistory:
						ruleHandler = new RuleHandler_ForceGridDifficultyWeightOnGridResultHistory();
						break;
						
					case RuleType.ForceCardNeededForQuest:
						ruleHandler = new RuleHandler_ForceCardNeededForQuest();
						break;
				}
				
				if(ruleHandler != null)
				{
					// Read on the RULE element itself before the handler's Read moves the reader
					// on to its PARAMS children.
					ruleHandler.eShuffleMode = xr.GetAttributeEnum<ShuffleMode>("eShuffleMode", ShuffleMode.Any);
					ruleHandler.Read(xr);
					
					m_rules.Add(ruleHandler);
				}
			}
		}
	}

	//
	// XML file content parser
	//

	public static string[] ParseXmlChestRates(string sChestRates)
	{
		// Example: "[+10,,5]" gives {"+10", "", "5"}. An empty string or text without both
		// brackets gives null, which callers treat as no override.
		int nLength = sChestRates.Length;
		if(nLength >= 2 && sChestRates[0] == '[' && sChestRates[nLength - 1] == ']')
		{
			return sChestRates.Substring(1, nLength - 2).Split(',');
		}
		return null;
	}
	
	//
	// Internal helper
	//

	private void OverrideChestRates(ref float[] fChestRates, string[] sChestRateOverrides, bool bLowToHigh)
	{
		// Entries are consumed only by rates above 0. Chests with a zero rate keep it and use no
		// entry.
		if(sChestRateOverrides != null)
		{
			int j=0;
			int nLowChestIndex  = bLowToHigh ? 0                    : fChestRates.Length - 1;
			int nHighChestIndex = bLowToHigh ? fChestRates.Length-1 : 0;
			int nChestStep      = bLowToHigh ? 1                    : -1;
						
			// The loop starts at the chosen end and ends before reaching nHighChestIndex. Example:
			// low-to-high over [50,30,0,20] with {"-10","+5"} gives 40 then 35, skips the 0, and
			// stops before index 3.
			for(int i=nLowChestIndex; i!=nHighChestIndex; i+=nChestStep)
			{
				if(fChestRates[i] > 0)
				{
					string sOverrideRate = sChestRateOverrides[j];
					if(sOverrideRate.Length > 0)
					{
						// A leading '+' adds, a leading '-' subtracts, and anything else replaces
						// the rate. An entry that fails to parse counts as 0.
						switch(sOverrideRate[0])
						{
							case '+':
								fChestRates[i] += lwConvertTools.ToFloat(sOverrideRate.Substring(1), 0);
								break;
							case '-':
								fChestRates[i] -= lwConvertTools.ToFloat(sOverrideRate.Substring(1), 0);
								break;
							default:
								fChestRates[i]  = lwConvertTools.ToFloat(sOverrideRate, 0);
								break;
						}
						
						fChestRates[i] = Mathf.Clamp(fChestRates[i], 0, 100); // Just in case...
					}
					
					// Once the last entry is reached, j stays on it, so it is reused for every
					// remaining positive rate. An empty entry leaves its rate unchanged but still
					// moves j forward.
					if(j+1 < sChestRateOverrides.Length)
					{
						j++;
					}
				}
			}
		}
	}
}
