/*
 * Builds pooled condition trees, each one firing a callback for a single pair of sequence key and
 * tactic. Each pair maps to one Root, which is an Or. And and Or branches combine Cross and Draw
 * leaves, and those leaves register themselves as listeners on the current step. A triggered leaf
 * passes fulfillment upward through SetFulfilled and the parent's OnChildConditionFulfilled. An Or
 * fires on any child, and an And fires once every child has fired. When this reaches a Root, the
 * Engine queues the pair's CallbackData, detaches the root from its maps and later destroys it,
 * returning the whole tree to its pools.
 */
using System.Collections.Generic;
using System.Reflection;

namespace Solver.MemoryEngine {

	/// <summary>
	/// Engine methods are called in order as follow : <br />
	/// <br />
	/// 1 - "Create" at the beggining of the solve for each sequence and tactic <br />
	/// 2 - "Register" on the beggining of every tactic fallback <br />
	/// 3 - "Trigger" and "Unregister" calls during the solve <br />
	/// 4 - "OnRootFulfilled" when a new result is detected <br />
	/// 5 - "GetCallbacks" at the beggining of the algo solve step <br />
	/// 6 - "ClearTriggeredRoots" at the end of the algo solve step <br />
	/// <br />
	/// 
	/// Method "Clean" is called before first "Create" <br />
	/// Method "Clear" is called at 2 moments : <br />
	/// * When the engine initializes on start <br />
	/// * In the middle of the fallback process when a deeper fallback needs to be registered <br />
	/// </summary>
	internal sealed class Engine {

		/// <summary>
		/// Only written here by the constructor and by Clear; the solve steps outside this class
		/// read and set it.
		/// </summary>
		internal bool isProcessingCallbacks;
		/// <summary>
		/// Pairs whose roots fired, in firing order; OnRootFulfilled adds each pair at most once
		/// while it is queued.
		/// </summary>
		internal readonly Queue<CallbackData> callbacks;

		/// <summary>
		/// Paired with m_rootsReversed; every root added or removed here is added or removed there
		/// too, so the two maps stay inverse.
		/// </summary>
		readonly Dictionary<Root, CallbackData> m_roots;
		/// <summary>
		/// CallbackData is a struct without its own equality, so keys compare by the default
		/// field-by-field value equality on sequence key and tactic.
		/// </summary>
		readonly Dictionary<CallbackData, Root> m_rootsReversed;
		/// <summary>
		/// Roots that fired but are not yet destroyed; their trees stay alive until
		/// ClearTriggeredRoots.
		/// </summary>
		readonly HashSet<Root> m_triggeredRootsWaitingToBeDestroyed;

		internal Engine() {

			m_roots = new Dictionary<Root, CallbackData>();
			m_rootsReversed = new Dictionary<CallbackData, Root>();
			m_triggeredRootsWaitingToBeDestroyed = new HashSet<Root>();
			isProcessingCallbacks = false;
			callbacks = new Queue<CallbackData>();
		}

		internal void Clean() {

			Clear();
		}

		/// <summary>
		/// The same sequence key and tactic always return the same live Root. Two requests for the
		/// same pair therefore add their conditions under one Or, and either set firing is enough.
		/// </summary>
		internal Root CreateRequest(Sequence.Key sequenceKey, Tactic tactic) {

			Root result;
			CallbackData callbackData = new CallbackData(sequenceKey, tactic);
			if (m_rootsReversed.ContainsKey(callbackData)) {
				result = m_rootsReversed[callbackData];
			} else {
				result = Root.Create(this);
				m_roots.Add(result, callbackData);
				m_rootsReversed.Add(callbackData, result);
			}

			return (result);
		}

		/// <summary>
		/// Triggered roots are destroyed first. Each mapped root is then taken from a fresh
		/// enumerator on every pass, because removing entries invalidates an enumerator that is
		/// still in use.
		/// </summary>
		internal void Clear() {

			ClearTriggeredRoots();

			while (m_roots.Count > 0) {
				var itRoot = m_roots.GetEnumerator();
				itRoot.MoveNext();
				Root root = itRoot.Current.Key;
				bool removed = m_roots.Remove(root);
				Root.Destroy(root);
			}

			m_rootsReversed.Clear();

			isProcessingCallbacks = false;
			callbacks.Clear();
		}

