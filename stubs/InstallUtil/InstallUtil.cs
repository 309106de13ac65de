// Stand-in for the host of an installer custom action, the product's MSI, which these machines lack. Mono's
// installutil hands its installers no InstallContext and refuses options such as /CFG=, and Mono's InstallContext
// lower-cases the values it parses. This host hands each option /NAME=value on as the parameter NAME, as the MSI
// did, then runs Install and Commit (Rollback when Install fails), or with /u Uninstall; it keeps the saved state
// beside the assembly in <assembly>.InstallState between the two.
//   mono InstallUtil.exe [/u] [/NAME=value ...] <assembly>
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;

class InstallUtil
{
	[STAThread]
	static int Main(string[] args)
	{
		bool uninstall = args.Contains("/u");
		string assembly = Path.GetFullPath(args.Last());
		string stateFile = assembly + ".InstallState";
		InstallContext context = new InstallContext();
		foreach (string arg in args.Where(a => a.StartsWith("/") && a.Contains("=")))
			context.Parameters[arg.Substring(1, arg.IndexOf('=') - 1)] = arg.Substring(arg.IndexOf('=') + 1);

		foreach (Type type in Assembly.LoadFrom(assembly).GetTypes().Where(t => t.IsSubclassOf(typeof(Installer))
			&& t.GetCustomAttributes(typeof(RunInstallerAttribute), false).Cast<RunInstallerAttribute>().Any(a => a.RunInstaller)))
		{
			Installer installer = (Installer)Activator.CreateInstance(type);
			installer.Context = context;
			BinaryFormatter formatter = new BinaryFormatter();
			if (uninstall)
			{
				Hashtable saved = null;
				if (File.Exists(stateFile))
					using (Stream stream = File.OpenRead(stateFile))
						saved = (Hashtable)formatter.Deserialize(stream);
				installer.Uninstall(saved);
				File.Delete(stateFile);
				continue;
			}
			Hashtable state = new Hashtable();
			try
			{
				installer.Install(state);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("Install failed, rolled back: " + e.Message);
				installer.Rollback(state);
				return 1;
			}
			installer.Commit(state);
			using (Stream stream = File.Create(stateFile))
				formatter.Serialize(stream, state);
		}
		return 0;
	}
}
