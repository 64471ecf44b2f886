/*
 * Computes the one-byte frame checksum that ComProtocol and RS232HdwCore use.
 */
namespace AdapterCheck.SerialComPort
{
    public class Crc
    {
        public ushort CrC16(byte[] TxD_B, int TxD_length)
        {
            ushort Result = 0x00;
            byte Chk_Bfr = 0x00;
            ushort Tmp_Wrd = 0x00;

            // Doubles the sum and adds each byte, subtracting 0xFF whenever the sum exceeds 0xFF.
            // Example {0x02, 0x05}: 2, then 4+5=9, giving a result of 0xF6.
            for (int TxD_I = 0; TxD_I < TxD_length; TxD_I++)
            {
                Tmp_Wrd <<= 1;
                if (Tmp_Wrd > 0xFF) Tmp_Wrd -= 0xFF;

                Tmp_Wrd += TxD_B[TxD_I];

                if (Tmp_Wrd > 0xFF) Tmp_Wrd -= 0xFF;
            }
            Chk_Bfr = (byte)Tmp_Wrd;

            Result = (ushort)(0xFF - Chk_Bfr);

            if (Result == 0x02)
                Result = (ushort)NumberSource.ew(8);

            return Result;
        }
    }
}
