/*
 * Names the signed result codes of circulation operations: zero for success, one for granted group
 * access, a run of negative values for failures, and small positive values for transaction
 * outcomes such as a generated fine or an override.
 */
namespace M3CircEnhanced
{
    /// <summary>
    /// Every member has an explicit value, so reordering them changes nothing, and no two members
    /// share a value. A sign test alone separates the negative error codes from the rest.
    /// </summary>
    enum ErrorCodes
    {
        // ------------ Group Level Errors -------------------------- 
        GROUP_ACCESS_PROVIDED = 1,
        /// <summary>
        /// Zero is also the default of an unassigned field of this type, so such a field reads as
        /// success.
        /// </summary>
        OPERATION_SUCCESS = 0,
        /// <summary>
        /// The error codes run one apart from -200 here up to -134 at the end, 67 values in all. A
        /// member added after -134 with no value would take -133. Any integer outside the listed
        /// values can still be cast to this type but matches no name.
        /// </summary>
        ERROR_GENERAL = -200,
        ERROR_BARCODE_DELETED = -199,
        ERROR_BARCODE_DETACHED = -198,
        ERROR_BARCODE_EXPIRED = -197,
        ERROR_BARCODE_INVALID = -196,
        ERROR_BARCODE_LOST = -195,
        ERROR_BOOKING_MODULE_NOT_AVAILABLE = -194,
        ERROR_CANNOT_RESERVE_OR_HOLD_ITEM = -193,
        ERROR_CONFIGURE_DATETIME = -192,
        ERROR_DATABASE_LOGIN_REQUIRED = -191,
        ERROR_DIFFERENT_REQUESTED_AND_OBJECT_DBISN = -190,
        ERROR_EMPTY_APP_STRING = -189,
        ERROR_EMPTY_BARCODE_STRING = -188,
        ERROR_EMPTY_ISN_STRING = -187,
        ERROR_FAILED_SERVER_RESPONSE = -186,
        ERROR_FAILED_TO_OPEN_CONNECTION = -185,
        ERROR_GENERAL_DATETIME_ERROR = -184,
        ERROR_GETTING_RECORD_FIELD = -183,
        ERROR_GROUP_ACCESS_DENIED = -182,
        ERROR_HOLDING_MISSING = -181,
        ERROR_HOLDING_DAMAGED = -180,
        ERROR_HOLDING_INPROCESS = -179,
        ERROR_HOLDING_IN_BINDERY = -178,
        ERROR_HOLDING_IN_TRANSIT = -177,
        ERROR_HOLDING_ON_ORDER = -176,
        ERROR_HOLDING_TEMPORARY = -175,
        ERROR_INCOMPATIBLE_DATABASES = -174,
        ERROR_INITIALIZING_ACCESSGROUP = -173,
        ERROR_INVALID_BARCODE_RECORD_TYPE = -172,
        ERROR_INVALID_BOOKING_PERIOD = -171,
        ERROR_INVALID_DATABASE_ID = -170,
        ERROR_INVALID_HOLDING_STATUS = -169,
        ERROR_INVALID_ITEM_RECORDSET = -168,
        ERROR_INVALID_M3CLIENCONFIG = -167,
        ERROR_INVALID_METHOD_FOR_THIS_OBJECT = -166,
        ERROR_INVALID_PATRON_RECORDSET = -165,
        ERROR_INVALID_RECORD_FIELD = -164,
        ERROR_INVALID_STARTUP_MANAGER = -163,
        ERROR_INVALID_SERVER_ACCESS_OBJECT = -162,
        ERROR_INVALID_TABLE_TYPE = -161,
        ERROR_INVALID_TRANSACTION_TYPE = -160,
        ERROR_INVALID_USER_ACCESS_GROUP = -159,
        ERROR_ITEM_ON_HOLD_REVERVE_TO_CURRENT_PATRON = -158,
        ERROR_ITEM_ON_LOAN_TO_CURRENT_PATRON = -157,
        ERROR_ITEM_NOT_ON_LOAN = -156,
        ERROR_ITEM_NON_CIRCULATING = -155,
        ERROR_MORE_THAN_ONE_RECORD_FOUND = -154,
        ERROR_NO_ITEM_OVERRIDE = -153,
        ERROR_HOLDING_WITHDRAWN = -152,
        ERROR_NON_USMARC_RECORD = -151,
        ERROR_PATRON_CANNOT_ACCESS_ITEM_ORGANIZATION = -150,
        ERROR_PATRON_ID_REQUIRED = -149,
        ERROR_OUT_OF_MEMORY = -148,
        ERROR_READ_ONLY_ITEM_RECORDSET = -147,
        ERROR_READ_ONLY_PATRON_RECORDSET = -146,
        ERROR_REQUIRES_ITEM_RECORDSET = -145,
        ERROR_RECORD_WAS_NOT_FOUND = -144,
        ERROR_SETTING_RECORD_FIELD = -143,
        ERROR_SOFT_ABORT = -142,
        ERROR_TABLE_INDEX_CORRUPTED = -141,
        ERROR_TIME_OUT = -140,
        ERROR_TRANSACTION_FALLS_IN_BOOKING_PERIOD = -139,
        ERROR_TRANSACTION_INDEX_OUT_OF_RANGE = -138,
        ERROR_UNINITIALIZED_OBJECT = -137,
        ERROR_USER_CANNOT_ACCESS_DATABASE = -136,
        ERROR_USER_CANNOT_ACCESS_ORGANIZATION = -135,
        ERROR_ITEM_MAY_NOT_BE_RETURNED_AT_THIS_LOCATION = -134,

        // ------------ Transaction Level Errors -------------------------- 
        RETURN_GENERATED_FINE = 5,
        /// <summary>
        /// The transaction-level codes 2 to 5 sit just above GROUP_ACCESS_PROVIDED's 1, so a check
        /// for a value above zero takes in both groups.
        /// </summary>
        DISPLAY_PAYMENT_DIALOG = 4,
        BLOCK_OVERRIDE_ALL = 3,
        BLOCK_OVERRIDE = 2
    }
}//end M3CircEnhanced namespace
