/*
 * Builds one setting control per kind with fixed rules and checks Validate against sample inputs.
 * In each case the boolean result and an empty reason must agree: a pass comes with an empty
 * reason and a failure with a non-empty one.
 */
using EvbeDex.HyperControls;
using Xunit;

namespace Tests.HyperControls
{
	public class SettingValidationTests
	{
		static BaseSetting Make(string kind, string text, string text2)
		{
			switch (kind)
			{
				case "text":
					// RequiresNoInvalidChars rejects a/b, and RequiresValue rejects the empty
					// string.
					return new TextSetting { RequiresNoInvalidChars = true, RequiresValue = true, Text = text };
				case "email":
					return new TextSetting { RequiresEmail = true, RequiresValue = true, Text = text };
				case "maxlength":
					// With MaxLength 5, 12345 passes and 123456 fails.
					return new TextSetting { MaxLength = 5, Text = text };
				case "ip":
					// No RequiresValue is set, so an empty address passes, while three octets or
					// an octet of 300 fails.
					return new IPSetting { Text = text };
				case "iprange":
					return new IPSettingRange { Text = text, Text2 = text2 };
				case "number":
					// Both bounds are inclusive: 100 passes, while 101, 0 and non-numeric text
					// fail.
					return new NumberSetting { RequiredMinValue = 1, RequiredMaxValue = 100, Text = text };
				case "double":
					// Double mode accepts 9.5 under the maximum of 10 and rejects 10.5.
					return new NumberSetting { NumberMode = NumberSetting.NumberModes.Double, RequiredMaxValue = 10, Text = text };
				case "timeframe":
					// Checked together with RequireValueIfChecked makes a value required even
					// though RequiresValue is false, so an empty timeframe fails.
					return new TimeFrameSetting { RequiresValue = false, RequireValueIfChecked = true, Checked = true, Text = text };
				case "numbercheck":
					// Checked is left unset here, and the empty value passes, while x fails.
					return new NumberCheckBoxSetting { RequiresValue = false, RequireValueIfChecked = true, Text = text };
			}
			return null;
		}

		[Theory]
		[InlineData("text", "report", "", true)]
		[InlineData("text", "a/b", "", false)]
		[InlineData("text", "", "", false)]
		[InlineData("email", "a@example.com", "", true)]
		[InlineData("email", "nobody", "", false)]
		[InlineData("maxlength", "12345", "", true)]
		[InlineData("maxlength", "123456", "", false)]
		[InlineData("ip", "192.168.1.20", "", true)]
		[InlineData("ip", "", "", true)]
		[InlineData("ip", "192.168.1", "", false)]
		[InlineData("ip", "300.1.1.1", "", false)]
		[InlineData("iprange", "10.0.0.1", "10.0.0.9", true)]
		[InlineData("iprange", "10.0.0.1", "10.0.0", false)]
		[InlineData("number", "100", "", true)]
		[InlineData("number", "101", "", false)]
		[InlineData("number", "0", "", false)]
		[InlineData("number", "ten", "", false)]
		[InlineData("double", "9.5", "", true)]
		[InlineData("double", "10.5", "", false)]
		[InlineData("timeframe", "5", "", true)]
		[InlineData("timeframe", "", "", false)]
		[InlineData("numbercheck", "", "", true)]
		[InlineData("numbercheck", "x", "", false)]
		public void ValidatesValue(string kind, string text, string text2, bool valid)
		{
			string reason;
			Assert.Equal(valid, Make(kind, text, text2).Validate("", out reason));
			Assert.Equal(valid, reason == "");
		}
	}
}
