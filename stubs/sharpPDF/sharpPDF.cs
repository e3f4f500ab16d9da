// Stand-in for the sharpPDF library (the build the app uses, with pdfPage.newAddImage): a small PDF
// writer for pages with text in a standard font and JPEG images (DCTDecode). Only the members the
// app's code calls are written. Coordinates are PDF points from the bottom-left corner of the page.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace sharpPDF.Enumerators
{
	/// <summary>
	/// This stub offers only csTimes, which the writer emits as the standard Times-Roman Type1 font
	/// with WinAnsiEncoding. sharpPDF's own enum also names the other standard PDF fonts, such as
	/// the Helvetica and Courier families.
	/// </summary>
	public enum predefinedFont { csTimes }

	/// <summary>
	/// This stub defines only white, unlike sharpPDF, whose enum offers many named colours such as
	/// csBlack and csRed.
	/// </summary>
	public enum predefinedColor { csWhite }
}

namespace sharpPDF
{
	using sharpPDF.Enumerators;

	public class pdfColor
	{
		internal readonly float r, g, b;

		public pdfColor(predefinedColor color)
		{
			switch (color)
			{
				case predefinedColor.csWhite: r = 1f; g = 1f; b = 1f; break;
			}
		}
	}

	public class pdfDocument
	{
		readonly string title;
		readonly string author;
		readonly List<pdfPage> pages = new List<pdfPage>();

		public pdfDocument(string title, string author)
		{
			this.title = title;
			this.author = author;
		}

		// persistentPage false (the only value the app passes): pages share no common content.
		public pdfDocument(string title, string author, bool persistentPage) : this(title, author) { }

		// An A4 page (595 x 842 points).
		public pdfPage addPage()
		{
			return addPage(842, 595);
		}

		public pdfPage addPage(int height, int width)
		{
			pdfPage page = new pdfPage(width, height);
			pages.Add(page);
			return page;
		}

		public void createPDF(string outputFile)
		{
			using (FileStream fs = new FileStream(outputFile, FileMode.Create, FileAccess.Write))
				new PdfWriter(fs).Write(title, author, pages);
		}
	}

	public class pdfPage
	{
		internal readonly int width, height;
		internal readonly List<object> elements = new List<object>();

		internal pdfPage(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		public void addText(string text, int x, int y, predefinedFont font, int fontSize, pdfColor color)
		{
			elements.Add(new TextElement { text = text, x = x, y = y, font = font, size = fontSize, color = color });
		}

		// A JPEG drawn with its lower-left corner at (x, y), width x height points in size.
		public void newAddImage(byte[] jpeg, int width, int height, int x, int y)
		{
			elements.Add(new ImageElement { jpeg = jpeg, width = width, height = height, x = x, y = y });
		}
	}

	class TextElement
	{
		public string text;
		public int x, y, size;
		public predefinedFont font;
		public pdfColor color;
	}

	class ImageElement
	{
		public byte[] jpeg;
		public int width, height, x, y;
	}

	class PdfWriter
	{
		readonly Stream stream;
		readonly List<long> offsets = new List<long>(); // offsets[objectNumber - 1]
		long position;

		public PdfWriter(Stream stream)
		{
			this.stream = stream;
		}

		static string Num(float v)
		{
			return v.ToString("0.###", CultureInfo.InvariantCulture);
		}

		void Raw(byte[] bytes)
		{
			stream.Write(bytes, 0, bytes.Length);
			position += bytes.Length;
		}

		void Raw(string s)
		{
			Raw(Latin1(s));
		}

		static byte[] Latin1(string s)
		{
			byte[] bytes = new byte[s.Length];
			for (int k = 0; k < s.Length; k++)
				bytes[k] = s[k] < 256 ? (byte)s[k] : (byte)'?';
			return bytes;
		}

		int Reserve()
		{
			offsets.Add(-1);
			return offsets.Count;
		}

		void BeginObject(int number)
		{
			offsets[number - 1] = position;
			Raw(number + " 0 obj\n");
		}

		void Object(int number, string body)
		{
			BeginObject(number);
			Raw(body + "\nendobj\n");
		}

		void StreamObject(int number, string dictionary, byte[] data)
		{
			BeginObject(number);
			Raw("<< " + dictionary + " /Length " + data.Length + " >>\nstream\n");
			Raw(data);
			Raw("\nendstream\nendobj\n");
		}

		static string PdfString(string s)
		{
			StringBuilder sb = new StringBuilder("(");
			foreach (char c in s ?? string.Empty)
			{
				if (c == '(' || c == ')' || c == '\\')
					sb.Append('\\');
				sb.Append(c);
			}
			return sb.Append(')').ToString();
		}

		static string FontName(predefinedFont font)
		{
			switch (font)
			{
				case predefinedFont.csTimes: return "Times-Roman";
			}
			return "Times-Roman";
		}

