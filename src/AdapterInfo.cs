/// <summary>
/// Holds the state of one adapter as plain get/set properties over private fields: transmit and
/// receive byte buffers, a serial number, a status byte, a model and version from
/// AdapterCheck.HdwCore, a connection flag and a description. No property validates, copies or
/// derives anything, and the arrays are stored and returned as the same references, so callers
/// share them.
/// </summary>
internal class AdapterInfo
{
    private byte[] m_TxBuffer;
    private byte[] m_RxBuffer;
    private string m_SerialNumber;
    private byte m_Status;
    private AdapterCheck.HdwCore.AdapterType m_Model;
    private AdapterCheck.HdwCore.AppVersion m_Version;
    private bool m_IsConnected;
    private string m_Description;

    public byte[] TxBuffer
    {
        get { return m_TxBuffer; }
        set { m_TxBuffer = value; }
    }

    public byte[] RxBuffer
    {
        get { return m_RxBuffer; }
        set { m_RxBuffer = value; }
    }

    public string SerialNumber
    {
        get { return m_SerialNumber; }
        set { m_SerialNumber = value; }
    }

    public byte Status
    {
        get { return m_Status; }
        set { m_Status = value; }
    }

    public AdapterCheck.HdwCore.AdapterType Model
    {
        get { return m_Model; }
        set { m_Model = value; }
    }

    public AdapterCheck.HdwCore.AppVersion Version
    {
        get { return m_Version; }
        set { m_Version = value; }
    }

    public bool IsConnected
    {
        get { return m_IsConnected; }
        set { m_IsConnected = value; }
    }

    public string Description
    {
        get { return m_Description; }
        set { m_Description = value; }
    }
}
