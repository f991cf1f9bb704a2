/*
 * Checks the text helpers of DalroNia.Provider: numeric checks, SQL quoting, IP number conversion
 * and truncation by width. Each test calls the static Text methods directly, with no site running.
 */
using DalroNia.Provider;
using Xunit;

namespace DalroNia.Tests
{
	/// <summary>The Provider rules that every page rests on.</summary>
	public class ProviderTests
	{
		[Fact]
		public void NumericChecksAcceptOnlyWholeNumbersAndLists()
		{
			Assert.True(Text.IsNumeric("42"));
			Assert.True(Text.IsNumeric("-7"));
			Assert.False(Text.IsNumeric(""));
			Assert.False(Text.IsNumeric("1 or 1=1"));
			Assert.True(Text.IsNumericList("1,2,30"));
			Assert.False(Text.IsNumericList("1,,2"));
			Assert.False(Text.IsNumericList("1,2);drop"));
		}

		[Fact]
		public void SqlEncodeDoublesQuotes()
		{
			Assert.Equal("O''Brien''s", Text.SqlEncode("O'Brien's"));
			Assert.Equal("", Text.SqlEncode(null));
		}

		[Fact]
		public void IpTurnsIntoANumberAndBack()
		{
			Assert.Equal(3232235777L, Text.Ip2Int("192.168.1.1"));
			Assert.Equal("192.168.1.1", Text.Int2Ip(3232235777L));
			Assert.Equal("255.255.255.255", Text.Int2Ip(Text.Ip2Int("255.255.255.255")));
			Assert.Equal(0L, Text.Ip2Int("300.1.1.1"));
		}

		[Fact]
		public void LeftCountsWideCharactersTwice()
		{
			// Each wide character counts as 2 toward the limit, so "论坛ab" measures 6.
			Assert.Equal("abc", Text.Left("abc", 5));
			Assert.Equal("论坛", Text.Left("论坛标题", 5));
			Assert.Equal("论坛...", Text.Left("论坛标题", 4, true));
			Assert.Equal(6, Text.Len("论坛ab"));
		}
	}
}
