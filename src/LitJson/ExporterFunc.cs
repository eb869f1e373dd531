/*
 * Exporter delegates write a value to a JsonWriter, and importer delegates convert input to
 * output, in untyped and generic forms.
 */
namespace LitJson
{
    internal delegate void ExporterFunc (object obj, JsonWriter writer);
    public delegate void ExporterFunc<T> (T obj, JsonWriter writer);

    internal delegate object ImporterFunc (object input);
    public delegate TValue ImporterFunc<TJson,TValue> (TJson input);
}
