/*
 * Stores one byte blob in a fixed Documents file by treating the bytes as UTF-16 text, and reads
 * it back by re-encoding that text into a caller buffer.
 */
using System;
using System.IO;
using System.Text;

namespace VelbeNix
{
	public static class CIFileIO
	{
		public static string DATA_FILE_LOC = "/Documents/fileinfo.dat";

		public static bool WriteToData(byte[] data)
		{
			if ((data == null) || (data.Length == 0))
				return false;
			
			if (File.Exists (DATA_FILE_LOC)) {
				File.Delete(DATA_FILE_LOC);
				File.Create (DATA_FILE_LOC).Dispose();
			}

			string writeData = Encoding.Unicode.GetString(data);
			File.WriteAllText(DATA_FILE_LOC, writeData);

			return true;
		}

		public static bool ReadFromData(ref byte[] data)
		{
			bool result = false;
			
			if (data == null)
				data = new byte[4096];

			if (File.Exists (DATA_FILE_LOC)) {
				FileStream fs = File.OpenRead(DATA_FILE_LOC);
				TextReader txtReader = new StreamReader(fs);
				string fromFile = txtReader.ReadToEnd();
				byte[] targetData = Encoding.Unicode.GetBytes(fromFile);
				// Copies only what fits. For example, stored bytes 41 00 42 00 give the text "AB",
				// which re-encodes to 4 bytes; a larger buffer keeps its later bytes unchanged.
				int minSize = Math.Min(data.Length,targetData.Length);
				Array.Copy(targetData,data,minSize);
				txtReader.Close();
				fs.Close();
				
				txtReader.Dispose ();
				fs.Dispose();

				result = true;
			}

			return result;
		}
	}
}