		/// <summary>
		/// Root overrides SetFulfilled without setting hasBeenFulfilled, so a root can report more
		/// than once. The check against the waiting set makes every later report a no-op.
		/// </summary>
		internal void OnRootFulfilled(Root triggeredRoot) {

			bool alreadyExist = m_triggeredRootsWaitingToBeDestroyed.Contains(triggeredRoot);

			if (!alreadyExist) {
				bool allreadyCalled = false;
				var itCallbacks = callbacks.GetEnumerator();
				// Linear scan of the queue; a pair already waiting, for example one queued from
				// another root before a Clear, is not enqueued again.
				while (!allreadyCalled && itCallbacks.MoveNext())
					allreadyCalled = (((itCallbacks.Current.sequenceKey == m_roots[triggeredRoot].sequenceKey)) && (itCallbacks.Current.tactic == m_roots[triggeredRoot].tactic));
				if (!allreadyCalled)
					callbacks.Enqueue(m_roots[triggeredRoot]);

				m_triggeredRootsWaitingToBeDestroyed.Add(triggeredRoot);

				// The root is unmapped right away, so a later CreateRequest for the same pair
				// builds a new root, while this one waits in the set for destruction.
				m_rootsReversed.Remove(m_roots[triggeredRoot]);
				m_roots.Remove(triggeredRoot);
			}
		}

		/// <summary>
		/// Destroys each waiting root with its whole subtree, returning every node to its pool,
		/// then empties the set.
		/// </summary>
		internal void ClearTriggeredRoots() {

			var itTriggeredRoot = m_triggeredRootsWaitingToBeDestroyed.GetEnumerator();
			while (itTriggeredRoot.MoveNext()) {
				Root.Destroy(itTriggeredRoot.Current);
			}
			m_triggeredRootsWaitingToBeDestroyed.Clear();
		}
	}

	internal struct CallbackData {
		internal readonly Sequence.Key sequenceKey;
		internal readonly Tactic tactic;

		internal CallbackData(Sequence.Key a_sequenceKey, Tactic a_tactic) {
			sequenceKey = a_sequenceKey;
			tactic = a_tactic;
		}
	}

	#region items

	/// <summary>
	/// Shared base of every tree node. hasBeenFulfilled makes a node notify its parent at most once
	/// until PoolReset clears it.
	/// </summary>
	internal abstract class Item {

		protected Branch m_parent;
		bool hasBeenFulfilled;

		protected Item() {

			m_parent = null;
			hasBeenFulfilled = false;
		}

		/// <summary>
		/// With a non-null parent, reads the static "pool" field of the parent's runtime type
		/// through reflection and calls its IsUsed on the parent before storing the link.
		/// </summary>
		internal void SetParent(Branch parent) {

			if (parent != null) {
				var _field = parent.GetType().GetField("pool", BindingFlags.GetField | BindingFlags.NonPublic | BindingFlags.Static);
				var poolObject = _field.GetValue(null);
				var poolType = poolObject.GetType();
				var isUsed = (bool)poolType.GetMethod("IsUsed", BindingFlags.InvokeMethod | BindingFlags.NonPublic | BindingFlags.Instance).Invoke(poolObject, new object[] { parent });
			}
			m_parent = parent;
		}

		internal virtual void PoolReset() {

			hasBeenFulfilled = false;
		}

		internal virtual void OnPoolRelease() {

			m_parent = null;
		}

		/// <summary>
		/// Non-root items need a parent set before they fire, since this dereferences m_parent;
		/// Root overrides this method and never uses it.
		/// </summary>
		protected virtual void SetFulfilled() {

			if (!hasBeenFulfilled) {
				hasBeenFulfilled = true;
				m_parent.OnChildConditionFulfilled(this);
			}
		}
	}

	internal abstract class Leaf : Item {

		protected ProcessData m_processData;
		protected byte m_color;
		protected int m_cellId;

		protected Leaf() : base() {

		}

		internal void Trigger() {

			SetFulfilled();
		}

		/// <summary>
		/// Matches on exact runtime type, color and cell id, so a Cross and a Draw on the same cell
		/// never count as the same leaf.
		/// </summary>
		internal bool IsSame<T>(ProcessData processData, byte color, int cellId) where T : Leaf {

			System.Type leafType = this.GetType();
			return (leafType == typeof(T) && (m_color == color) && (m_cellId == cellId));
		}

