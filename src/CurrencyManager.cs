/*
 * Mirrors four inventory counters (hard currency, soft currency, multiplayer tickets and shuffles)
 * into cached ints and reports each change through one delegate per counter. Setup links it to an
 * inventory and a network manager. Inventory change callbacks apply at once. Between StartQueueing
 * and StopQueueing they are instead stored as operations, which DequeueOperations replays later in
 * arrival order, a chosen number at a time. A successful login or account-link network result
 * rereads all four values and reports the changed ones with a zero diff, and OnDestroy unregisters
 * both callbacks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// An empty menu path hides this component from the editor's Add Component menu.
/// </summary>
[AddComponentMenu("")]
public class CurrencyManager : MonoBehaviour
{
	/// <summary>
	/// Listeners receive the value before the change and the signed difference, so the new value is
	/// nStartValue + nDiff; a resync from UpdateAmountFromInventory instead passes the new value
	/// with a diff of 0.
	/// </summary>
	public delegate void OnCurrencyEventCbk(int nStartValue, int nDiff);

	public OnCurrencyEventCbk onHardCurrencyEvent;
	public OnCurrencyEventCbk onSoftCurrencyEvent;
	public OnCurrencyEventCbk onMultiPlayerTicketEvent;
	public OnCurrencyEventCbk onShuffleEvent;

	private GameInventory m_inventory;

	private NetworkManager m_network;

	/// <summary>
	/// Cached copies of the inventory values; while queueing they lag behind the inventory until
	/// the queued diffs are dequeued.
	/// </summary>
	private int m_nHardCurrencyAmount = 0;
	private int m_nSoftCurrencyAmount = 0;
	private int m_nMultiplayerTicketAmount = 0;
	private int m_nShuffleAmount = 0;

	public int nHardCurrencyAmount { get { return m_nHardCurrencyAmount; } }
	public int nSoftCurrencyAmoount { get { return m_nSoftCurrencyAmount; } }
	public int nMultiplayerTicketAmount { get { return m_nMultiplayerTicketAmount; } }
	public int nShuffleAmount { get { return m_nShuffleAmount; } }

	private bool				m_bQueueing = false;
	/// <summary>
	/// One deferred inventory change: nDiffValue is added to the cached amount on replay, and
	/// nStartValue is only passed on to listeners.
	/// </summary>
	private struct Operation
	{
		public GameInventory.ItemType eItemType;
		public int nIdx;
		public int nStartValue;
		public int nDiffValue;
	}
	/// <summary>
	/// Created in Awake, so inventory callbacks must not arrive before Awake has run.
	/// </summary>
	private Queue<Operation> m_operationQueue = null;

	// -----------------------------------------------------------------------
	void Awake()
	{
		m_operationQueue = new Queue<Operation>();
	}

	// -----------------------------------------------------------------------
	void OnDestroy()
	{
		if(m_network != null)
		{
			m_network.RemoveResultCallback(OnNetworkEvent);
			m_network = null;
		}

		if(m_inventory != null)
		{
			m_inventory.RemoveCallback(OnInventoryItemChanged);
			m_inventory = null;
		}
	}

	// -----------------------------------------------------------------------
	public void Setup(GameInventory inventory, NetworkManager network)
	{
		// Unregistering from the previous inventory first keeps a repeated Setup call from leaving
		// a stale subscription behind.
		if(m_inventory != null)
		{
			m_inventory.RemoveCallback(OnInventoryItemChanged);
		}
		m_inventory = inventory;
		if(m_inventory != null)
		{
			// Syncing before subscribing loads the starting values without firing callbacks, so
			// listeners only hear about later changes.
			UpdateAmountFromInventory();
			m_inventory.AddCallback(OnInventoryItemChanged);
		}

		if(m_network != null)
		{
			m_network.RemoveResultCallback(OnNetworkEvent);
		}
		m_network = network;
		if(m_network != null)
		{
			m_network.AddResultCallback(OnNetworkEvent);
		}
	}

	// -----------------------------------------------------------------------
	public void UpdateAmountFromInventory(bool bCallback = false)
	{
		if(m_inventory != null)
		{
			int nNewCurr = 0;

			// Hard currency is Currency index 0, soft currency is Currency index 1, tickets are
			// Ticket index 0 and shuffles are Shuffle index 1, the same slots handled in
			// OnInventoryItemChanged and DequeueOperations.
			nNewCurr = m_inventory.GetItemValue(GameInventory.ItemType.Currency, 0);
			// Only a changed value is written and reported, and the event gets the new value with
			// diff 0 rather than an old value and a delta.
			if( nNewCurr != m_nHardCurrencyAmount)
			{
				m_nHardCurrencyAmount = nNewCurr;
				if(bCallback && onHardCurrencyEvent != null)
				{
					onHardCurrencyEvent(m_nHardCurrencyAmount, 0);
				}
			}

			nNewCurr = m_inventory.GetItemValue(GameInventory.ItemType.Currency, 1);
			if ( m_nSoftCurrencyAmount != nNewCurr)
			{
				m_nSoftCurrencyAmount = nNewCurr;
				if(bCallback && onSoftCurrencyEvent != null)
				{
					onSoftCurrencyEvent(m_nSoftCurrencyAmount, 0);
				}
			}

			nNewCurr = m_inventory.GetItemValue(GameInventory.ItemType.Ticket, 0);
			if ( m_nMultiplayerTicketAmount != nNewCurr)
			{
				m_nMultiplayerTicketAmount = nNewCurr;
				if(bCallback && onMultiPlayerTicketEvent != null)
				{
					onMultiPlayerTicketEvent(m_nMultiplayerTicketAmount, 0);
				}
			}

			nNewCurr = m_inventory.GetItemValue(GameInventory.ItemType.Shuffle, 1);
			if ( m_nShuffleAmount != nNewCurr)
			{
				m_nShuffleAmount = nNewCurr;
				if(bCallback && onShuffleEvent != null)
				{
					onShuffleEvent(m_nShuffleAmount, 0);
				}
			}

		}
	}

	// -----------------------------------------------------------------------
	public void StartQueueing ()
	{
		m_bQueueing = true;
	}

	// -----------------------------------------------------------------------
	public void StopQueueing()
	{
		// Pending operations are not replayed here; DequeueOperations still has to be called to
		// apply them.
		m_bQueueing = false;
	}

	// -----------------------------------------------------------------------
	public void DequeueOperations(int nCount = int.MaxValue)
	{
		// Stops after nCount operations or when the queue empties, and the default drains
		// everything; with 5 queued and nCount 2, two are applied and three remain.
		for(int nOp = 0; nOp < nCount && m_operationQueue.Count > 0; nOp++)
		{
			Operation op = m_operationQueue.Dequeue();
			switch(op.eItemType)
			{
				case GameInventory.ItemType.Currency:
					if(op.nIdx == 0)
					{
						// Adds the delta instead of assigning a value: from a cache of 100, queued
						// ops +20 (start 100) and -5 (start 120) leave 115 once both are replayed.
						m_nHardCurrencyAmount += op.nDiffValue;
						if(onHardCurrencyEvent != null)
						{
							onHardCurrencyEvent(op.nStartValue, op.nDiffValue);
						}
					}
					else if (op.nIdx == 1)
					{
						m_nSoftCurrencyAmount += op.nDiffValue;
						if(onSoftCurrencyEvent != null)
						{
							onSoftCurrencyEvent(op.nStartValue, op.nDiffValue);
						}
					}
				break;
				case GameInventory.ItemType.Ticket:
					if(op.nIdx == 0)
					{
						m_nMultiplayerTicketAmount += op.nDiffValue;
						if(onMultiPlayerTicketEvent != null)
						{
							onMultiPlayerTicketEvent(op.nStartValue, op.nDiffValue);
						}
					}
				break;
				case GameInventory.ItemType.Shuffle:
					if(op.nIdx == 1)
					{
						m_nShuffleAmount += op.nDiffValue;
						if(onShuffleEvent != null)
						{
							onShuffleEvent(op.nStartValue, op.nDiffValue);
						}
					}
				break;
			}
		}
	}

	// -----------------------------------------------------------------------
	private void OnInventoryItemChanged(GameInventory.ItemType eType, int nIndex, int nValue, int nOldValue, bool bAdd)
	{
		// Only the four tracked item slots are handled, and any other type or index is ignored.
		if(eType == GameInventory.ItemType.Currency && nIndex == 0)
		{
			if(m_bQueueing)
			{
				// While queueing, the cache is left untouched and the change is stored as old
				// value plus delta; for example, 50 to 80 stores start 50 and diff 30.
				m_operationQueue.Enqueue(new Operation(){ eItemType = eType, nIdx = nIndex, nStartValue = nOldValue, nDiffValue = (nValue - nOldValue)});
			}
			else
			{
				// Outside queueing, the cache takes the absolute new value and listeners get the
				// old value and the delta.
				m_nHardCurrencyAmount = nValue;
				if(onHardCurrencyEvent != null)
				{
					onHardCurrencyEvent(nOldValue, nValue - nOldValue);
				}
			}

		}
		else  if(eType == GameInventory.ItemType.Currency && nIndex == 1)
		{
			if(m_bQueueing)
			{
				m_operationQueue.Enqueue(new Operation(){ eItemType = eType, nIdx = nIndex, nStartValue = nOldValue, nDiffValue = (nValue - nOldValue)});
			}
			else
			{
				m_nSoftCurrencyAmount = nValue;
				if(onSoftCurrencyEvent != null)
				{
					onSoftCurrencyEvent(nOldValue, nValue - nOldValue);
				}
			}

		}
		else if(eType == GameInventory.ItemType.Ticket && nIndex == 0)
		{
			if(m_bQueueing)
			{
				m_operationQueue.Enqueue(new Operation(){ eItemType = eType, nIdx = nIndex, nStartValue = nOldValue, nDiffValue = (nValue - nOldValue)});
			}
			else
			{
				m_nMultiplayerTicketAmount = nValue;
				if(onMultiPlayerTicketEvent != null)
				{
					onMultiPlayerTicketEvent(nOldValue, nValue - nOldValue);
				}
			}
		}
		else if(eType == GameInventory.ItemType.Shuffle && nIndex == 1)
		{
			if(m_bQueueing)
			{
				m_operationQueue.Enqueue(new Operation(){ eItemType = eType, nIdx = nIndex, nStartValue = nOldValue, nDiffValue = (nValue - nOldValue)});
			}
			else
			{
				m_nShuffleAmount = nValue;
				if(onShuffleEvent != null)
				{
					onShuffleEvent(nOldValue, nValue - nOldValue);
				}
			}
		}
	}

	// -----------------------------------------------------------------------
	private void OnNetworkEvent(NetworkManager.NetMessage msg)
	{
		switch(msg.eMethod)
		{
			case NetworkManager.RequestMethod.UserLogin:
			case NetworkManager.RequestMethod.UserSetFacebook:
			{
				// Only successful login or account-link results trigger a resync, with callbacks
				// enabled so listeners hear about every value that changed in the inventory.
				if(msg.HasError() == false)
				{
					UpdateAmountFromInventory(true);
				}
				
			} break;
		}
	}
}
