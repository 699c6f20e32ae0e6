/*
 * Provides the base that every device connector derives from. The constructor copies addressing
 * values into protected fields, and the abstract members declare the whole set of device
 * operations a connector must implement. The protected helpers give derived classes shared pieces:
 * empty DataTables with fixed column layouts for users, fingerprint templates and log records, a
 * Portuguese message for the current _lastError, and colon-joined lists. Callers attach handlers
 * to the public delegate fields to receive verification, enrollment, card and connection
 * notifications.
 */
using System;
using System.Collections;
using System.Data;

namespace DeviceConnections
{
    public abstract class DeviceConnection
    {
        #region Declaracao de variaveis
        protected string _idDevice;
        protected string _name;
        protected string _ip;
        protected int _port;
        protected int _password;
        protected int _machineNumber;
        /// <summary>
        /// Nothing in this class sets _connected, so it stays false until a derived class marks the
        /// connection.
        /// </summary>
        protected bool _connected;
        protected DevicesType _deviceType;
        protected TimeTrackDevicesType _timeTrackDeviceType;
        /// <summary>
        /// The constructor does not set _timerBufferInterval or _kspIdDevRelations, so the int
        /// starts at 0 and the Hashtable at null until a derived class assigns them.
        /// </summary>
        protected int _timerBufferInterval;
        protected Hashtable _kspIdDevRelations;
        /// <summary>
        /// The constructor does not assign _lastError, so it starts at the enum's zero value,
        /// BeepFailure. Reordering the LastError members would change that starting value and the
        /// message GetStringFromLastError gives before any failure is recorded.
        /// </summary>
        protected LastError _lastError;
        /// <summary>
        /// GetStringFromLastError only returns text and never writes here, so this string holds a
        /// message only if a derived class stores one.
        /// </summary>
        protected string _lastErrorString;
        #endregion

        #region Eventos

        /// <summary>
        /// The events are public delegate fields rather than event members, each seeded with an
        /// empty anonymous delegate. Invoking one with no subscribers therefore needs no null
        /// check. Using += adds a handler, while a plain = from any caller replaces every handler
        /// at once.
        /// </summary>
        public EventHandler<DeviceConnVerifyEventArgs> UserVerify = delegate { };
        public EventHandler<DeviceConnNotVerifyEventArgs> UserNotVerify = delegate { };
        public EventHandler<FingerEventArgs> FingerOnDevice = delegate { };
        public EventHandler<EnrollFingerEventArgs> EnrollFingerDevice = delegate { };
        public EventHandler<RFIDCardVerifyEventArgs> RFIDCardVerify = delegate { };
        public EventHandler<DeviceConnErrorEventArgs> ErrorConnectingDevice = delegate { };
        /// <summary>
        /// These two pass a plain string as their argument instead of a DeviceConnEventArgs
        /// subtype, so handlers get no id, name or ip object.
        /// </summary>
        public EventHandler<string> ConnectedDevice = delegate { };
        public EventHandler<string> DisconnectedDevice = delegate { };
        #endregion

        #region Constructors

        /// <summary>
        /// Copies id, name, ip, port, password and machine number into the protected fields that
        /// derived classes read; every other field keeps its default value.
        /// </summary>
        protected DeviceConnection(string idDevice, string name, string location, int password,
            string ip, int port, bool enable, int machineNumber, bool timeDevice, bool accessDevice,
            bool isAdms, string serialNumber, bool deleteMovimentsAfterImport, bool isIntegrated,
            bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards)
        {
            _idDevice = idDevice;
            _name = name;
            _ip = ip;
            _port = port;
            _password = password;
            _machineNumber = machineNumber;
        }
        #endregion

        #region Metodos abstratos

