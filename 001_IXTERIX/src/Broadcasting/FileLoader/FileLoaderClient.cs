/*
 * Client end of the file loader channel. Request methods send text through the host that Release
 * stores, and replies arrive through the OnRemoteCommand overloads, which raise FileArrived.
 * Release must run before any request, because every request uses that host. A text reply carries
 * only the name and means nothing was sent, so FileData stays null. Plugin zips are unpacked under
 * the root folder only after the target folder and every entry are checked to stay inside it.
 */
using System;
using System.IO;
using Ionic.Zip;
using IXTERIX.Common;
using IXTERIX.Exceptions;
using IXTERIX.Logs;
using IXTERIX.Net;
using IXTERIX.Net.Tcp.Events;

namespace IXTERIX.Broadcasting.FileLoader
{
	public class FileEventArgs
	{
		public FileEventArgs(string fileInfo)
		{
			FileInfo = fileInfo;

			FileData = null;
		}

		public FileEventArgs(string fileInfo, byte[] fileData)
		{
			FileInfo = fileInfo;

			FileData = fileData;
		}

		public readonly string FileInfo;
		public readonly byte[] FileData;
	}

	public class FileLoaderClient : FileLoaderCore, IRemotingClient
	{
		public FileLoaderClient(string rootFolder)
		{
			System.Diagnostics.Debug.Assert(!string.IsNullOrEmpty(rootFolder));

			_rootFolder = rootFolder;
		}

		public void Release(IRemotingClientHost remotingHost)
		{
			System.Diagnostics.Debug.Assert(remotingHost != null);

			_host = remotingHost;
		}

		public void FileRequest(string fileName)
		{
			_host.SendText(this, (int)MessageCode.FileRequest, fileName);
		}

		public void PluginRequest(string pluginRoot)
		{
			_host.SendText(this, (int)MessageCode.PluginRequest, pluginRoot);
		}

		/// <summary>
		/// The server answers this with MessageCode.File, so the reply comes in through the File
		/// cases below.
		/// </summary>
		public void ResouceDictionaryRequest(string pluginRoot)
		{
			_host.SendText(this, (int)MessageCode.ResouceDictionaryRequest, pluginRoot);
		}

		
		protected override void OnRemoteCommand(ReceivedBinaryEventArgs e)
		{

		}

		protected override void OnRemoteCommand(ReceivedTextEventArgs e)
		{
			switch ((MessageCode)e.Message)
			{
				case MessageCode.File:
					{
						FileArrived?.Invoke(this, new FileEventArgs(e.Texts[0]));

						break;
					}

				// A plugin reply with no zip still clears the target's subfolders, which removes
				// plugins from an earlier delivery. Any failure is ignored, and FileArrived is
				// raised anyway.
				case MessageCode.Plugin:
					{
						try
						{
							var fn = Path.Combine(_rootFolder, e.Texts[0]);

							if (IsWithin(_rootFolder, fn) && Directory.Exists(fn))
							{
								var folders = Directory.GetDirectories(fn);

								for (var i = 0; i < folders.Length; i++)
								{
									SharedFunction.DeleteDirectory(folders[i]);
								}
							}
						}
						catch
						{

						}

						FileArrived?.Invoke(this, new FileEventArgs(e.Texts[0]));

						break;
					}
			}
		}

		protected override void OnRemoteCommand(ReceivedFileEventArgs e)
		{
			if ((MessageCode)e.Message == MessageCode.File)
			{
				FileArrived?.Invoke(this, new FileEventArgs(e.FileInfo, e.FileData));
			}
		}

		protected override void OnRemoteCommand(ReceivedZipEventArgs e)
		{
			if ((MessageCode)e.Message == MessageCode.Plugin)
			{
				var fn = Path.Combine(_rootFolder, e.FileInfo);

				try
				{
					if (!IsWithin(_rootFolder, fn))
					{
						throw new ArgumentException("The folder is outside of the root folder.", nameof(e));
					}

					// Every entry is checked before anything is deleted, so a bad archive leaves
					// the folder untouched. For example, an entry named ..\x.dll resolves outside
					// fn and throws.
					foreach (ZipEntry ze in e.Zip)
					{
						if (!IsWithin(fn, Path.Combine(fn, ze.FileName)))
						{
							throw new ArgumentException("The zip entry is outside of the target folder: " + ze.FileName, nameof(e));
						}
					}

					// Only subfolders are removed. Files directly in fn stay and are overwritten
					// by entries with the same name.
					if (Directory.Exists(fn))
					{
						var folders = Directory.GetDirectories(fn);

						for (var i = 0; i < folders.Length; i++)
						{
							SharedFunction.DeleteDirectory(folders[i]);
						}
					}
					else
					{
						SharedFunction.CreateFolderCaseNotExists(fn);
					}

					e.Zip.ExtractAll(fn, ExtractExistingFileAction.OverwriteSilently);
				}
				catch (Exception ex)
				{
					try
					{
						throw new FileException(Logs.LogLevel.Error, 5010, "プラグインのタッチ端末への展開中にエラーが発生しました。", fn, ex);
					}
					catch (BaseException bex)
					{
						Log.WriteException(bex);
					}
				}

				// Raised after both success and failure, with no data.
				FileArrived?.Invoke(this, new FileEventArgs(e.FileInfo));
			}
		}

		public void OnConnected(EventArgs e)
		{

		}

		public void OnDisconnected(EventArgs e)
		{

		}

		/// <summary>
		/// Compares full paths with trailing separators trimmed, ignoring case, and an empty base
		/// means the current folder. The added separator stops sibling prefixes: with root C:\data,
		/// C:\data2\x fails while C:\data\x passes.
		/// </summary>
		private static bool IsWithin(string baseFolder, string path)
		{
			var root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			var full = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

			return string.Equals(full, root, StringComparison.OrdinalIgnoreCase)
				|| full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
		}

		public delegate void FileArrivedEventHandler(object sender, FileEventArgs e);

		public event FileArrivedEventHandler FileArrived;

		private string _rootFolder;
		private IRemotingClientHost _host;
	}
}
