/*
 * Holds a received command's name and JSON parameters, decoding them on each access either with
 * MiniJSON or into a given type.
 */
using Newtonsoft.Json;

public class Command
{
    public Command(string name, string json)
    {
        Name = name;
        Json = json;
    }

    public string Name { get; private set; }

    public object Body
    {
        get { return MiniJSON.JSON.JsonDecode(Json); }
    }

    public string Json { get; private set; }

    public T ReadObject<T>()
    {
        return JsonConvert.DeserializeObject<T>(Json);
    }
}
