//----------------------------------------------------------------------------
// ObjectiveNotifier
// Holder of objective progress notifications; GameSingleton keeps one
// reference to it (no member is used yet).
//----------------------------------------------------------------------------
public class ObjectiveNotifier
{
}
