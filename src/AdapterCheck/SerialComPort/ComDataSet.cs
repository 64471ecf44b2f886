/*
 * Stores byte fields, byte buffers and counters for a data set, named for a transmit side (TxD_)
 * and a receive side (RxD_). Most properties are plain get/set pairs; AnzWiedhlng and AntwZeit
 * clamp what they store, and the constructors set protocol defaults. Many backing fields are
 * static. As a result, TxD_STB, StxCheck, AesKey, TxData, RxData, Status, AntwZeit, Laenge,
 * RxD_len, RxD_STB, RxD_LQI, RxD_RSSI, RxD_SNS, RxD_NtzD and ModulType share one value across all
 * instances, and the last write wins.
 */
namespace AdapterCheck.SerialComPort
{
	public class ComDataSet
	{
		public byte TxD_STB
		{
			get
			{
				return txdStb;
			}
			set
			{
				txdStb = value;
			}
		}

		/// <summary>
		/// Repetitions start at MinRepetitions (3) and an answer is expected; writing 3 to the
		/// static status resets it for every instance, while the shared answer time is left as it
		/// was.
		/// </summary>
		public ComDataSet()
		{
			txdLen = 0;
			_Status = 3;
			dongleCrypt = 0;
			receiverType = 0;
			protocolType = 1;
			repetitions = MinRepetitions;
			answer = true;
		}

		/// <summary>
		/// Repetitions are only capped here, so 12 becomes 10 but 1 stays 1, unlike AnzWiedhlng,
		/// which raises 1 to 3. The answer time is only raised, so 50 becomes 120 and 65000 stays
		/// 65000. The time goes into the shared static field, and Status is not set.
		/// </summary>
		public ComDataSet(byte AnzahlWiederholungen, bool Antwort, ushort AntwortZeit)
		{
			txdLen = 0;
			protocolType = 1;
			dongleCrypt = 0;
			receiverType = 0;
			answer = Antwort;
			if (AnzahlWiederholungen <= MaxRepetitions)
			{
				repetitions = AnzahlWiederholungen;
			}
			else
			{
				repetitions = MaxRepetitions;
			}
			if (AntwortZeit < MinAnswerTime)
			{
				_AntwZeit = MinAnswerTime;
			}
			else
			{
				_AntwZeit = AntwortZeit;
			}
		}

		/// <summary>
		/// Array properties return and store the array reference itself, so writes through a
		/// returned array change the held buffer.
		/// </summary>
		public byte[] TxD_SNS
		{
			get
			{
				return txdSns;
			}
			set
			{
				txdSns = value;
			}
		}

		public byte[] TxD_SNE
		{
			get
			{
				return txdSne;
			}
			set
			{
				txdSne = value;
			}
		}

		public byte[] TxD_NtzD
		{
			get
			{
				return txdNtzD;
			}
			set
			{
				txdNtzD = value;
			}
		}

		public byte PaketZaehler
		{
			get
			{
				return packetCounter;
			}
			set
			{
				packetCounter = value;
			}
		}

		public byte GesamtZahlPakete
		{
			get
			{
				return totalPackets;
			}
			set
			{
				totalPackets = value;
			}
		}

		public byte Verschluesselung
		{
			get
			{
				return encryption;
			}
			set
			{
				encryption = value;
			}
		}

		public byte TypeStatus
		{
			get
			{
				return typeStatus;
			}
			set
			{
				typeStatus = value;
			}
		}

		public byte AnzVorgaenge
		{
			get
			{
				return operationCount;
			}
			set
			{
				operationCount = value;
			}
		}

		public byte ProtklType
		{
			get
			{
				return protocolType;
			}
			set
			{
				protocolType = value;
			}
		}

		public byte DongleCrypt
		{
			get
			{
				return dongleCrypt;
			}
			set
			{
				dongleCrypt = value;
			}
		}

		public byte EmpfType
		{
			get
			{
				return receiverType;
			}
			set
			{
				receiverType = value;
			}
		}

		/// <summary>
		/// The initial key buffer's length comes from NumberSource.ew(37); it is allocated once,
		/// when the type is initialized.
		/// </summary>
		public byte[] AesKey
		{
			get
			{
				return aesKey;
			}
			set
			{
				aesKey = value;
			}
		}

		public byte[] TxD_SNUn00
		{
			get
			{
				return txdSnUn00;
			}
			set
			{
				txdSnUn00 = value;
			}
		}

		public byte[] TxD_SNUn01
		{
			get
			{
				return txdSnUn01;
			}
			set
			{
				txdSnUn01 = value;
			}
		}

		public byte[] TxD_SNUn02
		{
			get
			{
				return txdSnUn02;
			}
			set
			{
				txdSnUn02 = value;
			}
		}

		public byte[] TxD_SNUn03
		{
			get
			{
				return txdSnUn03;
			}
			set
			{
				txdSnUn03 = value;
			}
		}

		public ushort TxD_len
		{
			get
			{
				return txdLen;
			}
			set
			{
				txdLen = value;
			}
		}

