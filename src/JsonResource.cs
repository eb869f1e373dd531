/// <summary>
/// Holds data decoded once from a JSON string at construction, with an empty Url because nothing is
/// loaded from anywhere.
/// </summary>
class JsonResource : IResource
{
    private object data;

    public JsonResource(ILogger logger, string json)
        : base(logger)
    {
        data = JSON.JsonDecode(json);
    }

    //-- IResource  ------------------------

    public override object Data
    {
        get { return data; }
    }

    public override string Url
    {
        get { return string.Empty; }
    }
}
