/*
 * Loads, saves and deletes a SettingsModel as an XML file under /Documents, keeping the current
 * copy in Model.
 */
using System.IO;
using System.Xml.Serialization;

namespace VelbeNix
{
	public class Twitter_Settings
	{
		public SettingsModel Model
		{ get; set; }

		public static readonly string SETTINGS_FILE_PATH = "/Documents/setting.xml";

		public Twitter_Settings()
		{
			Model = new SettingsModel();
		}

		public void Load()
		{
			// Without the file, Model is reset to an empty SettingsModel rather than kept.
			if (!File.Exists(SETTINGS_FILE_PATH))
			{
				// first run
				Model = new SettingsModel();
				return;
			}

			// read the serialized settings object
			XmlSerializer serializer = new XmlSerializer(typeof(SettingsModel));
			using (FileStream reader = File.OpenRead(SETTINGS_FILE_PATH))
			{
				Model = serializer.Deserialize(reader) as SettingsModel;
			}
		}

		public void Save()
		{
			XmlSerializer serializer = new XmlSerializer(typeof(SettingsModel));
			// File.Create truncates any earlier file, so the new XML replaces it completely.
			using (FileStream writer = File.Create(SETTINGS_FILE_PATH))
			{
				serializer.Serialize(writer, Model);
			}
		}

		public void Delete()
		{
			FileInfo info = new FileInfo(SETTINGS_FILE_PATH);
			if (info.Exists)
			{
				info.Delete();
			}
		}
	}
}
