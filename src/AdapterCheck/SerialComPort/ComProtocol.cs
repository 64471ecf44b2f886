/*
 * Builds outgoing frames in a ComDataSet and passes them to an RS232Interface for sending. Each Tx
 * method writes STX, the length byte taken from TxD_len, TxD_STB and any method-specific header
 * bytes. It then copies the payload from TxD_NtzD after the header, stores the Crc checksum after
 * the bytes it covers and sets Laenge to the frame size. The Rx methods return 0 without reading
 * CDts.
 */
namespace AdapterCheck.SerialComPort
{
    public class ComProtocol
    {
        private const byte STX = 0x02;

        private Crc cC = new Crc();

        private RS232Interface Rs232ComPrt = new RS232Interface();

        /// <summary>
        /// The header is STX, length, TxD_STB, ModulType, 0x00, so the payload starts at index 5.
        /// With TxD_len 7, payload bytes 0..2 go to indexes 5..7, the checksum over indexes 0..7
        /// goes to index 8, and Laenge is 9.
        /// </summary>
        public byte TxBleDnglPrtcl(ComDataSet CDts)
        {
            byte Function_Status = 0;
            byte TxD_len_CrC = 0; int i = 0;

            CDts.TxData[0] = STX;
            CDts.TxData[1] = System.Convert.ToByte(CDts.TxD_len);
            CDts.TxData[2] = CDts.TxD_STB;
            CDts.TxData[3] = CDts.ModulType;
            CDts.TxData[4] = 0x00;

            for (i = 5; i <= CDts.TxD_len; i++)
                CDts.TxData[i] = CDts.TxD_NtzD[i - 5];

            TxD_len_CrC = CDts.TxData[1];

            // System.Convert.ToByte throws OverflowException above 255, so a TxD_len of 255 fails
            // here because the index becomes 256.
            CDts.TxData[System.Convert.ToByte(TxD_len_CrC + 1)] = System.Convert.ToByte(cC.CrC16(CDts.TxData, System.Convert.ToByte(TxD_len_CrC + 1)));
            CDts.Laenge = System.Convert.ToByte(TxD_len_CrC + 2);

            Rs232ComPrt.Data_Transmit(CDts);

            return Function_Status;
        }

        public byte RxBleDnglPrtcl(ComDataSet CDts)
        {
            byte Function_Status = 0;
            return Function_Status;
        }

        /// <summary>
        /// Uses the same header with the module type fixed at 0x03, but the length byte includes
        /// the checksum. The checksum goes at index TxD_len - 1 and covers the bytes before it, and
        /// Laenge equals TxD_len. Returns the Data_Transmit result.
        /// </summary>
        public byte TxCCDnglPrtcl(ComDataSet CDts)
        {
            byte Function_Status = 0;

            byte TxD_len_CrC = 0; int i = 0;

            CDts.TxData[0] = STX;
            CDts.TxData[1] = System.Convert.ToByte(CDts.TxD_len);
            CDts.TxData[2] = CDts.TxD_STB;
            CDts.TxData[3] = 0x03;
            CDts.TxData[4] = 0x00;

            for (i = 5; i <= CDts.TxD_len; i++)
                CDts.TxData[i] = CDts.TxD_NtzD[i - 5];

            TxD_len_CrC = CDts.TxData[1];

            CDts.TxData[System.Convert.ToByte(TxD_len_CrC - 1)] = System.Convert.ToByte(cC.CrC16(CDts.TxData, System.Convert.ToByte(TxD_len_CrC - 1)));
            CDts.Laenge = System.Convert.ToByte(TxD_len_CrC);

            Function_Status = Rs232ComPrt.Data_Transmit(CDts);

            return Function_Status;
        }

        public byte RxCCDnglPrtcl(ComDataSet CDts)
        {
            byte Function_Status = 0;

            return Function_Status;
        }
        
        /// <summary>
        /// Uses a shorter header of STX, length and TxD_STB, so the payload starts at index 3. The
        /// checksum and Laenge follow the same scheme as TxBleDnglPrtcl.
        /// </summary>
        public byte TxEntrollPrtcl(ComDataSet CDts)
        {
            byte Function_Status = 0;

            byte TxD_len_CrC = 0; int i = 0;

            CDts.TxData[0] = STX;
            CDts.TxData[1] = System.Convert.ToByte(CDts.TxD_len);
            CDts.TxData[2] = CDts.TxD_STB;

            for (i = 3; i <= CDts.TxD_len; i++)
                CDts.TxData[i] = CDts.TxD_NtzD[i - 3];

            TxD_len_CrC = CDts.TxData[1];

            CDts.TxData[System.Convert.ToByte(TxD_len_CrC + 1)] = System.Convert.ToByte(cC.CrC16(CDts.TxData, System.Convert.ToByte(TxD_len_CrC + 1)));
            CDts.Laenge = System.Convert.ToByte(TxD_len_CrC + 2);

            Rs232ComPrt.Data_Transmit(CDts);

            return Function_Status;
        }

        public byte RxEntrollPrtcl(ComDataSet CDts)
        {
            byte Function_Status = 0;

            return Function_Status;
        }
    }
}
