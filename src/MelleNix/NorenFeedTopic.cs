/*
 * Keeps one Excel RTD topic's subscription and its latest value. SetTopic must run first: it
 * stores exchange, symbol and field, builds the "exch|symbol" key, sets the divisor and checks
 * that the field name parses as an eMktFields member. SetValue(XLLinkItem) then takes a feed item,
 * parses the stored field name again and copies the one matching property into _value. Numeric
 * properties go through the double or Int64 overload, and the others are assigned directly.
 */
using System;
using MelleNix;
using MelleNix.pipeclient;
using NorenPlugin;

namespace MelleNix
{
    /// <summary>
    /// An RTD topic tied through the base Topic constructor to a Connect server and its topic id;
    /// the subscription fields stay null until SetTopic runs.
    /// </summary>
    public class NorenFeedRTDTopic : Connect.Topic
    {
        public string _exch;
        public string _symbol;
        public string _field;
        /// <summary>
        /// Set by SetTopic from _field; if parsing fails it keeps whatever value it already had.
        /// </summary>
        public eMktFields _eMktField;
        /// <summary>
        /// Boxed latest value: a string, double, Int64 or the declared type of the matching
        /// XLLinkItem property; null until the first SetValue call.
        /// </summary>
        public object _value;
        /// <summary>
        /// 100 by default, raised to 10000 by SetTopic for two exchange names; nothing in this
        /// class divides by it.
        /// </summary>
        public int _divisor;
        /// <summary>
        /// Key built by SetTopic; exchange "EX" and symbol "SYM" give "EX|SYM".
        /// </summary>
        public string sKey;

        public NorenFeedRTDTopic(Connect server, int topicId) : base(server, topicId)
        {
            // Starting divisor, kept unless SetTopic matches one of its two special exchanges.
            _divisor = 100;
        }


