/*
 * Timestamped hunt messages. The base class keeps a type and a time, and counts two messages as
 * equal when both match, through Equals, the operators and the hash. GetMessageTime shifts the
 * stored seconds by a clock difference and formats the result as hours and minutes.
 * THMessageNewGrid supplies the type and the localized text.
 */
using System;
using UnityEngine;

public abstract class TreasureHuntMessage
{
    protected TreasureMessageType m_eMessageType;
    protected uint m_eMessageTime;

    public abstract string GetMessage(lwLanguageManager langMng);

    public TreasureHuntMessage(uint eMessageTime)
    {
        m_eMessageTime = eMessageTime;
    }

    /// <summary>
    /// Adds or subtracts the gap between the two epoch readings in separate branches, so the
    /// unsigned difference never goes negative. The result is read as seconds from 1970 and only
    /// the time of day is shown. For example, 3600 plus a 60-second gap gives "[01:01] ".
    /// </summary>
    protected string GetMessageTime()
    {
        DateTime dtDisplay = new DateTime(1970, 1, 1, 0, 0, 0, 0);
        uint timeDiffFromStart = m_eMessageTime;
        uint timeNow = lwTools.GetTimeSinceUnixEpoch(true);
        uint timeOfStart = lwTools.GetTimeSinceUnixEpoch(false);
        if(timeNow > timeOfStart)
        {
            timeDiffFromStart += timeNow - timeOfStart;
        }
        else
        {
            timeDiffFromStart -= timeOfStart - timeNow;
        }
        dtDisplay = dtDisplay.AddSeconds(timeDiffFromStart);
        return string.Format("{0:[HH:mm] }", dtDisplay);
    }

    public override bool Equals(object obj)
    {
        if(obj == null)
        {
            return false;
        }

        TreasureHuntMessage th = obj as TreasureHuntMessage;
        if((object)th == null)
        {
            return false;
        }
        return m_eMessageType == th.m_eMessageType && m_eMessageTime == th.m_eMessageTime;
    }

    public bool Equals(TreasureHuntMessage p)
    {
        if((object)p == null)
        {
            return false;
        }
        return m_eMessageType == p.m_eMessageType && m_eMessageTime == p.m_eMessageTime;
    }

    public override int GetHashCode()
    {
        // XOR of type and time, consistent with Equals, since equal messages share both values.
        return ((int)m_eMessageType) ^ ((int)m_eMessageTime);
    }

    /// <summary>
    /// The reference check handles two nulls or the same instance; a single null is then unequal.
    /// </summary>
    public static bool operator == (TreasureHuntMessage a, TreasureHuntMessage b)
    {
        if(System.Object.ReferenceEquals(a, b))
        {
            return true;
        }
        if(((object)a == null) || ((object)b == null))
        {
            return false;
        }
        return a.m_eMessageType == b.m_eMessageType && a.m_eMessageTime == b.m_eMessageTime;
    }

    public static bool operator != (TreasureHuntMessage a, TreasureHuntMessage b)
    {
        return !(a == b);
    }
}

public class THMessageNewGrid : TreasureHuntMessage
{
    public THMessageNewGrid(uint eDeltaMessageTime):base(eDeltaMessageTime)
    {
        m_eMessageType = TreasureMessageType.TreasureHuntCreated;
    }

    public override string GetMessage(lwLanguageManager langMng)
    {
        return GetMessageTime() + langMng.GetString(GameParams.localizationKeys.sInfoNewThTextId);
    }
}