		/// <summary>
		/// Stores the data first, because OnInfoSet reads m_processData to register the leaf on the
		/// current step.
		/// </summary>
		internal void SetInfo(ProcessData processData, byte color, int cellId) {

			m_processData = processData;
			m_color = color;
			m_cellId = cellId;
			OnInfoSet();
		}

		protected abstract void OnInfoSet();
	}

	/// <summary>
	/// Leaf keyed by color and cell that is registered as a cross listener on the current step
	/// while it is in use.
	/// </summary>
	internal sealed class Cross : Leaf {

		internal static readonly Pool<Cross> pool = new Pool<Cross>(PoolCreate, PoolReset, PoolRelease);

		Cross() : base() {
		}

		/// <summary>
		/// Unregisters before base.OnPoolRelease clears the parent.
		/// </summary>
		internal override void OnPoolRelease() {

			m_processData.currentStep.UnregisterCrossListener(m_color, m_cellId, this);
			base.OnPoolRelease();
		}

		protected override void OnInfoSet() {

			m_processData.currentStep.RegisterCrossListener(m_color, m_cellId, this);
		}

		static Cross PoolCreate() {

			return (new Cross());
		}

		static void PoolReset(Cross cross) {

			cross.PoolReset();
		}

		static void PoolRelease(Cross cross) {

			cross.OnPoolRelease();
		}
	}

	/// <summary>
	/// Leaf keyed only by cell and registered as a mental-draw listener; its color is stored and
	/// used by IsSame but not when registering.
	/// </summary>
	internal sealed class Draw : Leaf {

		internal static readonly Pool<Draw> pool = new Pool<Draw>(PoolCreate, PoolReset, PoolRelease);


		Draw() : base() {

		}

		internal override void OnPoolRelease() {

			base.OnPoolRelease();
			m_processData.currentStep.UnregisterMentalDrawListener(m_cellId, this);
		}

		protected override void OnInfoSet() {

			m_processData.currentStep.RegisterMentalDrawListener(m_cellId, this);
		}

		static Draw PoolCreate() {

			return (new Draw());
		}

		static void PoolReset(Draw draw) {

			draw.PoolReset();
		}

		static void PoolRelease(Draw draw) {

			draw.OnPoolRelease();
		}
	}

	#region operators

	internal abstract class Branch : Item {

		protected HashSet<Item> m_children;

		protected Branch() : base() {

			m_children = new HashSet<Item>();
		}

		internal abstract void OnChildConditionFulfilled(Item child);

		/// <summary>
		/// Acquires an And or Or from its pool, sets this branch as its parent and adds it to the
		/// children.
		/// </summary>
		internal virtual T CreateChildBranch<T>() where T : Branch {

			System.Type branchType = typeof(T);
			Branch result = null;
			if (branchType == typeof(And)) {
				result = And.pool.Acquire();
				result.SetParent(this);
			}
			else if (branchType == typeof(Or)) {
				result = Or.pool.Acquire();
				result.SetParent(this);
			}
			m_children.Add(result);
			return (result as T);
		}

		/// <summary>
		/// Returns an existing child with the same type, color and cell before creating one. For
		/// example, CreateChildLeaf&lt;Cross&gt;(pd, 2, 15) called twice yields one Cross, so an
		/// And does not wait on a duplicate.
		/// </summary>
		internal virtual T CreateChildLeaf<T>(ProcessData processData, byte color, int cellId) where T : Leaf {

			var children = m_children.GetEnumerator();
			Leaf result = null;
			while (children.MoveNext() && (result == null)) {
				if ((children.Current is Leaf) && ((children.Current as Leaf).IsSame<T>(processData, color, cellId)))
					result = children.Current as Leaf;
			}

			if (result == null) {
				System.Type leafType = typeof(T);

				if (leafType == typeof(Cross)) {
					result = Cross.pool.Acquire();
					result.SetParent(this);
				}
				else if (leafType == typeof(Draw)) {
					result = Draw.pool.Acquire();
					result.SetParent(this);
				}

				result.SetInfo(processData, color, cellId);
				m_children.Add(result);
				return (result as T);
			} else {

				return (result as T);
			}
		}

		internal override void OnPoolRelease() {

			base.OnPoolRelease();
		}

		/// <summary>
		/// The child is removed from the set, its own subtree is released, and only then is the
		/// child itself returned to its matching pool.
		/// </summary>
		protected void DestroyChild(Item child) {

			m_children.Remove(child);

			// destroy sub children
			if (child is Branch)
				(child as Branch).DestroyHierarchy();

			// destroy item
			if (child is Cross)
				Cross.pool.Release(child as Cross);
			else if (child is Draw)
				Draw.pool.Release(child as Draw);
			else if (child is And)
				And.pool.Release(child as And);
			else if (child is Or)
				Or.pool.Release(child as Or);
		}

