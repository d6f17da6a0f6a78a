/*
 * Base for classes wrapping one t_Class instance, with a read-only flag fixed at construction.
 */
namespace Solver
{
    internal abstract class Wrapper<t_Class>
    {
        internal readonly bool isReadOnly;
        protected readonly t_Class m_instance;

        protected Wrapper(t_Class a_instance, bool a_isReadOnly)
        {
            isReadOnly = a_isReadOnly;
            m_instance = a_instance;
        }
    }
}
