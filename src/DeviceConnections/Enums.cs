/*
 * Declares the device-kind enums used as DeviceConnection field types, each with one member, and
 * LastError, the failure kinds that GetStringFromLastError turns into messages.
 */
namespace DeviceConnections
{
    public enum DevicesType
    {
        ZkNew
    }

    public enum TimeTrackDevicesType
    {
        Zk
    }

    public enum LastError
    {
        /// <summary>
        /// Values are implicit from 0 in declaration order, so BeepFailure is 0 and is what an
        /// unassigned LastError holds. Every new member needs its own case in
        /// GetStringFromLastError, or it gets the default text.
        /// </summary>
        BeepFailure,
        CannotCancelOperation,
        CannotConnect,
        CannotDeleteCardEnrollmentFeature,
        CannotSetAccessTime,
        CannotStartEnrollMode,
        CannotStartIdentifyMode,
        CleanAdmPrivilegeFailure,
        ClearLcdFailure,
        DeleteEnrollDataFailure,
        DeleteEventsFailure,
        FingerPrintAndPersonalDataClearingFailure,
        GetDeviceInfoFailure,
        PlayVoicefailure,
        ReadAllLogsFailure,
        ReadAllUserInfoFailure,
        ReadEnrollDataFailure,
        ReadFirmwareFailure,
        ReadProductCodeFailure,
        ReadRecordNumberFailure,
        ReadUserInfoFailure,
        ReleaseMovimentsError,
        RestartFailure,
        SetDeviceFailure,
        SetDeviceTimeFailure,
        SetUserTZFailure,
        UnlockDoorFailure,
        WriteCardNumberFailure,
        WriteDigitalFingerFailure,
        WriteToLcdFailure,
        WriteUserInfoFailure
    }
}
