// Stand-in for ZKTeco's zkemkeeper SDK (CZKEM, a Windows COM library) and the terminal behind it, not the real
// thing. It holds one terminal's state in memory and touches no network. Punch, PlaceFinger and SwipeCard act
// as the person at the terminal; the public fields show the terminal's state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;

namespace zkemkeeper
{
    public class User
    {
        public string Name, Password, CardNumber, TimeZones;
        public int Privilege, Group;
        public bool Enabled;
        public Dictionary<int, string> Templates = new Dictionary<int, string>();
    }

    public class Record
    {
        public int EnrollNumber, VerifyMode, InOutState, WorkCode;
        public DateTime Time;
    }

    public class CZKEM
    {
        private const int Failed = -1;

        /// <summary>
        /// Events from Punch, PlaceFinger, SwipeCard and CancelOperation wait here and fire one per
        /// GetRTLog call, and only after connecting and calling RegEvent. The real SDK raises them
        /// as COM events from the terminal.
        /// </summary>
        private readonly Queue<Action> _events = new Queue<Action>();
        private IEnumerator<KeyValuePair<int, User>> _userReader;
        private int _recordReader;
        private int _commPassword;
        private bool _connected;
        private bool _registered;
        private int _lastError;
        private string _cardNumber = "0";
        private TimeSpan _clockOffset;
        private int _enrollNumber;
        private int _enrollFinger;

        #region Terminal state

        public int CommKey;
        public string FirmwareVersion = "Ver 6.60 Stand-in";
        public string ProductCode = "ZK-STANDIN";
        public Dictionary<int, int> Settings = new Dictionary<int, int> { { 1, 10 }, { 2, 1 } };
        public SortedDictionary<int, User> Users = new SortedDictionary<int, User>();
        public List<Record> Records = new List<Record>();
        public Dictionary<int, string> TimeZones = new Dictionary<int, string>();
        public Dictionary<int, string> GroupTimeZones = new Dictionary<int, string>();
        public Dictionary<int, string> Screen = new Dictionary<int, string>();
        public bool Enabled = true;
        public bool Enrolling;
        public bool Refreshed;
        public int BeepLength;
        public int Voice = -1;
        public int DoorUnlockedFor;

        public DateTime Clock
        {
            get { return DateTime.Now + _clockOffset; }
        }
        #endregion

        #region Events

        public event Action<int> OnVerify;
        public event Action<int, int, int, int, int, int, int, int, int, int> OnAttTransaction;
        public event Action<string, int, int, int, int, int, int, int, int, int, int> OnAttTransactionEx;
        public event Action<int> OnFingerFeature;
        public event Action<int, int, int, int> OnEnrollFinger;
        public event Action<int> OnHIDNum;
        #endregion

        #region Connection

        public bool SetCommPassword(int commKey)
        {
            _commPassword = commKey;
            return true;
        }

        /// <summary>
        /// Success here depends only on three checks: the address parses as an IP, the port is 1 to
        /// 65535, and the last SetCommPassword value equals CommKey. The real SDK has to reach a
        /// terminal over the network and fails when none answers.
        /// </summary>
        public bool Connect_Net(string ip, int port)
        {
            IPAddress address;
            _connected = IPAddress.TryParse(ip, out address) && port > 0 && port <= 65535 && _commPassword == CommKey;
            return Done(_connected);
        }

        public void Disconnect()
        {
            _connected = false;
        }

        public bool RestartDevice(int machineNumber)
        {
            var done = Done(_connected);
            _connected = false;
            return done;
        }

        public bool GetLastError(ref int errorCode)
        {
            errorCode = _lastError;
            return true;
        }

        public bool RegEvent(int machineNumber, int eventMask)
        {
            if (_connected)
                _registered = true;
            return Done(_connected);
        }

        public bool ReadRTLog(int machineNumber)
        {
            return Done(_connected);
        }

        public bool GetRTLog(int machineNumber)
        {
            var raised = _connected && _registered && _events.Count > 0;
            if (raised)
                _events.Dequeue()();
            return Done(raised);
        }
        #endregion

