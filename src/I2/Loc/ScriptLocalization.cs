/*
 * Exposes each UI text term as a static string property, so calling code names a term by property
 * instead of typing its key by hand. Every getter passes a fixed key of the form
 * "ScriptAccess/<property name>" to LocalizationManager.GetTranslation and returns the result
 * unchanged. Nothing is stored between reads, so each access asks LocalizationManager again and
 * gets whatever it returns at that moment. The properties share no state and need no particular
 * call order.
 */
namespace I2.Loc
{ 
	/// <summary>
	/// Static, so it is never instantiated; the nested class supplies the category part of every
	/// key built here.
	/// </summary>
	public static class ScriptLocalization
	{ 
		/// <summary>
		/// Each key is the category "ScriptAccess/" followed by the exact property name; for
		/// example, ADD_COMMENT looks up "ScriptAccess/ADD_COMMENT". Only the string literal
		/// reaches the lookup, not the property name, so a new term needs its literal spelled
		/// exactly as the term known to LocalizationManager.
		/// </summary>
		public static class ScriptAccess
		{ 
			public static string ADD_COMMENT
			{
				// The lookup runs again on every read, so a UI element that keeps this string
				// holds its old text until it reads the property again.
				get
				{
					// Renaming ADD_COMMENT changes only the C# name that callers use, because the
					// lookup still uses this literal; editing the literal instead points the
					// property at a different term.
					return LocalizationManager.GetTranslation ("ScriptAccess/ADD_COMMENT");
				}
			}
			public static string ADD_TO_SELECTED_SESSIONS
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/ADD_TO_SELECTED_SESSIONS");
				}
			}
			public static string BLUETOOTH
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/BLUETOOTH");
				}
			}
			public static string CANCEL
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/CANCEL");
				}
			}
			public static string CONNECTED
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/CONNECTED");
				}
			}
			public static string CONNECTING_DEVICES
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/CONNECTING_DEVICES");
				}
			}
			public static string CONTINUE
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/CONTINUE");
				}
			}
			public static string CREATE
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/CREATE");
				}
			}
			public static string DEFAULT_SETTINGS
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/DEFAULT_SETTINGS");
				}
			}
			public static string DEVICE_FAILURE
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/DEVICE_FAILURE");
				}
			}
			public static string DEVICE_STATUS
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/DEVICE_STATUS");
				}
			}
			public static string DISCONNECTED
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/DISCONNECTED");
				}
			}
			public static string DISCONNECTING_DEVICES
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/DISCONNECTING_DEVICES");
				}
			}
			/// <summary>
			/// Properties follow ordinal (ASCII) order, in which the underscore sorts after
			/// letters. That is why DISCONNECTED and DISCONNECTING_DEVICES come before
			/// DISCONNECT_OCCURRED_DURING_CONNECTION. Keeping this order makes a new term easy to
			/// place and a duplicate easy to spot; a duplicate property name would also stop the
			/// class compiling.
			/// </summary>
			public static string DISCONNECT_OCCURRED_DURING_CONNECTION
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/DISCONNECT_OCCURRED_DURING_CONNECTION");
				}
			}
			public static string DISCOVERING_DEVICES
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/DISCOVERING_DEVICES");
				}
			}
			public static string DISCOVERING_PORTS
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/DISCOVERING_PORTS");
				}
			}
			public static string DOWNLOAD
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/DOWNLOAD");
				}
			}
			public static string DOWNLOADING
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/DOWNLOADING");
				}
			}
			public static string DOWNLOADING_COMPLETE
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/DOWNLOADING_COMPLETE");
				}
			}
			public static string DOWNLOADING_SESSION_DONT_DISCONNECT
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/DOWNLOADING_SESSION_DONT_DISCONNECT");
				}
			}
			public static string DOWNLOAD_FROM_FN_EXPERT
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/DOWNLOAD_FROM_FN_EXPERT");
				}
			}
			public static string DO_YOU_WANT_TO_SAVE_CHANGES
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/DO_YOU_WANT_TO_SAVE_CHANGES");
				}
			}
			public static string ENTERING_SOFTWARE_ZERO_MODE
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/ENTERING_SOFTWARE_ZERO_MODE");
				}
			}
			public static string ENTER_FOLDER_NAME
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/ENTER_FOLDER_NAME");
				}
			}
			public static string EXIT
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/EXIT");
				}
			}
			public static string EXIT_SESSION
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/EXIT_SESSION");
				}
			}
			public static string FAILED_TO_ADD_DEVICES
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/FAILED_TO_ADD_DEVICES");
				}
			}
			public static string FAILED_TO_ADD_DEVICE_AT_PORT
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/FAILED_TO_ADD_DEVICE_AT_PORT");
				}
			}
			public static string FIELD
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/FIELD");
				}
			}
			public static string FILE_SAVED_TO
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/FILE_SAVED_TO");
				}
			}
			public static string FILE_WITH_NAME_ALREADY_EXISTS
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/FILE_WITH_NAME_ALREADY_EXISTS");
				}
			}
			public static string FOLDER_NAME
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/FOLDER_NAME");
				}
			}
			public static string HIT
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/HIT");
				}
			}
			public static string KNEELING
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/KNEELING");
				}
			}
			public static string LANGUAGE_SELECTION
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/LANGUAGE_SELECTION");
				}
			}
			public static string LOAD
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/LOAD");
				}
			}
			public static string LOAD_FROM_COMPUTER
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/LOAD_FROM_COMPUTER");
				}
			}
			public static string MARKSMANSHIP
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/MARKSMANSHIP");
				}
			}
			public static string MISS
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/MISS");
				}
			}
			public static string NETWORK_CONNECTION_ESTABLISHED
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/NETWORK_CONNECTION_ESTABLISHED");
				}
			}
			public static string NETWORK_CONNECTION_LOST
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/NETWORK_CONNECTION_LOST");
				}
			}
			public static string NEW_COMMENT
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/NEW_COMMENT");
				}
			}
			public static string NEW_FOLDER
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/NEW_FOLDER");
				}
			}
			public static string NO
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/NO");
				}
			}
			public static string NO_SESSIONS_FOUND
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/NO_SESSIONS_FOUND");
				}
			}
			/// <summary>
			/// Short names such as OK, YES and NO still build full category keys, such as
			/// "ScriptAccess/OK". Their keys therefore differ from a term named OK in any other
			/// category.
			/// </summary>
			public static string OK
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/OK");
				}
			}
			public static string PRINT
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/PRINT");
				}
			}
			public static string PRINT_SESSION
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/PRINT_SESSION");
				}
			}
			public static string PRONE
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/PRONE");
				}
			}
			public static string QUIT_APPLICATION
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/QUIT_APPLICATION");
				}
			}
			public static string RECONNECT
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/RECONNECT");
				}
			}
			public static string RECOVERING
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/RECOVERING");
				}
			}
			public static string REGISTERING_DEVICES
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/REGISTERING_DEVICES");
				}
			}
			public static string REMOVE
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/REMOVE");
				}
			}
			public static string REMOVE_FOLDER
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/REMOVE_FOLDER");
				}
			}
			public static string REMOVE_FROM_SELECTED_SESSIONS
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/REMOVE_FROM_SELECTED_SESSIONS");
				}
			}
			public static string REMOVE_SHOT
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/REMOVE_SHOT");
				}
			}
			public static string REPLACE
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/REPLACE");
				}
			}
			public static string RESTART
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/RESTART");
				}
			}
			public static string RESTART_SESSION
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/RESTART_SESSION");
				}
			}
			public static string SAVE
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/SAVE");
				}
			}
			public static string SAVE_CHANGES
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/SAVE_CHANGES");
				}
			}
			public static string SAVE_FILE
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/SAVE_FILE");
				}
			}
			public static string SAVE_SESSION
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/SAVE_SESSION");
				}
			}
			public static string SCANNING_FOR_DEVICES_DONT_DISCONNECT
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/SCANNING_FOR_DEVICES_DONT_DISCONNECT");
				}
			}
			public static string SETTINGS_SENT_TO_DEVICE
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/SETTINGS_SENT_TO_DEVICE");
				}
			}
			public static string SHOT
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/SHOT");
				}
			}
			public static string SITTING
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/SITTING");
				}
			}
			public static string SOFTWARE_ZERO
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/SOFTWARE_ZERO");
				}
			}
			public static string STANDING
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/STANDING");
				}
			}
			public static string STAND_ALONE
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/STAND_ALONE");
				}
			}
			public static string SURE_DELETE_FOLDER
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/SURE_DELETE_FOLDER");
				}
			}
			public static string SURE_EXIT_SESSION
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/SURE_EXIT_SESSION");
				}
			}
			/// <summary>
			/// QUIT_APPLICATION and SURE_QUIT_APPLICATION are separate keys, so changing the
			/// literal of one leaves the other's text untouched.
			/// </summary>
			public static string SURE_QUIT_APPLICATION
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/SURE_QUIT_APPLICATION");
				}
			}
			public static string SURE_RESTART_ALL_SESSIONS
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/SURE_RESTART_ALL_SESSIONS");
				}
			}
			public static string SURE_RESTART_SESSION
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/SURE_RESTART_SESSION");
				}
			}
			public static string SURE_WANT_TO_REMOVE_SHOT
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/SURE_WANT_TO_REMOVE_SHOT");
				}
			}
			public static string SURE_WANT_TO_RESET_TO_DEFAULT_SETTINGS
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/SURE_WANT_TO_RESET_TO_DEFAULT_SETTINGS");
				}
			}
			public static string UNKNOWN
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/UNKNOWN");
				}
			}
			public static string UNSAVED_DATA_WILL_BE_LOST
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/UNSAVED_DATA_WILL_BE_LOST");
				}
			}
			public static string UPLOADING
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/UPLOADING");
				}
			}
			public static string UPLOADING_SESSION_SETTINGS
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/UPLOADING_SESSION_SETTINGS");
				}
			}
			public static string UPLOAD_COMPLETE
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/UPLOAD_COMPLETE");
				}
			}
			public static string UPLOAD_FAILED
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/UPLOAD_FAILED");
				}
			}
			public static string UPLOAD_TO_DEVICE
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/UPLOAD_TO_DEVICE");
				}
			}
			public static string USB
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/USB");
				}
			}
			public static string VALIDATING
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/VALIDATING");
				}
			}
			/// <summary>
			/// As with every property here, the returned string is whatever GetTranslation gives
			/// for the key; this class adds no fallback, formatting or trimming of its own.
			/// </summary>
			public static string YES
			{
				get
				{
					return LocalizationManager.GetTranslation ("ScriptAccess/YES");
				}
			}
		}
	}
}
