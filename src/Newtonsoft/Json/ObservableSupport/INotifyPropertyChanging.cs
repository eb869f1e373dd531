/*
 * Exposes a PropertyChanging event typed by PropertyChangingEventHandler.
 */
namespace Newtonsoft.Json.ObservableSupport
{
    public interface INotifyPropertyChanging
    {
        event PropertyChangingEventHandler PropertyChanging;
    }
}
