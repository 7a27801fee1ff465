namespace VelraVia.MessageBox
{
    /// <summary>
    /// The buttons a <see cref="SoltedexMessageBoxV2"/> shows. Callers write both Ok and OK.
    /// </summary>
    public enum MessageBoxOption
    {
        Ok,
        OK = Ok,
        YesNo
    }
}
