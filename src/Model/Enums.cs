namespace EspressivoMaster.Model
{
    /// <summary>
    /// The wizard page shown: new manual, delete manual and calibration.
    /// </summary>
    public enum EWIZARD
    {
        E_NEW_MAN_SELECTPAGE,
        E_NEW_MAN_SELECTED,
        E_NEW_MAN_CHECK,
        E_DELETE_MAN_SELECTPAGE,
        E_DELETE_MAN_SELECTED_DELETE_SINGLE,
        E_DELETE_MAN_DELETE_ALL,
        E_CALIB_STARTPAGE,
        E_CALIB_STARTED,
        E_CALIB_TRIPPAGE
    }

    public enum ELANGUAGES
    {
        E_GERMAN,
        E_ENGLISH
    }

    /// <summary>
    /// The function pages of the main window, in the order of FunctionList.
    /// </summary>
    public enum EFUNCTION
    {
        E_UC_SETUP,
        E_UC_SETTINGS,
        E_UC_SYSTEM,
        E_UC_COUPLER
    }
}
