/// <summary>
/// Callback that receives an integer progress value.
/// </summary>
public delegate void ProgressHandler(int progress);
