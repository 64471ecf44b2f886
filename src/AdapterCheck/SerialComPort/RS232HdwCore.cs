/*
 * Drives a System.IO.Ports serial port. OpenComPort parses the string settings into the port,
 * Transmit_Data writes a frame with a 0x00 after each STX byte past the header, and DataReceiver,
 * attached to DataReceived, rebuilds incoming frames. Receive buffers, counters, parser state and
 * Com_State are static, so all instances share one parser. Bytes collect in RxData, and a state
 * machine copies them without escapes into CmplRxD. A frame whose checksum matches is copied into
 * the private ComRxDS and sets Com_State to 1; a mismatch sets it to 2. OpenComPort must succeed
 * before Transmit_Data sends anything.
 */
using System;
using System.IO.Ports;
using System.Threading;

using System.Linq;


namespace AdapterCheck.SerialComPort
{
    public class RS232HdwCore
    {
        #region private members

        /// <summary>
        /// Marks the start of a frame. Inside a frame this value is sent followed by 0x00, so the
        /// receiver can tell it apart from a new start.
        /// </summary>
        private const byte STX = 0x02;

        /// <summary>
        /// Holds raw bytes gathered across DataReceived calls. RxCntPt is its fill level and Trg_Pt
        /// is the next index to parse.
        /// </summary>
        private static byte[] RxData = new byte[NumberSource.ew(25)];
        /// <summary>
        /// Holds the frame being assembled, with escape bytes removed; CmplRxDByt_Num counts its
        /// bytes.
        /// </summary>
        private static byte[] CmplRxD = new byte[NumberSource.ew(25)];

        private ushort Crc_Rx;
        private ushort Crc_Chk;

        private Crc Crc_C = new Crc();

        private ComDataSet ComRxDS = new ComDataSet();

        /// <summary>
        /// Holds the current parser state as a DnglRxD_Step value. It persists between events, so a
        /// frame can span several reads.
        /// </summary>
        private static byte StpRxChar;

        public enum DnglRxD_Step
        {
            stp_STX = 0x00,
            stp_len = 0x01,
            stp_stb = 0x02,
            stp_Data = 0x03,
            stp_CrC = 0x04
        }

        private static int RxCntPt=0;
        private static int CmplRxDByt_Num=0;
        private static int Trg_Pt=0;
        /// <summary>
        /// Holds the length byte of the current frame. It counts STX, the length byte, the body and
        /// the checksum, but no escape bytes.
        /// </summary>
        private static int CmplPckt_len=0;
        private static byte Prev_RxD;
        private static byte Curr_RxD;

        private static int Pckt_Cmpl_Stt;

        private byte m_PresentConnectionType;

        /// <summary>
        /// Holds the receive result shared by all instances: 1 after a frame passes its checksum, 2
        /// after a mismatch. Apart from those two cases, only the Com_State setter changes it.
        /// </summary>
        private static byte comm_State;

        /// <summary>
        /// Port settings are kept as text and parsed only in OpenComPort, so changes take effect at
        /// the next open.
        /// </summary>
        private string m_BaudRate = string.Empty;
        private string m_Parity = string.Empty;
        private string m_StopBits = string.Empty;
        private string m_DataBits = string.Empty;
        private string m_PortName = string.Empty;

        #endregion

        #region public members

        /// <summary>
        /// Settings written directly to this port are overwritten by the next OpenComPort call.
        /// </summary>
        public SerialPort ComPrt = new SerialPort();

        public string BaudRate
        {
            get { return m_BaudRate; }
            set { m_BaudRate = value; }
        }

        public string Parity
        {
            get { return m_Parity; }
            set { m_Parity = value; }
        }
        public string StopBits
        {
            get { return m_StopBits; }
            set { m_StopBits = value; }
        }
        public string DataBits
        {
            get { return m_DataBits; }
            set { m_DataBits = value; }
        }
        public string PortName
        {
            get { return m_PortName; }
            set { m_PortName = value; }
        }
        
        public byte PresentConnectionType
        {
            get { return m_PresentConnectionType; }
            set { m_PresentConnectionType = value; }
        }
        
        public byte Com_State
        {
            get { return comm_State; }
            set { comm_State = value; }
        }
        #endregion

        #region public functions

