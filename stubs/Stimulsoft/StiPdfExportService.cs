// Stand-in for Stimulsoft Reports (see StiReport.cs): the PDF export of a rendered report, written with
// PDFsharp in the DejaVu fonts of Debian's fonts-dejavu-core (PDFsharp finds no fonts on Linux by itself).
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using Stimulsoft.Report.Components;

namespace Stimulsoft.Report
{
	public enum StiPagesRange { All }
}

namespace Stimulsoft.Report.Export
{
	public enum StiPdfImageCompressionMethod { Jpeg, Flate }

	public enum StiPdfEncryptionKeyLength { Bit40, Bit128 }

	public enum StiUserAccessPrivileges { None, All }

	public class StiPdfExportSettings
	{
		public bool Compressed { get; set; }
		public bool EmbeddedFonts { get; set; }
		public bool ExportRtfTextAsImage { get; set; }
		public StiPdfImageCompressionMethod ImageCompressionMethod { get; set; }
		public float ImageResolution { get; set; }
		public float ImageQuality { get; set; }
		public StiPdfEncryptionKeyLength KeyLength { get; set; }
		public StiPagesRange PageRange { get; set; }
		public string PasswordInputUser { get; set; }
		public string PasswordInputOwner { get; set; }
		public bool StandardPdfFonts { get; set; }
		public StiUserAccessPrivileges UserAccessPrivileges { get; set; }
		public bool UseUnicode { get; set; }
	}

	public class StiPdfExportService
	{
		private const double Margin = 15;
		private const double LineHeight = 5;

		public event StiExportingEventHandler Exporting;

		static StiPdfExportService()
		{
			if (GlobalFontSettings.FontResolver == null)
				GlobalFontSettings.FontResolver = new DejaVuFontResolver();
		}

		/// <summary>
		/// Nothing is read from settings: passwords, encryption, compression, font and image
		/// options have no effect here, and every rendered page is written whatever PageRange
		/// holds, unlike Stimulsoft, which applies them.
		/// </summary>
		public void ExportPdf(StiReport report, Stream stream, StiPdfExportSettings settings)
		{
			if (Exporting != null)
				Exporting(this, EventArgs.Empty);
			PdfDocument pdf = new PdfDocument();
			XFont font = new XFont("DejaVu Sans", 9);
			foreach (KeyValuePair<StiPage, List<string>> rendered in report.RenderedPages)
			{
				double width = rendered.Key.Width > 0 ? rendered.Key.Width : 210;
				double height = rendered.Key.Height > 0 ? rendered.Key.Height : 297;
				XGraphics page = null;
				double y = 0;
				foreach (string line in rendered.Value)
				{
					if (page == null || y > height - Margin)
					{
						if (page != null)
							page.Dispose();
						page = NewPage(pdf, width, height);
						y = Margin;
					}
					page.DrawString(line, font, XBrushes.Black, new XPoint(XUnit.FromMillimeter(Margin).Point, XUnit.FromMillimeter(y).Point));
					y += LineHeight;
				}
				(page ?? NewPage(pdf, width, height)).Dispose();
			}
			pdf.Save(stream, false);
		}

		private static XGraphics NewPage(PdfDocument pdf, double width, double height)
		{
			PdfPage page = pdf.AddPage();
			page.Width = XUnit.FromMillimeter(width);
			page.Height = XUnit.FromMillimeter(height);
			return XGraphics.FromPdfPage(page);
		}

		/// <summary>Every font family is DejaVu Sans, in its bold face where asked.</summary>
		private class DejaVuFontResolver : IFontResolver
		{
			private const string Folder = "/usr/share/fonts/truetype/dejavu/";

			public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
			{
				return new FontResolverInfo(bold ? "DejaVuSans-Bold" : "DejaVuSans");
			}

			public byte[] GetFont(string faceName)
			{
				return File.ReadAllBytes(Folder + faceName + ".ttf");
			}
		}
	}
}
