/*
 * Server end of the file loader channel, answering client requests with data read under the root
 * folder. It sends a single file, or a zip built from the archive named in the request plus the
 * folder sharing its base name, or the plugin folders packed as one zip. Replies go only to the
 * requesting client, and when nothing is found the reply is text holding just the requested name.
 * IsLimited makes plugin requests always get that empty reply. SendFileToAll pushes a file to
 * every connected client through the host stored by Release.
 */
using System.Collections.Generic;
using System.IO;
using Ionic.Zip;
using IXTERIX.Common;
using IXTERIX.Net;
using IXTERIX.Net.Tcp;
using IXTERIX.Net.Tcp.Events;

namespace IXTERIX.Broadcasting.FileLoader
{
	public class FileLoaderServer : FileLoaderCore, IRemotingServer
	{
		public FileLoaderServer(string rootFolder)
		{
			System.Diagnostics.Debug.Assert(!string.IsNullOrEmpty(rootFolder));

			_rootFolder = rootFolder;
		}

		public void Release(IRemotingServerHost remotingHost)
		{
			System.Diagnostics.Debug.Assert(remotingHost != null);

			_host = remotingHost;
		}

		protected override void OnRemoteCommand(ReceivedBinaryEventArgs e)
		{

		}

		protected override void OnRemoteCommand(ReceivedTextEventArgs e)
		{
			switch ((MessageCode)e.Message)
			{
				case MessageCode.FileRequest:
					{
						string fn = SharedFunction.GetFullPathEx(_rootFolder, e.Texts[0]);

						if (File.Exists(fn))
						{
							// The reply echoes the name as the client sent it, not the resolved
							// path.
							e.Client.SendFile(RemotingId, (int)MessageCode.File, e.Texts[0], fn);
						}
						else
						{
							e.Client.SendText(RemotingId, (int)MessageCode.File, e.Texts[0]);
						}

						break;
					}

				case MessageCode.ResouceDictionaryRequest:
					{
						string fn = SharedFunction.GetFullPathEx(_rootFolder, e.Texts[0]);
						// Folder with the requested name minus its extension, so a request for
						// Themes.zip also draws from a folder named Themes.
						string serialFolder = SharedFunction.GetFullPathEx(_rootFolder, Path.GetFileNameWithoutExtension(e.Texts[0]));

						if (!File.Exists(fn) && !Directory.Exists(serialFolder))
						{
							e.Client.SendText(RemotingId, (int)MessageCode.File, e.Texts[0]);

							return;
						}

						// Keys become entry names in the outgoing zip. The folder is read after
						// the zip, so its files replace zip entries that have the same key.
						var list = new Dictionary<string, byte[]>();

						if (File.Exists(fn))
						{
							using (var zip = ZipFile.Read(fn))
							{
								zip.CaseSensitiveRetrieval = false;

								string markerFolder = "Globalization\\";

								foreach (ZipEntry ze in zip.SelectEntries("*.*"))
								{
									// Forward slashes are turned into backslashes so the marker
									// also matches entries stored with forward slashes.
									string target = ze.FileName.Replace('/', '\\');

									int startOfFolder = target.IndexOf(markerFolder, System.StringComparison.OrdinalIgnoreCase);

									// Files under a Globalization folder keep their path from the
									// marker on, so Dark/Globalization/en.csv becomes
									// Globalization\en.csv. Other .xml entries are flattened to
									// their file name, so Dark/Sub/Colors.xml becomes Colors.xml,
									// and everything else is dropped.
									if (startOfFolder >= 0 && !ze.IsDirectory)
									{
										string dummy = target.Substring(startOfFolder);

										using (var stream = new MemoryStream())
										{
											ze.Extract(stream);

											list[dummy] = stream.ToArray();
										}
									}
									else if(target.EndsWith(".xml", System.StringComparison.OrdinalIgnoreCase))
									{
										string file = Path.GetFileName(target);

										using (var stream = new MemoryStream())
										{
											ze.Extract(stream);

											list[file] = stream.ToArray();
										}
									}
								}
							}
						}

						if (Directory.Exists(serialFolder))
						{
							string markerFolder = "Globalization\\";

							string input = Path.Combine(serialFolder, "Globalization");

							if (Directory.Exists(input))
							{
								// Only files directly in this folder are taken, and each gets the
								// marker prefix so its key matches the zip form.
								string[] csvfiles = Directory.GetFiles(input);

								for(int i = 0; i < csvfiles.Length; i++)
								{
									string csvfile = csvfiles[i];

									string fileName = markerFolder + Path.GetFileName(csvfile);

									list[fileName] = SharedFunction.ReadAllBytes(csvfile);
								}
							}

							string[] xmlfiles = Directory.GetFiles(serialFolder, "*.xml");

							for (int i = 0; i < xmlfiles.Length; i++)
							{
								string xmlfile = xmlfiles[i];

								string fileName = Path.GetFileName(xmlfile);

								list[fileName] = SharedFunction.ReadAllBytes(xmlfile);
							}
						}

						// Sources can exist yet yield nothing, for example a zip with no xml or
						// Globalization files, and the client then gets the empty reply.
						if (list.Count == 0)
						{
							e.Client.SendText(RemotingId, (int)MessageCode.File, e.Texts[0]);
						}
						else
						{
							using (var s = new MemoryStream())
							{
								using (var zip = new ZipFile())
								{
									zip.AlternateEncoding = TcpClient.ZIP_FILENAME_ENCODING;
									zip.AlternateEncodingUsage = ZipOption.AsNecessary;

									foreach (var kvp in list)
									{
										zip.AddEntry(kvp.Key, kvp.Value);
									}
									
									zip.Save(s);

									e.Client.SendFile(RemotingId, (int)MessageCode.File, e.Texts[0], s.ToArray(), false);
								}
							}
						}
						
						break;
					}

				case MessageCode.PluginRequest:
					{
						// The client clears its plugin subfolders when it gets this empty reply.
						if (IsLimited)
						{
							e.Client.SendText(RemotingId, (int)MessageCode.Plugin, e.Texts[0]);

							break;
						}

						var pluginRoot = SharedFunction.GetFullPathEx(_rootFolder, e.Texts[0]);

						var files = new List<string>();

						// A subfolder counts as a plugin only if it holds a dll named after it, as
						// in Foo\Foo.dll. Its .setting and .pdb files of the same name go along,
						// as does every file under DataShared at any depth; other files do not.
						var children = Directory.Exists(pluginRoot) ? Directory.GetDirectories(pluginRoot) : new string[0];

						for (int i = 0; i < children.Length; i++)
						{
							var child = children[i];

							var childName = Path.GetFileName(child);

							var mainModule = Path.Combine(child, childName + ".dll");
							var pdb = Path.Combine(child, childName + ".pdb");
							var setting = Path.Combine(child, childName + ".setting");

							var shared = Path.Combine(child, "DataShared");

							if (File.Exists(mainModule))
							{
								files.Add(mainModule);

								if (File.Exists(setting))
								{
									files.Add(setting);
								}

								if (File.Exists(pdb))
								{
									files.Add(pdb);
								}

								if(Directory.Exists(shared))
								{
									var sharedFiles = Directory.GetFiles(shared, "*.*", SearchOption.AllDirectories);

									for(int j = 0; j < sharedFiles.Length; j++)
									{
										files.Add(sharedFiles[j]);
									}
								}
							}
						}

						if (files.Count > 0)
						{
							e.Client.SendZip(RemotingId, (int)MessageCode.Plugin, e.Texts[0], pluginRoot, files, Ionic.Zlib.CompressionLevel.BestSpeed);
						}
						else
						{
							e.Client.SendText(RemotingId, (int)MessageCode.Plugin, e.Texts[0]);
						}

						break;
					}
			}
		}

		protected override void OnRemoteCommand(ReceivedFileEventArgs e)
		{

		}

		protected override void OnRemoteCommand(ReceivedZipEventArgs e)
		{
		}

		public void OnClientAccept(ServerEventArgs e)
		{
		}

		public void OnClientDisconnected(ServerEventArgs e)
		{

		}

		public bool IsLimited { get; set; }

		public void SendFileToAll(string filekey)
		{
			string file = SharedFunction.GetFullPathEx(_rootFolder, filekey);

			foreach (TcpClient client in _host.TcpClients)
			{
				// The existence check sits inside the loop. If the file is missing, no client gets
				// anything, not even an empty reply.
				if (File.Exists(file))
				{
					client.SendFile(RemotingId, (int)MessageCode.File, filekey, file);
				}
			}
		}

		private string _rootFolder;
		private IRemotingServerHost _host;
	}
}