        /// <summary>
        /// Sets defaults of COM3, 57600 baud, 8 data bits, no parity and one stop bit, and attaches
        /// DataReceiver; the port stays closed. Because the parser fields are static, creating
        /// another instance also restarts the shared parser.
        /// </summary>
        public RS232HdwCore()
        {
            m_PortName = "COM3";
            m_BaudRate = "57600";
            RxCntPt = 0;
            CmplRxDByt_Num = 0;
            StpRxChar = (byte)DnglRxD_Step.stp_STX;
            Trg_Pt = 0;
            Pckt_Cmpl_Stt = 0;
            m_StopBits = "one";
            m_DataBits = "8";
            m_Parity = "none";
            m_PresentConnectionType = 0;
            ComPrt.DataReceived += new SerialDataReceivedEventHandler(DataReceiver);
        }

        /// <summary>
        /// Resets the shared parser and reopens the port with the parsed settings. Returns false if
        /// parsing or opening throws, for example on a non-numeric baud rate or an unknown port
        /// name.
        /// </summary>
        public bool OpenComPort()
        {
            try
            {
                RxCntPt = 0;
                StpRxChar = (byte)DnglRxD_Step.stp_STX;
                Trg_Pt = 0;
                Pckt_Cmpl_Stt = 0;
                CmplRxDByt_Num = 0;
                if (ComPrt.IsOpen) ComPrt.Close();

                ComPrt.BaudRate = int.Parse(m_BaudRate);
                // Enum.Parse ignores case here, so the defaults "none" and "one" match None and
                // One. The catch turns a bad setting into a false return.
                ComPrt.Parity = (Parity)Enum.Parse(typeof(Parity), m_Parity, true);
                
                ComPrt.StopBits = (StopBits)Enum.Parse(typeof(StopBits), m_StopBits, true);
                ComPrt.DataBits = int.Parse(m_DataBits);
                
                ComPrt.PortName = m_PortName;

                ComPrt.ReadTimeout = NumberSource.ew(11);
                ComPrt.WriteTimeout = NumberSource.ew(11);

                // A threshold of 1 raises DataReceived as soon as any byte is buffered.
                ComPrt.ReceivedBytesThreshold = 1;
                ComPrt.Open();

                return true;
            }
            catch {return false;}
        }

        /// <summary>
        /// Clears the same parser state as OpenComPort without touching the port or Com_State; a
        /// partly received frame is dropped.
        /// </summary>
        public void ResetComportPara()
        {
            RxCntPt = 0;
            StpRxChar = (byte)DnglRxD_Step.stp_STX;
            Trg_Pt = 0;
            Pckt_Cmpl_Stt = 0;
            CmplRxDByt_Num = 0;
        }
        
        /// <summary>
        /// Reads and discards pending input and output before closing. Returns true when the port
        /// was already closed, and false only if one of these calls throws.
        /// </summary>
        public bool CloseComport()
        {
            try
            {
                if (ComPrt.IsOpen)
                {
                    ComPrt.ReadExisting();
                    ComPrt.DiscardInBuffer();
                    ComPrt.DiscardOutBuffer();
                    ComPrt.Close();
                }
                return true;
            }
            catch { return false; }
        }
        
        /// <summary>
        /// Matches exactly and case-sensitively against the names the system reports, so "COM3"
        /// matches but "com3" does not.
        /// </summary>
        public bool ComportExist(string CmpNm)
        {
            bool Cmpt_Exst = false;
            string[] ports = SerialPort.GetPortNames();
            Cmpt_Exst = ports.Contains(CmpNm);

            return Cmpt_Exst;
        }
        #endregion

        #region private functions