        /// <summary>
        /// Most operations report success only as a bool. A derived class can record the failure
        /// kind in _lastError and obtain its text through GetStringFromLastError.
        /// </summary>
        public abstract bool ConnectEthernet();
        public abstract void Disconnect();
        public abstract bool CheckConnection();
        public abstract bool ConnectCOM();
        public abstract bool EnableDevice(bool enable);
        public abstract bool Restart();
        public abstract bool ClearAdministrators();
        /// <summary>
        /// ClearLog and GetGeneralLogData share the same byPeriod, startDate and endDate parameter
        /// shape.
        /// </summary>
        public abstract bool ClearLog(bool byPeriod, DateTime startDate, DateTime endDate);
        public abstract bool ClearAllData();
        public abstract bool SetDeviceTime(int timeZoneGMT);
        public abstract bool CancelOperation();
        public abstract bool StartIdentifyMode();
        public abstract bool StartEnroll(int userId, int fingerID);
        /// <summary>
        /// SetEnrollData has three abstract overloads: text data only, text plus raw templateBytes,
        /// and that pair plus a versionFingerPrint. Every concrete connector must implement all
        /// three.
        /// </summary>
        public abstract bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword);
        public abstract bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword,
            byte[] templateBytes);
        public abstract bool SetFace(int machineNumber, int dwEnrollNumber, int faceIndex, string strFaceData, int length);
        /// <summary>
        /// The two SetUserInfo overloads differ only by hasAccess and group. The card number is a
        /// string here, but a uint in SetCompleteUserInfo and SetCardNumber.
        /// </summary>
        public abstract bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber,
            string startTime, string endTime);
        public abstract bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber,
            bool hasAccess, string group, string startTime, string endTime);
        /// <summary>
        /// User reads return DataTables; GenerateUserInformationTable offers a shared column layout
        /// that derived classes can fill.
        /// </summary>
        public abstract DataTable GetUserInfo(int dwEnrollNumber);
        public abstract DataTable GetAllUserInfo();
        public abstract DataTable GetAllUserInfo(bool getFingerPrints, bool getFaces, bool getPalm);
        public abstract int GetDeviceInfo(int dwInfo);
        public abstract string FirmwareVersion();
        public abstract string ProductCode();
        public abstract bool Beep(int delayMS);
        public abstract bool PlaySound(int index);
        public abstract bool ClearLCD();
        public abstract bool WriteToLCD(int row, int col, string text);
        public abstract int GetDeviceStatus(int dwInfo);
        public abstract DataTable GetGeneralLogData(bool byPeriod, DateTime startDate, DateTime endDate);
        public abstract bool DeleteEnrollData(int dwEnrollnumber, int dwBackupNumber);
        public abstract DataTable GetEnrollDataStr(int dwEnrollNumber, int dwEMachineNumber, int dwBackupNumber);
        public abstract void SetCardNumber(int index, uint cardNumber);
        public abstract bool RefreshData();
        public abstract bool ReleaseMovimentsOnBuffer();
        public abstract bool StartRealTimeReads();
        public abstract bool StopRealTimeReads();
        public abstract bool RemoveIDFromHashTable(string key);
        public abstract bool UnlockDoor(int delay, int doorNumber);
        /// <summary>
        /// SetUserTZ and SetGroupTZ take time zone ids as an ArrayList, the same input that
        /// GetZKListFormatedString joins into colon-separated text.
        /// </summary>
        public abstract bool SetUserTZ(int enrollNumber, ArrayList timeZoneIds);
        public abstract bool EnableUser(int enrollNumber, bool enable);
        public abstract bool SetUserGroup(int enrollNumber, string idGroup, int userGroup);
        public abstract bool SetGroupTZ(int groupId, ArrayList timeZoneIds);
        /// <summary>
        /// weekTimeZone has the shape DayScheduleBlock.GetTZStringZK reads: DayOfWeek keys mapped
        /// to ArrayLists of DayScheduleBlock in order. For one block number that helper emits eight
        /// digits per day from Sunday to Saturday, 56 in all, and uses 00000000 for a day without
        /// that block.
        /// </summary>
        public abstract bool SetTZInfo(int timeZoneNumber, Hashtable weekTimeZone);
        public abstract string ReadFingerPrint();
        public abstract DataTable ReadFingerPrintZKUSBv10();
        public abstract bool SwitchRelay(string idDevices, int doorNumber, bool activate);
        public abstract bool InitSDK();
        /// <summary>
        /// Takes three start and stop pairs, the same block count per day (1 to 3) that
        /// GetTZStringZK works with.
        /// </summary>
        public abstract bool SetAccessPeriodOfTime(DateTime startTime1, DateTime stopTime1, DateTime startTime2, DateTime stopTime2,
            DateTime startTime3, DateTime stopTime3);
        /// <summary>
        /// The two SetCompleteUserInfo overloads differ only by the scheduleGroup parameter.
        /// </summary>
        public abstract bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber,
            int numberOfFingers, byte[] templates, int rfidCustomID, byte[] faceTemplates);
        public abstract bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber,
            int numberOfFingers, byte[] templates, int rfidCustomID, int scheduleGroup, byte[] faceTemplates);
        public abstract DataTable GetNewRecords();
        public abstract bool Restart(string idDevice);
        public abstract bool UnlockDoor(string idDevice, int delay, int doorNumber, bool manualClosing);
        public abstract bool ReadCard();
        /// <summary>
        /// After idTimeZone come 30 ints: three per weekday from Sunday to Saturday (21), then
        /// three for each of three holiday sets (9), in that order. Because all 30 share one type,
        /// two swapped arguments still compile.
        /// </summary>
        public abstract bool SetTimeZone(string idTimeZone, int Sun1, int Sun2, int Sun3, int Mon1, int Mon2, int Mon3, int Tue1, int Tue2, int Tue3, int Wed1, int Wed2, int
            Wed3, int Thu1, int Thu2, int Thu3, int Fri1, int Fri2, int Fri3, int Sat1, int Sat2, int Sat3, int Hol1Time1, int Hol1Time2, int Hol1Time3, int Hol2Time1, int
            Hol2Time2, int Hol2Time3, int Hol3Time1, int Hol3Time2, int Hol3Time3);
        /// <summary>
        /// Unlike the int-keyed methods above, this one identifies the employee and the time zone
        /// by string ids.
        /// </summary>
        public abstract bool SetUserAuthorize(string idEmployee, string idTimeZone, int AuthorizeDoorId);
        public abstract bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege,
            string dwEnrollData, int dwPassword, byte[] templateBytes, int versionFingerPrint);
        public abstract string ReadTag();
        public abstract bool WriteTag(string tagNumber);
        public abstract byte[] StartEnrollWithReturn(int userId, int fingerID);
        public abstract string ReadCardWithReturn();
        public abstract string ReadSystemInfo();
        public abstract string ReadConfig();
        public abstract bool SetConfigurations(bool dhcp, bool useServer, bool syncTime, string ipAddress, string gateway,
            string subnetMask, string serverIP, string port);
        public abstract bool setInbioMultiCard(string index, string doorId, string group1, string group2, string group3,
            string group4, string group5);
        public abstract bool deleteInbioMultiCard(string index, string group);
        public abstract bool SetPalm(int machineNumber, int dwEnrollNumber, int index, string template);
        /// <summary>
        /// Reports success as a bool and any result text through strResult. C# requires every
        /// implementation to assign that out parameter before returning normally.
        /// </summary>
        public abstract bool InbioData(int type, string tableName, string data, string filter, string options, out string strResult);
        #endregion

        #region Metodos comuns

        /// <summary>
        /// Maps each of the 31 LastError members to its own Portuguese message. The default branch
        /// is reached only by a numeric value outside the enum, such as (LastError)99, or by a
        /// member added to the enum without a matching case here.
        /// </summary>
        protected string GetStringFromLastError()
        {
            switch (_lastError)
            {
                case LastError.BeepFailure: return "Falha ao emitir o bip no dispositivo.";
                case LastError.CannotCancelOperation: return "Não foi possível cancelar a operação no dispositivo.";
                case LastError.CannotConnect: return "Não foi possível conectar ao dispositivo.";
                case LastError.CannotDeleteCardEnrollmentFeature: return "Operação não suportada pelo dispositivo.";
                case LastError.CannotSetAccessTime: return "Não foi possível definir o período de acesso.";
                case LastError.CannotStartEnrollMode: return "Não foi possível iniciar o modo de cadastro.";
                case LastError.CannotStartIdentifyMode: return "Não foi possível iniciar o modo de identificação.";
                case LastError.CleanAdmPrivilegeFailure: return "Falha ao remover os administradores do dispositivo.";
                case LastError.ClearLcdFailure: return "Falha ao limpar o display do dispositivo.";
                case LastError.DeleteEnrollDataFailure: return "Falha ao excluir os dados de cadastro.";
                case LastError.DeleteEventsFailure: return "Falha ao excluir os registros do dispositivo.";
                case LastError.FingerPrintAndPersonalDataClearingFailure: return "Falha ao apagar as digitais e os dados pessoais.";
                case LastError.GetDeviceInfoFailure: return "Falha ao ler as informações do dispositivo.";
                case LastError.PlayVoicefailure: return "Falha ao reproduzir o som no dispositivo.";
                case LastError.ReadAllLogsFailure: return "Falha ao ler os registros do dispositivo.";
                case LastError.ReadAllUserInfoFailure: return "Falha ao ler os usuários do dispositivo.";
                case LastError.ReadEnrollDataFailure: return "Falha ao ler os dados de cadastro.";
                case LastError.ReadFirmwareFailure: return "Falha ao ler a versão do firmware.";
                case LastError.ReadProductCodeFailure: return "Falha ao ler o código do produto.";
                case LastError.ReadRecordNumberFailure: return "Falha ao ler o estado do dispositivo.";
                case LastError.ReadUserInfoFailure: return "Falha ao ler o usuário do dispositivo.";
                case LastError.ReleaseMovimentsError: return "Falha ao liberar os registros em buffer.";
                case LastError.RestartFailure: return "Falha ao reiniciar o dispositivo.";
                case LastError.SetDeviceFailure: return "Falha ao habilitar ou desabilitar o dispositivo.";
                case LastError.SetDeviceTimeFailure: return "Falha ao ajustar o relógio do dispositivo.";
                case LastError.SetUserTZFailure: return "Falha ao gravar as faixas de horário de acesso.";
                case LastError.UnlockDoorFailure: return "Falha ao liberar a porta.";
                case LastError.WriteCardNumberFailure: return "Falha ao gravar o número do cartão.";
                case LastError.WriteDigitalFingerFailure: return "Falha ao gravar a impressão digital.";
                case LastError.WriteToLcdFailure: return "Falha ao escrever no display do dispositivo.";
                case LastError.WriteUserInfoFailure: return "Falha ao gravar o usuário no dispositivo.";
                default: return "Erro desconhecido.";
            }
        }

        /// <summary>
        /// Builds an empty table with the user column layout. Fingers, Faces and Palms are typed
        /// DataTable, so each user row can hold nested tables such as the finger layouts below.
        /// Program casts the Fingers cell back to DataTable to count its rows.
        /// </summary>
        protected DataTable GenerateUserInformationTable()
        {
            var dt = new DataTable();
            dt.Columns.Add("EnrollNumber", typeof(string));
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("Password", typeof(string));
            dt.Columns.Add("Privilege", typeof(int));
            dt.Columns.Add("Enabled", typeof(bool));
            dt.Columns.Add("CardNumber", typeof(string));
            dt.Columns.Add("Fingers", typeof(DataTable));
            dt.Columns.Add("HasAccess", typeof(bool));
            dt.Columns.Add("Group", typeof(int));
            dt.Columns.Add("Faces", typeof(DataTable));
            dt.Columns.Add("Palms", typeof(DataTable));
            return dt;
        }

        /// <summary>
        /// Finger layout keyed by FingerIndex. It holds the template both as text with its Length
        /// and as raw bytes in TemplateBytes.
        /// </summary>
        protected DataTable GenerateFingerTable()
        {
            var dt = new DataTable();
            dt.Columns.Add("FingerIndex", typeof(int));
            dt.Columns.Add("Template", typeof(string));
            dt.Columns.Add("Length", typeof(int));
            dt.Columns.Add("TemplateBytes", typeof(byte[]));
            return dt;
        }

        /// <summary>
        /// A smaller finger layout keyed by BackupNumber, with the text template and Length only.
        /// GetEnrollDataStr likewise takes a backup number and returns a DataTable.
        /// </summary>
        protected DataTable GenerateFingerStrTable()
        {
            var dt = new DataTable();
            dt.Columns.Add("BackupNumber", typeof(int));
            dt.Columns.Add("Template", typeof(string));
            dt.Columns.Add("Length", typeof(int));
            return dt;
        }

        /// <summary>
        /// Log layout in which DateTime holds a typed DateTime rather than text, so rows can be
        /// compared or filtered by time. EnrollNumber is text, as in the user table.
        /// </summary>
        protected DataTable GenerateGeneralLogTable()
        {
            var dt = new DataTable();
            dt.Columns.Add("EnrollNumber", typeof(string));
            dt.Columns.Add("VerifyMode", typeof(int));
            dt.Columns.Add("InOutState", typeof(int));
            dt.Columns.Add("WorkCode", typeof(int));
            dt.Columns.Add("DateTime", typeof(DateTime));
            dt.Columns.Add("Reserved", typeof(string));
            dt.Columns.Add("ReservedCode", typeof(int));
            return dt;
        }

        /// <summary>
        /// Joins items with ':' using each element's ToString. For example, [1, 4, 7] gives
        /// "1:4:7", a single item comes back alone, and an empty list gives an empty string. A null
        /// list fails at ToArray with a NullReferenceException.
        /// </summary>
        protected string GetZKListFormatedString(ArrayList items)
        {
            return string.Join(":", items.ToArray());
        }
        #endregion
    }
}
