namespace VELTEVIK.Types
{
    /// <summary>
    /// These are the parameter names used for VeltevikParam entries. The members have no explicit
    /// values, so only append to keep the numbers stable.
    /// </summary>
    public enum DefaultParamNames
    {
        GETDATA_WHERE,
        GETDATA_ORDER,
        LAST_SYNCHRONIZATION_VERSION,
        LAST_SYNCHRONIZATION_DATE,
        SYS_CHANGE_VERSION,
        SYS_CHANGE_DATE,
        PREVIOUS_STARTTYPE,
        PREVIOUS_ACTION_ID,
        ROLLBACK_INTDATA_ID,
        USE_CRM_COMP_PERS_FIELDLIST,
        GETDATA_FIELDLIST,
        GET_OL_TEMPLATE,
        USE_CRM_LOAD_ON_OBJECTFILL,
        SEARCH_COLUMNS,
        GET_DELETED_DATA,
        IGNORE_ADDRESS_UPDATEDDATE
    }
}