		public ushort LaeTemplt
		{
			get
			{
				return templateLength;
			}
			set
			{
				templateLength = value;
			}
		}

		public bool StxCheck
		{
			get
			{
				return stxCheck;
			}
			set
			{
				stxCheck = value;
			}
		}

		public byte ModulType
		{
			get
			{
				return moduleType;
			}
			set
			{
				moduleType = value;
			}
		}

		public ushort RxD_len
		{
			get
			{
				return rxdLen;
			}
			set
			{
				rxdLen = value;
			}
		}

		public byte RxD_STB
		{
			get
			{
				return rxdStb;
			}
			set
			{
				rxdStb = value;
			}
		}

		public byte RxD_LQI
		{
			get
			{
				return rxdLqi;
			}
			set
			{
				rxdLqi = value;
			}
		}

		public byte RxD_RSSI
		{
			get
			{
				return rxdRssi;
			}
			set
			{
				rxdRssi = value;
			}
		}

		public byte[] RxD_SNS
		{
			get
			{
				return rxdSns;
			}
			set
			{
				rxdSns = value;
			}
		}

		public byte[] RxD_NtzD
		{
			get
			{
				return rxdNtzD;
			}
			set
			{
				rxdNtzD = value;
			}
		}

		/// <summary>
		/// Clamps to 3..10: 1 becomes 3, 12 becomes 10, and 5 is kept.
		/// </summary>
		public byte AnzWiedhlng
		{
			get
			{
				return repetitions;
			}
			set
			{
				if (value <= MaxRepetitions)
				{
					if (value >= MinRepetitions)
					{
						repetitions = value;
					}
					else
					{
						repetitions = MinRepetitions;
					}
				}
				else
				{
					repetitions = MaxRepetitions;
				}
			}
		}

		public bool Antwort
		{
			get
			{
				return answer;
			}
			set
			{
				answer = value;
			}
		}

		/// <summary>
		/// Clamps to 120..60000: 50 becomes 120 and 61000 becomes 60000; the stored value is
		/// static, so it applies to every instance.
		/// </summary>
		public ushort AntwZeit
		{
			get
			{
				return _AntwZeit;
			}
			set
			{
				if (value < MinAnswerTime)
				{
					_AntwZeit = MinAnswerTime;
				}
				else
				{
					if (value > MaxAnswerTime)
					{
						_AntwZeit = MaxAnswerTime;
					}
					else
					{
						_AntwZeit = value;
					}
				}
			}
		}

		public ushort Laenge
		{
			get
			{
				return _Laenge;
			}
			set
			{
				_Laenge = value;
			}
		}

		/// <summary>
		/// TxData and RxData are shared static 120-byte buffers, unlike the per-instance 120-byte
		/// TxD_NtzD.
		/// </summary>
		public byte[] TxData
		{
			get
			{
				return txData;
			}
			set
			{
				txData = value;
			}
		}

		public byte[] RxData
		{
			get
			{
				return rxData;
			}
			set
			{
				rxData = value;
			}
		}

		public byte Status
		{
			get
			{
				return _Status;
			}
			set
			{
				_Status = value;
			}
		}

		/// <summary>
		/// These are the bounds for the AntwZeit setter; the second constructor applies only the
		/// lower one.
		/// </summary>
		private const ushort MinAnswerTime = 120;

		private const ushort MaxAnswerTime = 60000;

		/// <summary>
		/// These are the bounds for AnzWiedhlng; the default constructor starts at the minimum, and
		/// the second constructor applies only the maximum.
		/// </summary>
		private const byte MinRepetitions = 3;

		private const byte MaxRepetitions = 10;

		private ushort txdLen;

		private ushort templateLength;

		private static byte txdStb;

		private static bool stxCheck;

		private static byte[] aesKey = new byte[NumberSource.ew(37)];

		/// <summary>
		/// Each instance gets its own four-byte arrays for the TxD_SN fields and a 120-byte
		/// TxD_NtzD buffer.
		/// </summary>
		private byte[] txdSns = new byte[4];

		private byte[] txdSne = new byte[4];

		private byte[] txdSnUn00 = new byte[4];

		private byte[] txdSnUn01 = new byte[4];

		private byte[] txdSnUn02 = new byte[4];

		private byte[] txdSnUn03 = new byte[4];

		private byte[] txdNtzD = new byte[120];

		private byte packetCounter;

		private byte totalPackets;

		private byte encryption;

		private byte typeStatus;

		private byte operationCount;

		private byte protocolType;

		private byte dongleCrypt;

		private byte receiverType;

		private bool answer;

		private byte repetitions;

		public static ushort _AntwZeit;

		public static ushort _Laenge;

		private static byte[] txData = new byte[120];

		private static byte[] rxData = new byte[120];

		public static byte _Status;

		private static ushort rxdLen;

		private static byte rxdStb;

		private static byte rxdLqi;

		private static byte rxdRssi;

		private static byte rxdReserved;

		private static byte[] rxdSns = new byte[4];

		private static byte[] rxdNtzD = new byte[120];

		private static byte moduleType;
	}
}
