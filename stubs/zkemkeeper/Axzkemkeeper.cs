// Stand-in for the event classes of ZKTeco's zkemkeeper ActiveX wrapper (Axzkemkeeper), not the real
// thing: one class for each event that the connector's CtrlBioComm_* handlers take, with the fields they read.
namespace Axzkemkeeper
{
    public class _IZKEMEvents_OnAlarmEvent
    {
    }

    public class _IZKEMEvents_OnAttTransactionEvent
    {
        public int enrollNumber, verifyMethod, attState, year, month, day, hour, minute, second;
    }

    public class _IZKEMEvents_OnAttTransactionExEvent
    {
        public string enrollNumber;
        public int verifyMethod, attState, workCode, year, month, day, hour, minute, second;
    }

    public class _IZKEMEvents_OnDeleteTemplateEvent
    {
    }

    public class _IZKEMEvents_OnDoorEvent
    {
    }

    public class _IZKEMEvents_OnEMDataEvent
    {
    }

    public class _IZKEMEvents_OnEmptyCardEvent
    {
    }

    public class _IZKEMEvents_OnEnrollFingerEvent
    {
        public int enrollNumber, fingerIndex, actionResult, templateLength;
    }

    public class _IZKEMEvents_OnFingerFeatureEvent
    {
        public int score;
    }

    public class _IZKEMEvents_OnHIDNumEvent
    {
        public int cardNumber;
    }

    public class _IZKEMEvents_OnKeyPressEvent
    {
    }

    public class _IZKEMEvents_OnNewUserEvent
    {
    }

    public class _IZKEMEvents_OnVerifyEvent
    {
        public int userID;
    }

    public class _IZKEMEvents_OnWriteCardEvent
    {
    }
}
