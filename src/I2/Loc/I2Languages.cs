/*
 * Shared declarations for the I2.Loc localization code, with no logic in them. It has interfaces
 * for resolving parameter values, exposing a language source's data and loading assets from
 * bundles. It has enums for spreadsheet update modes, plural categories, translation flags and
 * language-data flags. It also has a table of constant term keys that callers pass in place of
 * literal key text. Each type is only a contract, a set of named values or a list of keys.
 */
using UnityEngine;
using System;
using Object = UnityEngine.Object;

namespace I2.Loc
{
    /// <summary>
    /// Implemented by whatever can supply a value for a named parameter; callers pass the parameter
    /// name and get its text value back.
    /// </summary>
    public interface ILocalizationParamsManager
    {
        string GetParameterValue(string Param);
    }

    /// <summary>
    /// Gives read and write access to the LanguageSourceData an object holds, so code can swap the
    /// data behind a source by assigning SourceData.
    /// </summary>
    public interface ILanguageSource
	{
		LanguageSourceData SourceData { get;  set; }
    }

    /// <summary>
    /// Values are implicit, from None = 0 through AddNewTerms = 3, so reordering members changes
    /// any value already cast to int or stored as a number.
    /// </summary>
    public enum eSpreadsheetUpdateMode { None, Replace, Merge, AddNewTerms }
    /// <summary>
    /// Six plural categories numbered 0 to 5 in declaration order, Zero = 0 and Plural = 5; casting
    /// an int outside 0 to 5 still compiles but yields an unnamed value.
    /// </summary>
    public enum ePluralType { Zero, One, Two, Few, Many, Plural }
    /// <summary>
    /// Byte-sized bit values: Normal is bit 0 and AutoTranslated is bit 1, so the two combined give
    /// 0x3, and a byte holds up to eight such flags.
    /// </summary>
    public enum TranslationFlag : byte {
        Normal = 0x1,
        AutoTranslated = 0x2
    }
    /// <summary>
    /// Each member is a distinct power of two, so members combine with bitwise OR, e.g. DISABLED |
    /// NOT_LOADED = 0x05, and a single one is tested with (value &amp; NOT_LOADED) != 0. A value
    /// with no flag set is 0, which no member names.
    /// </summary>
    public enum eLanguageDataFlags
    {
        DISABLED = 0x01,
        KEEP_LOADED = 0x02,
        NOT_LOADED = 0x04
    }

    /// <summary>
    /// Contract for loading an asset of a given runtime type from a bundle by path.
    /// </summary>
    public interface IResourceManager_Bundles
    {
        /// <summary>
        /// The return type is UnityEngine.Object through the alias at the top of the file; the
        /// alias is needed because importing both UnityEngine and System makes a bare Object
        /// ambiguous.
        /// </summary>
        Object LoadFromBundle(string path, System.Type assetType);
    }

    /// <summary>
    /// Groups term keys as compile-time string constants, so callers use a checked identifier
    /// instead of typing the key text.
    /// </summary>
    public static class ScriptTerms {

