using System;
using System.Globalization;
using System.IO;
using Xunit;
using Zenlelio.WELVIREL.NGPS.Element.Label.Formatting;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Report.Tests.Labels
{
	/// <summary>
	/// Label data formatting that runs without WPF. Number formatting (FloatLabelDataFormatter's
	/// FormatValue and ParseValue) reads the global settings, whose fields hold WPF colors, and the
	/// label conditions hold WPF fonts and brushes; those are followed through the code only.
	/// </summary>
	public class LabelFormattingTests
	{
		[Fact]
		public void FormattersRoundTripThroughTheirSerializer()
		{
			var date = new DateLabelDataFormatter { DateFormat = "yyyy-MM-dd" };
			var number = new FloatLabelDataFormatter { FormatString = "F3" };

			// (not Equals: it compares the culture's format info by reference, and under Mono a test thread's current
			// culture is not always the same object)
			Assert.Equal("yyyy-MM-dd", Assert.IsType<DateLabelDataFormatter>(RoundTrip(date)).DateFormat);
			Assert.Equal(number, RoundTrip(number));
			Assert.NotEqual(new FloatLabelDataFormatter { FormatString = "F3", UseSettings = true }, RoundTrip(number));

			// older files name the formatter type in "Type"
			var old = Deserializer.CreateXmlStreamDeserializer("<Root Type=\"" + typeof(DateLabelDataFormatter).FullName + "\"><DateFormat>yyyy</DateFormat></Root>").ReadResource<LabelDataFormatter>();
			Assert.Equal("yyyy", Assert.IsType<DateLabelDataFormatter>(old).DateFormat);
		}

		[Fact]
		public void DatesAreFormattedAndReadWithTheirPattern()
		{
			var formatter = new DateLabelDataFormatter { DateFormat = "yyyy-MM-dd" };
			var date = new DateTime(2024, 5, 6, 7, 8, 9);

			Assert.Equal("2024-05-06", formatter.FormatValue(date, CultureInfo.InvariantCulture, null));
			Assert.Null(formatter.FormatValue("2024-05-06", CultureInfo.InvariantCulture, null));
			Assert.Equal(date.Date, formatter.TryParse("2024-05-06", CultureInfo.InvariantCulture, null));
			Assert.Null(formatter.TryParse("sixth of May", CultureInfo.InvariantCulture, null));
			Assert.Equal(date.ToString(CultureInfo.CurrentCulture.DateTimeFormat), new DateLabelDataFormatter { DateFormat = "" }.FormatValue(date, null, null));
		}

		[Fact]
		public void AnglesAreShownInDegreesMinutesAndSeconds()
		{
			Assert.Equal("45° 0' 0\"", FloatLabelDataFormatter.FormatRadianToDegreeMinuteSecond(Math.PI / 4));
			Assert.Equal("12° 30' 15\"", FloatLabelDataFormatter.FormatRadianToDegreeMinuteSecond((12 + 30 / 60.0 + 15 / 3600.0) * Math.PI / 180));
			Assert.Equal("11° 0' 0\"", FloatLabelDataFormatter.FormatRadianToDegreeMinuteSecond(10.99999 * Math.PI / 180));
		}

		/// <summary>
		/// Writes and reads the formatter as a resource, as the clipboard of the formatter editor does.
		/// </summary>
		private static LabelDataFormatter RoundTrip(LabelDataFormatter formatter)
		{
			var stream = new MemoryStream();
			using (var serializer = Serializer.CreateXmlStreamSerializer(stream))
			{
				serializer.PushNode("Root");
				serializer.WriteResource(formatter);
				serializer.PopNode();
			}

			return Deserializer.CreateXmlStreamDeserializer(new StreamReader(new MemoryStream(stream.ToArray())).ReadToEnd()).ReadResource<LabelDataFormatter>();
		}
	}
}