        #region Device

        public bool EnableDevice(int machineNumber, bool enable)
        {
            if (_connected)
                Enabled = enable;
            return Done(_connected);
        }

        public bool Beep(int delayMS)
        {
            if (_connected)
                BeepLength = delayMS;
            return Done(_connected);
        }

        public bool PlayVoiceByIndex(int index)
        {
            if (_connected)
                Voice = index;
            return Done(_connected);
        }

        public bool ClearLCD()
        {
            if (_connected)
                Screen.Clear();
            return Done(_connected);
        }

        public bool WriteLCD(int row, int col, string text)
        {
            if (_connected)
            {
                var line = (Screen.ContainsKey(row) ? Screen[row] : string.Empty).PadRight(col + text.Length);
                Screen[row] = line.Substring(0, col) + text + line.Substring(col + text.Length);
            }
            return Done(_connected);
        }

        public bool ACUnlock(int machineNumber, int delay)
        {
            if (_connected)
                DoorUnlockedFor = delay;
            return Done(_connected);
        }

        public bool StartIdentify()
        {
            if (_connected)
                Enrolling = false;
            return Done(_connected);
        }

        public bool StartEnroll(int userID, int fingerID)
        {
            var known = Find(userID) != null;
            if (known)
            {
                Enrolling = true;
                _enrollNumber = userID;
                _enrollFinger = fingerID;
            }
            return Done(known);
        }

        public bool CancelOperation()
        {
            if (_connected && Enrolling)
            {
                Enrolling = false;
                QueueEnrollFinger(6, 0);
            }
            return Done(_connected);
        }

        public bool RefreshData(int machineNumber)
        {
            if (_connected)
                Refreshed = true;
            return Done(_connected);
        }

        public bool GetFirmwareVersion(int machineNumber, ref string version)
        {
            if (_connected)
                version = FirmwareVersion;
            return Done(_connected);
        }

        public bool GetProductCode(int machineNumber, out string productCode)
        {
            productCode = _connected ? ProductCode : string.Empty;
            return Done(_connected);
        }

        public bool GetDeviceInfo(int machineNumber, int info, ref int value)
        {
            var found = _connected && Settings.ContainsKey(info);
            if (found)
                value = Settings[info];
            return Done(found);
        }

        /// <summary>
        /// Only status codes 1, 2, 3, 4 and 6 are answered, counted from the in-memory users and
        /// records, and any other code fails. The real SDK also reports further codes, such as
        /// capacities.
        /// </summary>
        public bool GetDeviceStatus(int machineNumber, int status, ref int value)
        {
            var counts = new Dictionary<int, int>
            {
                { 1, Users.Values.Count(u => u.Privilege != 0) },
                { 2, Users.Count },
                { 3, Users.Values.Sum(u => u.Templates.Count) },
                { 4, Users.Values.Count(u => !string.IsNullOrEmpty(u.Password)) },
                { 6, Records.Count }
            };
            var found = _connected && counts.ContainsKey(status);
            if (found)
                value = counts[status];
            return Done(found);
        }

        public bool SetDeviceTime(int machineNumber)
        {
            if (_connected)
                _clockOffset = TimeSpan.Zero;
            return Done(_connected);
        }

        public bool SetDeviceTime2(int machineNumber, int year, int month, int day, int hour, int minute, int second)
        {
            if (_connected)
                _clockOffset = new DateTime(year, month, day, hour, minute, second) - DateTime.Now;
            return Done(_connected);
        }
        #endregion

        #region Users and templates

        public bool SetStrCardNumber(string cardNumber)
        {
            _cardNumber = cardNumber;
            return true;
        }

        public bool GetStrCardNumber(out string cardNumber)
        {
            cardNumber = _cardNumber;
            return true;
        }

