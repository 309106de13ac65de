/*
 * Copies each selected data set (catalogue, chassis, service information) from its folder under
 * the setup's source directory into its target path, showing the current file and a per-set
 * progress bar, then records the target and an installed flag in the Multi registry key. The
 * copying starts once the form is shown and the form then closes itself; setupData must be set
 * before showing it.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

using MultiBase.Common;
using MultiBase.Installation;

namespace MultiCdInstaller
{
	/// <summary>
	/// Installs the data that the setup selects (catalogue, chassis, service information) from the setup's
	/// source folder, shows its progress and closes when it is done. Records in the registry where each was
	/// installed, for the uninstall.
	/// </summary>
	public class DataInstallForm : Form
	{
		public enum StartMode { Install }

		public StartMode startMode = StartMode.Install;
		public SetupData setupData = null;

		private ProgressBar mProgress = new ProgressBar();
		private Label mStatus = new Label();

		public DataInstallForm()
		{
			Text = "Multi Data";
			Width = 400;
			Height = 100;
			mProgress.Dock = DockStyle.Top;
			mStatus.Dock = DockStyle.Fill;
			Controls.Add(mStatus);
			Controls.Add(mProgress);
			Shown += delegate {
				InstallData();
				Close();
			};
		}

		private void InstallData()
		{
			InstallData(setupData.InstallCatalog, "Catalog", setupData.CatalogDataPath, "dataInstalled.Catalog", "catalogInstalled");
			InstallData(setupData.InstallChassi, "Chassi", setupData.ChassiDataPath, "dataInstalled.Chassi", "chassiInstalled");
			InstallData(setupData.InstallServiceinfo, "Servinfo", setupData.ServinfoDataPath, "dataInstalled.Servinfo", "servinfoInstalled");
		}

		private void InstallData(bool selected, string folder, string target, string dataKey, string installedKey)
		{
			if (!selected)
				return;
			string source = Path.Combine(setupData.SourceDir, folder);
			string[] files = Directory.GetFiles(source, "*", SearchOption.AllDirectories);
			mProgress.Maximum = files.Length;
			mProgress.Value = 0;
			foreach (string file in files)
			{
				// Source C:\S\Catalog and file C:\S\Catalog\a\b.dat give a\b.dat under the target.
				string copy = Path.Combine(target, file.Substring(source.Length).TrimStart(Path.DirectorySeparatorChar));
				mStatus.Text = copy;
				Directory.CreateDirectory(Path.GetDirectoryName(copy));
				File.Copy(file, copy, true);
				mProgress.Value++;
				Application.DoEvents();
			}
			// Reached only when every file copied, so a failed copy leaves both values unwritten.
			RegistryKey registry = Utility.GetMultiRegistryKey();
			registry.SetValue(dataKey, target);
			registry.SetValue(installedKey, true.ToString());
		}
	}
}
