using System;
using System.IO;
using System.IO.Compression;

namespace MultiDataUpdate {
	/// <summary>
	/// unpacks a zip archive (source) into a folder (target)
	/// </summary>
	public class Decompress {
		public string source = "";
		public string target = "";

		/// <summary>
		/// Extract every file of the archive; an existing file is replaced only when overwrite is set.
		/// </summary>
		public void decompress(bool overwrite) {
			using (ZipArchive archive = ZipFile.OpenRead(source)) {
				foreach (ZipArchiveEntry entry in archive.Entries) {
					// Folder entries have an empty Name and are skipped. Every file is written
					// flat into target under its bare name, so the archive's folders are dropped.
					if (entry.Name.Length == 0) {
						continue;
					}
					entry.ExtractToFile(Path.Combine(target, entry.Name), overwrite);
				}
			}
		}
	}
}