        public bool SetUserInfo(int machineNumber, int enrollNumber, string name, string password, int privilege, bool enabled)
        {
            if (_connected)
            {
                var user = Find(enrollNumber) ?? (Users[enrollNumber] = new User());
                user.Name = name;
                user.Password = password;
                user.Privilege = privilege;
                user.Enabled = enabled;
                user.CardNumber = _cardNumber;
                _cardNumber = "0";
            }
            return Done(_connected);
        }

        public bool GetUserInfo(int machineNumber, int enrollNumber, ref string name, ref string password, ref int privilege, ref bool enabled)
        {
            var user = Find(enrollNumber);
            if (user != null)
            {
                name = user.Name;
                password = user.Password;
                privilege = user.Privilege;
                enabled = user.Enabled;
                _cardNumber = user.CardNumber;
            }
            return Done(user != null);
        }

        public bool ReadAllUserID(int machineNumber)
        {
            _userReader = Users.ToList().GetEnumerator();
            return Done(_connected);
        }

        /// <summary>
        /// Apart from the connection check this does nothing, and templates are read straight from
        /// Users. The real SDK loads the terminal's templates into its buffer here.
        /// </summary>
        public bool ReadAllTemplate(int machineNumber)
        {
            return Done(_connected);
        }

        public bool GetAllUserInfo(int machineNumber, ref int enrollNumber, ref string name, ref string password, ref int privilege, ref bool enabled)
        {
            if (!_connected || _userReader == null || !_userReader.MoveNext())
                return Done(false);

            enrollNumber = _userReader.Current.Key;
            return GetUserInfo(machineNumber, enrollNumber, ref name, ref password, ref privilege, ref enabled);
        }

        public bool EnableUser(int machineNumber, int enrollNumber, int eMachineNumber, int backupNumber, bool enable)
        {
            var user = Find(enrollNumber);
            if (user != null)
                user.Enabled = enable;
            return Done(user != null);
        }

        public bool SetUserGroup(int machineNumber, int enrollNumber, int group)
        {
            var user = Find(enrollNumber);
            if (user != null)
                user.Group = group;
            return Done(user != null);
        }

        public bool SetUserTZStr(int machineNumber, int enrollNumber, string timeZones)
        {
            var user = Find(enrollNumber);
            if (user != null)
                user.TimeZones = timeZones;
            return Done(user != null);
        }

        public bool ClearAdministrators(int machineNumber)
        {
            if (_connected)
            {
                foreach (var user in Users.Values)
                    user.Privilege = 0;
            }
            return Done(_connected);
        }

        public bool ClearKeeperData(int machineNumber)
        {
            if (_connected)
            {
                Users.Clear();
                Records.Clear();
            }
            return Done(_connected);
        }

        public bool DeleteEnrollData(int machineNumber, int enrollNumber, int eMachineNumber, int backupNumber)
        {
            var user = Find(enrollNumber);
            return Done(user != null && (backupNumber == 12 ? Users.Remove(enrollNumber) : backupNumber <= 9 && user.Templates.Remove(backupNumber)));
        }

        public bool SetUserTmpExStr(int machineNumber, string enrollNumber, int fingerIndex, int flag, string template)
        {
            var user = Find(Convert.ToInt32(enrollNumber));
            if (user != null)
                user.Templates[fingerIndex] = template;
            return Done(user != null);
        }

        public bool GetUserTmpStr(int machineNumber, int enrollNumber, int fingerIndex, ref string template, ref int length)
        {
            var user = Find(enrollNumber);
            string found = null;
            var read = user != null && user.Templates.TryGetValue(fingerIndex, out found);
            if (read)
            {
                template = found;
                length = found.Length;
            }
            return Done(read);
        }

        public bool GetUserTmpExStr(int machineNumber, string enrollNumber, int fingerIndex, out int flag, out string template, out int length)
        {
            flag = 1;
            template = string.Empty;
            length = 0;
            return GetUserTmpStr(machineNumber, Convert.ToInt32(enrollNumber), fingerIndex, ref template, ref length);
        }

