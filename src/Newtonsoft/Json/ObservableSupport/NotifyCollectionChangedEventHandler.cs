/*
 * Handler signature taking a sender and NotifyCollectionChangedEventArgs.
 */
namespace Newtonsoft.Json.ObservableSupport
{
    public delegate void NotifyCollectionChangedEventHandler (object sender, NotifyCollectionChangedEventArgs e);
}
