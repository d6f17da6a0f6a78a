/*
 * Multicast events whose listeners are stored with an int key in an lwSortedMultiList and are
 * called in that list's enumeration order. While Trigger runs, additions and removals are queued
 * and then applied in request order once triggering ends. The + and - operators create the event
 * on first add. The == operator treats null like an event with no listeners and otherwise compares
 * listener lists.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Debug = UnityEngine.Debug;


public abstract class lwEventBase<T>
{
    /// <summary>
    /// One deferred change. For RemoveValue only item.Value is used; its key is a placeholder 0.
    /// </summary>
    private struct Operation
    {
        public enum Type
        {
            Insert,
            Remove,
            RemoveValue,
        }

        public Type type;
        public KeyValuePair<int, T> item;
    }


    /// <summary>
    /// Key is the listener's ordering key, value the delegate; the same delegate may appear more
    /// than once.
    /// </summary>
    private lwSortedMultiList<int, T> m_internalList = new lwSortedMultiList<int, T>();
    private bool m_isTriggering = false;
    private Queue<Operation> m_operationQueue = new Queue<Operation>();


    /// <summary>
    /// The setter acts only on a real change. Switching from true to false first replays the queued
    /// changes onto the list, then clears the flag.
    /// </summary>
    protected bool isTriggering
    {
        get
        {
            return m_isTriggering;
        }

        set
        {
            if (m_isTriggering != value)
            {
                // If triggering ends, flush operation queue.
                if (value == false)
                {
                    // Changes are applied in the order requested, so an add followed by a remove
                    // during one trigger has both applied, in that order.
                    while (m_operationQueue.Count > 0)
                    {
                        Operation operation = m_operationQueue.Dequeue();
                        switch (operation.type)
                        {
                            case Operation.Type.Insert:
                                m_internalList.Add(operation.item);
                                break;

                            case Operation.Type.Remove:
                                m_internalList.Remove(operation.item);
                                break;

                            case Operation.Type.RemoveValue:
                                m_internalList.RemoveValue(operation.item.Value);
                                break;

                            default:
                                Debug.Assert(false);
                                break;
                        }
                    }
                }

                m_isTriggering = value;
            }
        }
    }


    /// <summary>
    /// Equals is reference identity, while operator == compares listener lists.
    /// </summary>
    public override bool Equals(object operand)
    {
        return ReferenceEquals(this, operand);
    }

    /// <summary>
    /// Combines the count and every key and value hash with a multiplier of 17, so the hash changes
    /// whenever the listener list changes.
    /// </summary>
    public override int GetHashCode()
    {
        int hash = m_internalList.Count;

        var iter = m_internalList.GetEnumerator();
        while (iter.MoveNext())
        {
            hash = hash * 17 + iter.Current.Key.GetHashCode();
            hash = hash * 17 + iter.Current.Value.GetHashCode();
        }

        return hash;
    }

    protected lwSortedMultiList<int, T>.Enumerator GetEnumerator()
    {
        return m_internalList.GetEnumerator();
    }

    /// <summary>
    /// During a trigger the new listener is only queued, so the current trigger does not call it.
    /// </summary>
    protected void AddListener(KeyValuePair<int, T> listener)
    {
        if (m_isTriggering)
        {
            var operation = new Operation() { type = Operation.Type.Insert, item = listener };
            m_operationQueue.Enqueue(operation);
        }
        else
        {
            m_internalList.Add(listener);
        }

    }

    protected void RemoveListener(KeyValuePair<int, T> listener)
    {
        if (m_isTriggering)
        {
            var operation = new Operation() { type = Operation.Type.Remove, item = listener };
            m_operationQueue.Enqueue(operation);
        }
        else
        {
            m_internalList.Remove(listener);
        }
    }

    /// <summary>
    /// Removes by delegate regardless of key. The queued form carries key 0 only because Operation
    /// stores a pair.
    /// </summary>
    protected void RemoveListener(T listener)
    {
        if (m_isTriggering)
        {
            var operation = new Operation() { type = Operation.Type.RemoveValue, item = new KeyValuePair<int, T>(0, listener) };
            m_operationQueue.Enqueue(operation);
        }
        else
        {
            m_internalList.RemoveValue(listener);
        }
    }


    /// <summary>
    /// A null operand equals another operand that is null or has no listeners. Queued changes are
    /// not counted, since only m_internalList is compared.
    /// </summary>
    public static bool operator ==(lwEventBase<T> operand1, lwEventBase<T> operand2)
    {
        // If both are null, or both are same instance, return true.
        if (ReferenceEquals(operand1, null))
        {
            // If both null, return true
            return ReferenceEquals(operand2, null) || operand2.m_internalList.Count == 0;
        }
        if (ReferenceEquals(operand2, null))
        {
            // If both null, return true
            return ReferenceEquals(operand1, null) || operand1.m_internalList.Count == 0;
        }

        // Differing counts end the comparison before any arrays are built.
        bool isSameSubscribers = operand1.m_internalList.Count == operand2.m_internalList.Count;
        if (isSameSubscribers)
        {
            // Compute if both invokation list is the same
            KeyValuePair<int, T>[] operand1Array = operand1.m_internalList.ToArray();
            KeyValuePair<int, T>[] operand2Array = operand2.m_internalList.ToArray();
            int iIndexSubscriber = 0;
            for (; iIndexSubscriber < operand1Array.Length; ++iIndexSubscriber)
            {
                if ((operand1Array[iIndexSubscriber].Key != operand2Array[iIndexSubscriber].Key)
                    || (!Equals(operand1Array[iIndexSubscriber].Value, operand2Array[iIndexSubscriber].Value))) // can't use == cause of instance cast in events
                {
                    break;
                }
            }

            // Only true if the loop reached the end, that is, every key and every value matched at
            // the same position.
            return iIndexSubscriber == operand1Array.Length;
        }

        return false;
    }

    public static bool operator !=(lwEventBase<T> operand1, lwEventBase<T> operand2)
    {
        return !(operand1 == operand2);
    }
}


/// <summary>
/// The parameterless event; each listener is an Action.
/// </summary>
public sealed class lwEvent
    : lwEventBase<Action>
{
    /// <summary>
    /// If a listener throws, isTriggering is still reset, so queued adds and removes are applied.
    /// </summary>
    public void Trigger()
    {
        isTriggering = true;
        try
        {
            // Enumerates the live list while isTriggering diverts all changes to the queue, so the
            // list cannot change during the loop.
            var iter = GetEnumerator();
            while (iter.MoveNext())
            {
                iter.Current.Value();
            }
        }
        finally
        {
            isTriggering = false;
        }
    }


    /// <summary>
    /// A plain Action is added with key 0.
    /// </summary>
    public static lwEvent operator +(lwEvent operand, Action item)
    {
        return operand + new KeyValuePair<int, Action>(0, item);
    }

    public static lwEvent operator +(lwEvent operand, KeyValuePair<int, Action> item)
    {
        // A null event is created on demand, so the caller must keep the returned instance, as in
        // e += handler.
        if (ReferenceEquals(operand, null))
        {
            operand = new lwEvent();
        }
        operand.AddListener(item);
        return operand;
    }

    public static lwEvent operator -(lwEvent operand, Action item)
    {
        // This != uses the overloaded operator, so an event with no listeners counts as null and
        // is returned without a removal call.
        if (operand != null)
        {
            operand.RemoveListener(item);
        }
        return operand;
    }

    public static lwEvent operator -(lwEvent operand, KeyValuePair<int, Action> item)
    {
        if (operand != null)
        {
            operand.RemoveListener(item);
        }
        return operand;
    }
}


/// <summary>
/// The one-argument event. It follows the same queuing, ordering and operator rules as lwEvent, and
/// Trigger passes arg0 to each listener.
/// </summary>
public sealed class lwEvent<t_Arg0>
    : lwEventBase<Action<t_Arg0>>
{
    public void Trigger(t_Arg0 arg0)
    {
        isTriggering = true;
        try
        {
            var iter = GetEnumerator();
            while (iter.MoveNext())
            {
                iter.Current.Value(arg0);
            }
        }
        finally
        {
            isTriggering = false;
        }
    }


    public static lwEvent<t_Arg0> operator +(lwEvent<t_Arg0> operand, Action<t_Arg0> item)
    {
        // A plain Action<t_Arg0> is added with key 0.
        return operand + new KeyValuePair<int, Action<t_Arg0>>(0, item);
    }

    public static lwEvent<t_Arg0> operator +(lwEvent<t_Arg0> operand, KeyValuePair<int, Action<t_Arg0>> item)
    {
        if (ReferenceEquals(operand, null))
        {
            operand = new lwEvent<t_Arg0>();
        }
        operand.AddListener(item);
        return operand;
    }

    public static lwEvent<t_Arg0> operator -(lwEvent<t_Arg0> operand, Action<t_Arg0> item)
    {
        if (operand != null)
        {
            operand.RemoveListener(item);
        }
        return operand;
    }

    public static lwEvent<t_Arg0> operator -(lwEvent<t_Arg0> operand, KeyValuePair<int, Action<t_Arg0>> item)
    {
        if (operand != null)
        {
            operand.RemoveListener(item);
        }
        return operand;
    }
}