        public bool GetEnrollDataStr(int machineNumber, int enrollNumber, int eMachineNumber, int backupNumber,
            ref int readBackupNumber, ref string template, ref int length)
        {
            var found = GetUserTmpStr(machineNumber, enrollNumber, backupNumber, ref template, ref length);
            if (found)
                readBackupNumber = backupNumber;
            return found;
        }
        #endregion

        #region Records and time zones

        public bool ReadAllGLogData(int machineNumber)
        {
            _recordReader = 0;
            return Done(_connected);
        }

        public bool ReadGeneralLogData(int machineNumber)
        {
            return ReadAllGLogData(machineNumber);
        }

        public bool GetGeneralExtLogData(int machineNumber, ref int enrollNumber, ref int verifyMode, ref int inOutState,
            ref int year, ref int month, ref int day, ref int hour, ref int minute, ref int second, ref int workCode, ref int reserved)
        {
            var read = _connected && _recordReader < Records.Count;
            if (read)
            {
                var record = Records[_recordReader++];
                enrollNumber = record.EnrollNumber;
                verifyMode = record.VerifyMode;
                inOutState = record.InOutState;
                year = record.Time.Year;
                month = record.Time.Month;
                day = record.Time.Day;
                hour = record.Time.Hour;
                minute = record.Time.Minute;
                second = record.Time.Second;
                workCode = record.WorkCode;
                reserved = 0;
            }
            return Done(read);
        }

        public bool ClearGLog(int machineNumber)
        {
            if (_connected)
                Records.Clear();
            return Done(_connected);
        }

        public bool DeleteAttlogBetweenTheDate(int machineNumber, string startTime, string endTime)
        {
            if (_connected)
            {
                var start = DateTime.ParseExact(startTime, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                var end = DateTime.ParseExact(endTime, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                Records.RemoveAll(r => r.Time >= start && r.Time <= end);
            }
            return Done(_connected);
        }

        public bool SetTZInfo(int machineNumber, int timeZoneIndex, string timeZone)
        {
            if (_connected)
                TimeZones[timeZoneIndex] = timeZone;
            return Done(_connected);
        }

        public bool SetGroupTZStr(int machineNumber, int groupIndex, string timeZones)
        {
            if (_connected)
                GroupTimeZones[groupIndex] = timeZones;
            return Done(_connected);
        }
        #endregion

        #region The person at the terminal

        public void Punch(int enrollNumber, int verifyMethod, int attState, int workCode)
        {
            if (!Enabled)
                return;

            User user;
            if (Users.TryGetValue(enrollNumber, out user) && user.Enabled)
            {
                var time = Clock;
                Records.Add(new Record { EnrollNumber = enrollNumber, VerifyMode = verifyMethod, InOutState = attState, WorkCode = workCode, Time = time });
                _events.Enqueue(() => OnAttTransactionEx?.Invoke(enrollNumber.ToString(), 0, attState, verifyMethod,
                    time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second, workCode));
            }
            else
            {
                _events.Enqueue(() => OnVerify?.Invoke(-1));
            }
        }

        public void PlaceFinger(int score, string template)
        {
            _events.Enqueue(() => OnFingerFeature?.Invoke(score));

            if (Enrolling)
            {
                Enrolling = false;
                Users[_enrollNumber].Templates[_enrollFinger] = template;
                QueueEnrollFinger(0, template.Length);
            }
        }

        public void SwipeCard(int cardNumber)
        {
            _events.Enqueue(() => OnHIDNum?.Invoke(cardNumber));
        }
        #endregion

        private bool Done(bool succeeded)
        {
            _lastError = succeeded ? 0 : Failed;
            return succeeded;
        }

        private User Find(int enrollNumber)
        {
            User user;
            return _connected && Users.TryGetValue(enrollNumber, out user) ? user : null;
        }

        private void QueueEnrollFinger(int actionResult, int templateLength)
        {
            int enrollNumber = _enrollNumber, fingerIndex = _enrollFinger;
            _events.Enqueue(() => OnEnrollFinger?.Invoke(enrollNumber, fingerIndex, actionResult, templateLength));
        }
    }
}
