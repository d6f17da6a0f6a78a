/*
 * Stores operations as a forest in a flat array of OperationIndexer nodes. Each node holds its own
 * index, its parent's index and its children's indexes, and parentless nodes are listed in
 * m_rootIndexes. A new tree is a single chain in array order. AddTree then grafts another tree's
 * branches onto it, sharing leading nodes whose operation is the very same object. Nodes are only
 * appended, never removed, so stored indexes stay valid; Flatten reads them depth first and
 * GetLogInfo prints them as an indented tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Solver
{
    internal class OperationTree
    {
        private List<int> m_rootIndexes;
        private OperationIndexer[] m_internalArray;

        /// <summary>
        /// Element i gets parent i-1, so element 0 is the only root and the array forms one path.
        /// Each parent is stored before its child, which Affect relies on.
        /// </summary>
        internal OperationTree(Operation[] operations)
        {
            m_internalArray = new OperationIndexer[operations.Length];
            m_rootIndexes = new List<int>();
            for (int operationsCount = 0; operationsCount < operations.Length; ++operationsCount)
            {
                OperationIndexer.Affect(this, operations[operationsCount], operationsCount, operationsCount - 1);
            }
        }

        /// <summary>
        /// Each root of the other tree is matched against this tree's roots as they were before any
        /// graft. The other tree is only read; its nodes are copied into this array under new
        /// indexes.
        /// </summary>
        internal void AddTree(OperationTree operations)
        {
            List<OperationIndexer> root = m_rootIndexes.ConvertAll(item => m_internalArray[item]);
            List<OperationIndexer> otherRoot = operations.m_rootIndexes.ConvertAll(item => operations.m_internalArray[item]);

            for (int otherChildId = 0; otherChildId < otherRoot.Count; ++otherChildId)
            {
                AddBranch(root, operations, otherRoot[otherChildId]);
            }
        }

        /// <summary>
        /// Collects operations depth first, each node before its children, with roots in the order
        /// they were added.
        /// </summary>
        internal Operation[] Flatten()
        {
            List<Operation> operations = new List<Operation>();
            for (int rootIndexId = 0; rootIndexId < m_rootIndexes.Count; ++rootIndexId)
            {
                this.FlattenBranch(m_rootIndexes[rootIndexId], ref operations);
            }

            return operations.ToArray();
        }

        /// <summary>
        /// Each root starts a new line. GetChildLogInfo prefixes every node with five spaces per
        /// depth level and '|_'.
        /// </summary>
        internal void GetLogInfo(ref StringBuilder message)
        {
            for (int movesCount = 0; movesCount < m_rootIndexes.Count; ++movesCount)
            {
                if (movesCount > 0)
                {
                    message.Append("\n");
                }
                this.GetChildLogInfo(ref message, m_rootIndexes[movesCount], 0);
            }
        }

        /// <summary>
        /// Walks the other branch downward while each node's operation is the same object as a node
        /// at the current trunk level, descending in this tree in step. Returns false when the
        /// whole branch is already present. Otherwise the first unmatched node's subtree is copied
        /// under the last matched node, or added as a new root. Example: for this A→B and other A→C
        /// with A shared, A matches, the trunk becomes [B], and C is copied as a second child of A.
        /// </summary>
        private bool AddBranch(List<OperationIndexer> trunk, OperationTree otherTree, OperationIndexer operationsBranch)
        {
            // Parent for a graft at the current level. It is -1 for roots, so a graft there
            // becomes a new root. The trunk must not be empty here.
            int correspondingParentIndexInTrunk = trunk[0].parentIndex;
            bool mergeAllowed = false;
            bool inMultiBranch = false;

            OperationIndexer cursor = operationsBranch;
            while (cursor != null && !inMultiBranch)
            {
                // Operation has no == overload, so this matches by reference, not by IsEquivalent.
                int correspondingIndex = trunk.FindIndex(item => item.operation == cursor.operation);
                if (correspondingIndex >= 0 && correspondingIndex < trunk.Count)
                {
                    if (cursor.childrenIndexes.Count > 0)
                    {
                        // At a fork, each child of the other branch is handled separately against
                        // the matched node's children. If the matched node is a leaf here, every
                        // child subtree is copied beneath it.
                        inMultiBranch = cursor.childrenIndexes.Count > 1;
                        if (inMultiBranch)
                        {
                            int matchedIndex = trunk[correspondingIndex].thisIndex;
                            trunk = trunk[correspondingIndex].childrenIndexes.ConvertAll(item => m_internalArray[item]);
                            if (trunk.Count == 0)
                            {
                                for (int childId = 0; childId < cursor.childrenIndexes.Count; ++childId)
                                {
                                    int graftIndex = m_internalArray.Length;
                                    Array.Resize(ref m_internalArray, graftIndex + ComputeTreeSize(otherTree.m_internalArray, cursor.childrenIndexes[childId]));
                                    OperationIndexer.AffectTree(this, otherTree, cursor.childrenIndexes[childId], ref graftIndex, matchedIndex);
                                }
                                return true;
                            }

                            bool result = false;
                            for (int childId = 0; childId < cursor.childrenIndexes.Count; ++childId)
                            {
                                result |= AddBranch(trunk, otherTree, otherTree.m_internalArray[cursor.childrenIndexes[childId]]);
                            }

                            return result;
                        }
                        else
                        {
                            cursor = otherTree.m_internalArray[cursor.childrenIndexes[0]];
                            // The matched node becomes the parent for a graft below it.
                            correspondingParentIndexInTrunk = trunk[correspondingIndex].thisIndex;
                            trunk = trunk[correspondingIndex].childrenIndexes.ConvertAll(item => m_internalArray[item]);
                        }
                    }
                    else
                    {
                        // A matched leaf means the branch adds nothing new.
                        return false;
                    }
                }
                else
                {
                    mergeAllowed = true;
                    break;
                }
            }

            // The array grows by exactly the subtree size, and AffectTree fills the new slots from
            // the old length upward, so the array has no gaps.
            int previousTreeSize = m_internalArray.Length;
            int otherTreeSize = ComputeTreeSize(otherTree.m_internalArray, cursor.thisIndex);

            Array.Resize(ref m_internalArray, m_internalArray.Length + otherTreeSize);
            m_internalArray[previousTreeSize] = null;
            OperationIndexer.AffectTree(this, otherTree, cursor.thisIndex, ref previousTreeSize, correspondingParentIndexInTrunk);
            return true;
        }

        /// <summary>
        /// Counts a node plus all its descendants recursively; for example, a node with two leaf
        /// children gives 3.
        /// </summary>
        private int ComputeTreeSize(OperationIndexer[] internalArray, int nItemId)
        {
            int childrenSize = 0;
            if (internalArray[nItemId].childrenIndexes != null)
            {
                for (int childId = 0; childId < internalArray[nItemId].childrenIndexes.Count; ++childId)
                {
                    childrenSize += ComputeTreeSize(internalArray, internalArray[nItemId].childrenIndexes[childId]);
                }
            }
            return childrenSize + 1;
        }

        private void FlattenBranch(int index, ref List<Operation> operations)
        {
            operations.Add(m_internalArray[index].operation);
            for (int childId = 0; childId < m_internalArray[index].childrenIndexes.Count; ++childId)
            {
                FlattenBranch(m_internalArray[index].childrenIndexes[childId], ref operations);
            }
        }

        /// <summary>
        /// Appends this node, then each child on its own line one level deeper, so the text follows
        /// the same order as Flatten.
        /// </summary>
        internal void GetChildLogInfo(ref StringBuilder message, int parentIndex, int depth)
        {
            for (int i = 0; i < depth; ++i)
            {
                message.Append("     ");
            }
            message.Append("|_");

            OperationIndexer indexer = m_internalArray[parentIndex];
            indexer.operation.GetLogInfo(ref message);
            for (int childIndex = 0; childIndex < indexer.childrenIndexes.Count; ++childIndex)
            {
                message.Append("\n");
                this.GetChildLogInfo(ref message, indexer.childrenIndexes[childIndex], depth + 1);
            }
        }

        /// <summary>
        /// One node of the tree; thisIndex equals its slot in the owning array.
        /// </summary>
        private class OperationIndexer
        {
            internal readonly int thisIndex;
            internal readonly int parentIndex;
            internal readonly List<int> childrenIndexes;
            internal readonly Operation operation;

            private OperationIndexer(Operation a_operation, int a_thisIndex, int a_parentIndex)
            {
                operation = a_operation;
                thisIndex = a_thisIndex;
                parentIndex = a_parentIndex;

                childrenIndexes = new List<int>();
            }

            /// <summary>
            /// Creates the node, stores it at a_thisIndex and links it to its parent's child list,
            /// or to the roots when the parent index is negative. The parent's slot must already be
            /// filled.
            /// </summary>
            internal static void Affect(OperationTree a_tree, Operation a_operation, int a_thisIndex, int a_parentIndex)
            {
                OperationIndexer indexer = new OperationIndexer(a_operation, a_thisIndex, a_parentIndex);
                a_tree.m_internalArray[a_thisIndex] = indexer;

                if (indexer.parentIndex >= 0)
                {
                    a_tree.m_internalArray[indexer.parentIndex].childrenIndexes.Add(a_thisIndex);
                }
                else
                {
                    a_tree.m_rootIndexes.Add(a_thisIndex);
                }
            }

            /// <summary>
            /// Copies a subtree of the other tree in preorder into consecutive slots starting at
            /// a_thisIndex. The ref index advances across the recursion so sibling subtrees follow
            /// one another, and nextParentIndex keeps this node's own slot as the parent for its
            /// children.
            /// </summary>
            internal static void AffectTree(OperationTree a_tree, OperationTree a_otherTree, int a_otherCursorId, ref int a_thisIndex, int a_parentIndex)
            {
                OperationIndexer otherIndexer = a_otherTree.m_internalArray[a_otherCursorId];
                int nextParentIndex = a_thisIndex;

                OperationIndexer.Affect(a_tree, otherIndexer.operation, a_thisIndex, a_parentIndex);
                a_thisIndex++;
                if (otherIndexer.childrenIndexes != null && otherIndexer.childrenIndexes.Count > 0)
                {
                    for (int childId = 0; childId < otherIndexer.childrenIndexes.Count; ++childId)
                    {
                        AffectTree(a_tree, a_otherTree, otherIndexer.childrenIndexes[childId], ref a_thisIndex, nextParentIndex);
                    }
                }
            }
        }
    }
}