        /// <summary>
        /// Called for each DataReceived event. It reads every pending byte, appends them to RxData
        /// and feeds each unparsed byte through the state machine. Any exception ends the call
        /// without changing Com_State.
        /// </summary>
        private void DataReceiver(object obj, SerialDataReceivedEventArgs args)
        {
            byte[] TmpXferArray;
            byte Calc_CrC = 0;

            // Waiting 6 ms lets more bytes arrive, so a single call reads a larger part of the
            // frame.
            Thread.Sleep(6);
            try
            {
                int bytelen = ComPrt.BytesToRead;

                TmpXferArray = new byte[bytelen];

                ComPrt.Read(TmpXferArray, 0, bytelen);

                // If the chunk does not fit after the bytes already held, the parser restarts at
                // the beginning of RxData and the partial frame is dropped.
                if (TmpXferArray.Length > RxData.Length - RxCntPt)
                {
                    StpRxChar = (byte)DnglRxD_Step.stp_STX;
                    CmplRxDByt_Num = 0;
                    Curr_RxD = 0x00;
                    RxCntPt = 0;
                    Trg_Pt = 0;
                }

                // Caps the copy at the buffer length, so a chunk longer than RxData is cut and its
                // tail is lost.
                int copyLen = Math.Min(TmpXferArray.Length, RxData.Length);
                
                Array.Copy(TmpXferArray, 0, RxData, RxCntPt, copyLen);

                RxCntPt += copyLen;
                
                // Trg_Pt advances with i, so the next event resumes after the last parsed byte.
                // Every reset sets RxCntPt to 0, which ends this loop after the current byte and
                // discards the rest of the chunk.
                for (int i = Trg_Pt; i < RxCntPt; i++)
                {
                    Trg_Pt++;
                    if (RxData[i] == STX)
                    {
                        // STX followed by a nonzero byte is a new frame start and restarts the
                        // state machine. STX followed by 0x00 is an escaped data byte. Only a
                        // following byte that has arrived counts, not one past the fill level.
                        if (i + 1 < RxCntPt && RxData[i + 1] != 0X00)
                        {
                            StpRxChar = (byte)DnglRxD_Step.stp_STX;
                        }
                    }
                    switch (StpRxChar)
                    {
                        // Bytes before a start byte are skipped; an STX restarts CmplRxD with that
                        // byte.
                        case (byte)DnglRxD_Step.stp_STX:
                            if (RxData[i] == STX)
                            {
                                CmplRxDByt_Num = 0;
                                CmplRxD[CmplRxDByt_Num++] = RxData[i];
                                Curr_RxD = RxData[i];
                                StpRxChar = (byte)DnglRxD_Step.stp_len;
                            }
                            break;
                        // The length byte must be nonzero and leave room for CmplPckt_len + 2
                        // bytes in both CmplRxD and ComRxDS.RxData, because the final copy takes
                        // that many; otherwise all state resets. Example: a length of 3 stores two
                        // bytes, and since 2 >= 3 - 1, the next byte goes to the checksum state.
                        case (byte)DnglRxD_Step.stp_len:
                            if (Curr_RxD == STX)
                            {
                                if (RxData[i] != 0x00
                                    && RxData[i] + 2 <= CmplRxD.Length
                                    && RxData[i] + 2 <= ComRxDS.RxData.Length)
                                {
                                    CmplRxD[CmplRxDByt_Num++] = RxData[i];
                                    CmplPckt_len = RxData[i];
                                    Curr_RxD = RxData[i];
                                    // A frame without a body goes straight on to its checksum.
                                    if (CmplRxDByt_Num >= CmplPckt_len - 1 && RxData[i] != STX)
                                    {
                                        StpRxChar = (byte)DnglRxD_Step.stp_CrC;
                                    }
                                    else StpRxChar = (byte)DnglRxD_Step.stp_stb;
                                }
                                else
                                {
                                    StpRxChar = (byte)DnglRxD_Step.stp_STX;
                                    CmplRxDByt_Num = 0;
                                    Curr_RxD = 0x00;
                                    RxCntPt = 0;
                                    Trg_Pt = 0;
                                }
                            }
                            else
                            {
                                StpRxChar = (byte)DnglRxD_Step.stp_STX;
                                CmplRxDByt_Num = 0;
                                Curr_RxD = 0x00;
                                RxCntPt = 0;
                                Trg_Pt = 0;
                            }
                            break;
                        // The state entered right after the length byte when the frame has a body.
                        // An STX seen as the length byte goes here to check its 0x00 escape;
                        // otherwise the byte is stored as the first body byte, which may be the last.
                        case (byte)DnglRxD_Step.stp_stb:
                            if (Curr_RxD == STX)
                            {
                                if (RxData[i] == 0x00)
                                {
                                    Curr_RxD = RxData[i];
                                    StpRxChar = (byte)DnglRxD_Step.stp_stb;
                                }
                                else
                                {
                                    StpRxChar = (byte)DnglRxD_Step.stp_STX;
                                    CmplRxDByt_Num = 0;
                                    Curr_RxD = 0x00;
                                    RxCntPt = 0;
                                    Trg_Pt = 0;
                                }
                            }
                            else
                            {
                                // A stored body byte equal to STX keeps the parser out of the
                                // checksum state, because its 0x00 escape must be consumed first.
                                CmplRxD[CmplRxDByt_Num++] = RxData[i];

                                Prev_RxD = RxData[i];
                                Curr_RxD = RxData[i];

                                if (CmplRxDByt_Num >= CmplPckt_len - 1 && RxData[i] != STX)
                                {
                                    StpRxChar = (byte)DnglRxD_Step.stp_CrC;
                                }
                                else StpRxChar = (byte)DnglRxD_Step.stp_Data;
                            }
                            break;
                        // Stores body bytes until CmplPckt_len - 1 bytes are held. Example: a
                        // length of 5 stores STX, 5 and two body bytes, then treats the next byte
                        // as the checksum.
                        case (byte)DnglRxD_Step.stp_Data:

                            if (Curr_RxD == STX)
                            {
                                // The 0x00 after a stored STX is an escape and is not stored. If
                                // that STX was the last body byte, the checksum comes next.
                                if (RxData[i] == 0x00)
                                {
                                    Curr_RxD = RxData[i];
                                    if (CmplRxDByt_Num >= CmplPckt_len - 1)
                                    {
                                        StpRxChar = (byte)DnglRxD_Step.stp_CrC;
                                    }
                                    else
                                    {
                                        StpRxChar = (byte)DnglRxD_Step.stp_Data;
                                    }
                                }
                                else
                                {
                                    // A nonzero byte here means the STX ended the previous chunk;
                                    // otherwise the look-ahead above would already have restarted
                                    // the frame at that STX.
                                    StpRxChar = (byte)DnglRxD_Step.stp_STX;
                                    CmplRxDByt_Num = 0;
                                    Curr_RxD = 0x00;
                                    RxCntPt = 0;
                                    Trg_Pt = 0;
                                }
                            }
                            else
                            {
                                CmplRxD[CmplRxDByt_Num++] = RxData[i];
                                Curr_RxD = RxData[i];
                                if (CmplRxDByt_Num >= CmplPckt_len - 1 && RxData[i] != STX)
                                {
                                    StpRxChar = (byte)DnglRxD_Step.stp_CrC;
                                }
                                else StpRxChar = (byte)DnglRxD_Step.stp_Data;
                            }
                            break;
                        case (byte)DnglRxD_Step.stp_CrC:

                            // The checksum byte is compared but not stored. The calculation covers
                            // the CmplPckt_len - 1 de-escaped bytes before it.
                            byte Rx_CrC = RxData[i];

                            Calc_CrC = Convert.ToByte(Crc_C.CrC16(CmplRxD, CmplPckt_len - 1));

                            if (Rx_CrC != Calc_CrC)
                            {
                                // DiscardInBuffer also drops bytes still waiting in the driver.
                                Com_State = 2;
                                StpRxChar = (byte)DnglRxD_Step.stp_STX;
                                CmplRxDByt_Num = 0;
                                Curr_RxD = 0x00;
                                RxCntPt = 0;
                                Trg_Pt = 0;
                                ComPrt.DiscardInBuffer();
                                break;
                            }

                            // Copies CmplPckt_len + 2 bytes from the start of CmplRxD; the length
                            // check in stp_len keeps this within both arrays.
                            Array.Copy(CmplRxD, ComRxDS.RxData, CmplPckt_len + 2);

                            Com_State = 1;
                            StpRxChar = (byte)DnglRxD_Step.stp_STX;
                            CmplRxDByt_Num = 0;
                            Curr_RxD = 0x00;
                            RxCntPt = 0;
                            Trg_Pt = 0;
                            ComPrt.DiscardInBuffer();
                            break;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Sends TxData[0..Laenge-1], leaving the first two bytes unchanged and following every
        /// later 0x02 with 0x00. The length byte is not adjusted, which matches the receiver, since
        /// it does not count escapes. Returns 1 when written, 2 when the port is closed, and 0xFF
        /// if anything throws. Example: {02, 05, 02, 07, F6} with Laenge 5 is written as {02, 05,
        /// 02, 00, 07, F6}, six bytes.
        /// </summary>
        public byte Transmit_Data(byte[] TxData, int Laenge)
        {
            short TxD_Pt = 0x0000;
            ushort StxEsc_Num=0;
            byte[] TmpAray = new byte[NumberSource.ew(25)];
            
            // Clears the shared count of bytes in the frame being received.
            CmplRxDByt_Num = 0;

            try
            {
                if (ComPrt.IsOpen)
                {
                    TmpAray[0] = TxData[0];
                    TmpAray[1] = TxData[1];
                    TxD_Pt = 2;
                    StxEsc_Num = 0;
   
                    for (int i = 2; i < Laenge; i++)
                    {
                        TmpAray[TxD_Pt]=TxData[i];
                        TxD_Pt++;
                        if (TxData[i] == STX)
                        {
                            TmpAray[TxD_Pt]=0x00;
                            TxD_Pt++;
                            StxEsc_Num++;

                        }
                    }
                    ComPrt.Write(TmpAray, 0, Laenge + StxEsc_Num);
                    return 1;
                }
                else
                {
                    return 2;
                }
            }
            catch { return 0xFF; }

        }
        #endregion
    }
}
