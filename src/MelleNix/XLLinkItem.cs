/*
 * Declares the protobuf-net contract for one quote as 64 public properties, each bound to a fixed
 * field number from 1 to 64 with no gaps. Serialization goes by these numbers, not by property
 * names. Both ends of the pipe must therefore agree on which number maps to which type. A property
 * can be renamed freely, but renumbering it or changing its type breaks messages from a peer built
 * on the other layout.
 */
using ProtoBuf;

namespace NorenPlugin
{
    /// <summary>A quote that the Noren Blink terminal sends over the pipe.</summary>
    [ProtoContract]
    public class XLLinkItem
    {
        /// <summary>
        /// Field numbers must stay unique within the class. A field absent from a message leaves
        /// its property at its default: null for strings and zero for numbers.
        /// </summary>
        [ProtoMember(1)]
        public string Exchange { get; set; }

        [ProtoMember(2)]
        public string Trading_Symbol { get; set; }

        [ProtoMember(3)]
        public string SymbolName { get; set; }

        [ProtoMember(4)]
        public string Token { get; set; }

        /// <summary>
        /// A double is written as a fixed eight-byte field, so its size on the wire does not depend
        /// on the value.
        /// </summary>
        [ProtoMember(5)]
        public double LTP { get; set; }

        [ProtoMember(6)]
        public double NetChange { get; set; }

        [ProtoMember(7)]
        public double PercChange { get; set; }

        /// <summary>
        /// A long is written as a plain varint. Small positive counts take one or two bytes, but
        /// any negative value takes ten, since no ZigZag format is set.
        /// </summary>
        [ProtoMember(8)]
        public long LTQ { get; set; }

        [ProtoMember(9)]
        public long OI { get; set; }

        [ProtoMember(10)]
        public double Previous_Close { get; set; }

        [ProtoMember(11)]
        public double BidPrice1 { get; set; }

        [ProtoMember(12)]
        public long BidQty1 { get; set; }

        [ProtoMember(13)]
        public long AskQty1 { get; set; }

        [ProtoMember(14)]
        public double AskPrice1 { get; set; }

        /// <summary>
        /// Kept as a string, so deserialization does no parsing here. Any conversion is left to
        /// whoever reads the property.
        /// </summary>
        [ProtoMember(15)]
        public string LTT { get; set; }

        [ProtoMember(16)]
        public string LUT { get; set; }

        [ProtoMember(17)]
        public long TBQty { get; set; }

        [ProtoMember(18)]
        public long TSQty { get; set; }

        [ProtoMember(19)]
        public long Volume { get; set; }

        [ProtoMember(20)]
        public double High { get; set; }

        [ProtoMember(21)]
        public double Low { get; set; }

        [ProtoMember(22)]
        public double Open { get; set; }

        [ProtoMember(23)]
        public double PercChangeOI { get; set; }

        [ProtoMember(24)]
        public int LotSize { get; set; }

        [ProtoMember(25)]
        public string Instrument { get; set; }

        [ProtoMember(26)]
        public double StrikePrice { get; set; }

        [ProtoMember(27)]
        public string ExpiryDate { get; set; }

        [ProtoMember(28)]
        public string CompanyName { get; set; }

        [ProtoMember(29)]
        public double Upper_Circuit { get; set; }

        [ProtoMember(30)]
        public double Lower_Circuit { get; set; }

        [ProtoMember(31)]
        public double WkHigh { get; set; }

        /// <summary>
        /// The lowercase name matters only to code that uses the property; on the wire it is field
        /// 32.
        /// </summary>
        [ProtoMember(32)]
        public double wkLow { get; set; }

        [ProtoMember(33)]
        public double Ltp_IvFut { get; set; }

        [ProtoMember(34)]
        public double Bid_IvFut { get; set; }

        [ProtoMember(35)]
        public double Ask_IvFut { get; set; }

        [ProtoMember(36)]
        public double Ltp_IvCash { get; set; }

        [ProtoMember(37)]
        public double Bid_IvCash { get; set; }

        [ProtoMember(38)]
        public double Ask_IvCash { get; set; }

        [ProtoMember(39)]
        public long PrevOI { get; set; }

        [ProtoMember(40)]
        public double ATP { get; set; }

        [ProtoMember(41)]
        public long NetChangeOI { get; set; }

        [ProtoMember(42)]
        public long TotalOI { get; set; }

        [ProtoMember(43)]
        public string OptionType { get; set; }

        [ProtoMember(44)]
        public string Remarks { get; set; }

        [ProtoMember(45)]
        public string CA { get; set; }

        [ProtoMember(46)]
        public double IndSettle { get; set; }

        [ProtoMember(47)]
        public double Delta { get; set; }

        [ProtoMember(48)]
        public double Gamma { get; set; }

        [ProtoMember(49)]
        public double Theta { get; set; }

        [ProtoMember(50)]
        public double Vega { get; set; }

        [ProtoMember(51)]
        public double Rho { get; set; }

        [ProtoMember(52)]
        public long ReportingQty { get; set; }

        [ProtoMember(53)]
        public long FreezQty { get; set; }

        [ProtoMember(54)]
        public double ClosePrice { get; set; }

        [ProtoMember(55)]
        public double IndClosePrice { get; set; }

        [ProtoMember(56)]
        public double FaceValue { get; set; }

        [ProtoMember(57)]
        public string ISIN { get; set; }

        [ProtoMember(58)]
        public string BloombergCode { get; set; }

        [ProtoMember(59)]
        public string RIC { get; set; }

        [ProtoMember(60)]
        public string Sedol { get; set; }

        /// <summary>
        /// Because this is a bool, an unset flag and a false flag arrive the same way, so a
        /// receiver cannot tell them apart.
        /// </summary>
        [ProtoMember(61)]
        public bool IsInsert { get; set; }

        [ProtoMember(62)]
        public string FilePath { get; set; }

        [ProtoMember(63)]
        public int RowIndex { get; set; }

        /// <summary>
        /// Field 64 is the highest number in use. A new property should take 65 or above, so
        /// messages in the current layout still map every existing field.
        /// </summary>
        [ProtoMember(64)]
        public int ColIndex { get; set; }
    }
}
