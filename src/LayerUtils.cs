/// <summary>
/// Layer name constants for LayerMask.NameToLayer and a fixed ground mask.
/// </summary>
internal static class LayerUtils 
{
    public const string UI = "UI";
    public const string DEFAULT = "Default";
    public const string BOSS = "Boss";

    public static int GroundMask()
    {
        return 1;
    }
    
}
