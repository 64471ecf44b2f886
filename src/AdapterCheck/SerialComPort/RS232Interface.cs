namespace AdapterCheck.SerialComPort
{
    /// <summary>
    /// Hands a built request frame to the program's one serial link.
    /// </summary>
    public class RS232Interface
    {
        /// <summary>
        /// Returns Transmit_Data's status: 1 written, 2 port closed, 0xFF on an error.
        /// </summary>
        public byte Data_Transmit(ComDataSet CDts)
        {
            return Fmain.RS232.Transmit_Data(CDts.TxData, CDts.Laenge);
        }
    }
}
