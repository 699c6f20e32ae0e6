/*
 * Adapts a zkemkeeper SDK object to the DeviceConnection base class for ZK terminals reached over
 * the network, with every device call addressed to _machineNumber. SDK callbacks are turned into
 * the base class's events for failed verification, attendance, finger placement, enrollment
 * results and card reads. ConnectEthernet connects, registers for events and then drains the
 * device's buffered real-time records. While that drain runs, the shared _isReleasingMoviments
 * flag makes the attendance handlers drop what it produces. Bulk reads of logs and users start a
 * read-all on the SDK, then pull records until GetLastError stops reporting success, reconnecting
 * once if the first read fails. Almost every command turns an exception into _lastError,
 * _lastErrorString and an ErrorConnectingDevice event, and unsupported commands throw on purpose
 * to reach that same path.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Axzkemkeeper;
using DeviceConnections;

namespace ZkNewDeviceConnectorForm
{
    /// <summary>
    /// Connector for the ZkNew device type: all device traffic goes through the single axCZKEM1
    /// instance, so calls on one connector share that SDK object's connection and its internal read
    /// state.
    /// </summary>
    public class ZkNewDeviceConnectorForm : DeviceConnection
    {
        #region Declaracao de variaveis
        /// <summary>
        /// Result codes matched against the enrollment callback's action result. RUN_SUCCESS also
        /// ends the log and user read loops, which continue only while GetLastError reports it.
        /// </summary>
        private const int RUN_SUCCESS = 0;
        private const int DOUBLE_FINGER_ERR = 4;
        private const int REG_FP_DUPLICATION_ERR = 5;
        private const int EMPTY_ENROLL_DATA_ERR = 6;

        /// <summary>
        /// The SDK object behind every command and the source of the events subscribed in the
        /// constructor. A connector owns one, and it keeps its own connection state between calls.
        /// </summary>
        public zkemkeeper.CZKEM axCZKEM1 = new zkemkeeper.CZKEM();
        /// <summary>
        /// Set only while ReleaseMovimentsOnBuffer drains the real-time buffer. The attendance
        /// handlers return early while it is true, so the backlog is not raised to listeners as new
        /// verifications.
        /// </summary>
        private bool _isReleasingMoviments = false;
        #endregion

        #region Constructors

        public ZkNewDeviceConnectorForm(string idDevice, string name, string location, int password,
            string ip, int port, bool enable, int machineNumber, bool timeDevice, bool accessDevice,
            bool isAdms, string serialNumber, bool deleteMovimentsAfterImport, bool isIntegrated,
            bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards)
            : base(idDevice, name, location, password, ip, port, enable, machineNumber, timeDevice, accessDevice,
            isAdms, serialNumber, deleteMovimentsAfterImport, isIntegrated, needCardConversion, needSentTwoCards, numberToAddTwoCards)
        {
            _deviceType = DevicesType.ZkNew;
            _timeTrackDeviceType = TimeTrackDevicesType.Zk;
            _timerBufferInterval = 30000;
            _kspIdDevRelations = new Hashtable();

            // Handlers are attached once, in the constructor, so events from axCZKEM1 reach this
            // connector for its whole life. Events only start arriving after ConnectEthernet calls
            // RegEvent.
            axCZKEM1.OnVerify += axCZKEM1_OnVerify;
            axCZKEM1.OnAttTransaction += axCZKEM1_OnAttTransaction;
            axCZKEM1.OnAttTransactionEx += axCZKEM1_OnAttTransactionEx;
            axCZKEM1.OnFingerFeature += axCZKEM1_OnFingerFeature;
            axCZKEM1.OnEnrollFinger += axCZKEM1_OnEnrollFinger;
            axCZKEM1.OnHIDNum += axCZKEM1_OnHIDNum;
        }
        #endregion

        #region Eventos ZkLib

        private void axCZKEM1_OnFinger()
        {
        }

        /// <summary>
        /// Only an ID of -1 is acted on, and it is reported as a failed verification stamped with
        /// the PC's current time. Any other ID is ignored here; successful passes are reported
        /// through the attendance handlers.
        /// </summary>
        private void axCZKEM1_OnVerify(int iUserID)
        {
            if (iUserID == -1)
            {
                var dateTime = DateTime.Now;
                UserNotVerify(this, new DeviceConnNotVerifyEventArgs(_idDevice, _name, _ip, dateTime));
            }
        }

        private void axCZKEM1_OnAttTransaction(int EnrollNumber, int IsInValid, int AttState, int VerifyMethod,
            int Year, int Month, int Day, int Hour, int Minute, int Second)
        {
            // Records produced while the buffer is being drained are dropped, not reported.
            if (_isReleasingMoviments)
                return;

            // The timestamp comes from the device fields, not the PC clock. The DateTime
            // constructor throws if the device sends an impossible value, such as month 0.
            var dateTime = new DateTime(Year, Month, Day, Hour, Minute, Second);
            // This legacy callback has no work code, so the string "0" is passed in its place,
            // while the trailing "-1", -1, -1 fill the remaining event fields with fixed values.
            UserVerify(this, new DeviceConnVerifyEventArgs(_idDevice, _name, _ip, EnrollNumber, VerifyMethod, dateTime, AttState, "0", "-1", -1, -1));
        }

        private void axCZKEM1_OnAttTransactionEx(String sEnrollNumber, int iIsInValid, int iAttState, int iVerifyMethod,
            int iYear, int iMonth, int iDay, int iHour, int iMinute, int iSecond, int iWorkCode)
        {
            // Same guard as the integer-ID handler: nothing is reported while the buffer is being
            // released.
            if (_isReleasingMoviments)
                return;

            // The enroll number arrives as text. Anything that does not parse leaves the ID at -1
            // instead of stopping the event.
            int userId = -1;

            try
            {
                // Examples: "00123" becomes 123, while "A12" or a value beyond the int range
                // throws and is caught, so -1 is reported.
                userId = Convert.ToInt32(sEnrollNumber);
            }
            catch { }

            var dateTime = new DateTime(iYear, iMonth, iDay, iHour, iMinute, iSecond);
            // The work code is passed as text, for example 0 becomes "0", so listeners get it in
            // the same string form as the legacy handler's "0".
            UserVerify(this, new DeviceConnVerifyEventArgs(_idDevice, _name, _ip, userId, iVerifyMethod, dateTime, iAttState, iWorkCode.ToString(), "-1", -1, -1));
        }

        private void axCZKEM1_OnFingerFeature(int iScore)
        {
            // Raised when the sensor reports a finger feature, carrying the quality score the SDK
            // supplies.
            FingerOnDevice(this, new FingerEventArgs(_idDevice, _name, _ip, iScore));
        }

        private void axCZKEM1_OnEnrollFinger(int iEnrollNumber, int iFingerIndex, int iActionResult, int iTemplateLength)
        {
            String strMessage = String.Empty;
            String rtnResult = String.Empty;

            // Turns the SDK action result into a Portuguese message for the UI. The numeric result
            // is also passed on, so listeners can branch on the code rather than the text.
            switch (iActionResult)
            {
                case RUN_SUCCESS:
                    {
                        strMessage = "Impressão digital adicionada com sucesso!";
                        break;
                    }
                case DOUBLE_FINGER_ERR:
                    {
                        strMessage = "Impressões digitais incoerentes!";
                        break;
                    }
                case REG_FP_DUPLICATION_ERR:
                    {
                        strMessage = "Impressão digital repetida!";
                        break;
                    }
                case EMPTY_ENROLL_DATA_ERR:
                    {
                        strMessage = "Operação cancelada no dispositivo.";
                        break;
                    }
                default:
                    {
                        // Any code other than the four constants ends up here, for example 1 or 2,
                        // and gets the generic "cannot identify result" message.
                        strMessage = "Impossível identificar resultado -- " + rtnResult;
                        break;
                    }

            }

            // Raised for every result, failures included, with the PC's current time, because the
            // callback carries no timestamp.
            EnrollFingerDevice(this, new EnrollFingerEventArgs(_idDevice, _name, _ip, iEnrollNumber, iFingerIndex, iTemplateLength, strMessage, 
                DateTime.Now, iActionResult, string.Empty));
        }

        private void axCZKEM1_OnDeleteTemplate(int iEnrollNumber, int iFingerIndex)
        {
        }

        private void axCZKEM1_OnNewUser(int iEnrollNumber)
        {
        }

        private void axCZKEM1_OnHIDNum(int iCardNumber)
        {
            // The device reports the card number as a signed int. The unchecked cast keeps the bit
            // pattern, so -1 becomes 4294967295 and int.MinValue becomes 2147483648, restoring
            // card numbers above int.MaxValue.
            RFIDCardVerify(this, new RFIDCardVerifyEventArgs(_idDevice, _name, _ip, unchecked((uint)iCardNumber)));
        }

        private void axCZKEM1_OnAlarm(int iAlarmType, int iEnrollNumber, int iVerified)
        {
        }

        private void axCZKEM1_OnDoor(int iEventType)
        {
        }

        private void axCZKEM1_OnEmptyCard(int iActionResult)
        {
        }

        private void axCZKEM1_OnWriteCard(int iEnrollNumber, int iActionResult, int iLength)
        {
        }

        #endregion

        #region Eventos Inbio

        public void CtrlBioComm_OnAlarm(object sender, _IZKEMEvents_OnAlarmEvent e)
        {
        }

        /// <summary>
        /// Handler in the Axzkemkeeper event-argument form. It applies the same release guard and
        /// translation as the zkemkeeper attendance handler, except that the work-code text is "-1"
        /// instead of "0".
        /// </summary>
        public void CtrlBioComm_OnAttTransaction(object sender, _IZKEMEvents_OnAttTransactionEvent e)
        {
            if (_isReleasingMoviments)
                return;

            var dateTime = new DateTime(e.year, e.month, e.day, e.hour, e.minute, e.second);
            UserVerify(this, new DeviceConnVerifyEventArgs(_idDevice, _name, _ip, e.enrollNumber, e.verifyMethod, dateTime, e.attState, "-1", "-1", -1, -1));
        }

        public void CtrlBioComm_OnAttTransactionEx(object sender, _IZKEMEvents_OnAttTransactionExEvent e)
        {
            if (_isReleasingMoviments)
                return;

            var dateTime = new DateTime(e.year, e.month, e.day, e.hour, e.minute, e.second);
            // Unlike the zkemkeeper variant, the enroll number goes straight through
            // Convert.ToInt32, so it must be numeric text; a null string converts to 0.
            UserVerify(this, new DeviceConnVerifyEventArgs(_idDevice, _name, _ip, Convert.ToInt32(e.enrollNumber), e.verifyMethod, dateTime, e.attState, e.workCode.ToString(), "-1", -1, -1));
        }

        public void CtrlBioComm_OnConnected(object sender, EventArgs e)
        {
            // The event is raised before _connected is updated, so listeners that read the
            // connection flag still see the previous value.
            ConnectedDevice(sender, _idDevice);
            _connected = true;
        }

        public void CtrlBioComm_OnDeleteTemplate(object sender, _IZKEMEvents_OnDeleteTemplateEvent e)
        {
        }

        public void CtrlBioComm_OnDisConnected(object sender, EventArgs e)
        {
            // As with connection, listeners run before _connected is cleared.
            DisconnectedDevice(sender, _idDevice);
            _connected = false;
        }

        public void CtrlBioComm_OnDoor(object sender, _IZKEMEvents_OnDoorEvent e)
        {
        }

        public void CtrlBioComm_OnEMData(object sender, _IZKEMEvents_OnEMDataEvent e)
        {
        }

        public void CtrlBioComm_OnEmptyCard(object sender, _IZKEMEvents_OnEmptyCardEvent e)
        {
        }

        /// <summary>
        /// Same result-to-message mapping as axCZKEM1_OnEnrollFinger, reading the values from the
        /// event-argument object.
        /// </summary>
        public void CtrlBioComm_OnEnrollFinger(object sender, _IZKEMEvents_OnEnrollFingerEvent e)
        {
            String strMessage = String.Empty;
            String rtnResult = String.Empty;

            switch (e.actionResult)
            {
                case RUN_SUCCESS:
                    {
                        strMessage = "Impressão digital adicionada com sucesso!";
                        break;
                    }
                case DOUBLE_FINGER_ERR:
                    {
                        strMessage = "Impressões digitais incoerentes!";
                        break;
                    }
                case REG_FP_DUPLICATION_ERR:
                    {
                        strMessage = "Impressão digital repetida!";
                        break;
                    }
                case EMPTY_ENROLL_DATA_ERR:
                    {
                        strMessage = "Operação cancelada no dispositivo.";
                        break;
                    }
                default:
                    {
                        strMessage = "Impossível identificar resultado -- " + rtnResult;
                        break;
                    }

            }


            EnrollFingerDevice(this, new EnrollFingerEventArgs(_idDevice, _name, _ip, e.enrollNumber, e.fingerIndex, e.templateLength, strMessage, 
                DateTime.Now, e.actionResult, string.Empty));
            
        }

        public void CtrlBioComm_OnFinger(object sender, EventArgs e)
        {
        }

        public void CtrlBioComm_OnFingerFeature(object sender, _IZKEMEvents_OnFingerFeatureEvent e)
        {
            // Passes the sensor's quality score on, as the zkemkeeper finger-feature handler does.
            FingerOnDevice(this, new FingerEventArgs(_idDevice, _name, _ip, e.score));
        }

        public void CtrlBioComm_OnHIDNum(object sender, _IZKEMEvents_OnHIDNumEvent e)
        {
            // Same unchecked reinterpretation as axCZKEM1_OnHIDNum, so card numbers above
            // int.MaxValue come out as the unsigned value.
            RFIDCardVerify(this, new RFIDCardVerifyEventArgs(_idDevice, _name, _ip, unchecked((uint)e.cardNumber)));
        }

        public void CtrlBioComm_OnKeyPress(object sender, _IZKEMEvents_OnKeyPressEvent e)
        {
        }

        public void CtrlBioComm_OnNewUser(object sender, _IZKEMEvents_OnNewUserEvent e)
        {
        }

        public void CtrlBioComm_OnVerify(object sender, _IZKEMEvents_OnVerifyEvent e)
        {
            // As in the zkemkeeper handler, only -1 counts as a failed verification, and the PC
            // clock supplies the time.
            if (e.userID == -1)
            {
                var dateTime = DateTime.Now;
                UserNotVerify(this, new DeviceConnNotVerifyEventArgs(_idDevice, _name, _ip, dateTime));
            }
        }

        public void CtrlBioComm_OnWriteCard(object sender, _IZKEMEvents_OnWriteCardEvent e)
        {
        }

        #endregion

        /// <summary>
        /// Tests reachability by asking the SDK to read the real-time log. Buffered records are not
        /// pulled, and a failure is only printed to the console, with no error event and _lastError
        /// left unchanged.
        /// </summary>
        public override bool CheckConnection()
        {
            var rtn = false;

            try
            {
                // A true result from ReadRTLog is taken to mean the device answered. A false
                // result and an exception both leave rtn false.
                if (axCZKEM1.ReadRTLog(_machineNumber))
                {
                    rtn = true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return rtn;
        }

        /// <summary>
        /// Like CheckConnection, but after a successful ReadRTLog it keeps calling GetRTLog until
        /// it returns false, emptying the device's real-time buffer. ReleaseMovimentsOnBuffer
        /// relies on this drain.
        /// </summary>
        public bool CheckConnect()
        {
            var rtn = false;

            try
            {
                if (axCZKEM1.ReadRTLog(_machineNumber))
                {
                    // Each GetRTLog call takes the next buffered record, and the SDK may raise
                    // attendance events for it. Those events are the ones the
                    // _isReleasingMoviments guard suppresses.
                    while (axCZKEM1.GetRTLog(_machineNumber))
                    {
                    }
                    rtn = true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return rtn;
        }

        #region ConnectionMethods

        /// <summary>
        /// Public connect path. On failure it raises ErrorConnectingDevice with the message the
        /// helper prepared. On success it registers for events and then discards buffered
        /// movements.
        /// </summary>
        public override bool ConnectEthernet()
        {
            // The helper does not raise the error event itself, so that event is raised once here,
            // using the _lastErrorString the helper has already filled in.
            if (!ConnectEthernetWithoutRelease())
            {
                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return false;
            }

            // Registration has to come before the drain so the handlers are wired when live
            // traffic resumes. The mask value is passed to the SDK as given.
            axCZKEM1.RegEvent(_machineNumber, 65535);
            // The drain result is not checked: the connection counts as successful even if
            // releasing the buffer fails.
            ReleaseMovimentsOnBuffer();

            return true;
        }

        public override void Disconnect()
        {
            // _connected is cleared after the SDK call whatever the device state, so a later
            // CheckConnection is the way to confirm reachability.
            axCZKEM1.Disconnect();
            _connected = false;
        }

        /// <summary>
        /// Always fails: the throw sends control into the catch, which records an error, raises
        /// ErrorConnectingDevice and returns false.
        /// </summary>
        public override bool ConnectCOM()
        {
            try
            {
                ///
                /// A conexão serial não está funcionando.
                ///  
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CannotDeleteCardEnrollmentFeature;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return false;
            }
        }
        #endregion


        #region Comandos

        /// <summary>
        /// Forwards to the SDK. A false return from the device is passed back unchanged; only an
        /// exception records SetDeviceFailure and raises ErrorConnectingDevice.
        /// </summary>
        public override bool EnableDevice(bool enable)
        {
            try
            {
                return axCZKEM1.EnableDevice(_machineNumber, enable);
            }
            catch
            {
                _lastError = LastError.SetDeviceFailure;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Asks the device to reboot. As with the other commands, only a thrown exception raises
        /// ErrorConnectingDevice, not a false result.
        /// </summary>
        public override bool Restart()
        {
            try
            {
                return axCZKEM1.RestartDevice(_machineNumber);
            }
            catch
            {
                _lastError = LastError.RestartFailure;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Removes administrator privileges on the device through the SDK, reporting
        /// CleanAdmPrivilegeFailure only when the call throws.
        /// </summary>
        public override bool ClearAdministrators()
        {
            try
            {
                return axCZKEM1.ClearAdministrators(_machineNumber);
            }
            catch
            {
                _lastError = LastError.CleanAdmPrivilegeFailure;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Deletes attendance records, either all of them or only those between the two dates,
        /// using the SDK's date-range delete.
        /// </summary>
        public override bool ClearLog(bool byPeriod, DateTime startDate, DateTime endDate)
        {
            try
            {
                // Both bounds are formatted as "yyyy-MM-dd HH:mm:ss" with the invariant culture,
                // so the text the device gets does not depend on the PC's regional settings.
                if (byPeriod)
                    return axCZKEM1.DeleteAttlogBetweenTheDate(_machineNumber, startDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                        endDate.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));

                // Without byPeriod the start and end dates are ignored and the whole attendance
                // log is cleared.
                return axCZKEM1.ClearGLog(_machineNumber);
            }
            catch
            {
                _lastError = LastError.DeleteEventsFailure;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Clears the device's user and fingerprint data through ClearKeeperData. An exception is
        /// reported as FingerPrintAndPersonalDataClearingFailure.
        /// </summary>
        public override bool ClearAllData()
        {
            try
            {
                return axCZKEM1.ClearKeeperData(_machineNumber);
            }
            catch
            {
                _lastError = LastError.FingerPrintAndPersonalDataClearingFailure;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Sets the device clock to the current time in the given UTC offset. Values outside
        /// -12..12 fall back to the SDK's plain SetDeviceTime call.
        /// </summary>
        public override bool SetDeviceTime(int timeZoneGMT)
        {
            try
            {
                // For example, 99 or -13 skips the offset conversion entirely.
                if (timeZoneGMT > 12 || timeZoneGMT < -12)
                    return axCZKEM1.SetDeviceTime(_machineNumber);

                // The PC's own UTC offset at this moment, daylight saving included, so the shift
                // below is relative to local time.
                TimeZoneInfo localZone = TimeZoneInfo.Local;
                TimeSpan offset = localZone.GetUtcOffset(DateTime.Now);

                // Copies the current local time without its fractional seconds, because the SDK
                // takes whole fields only.
                var dateTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour,
                    DateTime.Now.Minute, DateTime.Now.Second);
                // Shifts local time to the target zone. With the PC at UTC-3 and timeZoneGMT -5
                // the shift is -5 - (-3) = -2, so 10:00 locally becomes 08:00. TotalHours also
                // carries half-hour offsets.
                dateTime = dateTime.AddHours(timeZoneGMT - offset.TotalHours);

                // Writes the converted fields explicitly through SetDeviceTime2, so the device
                // receives the target-zone time, not the PC's.
                return axCZKEM1.SetDeviceTime2(_machineNumber, dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second);
            }
            catch
            {
                _lastError = LastError.SetDeviceTimeFailure;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Asks the SDK to cancel the operation in progress, for example a pending enrollment.
        /// Exceptions become CannotCancelOperation.
        /// </summary>
        public override bool CancelOperation()
        {
            try
            {
                return axCZKEM1.CancelOperation();
            }
            catch
            {
                _lastError = LastError.CannotCancelOperation;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Puts the device into identify mode via StartIdentify. Note that the SDK call takes no
        /// machine number.
        /// </summary>
        public override bool StartIdentifyMode()
        {
            try
            {
                return axCZKEM1.StartIdentify();
            }
            catch
            {
                _lastError = LastError.CannotStartIdentifyMode;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Starts enrollment for the user and finger index. The outcome arrives later through the
        /// enroll-finger handlers, not in this return value.
        /// </summary>
        public override bool StartEnroll(int userId, int fingerID)
        {
            try
            {
                return axCZKEM1.StartEnroll(userId, fingerID);
            }
            catch
            {
                _lastError = LastError.CannotStartEnrollMode;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Overload without template bytes: it passes an empty array so both paths share
        /// PerformSetEnrollData.
        /// </summary>
        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege,
            string dwEnrollData, int dwPassword)
        {
            return PerformSetEnrollData(dwEnrollNumber, dwBackupNumber, dwMachinePrivilege, dwEnrollData, dwPassword, new byte[0]);
        }

        /// <summary>
        /// Forwards everything to PerformSetEnrollData, which writes only the template string.
        /// </summary>
        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes)
        {
            return PerformSetEnrollData(dwEnrollNumber, dwBackupNumber, dwMachinePrivilege, dwEnrollData, dwPassword, templateBytes);
        }

        /// <summary>
        /// Always reports an error and returns false: the throw goes straight to the catch, and no
        /// face data reaches the device.
        /// </summary>
        public override bool SetFace(int machineNumber, int dwEnrollNumber, int faceIndex, string strFaceData, int length)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CannotDeleteCardEnrollmentFeature;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// The start and end times are not sent; the user is written as having access.
        /// </summary>
        public override bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, string startTime, string endTime)
        {
            return PerformSetUserInfo(dwEnrollNumber, name, password, privilege, enabled, RFIDCardnumber, true);
        }

        /// <summary>
        /// Passes hasAccess on to the shared helper. The group and the time window are not sent to
        /// the device.
        /// </summary>
        public override bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, bool hasAccess,
            string group, string startTime, string endTime)
        {
            return PerformSetUserInfo(dwEnrollNumber, name, password, privilege, enabled, RFIDCardnumber, hasAccess);
        }

        /// <summary>
        /// Reads one user and their fingerprints. If the user is not found the table comes back
        /// empty, not null; null is returned only after an exception.
        /// </summary>
        public override DataTable GetUserInfo(int dwEnrollNumber)
        {
            try
            {
                var dt = GenerateUserInformationTable();

                var name = string.Empty;
                var password = string.Empty;
                // Defaults that the SDK overwrites through ref parameters when the user exists.
                var privilege = -1;
                var enable = false;
                var cardnumber = string.Empty;

                // Looks the user up by enroll number. If it returns false, no row is added and the
                // empty table is returned.
                if (axCZKEM1.GetUserInfo(_machineNumber, dwEnrollNumber, ref name, ref password, ref privilege, ref enable))
                {
                    #region UserTemplateTable

                    var fingerTemplatestbl = GenerateFingerTable();

                    var tmpData = string.Empty;
                    int tmpLength = -1;

                    // Finger indices 0 to 9 are tried one by one. Only fingers that have a stored
                    // template get a row holding the index, template text and length.
                    for (int dwFingerIndex = 0; dwFingerIndex < 10; dwFingerIndex++)
                    {
                        if (axCZKEM1.GetUserTmpStr(_machineNumber, dwEnrollNumber, dwFingerIndex, ref tmpData, ref tmpLength))
                            fingerTemplatestbl.Rows.Add(dwFingerIndex, tmpData, tmpLength);
                    }

                    #endregion
                    // Reads the card number the SDK holds after the user read above, so it has to
                    // come after GetUserInfo.
                    axCZKEM1.GetStrCardNumber(out cardnumber);
                    // Row order matches GenerateUserInformationTable: ID as text, name, password,
                    // privilege, enabled, card, finger table, then fixed values true, 0 and two
                    // empty tables.
                    dt.Rows.Add(dwEnrollNumber.ToString(), name, password, privilege, enable, cardnumber, fingerTemplatestbl, true, 0, new DataTable(), new DataTable());
                }
                return dt;
            }
            catch
            {
                _lastError = LastError.ReadUserInfoFailure;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                // null here, unlike the empty table for a missing user, lets callers tell a
                // communication failure from an absent user.
                return null;
            }
        }

        /// <summary>
        /// Reads every user including fingerprints.
        /// </summary>
        public override DataTable GetAllUserInfo()
        {
            return BuildAllUserInfoTable(getFingerPrints: true);
        }

        /// <summary>
        /// Only the fingerprint flag is passed on to the shared builder.
        /// </summary>
        public override DataTable GetAllUserInfo(bool getFingerPrints, bool getFaces, bool getPalm)
        {
            return BuildAllUserInfoTable(getFingerPrints);
        }

        /// <summary>
        /// Reads the device setting selected by dwInfo. The value is whatever the SDK wrote, and
        /// stays -1 if nothing was written; -1 is also returned on exception.
        /// </summary>
        public override int GetDeviceInfo(int dwInfo)
        {
            try
            {
                var iValue = -1;
                // The SDK's boolean result is not checked, so a refused read shows up only as the
                // unchanged -1.
                axCZKEM1.GetDeviceInfo(_machineNumber, dwInfo, ref iValue);
                return iValue;
            }
            catch
            {
                _lastError = LastError.GetDeviceInfoFailure;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return -1;
            }
        }

        /// <summary>
        /// Returns the firmware text the SDK fills in, an empty string if it fills nothing, and
        /// also an empty string after an exception.
        /// </summary>
        public override string FirmwareVersion()
        {
            try
            {
                var version = String.Empty;
                axCZKEM1.GetFirmwareVersion(_machineNumber, ref version);
                return version;
            }
            catch
            {
                _lastError = LastError.ReadFirmwareFailure;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return string.Empty;
            }
        }

        /// <summary>
        /// Same pattern for the product code, which the SDK returns through an out parameter.
        /// </summary>
        public override string ProductCode()
        {
            try
            {
                var pCode = String.Empty;

                axCZKEM1.GetProductCode(_machineNumber, out pCode);
                return pCode;
            }
            catch
            {
                _lastError = LastError.ReadProductCodeFailure;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return string.Empty;
            }
        }

        /// <summary>
        /// Sounds the device buzzer for delayMS; the value goes to the SDK as given.
        /// </summary>
        public override bool Beep(int delayMS)
        {
            try
            {
                return axCZKEM1.Beep(delayMS);
            }
            catch
            {
                _lastError = LastError.BeepFailure;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Plays the device's voice prompt at the given index.
        /// </summary>
        public override bool PlaySound(int index)
        {
            try
            {
                return axCZKEM1.PlayVoiceByIndex(index);
            }
            catch
            {
                _lastError = LastError.PlayVoicefailure;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Clears the device display. An exception is reported as ClearLcdFailure.
        /// </summary>
        public override bool ClearLCD()
        {
            try
            {
                return axCZKEM1.ClearLCD();
            }
            catch
            {
                _lastError = LastError.ClearLcdFailure;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Writes text at the given display row and column, as interpreted by the SDK.
        /// </summary>
        public override bool WriteToLCD(int row, int col, string text)
        {
            try
            {
                return axCZKEM1.WriteLCD(row, col, text);
            }
            catch
            {
                _lastError = LastError.WriteToLcdFailure;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Reads a device status counter selected by dwInfo. -1 comes back both when the SDK leaves
        /// the value unset and when it throws.
        /// </summary>
        public override int GetDeviceStatus(int dwInfo)
        {
            var deviceStatus = -1;

            try
            {
                axCZKEM1.GetDeviceStatus(_machineNumber, dwInfo, ref deviceStatus);
                return deviceStatus;
            }
            catch
            {
                _lastError = LastError.ReadRecordNumberFailure;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return deviceStatus;
            }
        }

        /// <summary>
        /// Reads the attendance log, optionally keeping only records between startDate and endDate
        /// inclusive. Returns null if an exception occurs.
        /// </summary>
        public override DataTable GetGeneralLogData(bool byPeriod, DateTime startDate, DateTime endDate)
        {
            try
            {
                var errorCode = -1;

                var dt = GenerateGeneralLogTable();

                // Starts the read-all. Its return value is not checked; ReadGeneralLogData below
                // decides whether reading can go on.
                axCZKEM1.ReadAllGLogData(_machineNumber);

                bool isLogReaded = axCZKEM1.ReadGeneralLogData(_machineNumber);
                // One retry: disconnect, wait two seconds, reconnect, wait again, then repeat both
                // reads. ConnectEthernet also re-registers events and drains the real-time buffer.
                if (!isLogReaded)
                {
                    Disconnect();
                    Thread.Sleep(2000);
                    ConnectEthernet();
                    Thread.Sleep(2000);

                    axCZKEM1.ReadAllGLogData(_machineNumber);
                    isLogReaded = axCZKEM1.ReadGeneralLogData(_machineNumber);
                }

                if (isLogReaded)
                {
                    // The loop depends on the SDK's last error: it runs while that is RUN_SUCCESS
                    // and is refreshed after every fetch attempt.
                    axCZKEM1.GetLastError(ref errorCode);

                    while (errorCode == RUN_SUCCESS)
                    {
                        var dwEnrollNumber = -1;
                        var dwVerifyMode = -1;
                        var dwInOutMode = -1;
                        var dwWorkCode = -1;
                        var dwYear = -1;
                        var dwMonth = -1;
                        var dwDay = -1;
                        var dwHour = -1;
                        var dwMinute = -1;
                        var dwSecond = -1;
                        var dwReserved = -1;

                        // Each call takes the next buffered record into the ref variables. The
                        // loop ends when a fetch leaves a non-zero error code.
                        if (axCZKEM1.GetGeneralExtLogData(_machineNumber, ref dwEnrollNumber, ref dwVerifyMode,
                            ref dwInOutMode, ref dwYear, ref dwMonth, ref dwDay, ref dwHour, ref dwMinute,
                            ref dwSecond, ref dwWorkCode, ref dwReserved))
                        {
                            // MinValue stands in for a timestamp that the device fields cannot
                            // form, so one bad record does not stop the read.
                            var dateTime = DateTime.MinValue;

                            try
                            {
                                // For example, day 31 in month 2 throws and is swallowed, leaving
                                // MinValue.
                                dateTime = new DateTime(dwYear, dwMonth, dwDay, dwHour, dwMinute, dwSecond);
                            }
                            catch (Exception) { }

                            // Without byPeriod every record is kept. With it, both bounds are
                            // inclusive, so a record whose timestamp equals endDate is included
                            // and a MinValue record is kept only if startDate is MinValue.
                            if (!byPeriod || (dateTime >= startDate && dateTime <= endDate))
                                dt.Rows.Add(dwEnrollNumber.ToString(), dwVerifyMode, dwInOutMode, dwWorkCode, dateTime, "-1", -1);
                        }

                        axCZKEM1.GetLastError(ref errorCode);
                    }
                }

                // Runs after reading whether or not records were found. In this class
                // StartRealTimeReads only returns true.
                StartRealTimeReads();

                return dt;
            }
            catch
            {
                _lastError = LastError.ReadAllLogsFailure;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return null;
            }
        }

        /// <summary>
        /// Deletes the enroll data for one backup slot. _machineNumber is passed both as the target
        /// machine and as the enroll machine number.
        /// </summary>
        public override bool DeleteEnrollData(int dwEnrollnumber, int dwBackupNumber)
        {
            try
            {
                return axCZKEM1.DeleteEnrollData(_machineNumber, dwEnrollnumber, _machineNumber, dwBackupNumber);
            }
            catch
            {
                _lastError = LastError.DeleteEnrollDataFailure;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Reads one enroll-data record and always returns exactly one row: backup number, template
        /// text and length, even if the SDK filled nothing in.
        /// </summary>
        public override DataTable GetEnrollDataStr(int dwEnrollNumber, int dwEMachineNumber, int dwBackupNumber)
        {
            try
            {
                DataTable dt = GenerateFingerStrTable();

                int backupNumber = -1;
                string tmpData = String.Empty;
                int tmpLength = -1;

                // The caller's dwEMachineNumber is passed as the enroll machine, while the device
                // itself is addressed with _machineNumber.
                axCZKEM1.GetEnrollDataStr(_machineNumber, dwEnrollNumber, dwEMachineNumber, dwBackupNumber, ref backupNumber, ref tmpData, ref tmpLength);

                dt.Rows.Add(backupNumber, tmpData, tmpLength);

                return dt;
            }
            catch
            {
                _lastError = LastError.ReadEnrollDataFailure;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return null;
            }
        }

        /// <summary>
        /// Stages a card number in the SDK, to be applied by the next user write, as
        /// PerformSetUserInfo does. The index is not used, and failure is reported only through the
        /// event because the method returns nothing.
        /// </summary>
        public override void SetCardNumber(int index, uint cardNumber)
        {
            try
            {
                // The unsigned value is sent as decimal text, so 4294967295 travels as
                // "4294967295" without the sign problems of the int callback.
                axCZKEM1.SetStrCardNumber(cardNumber.ToString());
            }
            catch
            {
                _lastError = LastError.WriteCardNumberFailure;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
            }
        }

        #endregion


        #region Not Supported operations

        /// <summary>
        /// Asks the device to reload its data. Unlike most commands, an exception here only returns
        /// false: no error is recorded and no event is raised.
        /// </summary>
        public override bool RefreshData()
        {
            try
            {
                return axCZKEM1.RefreshData(_machineNumber);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Discards buffered real-time records while the attendance handlers are muted. Called from
        /// ConnectEthernet after RegEvent.
        /// </summary>
        public override bool ReleaseMovimentsOnBuffer()
        {
            try
            {
                // The flag has to be raised before CheckConnect, because the drain can raise
                // attendance events synchronously.
                _isReleasingMoviments = true;
                var rtn = CheckConnect();
                _isReleasingMoviments = false;
                return rtn;
            }
            catch (Exception)
            {
                // The flag is lowered on the error path too; otherwise every later attendance
                // event would be dropped.
                _isReleasingMoviments = false;

                _lastError = LastError.ReleaseMovimentsError;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Real-time events already flow through the handlers attached in the constructor once
        /// RegEvent has run, so there is nothing to start and true is returned.
        /// </summary>
        public override bool StartRealTimeReads( )
        {
            return true;
        }

        /// <summary>
        /// Nothing to stop either: the handlers stay attached and true is returned.
        /// </summary>
        public override bool StopRealTimeReads()
        {
            return true;
        }

        /// <summary>
        /// Always reports an error and returns false. _kspIdDevRelations is not touched.
        /// </summary>
        public override bool RemoveIDFromHashTable(string key)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CannotDeleteCardEnrollmentFeature;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Opens the lock for delay through ACUnlock. The door number is not sent, since the SDK
        /// call takes only the machine number and delay.
        /// </summary>
        public override bool UnlockDoor(int delay, int doorNumber)
        {
            try
            {
                return axCZKEM1.ACUnlock(_machineNumber, delay);
            }
            catch
            {
                _lastError = LastError.UnlockDoorFailure;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Each logical time zone takes three consecutive device slots: ID n maps to 3n-2, 3n-1 and
        /// 3n. For example, IDs [1, 2] become [1, 2, 3, 4, 5, 6].
        /// </summary>
        public override bool SetUserTZ(int enrollNumber, ArrayList timeZoneIds)
        {
            ArrayList tzInts = new ArrayList();
            // Convert.ToInt32 accepts boxed ints or numeric strings in the ArrayList. An empty
            // list gives an empty slot list.
            for (int i = 0; i < timeZoneIds.Count; i++)
                for (int j = 0; j < 3; j++)
                    tzInts.Add((Convert.ToInt32(timeZoneIds[i]) * 3) - 2 + j);
            try
            {
                // The SDK's boolean result is not checked, so the method reports true unless the
                // call throws.
                axCZKEM1.SetUserTZStr(_machineNumber, enrollNumber, GetZKListFormatedString(tzInts));
            }
            catch
            {
                _lastError = LastError.SetUserTZFailure;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return false;
            }
            return true;
        }

        /// <summary>
        /// Enables or disables the user for backup slot 0, with _machineNumber passed as both the
        /// target and the enroll machine.
        /// </summary>
        public override bool EnableUser(int enrollNumber, bool enable)
        {
            try
            {
                // Here the SDK result is returned as it is, unlike SetUserTZ.
                return axCZKEM1.EnableUser(_machineNumber, enrollNumber, _machineNumber, 0, enable);
            }
            catch
            {
                _lastError = LastError.SetUserTZFailure;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Only the numeric userGroup is sent. The idGroup text is not used.
        /// </summary>
        public override bool SetUserGroup(int enrollNumber, string idGroup, int userGroup)
        {
            try
            {
                return axCZKEM1.SetUserGroup(_machineNumber, enrollNumber, userGroup);
            }
            catch
            {
                _lastError = LastError.SetUserTZFailure;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Same three-slots-per-zone mapping as SetUserTZ, applied to a group. For example, ID 3
        /// becomes slots 7, 8 and 9.
        /// </summary>
        public override bool SetGroupTZ(int groupId, ArrayList timeZoneIds)
        {
            ArrayList tzInts = new ArrayList();
            for (int i = 0; i < timeZoneIds.Count; i++)
                for (int j = 0; j < 3; j++)
                    tzInts.Add((Convert.ToInt32(timeZoneIds[i]) * 3) - 2 + j);
            try
            {
                // Unlike SetUserTZ, this returns the SDK's own result.
                return axCZKEM1.SetGroupTZStr(_machineNumber, groupId, GetZKListFormatedString(tzInts));
            }
            catch
            {
                _lastError = LastError.SetUserTZFailure;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Writes one logical time zone into its three device slots, using the same numbering as
        /// SetUserTZ and SetGroupTZ.
        /// </summary>
        public override bool SetTZInfo(int timeZoneNumber, Hashtable weekTimeZone)
        {
            // First slot of the block. For example, timeZoneNumber 2 gives 4, so slots 4, 5 and 6
            // are written.
            int tz = timeZoneNumber * 3 - 2;

            string[] timezoneStrings = new string[3];
            DayScheduleBlock dayScheduleBlock = new DayScheduleBlock();
            // Builds parts 1 to 3 of the weekly table in ZK string form. Part i goes into slot tz
            // + i - 1.
            timezoneStrings[0] = dayScheduleBlock.GetTZStringZK(weekTimeZone, 1);
            timezoneStrings[1] = dayScheduleBlock.GetTZStringZK(weekTimeZone, 2);
            timezoneStrings[2] = dayScheduleBlock.GetTZStringZK(weekTimeZone, 3);
            try
            {
                // The slots are written in order. An exception stops the loop, leaving the earlier
                // slots already written and the later ones unchanged.
                for (int i = 0; i < timezoneStrings.Length; i++)
                {
                    axCZKEM1.SetTZInfo(_machineNumber, tz + i, timezoneStrings[i]);
                }
            }
            catch
            {
                _lastError = LastError.SetUserTZFailure;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return false;
            }
            return true;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Writes a fingerprint template given as text through SetUserTmpExStr, with dwBackupNumber
        /// used as the finger index and the flag fixed at 1. The privilege, password and byte array
        /// are not sent.
        /// </summary>
        private bool PerformSetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes)
        {
            try
            {
                // The enroll number is sent as decimal text because this SDK call identifies users
                // by string.
                return axCZKEM1.SetUserTmpExStr(_machineNumber, dwEnrollNumber.ToString(), dwBackupNumber, 1, dwEnrollData);
            }
            catch
            {
                _lastError = LastError.WriteDigitalFingerFailure;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Writes the user record, staging the card number first when one is given.
        /// </summary>
        private bool PerformSetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, bool hasAccess)
        {
            try
            {
                // "0" and the empty string both mean "no card", so the SDK's staged card is left
                // alone in those cases.
                if (RFIDCardnumber != "0" && RFIDCardnumber != string.Empty)
                    axCZKEM1.SetStrCardNumber(RFIDCardnumber);

                // The card has to be staged before SetUserInfo, which applies the staged value to
                // the user it writes.
                return axCZKEM1.SetUserInfo(_machineNumber, dwEnrollNumber, name, password, privilege, enabled);
            }
            catch
            {
                _lastError = LastError.WriteUserInfoFailure;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Connects without draining the buffer or raising events, leaving reporting to
        /// ConnectEthernet. On failure it only sets _lastError and _lastErrorString.
        /// </summary>
        private bool ConnectEthernetWithoutRelease()
        {
            var rtnConnect = false;

            try
            {
                // A password of 0 means none, so nothing is set. Any other value has to reach the
                // SDK before Connect_Net.
                if (_password != 0)
                {
                    ///
                    /// Set communication password.
                    /// 
                    axCZKEM1.SetCommPassword(_password);
                }

                ///
                /// Connect 
                /// 
                rtnConnect = axCZKEM1.Connect_Net(_ip, _port);

                // A refused connection is thrown into the catch so it is recorded as
                // CannotConnect, the same as an SDK exception.
                if (!rtnConnect)
                {
                    throw new Exception();
                }

                // _connected is set only after Connect_Net succeeds.
                _connected = true;

                return rtnConnect;
            }
            catch (Exception)
            {
                _lastError = LastError.CannotConnect;

                _lastErrorString = GetStringFromLastError();

                return false;
            }
        }

        /// <summary>
        /// Shared by both GetAllUserInfo overloads: reads every user, with fingerprints if asked.
        /// Returns the filled table, or null after an exception.
        /// </summary>
        private DataTable BuildAllUserInfoTable(bool getFingerPrints)
        {
            try
            {
                var dt = GenerateUserInformationTable();

                var errorCode = -1;

                // Loads the user list into the SDK. If that fails, the same single disconnect,
                // wait and reconnect retry as the log read is applied.
                var readAllSuccess = axCZKEM1.ReadAllUserID(_machineNumber);
                if (!readAllSuccess)
                {
                    Disconnect();
                    Thread.Sleep(2000);
                    ConnectEthernet();
                    Thread.Sleep(2000);

                    readAllSuccess = axCZKEM1.ReadAllUserID(_machineNumber);
                }

                if (readAllSuccess)
                {
                    // Templates are loaded in bulk even when getFingerPrints is false; its result
                    // is not checked.
                    axCZKEM1.ReadAllTemplate(_machineNumber);

                    // The error code is read once before the loop and then refreshed only after a
                    // failed user fetch, so iteration goes on until a fetch fails with a non-zero
                    // code.
                    axCZKEM1.GetLastError(ref errorCode);
                    while (errorCode == RUN_SUCCESS)
                    {
                        var dwEnrollNumber = -1;
                        var name = String.Empty;
                        var password = String.Empty;
                        var privilege = -1;
                        var enable = false;
                        var cardnumber = string.Empty;

                        // Each call moves to the next user in the SDK's loaded list and fills the
                        // ref variables.
                        if (axCZKEM1.GetAllUserInfo(_machineNumber, ref dwEnrollNumber, ref name, ref password, ref privilege, ref enable))
                        {
                            #region UserTemplateTable

                            var fingerTemplatestbl = GenerateFingerTable();

                            if (getFingerPrints)
                            {
                                string tmpData = String.Empty;
                                int tmpLength = -1;

                                // As in GetUserInfo, finger indices 0 to 9 are tried, but here
                                // each row has a fourth column holding an empty byte array.
                                for (int dwFingerIndex = 0; dwFingerIndex < 10; dwFingerIndex++)
                                {
                                    int flag = 0;

                                    // Looks the template up by the enroll number as text. The flag
                                    // is received but not stored.
                                    if (axCZKEM1.GetUserTmpExStr(_machineNumber, dwEnrollNumber.ToString(), dwFingerIndex, out flag, out tmpData, out tmpLength))
                                        fingerTemplatestbl.Rows.Add(dwFingerIndex, tmpData, tmpLength, new byte[0]);
                                }
                            }
                            #endregion

                            // Reads the card held for the user just fetched, so this has to follow
                            // GetAllUserInfo in the same iteration.
                            axCZKEM1.GetStrCardNumber(out cardnumber);
                            dt.Rows.Add(dwEnrollNumber.ToString(), name, password, privilege, enable, cardnumber, fingerTemplatestbl, true, 0, new DataTable(), new DataTable());
                        }
                        else
                        {
                            // Only a failed fetch refreshes the error code. A success leaves it at
                            // RUN_SUCCESS and the loop asks for the next user.
                            axCZKEM1.GetLastError(ref errorCode);
                        }
                    }
                }
                // If both read attempts failed, the table comes back empty, not null.
                return dt;
            }
            catch
            {
                _lastError = LastError.ReadAllUserInfoFailure;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return null;
            }
        }

        #endregion

        #region comandos não suportados

        /// <summary>
        /// Always reports CannotConnect and returns an empty string. Nothing is read from the
        /// device.
        /// </summary>
        public override string ReadFingerPrint()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CannotConnect;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return string.Empty;
            }
        }

        /// <summary>
        /// Always reports an error and returns an empty DataTable instead of null.
        /// </summary>
        public override DataTable ReadFingerPrintZKUSBv10()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CannotConnect;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return new DataTable();
            }
        }

        /// <summary>
        /// Returns true without any device call. The parameters are not used.
        /// </summary>
        public override bool SwitchRelay(string idDevices, int doorNumber, bool activate)
        {
            try
            {
                return true;
            }
            catch
            {
                _lastError = LastError.CannotDeleteCardEnrollmentFeature;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Always reports an error and returns false. This connector needs no separate SDK start-up
        /// step before ConnectEthernet.
        /// </summary>
        public override bool InitSDK()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CannotDeleteCardEnrollmentFeature;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// The time windows are not sent. The error event is raised, yet the method returns true.
        /// </summary>
        public override bool SetAccessPeriodOfTime(DateTime startTime1, DateTime stopTime1, DateTime startTime2, DateTime stopTime2, DateTime startTime3, DateTime stopTime3)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CannotSetAccessTime;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                // Callers that check only this return value see success; the error shows up only
                // in _lastError and the event.
                return true;
            }
        }

        /// <summary>
        /// Does not write anything: it records and reports an error, then returns true.
        /// </summary>
        public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber,
            int numberOfFingers, byte[] templates, int rfidCustomID, byte[] faceTemplates)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CannotDeleteCardEnrollmentFeature;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return true;
            }
        }

        /// <summary>
        /// Same as the overload above, with the schedule group also ignored.
        /// </summary>
        public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, 
            int numberOfFingers, byte[] templates, int rfidCustomID, int scheduleGroup, byte[] faceTemplates)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CannotDeleteCardEnrollmentFeature;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return true;
            }
        }

        /// <summary>
        /// Incremental reads are not available, so after reporting the error it falls back to the
        /// full log.
        /// </summary>
        public override DataTable GetNewRecords()
        {
            try
            {
                ///
                /// Operação não suportada da classe zkemkeeper..
                /// 
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CannotDeleteCardEnrollmentFeature;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                // With byPeriod false both dates are ignored, so every attendance record on the
                // device is returned, or null if that read throws.
                return GetGeneralLogData(false, DateTime.Now, DateTime.Now);
            }
        }

        /// <summary>
        /// The ID-based restart reports an error and returns true without contacting the device.
        /// The parameterless Restart does send the reboot.
        /// </summary>
        public override bool Restart(string idDevice)
        {
            try
            {
                ///
                ///Operação não suportada na classe zkemkeeper.
                /// 
                throw new Exception();
            }
            catch (Exception)
            {
                _lastError = LastError.CannotDeleteCardEnrollmentFeature;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return true;
            }
        }

        /// <summary>
        /// Reports an error and returns true. The two-argument UnlockDoor is the overload that
        /// actually calls the device.
        /// </summary>
        public override bool UnlockDoor(string idDevice, int delay, int doorNumber, bool manualClosing)
        {
            try
            {
                ///
                ///Operação não suportada na classe zkemkeeper.
                /// 
                throw new Exception();
            }
            catch (Exception)
            {
                _lastError = LastError.CannotDeleteCardEnrollmentFeature;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return true;
            }
        }

        /// <summary>
        /// Always reports an error and returns false. Card reads arrive through the HID-number
        /// handlers instead.
        /// </summary>
        public override bool ReadCard()
        {
            ///
            /// Operação não suportada na classe zkemkeeper.
            /// 

            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CannotDeleteCardEnrollmentFeature;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return false;
            }
        }

        //
        //Métodos para o aparelho inbio
        //

        public override bool SetTimeZone(string idTimeZone, int Sun1, int Sun2, int Sun3, int Mon1, int Mon2, int Mon3, int Tue1, int Tue2, int Tue3, int Wed1, int Wed2, int
            Wed3, int Thu1, int Thu2, int Thu3, int Fri1, int Fri2, int Fri3, int Sat1, int Sat2, int Sat3, int Hol1Time1, int Hol1Time2, int Hol1Time3, int Hol2Time1, int
            Hol2Time2, int Hol2Time3, int Hol3Time1, int Hol3Time2, int Hol3Time3)
        {
            ///
            /// Operação não suportada na classe zkemkeeper.
            /// 
            try
            {
                // None of the 30 schedule values are sent. The error is reported and true is
                // returned.
                throw new Exception();
            }
            catch (Exception)
            {
                _lastError = LastError.CannotDeleteCardEnrollmentFeature;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return true;
            }
        }

        public override bool SetUserAuthorize(string idEmployee, string idTimeZone, int AuthorizeDoorId)
        {
            ///
            /// Operação não suportada na classe zkemkeeper.
            /// 
            try
            {
                // No authorization is written. The error is reported and true is returned.
                throw new Exception();
            }
            catch (Exception)
            {
                _lastError = LastError.CannotDeleteCardEnrollmentFeature;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return true;
            }
        }

        #endregion

        #region Versão digital

        /// <summary>
        /// The fingerprint version is not used: the call goes to the same helper as the other
        /// SetEnrollData overloads. Because that helper catches its own exceptions, this catch is
        /// reached only if the helper throws anyway.
        /// </summary>
        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, 
                                           string dwEnrollData, int dwPassword, byte[] templateBytes, int versionFingerPrint)
        {
            try
            {
                return PerformSetEnrollData(dwEnrollNumber, dwBackupNumber, dwMachinePrivilege, dwEnrollData, dwPassword, templateBytes);
            }
            catch
            {
                _lastError = LastError.CannotConnect;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return false;
            }
        }

        #endregion

        /// <summary>
        /// Always reports an error and returns an empty string.
        /// </summary>
        public override string ReadTag()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CannotDeleteCardEnrollmentFeature;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return "";
            }
        }

        /// <summary>
        /// Always reports an error and returns false. The tag is not written.
        /// </summary>
        public override bool WriteTag(string tagNumber)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CannotDeleteCardEnrollmentFeature;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return false;
            }
        }

        /// <summary>
        /// Always reports an error and returns null, so callers have to check for null before using
        /// the bytes. StartEnroll is the working enrollment path.
        /// </summary>
        public override byte[] StartEnrollWithReturn(int userId, int fingerID)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CannotDeleteCardEnrollmentFeature;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return null;

            }
        }

        /// <summary>
        /// Always reports an error and returns an empty string.
        /// </summary>
        public override string ReadCardWithReturn( )
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CannotDeleteCardEnrollmentFeature;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return "";
            }
        }

        /// <summary>
        /// Always reports an error and returns an empty string. No system information is read.
        /// </summary>
        public override string ReadSystemInfo()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CannotDeleteCardEnrollmentFeature;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return "";
            }
        }

        /// <summary>
        /// Always reports an error and returns an empty string.
        /// </summary>
        public override string ReadConfig()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CannotDeleteCardEnrollmentFeature;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return "";
            }
        }

        /// <summary>
        /// No network settings reach the device. The error is reported and true is returned.
        /// </summary>
        public override bool SetConfigurations(bool dhcp, bool useServer, bool syncTime, string ipAddress, string gateway, string subnetMask, string serverIP, string port)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CannotDeleteCardEnrollmentFeature;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// Reports an error and returns true. No multi-card rule is written.
        /// </summary>
        public override bool setInbioMultiCard(string index, string doorId, string group1, string group2, string group3, string group4, string group5)
        {

            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CannotDeleteCardEnrollmentFeature;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return true;
            }
        }

        /// <summary>
        /// Reports an error and returns true. Nothing is deleted on the device.
        /// </summary>
        public override bool deleteInbioMultiCard(string index, string group)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CannotDeleteCardEnrollmentFeature;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));

                return true;
            }
        }

        /// <summary>
        /// Always reports an error and returns false. The palm template is not sent.
        /// </summary>
        public override bool SetPalm(int machineNumber, int dwEnrollNumber, int index, string template)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CannotDeleteCardEnrollmentFeature;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool InbioData(int type, string tableName, string data, string filter, string options, out string strResult)
        {
            // The out parameter has to be assigned on every path, so it is set to an empty string
            // before the throw that leads to the catch.
            strResult = "";
            try
            {
                ///
                /// Operação não suportada na classe ZkNewDeviceConnector 
                /// 
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CannotDeleteCardEnrollmentFeature;

                _lastErrorString = GetStringFromLastError();

                ErrorConnectingDevice(this,
                    new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

    }
}
