// Stand-in for Stimulsoft Reports, a commercial report engine that no registry serves. A report template
// (.mrt) is read in a plain XML form: <Report><Page Name Width Height (mm)> with bands (<Band>, <DataBand
// DataSource="table">, <PageFooterBand>) that hold <Text Name Width> components. {Table.Column} in a text is
// the value of that column: of each row of a data band's source, else of the table's first row. Render lays
// out the text of each enabled component, and a line for each row of a data band, from the registered
// DataSet; StiPdfExportService writes those lines into a PDF through PDFsharp. Only the members that the
// project calls are here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using Stimulsoft.Report.Components;

namespace Stimulsoft.Report
{
	public enum StiReportCacheMode { Off, On, Auto }

	public delegate void StiExportingEventHandler(object sender, EventArgs e);

	public static class StiOptions
	{
		public static class Export
		{
			public static class Pdf
			{
				public static bool AllowEditablePdf;
				public static bool ReduceFontFileSize;
				public static bool AllowInheritedPageResources;
			}
		}

		public static class Engine
		{
			public static class ReportCache
			{
				public static int LimitForStartUsingCache;
				public static string CachePath;
			}
		}
	}

	public class StiDictionary
	{
		public readonly ArrayList Databases = new ArrayList();
		internal DataSet DataSet;

		public void ImportXMLSchema(DataSet dataSet)
		{
			DataSet = dataSet;
		}

		public void Synchronize()
		{
		}
	}

	public class StiReport
	{
		private StiPagesCollection mPages = new StiPagesCollection();
		private StiDictionary mDictionary = new StiDictionary();
		private string mReportFile = "";

		public event EventHandler Rendering;

		/// <summary>The pages as rendered: each a page size (mm) and its lines of text.</summary>
		internal List<KeyValuePair<StiPage, List<string>>> RenderedPages = new List<KeyValuePair<StiPage, List<string>>>();

		public StiPagesCollection Pages { get { return mPages; } }
		public StiDictionary Dictionary { get { return mDictionary; } }
		public string ReportFile { get { return mReportFile; } }
		public StiReportCacheMode ReportCacheMode { get; set; }
		public StiReport CompiledReport { get { return this; } }

		public void Load(string path)
		{
			XmlDocument template = new XmlDocument();
			template.XmlResolver = null;
			template.Load(path);
			mPages = new StiPagesCollection();
			foreach (XmlElement page in template.DocumentElement.SelectNodes("Page"))
				mPages.Add((StiPage)StiComponent.FromXml(page));
			mReportFile = path;
		}

		public void Reset()
		{
			mPages = new StiPagesCollection();
			RenderedPages.Clear();
			mDictionary = new StiDictionary();
		}

		public StiComponentsCollection GetComponents()
		{
			StiComponentsCollection all = new StiComponentsCollection();
			foreach (StiPage page in mPages)
				all.AddRange(page.GetComponents());
			return all;
		}

		public void RegData(DataSet dataSet)
		{
			mDictionary.DataSet = dataSet;
		}

		public void Compile()
		{
		}

		public void Render(bool showProgress)
		{
			if (Rendering != null)
				Rendering(this, EventArgs.Empty);
			RenderedPages.Clear();
			foreach (StiPage page in mPages)
			{
				List<string> lines = new List<string>();
				foreach (StiComponent band in page.Components)
				{
					if (!band.Enabled)
						continue;
					DataTable source = band is StiDataBand ? Table(((StiDataBand)band).DataSourceName) : null;
					if (band is StiDataBand)
					{
						if (source != null)
							foreach (DataRow row in source.Rows)
								AddLine(lines, band, row);
					}
					else
						AddLine(lines, band, null);
				}
				RenderedPages.Add(new KeyValuePair<StiPage, List<string>>(page, lines));
			}
		}

		private void AddLine(List<string> lines, StiComponent band, DataRow row)
		{
			List<string> texts = new List<string>();
			foreach (StiComponent component in band.GetComponents())
			{
				StiText text = component as StiText;
				if (text != null && text.Enabled && text.Text.Value.Length > 0)
					texts.Add(Regex.Replace(text.Text.Value, @"\{(\w+)\.(\w+)\}", m => Value(m.Groups[1].Value, m.Groups[2].Value, row)));
			}
			string line = string.Join("  ", texts.ToArray()).Trim();
			if (line.Length > 0)
				lines.Add(line);
		}

		private DataTable Table(string name)
		{
			DataSet data = mDictionary.DataSet;
			return data == null || name == null || !data.Tables.Contains(name) ? null : data.Tables[name];
		}

		private string Value(string tableName, string column, DataRow row)
		{
			DataTable table = row != null && string.Compare(row.Table.TableName, tableName, true) == 0 ? row.Table : Table(tableName);
			if (table == null || !table.Columns.Contains(column))
				return "";
			if (row == null || row.Table != table)
				row = table.Rows.Count > 0 ? table.Rows[0] : null;
			return row == null ? "" : Convert.ToString(row[column]);
		}

		/// <summary>Saves the rendered report with its data.</summary>
		public void SaveDocument(string file)
		{
			XmlDocument document = new XmlDocument();
			XmlElement root = document.CreateElement("Document");
			document.AppendChild(root);
			foreach (KeyValuePair<StiPage, List<string>> page in RenderedPages)
			{
				XmlElement element = document.CreateElement("Page");
				element.SetAttribute("Width", page.Key.Width.ToString(System.Globalization.CultureInfo.InvariantCulture));
				element.SetAttribute("Height", page.Key.Height.ToString(System.Globalization.CultureInfo.InvariantCulture));
				foreach (string line in page.Value)
					element.AppendChild(document.CreateElement("Line")).InnerText = line;
				root.AppendChild(element);
			}
			document.Save(file);
		}

		/// <summary>Loads a rendered report that SaveDocument saved.</summary>
		public void LoadDocument(string file)
		{
			XmlDocument document = new XmlDocument();
			document.XmlResolver = null;
			document.Load(file);
			RenderedPages.Clear();
			foreach (XmlElement element in document.DocumentElement.SelectNodes("Page"))
			{
				StiPage page = (StiPage)StiComponent.FromXml(element);
				List<string> lines = new List<string>();
				foreach (XmlElement line in element.SelectNodes("Line"))
					lines.Add(line.InnerText);
				RenderedPages.Add(new KeyValuePair<StiPage, List<string>>(page, lines));
			}
		}

		/// <summary>The viewer of the report engine; a server has no display to show it on.</summary>
		public void Show(bool modal)
		{
		}
	}
}
