/// <summary>
/// Signature for a void callback taking three arguments of independent generic types.
/// </summary>
public delegate void Callback<T, U, V>(T arg1, U arg2, V arg3);
