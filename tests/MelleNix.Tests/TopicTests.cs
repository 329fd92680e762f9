/*
 * Checks NorenFeedRTDTopic alone. SetTopic accepts a known field name and rejects an unknown one.
 * SetValue then puts that field of a quote into _value with the field's own type: a string, a
 * double or a long.
 */
using MelleNix;
using NorenPlugin;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelleNix.Tests
{
    public class TopicTests
    {
        [Fact]
        public void SetTopicParsesTheFieldAndSetValueTakesThatFieldOfTheQuote()
        {
            var quote = new XLLinkItem { Exchange = "NSE", Trading_Symbol = "RELIANCE-EQ", LTP = 2450.5, Volume = 120000 };
            var topic = new NorenFeedRTDTopic(new Connect(), 1);

            Assert.False(topic.SetTopic("NSE", "RELIANCE-EQ", "NoSuchField"));

            Assert.True(topic.SetTopic("NSE", "RELIANCE-EQ", "TradingSymbol"));
            topic.SetValue(quote);
            Assert.Equal("RELIANCE-EQ", topic._value);

            Assert.True(topic.SetTopic("NSE", "RELIANCE-EQ", "LTP"));
            topic.SetValue(quote);
            Assert.Equal(2450.5, topic._value);

            Assert.True(topic.SetTopic("NSE", "RELIANCE-EQ", "Volume"));
            topic.SetValue(quote);
            // The literal is a long because Equals on boxed values fails across types; an int
            // 120000 would not match.
            Assert.Equal(120000L, topic._value);
        }
    }
}
