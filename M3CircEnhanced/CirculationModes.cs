/*
 * Lists the circulation actions the program can be in, from loaning and returning items through
 * patron and holding editing to printing, sound and display settings.
 */
namespace M3CircEnhanced
{
    /// <summary>
    /// No member has an explicit value, so each takes its position counting from zero: MODE_LOAN is
    /// 1 and MODE_RENEW_ALL is 44. Inserting or reordering members shifts every later number.
    /// </summary>
    enum CirculationModes
    {
        /// <summary>
        /// As the zero value, MODE_INVALID is what a field or array element of this type holds
        /// before anything is assigned.
        /// </summary>
        MODE_INVALID,
        MODE_LOAN,
        MODE_RETURN,
        MODE_RENEW,
        MODE_RESERVE,
        MODE_BOOK,
        MODE_STATUS,
        MODE_SELF_CHECK,
        MODE_SELF_RETURN,
        MODE_QUICKRETURN,
        MODE_TABLE_CHECK,
        MODE_LIBRARY_TRANSACTIONS,
        MODE_IN_PROCESS,
        MODE_CLAIMED_RETURNED,
        MODE_CLAIMED_NEVER_HAD,
        MODE_CLAIMED_PAID,
        MODE_PAYMENT,
        MODE_LOST,
        MODE_DAMAGED,
        MODE_UNRESERVE,
        MODE_ADD_PATRON,
        MODE_EDIT_PATRON,
        MODE_PATRON_MESSAGE,
        MODE_PATRON_SEARCH,
        MODE_ADD_BIBLIOGRAPHIC,
        MODE_EDIT_BIBLIOGRAPHIC,
        MODE_ADD_HOLDING,
        MODE_EDIT_HOLDING,
        MODE_HOLDING_MESSAGE,
        MODE_HOLDING_SEARCH,
        MODE_MESSAGES,
        MODE_BACKDATE,
        MODE_SCHEDULE,
        MODE_UPLOAD,
        MODE_PRINT_PATRON,
        MODE_PRINT_HOLDING,
        MODE_PRINT_TRANSACTION,
        MODE_SOUND_OFF,
        MODE_SOUND_ON,
        MODE_PATRON_DISPLAY_DESIGN,
        MODE_ITEM_DISPLAY_DESIGN,
        MODE_TRANSACTION_DISPLAY_DESIGN,
        MODE_CHANGE_LANGUAGE,
        MODE_RETURN_ALL,
        MODE_RENEW_ALL
    }
}//end M3CircEnhanced namespace