		/// <summary>
		/// A fresh enumerator is taken on each pass because DestroyChild changes m_children.
		/// </summary>
		protected void DestroyHierarchy() {

			while (m_children.Count > 0) {
				var enumerator = m_children.GetEnumerator();
				enumerator.MoveNext();
				DestroyChild(enumerator.Current);
			}
		}
	}

	internal abstract class Operator : Branch {

		protected Operator() : base() {

		}
	}

	internal class Or : Operator {

		protected Or() : base() {
		}

		internal static readonly Pool<Or> pool = new Pool<Or>(PoolCreate, PoolReset, PoolRelease);

		/// <summary>
		/// An Or inside an Or is the same condition, so the request is folded into this node
		/// instead of adding a level.
		/// </summary>
		internal override T CreateChildBranch<T>() {

			System.Type branchType = typeof(T);
			// if an "OR" child if required, don't create one - return "this
			if (branchType == typeof(Or))
				return (this as T);
			else
				return (base.CreateChildBranch<T>());
		}

		/// <summary>
		/// Any one child firing is enough.
		/// </summary>
		internal override void OnChildConditionFulfilled(Item child) {

			SetFulfilled();
		}

		static Or PoolCreate() {

			return (new Or());
		}

		static void PoolReset(Or or) {

			or.PoolReset();
		}

		static void PoolRelease(Or or) {

			or.OnPoolRelease();
		}
	}

	internal sealed class And : Operator {

		/// <summary>
		/// Counts notifications; each child reports at most once thanks to hasBeenFulfilled.
		/// </summary>
		int m_childrenFullfilledCount;

		And() : base() {
			m_childrenFullfilledCount = 0;
		}

		internal static readonly Pool<And> pool = new Pool<And>(PoolCreate, PoolReset, PoolRelease);

		/// <summary>
		/// An And inside an And is the same condition, so the request is folded into this node.
		/// </summary>
		internal override T CreateChildBranch<T>() {

			System.Type branchType = typeof(T);
			// if an "AND" child if required, don't create one - return "this"
			if (branchType == typeof(And))
				return (this as T);
			else
				return (base.CreateChildBranch<T>());
		}

		/// <summary>
		/// Fires when the count reaches the current number of children. With three children, the
		/// third notification makes 3 == 3. A child added after that point is not counted.
		/// </summary>
		internal override void OnChildConditionFulfilled(Item child) {

			++m_childrenFullfilledCount;
			if (m_children.Count == m_childrenFullfilledCount)
				SetFulfilled();
		}
		/// <summary>
		/// Clears the count so a reused And starts from zero.
		/// </summary>
		internal override void PoolReset() {

			m_childrenFullfilledCount = 0;
			base.PoolReset();
		}

		static And PoolCreate() {

			return (new And());
		}

		static void PoolReset(And and) {

			and.PoolReset();
		}

		static void PoolRelease(And and) {

			and.OnPoolRelease();
		}
	}

	#endregion

	/// <summary>
	/// Top of one callback tree. It hides Or.pool with its own pool and reports to its Engine
	/// instead of to a parent.
	/// </summary>
	internal sealed class Root : Or {

		internal static new readonly Pool<Root> pool = new Pool<Root>(PoolCreate, PoolReset, PoolRelease);

		Engine m_engine;

		Root() : base() {
		}

		internal static Root Create(Engine engine) {

			var result = pool.Acquire();
			result.m_engine = engine;
			return (result);
		}

		/// <summary>
		/// Children are released before the root itself goes back to the Root pool.
		/// </summary>
		internal static void Destroy(Root item) {

			item.DestroyHierarchy();
			pool.Release(item);
		}

		/// <summary>
		/// Reports to the engine every time and leaves hasBeenFulfilled untouched; OnRootFulfilled
		/// ignores the repeats.
		/// </summary>
		protected override void SetFulfilled() {

			m_engine.OnRootFulfilled(this);
		}

		static Root PoolCreate() {

			return (new Root());
		}

		static void PoolReset(Root root) {

			root.PoolReset();
		}

		static void PoolRelease(Root root) {

			root.OnPoolRelease();
		}
	}

	#endregion
}
