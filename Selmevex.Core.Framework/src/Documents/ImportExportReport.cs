/*
 * Collects the outcome of an import or export (a description, an action id, named settings and a
 * free-text log) and round-trips it through XML. WriteXml emits an ImportExportReport element with
 * Settings and Log children. ReadXml expects that same layout, with the reader positioned on the
 * ImportExportReport start element. ReadXml adds to whatever settings and log are already held
 * rather than replacing them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;

namespace Selmevex.Core.Framework.Documents
{
	[Serializable]
	public class ImportExportReport
	{
		/// <summary>
		/// Keyed by setting name, so AddSetting with an existing name replaces the old value.
		/// </summary>
		private readonly Dictionary<string, string> settings = new Dictionary<string, string>();


		private readonly StringBuilder log = new StringBuilder();

		private int actionId;


		public string Description { get; set; }

		/// <summary>
		/// Sorted by name on each enumeration, which makes WriteXml output independent of insertion
		/// order.
		/// </summary>
		public IEnumerable<KeyValuePair<string, string>> Settings => settings.OrderBy(kvp => kvp.Key);

		public string Log => log.ToString();

		public int ActionId
		{
			get => actionId;
			set => actionId = value;
		}


		public void AddSetting(string name, string value)
		{
			settings[name] = value;
		}


		public void ClearLog()
		{
			log.Clear();
		}


		public void AddLogLine(string line)
		{
			log.AppendLine(line);
		}


		public void ReadXml(XmlReader reader)
		{
			Description = reader.GetAttribute("Description");
			// A missing ActionId attribute makes int.Parse throw, so the element must carry one.
			ActionId = int.Parse(reader.GetAttribute("ActionId"), CultureInfo.InvariantCulture);

			reader.ReadToDescendant("Settings");
			if (reader.ReadToDescendant("Setting"))
			{
				do
				{
					AddSetting(reader.GetAttribute("Name"), reader.GetAttribute("Value"));
				} while (reader.ReadToNextSibling("Setting"));
			}

			reader.ReadToFollowing("Log");
			log.Append(reader.ReadString());

			//strange hack because  reader.ReadToFollowing("Log"); seems to go past our end element when we use it with a nested xml <ImportExportReport> reader
			while (reader.Name != "ImportExportReport")
			{
				if (!reader.Read()) break;
			}
		}


		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("ImportExportReport");

			writer.WriteAttributeString("Description", Description);
			writer.WriteAttributeString("ActionId", ActionId.ToString(CultureInfo.InvariantCulture));

			writer.WriteStartElement("Settings");
			foreach (KeyValuePair<string, string> setting in Settings)
			{
				writer.WriteStartElement("Setting");
				writer.WriteAttributeString("Name", setting.Key);
				writer.WriteAttributeString("Value", setting.Value);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();

			writer.WriteStartElement("Log");
			writer.WriteString(Log);
			writer.WriteEndElement();

			writer.WriteEndElement();
		}
	}
}
