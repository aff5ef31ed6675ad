/// <summary>
/// Signature for a void callback that takes no arguments and returns nothing.
/// </summary>
public delegate void Callback();
