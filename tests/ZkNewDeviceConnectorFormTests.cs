/*
 * Drives a ZkNewDeviceConnectorForm against the in-memory CZKEM terminal it exposes as axCZKEM1.
 * Each test connects, acts either through the connector or as the person at the terminal (Punch,
 * PlaceFinger, SwipeCard), and then checks the terminal's public fields, the tables the connector
 * returns, or the event arguments gathered in _reports. Terminal events are queued by the stub and
 * only reach _reports after the connector is polled with CheckConnect. The last few tests call the
 * CtrlBioComm_* handlers directly and need no connection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Axzkemkeeper;
using DeviceConnections;
using Xunit;
using zkemkeeper;

namespace ZkNewDeviceConnectorForm.Tests
{
    public class ZkNewDeviceConnectorFormTests
    {
        /// <summary>
        /// The first argument comes back as IdDevice and ConnectedDevice's id, and the second as
        /// the Name in DeviceConnNotVerifyEventArgs. The address and port pass the stub's
        /// Connect_Net checks.
        /// </summary>
        private readonly ZkNewDeviceConnectorForm _device = new ZkNewDeviceConnectorForm("7", "Portaria", "Entrada", 0,
            "127.0.0.1", 4370, true, 1, true, true, false, "SN1", false, false, false, false, 0);
        /// <summary>
        /// xUnit builds a new instance for each test, so this list starts empty. It holds the
        /// arguments of all six subscribed events in the order they were raised.
        /// </summary>
        private readonly List<EventArgs> _reports = new List<EventArgs>();

        public ZkNewDeviceConnectorFormTests()
        {
            _device.UserVerify += (s, e) => _reports.Add(e);
            _device.UserNotVerify += (s, e) => _reports.Add(e);
            _device.FingerOnDevice += (s, e) => _reports.Add(e);
            _device.EnrollFingerDevice += (s, e) => _reports.Add(e);
            _device.RFIDCardVerify += (s, e) => _reports.Add(e);
            _device.ErrorConnectingDevice += (s, e) => _reports.Add(e);
        }

        private CZKEM Terminal
        {
            get { return _device.axCZKEM1; }
        }

        private T Report<T>()
        {
            // Single throws when there are zero or several reports of type T, so every use also
            // asserts that exactly one such event happened.
            return _reports.OfType<T>().Single();
        }

        private static object[] Column(DataTable table, string column)
        {
            return table.Rows.Cast<DataRow>().Select(r => r[column]).ToArray();
        }

        /// <summary>
        /// The connection must come first, because the stub's SetUserInfo changes nothing and fails
        /// while disconnected.
        /// </summary>
        private void ConnectWithUsers(params int[] enrollNumbers)
        {
            Assert.True(_device.ConnectEthernet());
            foreach (var enrollNumber in enrollNumbers)
                Assert.True(_device.SetUserInfo(enrollNumber, "User" + enrollNumber, "", 0, true, "", "", ""));
        }

        [Fact]
        public void ConnectEthernet_LinksTerminalReleasingItsBufferUntilDisconnect()
        {
            // The user is put straight into the terminal, since nothing can be written through the
            // connector before it connects. Enabled must be true, or Punch queues a failed
            // OnVerify(-1) instead of a transaction.
            Terminal.Users[1] = new User { Enabled = true };
            Terminal.Punch(1, 1, 0, 0);

            Assert.True(_device.ConnectEthernet());
            Assert.True(_device.CheckConnection());
            Assert.True(_device.CheckConnect());

            _device.Disconnect();
            Assert.False(_device.CheckConnection());
            // The punch queued before connecting never reaches _reports, which shows that
            // connecting discards what the terminal had buffered.
            Assert.Empty(_reports);
        }

        [Fact]
        public void ConnectEthernet_WrongPassword_IsRefusedReportedAndCommandsFail()
        {
            // The stub connects only when the connector's comm password equals CommKey, so this
            // key makes Connect_Net fail. Every later command then fails as well, because each
            // stub method needs _connected.
            Terminal.CommKey = 1234;

            Assert.False(_device.ConnectEthernet());
            Assert.Equal("Não foi possível conectar ao dispositivo.", Report<DeviceConnErrorEventArgs>().Error);
            Assert.False(_device.Beep(100));
        }

        [Fact]
        public void Commands_ChangeTerminalState()
        {
            ConnectWithUsers(1);

            Assert.True(_device.EnableDevice(false));
            Assert.False(Terminal.Enabled);
            Assert.True(_device.Beep(200));
            Assert.Equal(200, Terminal.BeepLength);
            Assert.True(_device.PlaySound(3));
            Assert.Equal(3, Terminal.Voice);
            Assert.True(_device.WriteToLCD(1, 2, "Bem-vindo"));
            // Row 1 starts empty and is padded to 2 + 9 = 11 characters. The two padding spaces
            // come before the text and nothing follows it, giving "  Bem-vindo".
            Assert.Equal("  Bem-vindo", Terminal.Screen[1]);
            Assert.True(_device.ClearLCD());
            Assert.Empty(Terminal.Screen);
            Assert.True(_device.UnlockDoor(5, 1));
            Assert.Equal(5, Terminal.DoorUnlockedFor);
            Assert.True(_device.StartEnroll(1, 0));
            Assert.True(_device.StartIdentifyMode());
            Assert.False(Terminal.Enrolling);
            Assert.True(_device.StartEnroll(1, 0));
            // CancelOperation also queues an enroll event with result 6, but nothing polls with
            // CheckConnect, so it never reaches _reports.
            Assert.True(_device.CancelOperation());
            Assert.False(Terminal.Enrolling);
            Assert.True(_device.RefreshData());
            Assert.True(Terminal.Refreshed);
            // The stub's RestartDevice drops the connection, which is why CheckConnection turns
            // false afterwards.
            Assert.True(_device.Restart());
            Assert.False(_device.CheckConnection());
        }

        [Fact]
        public void DeviceInformation_ComesFromTerminal()
        {
            ConnectWithUsers(2);
            Assert.True(_device.SetUserInfo(1, "Ana", "123", 3, true, "", "", ""));
            Assert.True(_device.SetEnrollData(2, 0, 0, "TPL", 0));
            Terminal.Punch(1, 1, 0, 0);

            Assert.Equal(Terminal.FirmwareVersion, _device.FirmwareVersion());
            Assert.Equal(Terminal.ProductCode, _device.ProductCode());
            Assert.Equal(10, _device.GetDeviceInfo(1));
            // Traced from the setup: status 1 counts the one user with nonzero privilege (Ana, 3),
            // status 2 counts users 1 and 2, status 3 counts the one template of user 2, status 4
            // counts Ana's non-empty password, and status 6 counts the single punch.
            Assert.Equal(new[] { 1, 2, 1, 1, 1 }, new[] { 1, 2, 3, 4, 6 }.Select(_device.GetDeviceStatus));
        }

        [Fact]
        public void SetDeviceTime_MovesClockToGmtOffsetOrElseToPcTime()
        {
            ConnectWithUsers();
            // TZ is process-wide, so the old value is restored in finally even when an assert
            // fails. ClearCachedData makes TimeZoneInfo read the changed zone.
            var zone = Environment.GetEnvironmentVariable("TZ");
            try
            {
                // a half-hour zone with daylight saving: the clock follows the whole local offset
                Environment.SetEnvironmentVariable("TZ", "Australia/Adelaide");
                TimeZoneInfo.ClearCachedData();
                Assert.True(_device.SetDeviceTime(3));
                // Terminal.Clock is DateTime.Now plus the stored offset. Comparing it with UtcNow
                // plus 3 hours, to within 2 seconds, shows that an argument of 3 sets the terminal
                // to GMT+3 whatever the local zone is.
                Assert.InRange((Terminal.Clock - DateTime.UtcNow.AddHours(3)).TotalSeconds, -2, 2);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }

            // After TZ is restored, an argument of 13 is expected to leave the terminal on the
            // PC's local time.
            Assert.True(_device.SetDeviceTime(13));
            Assert.InRange((Terminal.Clock - DateTime.Now).TotalSeconds, -2, 2);
        }

        [Fact]
        public void Users_AreWrittenReadChangedAndCleared()
        {
            ConnectWithUsers();
            Assert.True(_device.SetUserInfo(1, "Ana", "123", 3, true, "4455", "", ""));
            Assert.True(_device.SetUserInfo(2, "Bruno", "", 0, true, "0", true, "1", "", ""));
            _device.SetCardNumber(0, 9988);
            Assert.True(_device.SetUserInfo(3, "Carla", "", 0, true, "", "", ""));

            // The first six row items are the enroll number as a string, then name, password,
            // privilege, enabled flag and card number.
            Assert.Equal(new object[] { "1", "Ana", "123", 3, true, "4455" }, _device.GetUserInfo(1).Rows[0].ItemArray.Take(6));
            var all = _device.GetAllUserInfo();
            Assert.Equal(new object[] { "1", "2", "3" }, Column(all, "EnrollNumber"));
            Assert.Equal(new object[] { "4455", "0", "9988" }, Column(all, "CardNumber"));

            Assert.True(_device.EnableUser(2, false));
            Assert.Equal(false, _device.GetUserInfo(2).Rows[0]["Enabled"]);
            Assert.True(_device.ClearAdministrators());
            Assert.Equal(0, _device.GetUserInfo(1).Rows[0]["Privilege"]);
            // With backup number 12 the stub removes the whole user, so GetUserInfo(3) afterwards
            // returns a table with no rows.
            Assert.True(_device.DeleteEnrollData(3, 12));
            Assert.Empty(_device.GetUserInfo(3).Rows);
            // ClearAllData reaches the stub's ClearKeeperData, which empties both users and
            // records.
            Assert.True(_device.ClearAllData());
            Assert.Empty(_device.GetAllUserInfo().Rows);
        }

        [Fact]
        public void Fingerprints_AreWrittenReadAndEnrolledAtTerminal()
        {
            ConnectWithUsers(1);
            Assert.True(_device.SetEnrollData(1, 0, 0, "AAAA", 0));
            Assert.True(_device.SetEnrollData(1, 1, 0, "BBBBB", 0, new byte[0]));
            Assert.True(_device.SetEnrollData(1, 9, 0, "CCCCCC", 0, new byte[0], 10));

            // The row holds the finger index, the template and its length. The length 5 is the
            // stub's template.Length of "BBBBB".
            Assert.Equal(new object[] { 1, "BBBBB", 5 }, _device.GetEnrollDataStr(1, 1, 1).Rows[0].ItemArray);
            var fingers = (DataTable)_device.GetUserInfo(1).Rows[0]["Fingers"];
            Assert.Equal(new object[] { 0, 1, 9 }, Column(fingers, "FingerIndex"));
            fingers = (DataTable)_device.GetAllUserInfo().Rows[0]["Fingers"];
            Assert.Equal(new object[] { "AAAA", "BBBBB", "CCCCCC" }, Column(fingers, "Template"));

            Assert.True(_device.StartEnroll(1, 5));
            // With enrollment started on finger 5, the stub stores "DDDD" under that finger and
            // queues OnFingerFeature followed by OnEnrollFinger with result 0 and length 4.
            // CheckConnect delivers both.
            Terminal.PlaceFinger(80, "DDDD");
            Assert.True(_device.CheckConnect());
            var enroll = Report<EnrollFingerEventArgs>();
            Assert.Equal(Tuple.Create(1, 5, 4, "Impressão digital adicionada com sucesso!"),
                Tuple.Create(enroll.EnrollNumber, enroll.FingerIndex, enroll.TemplateLength, enroll.Message));
            Assert.Equal("DDDD", _device.GetEnrollDataStr(1, 1, 5).Rows[0]["Template"]);
        }

        [Fact]
        public void GetAllUserInfo_WithoutFingerprints_LeavesFingerTablesEmpty()
        {
            ConnectWithUsers(1);
            Assert.True(_device.SetEnrollData(1, 0, 0, "AAAA", 0));

            // The Fingers column is still present, but its table is empty even though a template
            // exists, when all three flags are false.
            Assert.Empty(((DataTable)_device.GetAllUserInfo(false, false, false).Rows[0]["Fingers"]).Rows);
        }

        [Fact]
        public void AttendanceLog_IsReadAndCleared()
        {
            ConnectWithUsers(1, 2);
            Terminal.Punch(1, 1, 0, 0);
            Terminal.Punch(2, 15, 1, 7);

            // With the first argument false the dates are ignored and every record is returned, in
            // punch order.
            var log = _device.GetGeneralLogData(false, DateTime.Now, DateTime.Now);
            Assert.Equal(new object[] { "1", "2" }, Column(log, "EnrollNumber"));
            // The items are the enroll number as a string, then verify mode, in/out state and work
            // code, as given to Punch(2, 15, 1, 7).
            Assert.Equal(new object[] { "2", 15, 1, 7 }, log.Rows[1].ItemArray.Take(4));
            // No time was set, so the stub's clock offset is zero and the record time is the PC
            // time of the punch.
            Assert.InRange((DateTime.Now - (DateTime)log.Rows[1]["DateTime"]).TotalSeconds, 0, 5);

            Terminal.Records.Add(new zkemkeeper.Record { EnrollNumber = 3, Time = DateTime.Today.AddDays(-1) });
            // Filtering on today through tomorrow leaves out record 3, which is dated yesterday.
            Assert.Equal(new object[] { "1", "2" }, Column(_device.GetGeneralLogData(true, DateTime.Today, DateTime.Today.AddDays(1)), "EnrollNumber"));
            // The stub parses both dates as "yyyy-MM-dd HH:mm:ss" and removes records inside the
            // range, so only record 3 remains.
            Assert.True(_device.ClearLog(true, DateTime.Today, DateTime.Today.AddDays(1)));
            Assert.Equal(new object[] { "3" }, Column(_device.GetGeneralLogData(false, DateTime.Now, DateTime.Now), "EnrollNumber"));

            Assert.True(_device.ClearLog(false, DateTime.Now, DateTime.Now));
            Assert.Empty(_device.GetGeneralLogData(false, DateTime.Now, DateTime.Now).Rows);
        }

        [Fact]
        public void ReleaseMovimentsOnBuffer_DropsBufferedPunchesUnreported()
        {
            ConnectWithUsers(1);
            Terminal.Punch(1, 1, 0, 0);

            Assert.True(_device.ReleaseMovimentsOnBuffer());
            Terminal.Punch(1, 1, 1, 0);
            Assert.True(_device.CheckConnect());

            // Only the punch with attState 1, made after the release, is reported. Report's Single
            // also shows that the earlier punch gave no second report.
            Assert.Equal(1, Report<DeviceConnVerifyEventArgs>().AttState);
        }

        [Fact]
        public void AccessTimeZones_AreWrittenAsZkTimeZones()
        {
            ConnectWithUsers(1);
            var week = new Hashtable
            {
                { DayOfWeek.Monday, new ArrayList { Block(8, 12), Block(13, 18) } },
                { DayOfWeek.Saturday, new ArrayList { Block(8, 12) } }
            };
            var closed = "00000000";

            // Schedule index n is written as terminal zones 3n-2 to 3n, one for each of the three
            // daily blocks, so index 2 fills zones 4, 5 and 6. Each zone string runs Sunday to
            // Saturday with eight digits per day.
            Assert.True(_device.SetTZInfo(2, week));
            Assert.Equal(closed + "08001200" + closed + closed + closed + closed + "08001200", Terminal.TimeZones[4]);
            Assert.Equal(closed + "13001800" + closed + closed + closed + closed + closed, Terminal.TimeZones[5]);
            // No day has a third block, so all 7 × 8 = 56 digits are zero.
            Assert.Equal(new string('0', 56), Terminal.TimeZones[6]);

            Assert.True(_device.SetUserTZ(1, new ArrayList { 1, 2 }));
            // Schedule indexes 1 and 2 expand to zones 1–3 and 4–6, joined with colons.
            Assert.Equal("1:2:3:4:5:6", Terminal.Users[1].TimeZones);
            Assert.True(_device.SetGroupTZ(3, new ArrayList { 2 }));
            Assert.Equal("4:5:6", Terminal.GroupTimeZones[3]);
            Assert.True(_device.SetUserGroup(1, "3", 3));
            Assert.Equal(3, Terminal.Users[1].Group);
        }

        private static DayScheduleBlock Block(int startHour, int stopHour)
        {
            return new DayScheduleBlock { StartTime = DateTime.Today.AddHours(startHour), StopTime = DateTime.Today.AddHours(stopHour) };
        }

        [Fact]
        public void RealTimeEvents_AreReportedWhileCallerPolls()
        {
            ConnectWithUsers(1);
            Terminal.Punch(1, 1, 2, 7);
            // Enroll number 99 is unknown to the terminal, so the stub queues OnVerify(-1), which
            // the connector reports as UserNotVerify.
            Terminal.Punch(99, 1, 0, 0);
            Terminal.PlaceFinger(55, "X");
            // The card number travels as a negative int and comes back as the unsigned 3000000000,
            // so the connector reinterprets the bits as uint.
            Terminal.SwipeCard(unchecked((int)3000000000));

            Assert.True(_device.CheckConnect());

            var verify = Report<DeviceConnVerifyEventArgs>();
            Assert.Equal(Tuple.Create("7", 1, 1, 2, "7"), Tuple.Create(verify.IdDevice, verify.UserId, verify.VerifyMethod, verify.AttState, verify.WorkCode));
            Assert.Equal("Portaria", Report<DeviceConnNotVerifyEventArgs>().Name);
            Assert.Equal(55, Report<FingerEventArgs>().Score);
            Assert.Equal(3000000000u, Report<RFIDCardVerifyEventArgs>().CardNumber);
        }

        [Fact]
        public void InbioEvents_AreReported()
        {
            var links = new List<string>();
            _device.ConnectedDevice += (s, id) => links.Add("+" + id);
            _device.DisconnectedDevice += (s, id) => links.Add("-" + id);

            // The handlers are called directly with hand-built event objects, so no connection is
            // needed. Both link events carry the device id "7".
            _device.CtrlBioComm_OnConnected(this, EventArgs.Empty);
            _device.CtrlBioComm_OnAttTransaction(this, new _IZKEMEvents_OnAttTransactionEvent
                { enrollNumber = 5, verifyMethod = 1, attState = 0, year = 2026, month = 12, day = 11, hour = 8, minute = 30, second = 0 });
            _device.CtrlBioComm_OnAttTransactionEx(this, new _IZKEMEvents_OnAttTransactionExEvent
                { enrollNumber = "4", verifyMethod = 15, attState = 1, workCode = 3, year = 2026, month = 12, day = 11, hour = 18, minute = 0, second = 0 });
            _device.CtrlBioComm_OnVerify(this, new _IZKEMEvents_OnVerifyEvent { userID = -1 });
            _device.CtrlBioComm_OnFingerFeature(this, new _IZKEMEvents_OnFingerFeatureEvent { score = 40 });
            _device.CtrlBioComm_OnHIDNum(this, new _IZKEMEvents_OnHIDNumEvent { cardNumber = unchecked((int)4000000077) });
            _device.CtrlBioComm_OnDisConnected(this, EventArgs.Empty);

            Assert.Equal(new[] { "+7", "-7" }, links);
            var verifies = _reports.OfType<DeviceConnVerifyEventArgs>().ToList();
            Assert.Equal(new[] { 5, 4 }, verifies.Select(v => v.UserId));
            // The OnAttTransaction event has no work code, so its report carries "-1", while the
            // Ex event passes its work code 3 as a string.
            Assert.Equal(new[] { "-1", "3" }, verifies.Select(v => v.WorkCode));
            Assert.Equal(new DateTime(2026, 12, 11, 18, 0, 0), verifies[1].DateTime);
            Assert.Single(_reports.OfType<DeviceConnNotVerifyEventArgs>());
            Assert.Equal(40, Report<FingerEventArgs>().Score);
            Assert.Equal(4000000077u, Report<RFIDCardVerifyEventArgs>().CardNumber);
        }

        [Theory]
        [InlineData(0, "Impressão digital adicionada com sucesso!")]
        [InlineData(4, "Impressões digitais incoerentes!")]
        [InlineData(5, "Impressão digital repetida!")]
        [InlineData(6, "Operação cancelada no dispositivo.")]
        [InlineData(9, "Impossível identificar resultado -- ")]
        public void EnrollFinger_ReportsMessageForResult(int actionResult, string message)
        {
            // Only the action result changes between cases. Any result not listed falls back to
            // the text shown for 9.
            _device.CtrlBioComm_OnEnrollFinger(this, new _IZKEMEvents_OnEnrollFingerEvent { enrollNumber = 1, fingerIndex = 2, actionResult = actionResult });

            Assert.Equal(message, Report<EnrollFingerEventArgs>().Message);
        }

        [Fact]
        public void UnsupportedOperations_ReportErrorAndNewRecordsFallBackToLog()
        {
            ConnectWithUsers(1);
            Terminal.Punch(1, 1, 0, 0);
            string result;

            Assert.False(_device.ConnectCOM());
            Assert.False(_device.SetFace(1, 1, 0, "F", 1));
            Assert.Equal(string.Empty, _device.ReadFingerPrint());
            Assert.False(_device.ReadCard());
            Assert.False(_device.InbioData(0, "user", "", "", "", out result));
            Assert.Equal(new object[] { "1" }, Column(_device.GetNewRecords(), "EnrollNumber"));

            // There are six errors: one for each of the five unsupported calls, plus one from
            // GetNewRecords, which still returns the punch from the general log.
            Assert.Equal(6, _reports.OfType<DeviceConnErrorEventArgs>().Count());
        }
    }
}