        public bool SetTopic(string exch, string symbol, string field)
        {
            // The fields are stored before the field name is checked, so a false return still
            // leaves the topic holding the new exchange, symbol and field.
            _exch = exch;
            _symbol = symbol;
            _field = field;
            sKey = exch + "|" + symbol;

            // Exact, case-sensitive match, so "indices" keeps 100. The divisor is only ever raised
            // here: a topic that once saw "INDICES" keeps 10000 if SetTopic is called again with
            // another exchange.
            if (exch == "INDICES" || exch == "DUSA YEN") 
            {
                _divisor = 10000;
            }

            try
            {
                // Enum.Parse is case-sensitive here. An unknown name throws ArgumentException. A
                // null field throws ArgumentNullException, which derives from ArgumentException
                // and is also caught. Both cases return false. A numeric string such as "3" parses
                // without error even if no member has that value.
                _eMktField = (eMktFields)Enum.Parse(typeof(eMktFields), field);
            }
            catch (ArgumentException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Boxes a double into _value, so the cell receives a floating-point number.
        /// </summary>
        public void SetValue(double value)
        {
            _value = value;
        }

        /// <summary>
        /// Boxes a 64-bit integer, so quantities stay whole.
        /// </summary>
        public void SetValue(Int64 value)
        {
            _value = value;
        }


        /// <summary>
        /// Parses _field again instead of reading _eMktField, so it throws ArgumentException if
        /// SetTopic returned false or never ran. Callers must only pass topics whose SetTopic
        /// succeeded. A parsed value with no case below leaves _value unchanged. The SetValue
        /// overload used by each numeric case depends on the declared type of that XLLinkItem
        /// property.
        /// </summary>
        public void SetValue(XLLinkItem xlItem)
        {
            switch ((eMktFields)Enum.Parse(typeof(eMktFields), _field))
            {
                // Descriptive fields such as exchange, names and codes are assigned as they are,
                // without going through an overload.
                case eMktFields.Exch:
                    _value = xlItem.Exchange;
                    break;
                case eMktFields.TradingSymbol:
                    _value = xlItem.Trading_Symbol;
                    break;
                case eMktFields.Symbol:
                    _value = xlItem.SymbolName;
                    break;
                case eMktFields.Token:
                    _value = xlItem.Token;
                    break;
                case eMktFields.LTP:
                    // Price and quantity fields go through the typed overloads above.
                    SetValue(xlItem.LTP);
                    break;
                case eMktFields.NetChange:
                    SetValue(xlItem.NetChange);
                    break;
                case eMktFields.PercChange:
                    SetValue(xlItem.PercChange);
                    break;
                case eMktFields.LTQ:
                    SetValue(xlItem.LTQ);
                    break;
                case eMktFields.OI:
                    SetValue(xlItem.OI);
                    break;
                case eMktFields.PreviousClose:
                    SetValue(xlItem.Previous_Close);
                    break;
                case eMktFields.BidPrice:
                    SetValue(xlItem.BidPrice1);
                    break;
                case eMktFields.BidQty:
                    SetValue(xlItem.BidQty1);
                    break;
                case eMktFields.AskQty:
                    SetValue(xlItem.AskQty1);
                    break;
                case eMktFields.AskPrice:
                    SetValue(xlItem.AskPrice1);
                    break;
                case eMktFields.LTT:
                    // Trade and update times are stored in whatever type XLLinkItem declares for
                    // them.
                    _value = xlItem.LTT;
                    break;
                case eMktFields.LUT:
                    _value = xlItem.LUT;
                    break;
                case eMktFields.TotalBuyQty:
                    SetValue(xlItem.TBQty);
                    break;
                case eMktFields.TotalSellQty:
                    SetValue(xlItem.TSQty);
                    break;
                case eMktFields.Volume:
                    SetValue(xlItem.Volume);
                    break;
                case eMktFields.High:
                    SetValue(xlItem.High);
                    break;
                case eMktFields.Low:
                    SetValue(xlItem.Low);
                    break;
                case eMktFields.Open:
                    SetValue(xlItem.Open);
                    break;
                case eMktFields.PercChangeOI:
                    SetValue(xlItem.PercChangeOI);
                    break;
                case eMktFields.LotSize:
                    SetValue(xlItem.LotSize);
                    break;
                case eMktFields.Instrument:
                    _value = xlItem.Instrument;
                    break;
                case eMktFields.StrikePrice:
                    SetValue(xlItem.StrikePrice);
                    break;
                case eMktFields.ExpDate:
                    _value = xlItem.ExpiryDate;
                    break;
                case eMktFields.CompanyName:
                    _value = xlItem.CompanyName;
                    break;
                case eMktFields.UpCircuit:
                    SetValue(xlItem.Upper_Circuit);
                    break;
                case eMktFields.LowCircuit:
                    SetValue(xlItem.Lower_Circuit);
                    break;
                case eMktFields.Wk52High:
                    SetValue(xlItem.WkHigh);
                    break;
                case eMktFields.Wk52Low:
                    SetValue(xlItem.wkLow);
                    break;
                case eMktFields.IVLTPFUT:
                    SetValue(xlItem.Ltp_IvFut);
                    break;
                case eMktFields.IVBidFUT:
                    SetValue(xlItem.Bid_IvFut);
                    break;
                case eMktFields.IVAskFUT:
                    SetValue(xlItem.Ask_IvFut);
                    break;
                case eMktFields.IVLTPCash:
                    SetValue(xlItem.Ltp_IvCash);
                    break;
                case eMktFields.IVBidCash:
                    SetValue(xlItem.Bid_IvCash);
                    break;
                case eMktFields.IVAskCash:
                    SetValue(xlItem.Ask_IvCash);
                    break;
                case eMktFields.PrevOI:
                    SetValue(xlItem.PrevOI);
                    break;
                case eMktFields.ATP:
                    SetValue(xlItem.ATP);
                    break;
                case eMktFields.NetChangeOI:
                    SetValue(xlItem.NetChangeOI);
                    break;
                case eMktFields.TotalOI:
                    SetValue(xlItem.TotalOI);
                    break;
                case eMktFields.OpType:
                    _value = xlItem.OptionType;
                    break;
                case eMktFields.Remarks:
                    _value = xlItem.Remarks;
                    break;
                case eMktFields.CA:
                    _value = xlItem.CA;
                    break;
                case eMktFields.IndSettle:
                    SetValue(xlItem.IndSettle);
                    break;
                case eMktFields.Delta:
                    SetValue(xlItem.Delta);
                    break;
                case eMktFields.Gamma:
                    SetValue(xlItem.Gamma);
                    break;
                case eMktFields.Theta:
                    SetValue(xlItem.Theta);
                    break;
                case eMktFields.Vega:
                    SetValue(xlItem.Vega);
                    break;
                case eMktFields.Rho:
                    SetValue(xlItem.Rho);
                    break;
                case eMktFields.ReportingQty:
                    SetValue(xlItem.ReportingQty);
                    break;
                case eMktFields.FreezQty:
                    SetValue(xlItem.FreezQty);
                    break;
                case eMktFields.ClosePrice:
                    SetValue(xlItem.ClosePrice);
                    break;
                case eMktFields.IndClosePrice:
                    SetValue(xlItem.IndClosePrice);
                    break;
                case eMktFields.FaceValue:
                    SetValue(xlItem.FaceValue);
                    break;
                case eMktFields.ISIN:
                    _value = xlItem.ISIN;
                    break;
                case eMktFields.BloombergCode:
                    _value = xlItem.BloombergCode;
                    break;
                case eMktFields.RIC:
                    _value = xlItem.RIC;
                    break;
                case eMktFields.Sedol:
                    _value = xlItem.Sedol;
                    break;

            }
        }
    }
}
