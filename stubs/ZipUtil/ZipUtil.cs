// Stands in for the native "UnityZip" plugin's ZipUtil, written over SharpZipLib.
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

public static class ZipUtil
{
	/// <summary>
	/// Writes the files into a new zip, each named by its path relative to the deepest folder that
	/// holds them all, so Unzip into that folder gives them back in place.
	/// </summary>
	public static void Zip(string zipFileName, params string[] files)
	{
		string root = CommonRoot(files);
		byte[] buffer = new byte[4096];
		using (ZipOutputStream zipStream = new ZipOutputStream(File.Create(zipFileName)))
		{
			foreach (string file in files)
			{
				string fullPath = Path.GetFullPath(file);
				ZipEntry entry = new ZipEntry(ZipEntry.CleanName(Path.GetRelativePath(root, fullPath)));
				FileInfo info = new FileInfo(fullPath);
				entry.DateTime = info.LastWriteTime;
				entry.Size = info.Length;
				zipStream.PutNextEntry(entry);
				using (FileStream input = File.OpenRead(fullPath))
				{
					StreamUtils.Copy(input, zipStream, buffer);
				}
				zipStream.CloseEntry();
			}
		}
	}

	/// <summary>
	/// Extracts every entry under location, creating folders as needed and overwriting files.
	/// </summary>
	public static void Unzip(string zipFilePath, string location)
	{
		Directory.CreateDirectory(location);
		new FastZip().ExtractZip(zipFilePath, location, FastZip.Overwrite.Always, null, null, null, true);
	}

	private static string CommonRoot(string[] files)
	{
		string root = null;
		foreach (string file in files)
		{
			string folder = Path.GetDirectoryName(Path.GetFullPath(file));
			while (root != null && IsOutside(Path.GetRelativePath(root, folder)))
			{
				root = Path.GetDirectoryName(root);
			}
			root = root ?? folder;
		}
		return root ?? Directory.GetCurrentDirectory();
	}

	private static bool IsOutside(string relativePath)
	{
		return relativePath == ".." || relativePath.StartsWith(".." + Path.DirectorySeparatorChar, StringComparison.Ordinal);
	}
}
