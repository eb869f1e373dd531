/// <summary>
/// Enums with explicit integer codes, so an int cast lands on a fixed member; several lists skip
/// numbers or are declared out of numeric order.
/// </summary>
public enum GPAchievementState {
    STATE_UNLOCKED = 0,
    STATE_REVEALED = 1,
    STATE_HIDDEN = 2
};

public enum GPAchievementType {
    TYPE_STANDARD = 0,
    TYPE_INCREMENTAL
};

public enum GPBoardTimeSpan {
    /// <summary>
    /// Declared from ALL_TIME down, but the values run TODAY zero, WEEK one, ALL_TIME two.
    /// </summary>
    ALL_TIME = 2,
    WEEK = 1,
    TODAY = 0
};

public enum GPCollectionType {
    GLOBAL = 0,
    FRIENDS
};

public enum GPConnectionState
{
    STATE_UNCONFIGURED = 0,
    STATE_DISCONNECTED = 1,
    STATE_CONNECTING = 2,
    STATE_CONNECTED = 3
}

public enum GPGameRequestType {
    TYPE_GIFT = 1,
    TYPE_WISH
}

public enum GPLogLevel
{
    VERBOSE = 0,
    INFO = 1,
    WARNING = 2,
    ERROR = 3
};

public enum GP_AppStateStatusCodes
{
    STATUS_OK = 0,
    STATUS_INTERNAL_ERROR = 1,
    STATUS_CLIENT_RECONNECT_REQUIRED = 2,
    STATUS_NETWORK_ERROR_STALE_DATA = 3,
    STATUS_NETWORK_ERROR_NO_DATA = 4,
    STATUS_NETWORK_ERROR_OPERATION_DEFERRED = 5,
    STATUS_NETWORK_ERROR_OPERATION_FAILED = 6,
    STATUS_DEVELOPER_ERROR = 7,
    /// <summary>
    /// Codes jump from seven to fourteen, so casting eight to thirteen gives a value with no named
    /// member.
    /// </summary>
    STATUS_INTERRUPTED = 14,
    STATUS_TIMEOUT = 15,
    STATUS_WRITE_OUT_OF_DATE_VERSION = 2000,
    STATUS_WRITE_SIZE_EXCEEDED = 2001,
    STATUS_STATE_KEY_NOT_FOUND = 2002,
    STATUS_STATE_KEY_LIMIT_EXCEEDED = 2003
}

public enum GP_GamesActivityResultCodes
{
    /// <summary>
    /// Success is -1, not zero, so a default-initialised field reads as RESULT_CANCELED.
    /// </summary>
    RESULT_OK = -1,
    RESULT_CANCELED = 0,
    RESULT_FIRST_USER = 1,
    RESULT_RECONNECT_REQUIRED = 10001,
    RESULT_SIGN_IN_FAILED = 10002,
    RESULT_LICENSE_FAILED = 10003,
    RESULT_APP_MISCONFIGURED = 10004,
    RESULT_LEFT_ROOM = 10005,
    RESULT_NETWORK_FAILURE = 10006,
    RESULT_SEND_REQUEST_FAILED = 10007,
    RESULT_INVALID_ROOM = 10008
}

public enum GP_InvitationType {
    INVITATION_TYPE_REAL_TIME = 0,
    INVITATION_TYPE_TURN_BASED = 1
};

public enum GP_PlayServicesStatus {
    SUCCESS = 0,
    SERVICE_MISSING = 1,
    /// <summary>
    /// Eighteen sits before two, three and nine, so declaration order doesn't follow value order.
    /// </summary>
    SERVICE_UPDATING = 18,
    SERVICE_VERSION_UPDATE_REQUIRED = 2,
    SERVICE_DISABLED = 3,
    SERVICE_INVALID = 9
};

public enum GP_QuestSortOrder {
    SORT_ORDER_RECENTLY_UPDATED_FIRST = 0,
    SORT_ORDER_ENDING_SOON_FIRST = 1
};

public enum GP_QuestState {
    /// <summary>
    /// Starts at one, so a default zero matches no member.
    /// </summary>
    STATE_UPCOMING = 1,
    STATE_OPEN = 2,
    STATE_ACCEPTED = 3,
    STATE_COMPLETED = 4,
    STATE_EXPIRED = 5,
    STATE_FAILED = 6,
};
