/// <summary>
/// Signature for a void callback that receives one argument of type T.
/// </summary>
public delegate void Callback<T>(T arg1);