		public void Write(string title, string author, List<pdfPage> pages)
		{
			Raw("%PDF-1.4\n%\u00e2\u00e3\u00cf\u00d3\n");
			int catalog = Reserve();
			int pagesTree = Reserve();
			int info = Reserve();

			Dictionary<predefinedFont, int> fonts = new Dictionary<predefinedFont, int>();
			List<int> pageObjects = new List<int>();
			foreach (pdfPage page in pages)
			{
				StringBuilder content = new StringBuilder();
				StringBuilder xobjects = new StringBuilder();
				HashSet<predefinedFont> pageFonts = new HashSet<predefinedFont>();
				int imageIndex = 0;
				foreach (object element in page.elements)
				{
					ImageElement image = element as ImageElement;
					if (image != null)
					{
						int imageObject = Reserve();
						WriteImage(imageObject, image);
						string name = "I" + (++imageIndex);
						xobjects.Append("/" + name + " " + imageObject + " 0 R ");
						content.Append("q " + image.width + " 0 0 " + image.height + " " + image.x + " " + image.y + " cm /" + name + " Do Q\n");
						continue;
					}
					TextElement text = (TextElement)element;
					if (!fonts.ContainsKey(text.font))
					{
						int fontObject = Reserve();
						Object(fontObject, "<< /Type /Font /Subtype /Type1 /BaseFont /" + FontName(text.font) + " /Encoding /WinAnsiEncoding >>");
						fonts[text.font] = fontObject;
					}
					pageFonts.Add(text.font);
					content.Append("BT " + Num(text.color.r) + " " + Num(text.color.g) + " " + Num(text.color.b) + " rg /F" + (int)text.font + " " + text.size
						+ " Tf " + text.x + " " + text.y + " Td " + PdfString(text.text) + " Tj ET\n");
				}

				int contentObject = Reserve();
				StreamObject(contentObject, string.Empty, Latin1(content.ToString()));

				StringBuilder resources = new StringBuilder("<< /ProcSet [/PDF /Text /ImageC /ImageB] ");
				if (pageFonts.Count > 0)
				{
					resources.Append("/Font << ");
					foreach (predefinedFont font in pageFonts)
						resources.Append("/F" + (int)font + " " + fonts[font] + " 0 R ");
					resources.Append(">> ");
				}
				if (xobjects.Length > 0)
					resources.Append("/XObject << " + xobjects + ">> ");
				resources.Append(">>");

				int pageObject = Reserve();
				Object(pageObject, "<< /Type /Page /Parent " + pagesTree + " 0 R /MediaBox [0 0 " + page.width + " " + page.height
					+ "] /Resources " + resources + " /Contents " + contentObject + " 0 R >>");
				pageObjects.Add(pageObject);
			}

			StringBuilder kids = new StringBuilder();
			foreach (int p in pageObjects)
				kids.Append(p + " 0 R ");
			Object(pagesTree, "<< /Type /Pages /Kids [" + kids.ToString().TrimEnd() + "] /Count " + pageObjects.Count + " >>");
			Object(catalog, "<< /Type /Catalog /Pages " + pagesTree + " 0 R >>");
			Object(info, "<< /Title " + PdfString(title) + " /Author " + PdfString(author) + " /CreationDate (D:"
				+ DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + ") >>");

			long xref = position;
			StringBuilder table = new StringBuilder("xref\n0 " + (offsets.Count + 1) + "\n0000000000 65535 f \n");
			foreach (long offset in offsets)
				table.Append(offset.ToString("D10", CultureInfo.InvariantCulture) + " 00000 n \n");
			table.Append("trailer\n<< /Size " + (offsets.Count + 1) + " /Root " + catalog + " 0 R /Info " + info + " 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
			Raw(table.ToString());
		}

		void WriteImage(int number, ImageElement image)
		{
			// The image's own size and colour components come from the JPEG's frame header.
			int pixelWidth = image.width, pixelHeight = image.height, components = 3;
			ReadJpegFrame(image.jpeg, ref pixelWidth, ref pixelHeight, ref components);
			string colorSpace = components == 1 ? "/DeviceGray" : components == 4 ? "/DeviceCMYK" : "/DeviceRGB";
			StreamObject(number, "/Type /XObject /Subtype /Image /Width " + pixelWidth + " /Height " + pixelHeight
				+ " /ColorSpace " + colorSpace + " /BitsPerComponent 8 /Filter /DCTDecode", image.jpeg);
		}

		static void ReadJpegFrame(byte[] jpeg, ref int width, ref int height, ref int components)
		{
			if (jpeg == null || jpeg.Length < 4 || jpeg[0] != 0xFF || jpeg[1] != 0xD8)
				throw new ArgumentException("not a JPEG image");
			int p = 2;
			while (p + 4 <= jpeg.Length)
			{
				if (jpeg[p] != 0xFF) { p++; continue; }
				int marker = jpeg[p + 1];
				if (marker == 0xFF) { p++; continue; }
				if (marker == 0xD8 || marker == 0x01 || marker >= 0xD0 && marker <= 0xD7) { p += 2; continue; }
				int length = (jpeg[p + 2] << 8) | jpeg[p + 3];
				bool frame = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
				if (frame && p + 9 < jpeg.Length)
				{
					height = (jpeg[p + 5] << 8) | jpeg[p + 6];
					width = (jpeg[p + 7] << 8) | jpeg[p + 8];
					components = jpeg[p + 9];
					return;
				}
				p += 2 + length;
			}
		}
	}
}
