/*
 * Reports a sequence as still needing processing exactly while it is not completed.
 */
namespace Solver
{
    internal class SequenceProcessChecker
    {
        internal SequenceProcessChecker()
        {
        }

        internal bool Check(Sequence sequence)
        {
            return !sequence.IsCompleted();
        }
    }
}
