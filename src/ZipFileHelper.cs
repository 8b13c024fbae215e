/*
 * Stores objects as JSON text entries in a zip archive and reads them back, buffering each entry
 * in memory.
 */
using System.IO;
using Ionic.Zip;
using Newtonsoft.Json;

internal static class ZipFileHelper
{
	public static T Load<T>(this ZipFile zip, string path) where T : class
	{
		// A missing entry yields null instead of an exception.
		if (!zip.ContainsEntry(path))
		{
			return null;
		}
		ZipEntry zipEntry = zip[path];
		MemoryStream memoryStream = new MemoryStream();
		zipEntry.Extract(memoryStream);
		// Extraction leaves the stream at its end, so it is rewound before reading.
		memoryStream.Position = 0L;
		T result = JsonConvert.DeserializeObject<T>(new StreamReader(memoryStream).ReadToEnd());
		memoryStream.Close();
		return result;
	}

	public static void Load<T>(ZipFile zip, string path, ref T target) where T : class
	{
		T val = Load<T>(zip, path);
		// A missing entry or JSON null leaves target holding its earlier value.
		if (val == null)
		{
			return;
		}
		target = val;
		if (!zip.ContainsEntry(path))
		{
			return;
		}
		ZipEntry zipEntry = zip[path];
		MemoryStream memoryStream = new MemoryStream();
		zipEntry.Extract(memoryStream);
		memoryStream.Position = 0L;
		target = JsonConvert.DeserializeObject<T>(new StreamReader(memoryStream).ReadToEnd());
		memoryStream.Close();
	}

	public static void Save<T>(this ZipFile zip, string path, T obj) where T : class
	{
		MemoryStream memoryStream = new MemoryStream();
		StreamWriter streamWriter = new StreamWriter(memoryStream);
		streamWriter.Write(JsonConvert.SerializeObject(obj));
		// Flushing moves the buffered text into the stream before its bytes are copied.
		streamWriter.Flush();
		memoryStream.Position = 0L;
		zip.UpdateEntry(path, memoryStream.ToArray());
		memoryStream.Close();
	}
}