        /// <summary>
        /// Each key is the category prefix ScriptAccess, a slash, then the constant's own name,
        /// e.g. CANCEL holds "ScriptAccess/CANCEL"; a new entry should follow the same pattern so
        /// the name and key stay in step.
        /// </summary>
        public static class ScriptAccess
        {
            /// <summary>
            /// Entries follow ordinal name order, where the underscore sorts after letters, so
            /// DISCONNECTING_DEVICES comes before DISCONNECT_OCCURRED_DURING_CONNECTION; keep that
            /// order when adding keys. Because these are const, their values are copied into
            /// calling assemblies at compile time, so changing one means rebuilding those
            /// assemblies.
            /// </summary>
            public const string ADD_COMMENT = "ScriptAccess/ADD_COMMENT";
            public const string ADD_TO_SELECTED_SESSIONS = "ScriptAccess/ADD_TO_SELECTED_SESSIONS";
            public const string BLUETOOTH = "ScriptAccess/BLUETOOTH";
            public const string CANCEL = "ScriptAccess/CANCEL";
            public const string CONNECTED = "ScriptAccess/CONNECTED";
            public const string CONNECTING_DEVICES = "ScriptAccess/CONNECTING_DEVICES";
            public const string CONTINUE = "ScriptAccess/CONTINUE";
            public const string CREATE = "ScriptAccess/CREATE";
            public const string DEFAULT_SETTINGS = "ScriptAccess/DEFAULT_SETTINGS";
            public const string DEVICE_FAILURE = "ScriptAccess/DEVICE_FAILURE";
            public const string DEVICE_STATUS = "ScriptAccess/DEVICE_STATUS";
            public const string DISCONNECTED = "ScriptAccess/DISCONNECTED";
            public const string DISCONNECTING_DEVICES = "ScriptAccess/DISCONNECTING_DEVICES";
            public const string DISCONNECT_OCCURRED_DURING_CONNECTION = "ScriptAccess/DISCONNECT_OCCURRED_DURING_CONNECTION";
            public const string DISCOVERING_DEVICES = "ScriptAccess/DISCOVERING_DEVICES";
            public const string DISCOVERING_PORTS = "ScriptAccess/DISCOVERING_PORTS";
            public const string DOWNLOAD = "ScriptAccess/DOWNLOAD";
            public const string DOWNLOADING = "ScriptAccess/DOWNLOADING";
            public const string DOWNLOADING_COMPLETE = "ScriptAccess/DOWNLOADING_COMPLETE";
            public const string DOWNLOADING_SESSION_DONT_DISCONNECT = "ScriptAccess/DOWNLOADING_SESSION_DONT_DISCONNECT";
            public const string DOWNLOAD_FROM_FN_EXPERT = "ScriptAccess/DOWNLOAD_FROM_FN_EXPERT";
            public const string DO_YOU_WANT_TO_SAVE_CHANGES = "ScriptAccess/DO_YOU_WANT_TO_SAVE_CHANGES";
            public const string ENTERING_SOFTWARE_ZERO_MODE = "ScriptAccess/ENTERING_SOFTWARE_ZERO_MODE";
            public const string ENTER_FOLDER_NAME = "ScriptAccess/ENTER_FOLDER_NAME";
            public const string EXIT = "ScriptAccess/EXIT";
            public const string EXIT_SESSION = "ScriptAccess/EXIT_SESSION";
            public const string FAILED_TO_ADD_DEVICES = "ScriptAccess/FAILED_TO_ADD_DEVICES";
            public const string FAILED_TO_ADD_DEVICE_AT_PORT = "ScriptAccess/FAILED_TO_ADD_DEVICE_AT_PORT";
            public const string FIELD = "ScriptAccess/FIELD";
            public const string FILE_SAVED_TO = "ScriptAccess/FILE_SAVED_TO";
            public const string FILE_WITH_NAME_ALREADY_EXISTS = "ScriptAccess/FILE_WITH_NAME_ALREADY_EXISTS";
            public const string FOLDER_NAME = "ScriptAccess/FOLDER_NAME";
            public const string HIT = "ScriptAccess/HIT";
            public const string KNEELING = "ScriptAccess/KNEELING";
            public const string LANGUAGE_SELECTION = "ScriptAccess/LANGUAGE_SELECTION";
            public const string LOAD = "ScriptAccess/LOAD";
            public const string LOAD_FROM_COMPUTER = "ScriptAccess/LOAD_FROM_COMPUTER";
            public const string MARKSMANSHIP = "ScriptAccess/MARKSMANSHIP";
            public const string MISS = "ScriptAccess/MISS";
            public const string NETWORK_CONNECTION_ESTABLISHED = "ScriptAccess/NETWORK_CONNECTION_ESTABLISHED";
            public const string NETWORK_CONNECTION_LOST = "ScriptAccess/NETWORK_CONNECTION_LOST";
            public const string NEW_COMMENT = "ScriptAccess/NEW_COMMENT";
            public const string NEW_FOLDER = "ScriptAccess/NEW_FOLDER";
            public const string NO = "ScriptAccess/NO";
            public const string NO_SESSIONS_FOUND = "ScriptAccess/NO_SESSIONS_FOUND";
            public const string OK = "ScriptAccess/OK";
            public const string PRINT = "ScriptAccess/PRINT";
            public const string PRINT_SESSION = "ScriptAccess/PRINT_SESSION";
            public const string PRONE = "ScriptAccess/PRONE";
            public const string QUIT_APPLICATION = "ScriptAccess/QUIT_APPLICATION";
            public const string RECONNECT = "ScriptAccess/RECONNECT";
            public const string RECOVERING = "ScriptAccess/RECOVERING";
            public const string REGISTERING_DEVICES = "ScriptAccess/REGISTERING_DEVICES";
            public const string REMOVE = "ScriptAccess/REMOVE";
            public const string REMOVE_FOLDER = "ScriptAccess/REMOVE_FOLDER";
            public const string REMOVE_FROM_SELECTED_SESSIONS = "ScriptAccess/REMOVE_FROM_SELECTED_SESSIONS";
            public const string REMOVE_SHOT = "ScriptAccess/REMOVE_SHOT";
            public const string REPLACE = "ScriptAccess/REPLACE";
            public const string RESTART = "ScriptAccess/RESTART";
            public const string RESTART_SESSION = "ScriptAccess/RESTART_SESSION";
            public const string SAVE = "ScriptAccess/SAVE";
            public const string SAVE_CHANGES = "ScriptAccess/SAVE_CHANGES";
            public const string SAVE_FILE = "ScriptAccess/SAVE_FILE";
            public const string SAVE_SESSION = "ScriptAccess/SAVE_SESSION";
            public const string SCANNING_FOR_DEVICES_DONT_DISCONNECT = "ScriptAccess/SCANNING_FOR_DEVICES_DONT_DISCONNECT";
            public const string SETTINGS_SENT_TO_DEVICE = "ScriptAccess/SETTINGS_SENT_TO_DEVICE";
            public const string SHOT = "ScriptAccess/SHOT";
            public const string SITTING = "ScriptAccess/SITTING";
            public const string SOFTWARE_ZERO = "ScriptAccess/SOFTWARE_ZERO";
            public const string STANDING = "ScriptAccess/STANDING";
            public const string STAND_ALONE = "ScriptAccess/STAND_ALONE";
            public const string SURE_DELETE_FOLDER = "ScriptAccess/SURE_DELETE_FOLDER";
            public const string SURE_EXIT_SESSION = "ScriptAccess/SURE_EXIT_SESSION";
            public const string SURE_QUIT_APPLICATION = "ScriptAccess/SURE_QUIT_APPLICATION";
            public const string SURE_RESTART_ALL_SESSIONS = "ScriptAccess/SURE_RESTART_ALL_SESSIONS";
            public const string SURE_RESTART_SESSION = "ScriptAccess/SURE_RESTART_SESSION";
            public const string SURE_WANT_TO_REMOVE_SHOT = "ScriptAccess/SURE_WANT_TO_REMOVE_SHOT";
            public const string SURE_WANT_TO_RESET_TO_DEFAULT_SETTINGS = "ScriptAccess/SURE_WANT_TO_RESET_TO_DEFAULT_SETTINGS";
            public const string UNKNOWN = "ScriptAccess/UNKNOWN";
            public const string UNSAVED_DATA_WILL_BE_LOST = "ScriptAccess/UNSAVED_DATA_WILL_BE_LOST";
            public const string UPLOADING = "ScriptAccess/UPLOADING";
            public const string UPLOADING_SESSION_SETTINGS = "ScriptAccess/UPLOADING_SESSION_SETTINGS";
            public const string UPLOAD_COMPLETE = "ScriptAccess/UPLOAD_COMPLETE";
            public const string UPLOAD_FAILED = "ScriptAccess/UPLOAD_FAILED";
            public const string UPLOAD_TO_DEVICE = "ScriptAccess/UPLOAD_TO_DEVICE";
            public const string USB = "ScriptAccess/USB";
            public const string VALIDATING = "ScriptAccess/VALIDATING";
            public const string YES = "ScriptAccess/YES";
        }

    }
}
