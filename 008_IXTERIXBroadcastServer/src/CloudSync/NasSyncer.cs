/*
 * Copies each file under the shared folder tree into the local data folder at the same relative
 * path. A file is skipped when a local copy exists with the same size and the same UTC last-write
 * time. Call CanSync first: it requires both roots to be set and the shared folder to exist.
 * Nothing is deleted locally, and NeedReboot is always false.
 */
using System;
using System.IO;
using IXTERIX.Exceptions;
using IXTERIX.Logs;

namespace IXTERIX.BroadcastServer.CloudSync
{
    /// <summary>
    /// 共有フォルダ(NAS)のファイルをローカルのデータフォルダに同期します。
    /// </summary>
    class NasSyncer : ICloudSyncer
    {
        /// <summary>
        /// 同期元の共有フォルダ
        /// </summary>
        public string CloudRoot { get; set; }

        /// <summary>
        /// 同期先のデータフォルダ
        /// </summary>
        public string LocalRoot { get; set; }

        /// <summary>
        /// ファイルを置き換えるだけなので再起動は必要ありません。
        /// </summary>
        public bool NeedReboot
        {
            get { return false; }
        }

        public bool CanSync()
        {
            return !string.IsNullOrEmpty(CloudRoot) && !string.IsNullOrEmpty(LocalRoot) && Directory.Exists(CloudRoot);
        }

        /// <summary>
        /// 共有フォルダのファイルとローカルのファイルを一つずつ突き合わせ、ローカルにないか、
        /// 大きさか更新日時が違うファイルをコピーします。ローカルだけにあるファイルは残します。
        /// </summary>
        public void Sync()
        {
            // Normalised to exactly one trailing separator so that Substring(root.Length) yields
            // the relative path. For example, \\nas\share\a\b.wav becomes LocalRoot\a\b.wav.
            var root = Path.GetFullPath(CloudRoot).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            foreach (var source in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(LocalRoot, source.Substring(root.Length));
                try
                {
                    var src = new FileInfo(source);
                    var dst = new FileInfo(target);
                    if (dst.Exists && dst.Length == src.Length && dst.LastWriteTimeUtc == src.LastWriteTimeUtc)
                    {
                        continue;
                    }
                    // Creates any missing subfolders before copying into them.
                    SharedFunction.CreateFolderCaseNotExists(Path.GetDirectoryName(target));
                    src.CopyTo(target, true);
                    Log.WriteEntry("NasSyncer.Sync", string.Format("「{0}」を同期しました。", target));
                }
                catch (Exception ex)
                {
                    // The first failing file stops the whole sync with FileException 1330 naming
                    // that source; files copied before it stay in place.
                    throw new FileException(LogLevel.Warning, 1330, "共有フォルダとの同期中にエラーが発生しました。", source, ex);
                }
            }
        }
    }
}
