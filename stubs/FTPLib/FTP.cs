// Stand-in for FTPLib, the FTP client library of the data-update program, which no registry serves: the calls
// that the program makes, handed on to the NuGet package FluentFTP. A server may be given as host:port.
using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using FluentFTP;

namespace FTPLib
{
	public class FTP
	{
		private FtpClient mClient;
		private Stream mDownload;
		private FileStream mLocalFile;
		private bool mPassiveMode = true;

		public bool PassiveMode
		{
			get { return mPassiveMode; }
			set
			{
				mPassiveMode = value;
				if (mClient != null)
					mClient.Config.DataConnectionType = value ? FtpDataConnectionType.AutoPassive : FtpDataConnectionType.AutoActive;
			}
		}

		public void Connect(string server, string user, string password)
		{
			string[] hostPort = server.Split(':');
			mClient = hostPort.Length > 1
				? new FtpClient(hostPort[0], user, password, int.Parse(hostPort[1]))
				: new FtpClient(server, user, password);
			PassiveMode = mPassiveMode;
			mClient.Connect();
		}

		public void Disconnect()
		{
			CloseDownload();
			if (mClient != null)
			{
				mClient.Dispose();
				mClient = null;
			}
		}

		public string GetWorkingDirectory()
		{
			return mClient.GetWorkingDirectory();
		}

		public void ChangeDir(string path)
		{
			if (!string.IsNullOrEmpty(path))
				mClient.SetWorkingDirectory(path);
		}

		/// <summary>The names of the files in the working directory that match the mask (* and ?), in ordinal order.</summary>
		public ArrayList List(string mask)
		{
			Regex pattern = new Regex("^" + Regex.Escape(mask).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
			ArrayList names = new ArrayList();
			foreach (FtpListItem item in mClient.GetListing())
			{
				if (item.Type == FtpObjectType.File && pattern.IsMatch(item.Name))
					names.Add(item.Name);
			}
			names.Sort(StringComparer.Ordinal);
			return names;
		}

		public DateTime GetFileDate(string remoteFile)
		{
			DateTime date = mClient.GetModifiedTime(remoteFile);
			if (date == DateTime.MinValue)
				throw new FileNotFoundException("No date for " + remoteFile, remoteFile);
			return date;
		}

		public void OpenDownload(string remoteFile, string localFile, bool resume)
		{
			CloseDownload();
			mDownload = mClient.OpenRead(remoteFile);
			mLocalFile = new FileStream(localFile, resume ? FileMode.Append : FileMode.Create, FileAccess.Write);
		}

		/// <summary>Copies the next part of the download; 0 when it is done.</summary>
		public long DoDownload()
		{
			byte[] buffer = new byte[65536];
			int read = mDownload.Read(buffer, 0, buffer.Length);
			if (read > 0)
				mLocalFile.Write(buffer, 0, read);
			else
				CloseDownload();
			return read;
		}

		private void CloseDownload()
		{
			if (mLocalFile != null)
			{
				mLocalFile.Dispose();
				mLocalFile = null;
			}
			if (mDownload != null)
			{
				mDownload.Dispose();
				mDownload = null;
				mClient.GetReply();
			}
		}
	}
}
