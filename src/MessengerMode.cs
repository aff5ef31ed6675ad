/// <summary>
/// Listener requirement modes: DONT_REQUIRE_LISTENER is 0 and so the default, and REQUIRE_LISTENER
/// is 1.
/// </summary>
public enum MessengerMode {
	DONT_REQUIRE_LISTENER,
	REQUIRE_LISTENER,
}
