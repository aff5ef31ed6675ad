/// <summary>
/// Signature for a void callback taking two arguments of independent generic types.
/// </summary>
public delegate void Callback<T, U>(T arg1, U arg2);
