/*
 * Defines the immutable argument types for DeviceConnection's event fields. An abstract base
 * carries the device id, name and ip that every notification shares. Each subclass adds the values
 * of one kind of event, set once through its constructor into get-only properties, so handlers
 * read a fixed snapshot.
 */
using System;

namespace DeviceConnections
{
    public abstract class DeviceConnEventArgs : EventArgs
    {
        /// <summary>
        /// The constructor is protected, so the base can only be built through a subclass; the
        /// three values are stored as given, null included.
        /// </summary>
        protected DeviceConnEventArgs(string idDevice, string name, string ip)
        {
            IdDevice = idDevice;
            Name = name;
            Ip = ip;
        }

        public string IdDevice { get; }
        public string Name { get; }
        public string Ip { get; }
    }

    public class DeviceConnVerifyEventArgs : DeviceConnEventArgs
    {
        /// <summary>
        /// Arguments are positional, and several int parameters sit side by side (userId and
        /// verifyMethod, then attState, then the two reserved codes), so swapped values compile
        /// unnoticed.
        /// </summary>
        public DeviceConnVerifyEventArgs(string idDevice, string name, string ip, int userId, int verifyMethod, DateTime dateTime,
            int attState, string workCode, string reserved, int reservedCode1, int reservedCode2)
            : base(idDevice, name, ip)
        {
            UserId = userId;
            VerifyMethod = verifyMethod;
            DateTime = dateTime;
            AttState = attState;
            WorkCode = workCode;
            Reserved = reserved;
            ReservedCode1 = reservedCode1;
            ReservedCode2 = reservedCode2;
        }

        public int UserId { get; }
        public int VerifyMethod { get; }
        /// <summary>
        /// A property named DateTime of type DateTime is legal in C#. Inside these classes, an
        /// expression such as DateTime.Now still resolves to the type.
        /// </summary>
        public DateTime DateTime { get; }
        public int AttState { get; }
        public string WorkCode { get; }
        public string Reserved { get; }
        public int ReservedCode1 { get; }
        public int ReservedCode2 { get; }
    }

    public class DeviceConnNotVerifyEventArgs : DeviceConnEventArgs
    {
        public DeviceConnNotVerifyEventArgs(string idDevice, string name, string ip, DateTime dateTime)
            : base(idDevice, name, ip)
        {
            DateTime = dateTime;
        }

        public DateTime DateTime { get; }
    }

    public class FingerEventArgs : DeviceConnEventArgs
    {
        public FingerEventArgs(string idDevice, string name, string ip, int score)
            : base(idDevice, name, ip)
        {
            Score = score;
        }

        /// <summary>
        /// Score is passed through unchanged; no range is checked here.
        /// </summary>
        public int Score { get; }
    }

    public class EnrollFingerEventArgs : DeviceConnEventArgs
    {
        public EnrollFingerEventArgs(string idDevice, string name, string ip, int enrollNumber, int fingerIndex, int templateLength,
            string message, DateTime dateTime, int actionResult, string reserved)
            : base(idDevice, name, ip)
        {
            EnrollNumber = enrollNumber;
            FingerIndex = fingerIndex;
            TemplateLength = templateLength;
            Message = message;
            DateTime = dateTime;
            ActionResult = actionResult;
            Reserved = reserved;
        }

        public int EnrollNumber { get; }
        public int FingerIndex { get; }
        public int TemplateLength { get; }
        public string Message { get; }
        public DateTime DateTime { get; }
        public int ActionResult { get; }
        public string Reserved { get; }
    }

    public class RFIDCardVerifyEventArgs : DeviceConnEventArgs
    {
        public RFIDCardVerifyEventArgs(string idDevice, string name, string ip, uint cardNumber)
            : base(idDevice, name, ip)
        {
            CardNumber = cardNumber;
        }

        /// <summary>
        /// CardNumber is unsigned, the same type SetCardNumber and SetCompleteUserInfo take for
        /// card numbers, so values above int.MaxValue, up to 4294967295, fit.
        /// </summary>
        public uint CardNumber { get; }
    }

    public class DeviceConnErrorEventArgs : DeviceConnEventArgs
    {
        public DeviceConnErrorEventArgs(string idDevice, string name, string ip, DateTime dateTime, string error)
            : base(idDevice, name, ip)
        {
            DateTime = dateTime;
            // Error is stored as given; Program prints it straight after a fixed prefix.
            Error = error;
        }

        public DateTime DateTime { get; }
        public string Error { get; }
    }
}
