namespace Work_Hub.Services.Devices
{
    /// <summary>The zkemkeeper COM event OnAttTransactionEx (a punch in real time), as the SDK's interop declares it.</summary>
    public delegate void _IZKEMEvents_OnAttTransactionExEventHandler(string EnrollNumber, int IsInValid, int AttState, int VerifyMethod,
        int Year, int Month, int Day, int Hour, int Minute, int Second, int WorkCode);
}
