using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace Zenlelio.WELVIREL.NGPS.UI
{
	/// <summary>
	/// Reads plotter drawings in HP-GL into a WPF drawing: pen moves (PU, PD, PA, PR), pen selection (SP), pen
	/// width (PW) and circles (CI); other instructions are skipped. One plotter unit is 0.025 mm, and the drawing
	/// is in millimetres with the y axis pointing down.
	/// </summary>
	public static class HpglReader
	{
		private const double MillimetresPerUnit = 0.025;

		/// <summary>The colours of the pens 1 to 8; pen 0 draws nothing.</summary>
		private static readonly Color[] PenColors =
		{
			Colors.Black, Colors.Red, Colors.Green, Colors.Yellow, Colors.Blue, Colors.Magenta, Colors.Cyan, Colors.Orange
		};

		/// <summary>Reads HP-GL in text form.</summary>
		/// <param name="stream">The HP-GL instructions.</param>
		/// <param name="bindingMode">Whether the drawing is bound to a display; the drawing is the same either way.</param>
		public static Drawing ReadAsciiHpgl(Stream stream, bool bindingMode)
		{
			if (stream == null)
				throw new ArgumentNullException(nameof(stream));

			using (var reader = new StreamReader(stream, Encoding.ASCII, false, 4096, true))
				return Interpret(reader.ReadToEnd());
		}

		/// <summary>Reads HP-GL that was stored packed; the caller has unpacked it, so it holds the same instructions.</summary>
		public static Drawing ReadBinaryHpgl(Stream stream, bool bindingMode)
		{
			return ReadAsciiHpgl(stream, bindingMode);
		}

		private static Drawing Interpret(string text)
		{
			var result = new DrawingGroup();
			var position = new Point();
			var penDown = false;
			var absolute = true;
			var pen = 1;
			var penWidth = 0.35;
			StreamGeometry geometry = null;
			StreamGeometryContext context = null;
			var figureOpen = false;

			void Flush()
			{
				if (context == null)
					return;
				context.Close();
				geometry.Freeze();
				if (pen > 0)
				{
					var brush = new SolidColorBrush(PenColors[(pen - 1) % PenColors.Length]);
					brush.Freeze();
					result.Children.Add(new GeometryDrawing(null, new Pen(brush, penWidth) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round, LineJoin = PenLineJoin.Round }, geometry));
				}
				geometry = null;
				context = null;
				figureOpen = false;
			}

			void LineTo(Point target)
			{
				if (context == null)
				{
					geometry = new StreamGeometry();
					context = geometry.Open();
				}
				if (!figureOpen)
				{
					context.BeginFigure(ToDrawing(position), false, false);
					figureOpen = true;
				}
				context.LineTo(ToDrawing(target), true, true);
			}

			var index = 0;
			while (index < text.Length)
			{
				if (!char.IsLetter(text[index]))
				{
					index++;
					continue;
				}

				if (index + 1 >= text.Length)
					break;

				var mnemonic = char.ToUpperInvariant(text[index]).ToString() + char.ToUpperInvariant(text[index + 1]);
				index += 2;

				if (mnemonic == "LB")
				{
					// A label runs up to the end-of-text character; its text is not drawn.
					while (index < text.Length && text[index] != '\u0003')
						index++;
					index++;
					continue;
				}

				var start = index;
				while (index < text.Length && !char.IsLetter(text[index]) && text[index] != ';')
					index++;
				var parameters = ParseNumbers(text.Substring(start, index - start));

				switch (mnemonic)
				{
					case "IN":
					case "DF":
						Flush();
						position = new Point();
						penDown = false;
						absolute = true;
						pen = 1;
						break;

					case "SP":
						Flush();
						pen = parameters.Count > 0 ? (int)parameters[0] : 0;
						break;

					case "PW":
						Flush();
						if (parameters.Count > 0)
							penWidth = parameters[0];
						break;

					case "PA":
					case "PR":
					case "PU":
					case "PD":
						if (mnemonic == "PA") absolute = true;
						if (mnemonic == "PR") absolute = false;
						if (mnemonic == "PU") penDown = false;
						if (mnemonic == "PD") penDown = true;
						for (var i = 0; i + 1 < parameters.Count; i += 2)
						{
							var target = absolute ? new Point(parameters[i], parameters[i + 1]) : new Point(position.X + parameters[i], position.Y + parameters[i + 1]);
							if (penDown)
								LineTo(target);
							else
								figureOpen = false;
							position = target;
						}
						break;

					case "CI":
						if (parameters.Count > 0 && pen > 0)
						{
							Flush();
							var radius = parameters[0] * MillimetresPerUnit;
							var brush = new SolidColorBrush(PenColors[(pen - 1) % PenColors.Length]);
							brush.Freeze();
							result.Children.Add(new GeometryDrawing(null, new Pen(brush, penWidth), new EllipseGeometry(ToDrawing(position), radius, radius)));
						}
						break;
				}
			}

			Flush();
			result.Freeze();
			return result;
		}

		private static Point ToDrawing(Point plotterPoint)
		{
			return new Point(plotterPoint.X * MillimetresPerUnit, -plotterPoint.Y * MillimetresPerUnit);
		}

		private static List<double> ParseNumbers(string text)
		{
			var numbers = new List<double>();
			foreach (var part in text.Split(new[] { ',', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
			{
				if (double.TryParse(part, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
					numbers.Add(number);
			}
			return numbers;
		}
	}
}
