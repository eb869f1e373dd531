/*
 * Collection change kinds Add 0, Remove 1, Replace 2, Move 3 and Reset 4.
 */
namespace Newtonsoft.Json.ObservableSupport
{
    public enum NotifyCollectionChangedAction
    {
        Add,
        Remove,
        Replace,
        Move,
        Reset
    }
}
